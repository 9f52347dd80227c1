/*
 * Collects the settings of a two-band algorithm, checks them, and sends them as JSON text to
 * create a new algorithm or modify an existing one. The parameterless constructor opens an empty
 * form. The other constructor fills every field from a ConditionAlgo. Only when IsUpdate is true
 * does it keep that algorithm in _algo, so that submission modifies it instead of creating a copy.
 * The direction radio buttons and the open price type combo box enable the fields that matter for
 * the chosen mode, and Button_Submit applies the matching checks before building the form.
 * Creation results come back through OnCreateAlog; modification results come back through an
 * inline callback.
 */
using VellaTro.tdcore;
using VellaTro.utility;
using MahApps.Metro.Controls;
using System;
using System.Windows;
using System.Windows.Controls;

namespace zaldenex.ui_algo.condition
{
    /// <summary>
    /// Interaction logic for ConditionAlgoSetting.xaml
    /// </summary>
    public partial class ConditionAlgoSetting : MetroWindow
    {
        /// <summary>
        /// Set only on the modify path of the second constructor. Button_Submit calls modifyST when
        /// it is non-null and CreateST otherwise, so a copied algorithm is created anew.
        /// </summary>
        ConditionAlgo _algo = null;

        /// <summary>
        /// 创建
        /// </summary>
        public ConditionAlgoSetting()
        {
            InitializeComponent();

            CodesComboBox.Init();
            AccountList.Init();

            // Preselects the first account, so the form never starts with no account chosen when
            // accounts exist.
            if (AccountList.Items.Count > 0)
            {
                AccountList.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// 修改
        /// </summary>
        public ConditionAlgoSetting(ConditionAlgo algo,bool IsUpdate=false)
        {
            InitializeComponent();

            CodesComboBox.Init();
            AccountList.Init();

            // Every field is written from the stored algorithm, whether the window is used to
            // modify it or to copy it.
            AccountList.SelectedValue = algo.TradeAccount;
            CodesComboBox.Instrument = algo.Instrument;
            ExecVolumeText.Text=algo.Vol.ToString();
            // Direction codes: 2 is buy, 1 is sell, and anything else is treated as both
            // directions.
            if (algo.Direction == 2)
            {
                BuyButton.IsChecked = true;
            }
            else if (algo.Direction == 1)
            {
                SellButton.IsChecked=true;
            }
            else
            {
                BiDirectButton.IsChecked=true;
            }
            UpBoundPriceText.Text=algo.UpperBoundPrice.ToString();
            DownBoundPriceText.Text=algo.DownBoundPrice.ToString();
            // Set before the price boxes below because changing the index can raise
            // PriceTypeComboBox_SelectionChanged, which fills or clears those boxes. Writing the
            // stored values afterwards keeps them.
            PriceTypeComboBox.SelectedIndex=algo.OpenPriceType;
            BuyPriceVauleText.Text=algo.OpenBuyPrice.ToString();
            SellPriceVauleText.Text=algo.OpenSellPrice.ToString();
            PriceAddVauleText.Text=algo.OpenAddTicks.ToString();
            OpenTimeoutText.Text=algo.OpenTimeout.ToString();
            StopLoseUpPriceText.Text=algo.StopLoseUpPrice.ToString();
            StopLoseDownPriceText.Text=algo.StopLoseDownPrice.ToString();
            StopProfitUpPointsText.Text=algo.StopProfitUpPoint.ToString();
            StopProfitDownPointsText.Text=algo.StopProfitDownPoint.ToString();
            MaxStopLoseTimesText.Text=algo.MaxLoseTimes.ToString();

            if (algo.IsLoop)
            {
                LoopExecButton.IsChecked=true;
                OnceExecButton.IsChecked=false;
            }
            else
            {
                LoopExecButton.IsChecked=false;
                OnceExecButton.IsChecked=true;
            }

            // Setting IsChecked in code does not raise the radio buttons' Click handlers, so the
            // band fields are enabled here to match the loaded direction.
            SetDirectMode(algo.Direction);

            // Without IsUpdate the window stays a filled-in create form: _algo remains null, and
            // the title and button keep their create text.
            if (IsUpdate)
            {
                this.Title = string.Format("修改双轨算法【{0}】",algo.ID);

                AccountList.IsEditable=false;
                CodesComboBox.IsEditable=false;
                _algo=algo;
                BtName.Content="修改";
            }
        }


          private void PriceTypeComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The handler can run during InitializeComponent, because the XAML sets SelectedIndex
            // on the combo box before the text boxes declared after it exist. The early return
            // avoids touching them while they are still null.
            if (PriceAddVauleText == null)
                return;

            // Index 0 means explicit prices: the buy box gets the lower band and the sell box the
            // upper band, and the tick box is cleared and disabled. Any other index uses the tick
            // count, so the price boxes are cleared and disabled while the tick text is kept.
            if(PriceTypeComboBox.SelectedIndex == 0)
            {
                BuyPriceVauleText.IsEnabled = true;
                BuyPriceVauleText.Text = this.DownBoundPriceText.Text;
                SellPriceVauleText.IsEnabled = true;
                SellPriceVauleText.Text = this.UpBoundPriceText.Text;
                PriceAddVauleText.Text = "";
                PriceAddVauleText.IsEnabled = false;
            }
            else
            {
                BuyPriceVauleText.Text = "";
                BuyPriceVauleText.IsEnabled = false;
                SellPriceVauleText.Text = "";
                SellPriceVauleText.IsEnabled = false;
                PriceAddVauleText.IsEnabled = true;
            }


        }

        private void Button_Submit(object sender, RoutedEventArgs e)
        {
            //输入
            UIInstrumentData instrument = this.CodesComboBox.Instrument;
            if (instrument == null)
            {
                this.CodesComboBox.Focus();
                Helper.showErrorMsg("请选择合约！", this);
                return;
            }

            // A volume that parses to zero stops submission with focus on the volume box.
            int nVol = StringTools.ToInt(this.ExecVolumeText.Text.Trim());
            if (nVol == 0)
            {
                this.ExecVolumeText.Focus();
                Helper.showErrorMsg("请填写交易手数！", this);
                return;
            }

            //运行方向
            int nDirect = 3;
            // Uses the same codes as the constructor: 2 buy, 1 sell, 3 both. The band checks below
            // test single bits, so 3 (binary 11) runs both sets, 1 runs only the upper band checks
            // and 2 only the lower band checks.
            if (BuyButton.IsChecked == true)
            {
                nDirect = 2;
            }
            else if (SellButton.IsChecked == true)
            {
                nDirect = 1;
            }
            else
            {
                nDirect = 3;
            }

            // All six values are read even for a disabled band, so the form always carries both
            // bands' numbers.
            double upBound = StringTools.ToDouble(this.UpBoundPriceText.Text.Trim());
            double downBound = StringTools.ToDouble(this.DownBoundPriceText.Text.Trim());
            double stopLoseDown = StringTools.ToDouble(this.StopLoseDownPriceText.Text.Trim());
            double stopLoseUp = StringTools.ToDouble(this.StopLoseUpPriceText.Text.Trim());
            int stopProfitDown = StringTools.ToInt2(this.StopProfitDownPointsText.Text.Trim());
            int stopProfitUp = StringTools.ToInt2(this.StopProfitUpPointsText.Text.Trim());

            //判断单方向时候，止损止盈数字有效
            if ((nDirect & 1) == 1)
            {
                // Upper band rules: the bound, the stop-loss price and the profit points must be
                // non-zero, and the stop-loss must lie strictly above the bound. With an upper
                // bound of 3500, a stop of 3500 is rejected and 3510 passes.
                if (upBound == 0)
                {
                    this.UpBoundPriceText.Focus();
                    Helper.showErrorMsg("请填写上轨价格！", this);
                    return;
                }

                if (stopLoseUp == 0)
                {
                    this.StopLoseUpPriceText.Focus();
                    Helper.showErrorMsg("请填写上轨止损价格！", this);
                    return;
                }
                if (stopProfitUp == 0)
                {
                    this.StopProfitUpPointsText.Focus();
                    Helper.showErrorMsg("请填写上轨止盈点数！", this);
                    return;
                }
                if (stopLoseUp <= upBound)
                {
                    this.StopLoseUpPriceText.Focus();
                    Helper.showErrorMsg("止损价不能小于上轨价！",this);
                    return;
                }
            }

            if ((nDirect & 2) == 2)
            {
                // Lower band rules mirror the upper ones, but the stop-loss must lie strictly
                // below the bound. With a lower bound of 3400, a stop of 3390 passes and 3400 is
                // rejected.
                if (downBound == 0)
                {
                    this.DownBoundPriceText.Focus();
                    Helper.showErrorMsg("请填写下轨价格！", this);
                    return;
                }
                if (stopLoseDown == 0)
                {
                    this.StopLoseDownPriceText.Focus();
                    Helper.showErrorMsg("请填写下轨止损价格！", this);
                    return;
                }
                if (stopProfitDown == 0)
                {
                    this.StopProfitDownPointsText.Focus();
                    Helper.showErrorMsg("请填写下轨止盈点数！", this);
                    return;
                }
                if (stopLoseDown>=downBound)
                {
                    this.StopLoseDownPriceText.Focus();
                    Helper.showErrorMsg("止损价不能大于下轨价！", this);
                    return;
                }
            }

            //判断双向时候，上轨价格大于下轨价格
            if (nDirect == 3)
            {
                // Only in bi-directional mode must the lower bound sit strictly below the upper
                // bound: 3400 and 3500 pass, while 3500 and 3500 do not.
                if (downBound >= upBound)
                {
                    this.DownBoundPriceText.Focus();
                    Helper.showErrorMsg("上轨价格必须大于下轨价格，请填写重新填写上下轨价格！", this);
                    return;
                }
            }

            // Index 0 is the explicit price mode. Any other index is the tick mode and skips the
            // price check below.
            int nopenPriceType = this.PriceTypeComboBox.SelectedIndex;
            double dopenBuyPrice = StringTools.ToDouble(this.BuyPriceVauleText.Text.Trim());
            double dopenSellPrice = StringTools.ToDouble(this.SellPriceVauleText.Text.Trim());
            int nopenAddTicks = StringTools.ToInt(this.PriceAddVauleText.Text.Trim());

            if (nopenPriceType == 0)
            {
                // The buy price box must not be blank and the sell price must be strictly higher
                // than the buy price. For example, buy 3400 with sell 3500 passes, while equal
                // prices are rejected.
                if ((this.BuyPriceVauleText.Text.Trim().Length == 0)|| dopenSellPrice <= dopenBuyPrice)
                {
                    this.BuyPriceVauleText.Focus();
                    Helper.showErrorMsg("请填写有效的开仓价格！", this);
                    return;
                }
            }

            // A timeout that parses to zero stops submission with focus on the timeout box.
            int nopenTimeout = StringTools.ToInt(this.OpenTimeoutText.Text.Trim());
            if (nopenTimeout == 0)
            {
                this.OpenTimeoutText.Focus();
                Helper.showErrorMsg("请填写开仓超时！", this);
                return;
            }

            int nMaxStopLoseTimes = StringTools.ToInt(this.MaxStopLoseTimesText.Text.Trim());

            // This count is checked with <= 0, so negative values are refused as well as zero.
            if (nMaxStopLoseTimes <= 0)
            {
                this.MaxStopLoseTimesText.Focus();
                Helper.showErrorMsg("请填写最大连续止损，必须大于0！", this);
                return;
            }

            // Only the loop button is read; the form sends 1 for looping and 0 for a single run.
            bool loop = this.LoopExecButton.IsChecked == true;



            // The strategy type is 101 for a combination instrument and 100 otherwise. The same
            // number goes into the form and is passed to CreateST.
            int strategyType = (instrument.IsComb ? (int)StrategyType.DUALTRACK_COMB_TYPE : (int)StrategyType.DUALTRACK_SINGLE_TYPE);

            

            // The object is serialised with ToString and handed as text to modifyST or CreateST.
            Newtonsoft.Json.Linq.JObject form = new Newtonsoft.Json.Linq.JObject();
            form["type"] = strategyType;
            form["account"] = AccountList.SelectedAccount.AccountId;
            form["sym"] = instrument.code;
            form["vol"] = nVol;
            form["direct"] = nDirect;
            form["upperTrackPrice"] = upBound;
            form["downTracePrice"] = downBound;
            form["downLosePrice"] = stopLoseDown;
            form["upperLosePrice"] = stopLoseUp;
            form["downProfitPoint"] = stopProfitDown;
            form["upperProfitPoint"] = stopProfitUp;
            form["openPriceType"] = nopenPriceType;
            form["openBuyPrice"] = dopenBuyPrice;
            form["openSellPrice"] = dopenSellPrice;
            form["openAddTicks"] = nopenAddTicks;
            form["openTimeout"] = nopenTimeout;
            form["maxLoseTimes"] = nMaxStopLoseTimes;
            form["loop"] = loop ? 1 : 0;
            form["account"] = AccountList.SelectedAccount.AccountId;

            if (_algo != null)
            {
                // modifyST takes the stored algorithm's ID and type. Its callback parses the
                // returned JSON and applies it to that algorithm through ConditionAlgoManager. A
                // false return shows the stop-first message.
                if(!VellaTro.dll.AlvofenDll.modifyST(_algo.ID, _algo.STType, form.ToString(), delegate (string newStr) {
                    Newtonsoft.Json.Linq.JObject result = Newtonsoft.Json.Linq.JObject.Parse(newStr);
                    ConditionAlgoManager.Current.UpdateConditionAlgoParam(_algo, result);
                }))
                {
                    Helper.showErrorMsg("请先停止算法再修改！", this);
                }
            }
            else
            {
                // CreateST reports the outcome later through OnCreateAlog; a false return shows
                // the no-permission message.
                if (!VellaTro.module.gdsyn.AlgoRights.CreateST(strategyType, form.ToString(), OnCreateAlog))
                {
                    Helper.showErrorMsg("无创建此算法权限，请联系客服！", this);
                }
            }
            // Reached after either call whatever it returned, so the dialog also closes once an
            // error message has been shown.
            this.Close();
        }

        private void Button_Cancel(object sender, RoutedEventArgs e)
        {
            this.Close();
        }



        /// <summary>
        /// Error code 0 passes the returned algorithm text to ConditionAlgoManager.OnCreate; any
        /// other code is shown in the failure message.
        /// </summary>
        private void OnCreateAlog(string algoStr, int errNo)
        {
            if (errNo == 0)
            {
                ConditionAlgoManager.Current.OnCreate(algoStr);
            }
            else
            {
                Helper.showErrorMsg(string.Format("创建算法失败【{0}】!", errNo), this);
            }
        }
        private void BiDirectButton_Click(object sender, RoutedEventArgs e)
        {
            SetDirectMode(3);
        }

        private void SellButton_Click(object sender, RoutedEventArgs e)
        {
            SetDirectMode(1);
        }

        private void BuyButton_Click(object sender, RoutedEventArgs e)
        {
            SetDirectMode(2);
        }

        /// <summary>
        /// Code 1 enables only the upper band fields, code 2 only the lower band fields, and any
        /// other code enables both. This matches the bit checks in Button_Submit.
        /// </summary>
        private void SetDirectMode(int direct)
        {
            if(direct == 1)
            {
                UpBoundPriceText.IsEnabled = true;
                StopLoseUpPriceText.IsEnabled = true;
                StopProfitUpPointsText.IsEnabled = true;

                DownBoundPriceText.IsEnabled = false;
                StopLoseDownPriceText.IsEnabled = false;
                StopProfitDownPointsText.IsEnabled = false;
            }
            else if(direct == 2)
            {
                UpBoundPriceText.IsEnabled = false;
                StopLoseUpPriceText.IsEnabled = false;
                StopProfitUpPointsText.IsEnabled = false;

                DownBoundPriceText.IsEnabled = true;
                StopLoseDownPriceText.IsEnabled = true;
                StopProfitDownPointsText.IsEnabled = true;
            }
            else
            {
                UpBoundPriceText.IsEnabled = true;
                StopLoseUpPriceText.IsEnabled = true;
                StopProfitUpPointsText.IsEnabled = true;

                DownBoundPriceText.IsEnabled = true;
                StopLoseDownPriceText.IsEnabled = true;
                StopProfitDownPointsText.IsEnabled = true;
            }
        }

        private void DescButton_Click(object sender, RoutedEventArgs e)
        {
            // Shows the TRACE_STRATEGY_DESC resource string, passing an empty string as the
            // default.
            Helper.showMsg(Helper.GetResource<string>("TRACE_STRATEGY_DESC", ""), this);
        }

       
    }

}
