/*
 * Shows each trading account as a closable tab in accountGroupTabCtrl. Accounts whose CounterType
 * is WP get a TradeAccountPanelWP and all others get a TradeAccountPanel. The constructor loads
 * every account from SystemData.Current. AddAccount, UpdateAccount and DelAccount keep
 * m_accountTabDict, keyed by AccountId, in step with the tab control, so later calls can find an
 * account's tab. A tab's close button removes the tab from the control by matching the tab Name
 * stored in the button's Tag.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using VellaTro.tdcore;

namespace zaldenex.tradesys
{
    /// <summary>
    /// TradeAccountGroupUI.xaml 的交互逻辑
    /// </summary>
    public partial class TradeAccountGroupUI : UserControl
    {
        /// <summary>
        /// Maps AccountId to its tab; UpdateAccount and DelAccount do nothing for an account that
        /// is not in it.
        /// </summary>
        Dictionary<string, TabItem> m_accountTabDict = new Dictionary<string, TabItem>();

        public TradeAccountGroupUI()
        {
            InitializeComponent();

            foreach (FutTradeAccount acc in SystemData.Current.getAccountList())
            {
                AddAccount(acc);
            }
        }

        public void AddAccount(FutTradeAccount account)
        {
            FrameworkElement accPage = null;
            if (account.CounterType == (int)ECounterType.WP)
            {
                TradeAccountPanelWP panel = new TradeAccountPanelWP();
                panel.Init(account);
                accPage = panel;
            }
            else
            {
                TradeAccountPanel panel = new TradeAccountPanel();
                panel.Init(account);
                accPage = panel;
            }

            TabItem tabItem = new TabItem();
            tabItem.Header = account.AccountNick;
            tabItem.Content = accPage;
            tabItem.Style = (Style)this.FindResource("TabItemWidthClosedStyle");
            // The close button finds its tab by Name (a valid identifier, unique per account).
            tabItem.Name = "tab" + (uint)account.AccountId.GetHashCode();

            // Template parts exist only after the template is applied, so without this call
            // FindName would not find BtnClosed.
            tabItem.ApplyTemplate();
            Button closeTab = (Button)tabItem.Template.FindName("BtnClosed", tabItem);
            if (closeTab != null)
            {
                closeTab.Tag = tabItem.Name;
                closeTab.Click += new RoutedEventHandler(TabClose_Click);
            }

            accountGroupTabCtrl.Items.Add(tabItem);
            // Each added tab becomes selected, so after the constructor runs the last account in
            // the list is the one shown.
            accountGroupTabCtrl.SelectedItem = tabItem;

            // AccountId must be unique across calls, because Dictionary.Add throws on a duplicate
            // key.
            m_accountTabDict.Add(account.AccountId, tabItem);
        }

        public void UpdateAccount(FutTradeAccount account)
        {
            TabItem tabItem;
            if (m_accountTabDict.TryGetValue(account.AccountId, out tabItem))
            {
                tabItem.Header = account.AccountNick;
            }
        }

        public void DelAccount(FutTradeAccount account)
        {
            TabItem tabItem;
            if (m_accountTabDict.TryGetValue(account.AccountId, out tabItem))
            {
                m_accountTabDict.Remove(account.AccountId);
                accountGroupTabCtrl.Items.Remove(tabItem);
            }
        }

        void TabClose_Click(object sender, RoutedEventArgs e)
        {
            string label = ((Button)sender).Tag.ToString();

            foreach (TabItem tabItem in accountGroupTabCtrl.Items)
            {
                if (tabItem.Name.ToString() == label)
                {
                    // Returns right after the removal, so enumeration never continues over the
                    // changed Items collection.
                    accountGroupTabCtrl.Items.Remove(tabItem);
                    return;
                }
            }
        }
    }
}
