/*
 * Edits one copy-trading rule and hands it back as a LocalGdConfig. The constructors fill the
 * account pickers, whitelists, tick offsets and the two GDHelperPanel guard settings, either with
 * defaults or from an existing config. Selection handlers keep dependent controls in step:
 * close-first mode locks the margin rate, price type 2 locks the tick offset, and the signal
 * source sets each panel's mode. Save_Click checks the following account's authorisation, reads
 * every control back into a new config and passes it to the caller's handler; the window closes
 * only when that handler returns true.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using VellaTro.gdsyn;
using VellaTro.gdsyn.model;
using VellaTro.tdcore;
using VellaTro.utility;
using zaldenex.crystal.cmpt;

namespace zaldenex.tradecpsys
{
    /// <summary>
    /// GDSettingWnd.xaml 的交互逻辑
    /// </summary>
    public partial class GDSettingWnd : MahApps.Metro.Controls.MetroWindow
    {
        //常量定义
        private const int PRICE_TICK_INDEX_0 = 5;

        /// <summary>
        /// Called once per successful read in Save_Click; its return value decides whether the
        /// window closes, so a false return keeps the user's input on screen.
        /// </summary>
        private Func<LocalGdConfig, bool> m_handler;
        /// <summary>
        /// Bound as TargetList.ItemsSource in the constructor, so Insert and Remove show in the
        /// list at once; the add handler keeps entries unique.
        /// </summary>
        private ObservableCollection<string> m_targetCollection = new ObservableCollection<string>();
        private ObservableCollection<string> m_productCollection = new ObservableCollection<string>();

        /// <summary>
        /// With isNew false the guard panels get no defaults here, because the editing constructor
        /// calls Init on them with the stored models.
        /// </summary>
        public GDSettingWnd(Func<LocalGdConfig, bool> handler, bool isNew)
        {
            m_handler = handler;
            this.InitializeComponent();
            MainAccountList.Init();
            SlaveAccountList.Init();
            TradeProductComboBox.Init();
            CodesComboBox.Init();
            ProductClassList.ItemsSource = m_productCollection;
            TargetList.ItemsSource = m_targetCollection;
            if (isNew)//如果是新增设置
            {
                // Setting IsChecked in code raises no Click, so ZXGD_Click does not run; the XAML
                // default signal indices (0 and 1) already match what it would set.
                NormalDirect.IsChecked = true;
                OpenSetting.Init(new GDGuardModel()
                {
                    OrderModeCancelTimeout = 3000,
                    OrderPriceType = GDGuardModel.FollowPriceType.LAST_PRICE,
                    AddPriceTick = 1,
                    OrderTimeout = 1000,
                    RetryTimes = 3
                });
                CloseSetting.Init(new GDGuardModel()
                {
                    CancelByTimeout = 5000,
                    OrderPriceType = GDGuardModel.FollowPriceType.ANY_PRICE
                });
            }
            // Applied here because the XAML default indices may raise SelectionChanged before the
            // panels exist, when the handlers skip the call.
            OpenSetting.SetMode(OpenSignalType.SelectedIndex == 0);
            CloseSetting.SetMode(CloseSignalType.SelectedIndex == 0);
        }

        /// <summary>
        /// Chains to the basic constructor with isNew false and then loads fm; the following
        /// account is selected only when isUpdate is true, otherwise it stays empty.
        /// </summary>
        public GDSettingWnd(bool isUpdate, LocalGdConfig fm, Func<LocalGdConfig, bool> handler) : 
            this(handler,false)
        {
            if (isUpdate)//如果是编辑设置
            {
                // Matches by AccountId; if no item matches, nothing is selected and saving will
                // fail.
                for (int i = 0; i < SlaveAccountList.Items.Count; ++i)
                {
                    if ((SlaveAccountList.Items[i] as AccountComboItem).Key.AccountId == fm.TradeAccountID)
                    {
                        SlaveAccountList.SelectedItem = SlaveAccountList.Items[i];
                        break;
                    }
                }
            }
            for (int k = 0; k < MainAccountList.Items.Count; ++k)
            {
                if ((MainAccountList.Items[k] as AccountComboItem).Key.AccountId == fm.MasterAccountID)
                {
                    MainAccountList.SelectedItem = MainAccountList.Items[k];
                    break;
                }
            }      
            // Must come before the MarginRiskRate text is written, because a real selection change
            // resets that text to "1".
            OCModeComboBox.SelectedIndex = fm.CloseFirstMode;
            // Needed because setting the same index that is already selected raises no
            // SelectionChanged, so the handler would not disable the box.
            if (GDCloseFirstModeTool.IsCloseFirst(fm.CloseFirstMode))
            {
                MarginRiskRate.IsEnabled = false;
            }
            MarginRiskRate.Text = "" + fm.MarginRiskRate;
            TradeVolRate.Text = "" + fm.VolRate;
            MinTradeVol.Text = "" + fm.MinVol;
            MaxTradeVol.Text = "" + fm.MaxVol;
            // Price types go first: price type 2 makes the handler reset the tick list to index 5,
            // and the following lines then load the stored offsets over it.
            OpenPriceTypeList.SelectedValue = fm.PriceType;
            ClosePriceTypeList.SelectedValue = fm.ClosePriceType;

            // The tick list runs from -5 to +5, so an offset maps to offset + 5; a stored offset
            // of 2 selects index 7, the "2" item.
            OpenPriceExtendTickList.SelectedIndex = fm.OpenAddPriceTick + PRICE_TICK_INDEX_0;
            ClosePriceExtendTickList.SelectedIndex = fm.CloseAddPriceTick + PRICE_TICK_INDEX_0;

            foreach (string str in fm.WhiteList.ProductClassSet)
            {
                m_productCollection.Add(str);
            }

            foreach (var target in fm.WhiteList.TargetSet)
            {
                m_targetCollection.Add(target);
            }

            ReverseDirect.IsChecked = fm.IsReversed;
            // These assignments raise the signal handlers, but the panels are initialised
            // afterwards, so SetMode is applied again below.
            OpenSignalType.SelectedIndex = fm.OpenSignalSourceValue;
            CloseSignalType.SelectedIndex = fm.CloseSignalSourceValue;

            OpenSetting.Init(fm.OpenGuardModel);
            CloseSetting.Init(fm.CloseGuardModel); 
            OpenSetting.SetMode(OpenSignalType.SelectedIndex == 0);
            CloseSetting.SetMode(CloseSignalType.SelectedIndex == 0);
        }

        /// <summary>
        /// Normal direction follows opens on the first signal source (order signals) and closes on
        /// the second (fill signals); setting the indices raises their handlers, which update the
        /// panel modes.
        /// </summary>
        private void ZXGD_Click(object sender, RoutedEventArgs e)
        {
            OpenSignalType.SelectedIndex = 0;
            CloseSignalType.SelectedIndex = 1;            
        }

        /// <summary>
        /// Reverse direction uses the second source (fill signals) for both open and close.
        /// </summary>
        private void FXGD_Click(object sender, RoutedEventArgs e)
        {
            OpenSignalType.SelectedIndex = 1;
            CloseSignalType.SelectedIndex = 1;
        }

        private void OCModeComboBox_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // The handler can run during InitializeComponent, before MarginRiskRate exists. Each
            // real change turns the field off for close-first modes and resets it to "1".
            if(this.MarginRiskRate != null)
            {
                this.MarginRiskRate.IsEnabled = !GDCloseFirstModeTool.IsCloseFirst(this.OCModeComboBox.SelectedIndex);
                this.MarginRiskRate.Text = "1";
            }
        }

        private void OpenPriceTypeList_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // Returns early when the event fires before the tick list has been created.
            if (this.OpenPriceExtendTickList == null)
            {
                return;
            }
            // Price type 2 pins the offset to index 5, which is 0 ticks, and locks the list so
            // Save_Click reads 0.
            if (this.OpenPriceTypeList.SelectedIndex == 2)
            {
                this.OpenPriceExtendTickList.SelectedIndex = PRICE_TICK_INDEX_0;
                this.OpenPriceExtendTickList.IsEnabled = false;
            }
            else
            {
                this.OpenPriceExtendTickList.IsEnabled = true;
            }
        }

        private void ClosePriceTypeList_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // Same guard and rule as the open side, applied to the close tick list.
            if (this.ClosePriceExtendTickList == null)
            {
                return;
            }
            if (this.ClosePriceTypeList.SelectedIndex == 2)
            {
                this.ClosePriceExtendTickList.SelectedIndex = PRICE_TICK_INDEX_0;
                this.ClosePriceExtendTickList.IsEnabled = false;
            }
            else
            {
                this.ClosePriceExtendTickList.IsEnabled = true;
            }
        }

        private void AddProduct_Click(object sender, RoutedEventArgs e)
        {
            // Empty text and exact, case-sensitive duplicates are ignored; new entries go to the
            // top of the list.
            if (string.IsNullOrEmpty(TradeProductComboBox.Text))
            {
                return;
            }

            foreach(string item in m_productCollection)
            {
                if(item == TradeProductComboBox.Text)
                {
                    return;
                }
            }

            m_productCollection.Insert(0, TradeProductComboBox.Text);
        }

        private void RemoveProduct_Click(object sender, RoutedEventArgs e)
        {
            // The selection is copied first because removing items from the bound collection also
            // changes SelectedItems, which would break enumeration. Remove deletes one matching
            // entry, and entries are unique.
            List<string> temp = new List<string>();
            foreach (var item in ProductClassList.SelectedItems)
            {
                temp.Add(item.ToString());
            }
            foreach (string tempStr in temp)
            {
                m_productCollection.Remove(tempStr);
            }
        }

        private void AddTarget_Click(object sender, RoutedEventArgs e)
        {
            // Only a resolved instrument can be added, and its code is what gets stored; free text
            // typed into the box is not.
            if(CodesComboBox.Instrument == null)
            {
                return;
            }

            foreach (var item in m_targetCollection)
            {
                if (item == CodesComboBox.Instrument.code)
                {
                    return;
                }
            }

            m_targetCollection.Insert(0, CodesComboBox.Instrument.code);
        }

        private void RemoveTarget_Click(object sender, RoutedEventArgs e)
        {
            List<string> temp = new List<string>();
            foreach(var item in TargetList.SelectedItems)
            {
                temp.Add(item.ToString());
            }
            foreach(string tempStr in temp)
            {
                m_targetCollection.Remove(tempStr);
            }
        }

        
        private void Save_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // With no leading account the save stops silently, with no message.
                if (MainAccountList.SelectedValue == null)
                {
                    return;
                }
                // If no following account is selected this is null, and the AccountId access
                // throws into the catch below, which shows the generic input error.
                FutTradeAccount slaveAccount = SlaveAccountList.SelectedValue as FutTradeAccount;
                bool isAuth = LGDClient.Current.IsAuthAccount(slaveAccount.AccountId);
                if (!isAuth)
                {
                    Helper.ExecInMain(this, new Action(()=> {
                        // An unauthorised following account stops the save before any field is
                        // parsed.
                        Helper.showErrorMsg("规则设置失败，请联系技术支持人员授权！", this);
                    }));      
                    return;
                }
                LocalGdConfig fm = new LocalGdConfig();
                fm.TradeAccountID = slaveAccount.AccountId;
                fm.TradeAccount = slaveAccount;
                fm.CloseFirstMode = OCModeComboBox.SelectedIndex;
                // The Parse calls follow the current culture; text that is not a number throws and
                // ends in the catch, so a partly filled config is never handed on.
                fm.MarginRiskRate = double.Parse(MarginRiskRate.Text.Trim());
                fm.VolRate = double.Parse(TradeVolRate.Text.Trim());
                fm.MinVol = int.Parse(MinTradeVol.Text.Trim());
                fm.MaxVol = int.Parse(MaxTradeVol.Text.Trim());
                fm.MasterAccountID = MainAccountList.SelectedAccount.AccountId;
                fm.MasterTradeAccount = MainAccountList.SelectedAccount;
                fm.PriceType = (int)OpenPriceTypeList.SelectedValue;
                // Reverses the index mapping: index 3 gives 3 - 5 = -2 ticks.
                fm.OpenAddPriceTick = OpenPriceExtendTickList.SelectedIndex - PRICE_TICK_INDEX_0;
                fm.ClosePriceType = (int)ClosePriceTypeList.SelectedValue;
                fm.CloseAddPriceTick = ClosePriceExtendTickList.SelectedIndex - PRICE_TICK_INDEX_0;

                foreach (var item in m_targetCollection)
                {
                    fm.WhiteList.AddTarget(item);
                }

                foreach (var item in m_productCollection)
                {
                    fm.WhiteList.AddProductClass(item);
                }

                // Every saved rule starts disabled; the handler receives it in that state.
                fm.IsEnabled = false;
                fm.IsReversed = ReverseDirect.IsChecked.GetValueOrDefault();
                fm.OpenSignalSourceValue = OpenSignalType.SelectedIndex;
                fm.CloseSignalSourceValue = CloseSignalType.SelectedIndex;

                fm.OpenGuardModel = OpenSetting.GetSetting();
                fm.CloseGuardModel = CloseSetting.GetSetting();

                // The handler decides whether the rule is accepted; on false the window stays open
                // with the entered values.
                if (m_handler.Invoke(fm))
                {
                    this.Close();
                }

            }
            catch (Exception)
            {
                // Any exception in the save path, including parse and cast failures, shows only
                // this one resource message.
                Helper.showErrorMsg(Application.Current.FindResource("INPUT_INVALID_TIP") as string, null);
            }
        }


        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void OpenSignalType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The null check covers the event raised by the XAML default index while the panel
            // does not yet exist.
            if (this.OpenSetting != null)
            {
                this.OpenSetting.SetMode(OpenSignalType.SelectedIndex == 0);          
            }
        }

        private void CloseSignalType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (this.CloseSetting != null)
            {
                // Index 0 selects one mode and any other index selects the other; the close side
                // defaults to index 1 in XAML.
                this.CloseSetting.SetMode(CloseSignalType.SelectedIndex == 0);
            }
        }
    }
}
