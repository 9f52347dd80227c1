/*
 * A dialog that collects an old and a new password, both trimmed. IsValid checks them locally.
 * ShowResult reads a native ErrorInfo result to report success or the returned error.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using VellaTro.dll;
using VellaTro.utility;
using System.Runtime.InteropServices;
using MahApps.Metro.Controls;

namespace zaldenex
{
	/// <summary>
	/// PasswordWnd.xaml 的交互逻辑
	/// </summary>
	public partial class PasswordWnd : MetroWindow
	{
		public PasswordWnd()
		{
			InitializeComponent();
			WindowStartupLocation = WindowStartupLocation.CenterScreen;
		}

		void BtCancel_Click(object sender, RoutedEventArgs e)
		{
			Close();
		}

		public string OldPassword
		{
			get
			{
				return tbOldPwd.Password.Trim();
			}
		}
		public string NewPassword
		{
			get
			{
				return tbNewPwd.Password.Trim();
			}
		}

		/// <summary>
		/// Both trimmed passwords must be at least 6 characters long and must differ. On any
		/// failure it shows the reason and returns false.
		/// </summary>
		public bool IsValid()
		{
			string oldSt = tbOldPwd.Password.Trim();
			string newSt = tbNewPwd.Password.Trim();

			if (oldSt.Length < 6 || newSt.Length < 6)
			{
				Helper.showErrorMsg("密码长度不足6位！", this);
				return false;
			}
			if (oldSt == newSt)
			{
				Helper.showErrorMsg("新旧密码不能相同！", this);
				return false;
			}

			return true;
		}

		public void ShowTip(bool isSuc)
		{
			if (isSuc)
			{
				Helper.showMsg("修改密码成功", this);
			}
			else
			{
				Helper.showErrorMsg("修改密码失败！", this);
			}
		}

		/// <summary>
		/// A zero pointer counts as failure. Otherwise the ErrorInfo struct is marshalled: errId 0
		/// reports success and closes the window, and any other value shows errMsg. If marshalling
		/// throws, a generic failure message is shown.
		/// </summary>
		public void ShowResult(IntPtr pErr)
		{
			if (pErr.ToInt64() == 0)
			{
				Helper.showErrorMsg("修改密码失败！", this);
			}
			else
			{
				try
				{
					AlvofenDll.ErrorInfo err = (AlvofenDll.ErrorInfo)Marshal.PtrToStructure(pErr, typeof(AlvofenDll.ErrorInfo));
					if (err.errId == 0)
					{
                        Helper.showMsg("修改密码成功（如果账号没有登录成功则重启生效）!", this);
						Close();
					}
					else
					{
						Helper.showErrorMsg(err.errMsg, this);
					}
				}
				catch (Exception)
				{
					Helper.showErrorMsg("修改密码失败,请联系技术支持！", this);
				}
			}	
		}
	}
}
