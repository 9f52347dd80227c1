/*
 * Dialog that edits the loss trigger tied to one local config, keyed by that config's Id. The
 * constructor fills the inputs from any trigger that GDTriggerManager.Current already holds for
 * that Id. On confirm, the inputs are written back, either into that trigger or into a new one.
 * The trigger is then handed to the matching live unit from LocalGdSystem.Current.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using MahApps.Metro.Controls;
using VellaTro.module.gdsyn.model;
using VellaTro.gdsyn;
using VellaTro.gdsyn.model;
using VellaTro.utility;

namespace zaldenex.tradecpsys
{
    /// <summary>
    /// GDTriggerWnd.xaml 的交互逻辑
    /// </summary>
    public partial class GDTriggerWnd : MetroWindow
    {
        /// <summary>
        /// Config Id that is used both to look up the trigger and to find the running unit, so the
        /// two stay paired.
        /// </summary>
        private string _cfgId = "";

        public GDTriggerWnd(LocalGdConfig gdConfig)
        {
            _cfgId = gdConfig.Id;
            InitializeComponent();
            // With no stored trigger, the inputs and radio buttons keep their XAML defaults.
            var trigger = GDTriggerManager.Current.Find(_cfgId);
            if (trigger != null)
            {
                this.LossRate.Text = trigger.LossThresholdRate.ToString();
                this.LossValue.Text = trigger.LossThresholdValue.ToString();
                this.EnabledCheckBox.IsChecked = trigger.IsEnabled;
                if (trigger.IsOnlyReport)
                {
                    this.BtnOnlyReport.IsChecked = true;
                }
                else
                {
                    this.BtnReportAndExec.IsChecked = true;
                }
            }
        }
        /// <summary>
        /// Confirm handler; the window closes only if every step succeeds.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                double btLossRate = Helper.toDouble(this.LossRate.Text);
                double btLossValue = Helper.toDouble(this.LossValue.Text);
                bool isEnabled = this.EnabledCheckBox.IsChecked.GetValueOrDefault();
                // Only BtnOnlyReport is read, so an unchecked or null state counts as
                // report-and-execute.
                bool isOnlyReport = this.BtnOnlyReport.IsChecked.GetValueOrDefault();
                var trigger = GDTriggerManager.Current.Find(_cfgId);
                if(trigger!=null)
                {
                    trigger.LossThresholdRate = btLossRate;
                    trigger.LossThresholdValue = btLossValue;
                    trigger.IsEnabled = isEnabled;
                    trigger.IsOnlyReport = isOnlyReport;
                    // An existing trigger is changed in place and saved with false; a new one is
                    // saved with true.
                    GDTriggerManager.Current.Update(trigger, false);
                }
                else
                {
                    trigger = new GdTrigger();
                    trigger.Id = _cfgId;
                    trigger.LossThresholdRate = btLossRate;
                    trigger.LossThresholdValue = btLossValue;
                    trigger.IsEnabled = isEnabled;
                    trigger.IsOnlyReport = isOnlyReport;
                    GDTriggerManager.Current.Update(trigger, true);
                }
                // Pushes the saved trigger to the live unit so it applies without a restart; if no
                // unit is found, the trigger is only saved.
                var gdUnit = LocalGdSystem.Current.FindGdUnit(_cfgId);
                if(gdUnit!=null)
                {
                    gdUnit.SetTrigger(trigger);
                }
                this.Close();
            }
            catch (Exception ex)
            {
                // Any exception from parsing, saving or applying shows its message here, and the
                // dialog stays open for correction.
                Helper.showErrorMsg(ex.Message);
            }
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
