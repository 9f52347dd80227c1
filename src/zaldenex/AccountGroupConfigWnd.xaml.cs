/*
 * Account groups (menu 账户 › 账户分组): lists the groups of AccountGroupManager, shows the chosen
 * group's name and ticks its accounts among all trading accounts. 新建 clears the form for a new
 * group, 保存 writes the name and the ticked accounts into the chosen (or a new) group, 删除 drops
 * the chosen group; each change is saved through AccountGroupManager at once.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using MahApps.Metro.Controls;
using VellaTro.tdcore;
using VellaTro.utility;

namespace zaldenex
{
    /// <summary>
    /// AccountGroupConfigWnd.xaml 的交互逻辑
    /// </summary>
    public partial class AccountGroupConfigWnd : MetroWindow
    {
        private List<AccountCheckItem> m_accountItems = new List<AccountCheckItem>();

        public AccountGroupConfigWnd()
        {
            InitializeComponent();
            this.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            loadGroups();
            showGroup(null);
        }

        private void loadGroups()
        {
            GroupListBox.ItemsSource = new List<AccountGroup>(AccountGroupManager.Current.GroupList);
        }

        /// <summary>
        /// Fills the form from a group; null gives an empty form for a new group.
        /// </summary>
        private void showGroup(AccountGroup group)
        {
            GroupNameText.Text = group == null ? "" : group.GroupName;
            m_accountItems = new List<AccountCheckItem>();
            foreach (FutTradeAccount acc in SystemData.Current.getAccountList())
            {
                m_accountItems.Add(new AccountCheckItem()
                {
                    Name = acc.AccountNick,
                    AccountId = acc.AccountId,
                    IsChecked = group != null && group.AccountIds.Contains(acc.AccountId),
                });
            }
            AccountListBox.ItemsSource = m_accountItems;
        }

        private void GroupListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            showGroup(GroupListBox.SelectedItem as AccountGroup);
        }

        private void BtNew_Click(object sender, RoutedEventArgs e)
        {
            GroupListBox.SelectedItem = null;
            showGroup(null);
        }

        private void BtSave_Click(object sender, RoutedEventArgs e)
        {
            string name = GroupNameText.Text.Trim();
            if (name.Length == 0)
            {
                Helper.showErrorMsg("分组名称不能为空!", this);
                return;
            }

            List<string> accIds = new List<string>();
            foreach (AccountCheckItem item in m_accountItems)
            {
                if (item.IsChecked)
                {
                    accIds.Add(item.AccountId);
                }
            }
            if (accIds.Count == 0)
            {
                Helper.showErrorMsg("请选择分组的账户!", this);
                return;
            }

            AccountGroup group = GroupListBox.SelectedItem as AccountGroup;
            if (group == null)
            {
                group = new AccountGroup();
                group.GroupName = name;
                group.AccountIds = accIds;
                AccountGroupManager.Current.Add(group);
            }
            else
            {
                group.GroupName = name;
                group.AccountIds = accIds;
            }
            AccountGroupManager.Current.Save();

            loadGroups();
            GroupListBox.SelectedItem = group;
        }

        private void BtDel_Click(object sender, RoutedEventArgs e)
        {
            AccountGroup group = GroupListBox.SelectedItem as AccountGroup;
            if (group == null)
            {
                return;
            }
            AccountGroupManager.Current.Remove(group);
            AccountGroupManager.Current.Save();

            loadGroups();
            showGroup(null);
        }

        private void BtClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private class AccountCheckItem
        {
            public string Name { get; set; }
            public string AccountId { get; set; }
            public bool IsChecked { get; set; }
        }
    }
}
