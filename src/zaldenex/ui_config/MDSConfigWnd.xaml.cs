using System.Collections.ObjectModel;
using System.Windows;
using VellaTro.utility;
using MahApps.Metro.Controls;
using zaldenex.core;

namespace zaldenex.ui_config
{
    public partial class MDSConfigWnd : MetroWindow
    {
        private MDSConfig m_mdsCfg;

        private ObservableCollection<TradeAddress> m_addrList = new ObservableCollection<TradeAddress>();

        public MDSConfigWnd()
        {
            InitializeComponent();

            m_mdsCfg = MDSConfig.Create();
            UserID.Text = m_mdsCfg.userID;
            UserPassword.Text = m_mdsCfg.password;
            BrokerID.Text = m_mdsCfg.brokerID;

            foreach (string addr in m_mdsCfg.address)
            {
                string[] parts = addr.Replace("tcp://", "").Split(':');
                TradeAddress item = new TradeAddress() { Ip = parts[0], Port = int.Parse(parts[1]) };
                m_addrList.Add(item);
            }

            AddressDataGrid.ItemsSource = m_addrList;
        }

        private void Add_Click(object sender, RoutedEventArgs e)
        {
            // The new row starts with TradeAddress defaults and is filled in through the grid.
            TradeAddress item = new TradeAddress();
            m_addrList.Add(item);
        }

        private void Del_Click(object sender, RoutedEventArgs e)
        {
            TradeAddress item = AddressDataGrid.SelectedItem as TradeAddress;
            if (item != null)
            {
                m_addrList.Remove(item);
            }
        }

        private void BtUpdate_Click(object sender, RoutedEventArgs e)
        {
            // Only an empty list is rejected; the Ip and Port of each row are not checked.
            if (m_addrList.Count == 0)
            {
                Helper.showErrorMsg("请填写正确的行情地址!", this);
                return;
            }

            m_mdsCfg.userID = UserID.Text.Trim();
            m_mdsCfg.password = UserPassword.Text.Trim();
            m_mdsCfg.brokerID = BrokerID.Text.Trim();
            // The list is cleared and rebuilt so that deleted rows vanish from the saved config
            // and the grid order is kept.
            m_mdsCfg.address.Clear();
            foreach (TradeAddress item in m_addrList)
            {
                m_mdsCfg.address.Add(string.Format("tcp://{0}:{1}", item.Ip, item.Port));
            }
            m_mdsCfg.Save();

            Helper.showMsg("期货行情配置修改成功，重启程序后生效.", this);
            Close();
        }

        private void BtCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
