/*
 * Moves money between the futures account whose id is passed in and a linked bank account, and
 * queries the bank balance and transfer history. Open shows the window, puts the account's
 * withdraw quota into the amount box, and requests the bank accounts; each account from that
 * callback is added to the combo box list. The balance, history and transfer actions need a
 * selected bank account, and all but the history query also need both passwords. They then call
 * AlvofenDll with callbacks. Transfer records from history queries and from transfers go into one
 * list kept newest first, and the grid is rebound when showApiError returns false.
 */
using VellaTro.dll;
using VellaTro.tdcore;
using VellaTro.utility;
using MahApps.Metro.Controls;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace zaldenex.ui_config
{
    /// <summary>
    /// CashTransferWnd.xaml 的交互逻辑
    /// </summary>
    public partial class CashTransferWnd : MetroWindow
    {
        public CashTransferWnd(string accId)
        {
            m_accId = accId;
            InitializeComponent();
        }

        public void Open()
        {
            this.Show();
            // Multiplying by 100 and casting to long drops digits past two decimals without
            // rounding: 1234.567 becomes 123456.7, then 123456, then 1234.56 after the division
            // below.
            double cash = (long)(SystemData.Current.findAccountData(m_accId).AssetData.WithdrawQuota * 100);
            cash /= 100;
            CashTextBox.Text = cash.ToString("N");

            // The query runs through ExecInMain, and OnBankAccount receives one bank account
            // record per call.
            Helper.ExecInMain(this, () => Helper.showApiError(AlvofenDll.qryBankAccount(m_accId, OnBankAccount), this));
        }


        /// <summary>
        /// Wraps a native bank account record so the combo box can show BankAccount and use
        /// AccountID as the selected value.
        /// </summary>
        public class BankAccountNode
        {
            public AlvofenDll.BankAccount account;

            public string BankAccount { get { return account.bankAccount; } }
            public string AccountID { get { return account.accountID; } }

        }

        public class BankTransferSerialNode
        {
            public AlvofenDll.BankTransferSerial bankTransferSerial;

            /// <summary>
            /// A b2f of 1 is shown as bank-to-futures, and any other value as futures-to-bank.
            /// </summary>
            public string TransferClass { get { return bankTransferSerial.b2f == 1 ? "银转期" : "期转银"; } }
            public long TradeTime { get { return bankTransferSerial.tradeTime; } }
            public string TransferSerialNo { get { return bankTransferSerial.bankSerial; } }
            public double Cash { get { return bankTransferSerial.tradeAmount; } }
            public string Status { get { return bankTransferSerial.errorMsg; } }
        }

        private void QueryMoney_Click(object sender, RoutedEventArgs e)
        {
            if (BankAccountComboBox.SelectedItem == null)
                return;
            // Passwords are trimmed, so one made only of spaces counts as empty and is refused.
            string bankPasswd = BankPasswd.Password.Trim();
            if (bankPasswd.Length == 0)
            {
                Helper.showErrorMsg("请输入银行密码!", this);
                return;
            }
            string cashPasswd = CashPasswd.Password.Trim();
            if (cashPasswd.Length == 0)
            {
                Helper.showErrorMsg("请输入资金密码!", this);
                return;
            }

            BankAccountNode bankAccount = (BankAccountNode)BankAccountComboBox.SelectedItem;

            // The balance overwrites CashTextBox, which is the same box TradeCash later reads the
            // transfer amount from.
            Helper.SafeExec(() => Helper.showApiError(AlvofenDll.qryBankAccountMoney(m_accId, bankAccount.AccountID, bankPasswd, cashPasswd, delegate (double money)
            {
                CashTextBox.Text = money.ToString();
            }), null));
        }

        private void QueryTransfer_Click(object sender, RoutedEventArgs e)
        {
            if (BankAccountComboBox.SelectedItem == null)
                return;
            BankAccountNode bankAccount = (BankAccountNode)BankAccountComboBox.SelectedItem;
            // The list is cleared first so records from earlier queries or transfers are not
            // listed twice; AddTransferSerial refills it as records arrive.
            m_bankTransferSerialList.Clear();

            Helper.SafeExec(delegate ()
            {
                if (!Helper.showApiError(AlvofenDll.qryBankAccountTransfer(m_accId, bankAccount.AccountID, delegate (ref AlvofenDll.BankTransferSerial data)
                {
                    AddTransferSerial(new BankTransferSerialNode()
                    {
                        bankTransferSerial = data
                    }
                    );
                }), null))
                {
                    // Assigning the same list instance again does not by itself redraw the grid,
                    // so Items.Refresh makes it reread the re-sorted list.
                    TransferSerialGrid.ItemsSource = m_bankTransferSerialList;
                    TransferSerialGrid.Items.Refresh();
                }

            });

        }

        private void F2B_Click(object sender, RoutedEventArgs e)
        {
            TradeCash(false);
        }

        private void B2F_Click(object sender, RoutedEventArgs e)
        {
            TradeCash(true);
        }

        /// <summary>
        /// Inserts before the first entry with an older tradeTime, which keeps the list newest
        /// first, and equal times go after existing ones. Example: times [30, 20, 10] with a new 20
        /// are tested at 30 and then 20 without a match, and the node is inserted at index 2,
        /// giving [30, 20, 20, 10]. An empty list or an oldest time falls through to Add.
        /// </summary>
        private void AddTransferSerial(BankTransferSerialNode node)
        {
            for (int i = 0; i < m_bankTransferSerialList.Count; i++)
            {
                if (node.bankTransferSerial.tradeTime > m_bankTransferSerialList[i].bankTransferSerial.tradeTime)
                {
                    m_bankTransferSerialList.Insert(i, node);
                    return;
                }
            }

            m_bankTransferSerialList.Add(node);
        }

        /// <summary>
        /// A b2f of true sends the transfer bank-to-futures and false futures-to-bank, the same
        /// meaning TransferClass uses for displayed records.
        /// </summary>
        private void TradeCash(bool b2f)
        {
            if (BankAccountComboBox.SelectedItem == null)
                return;
            string bankPasswd = BankPasswd.Password.Trim();
            if (bankPasswd.Length == 0)
            {
                Helper.showErrorMsg("请输入银行密码!", null);
                return;
            }
            string cashPasswd = CashPasswd.Password.Trim();
            if (cashPasswd.Length == 0)
            {
                Helper.showErrorMsg("请输入资金密码!", null);
                return;
            }
            // Text that is not a number is rejected here, before any transfer is sent.
            double amount;
            // The text Open wrote with the "N" format contains group separators, and
            // double.TryParse accepts them with its default number style.
            if (!double.TryParse(CashTextBox.Text.Trim(), out amount))
            {
                Helper.showErrorMsg("请输入正确的金额!", null);
                return;
            }
            BankAccountNode bankAccount = (BankAccountNode)BankAccountComboBox.SelectedItem;
            Helper.SafeExec(delegate ()
            {
                // Each transfer record from the callback is merged into the shared history list
                // before the grid is rebound.
                if (!Helper.showApiError(AlvofenDll.transferAccounts(m_accId, bankAccount.AccountID, bankPasswd, cashPasswd, amount, b2f, delegate (ref AlvofenDll.BankTransferSerial data)
                {
                    AddTransferSerial(new BankTransferSerialNode()
                    {
                        bankTransferSerial = data
                    }
                    );
                }), null))
                {
                    TransferSerialGrid.ItemsSource = m_bankTransferSerialList;
                    TransferSerialGrid.Items.Refresh();
                }
            });
        }

        /// <summary>
        /// Called once per bank account. It appends the account, rebinds the combo box with display
        /// and value paths, and selects the first entry.
        /// </summary>
        private void OnBankAccount(ref AlvofenDll.BankAccount data)
        {
            m_bankAccountList.Add(new BankAccountNode()
            {
                account = data
            }
            );

            BankAccountComboBox.ItemsSource = m_bankAccountList;
            BankAccountComboBox.DisplayMemberPath = "BankAccount";
            BankAccountComboBox.SelectedValuePath = "AccountID";

            if (m_bankAccountList.Count > 0)
                BankAccountComboBox.SelectedIndex = 0;
        }

        /// <summary>
        /// Futures account id passed to every AlvofenDll call and used to look up the withdraw
        /// quota.
        /// </summary>
        private string m_accId;
        private List<BankAccountNode> m_bankAccountList = new List<BankAccountNode>();
        /// <summary>
        /// Shared by history queries and transfers, and kept sorted newest first by
        /// AddTransferSerial.
        /// </summary>
        private List<BankTransferSerialNode> m_bankTransferSerialList = new List<BankTransferSerialNode>();
    }
}
