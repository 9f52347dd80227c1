/*
 * Lets the user pick either one trading account or one account group, using two radio buttons and
 * a shared combo box. Init builds both lists from SystemData and AccountGroupManager and starts in
 * account mode. The click handlers swap the combo box's items and select the first entry.
 * AccountTypeValue tells which mode is active, and callers read SelectedAccount or
 * SelectedAccountGroup to match it.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;


namespace zaldenex.crystal.cmpt
{
    /// <summary>
    /// TradeAccountSelector.xaml 的交互逻辑
    /// </summary>
    public partial class TradeAccountSelector : UserControl
    {
        /// <summary>
        /// 0 means single accounts and 1 means account groups.
        /// </summary>
        private int m_accType;
        /// <summary>
        /// Init appends to both lists, so it should run only once; a second call lists every
        /// account and group twice.
        /// </summary>
        private List<ComboItem> m_accountList = new List<ComboItem>();
        private List<ComboItem> m_groupList = new List<ComboItem>();

        public TradeAccountSelector()
        {
            InitializeComponent();
        }

        public void Init()
        {
            foreach (var account in VellaTro.tdcore.SystemData.Current.getAccountList())
            {
                m_accountList.Add(new ComboItem()
                {
                    Name = account.AccountNick,
                    Value = account,
                });
            }

            foreach (var group in VellaTro.tdcore.AccountGroupManager.Current.GroupList)
            {
                m_groupList.Add(new ComboItem()
                {
                    Name = group.GroupName,
                    Value = group,
                });
            }

            this.AccountList.DisplayMemberPath = "Name";
            this.AccountList.SelectedValuePath = "Value";
            this.m_accType = 0;
            // Setting IsChecked from code does not raise Click, so the items source is set
            // directly below instead of through AccountType_Click.
            this.AccountType.IsChecked = true;
            this.AccountList.ItemsSource = m_accountList;
            // With an empty list nothing is selected, and both Selected properties return null.
            if (m_accountList.Count > 0)
            {
                this.AccountList.SelectedIndex = 0;
            }
        }

        private void AccountType_Click(object sender, RoutedEventArgs e)
        {
            m_accType = 0;
            this.AccountList.ItemsSource = m_accountList;
            if (m_accountList.Count > 0)
            {
                this.AccountList.SelectedIndex = 0;
            }
        }

        private void GroupType_Click(object sender, RoutedEventArgs e)
        {
            m_accType = 1;
            this.AccountList.ItemsSource = m_groupList;
            if (m_groupList.Count > 0)
            {
                this.AccountList.SelectedIndex = 0;
            }
        }

        public int AccountTypeValue
        {
            get
            {
                return m_accType;
            }
        }

        public VellaTro.tdcore.AccountGroup SelectedAccountGroup
        {
            get
            {
                if (this.AccountList.SelectedItem == null)
                {
                    return null;
                }

                // The as cast gives null while the combo box holds accounts, so this returns null
                // outside group mode. SelectedAccount works the same way in reverse.
                return ((ComboItem)this.AccountList.SelectedItem).Value as VellaTro.tdcore.AccountGroup;
            }
        }

        public VellaTro.tdcore.FutTradeAccount SelectedAccount
        {
            get
            {
                if (this.AccountList.SelectedItem == null)
                {
                    return null;
                }

                return ((ComboItem)this.AccountList.SelectedItem).Value as VellaTro.tdcore.FutTradeAccount;
            }
        }

        private class ComboItem
        {
            public string Name { get; set; }
            public object Value { get; set; }
        }
    }
}
