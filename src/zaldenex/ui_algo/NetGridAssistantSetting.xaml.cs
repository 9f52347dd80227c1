/*
 * Edits a grid's helper settings in a dialog. The constructor keeps the grid, puts its instrument
 * in the title and preloads any stored setting through Fill. Submit_Click proceeds only while the
 * grid is stopped or deleted. It builds a fresh NGAssistantSetting from every field, checks the
 * start price range and the signs of the stops, then sends the setting with
 * AlvofenDll.updateAssistant, whose callback stores it on the grid. The dialog closes only when
 * that call succeeds; every failure shows a message and leaves the fields for correction.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using zaldenex.ui_algo.grid_a;
using VellaTro.utility;
using zaldenex.ui_algo.grid_object;
using VellaTro.dll;
using zaldenex.core;
namespace zaldenex.ui_algo
{
    /// <summary>
    /// NetGridAssistantSetting.xaml 的交互逻辑
    /// </summary>
    public partial class NetGridAssistantSetting : MahApps.Metro.Controls.MetroWindow
    {
        /// <summary>
        /// Grid being edited; its status gates saving, and its InstID and InstType address the
        /// update.
        /// </summary>
        private GridInstA _gridA;

        public NetGridAssistantSetting(GridInstA orgInst)
        {
            _gridA = orgInst;
            this.InitializeComponent();
            this.Title = string.Format("网格【{0}】助手设置",orgInst.InstID);

            if (orgInst.Assistant != null)
            {
                Fill(orgInst.Assistant);
            }
        }

        /// <summary>
        /// Copies a stored setting into the controls. Time pickers are set only for non-null times,
        /// so unset times keep the picker's own value; prices and stop amounts are always written,
        /// zero included.
        /// </summary>
        void Fill(NGAssistantSetting assistant)
        {
            if (assistant.DayStartExecTime != null)
            {
                DayStartTimeTB.HourMinTime = assistant.DayStartExecTime.ToString();
            }

            if (assistant.DayStopExecTime != null)
            {
                DayStopTimeTB.HourMinTime = assistant.DayStopExecTime.ToString();
            }
            if (assistant.NightStartExecTime != null)
            {
                NightStartTimeTB.HourMinTime = assistant.NightStartExecTime.ToString();
            }
            if (assistant.NightStopExecTime != null)
            {
                NightStopTimeTB.HourMinTime = assistant.NightStopExecTime.ToString();
            }
            IsOnlyCloseChk.IsChecked = assistant.IsOnlyClose;

            IsOnlyCloseHistory.IsChecked = assistant.IsOnlyCloseHistory;
            IsOnlyCloseToday.IsChecked = assistant.IsOnlyCloseToday;

            // -1 is the marker Submit_Click writes for a blank maximum, so it is shown as blank
            // again.
            if (assistant.MaxPosition!=-1)
            {
                MaxPositionTB.Text = assistant.MaxPosition.ToString();
            }

            // Zero or negative minimums leave the box blank, yet Submit_Click still reads this box
            // as the new minimum.
            if (assistant.MinPosition > 0)
            {
                MinPositionTB.Text = assistant.MinPosition.ToString();
            }

            LowPriceTB.Text = assistant.StartLowPrice.ToString();
            UpPriceTB.Text = assistant.StartUpPrice.ToString();

            StopLoseTB.Text = assistant.StopLoseAmount.ToString();
            StopProfitTB.Text = assistant.StopProfitAmount.ToString();

            if (assistant.DayCloseTime != null)
            {
                DayCloseTimeTB.HourMinTime = assistant.DayCloseTime.ToString();
            }
            if (assistant.NightCloseTime != null)
            {
                NightCloseTimeTB.HourMinTime = assistant.NightCloseTime.ToString();
            }
            IsForbidUpLevel.IsChecked = assistant.IsForbidUpLevel;
            IsForbidDownLevel.IsChecked = assistant.IsForbidDownLevel;
        }

        private void Submit_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Settings may change only while the grid is not running; any other status is
                // refused before any field is read.
                if(_gridA.Status != BQOrderState.Stopped && _gridA.Status != BQOrderState.Deleted)
                {
                    Helper.showErrorMsg("修改前请先停止网格运行！",this);
                    return;
                }

                var assistant = new NGAssistantSetting();
                assistant.DayStartExecTime = DayStartTimeTB.HourMinTime;
                assistant.DayStopExecTime = DayStopTimeTB.HourMinTime;
                assistant.NightStartExecTime = NightStartTimeTB.HourMinTime;
                assistant.NightStopExecTime = NightStopTimeTB.HourMinTime;
                assistant.IsOnlyClose = IsOnlyCloseChk.IsChecked.GetValueOrDefault();
                assistant.IsOnlyCloseHistory = IsOnlyCloseHistory.IsChecked.GetValueOrDefault();
                assistant.IsOnlyCloseToday = IsOnlyCloseToday.IsChecked.GetValueOrDefault();
                assistant.IsForbidUpLevel = IsForbidUpLevel.IsChecked.GetValueOrDefault();
                assistant.IsForbidDownLevel = IsForbidDownLevel.IsChecked.GetValueOrDefault();

                // A blank or whitespace-only maximum is stored as -1.
                if (string.IsNullOrWhiteSpace(MaxPositionTB.Text) || string.IsNullOrEmpty(MaxPositionTB.Text))
                {
                    assistant.MaxPosition = -1;
                }
                else
                {
                    assistant.MaxPosition = MaxPositionTB.Text.ToInt32();
                }
                assistant.MinPosition = MinPositionTB.Text.ToInt32();

                assistant.StartLowPrice = LowPriceTB.Text.ToDouble();
                assistant.StartUpPrice = UpPriceTB.Text.ToDouble();

                assistant.StopLoseAmount = StopLoseTB.Text.ToInt32();
                assistant.StopProfitAmount = StopProfitTB.Text.ToInt32();

                assistant.DayCloseTime = DayCloseTimeTB.HourMinTime;
                assistant.NightCloseTime = NightCloseTimeTB.HourMinTime;
                

                // Zero on either side skips the order check: low 3500 with up 3400 is refused,
                // while low 3500 with up 0 passes.
                if(assistant.StartLowPrice!=0 && assistant.StartUpPrice !=0 && assistant.StartLowPrice > assistant.StartUpPrice)
                {
                    Helper.showErrorMsg("启动阈值填写错误，下限值不能大于上限值！",this);
                    return;
                }
                // Stop loss must be zero or negative and stop profit zero or positive: -2000 and
                // 3000 pass, and a stop loss of 500 is refused.
                if (assistant.StopLoseAmount>0 || assistant.StopProfitAmount<0)
                {
                    Helper.showErrorMsg("止损不能大于0， 止盈不能小于0！",this);
                    return;
                }

                // The setting is sent in its string form; the callback, not this method, is what
                // puts the new setting on the grid.
                bool isSucc = AlvofenDll.updateAssistant(this._gridA.InstID, this._gridA.InstType, assistant.ToString(), (assStr)=>{
                    this._gridA.SetAssistant(assistant);
                });
                // A false result is reported with the same stop-first message, and the dialog
                // stays open.
                if (!isSucc)
                {
                    Helper.showErrorMsg("修改前请先停止网格运行！", this);
                    return;
                }

                this.Close();             
            }
            catch (Exception)
            {
                // Any exception from reading the fields or from the update call ends here with a
                // generic input error, and the window stays open.
                Helper.showErrorMsg("参数填写错误，请重新填写!",this);
            }
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
