/*
 * Collects a new account's id, password, nickname, auth code and trade addresses, tests the login
 * through the native library, and on success passes the filled AccountData to the callback given
 * to the constructor. The address grid is bound to m_dataPool, which starts with one blank row and
 * grows or shrinks with the Add and Del buttons. BtAdd_Click validates the fields, builds a JSON
 * address array without duplicates, and writes the auth code to a file. It then runs a login test,
 * and if the test asks for it, a first-login password change, before it releases the test handle
 * and calls the callback.
 */
using VellaTro.dll;
using VellaTro.utility;
using MahApps.Metro.Controls;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using zaldenex.core;


namespace zaldenex.ui_account
{
    /// <summary>
    /// FAccountAddWnd.xaml 的交互逻辑
    /// </summary>
    public partial class FAccountAddWnd : MetroWindow
    {
        /// <summary>
        /// The callback returns whether the account was added; the window closes only when it
        /// returns true.
        /// </summary>
        System.Func<AlvofenDll.AccountData, bool> m_addDelegate = null;

        ObservableCollection<TradeAddress> m_dataPool = new ObservableCollection<TradeAddress>();

        public FAccountAddWnd(System.Func<AlvofenDll.AccountData, bool> cb)
        {
            m_addDelegate = cb;
            InitializeComponent();
            this.Loaded += FAccountAddWnd_Loaded;
        }

        private void FAccountAddWnd_Loaded(object sender, RoutedEventArgs e)
        {
            // Seeds a single blank row so the grid is not empty when the window opens.
            for (int i = 0; i < 1; i++)
            {
                TradeAddress item = new TradeAddress();
                m_dataPool.Add(item);
            }
            AddressDataGrid.ItemsSource = m_dataPool;
        }

        private void Add_Click(object sender, RoutedEventArgs e)
        {
            TradeAddress item = new TradeAddress();
            m_dataPool.Add(item);
        }

        private void Del_Click(object sender, RoutedEventArgs e)
        {
            TradeAddress item = AddressDataGrid.SelectedItem as TradeAddress;
            if (item != null)
            {
                m_dataPool.Remove(item);
            }
        }

        private void BtCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void BtAdd_Click(object sender, RoutedEventArgs e)
        {
            AlvofenDll.AccountData accData = new AlvofenDll.AccountData();
            accData.counterType = (int)AlvofenDll.COUNTER_TYPE.ZFT;
            if (account.Text.Trim().Length == 0)
            {
                Helper.showErrorMsg("账号不能为空!", this);
                return;
            }
            accData.investorId = account.Text.Trim();
            if (password.Password.Trim().Length == 0)
            {
                Helper.showErrorMsg("密码不能为空!", this);
                return;
            }
            accData.password = password.Password.Trim();
            accData.status = (int)AlvofenDll.ACCOUNT_STATUS.NOT_LOGIN;
            accData.character = (int)AlvofenDll.CHARACTER_TYPE.NORMAL;
            accData.nick = nick.Text.Trim();

            //地址
            JArray arrayAddr = new JArray();
            List<string> addrList = new List<string>();
            foreach (TradeAddress item in m_dataPool)
            {
                string ip = (item.Ip ?? "").Trim();
                if (ip.Length > 0 && item.Port > 0)
                {
                    //去重
                    string addr = string.Format("tcp://{0}:{1}", ip, item.Port);
                    bool haveAddr = false;
                    foreach (string existing in addrList)
                    {
                        if (existing == addr)
                        {
                            haveAddr = true;
                            break;
                        }
                    }
                    if (!haveAddr)
                    {
                        addrList.Add(addr);
                        JObject objAddr = new JObject();
                        objAddr["ip"] = ip;
                        objAddr["port"] = item.Port.ToString();
                        arrayAddr.Add(objAddr);
                    }
                }
            }
            accData.tradeAddress = arrayAddr.ToString(Newtonsoft.Json.Formatting.None);

            // The checks short-circuit, so once one returns true the later ones are skipped and
            // nothing is saved or tested.
            if (Helper.TestLength(accData.investorId, 12, "交易账号过长，不能超过12个字符!", this) ||
                Helper.TestLength(accData.password, 16, "密码过长，不能超过16个字符!", this) ||
                Helper.TestLength(accData.nick, 16, "昵称过长，不能超过16个字符!", this))
            {
                return;
            }

            // The auth code is written to a file named after the account id plus ".ac" in the
            // app's data directory. It is written before the login test, whatever that test's
            // result.
            accData.authCode = accData.investorId + ".ac";
            ConfigFile.WriteFile(System.IO.Path.Combine(ConfigFile.GetAppDirPath("data"), accData.authCode), authCode.Text.Trim());

            //测试账号是否正确
            int error = 0;
            string errorMsg = "";
            // error and errorMsg are read right after this call, in whatever state the callback
            // left them; 0 means the test passed.
            System.IntPtr testObject = AlvofenDll.startTradeLoginTest(ref accData, (int errNo, string errMsg) =>
            {
                error = errNo;
                errorMsg = errMsg;
            }, 10);
            try
            {
                // Code 10006 leads into the first-login flow: the user is told, then has to change
                // the password in PasswordWnd. A successful change sets error to 0 and stores the
                // new password in accData. Closing the dialog without a change leaves error
                // nonzero, so the handle is released and the add stops.
                if (error == 10006)
                {
                    MessageBox.Show(this, errorMsg, "首次登录确认", MessageBoxButton.OK, MessageBoxImage.Warning);

                    PasswordWnd wnd = new PasswordWnd();
                    wnd.btUpdate.Click += (object sender1, RoutedEventArgs e1) =>
                    {
                        if (wnd.IsValid())
                        {
                            AlvofenDll.updateFirstPassword(testObject, wnd.OldPassword, wnd.NewPassword, (int errNo, string errMsg) =>
                            {
                                error = errNo;
                                errorMsg = errMsg;
                            }, 10);
                            if (error == 0)
                            {
                                accData.password = wnd.NewPassword;
                                Helper.showMsg("修改密码成功", wnd);
                                wnd.Close();
                            }
                            else
                            {
                                Helper.showErrorMsg(string.Format("修改密码失败，请保留此信息联系技术支持【{0}, {1}】!", errorMsg, error));
                            }
                        }
                    };
                    wnd.Owner = this;
                    wnd.ShowDialog();
                    if (error != 0)
                    {
                        AlvofenDll.releaseTradeTest(testObject);
                        return;
                    }
                }
                else if (error != 0)
                {
                    Helper.showErrorMsg(string.Format("添加账号失败【{0}, {1}】,请确认账号密码!", errorMsg, error));
                    AlvofenDll.releaseTradeTest(testObject);
                    return;
                }
            }
            catch (System.Exception ex)
            {
                Helper.showErrorMsg("添加账号失败：" + ex.Message, this);
            }
            // Reached after a passed test or a successful password change; the test handle is
            // released before the callback runs.
            AlvofenDll.releaseTradeTest(testObject);
            if (m_addDelegate(accData))
            {
                Helper.showMsg("添加账号成功!", this);
                this.Close();
            }
            else
            {
                Helper.showErrorMsg("添加账号失败!", this);
            }
        }
    }
}
