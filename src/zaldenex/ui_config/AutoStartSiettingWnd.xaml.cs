/*
 * Loads the shared AutoStartSetting.Current into a window with an enable checkbox and two
 * begin/end time-picker pairs, and falls back to fixed default times when no segments are stored.
 * On confirm, it writes the checkbox state and both time pairs back into that same shared object,
 * then saves and closes. Before saving, it stamps each segment with the running executable's path
 * and a fixed parameter string. If a picker rejects its text or the save throws, the message is
 * shown and the window stays open.
 */
using VellaTro.configure;
using VellaTro.dll;
using VellaTro.tdcore;
using VellaTro.utility;
using MahApps.Metro.Controls;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Security.Principal;
using System.Windows;
using System.Windows.Controls;

namespace zaldenex.ui_config
{
    /// <summary>
    /// AutoStartSettingWnd.xaml 的交互逻辑
    /// </summary>
    public partial class AutoStartSettingWnd : MetroWindow
    {
        public AutoStartSettingWnd()
        {
            InitializeComponent();

            ChkEnabled.IsChecked = AutoStartSetting.Current.enabled;
            // A non-null list is read by fixed index 0 and 1, so it must hold at least two
            // segments.
            if (AutoStartSetting.Current.segments != null)
            {
                BeginTime1.HourMinTime = AutoStartSetting.Current.segments[0].begin;
                EndTime1.HourMinTime = AutoStartSetting.Current.segments[0].end;

                BeginTime2.HourMinTime = AutoStartSetting.Current.segments[1].begin;
                EndTime2.HourMinTime = AutoStartSetting.Current.segments[1].end;
            }
            else
            {
                // These defaults apply when nothing has been saved yet; the second pair ends at an
                // earlier clock time than it begins.
                BeginTime1.HourMinTime = "08:45";
                EndTime1.HourMinTime = "15:45";

                BeginTime2.HourMinTime = "20:45";
                EndTime2.HourMinTime = "03:45";
            }                
        }

        private void Setting_Click(object sender, RoutedEventArgs e)
        {
            // GetValueOrDefault turns an indeterminate checkbox into false. This line and the list
            // creation below run outside the try, so they stay in memory even if a later step
            // throws.
            AutoStartSetting.Current.enabled = ChkEnabled.IsChecked.GetValueOrDefault();
            if (AutoStartSetting.Current.segments == null)
            {
                AutoStartSetting.Current.segments = new List<AutoStartSetting.Segment>()
                {
                    new AutoStartSetting.Segment(),
                    new AutoStartSetting.Segment()
                };
            }

            try
            {
                // Reading HourMinTime parses and range-checks the picker and may throw. All four
                // values are read before any segment is written, so bad input leaves the segments
                // unchanged.
                string begin1 = BeginTime1.HourMinTime;
                string end1 = EndTime1.HourMinTime;
                string begin2 = BeginTime2.HourMinTime;
                string end2 = EndTime2.HourMinTime;
                string param = "bq_guard_2022";

                AutoStartSetting.Current.segments[0].begin = begin1;
                AutoStartSetting.Current.segments[0].end = end1;
                // Both segments record the full path of this process's main module.
                AutoStartSetting.Current.segments[0].path = System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName;
                AutoStartSetting.Current.segments[0].param = param;

                AutoStartSetting.Current.segments[1].begin = begin2;
                AutoStartSetting.Current.segments[1].end = end2;
                AutoStartSetting.Current.segments[1].path = System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName;
                AutoStartSetting.Current.segments[1].param = param;

                // Close runs only after Save returns, so a failing save also keeps the window
                // open.
                AutoStartSetting.Current.Save();
                this.Close();
            }
            catch (Exception ex)
            {
                Helper.showErrorMsg(ex.Message, this);                
            }
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

    }
}
