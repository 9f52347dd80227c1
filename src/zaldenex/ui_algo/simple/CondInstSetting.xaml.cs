/*
 * Gathers a conditional order's fields from the form, rejects the first required field that parses
 * to zero, packs the values into a JSON object and sends it either to AlvofenDll.modifyST or to
 * AlgoRights.CreateST. The default constructor prepares the account list and instrument picker.
 * The second constructor runs it first and then copies an existing CondInst into the controls, so
 * one window serves new, copied and modified orders. The _algo field is set only in modify mode
 * and decides which path Submit_Click takes. Creation results arrive later in OnCreateAlog.
 */
using VellaTro.dll;
using VellaTro.module.gdsyn;
using VellaTro.tdcore;
using VellaTro.utility;
using MahApps.Metro.Controls;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace zaldenex.ui_algo.simple
{
    /// <summary>
    /// CondInstSetting.xaml 的交互逻辑
    /// </summary>
    public partial class CondInstSetting : MetroWindow
    {
        /// <summary>
        /// Holds the order being modified. It is set only when the second constructor gets isUpdate
        /// true and stays null for new or copied orders, which makes Submit_Click create instead of
        /// modify.
        /// </summary>
        CondInst _algo;

        public CondInstSetting()
        {
            InitializeComponent();
            this.AccountList.Init();
            // The instrument list kind is the product-type index plus one, so 期货, 组合 and 期权 at
            // indices 0, 1 and 2 pass 1, 2 and 3.
            this.CodesComboBox.InitEX(this.ProductTypeComboBox.SelectedIndex + 1);
            if (AccountList.Items.Count > 0)
            {
                AccountList.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// 条件单修改设置,更新单
        /// </summary>
        public CondInstSetting(CondInst inst, bool isUpdate = false) : this()
        {
            this.AccountList.SelectedValue = inst.TradeAccount;
            UIInstrumentData Inst = inst.Instrument;
            // The product type is set before the instrument because changing the index raises
            // SelectionChanged, whose handler calls InitEX again on the instrument box. A
            // combination is checked before an option, so a combination always selects index 1.
            if (Inst.IsComb)
            {
                this.ProductTypeComboBox.SelectedIndex = 1;
            }
            else if (Inst.IsOption)
            {
                this.ProductTypeComboBox.SelectedIndex = 2;
            }
            else
            {
                this.ProductTypeComboBox.SelectedIndex = 0;
            }
            this.CodesComboBox.Instrument = Inst;
            if (inst.IsBuy)
            {
                this.BuyButton.IsChecked = true;
            }
            else
            {
                this.SellButton.IsChecked = true;
            }
            this.OpenGroupTextBox.Text = inst.GroupCount.ToString();
            this.SymbolVolUnit.Text = inst.VolUnit.ToString();
            // OpenCond is one-based while the combo index is zero-based, and Submit_Click adds the
            // one back; OpenCond 1 selects the first entry.
            this.OpenCondComboBox.SelectedIndex = inst.OpenCond - 1;

            this.OpenThresholdTextBox.Text = inst.OpenThreshold.ToString();
            this.OpenThresholdWidthTextBox.Text = inst.OpenThresholdWidth.ToString();
            // When this changes the index, the handler clears both price boxes, so the matching
            // box is filled only afterwards. Type 0 carries a fixed price and any other type
            // carries an added tick count.
            this.PriceTypeComboBox.SelectedIndex = inst.OpenPriceType;
            if (inst.OpenPriceType == 0)
            {
                this.PriceVauleText.Text = inst.OpenPriceValue.ToString();
            }
            else
            {
                this.PriceAddTickText.Text = inst.OpenAddTicks.ToString();
            }
            this.SubmitTimeoutText.Text = inst.SubmitTimeout.ToString();

            this.StopLosePointsText.Text = inst.StopLoseValue.ToString();
            this.StopProfitPointsText.Text = inst.StopProfitValue.ToString();

            // Modify mode locks the fields that identify the order (account, product type,
            // instrument, side and condition type), so only the numeric parameters can change.
            // Copy mode leaves them editable and keeps _algo null.
            if (isUpdate)
            {
                this.Title = String.Format("修改条件单【{0}】", inst.InstID);
                _algo = inst;
                AccountList.IsEnabled = false;
                ProductTypeComboBox.IsEnabled = false;
                CodesComboBox.IsEnabled = false;
                BuyButton.IsEnabled = false;
                SellButton.IsEnabled = false;
                OpenCondComboBox.IsEnabled = false;
            }
        }

        private void ProductTypeComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The XAML sets SelectedIndex on the product box before the instrument box is created,
            // so this handler can run during InitializeComponent; the null check skips that call.
            if (this.CodesComboBox == null || this.ProductTypeComboBox == null) { return; }
            this.CodesComboBox.InitEX(this.ProductTypeComboBox.SelectedIndex + 1);
        }

        private void PriceTypeComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (PriceTypeComboBox == null || PriceVauleText == null || PriceAddTickText == null) { return; }
            // Index 0 enables only the price box and any other index enables only the tick box.
            // Both are cleared either way, so a value typed for the previous type does not remain.
            if (this.PriceTypeComboBox.SelectedIndex == 0)
            {
                this.PriceVauleText.Text = "";
                this.PriceVauleText.IsEnabled = true;
                this.PriceAddTickText.Text = "";
                this.PriceAddTickText.IsEnabled = false;
                return;
            }
            this.PriceVauleText.Text = "";
            this.PriceVauleText.IsEnabled = false;
            this.PriceAddTickText.Text = "";
            this.PriceAddTickText.IsEnabled = true;
        }

        /// <summary>
        /// Validation stops at the first failing field, focuses it and shows a message. A parsed
        /// value of zero counts as not filled in, so zero is never accepted for group count, size,
        /// threshold, timeout, stop loss or take profit.
        /// </summary>
        private void Submit_Click(object sender, RoutedEventArgs e)
        {
            UIInstrumentData inst = this.CodesComboBox.Instrument;
            if (inst == null)
            {
                this.CodesComboBox.Focus();
                Helper.showErrorMsg("请选择合约！", this);
                return;
            }
            bool isBuy = this.BuyButton.IsChecked.GetValueOrDefault();
            int groupCount = StringTools.ToInt(this.OpenGroupTextBox.Text.Trim());
            if (groupCount == 0)
            {
                this.OpenGroupTextBox.Focus();
                Helper.showErrorMsg("请填写交易组数！", this);
                return;
            }
            int volUnit = StringTools.ToInt(this.SymbolVolUnit.Text.Trim());
            if (volUnit == 0)
            {
                this.SymbolVolUnit.Focus();
                Helper.showErrorMsg("请填写每组报单数！", this);
                return;
            }
            int openCond = this.OpenCondComboBox.SelectedIndex + 1;
            double openThreshold = StringTools.ToDouble(this.OpenThresholdTextBox.Text.Trim());
            // Threshold width, fixed price and add ticks are not checked, so zero passes for them.
            int openThresholdWidth = StringTools.ToInt2(this.OpenThresholdWidthTextBox.Text.Trim());
            int openPriceType = this.PriceTypeComboBox.SelectedIndex;
            double openPriceValue = StringTools.ToDouble(this.PriceVauleText.Text.Trim());
            int openAddTicks = StringTools.ToInt2(this.PriceAddTickText.Text.Trim());

            int submitTimeout = StringTools.ToInt2(this.SubmitTimeoutText.Text.Trim());
            double stopLoseValue = StringTools.ToDouble(this.StopLosePointsText.Text.Trim());
            double stopProfitValue = StringTools.ToDouble(this.StopProfitPointsText.Text.Trim());

            if (openThreshold == 0)
            {
                this.OpenThresholdTextBox.Focus();
                Helper.showErrorMsg("请填写开仓条件！", this);
                return;
            }
            if (submitTimeout == 0)
            {
                this.SubmitTimeoutText.Focus();
                Helper.showErrorMsg("请填写报单超时！", this);
                return;
            }
            if (stopLoseValue == 0)
            {
                this.StopLosePointsText.Focus();
                Helper.showErrorMsg("请填写止损跳数！", this);
                return;
            }
            if (stopProfitValue == 0)
            {
                this.StopProfitPointsText.Focus();
                Helper.showErrorMsg("请填写止盈跳数！", this);
                return;
            }

            // The same type value goes into the JSON and into the CreateST call.
            int type = (int)StrategyType.COND_ALGO_TYPE;
            JObject root = new JObject();
            root["type"] = type;
            root["tradeAccountId"] = AccountList.SelectedAccount.AccountId;
            root["symbol"] = inst.code;
            root["isBuy"] = isBuy ? 1 : 0;
            root["volUnit"] = volUnit;
            root["volGroup"] = groupCount;
            root["openCond"] = openCond;
            root["openThreshold"] = openThreshold;
            root["openThresholdWidth"] = openThresholdWidth;
            root["openPriceType"] = openPriceType;
            // One field carries either the fixed price or the tick count, depending on
            // openPriceType; with type 1 and 3 typed ticks the field holds 3.
            root["openPriceValue"] = openPriceType == 0 ? openPriceValue : openAddTicks;
            root["stopProfitValue"] = stopProfitValue;
            root["stopLoseValue"] = stopLoseValue;
            root["submitTimeout"] = submitTimeout;

            if (_algo != null)
            {
                // The callback receives a JSON string and hands the parsed object to
                // CondInstManager to update the existing _algo entry.
                AlvofenDll.ModifySTCallBack onModified = (string newStr) =>
                {
                    JObject newJObject = JObject.Parse(newStr);
                    CondInstManager.Current.UpdateConditionAlgoParam(_algo,newJObject);
                };
                // A false return is reported as the order still running, which must be stopped
                // before it can be modified.
                if (!AlvofenDll.modifyST(_algo.InstID,_algo.InstType, root.ToString(), onModified))
                {
                    Helper.showErrorMsg("请先停止条件单再修改！", this);
                }
            }
            else
            {
                // A false return is shown as missing permission; the success or failure of the
                // creation itself reaches OnCreateAlog.
                AlvofenDll.CreateSTCallBack callback = OnCreateAlog;
                if (!AlgoRights.CreateST(type, root.ToString(), callback))
                {
                    Helper.showErrorMsg("无创建此条件单权限，请联系客服！", this);
                }
            }
            // The window closes on every path past validation, including when the modify or create
            // call returned false.
            this.Close();
        }

        /// <summary>
        /// errNo 0 passes the returned order string to CondInstManager; any other value is shown to
        /// the user inside the message.
        /// </summary>
        private void OnCreateAlog(String algoStr, int errNo)
        {
            if (errNo == 0)
            {
                CondInstManager.Current.OnCreate(algoStr);
            }
            else
            {
                Helper.showErrorMsg(String.Format("创建条件单失败【{0}】!", errNo), this);
            }
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
