/*
 * Shows a web query page for one account. Open shows the window with a loading title and, on a
 * background task, asks the native library for the account's post data. The library's callback is
 * marshalled to the UI thread and passed to Navigate, which posts the data as a form to a fixed
 * endpoint in the embedded browser. The title loses its loading text once a page finishes loading.
 */
using VellaTro.utility;
using VellaTro.dll;
using MahApps.Metro.Controls;
using System;
using System.Text;
using System.Windows.Navigation;

namespace zaldenex.ui_account
{
    /// <summary>
    /// CFMMCQuery.xaml 的交互逻辑
    /// </summary>
    public partial class CFMMCQuery : MetroWindow
    {
        string m_accId;

        public CFMMCQuery(string accId)
        {
            this.m_accId = accId;
            InitializeComponent();

        }

        public void Open()
        {
            this.Show();
            this.Title = "保证金监控中心 - 加载中，请稍等 ...";
            Helper.ExecTaskWithCatch(() =>
            {
                int ret = AlvofenDll.qryCFMMCTradingAccount(m_accId, url =>
                {
                    Helper.ExecInMain(this, () =>
                    {
                        this.Navigate(url);
                    });
                });
                // The library's return code is handed to showApiError, with this window as the
                // owner.
                Helper.showApiError(ret, this);
            });
        }

        public void Navigate(string postParam)
        {
            string strUri = null;
            string strHeaders = "Content-Type: application/x-www-form-urlencoded";
            // ASCII encoding turns every non-ASCII character into '?', so the post string must
            // already be form-encoded.
            Byte[] abPostTemp = new ASCIIEncoding().GetBytes(postParam);
            string strUrl = "https://investorservice.cfmmc.com/loginByKey.do";    //监控中心
            this.WebViewer.LoadCompleted += WebViewer_LoadCompleted;
            // A null target frame loads the page into this browser itself, and the headers mark
            // the body as form data.
            this.WebViewer.Navigate(strUrl, strUri, abPostTemp, strHeaders);
        }

        void WebViewer_LoadCompleted(object sender, NavigationEventArgs e)
        {
            this.Title = "保证金监控中心";
        }
    }
}
