/*
 * Lets the user add a futures trading account, or edit an existing one, by picking a broker and an
 * account type from the broker configuration and filling in credentials. Changing the broker
 * drives the account-type list and the default auth code and app ID through
 * BrokerNo_SelectionChanged and setAccountType. BtAdd_Click validates the fields into an
 * AlvofenDll.AccountData and passes it to the delegate given at construction. In add mode the
 * account must first pass a trial login through AlvofenDll, including a first-login password
 * change when that login reports error 140. Edit mode skips the trial login and calls the update
 * delegate directly.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using VellaTro.dll;
using VellaTro.utility;
using zaldenex.core;
using VellaTro.tdcore;

namespace zaldenex
{
    public partial class AccountAddWnd : MahApps.Metro.Controls.MetroWindow
    {
        /// <summary>
        /// 0 when built by the add constructor and 1 when built by the edit constructor;
        /// BtAdd_Click branches on it.
        /// </summary>
        Int32 m_mode;
        String m_accId;
        /// <summary>
        /// Set only by the add constructor and called only when m_mode is 0; its return value picks
        /// the success or the failure message.
        /// </summary>
        Func<VellaTro.dll.AlvofenDll.AccountData, bool> m_addDelegate;
        List<BrokerObject> m_brokerList = new List<BrokerObject>();
		FutTradeAccount m_orgAccountData = null;
		/// <summary>
		/// Set only by the edit constructor and called only when m_mode is 1.
		/// </summary>
		Func<VellaTro.dll.AlvofenDll.AccountData, bool> m_updateDelegate;

        public AccountAddWnd(Func<VellaTro.dll.AlvofenDll.AccountData, bool> cb)
        {
            m_addDelegate = cb;
            InitializeComponent();
            this.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            this.Title = "新增账号";
            m_mode = 0;
            // Must run before index 0 is selected, because that selection raises
            // BrokerNo_SelectionChanged, which fills the account types and the default auth code
            // and app ID.
            loadBrokerList();
            if (m_brokerList.Count > 0)
            {
                brokerNo.SelectedIndex = 0;
            }         
        }

		public AccountAddWnd(FutTradeAccount accData, Func<VellaTro.dll.AlvofenDll.AccountData, bool> cb)
		{
            m_orgAccountData = accData;
            m_updateDelegate = cb;
            InitializeComponent();
            this.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            loadBrokerList();
            this.Title = "修改账号[" + accData.InvestorId + "]";
            m_mode = 1;
            m_accId = accData.AccountId;

            // Finds the stored broker by ID. Setting SelectedIndex raises
            // BrokerNo_SelectionChanged, which resets the account type to the first entry and
            // overwrites authCode and appID with the broker defaults.
            int i = 0;
            foreach (BrokerObject obj in m_brokerList)
            {
                if (obj.brokerID == accData.BrokerNo)
                {
                    brokerNo.SelectedIndex = i;
                    break;
                }
                i++;
            }
            // With no matching broker the combo shows the raw broker number and SelectedItem stays
            // null. setAccountType below then returns without filling the account types, and
            // saving stops at the broker check.
            if (brokerNo.SelectedIndex == -1)
            {
                brokerNo.Text = accData.BrokerNo;
            }
            // Runs after the selection handler, so the stored account type replaces the handler's
            // default choice.
            setAccountType(brokerNo.SelectedItem as BrokerObject, accData.AccountType);
            account.Text = accData.InvestorId;
            nick.Text = accData.AccountNick;
            password.Password = accData.Password;
            // Also runs after the handler, so the stored auth code and app ID win over the broker
            // defaults.
            authCode.Text = accData.AuthCode;
            appID.Text = accData.AppID;
            chkAnyPrice.IsChecked = (accData.Character == 1);
            btAdd.Content = "修改";
            // The investor ID and the broker are fixed while editing; only the other fields can
            // change.
            account.IsReadOnly = true;
            brokerNo.IsEditable = false;
            brokerNo.IsHitTestVisible = false;
        }
        private void loadBrokerList()
        {
            try
            {
                // Any exception here, not just a missing file, shows the missing-configuration
                // message, calls AppCore.OnExit and ends the process with exit code 0.
                m_brokerList = ConfigFile.GetBrokers();
            }
            catch (Exception ) 
            {
                Helper.showErrorMsg("缺少配置文件【brokers.json】,程序退出!");
                AppCore.OnExit();
                System.Environment.Exit(0);
            }
            brokerNo.SelectedValuePath = "brokerID";
            brokerNo.DisplayMemberPath = "brokerName";
            // Each call puts a fresh list in ItemsSource, so BtAddBroker_Click has to find the
            // selected broker again by value.
            brokerNo.ItemsSource = m_brokerList;
        }
        private void BrokerNo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            BrokerObject obj = brokerNo.SelectedItem as BrokerObject;
            if (obj == null)
                return;

            // Passing null selects the first account type of the new broker.
            setAccountType(obj, null);

            //清空一下
            authCode.Text = "";
            appID.Text = "";

            // These fields stay empty when the broker has no default. BtAdd_Click falls back to
            // the broker values anyway if either field is empty.
            if (!string.IsNullOrEmpty(obj.appID))
            {
                appID.Text = obj.appID;
            }
            if(!string.IsNullOrEmpty(obj.authCode))
            {
                authCode.Text = obj.authCode;
            }
        }

        /// <summary>
        /// Binds the broker's address entries to the account-type combo. With initValue null the
        /// first entry is chosen; otherwise the entry whose type equals initValue is chosen. The
        /// loop does not stop at a match, so the last matching entry wins. With no match, this
        /// method selects nothing.
        /// </summary>
        private void setAccountType(BrokerObject obj, string initValue)
        {
            if (obj == null)
                return;

            accountType.SelectedValuePath = "type";
            accountType.DisplayMemberPath = "name";
            accountType.ItemsSource = obj.address;

            if (initValue == null)
            {
                accountType.SelectedIndex = 0;
            }
            else
            {
                foreach (var add in obj.address)
                {
                    if (initValue == add.type)
                    {
                        accountType.SelectedItem = add;
                    }
                }
            }
        }

        private void BtCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Checks the broker, account type, investor ID and password in that order and stops with a
        /// message at the first one missing. It then checks field lengths before saving or adding.
        /// </summary>
        private void BtAdd_Click(object sender, RoutedEventArgs e)
        {
            var accData = new AlvofenDll.AccountData();

            //broker
            if (brokerNo.SelectedItem == null)
            {
                Helper.showErrorMsg("请选择经纪商!", this);
                return;
            }
            var broker = (BrokerObject)brokerNo.SelectedItem;
            accData.brokerNo = broker.brokerID;
            accData.brokerName = broker.brokerName;

            //address
            if (accountType.SelectedItem == null)
            {
                Helper.showErrorMsg("请选择账号类型!", this);
                return;
            }
            var add = (BrokerObject.Address)accountType.SelectedItem;
            accData.counterType = broker.brokerType;
            accData.accountType = add.type;
            accData.accountTypeName = add.name;

            // Joins the trade addresses with semicolons; for example, entries "a" and "b" become
            // "a;b".
            bool flag = true;
            foreach (var addr in add.trade)
            {
                if (flag)
                    flag = false;
                else
                    accData.tradeAddress += ";";
                accData.tradeAddress += addr;
            }


            //invest id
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

            //authCode and appId
            accData.authCode = authCode.Text.Trim();
            accData.appID = appID.Text.Trim();
			//有的broker为空串 
			if (accData.authCode.Length == 0 || accData.appID.Length == 0)
			{
				// If either field is blank, both are replaced together, so the pair always comes
				// from the same source.
				accData.authCode = broker.authCode;
				accData.appID = broker.appID;
			}
			accData.character = (byte)(chkAnyPrice.IsChecked == true ? 1 : 0);
            accData.nick = nick.Text.Trim();

            //长度测试
            if(Helper.TestLength(accData.investorId, 12, "交易账号过长，不能超过12个字符!", this)
                || Helper.TestLength(accData.password, 16, "密码过长，不能超过16个字符!", this)
                || Helper.TestLength(accData.authCode, 30, "认证码过长，不能超过30个字符!", this)
                || Helper.TestLength(accData.appID, 32, "APPID过长，不能超过32个字符!", this)
                || Helper.TestLength(accData.nick, 16, "昵称过长，不能超过16个字符!", this))
            {
                // Any TestLength call that returns true aborts the save. The || stops at the first
                // such call, so only the first over-long field is reported.
                return;
            }

            if (m_mode == 1)
            {
                // Edit mode saves with the stored account ID and skips the trial login.
                accData.id = m_accId;
                if (m_updateDelegate(accData))
                {
                    Helper.showMsg("修改账号成功", this);
                    Close();
                }
                else
                {
                    Helper.showErrorMsg("修改账号失败!", this);
                }
            }
            else
            {
                var error = 0;
                var errorMsg = "";
                // The callback copies the DLL's error number and message into the error and
                // errorMsg locals, which the checks below read.
                var testObject = AlvofenDll.startTradeLoginTest(ref accData,
                    (errNo, errMsg) => { error = errNo; errorMsg = errMsg; },
                    10);

                try
                {
                    if (error == 140)//密码过期
                    {
                        MessageBox.Show(this, errorMsg, "首次登录确认", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                        PasswordWnd wnd = new PasswordWnd();
                        // This handler writes to the same error and errorMsg locals. After the
                        // dialog closes, error holds the result of the last password update
                        // attempt, or still 140 if no attempt was made.
                        wnd.btUpdate.Click += delegate(object a, RoutedEventArgs b)
                        {
                            if (!wnd.IsValid())
                                return;

                            AlvofenDll.updateFirstPassword(testObject, wnd.OldPassword, wnd.NewPassword
                                , (errNo, errMsg) => { error = errNo; errorMsg = errMsg; }, 10);
                            if (error == 0)
                            {
                                // The new password goes into accData, so the account is added with
                                // it rather than with the old one.
                                accData.password = wnd.NewPassword;
                                Helper.showMsg("修改密码成功", wnd);
                                wnd.Close();
                                return;
                            }
                            else
                            {
                                Helper.showErrorMsg(string.Format("修改密码失败，请保留此信息联系技术支持【{0}, {1}】!", errorMsg, error));
                            }
                        };
                        wnd.Owner = this;
                        wnd.ShowDialog();
                        // For example, if the update returned 0, error is 0 and execution falls
                        // through to release the test object and add the account.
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
                catch (Exception ex)
                {
                    Helper.showErrorMsg("添加账号失败：" + ex.Message, this);
                }

                // Reached only if the checks pass or an exception is caught; each early return
                // releases the test object itself.
                AlvofenDll.releaseTradeTest(testObject);

                // Reached after a trial login that returned 0, a successful first-password change,
                // or a caught exception.
                if (m_addDelegate(accData))
                {
                    Helper.showMsg("添加账号成功!", this);
                    Close();
                }
                else
                {
                    Helper.showErrorMsg("添加账号失败!", this);
                }
            }
        }

        private void BtAddBroker_Click(object sender, RoutedEventArgs e)
        {
            BrokerAddWnd sub = new BrokerAddWnd();
            sub.Owner = this;
            sub.ShowDialog();

            // Reloads so that a broker saved by the dialog appears. The match uses both ID and
            // name because the reloaded list holds new objects.
            loadBrokerList();

            if (sub.Broker != null)
            {
                foreach (var broker in m_brokerList)
                {
                    if (broker.brokerID == sub.Broker.brokerID && broker.brokerName == sub.Broker.brokerName)
                    {
                        brokerNo.SelectedItem = broker;
                        break;
                    }
                }
            }
        }
    }
}
