/*
 * Window that hosts a web view, opens a page by GET or by form POST, and calls the constructor's
 * action with itself every time a page finishes loading. If starting a navigation throws, an error
 * dialog appears in place of the page.
 */
using System;
using System.CodeDom.Compiler;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Navigation;
using VellaTro.utility;
using MahApps.Metro.Controls;

namespace zaldenex.crystal.window
{
    public partial class BrowserWnd
    {
        private Action<Window> m_loadCompletedEvent;

        public BrowserWnd(String title, Action<Window> action)
        {
            // Stored before InitializeComponent, so it is already set when any load completes.
            m_loadCompletedEvent = action;
            InitializeComponent();

            Title = title;

            WebViewer.LoadCompleted += WebViewer_LoadCompleted;
        }

        private void WebViewer_LoadCompleted(Object sender, NavigationEventArgs e)
        {
            if (m_loadCompletedEvent != null)
            {
                m_loadCompletedEvent(this);
            }
        }

        public void Post(String url, String postParam)
        {
            try
            {
                string headers = null;
                string additionalHeaders = "Content-Type: application/x-www-form-urlencoded";
                // ASCII encoding turns characters outside ASCII into '?', so postParam must
                // already be URL-encoded.
                byte[] postData = new ASCIIEncoding().GetBytes(postParam);

                WebViewer.Navigate(url, headers, postData, additionalHeaders);
            }
            catch (Exception)
            {
                // The dialog gets this window so it appears over the browser.
                Helper.showErrorMsg("数据加载错误，请关闭窗口重试!", this);
            }
        }

        public void Get(String url)
        {
            try
            {
                WebViewer.Navigate(url);
            }
            catch (Exception)
            {
                Helper.showErrorMsg("数据加载错误，请关闭窗口重试!", this);
            }
        }
    }
}
