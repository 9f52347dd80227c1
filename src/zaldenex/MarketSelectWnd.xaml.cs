/*
 * Lets the user pick a market-data address from the configured brokers and their lines, optionally
 * restoring and saving the choice in the app configuration. Choosing a broker rebuilds the address
 * list through SelectAddress. On load, the saved broker and address are reselected when the saved
 * flag is set. Submitting stores the choice, then saves the configuration and starts the market
 * feed on a background task. The dialog result tells the caller whether to go on.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using VellaTro.utility;
using VellaTro.dll;
using zaldenex.core;

namespace zaldenex
{
    /// <summary>
    /// MarketSelectWnd.xaml 的交互逻辑
    /// </summary>
    public partial class MarketSelectWnd : MahApps.Metro.Controls.MetroWindow
    {
        List<MarketAddress> marketList = null;

        public MarketSelectWnd()
        {
            InitializeComponent();
            marketList = ConfigFile.GetMarketAddress();

            // A null list leaves the broker combo empty, so Loaded selects nothing.
            if (marketList != null)
            {
                var brokerNames = new List<string>();
                foreach (var market in marketList)
                {
                    brokerNames.Add(market.brokerName);
                }
                BrokerCop.ItemsSource = brokerNames;
            }

            this.Loaded += MarketSelectWnd_Loaded;
        }

        void MarketSelectWnd_Loaded(object sender, RoutedEventArgs e)
        {
            if (BrokerCop.Items.Count > 0)
            {
                if (ConfigFile.AppCfg != null
                    && ConfigFile.AppCfg.market != null
                    && ConfigFile.AppCfg.market.saved == true)
                {
                    // Setting the broker raises BrokerCop_SelectionChanged, which fills
                    // AddressList at once, so the loop below can search it.
                    BrokerCop.SelectedItem = ConfigFile.AppCfg.market.brokerName;
                    var len = AddressList.Items.Count;
                    for (var i = 0; i < len; i++)
                    {
                        var item = AddressList.Items[i] as CounterAddress;

                        if (item.Line == ConfigFile.AppCfg.market.lineName
                            && item.Address == ConfigFile.AppCfg.market.address)
                        {
                            AddressList.SelectedIndex = i;
                            SaveCheck.IsChecked = true;
                            return;
                        }
                    }
                }
                // Reached when nothing was saved or the saved address was not found; the first
                // broker is chosen instead.
                BrokerCop.SelectedIndex = 0;
            }
        }

        private class CounterAddress
        {
            public string Line { get; set; }
            public string Name { get; set; }
            public string Address { get; set; }
        }


        private void BrokerCop_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            SelectAddress();
        }

        private void SelectAddress()
        {
            try
            {
                var addrList = new List<CounterAddress>();
                // Uses the broker combo's index into marketList, so both must keep the order built
                // in the constructor. An index of -1 or a null list throws, and the message is
                // shown as an error.
                foreach (var line in marketList[BrokerCop.SelectedIndex].lines)
                {
                    foreach (var addr in line.address)
                    {
                        CounterAddress item = new CounterAddress();
                        item.Line = line.name;
                        item.Name = string.Format("{0}-{1}", line.name,addr.Replace("tcp://",""));
                        item.Address = addr;
                        addrList.Add(item);
                    }
                }


                AddressList.SelectedValuePath = "Address";
                AddressList.DisplayMemberPath = "Name";
                AddressList.ItemsSource = addrList;
                AddressList.SelectedIndex = 0;
            }
            catch (Exception ex)
            {
                Helper.showErrorMsg(ex.Message, this);
            }
        }

        private void BtnSubmit_Click(object sender, RoutedEventArgs e)
        {
            var ca = AddressList.SelectedItem as CounterAddress;
            if (ca != null)
            {
                if (ConfigFile.AppCfg == null)
                    ConfigFile.AppCfg = new AppConfig();

                ConfigFile.AppCfg.market.brokerName = BrokerCop.SelectedItem as string;
                ConfigFile.AppCfg.market.lineName = ca.Line;
                ConfigFile.AppCfg.market.address = ca.Address;
                // The saved flag decides whether the next Loaded restores this choice.
                if (SaveCheck.IsChecked.Value)
                    ConfigFile.AppCfg.market.saved = true;
                else
                    ConfigFile.AppCfg.market.saved = false;

                // Runs off the UI thread so the DLL calls do not block it; the dialog closes
                // without waiting for them.
                Helper.ExecTaskWithCatch(delegate()
                {
                    ConfigFile.SaveAppConfig();
                    AlvofenDll.setMarketAddress(ca.Address);
                    AlvofenDll.startMarket(ConfigFile.AppCfg.subscribeMode);
                }
                );
                
            }

            // DialogResult is true even when no address is selected, in which case nothing is
            // stored or started.
            this.DialogResult = true;
            this.Close();
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }
    }
}
