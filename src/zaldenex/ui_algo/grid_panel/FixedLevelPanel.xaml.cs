/*
 * Edits grid level parameters for an upward and a downward side, each with a price width, price
 * unit, close profit and group volume box. Direction radio buttons decide which side is editable:
 * picking one side clears and disables the other, while the both-sides handler enables every box.
 * WriteValues loads a GridInstA's LevelParam into the boxes and checks the matching direction.
 * CheckValues tests each width against its group count and unit. ReadValues writes the values into
 * a JObject and zeroes the side that is not selected. SetUpdateEnabled locks every input.
 */
using VellaTro.utility;
using System;
using System.Windows;
using System.Windows.Controls;
using Newtonsoft.Json.Linq;
using zaldenex.core;
using zaldenex.ui_algo.grid_a;

namespace zaldenex.ui_algo.grid_panel
{
    /// <summary>
    /// FixedLevelPanel.xaml 的交互逻辑
    /// </summary>
    public partial class FixedLevelPanel : UserControl
    {
        /// <summary>
        /// Starts with all three direction buttons visible; in this mode the isUp argument is
        /// unused, so no side is selected here.
        /// </summary>
        public FixedLevelPanel()
        {
            InitializeComponent();
            SetDirectMode(DirectMode.ALL_WAY_MODE, true);
        }

        /// <summary>
        /// Disables every parameter box and all three direction buttons, so the shown values can no
        /// longer be edited.
        /// </summary>
        public void SetUpdateEnabled()
        {
            this.PriceMidValue.IsEnabled = false;


            this.PriceWidthUP.IsEnabled = false;
            this.PriceUnitUP.IsEnabled = false;
            this.CloseProfitUP.IsEnabled = false;
            this.GroupVolumeUP.IsEnabled = false;


            this.PriceWidthDOWN.IsEnabled = false;
            this.PriceUnitDOWN.IsEnabled = false;
            this.CloseProfitDOWN.IsEnabled = false;
            this.GroupVolumeDOWN.IsEnabled = false;


            this.UpDirect.IsEnabled = false;
            this.DownDirect.IsEnabled = false;
            this.BiDirect.IsEnabled = false;


        }



        public void ReadValues(JObject ngObj)
        {
            ngObj["priceMidValue"] = VarConvert.ToDouble(this.PriceMidValue.Text.Trim());
            // Bit 0x01 marks the upward side and 0x02 the downward side. Later checks overwrite
            // the value instead of OR-ing it, so if several buttons were checked BiDirect wins,
            // giving 0x03 and both sides. With no button checked, direct stays 0 and both sides
            // are written as zeros.
            int direct = 0;
            if (this.UpDirect.IsChecked == true)
            {
                direct = 0x01;
            }
            if (this.DownDirect.IsChecked == true)
            {
                direct = 0x02;
            }
            if (this.BiDirect.IsChecked == true)
            {
                direct = 0x03;
            }
            if ((direct & 0x01) == 0x01)
            {
                ngObj["priceWidthUP"] = VarConvert.ToDouble(this.PriceWidthUP.Text.Trim());

                ngObj["priceUnitUP"] = VarConvert.ToDouble(this.PriceUnitUP.Text.Trim());
                ngObj["closeProfitUP"] = VarConvert.ToDouble(this.CloseProfitUP.Text.Trim());
                ngObj["volTimesUP"] = VarConvert.ToInt32(this.GroupVolumeUP.Text.Trim());
            }
            else
            {
                // The unselected side is still written, with zeros, so the object always carries
                // all eight side keys plus priceMidValue.
                ngObj["priceWidthUP"] = (double)0;
                ngObj["priceUnitUP"] = (double)0;
                ngObj["closeProfitUP"] = (double)0;
                ngObj["volTimesUP"] = 0;
            }
            if ((direct & 0x02) == 0x02)
            {
                ngObj["priceWidthDOWN"] = VarConvert.ToDouble(this.PriceWidthDOWN.Text.Trim());


                ngObj["priceUnitDOWN"] = VarConvert.ToDouble(this.PriceUnitDOWN.Text.Trim());
                ngObj["closeProfitDOWN"] = VarConvert.ToDouble(this.CloseProfitDOWN.Text.Trim());
                ngObj["volTimesDOWN"] = VarConvert.ToInt32(this.GroupVolumeDOWN.Text.Trim());
            }
            else
            {
                ngObj["priceWidthDOWN"] = (double)0;
                ngObj["priceUnitDOWN"] = (double)0;
                ngObj["closeProfitDOWN"] = (double)0;
                ngObj["volTimesDOWN"] = 0;
            }

        }

        /// <summary>
        /// 加载，显示数据
        /// </summary>
        /// <param name="inst"></param>
        public void WriteValues(GridInstA inst)
        {
            // PriceMidValue is always written. Each side is filled only when its group count and
            // width are both positive; otherwise its boxes keep their current text.
            this.PriceMidValue.Text = inst.PriceMidValue.ToString();

            if (inst.LevelParam.VolTimesUP > 0 && inst.LevelParam.PriceWidthUP > 0)
            {
                // Inside this block the zero tests on width and group count can never match; for
                // unit and close profit, a zero shows as an empty box.
                this.PriceWidthUP.Text = inst.LevelParam.PriceWidthUP == 0 ? "" : inst.LevelParam.PriceWidthUP.ToString();

                this.PriceUnitUP.Text = inst.LevelParam.PriceUnitUP == 0 ? "" : inst.LevelParam.PriceUnitUP.ToString();
                this.CloseProfitUP.Text = inst.LevelParam.CloseProfitUP == 0 ? "" : inst.LevelParam.CloseProfitUP.ToString();
                this.GroupVolumeUP.Text = inst.LevelParam.VolTimesUP == 0 ? "" : inst.LevelParam.VolTimesUP.ToString();
            }
            if (inst.LevelParam.VolTimesDOWN > 0 && inst.LevelParam.PriceWidthDOWN > 0)
            {
                this.PriceWidthDOWN.Text = inst.LevelParam.PriceWidthDOWN == 0 ? "" : inst.LevelParam.PriceWidthDOWN.ToString();

                this.PriceUnitDOWN.Text = inst.LevelParam.PriceUnitDOWN == 0 ? "" : inst.LevelParam.PriceUnitDOWN.ToString();
                this.CloseProfitDOWN.Text = inst.LevelParam.CloseProfitDOWN == 0 ? "" : inst.LevelParam.CloseProfitDOWN.ToString();
                this.GroupVolumeDOWN.Text = inst.LevelParam.VolTimesDOWN == 0 ? "" : inst.LevelParam.VolTimesDOWN.ToString();
            }


            // If both sides are valid, BiDirect is checked; if only one is valid, its own button
            // is checked; if neither is valid, no button is touched. Setting IsChecked in code
            // does not raise Click, so the handlers that enable boxes do not run here.
            if (inst.LevelParam.VolTimesUP > 0 && inst.LevelParam.PriceWidthUP > 0 && inst.LevelParam.VolTimesDOWN > 0 && inst.LevelParam.PriceWidthDOWN > 0)
            {
                this.BiDirect.IsChecked = true;
            }
            else if (inst.LevelParam.VolTimesUP > 0 && inst.LevelParam.PriceWidthUP > 0)
            {
                this.UpDirect.IsChecked = true;
            }
            else if (inst.LevelParam.VolTimesDOWN > 0 && inst.LevelParam.PriceWidthDOWN > 0)
            {
                this.DownDirect.IsChecked = true;
            }
        }

        /// <summary>
        /// A side fails when its width is positive but its group count (first check) or its unit
        /// (second check) is not. A side with zero width is not tested. Example: up width 5 with
        /// group count 0 fails the first check.
        /// </summary>
        public bool CheckValues()
        {
            if ((VarConvert.ToDouble(this.PriceWidthUP.Text.Trim()) > 0 
                && VarConvert.ToInt32(this.GroupVolumeUP.Text.Trim()) <= 0)
                ||
                (VarConvert.ToDouble(this.PriceWidthDOWN.Text.Trim()) > 0 
                && VarConvert.ToInt32(this.GroupVolumeDOWN.Text.Trim()) <= 0))
            {
                Helper.showErrorMsg("组数设置错误，请重新输入！", Window.GetWindow(this));
                // Focus goes to the upward box even when the downward side caused the error.
                this.GroupVolumeUP.Focus();
                return false;
            }


            if ((VarConvert.ToDouble(this.PriceWidthUP.Text.Trim()) > 0
                && VarConvert.ToDouble(this.PriceUnitUP.Text.Trim()) <= 0)
                ||
                (VarConvert.ToDouble(this.PriceWidthDOWN.Text.Trim()) > 0
                && VarConvert.ToDouble(this.PriceUnitDOWN.Text.Trim()) <= 0))
            {
                Helper.showErrorMsg("密度设置错误，请重新输入！", Window.GetWindow(this));
                this.PriceUnitUP.Focus();
                return false;
            }

            return true;
        }

        /// <summary>
        /// One-way mode hides the both-sides button and selects up or down by isUp. It calls that
        /// button's click handler directly with null arguments, which both handlers ignore, so the
        /// boxes are enabled and cleared as they would be for a user click. Any mode other than the
        /// two named ones hides all three buttons.
        /// </summary>
        public void SetDirectMode(DirectMode mode, bool isUp = true)
        {
            if (mode == DirectMode.ONT_WAY_MODE)
            {
                this.UpDirect.Visibility = Visibility.Visible;
                this.DownDirect.Visibility = Visibility.Visible;
                this.BiDirect.Visibility = Visibility.Hidden;
                if (isUp)
                {
                    this.UpDirect.IsChecked = true;
                    UpDirect_Click(null, null);
                }
                else
                {
                    this.DownDirect.IsChecked = true;
                    DownDirect_Click(null, null);
                }

            }
            else if (mode == DirectMode.ALL_WAY_MODE)
            {
                this.UpDirect.Visibility = Visibility.Visible;
                this.DownDirect.Visibility = Visibility.Visible;
                this.BiDirect.Visibility = Visibility.Visible;
            }
            else
            {
                this.UpDirect.Visibility = Visibility.Hidden;
                this.DownDirect.Visibility = Visibility.Hidden;
                this.BiDirect.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Upward only: enables the upward boxes and empties and disables the downward ones. The
        /// emptied text is what CheckValues then reads for the downward side.
        /// </summary>
        private void UpDirect_Click(object sender, RoutedEventArgs e)
        {
            this.PriceWidthUP.IsEnabled = true;

            this.PriceUnitUP.IsEnabled = true;
            this.CloseProfitUP.IsEnabled = true;
            this.GroupVolumeUP.IsEnabled = true;

            this.PriceWidthDOWN.Text = "";
            this.PriceWidthDOWN.IsEnabled = false;

            this.PriceUnitDOWN.Text = "";
            this.PriceUnitDOWN.IsEnabled = false;
            this.CloseProfitDOWN.Text = "";
            this.CloseProfitDOWN.IsEnabled = false;
            this.GroupVolumeDOWN.Text = "";
            this.GroupVolumeDOWN.IsEnabled = false;
        }

        /// <summary>
        /// Mirror of UpDirect_Click: empties and disables the upward boxes and enables the downward
        /// ones.
        /// </summary>
        private void DownDirect_Click(object sender, RoutedEventArgs e)
        {
            this.PriceWidthUP.Text = "";
            this.PriceWidthUP.IsEnabled = false;

            this.PriceUnitUP.Text = "";
            this.PriceUnitUP.IsEnabled = false;
            this.CloseProfitUP.Text = "";
            this.CloseProfitUP.IsEnabled = false;
            this.GroupVolumeUP.Text = "";
            this.GroupVolumeUP.IsEnabled = false;


            this.PriceWidthDOWN.IsEnabled = true;
            this.PriceUnitDOWN.IsEnabled = true;
            this.CloseProfitDOWN.IsEnabled = true;
            this.GroupVolumeDOWN.IsEnabled = true;
        }

        /// <summary>
        /// Enables both sides without clearing any text, so the current values stay in place for
        /// editing.
        /// </summary>
        private void DuDirect_Click(object sender, RoutedEventArgs e)
        {
            this.PriceWidthUP.IsEnabled = true;

            this.PriceUnitUP.IsEnabled = true;
            this.CloseProfitUP.IsEnabled = true;
            this.GroupVolumeUP.IsEnabled = true;

            this.PriceWidthDOWN.IsEnabled = true;
            this.PriceUnitDOWN.IsEnabled = true;
            this.CloseProfitDOWN.IsEnabled = true;
            this.GroupVolumeDOWN.IsEnabled = true;
        }






    }
}
