/*
 * Collects a new broker's name, ID, counter type, app ID, auth code and a grid of host/port rows,
 * then builds a BrokerObject and writes it through ConfigFile. The rows live in m_dataPool, which
 * the grid edits directly and the Add and Del buttons grow or shrink; SaveBroker reads them only
 * when the add button is pressed. On success the result is kept in m_broker for the Broker
 * property and the window closes; on failure an error box is shown and the window stays open.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using VellaTro.tdcore;
using zaldenex.core;

namespace zaldenex
{
    public partial class BrokerAddWnd
    {
        /// <summary>
        /// Stays null until SaveBroker succeeds, so a caller reading Broker after the dialog closes
        /// gets null if the user cancelled or saving failed.
        /// </summary>
        private BrokerObject m_broker;
        /// <summary>
        /// Backs the address grid; each TradeAddress is one editable row, including blank rows,
        /// which SaveBroker later skips.
        /// </summary>
        private ObservableCollection<TradeAddress> m_dataPool = new ObservableCollection<TradeAddress>();

        public BrokerAddWnd()
        {
            this.InitializeComponent();

            this.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            this.Title = "新增经纪商";
            this.Loaded += BrokerAddWnd_Loaded;

            // Items are shown by counterName, and SelectedValue yields their counterType, which
            // SaveBroker casts to int; selecting index 0 gives a value to read as long as
            // CounterNameList is not empty.
            counterType.SelectedValuePath = "counterType";
            counterType.DisplayMemberPath = "counterName";
            counterType.ItemsSource = VellaTro.dll.AlvofenDll.CounterNameList;
            counterType.SelectedIndex = 0;
        }

        private void BrokerAddWnd_Loaded(object sender, RoutedEventArgs e)
        {
            // Seeds the grid with one blank row so there is a place to type the first address.
            for (int i = 0; i < 1; i++)
            {
                TradeAddress tradeAddress = new TradeAddress();
                m_dataPool.Add(tradeAddress);
            }
            this.AddressDataGrid.ItemsSource = m_dataPool;
        }

        public BrokerObject Broker
        {
            get { return m_broker; }
        }

        private void Add_Click(object sender, RoutedEventArgs e)
        {
            TradeAddress tradeAddress = new TradeAddress();
            m_dataPool.Add(tradeAddress);
        }

        private void Del_Click(object sender, RoutedEventArgs e)
        {
            // Only the selected row is removed; with nothing selected the click does nothing.
            TradeAddress tradeAddress = this.AddressDataGrid.SelectedItem as TradeAddress;
            if (null != tradeAddress)
            {
                m_dataPool.Remove(tradeAddress);
            }
        }

        private void BtCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void BtAdd_Click(object sender, RoutedEventArgs e)
        {
            // SaveBroker shows its own error messages, so on false the window is simply left open
            // for correction.
            if (this.SaveBroker())
            {
                VellaTro.utility.Helper.showMsg("添加经纪商成功!");
                this.Close();
            }
        }

        /// <summary>
        /// 保存切换的经纪商
        /// </summary>
        private bool SaveBroker()
        {
            try
            {
                List<string> addressList = new List<string>();
                foreach (var acc in m_dataPool)
                {
                    var ip = (acc.Ip ?? "").Trim();
                    if (ip.Length > 0 && acc.Port > 0)
                    {
                        var address = string.Format("tcp://{0}:{1}", ip, acc.Port);
                        bool isExist = false;
                        foreach (string networkAddress in addressList)
                        {
                            if (networkAddress == address)
                            {
                                isExist = true;
                                break;
                            }
                        }
                        if (false == isExist)
                        {
                            addressList.Add(address);
                        }
                    }
                }

                BrokerObject broker = new BrokerObject();
                broker.brokerName = BrokerName.Text.Trim();
                broker.brokerID = BrokerID.Text.Trim();
                broker.brokerType = (int)counterType.SelectedValue;
                broker.appID = appID.Text.Trim();
                broker.authCode = authCode.Text.Trim();
                broker.address = new List<BrokerObject.Address>();
                // Validation runs after the object is built: at least one usable address plus a
                // non-empty name and ID are required, while appID and authCode may be empty.
                if (addressList.Count == 0 || broker.brokerName.Length == 0 || broker.brokerID.Length == 0)
                {
                    VellaTro.utility.Helper.showErrorMsg("配置填写错误，请重新填写，如有疑问可联系技术支持!");
                    return false;
                }

                // Adds three address entries of type future, option and common, and all three
                // point at the same addressList instance.
                BrokerObject.Address address0 = new BrokerObject.Address();
                address0.name = "期货";
                address0.type = "future";
                address0.trade = addressList;
                broker.address.Add(address0);

                address0 = new BrokerObject.Address();
                address0.name = "期权";
                address0.type = "option";
                address0.trade = addressList;
                broker.address.Add(address0);

                address0 = new BrokerObject.Address();
                address0.name = "期货期权";
                address0.type = "common";
                address0.trade = addressList;
                broker.address.Add(address0);

                // A stored broker counts as the same one only when both ID and name match; the
                // first match is removed before the new broker is appended, and the break keeps
                // the foreach from continuing over the changed list.
                List<BrokerObject> brokerList = ConfigFile.GetBrokers();
                foreach(BrokerObject brokerOne in brokerList)
                {
                    if (brokerOne.brokerID == broker.brokerID && brokerOne.brokerName == broker.brokerName)
                    {
                        brokerList.Remove(brokerOne);
                        break;
                    }
                }
                brokerList.Add(broker);

                ConfigFile.AddBroker(broker);
                m_broker = broker;

                return true;
            }
            catch (Exception)
            {
                // Any exception while building or writing ends here, including a failed int cast
                // of counterType's value, and the method returns false.
                VellaTro.utility.Helper.showErrorMsg("添加经纪商到配置文件【brokers.json】失败，请联系技术支持!");
                return false;
            }
        }
    }

    /// <summary>
    /// Row model for the address grid; Port defaults to 0, which SaveBroker treats as unset.
    /// </summary>
    internal class TradeAddress
    {
        public string Ip { get; set; }

        public int Port { get; set; }
    }

}
