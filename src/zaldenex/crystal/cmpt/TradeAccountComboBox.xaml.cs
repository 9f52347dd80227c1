/*
 * A single-select account combo box that shows account nicknames and is filled by Init from
 * SystemData's account list.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
namespace zaldenex.crystal.cmpt
{
    public class TradeAccountComboBox : ComboBox
    {
        public void Init()
        {
            var items = new List<AccountComboItem>();
            foreach (var account in VellaTro.tdcore.SystemData.Current.getAccountList())
            {
                items.Add(new AccountComboItem()
                {
                    Name = account.AccountNick,
                    Key = account,
                });
            }

            this.ItemsSource = items;
            // SelectedValue is the account held in Key, which SelectedAccount casts.
            // SelectedAccount returns null when nothing is selected.
            this.SelectedValuePath = "Key";
            this.DisplayMemberPath = "Name";
        }

        public VellaTro.tdcore.FutTradeAccount SelectedAccount
        {
            get
            {
                return this.SelectedValue as VellaTro.tdcore.FutTradeAccount;
            }
        }
    }
}
