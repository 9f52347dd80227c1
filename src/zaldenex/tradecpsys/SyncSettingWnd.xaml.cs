/*
 * Dialog that creates or edits one position-sync configuration. The parameterless constructor
 * starts blank, while the other fills every control from an existing configuration and locks both
 * account pickers. Product and instrument whitelists are edited in two observable collections;
 * adding skips exact duplicates and puts new entries at the top. Save always builds a new
 * SyncPositionConfig from the controls and joins each whitelist into a comma-separated string. It
 * then hands the config to SyncPositionConfigManager.Current.Update. When Update refuses, an error
 * about circular syncing is shown and the window stays open; otherwise the dialog returns true and
 * closes.
 */
using VellaTro.dll;
using VellaTro.module.gdsyn.model;
using VellaTro.utility;
using MahApps.Metro.Controls;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Collections.ObjectModel;

namespace zaldenex.tradecpsys
{
    public partial class SyncSettingWnd : MetroWindow
    {
        /// <summary>
        /// List index 5 stands for a tick offset of 0, so index = offset + 5; an offset of -2 is
        /// index 3, and index 7 is +2.
        /// </summary>
        private const int PRICE_TICK_INDEX_0 = 5;
 
        /// <summary>
        /// Instrument codes for the symbol whitelist, bound to TargetList.
        /// </summary>
        private ObservableCollection<string> m_targetCollection = new ObservableCollection<string>();
        /// <summary>
        /// Product names for the product whitelist, bound to ProductClassList.
        /// </summary>
        private ObservableCollection<string> m_productCollection = new ObservableCollection<string>();

        public SyncSettingWnd()
        {
            InitializeComponent();
            LoadData();
        }

        private void LoadData()
        {
            MainAccountList.Init();
            SlaveAccountList.Init();
            TradeProductComboBox.Init();
            CodesComboBox.Init();
            // The handler is assigned, not added, so it replaces any earlier callback on the price
            // type list.
            ExecPriceTypeList.SelectionChanged = PriceTypeList_SelectionChanged;
            ProductClassList.ItemsSource = m_productCollection;
            TargetList.ItemsSource = m_targetCollection;
        }

        public SyncSettingWnd(SyncPositionConfig syncConfig)
        {
            InitializeComponent();
            LoadData();
            MainAccountList.SelectedValue = syncConfig.MasterAccount;
            SlaveAccountList.SelectedValue = syncConfig.SyncAccount;
            // Reverse is stored as FXButton being checked; Save reads only ZXButton and treats
            // "not checked" as reverse.
            if(syncConfig.IsReverse)
            {
                FXButton.IsChecked = true;
            }
            else
            {
                ZXButton.IsChecked = true;
            }
            SyncPeriod.Text = syncConfig.SyncPeriod.ToString();
            EnabledTimeSyn.IsChecked = syncConfig.SyncPeriodEnabled;
            EnabledCheckBox.IsChecked = syncConfig.IsEnabled;
            SyncRate.Text = syncConfig.SyncRate.ToString();
            ExecPriceTypeList.SelectedPriceType = (OrderPriceType)syncConfig.ExecPriceType;
            // For example, a stored ExecPriceAddTick of 2 selects index 7.
            PriceExtendTickList.SelectedIndex = syncConfig.ExecPriceAddTick + PRICE_TICK_INDEX_0;
            TraceSetting.Init(syncConfig.TraceConfig);
            // Whitelists are kept as comma-separated text; null or empty adds nothing, and items
            // load in stored order.
            if(!string.IsNullOrEmpty(syncConfig.ProdWhiteList))
            {
                foreach(string prod in syncConfig.ProdWhiteList.Split(','))
                {
                    m_productCollection.Add(prod);
                }
            }
            if (!string.IsNullOrEmpty(syncConfig.SymWhiteList))
            {
                foreach (string target in syncConfig.SymWhiteList.Split(','))
                {
                    m_targetCollection.Add(target);
                }
            }
            // When editing, the master and sync accounts stay fixed, so the saved config keeps the
            // same pair.
            MainAccountList.IsEnabled = false;
            SlaveAccountList.IsEnabled = false;
        }

        private void Save_Click(object sender, RoutedEventArgs e)
        {
            // This check must come before any SelectedAccount is dereferenced below.
            if (MainAccountList.SelectedAccount == null || SlaveAccountList.SelectedAccount == null)
            {
                Helper.showErrorMsg("请选择账号！",this);
                return;
            }
            // A new object is built on every save, including edits; the config passed to the
            // constructor is never modified.
            SyncPositionConfig config = new SyncPositionConfig();
            config.MasterAccountID = MainAccountList.SelectedAccount.AccountId;
            config.MasterAccount = MainAccountList.SelectedAccount;
            config.SyncAccountID = SlaveAccountList.SelectedAccount.AccountId;
            config.SyncAccount = SlaveAccountList.SelectedAccount;
            // If neither button is checked, IsChecked is null, GetValueOrDefault gives false, and
            // the config is saved as reverse.
            config.IsReverse = !ZXButton.IsChecked.GetValueOrDefault();
            config.SyncPeriod = Helper.toInt(SyncPeriod.Text.Trim());
            config.SyncPeriodEnabled = EnabledTimeSyn.IsChecked.GetValueOrDefault();
            config.IsEnabled = EnabledCheckBox.IsChecked.GetValueOrDefault();
            config.SyncRate = Helper.toDouble(SyncRate.Text.Trim());
            config.ExecPriceType = (int)ExecPriceTypeList.SelectedPriceType;
            // Inverse of the constructor's mapping; for example, index 3 saves -2 ticks.
            config.ExecPriceAddTick = PriceExtendTickList.SelectedIndex - PRICE_TICK_INDEX_0;
            config.TraceConfig = TraceSetting.GetSetting();
            string prods = "";
            string targets = "";
            // Joins items with commas so the constructor's Split(',') reads them back; for
            // example, "a","b" becomes "a,b", and an empty collection gives "".
            foreach (string target in m_targetCollection)
            {
                if (targets.Length == 0)
                {
                    targets = target;
                }
                else
                {
                    targets = targets + "," + target;
                }
            }
            foreach (string prod in m_productCollection)
            {
                if (prods.Length == 0)
                {
                    prods = prod;
                }
                else
                {
                    prods = prods + "," + prod;
                }
            }
            config.SymWhiteList = targets;
            config.ProdWhiteList = prods;
            if (config.MasterAccount == null || config.SyncAccount == null)
            {
                Helper.showErrorMsg("请选择账号！",this);
                return;
            }
            // On refusal, the window stays open with all input kept, so the user can change the
            // accounts.
            if (!SyncPositionConfigManager.Current.Update(config))
            {
                Helper.showErrorMsg("账号添加错误，不能循环同步，请修改正确再添加！",this);
                return;
            }
            // Setting DialogResult gives the ShowDialog caller true.
            DialogResult = true;
            Close();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void PriceTypeList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if(PriceExtendTickList == null)
            {
                return;
            }
            // ANY_PRICE forces the offset back to index 5 (0 ticks) and disables the tick list.
            // Other types re-enable it but keep the current index.
            if (ExecPriceTypeList.SelectedPriceType == OrderPriceType.ANY_PRICE)
            {
                PriceExtendTickList.SelectedIndex = PRICE_TICK_INDEX_0;
                PriceExtendTickList.IsEnabled = false;
            }
            else
            {
                PriceExtendTickList.IsEnabled = true;
            }
        }

        private void AddProduct_Click(object sender, RoutedEventArgs e)
        {
            // Empty text is ignored, and duplicates are found by exact, case-sensitive comparison.
            if(string.IsNullOrEmpty(TradeProductComboBox.Text))
            {
                return;
            }
            foreach(string prod in m_productCollection)
            {
                if(prod == TradeProductComboBox.Text)
                {
                    return;
                }
            }
            m_productCollection.Insert(0,TradeProductComboBox.Text);
        }

        private void RemoveProduct_Click(object sender, RoutedEventArgs e)
        {
            // Selected items are copied first, because removing them from the bound collection
            // while enumerating SelectedItems would change that collection mid-loop.
            List<string> removeItems = new List<string>();
            foreach(var item in ProductClassList.SelectedItems)
            {
                removeItems.Add(item.ToString());
            }
            foreach(string item in removeItems)
            {
                m_productCollection.Remove(item);
            }
        }

        private void AddTarget_Click(object sender, RoutedEventArgs e)
        {
            // Only the instrument's code string is stored; with no instrument chosen, nothing is
            // added.
            if(CodesComboBox.Instrument == null)
            {
                return;
            }
            foreach(string target in m_targetCollection)
            {
                if(target == CodesComboBox.Instrument.code)
                {
                    return;
                }
            }
            m_targetCollection.Insert(0, CodesComboBox.Instrument.code);
        }

        /// <summary>
        /// Same copy-then-remove pattern as RemoveProduct_Click, applied to the instrument list.
        /// </summary>
        private void RemoveTarget_Click(object sender, RoutedEventArgs e)
        {
            List<string> removeItems = new List<string>();
            foreach(var item in TargetList.SelectedItems)
            {
                removeItems.Add(item.ToString());
            }
            foreach (string item in removeItems)
            {
                m_targetCollection.Remove(item);
            }
        }
    }
}
