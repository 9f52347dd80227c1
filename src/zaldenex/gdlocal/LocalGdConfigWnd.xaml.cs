/*
 * Lets the user create or edit one local copy-trading rule: the account to follow, the account
 * that trades, volume ratio and limits, price type and tick offset for opening and closing, a
 * product and instrument whitelist, and direction and signal settings. The first constructor sets
 * up the pickers and the defaults. The second constructor runs the first, then loads an existing
 * LocalGdConfig into the controls. Save_Click reads every control back into a new LocalGdConfig,
 * checks that the trading account is authorized, and passes the config to the handler given at
 * construction. The window closes only when that handler returns true.
 */
using VellaTro.dll;
using VellaTro.gdsyn;
using VellaTro.gdsyn.model;
using VellaTro.tdcore;
using VellaTro.utility;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using zaldenex.crystal.cmpt;

namespace zaldenex.gdlocal
{
    /// <summary>
    /// 本地跟单配置窗口
    /// </summary>
    public partial class LocalGdConfigWnd : MahApps.Metro.Controls.MetroWindow
    {
        /// <summary>
        /// Receives the finished config on save. Its return value decides whether the window
        /// closes, so the caller can reject a rule and keep the form open.
        /// </summary>
        private Func<LocalGdConfig, bool> m_handler;
        /// <summary>
        /// Holds the single instrument codes shown in TargetList. AddTarget_Click inserts new codes
        /// at the front and skips duplicates.
        /// </summary>
        private ObservableCollection<string> m_targetCollection = new ObservableCollection<string>();
        /// <summary>
        /// Holds the product classes shown in ProductClassList. AddProduct_Click inserts new
        /// entries at the front and skips duplicates.
        /// </summary>
        private ObservableCollection<string> m_productCollection = new ObservableCollection<string>();
        /// <summary>
        /// In the tick-offset lists, index 5 means an offset of zero. A stored offset is the index
        /// minus 5, and an index is the offset plus 5. For example, offset -2 maps to index 3, and
        /// index 7 maps back to +2.
        /// </summary>
        private const int PRICE_TICK_INDEX_0 = 5;  //对价；实际偏移值 5-5=0；
        public LocalGdConfigWnd(Func<LocalGdConfig, bool> handler)
        {
            m_handler = handler;
            InitializeComponent();
            // These pickers are initialized here, before the editing constructor scans their Items
            // for the saved account IDs.
            MainAccountList.Init();
            SlaveAccountList.Init();
            TradeProductComboBox.Init();
            CodesComboBox.Init();

            MarginRiskRate.Text = "1"; //保证金风控  默认100%
            TradeVolRate.Text = "1";
            MinTradeVol.Text = "1";
            MaxTradeVol.Text = "10";
            // Both price types start at the first entry. The selection handlers below treat index
            // 2 of these lists as the market price.
            OpenPriceTypeList.SelectedIndex = 0;
            ClosePriceTypeList.SelectedIndex = 0;
            ProductClassList.ItemsSource = m_productCollection;
            TargetList.ItemsSource = m_targetCollection;
            NormalDirect.IsChecked = true;
            EnabledCheckBox.IsChecked = true;
            // Starts with open signal index 0 and close signal index 1, the same pair that
            // ZXGD_Click sets.
            OpenSignalType.SelectedIndex = 0;
            CloseSignalType.SelectedIndex = 1;
        }
        /// <summary>
        /// Editing mode: runs the default setup first, then overwrites the controls with the values
        /// of fm. Accounts are matched by AccountId among the list items; if no item matches, that
        /// selection stays unchanged.
        /// </summary>
        public LocalGdConfigWnd(LocalGdConfig fm, Func<LocalGdConfig, bool> handler)
          : this(handler)
        {
            foreach (var o in SlaveAccountList.Items)
            {
                // The as cast assumes each item is an AccountComboItem. The loop stops at the
                // first matching ID.
                if ((o as zaldenex.crystal.cmpt.AccountComboItem).Key.AccountId == fm.TradeAccountID)
                {
                    SlaveAccountList.SelectedItem = o;
                    break;
                }
            }

            // Setting SelectedIndex can raise OCModeComboBox_SelectionChanged, which resets the
            // margin rate text to 1. That is why the saved rate is written after this line.
            OCModeComboBox.SelectedIndex = fm.CloseFirstMode;
            if (GDCloseFirstModeTool.IsCloseFirst(fm.CloseFirstMode))
            {
                MarginRiskRate.IsEnabled = false;
            }
            MarginRiskRate.Text = fm.MarginRiskRate.ToString();
            TradeVolRate.Text = fm.VolRate.ToString();
            MinTradeVol.Text = fm.MinVol.ToString();
            MaxTradeVol.Text = fm.MaxVol.ToString();
            foreach (var o in MainAccountList.Items)
            {
                if ((o as zaldenex.crystal.cmpt.AccountComboItem).Key.AccountId == fm.MasterAccountID)
                {
                    MainAccountList.SelectedItem = o;
                    break;
                }
            }
            // The price types are set before the tick offsets. The market-price handler may reset
            // and lock a tick list, and the offsets from fm are then applied after it has run.
            OpenPriceTypeList.SelectedValue = fm.PriceType;
            ClosePriceTypeList.SelectedValue = fm.ClosePriceType;
            // For example, an OpenAddPriceTick of 1 selects index 6.
            OpenPriceExtendTickList.SelectedIndex = fm.OpenAddPriceTick + PRICE_TICK_INDEX_0;
            ClosePriceExtendTickList.SelectedIndex = fm.CloseAddPriceTick + PRICE_TICK_INDEX_0;
            // Stored whitelist entries are appended in their stored order, while entries added by
            // the user go to the front.
            foreach (string t in fm.WhiteList.ProductClassSet)
            {
                m_productCollection.Add(t);
            }
            foreach (string t in fm.WhiteList.TargetSet)
            {
                m_targetCollection.Add(t);
            }
            EnabledCheckBox.IsChecked = fm.IsEnabled;
            // Only ReverseDirect is set from fm. NormalDirect keeps the check given in the base
            // constructor.
            ReverseDirect.IsChecked = fm.IsReversed;
            OpenSignalType.SelectedIndex = fm.OpenSignalSourceValue;
            CloseSignalType.SelectedIndex = fm.CloseSignalSourceValue;
        }
        /// <summary>
        /// 添加品种
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void AddProduct_Click(object sender, RoutedEventArgs e)
        {
            // Does nothing for empty text or for a product already listed. The duplicate
            // comparison is exact and case-sensitive.
            if (string.IsNullOrEmpty(TradeProductComboBox.Text))
            {
                return;
            }
            foreach (string t in m_productCollection)
            {
                if (t == TradeProductComboBox.Text)
                {
                    return;
                }
            }
            m_productCollection.Insert(0, TradeProductComboBox.Text);
        }
        /// <summary>
        /// 移除品种
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RemoveProduct_Click(object sender, RoutedEventArgs e)
        {
            // The selected items are copied first, because removing from the collection while
            // enumerating SelectedItems would change that collection during the loop and throw.
            List<string> list = new List<string>();
            foreach (object o in ProductClassList.SelectedItems)
            {
                list.Add(o.ToString());
            }
            foreach (string key in list)
            {
                m_productCollection.Remove(key);
            }
        }
        /// <summary>
        /// 添加单品种
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void AddTarget_Click(object sender, RoutedEventArgs e)
        {
            // Only an instrument chosen in CodesComboBox is added, by its code. Duplicates are
            // skipped and new codes go to the front.
            if (CodesComboBox.Instrument == null)
            {
                return;
            }
            foreach (string t in m_targetCollection)
            {
                if (t == CodesComboBox.Instrument.code)
                {
                    return;
                }
            }
            m_targetCollection.Insert(0, CodesComboBox.Instrument.code);
        }
        /// <summary>
        /// 移除单品种
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RemoveTarget_Click(object sender, RoutedEventArgs e)
        {
            // Uses the same copy-then-remove pattern as RemoveProduct_Click.
            List<string> list = new List<string>();
            foreach (object o in TargetList.SelectedItems)
            {
                list.Add(o.ToString());
            }
            foreach (string key in list)
            {
                m_targetCollection.Remove(key);
            }
        }
        /// <summary>
        /// 保存
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Save_Click(object sender, RoutedEventArgs e)
        {
            // Any parse failure below, such as non-numeric volume text, lands in the catch. The
            // catch shows the invalid-input tip and nothing is saved.
            try
            {
                // Without a selected main account, the click is ignored silently.
                if (MainAccountList.SelectedValue == null)
                {
                    return;
                }
                FutTradeAccount slaveAcc= SlaveAccountList.SelectedValue as FutTradeAccount;
                // Authorization is checked for the trading account before any config is built. On
                // refusal, the error is shown on the UI thread and the handler is not called.
                if (!LGDClient.Current.IsAuthAccount(slaveAcc.AccountId)) {
                    Helper.ExecInMain(this,()=> {
                        Helper.showErrorMsg($"规则设置失败，请联系技术支持人员授权！", this);
                    });
                    return;
                }
                LocalGdConfig localGdConfig = new LocalGdConfig();
                localGdConfig.TradeAccountID = slaveAcc.AccountId;
                localGdConfig.TradeAccount = slaveAcc;
                localGdConfig.CloseFirstMode = OCModeComboBox.SelectedIndex;
                // Values are trimmed and parsed with no range check here. MinVol and MaxVol must
                // be whole numbers, so "2.5" fails int.Parse and goes to the catch.
                localGdConfig.MarginRiskRate = double.Parse(MarginRiskRate.Text.Trim());
                localGdConfig.VolRate = double.Parse(TradeVolRate.Text.Trim());
                localGdConfig.MinVol = int.Parse(MinTradeVol.Text.Trim());
                localGdConfig.MaxVol = int.Parse(MaxTradeVol.Text.Trim());
                localGdConfig.MasterAccountID = MainAccountList.SelectedAccount.AccountId;
                localGdConfig.MasterTradeAccount = MainAccountList.SelectedAccount;
                // The selected value is unboxed straight to int, so the price-type items must
                // carry int values. The same values are used by the editing constructor to select
                // the type.
                localGdConfig.PriceType = (int)OpenPriceTypeList.SelectedValue;
                // Converts the list index back to a signed offset; for example, index 3 gives -2.
                localGdConfig.OpenAddPriceTick = OpenPriceExtendTickList.SelectedIndex - PRICE_TICK_INDEX_0;
                localGdConfig.ClosePriceType = (int)ClosePriceTypeList.SelectedValue;
                localGdConfig.CloseAddPriceTick = ClosePriceExtendTickList.SelectedIndex - PRICE_TICK_INDEX_0;
                foreach (string t in m_targetCollection)
                {
                    localGdConfig.WhiteList.AddTarget(t);
                }
                foreach (string t in m_productCollection)
                {
                    localGdConfig.WhiteList.AddProductClass(t);
                }
                // An unset or indeterminate checkbox counts as false.
                localGdConfig.IsEnabled = EnabledCheckBox.IsChecked.GetValueOrDefault();
                localGdConfig.IsReversed = ReverseDirect.IsChecked.GetValueOrDefault();
                localGdConfig.OpenSignalSourceValue = OpenSignalType.SelectedIndex;
                localGdConfig.CloseSignalSourceValue = CloseSignalType.SelectedIndex;
                // The window stays open when the handler returns false, so the user can correct
                // the rule.
                if (m_handler(localGdConfig))
                {
                    Close();
                }
            }
            catch (Exception)
            {
                Helper.showErrorMsg((string)Application.Current.FindResource("INPUT_INVALID_TIP"));
            }
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// The null guard covers selection changes raised during InitializeComponent, before
        /// MarginRiskRate exists. Any mode change resets the rate to 1, meaning 100%. The field is
        /// enabled only for modes that are not close-first.
        /// </summary>
        private void OCModeComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (MarginRiskRate != null)
            {
                MarginRiskRate.IsEnabled = !GDCloseFirstModeTool.IsCloseFirst(OCModeComboBox.SelectedIndex);
                MarginRiskRate.Text = "1";
            }
        }

        /// <summary>
        /// Index 2 is the market price. For it, the tick offset is forced to index 5, meaning zero,
        /// and locked. Any other type re-enables the offset list.
        /// </summary>
        private void OpenPriceTypeList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (OpenPriceExtendTickList == null)
            {
                return;
            }
            if (OpenPriceTypeList.SelectedIndex == 2) //市价
            {
                OpenPriceExtendTickList.SelectedIndex = PRICE_TICK_INDEX_0;
                OpenPriceExtendTickList.IsEnabled = false;
                return;
            }
            OpenPriceExtendTickList.IsEnabled = true;
        }

        /// <summary>
        /// Applies the same market-price rule as the open side, to the close price list.
        /// </summary>
        private void ClosePriceTypeList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (ClosePriceExtendTickList == null)
            {
                return;
            }         
            if (ClosePriceTypeList.SelectedIndex == 2)//市价
            {
                ClosePriceExtendTickList.SelectedIndex = PRICE_TICK_INDEX_0;
                ClosePriceExtendTickList.IsEnabled = false;
                return;
            }
            ClosePriceExtendTickList.IsEnabled = true;
        }

        /// <summary>
        /// Preset: open signal from index 0, close signal from index 1.
        /// </summary>
        private void ZXGD_Click(object sender, RoutedEventArgs e)
        {
            OpenSignalType.SelectedIndex = 0;
            CloseSignalType.SelectedIndex = 1;
        }

        /// <summary>
        /// Preset: both open and close signals from index 1.
        /// </summary>
        private void FXGD_Click(object sender, RoutedEventArgs e)
        {
            OpenSignalType.SelectedIndex = 1;
            CloseSignalType.SelectedIndex = 1;
        }
    }
}
