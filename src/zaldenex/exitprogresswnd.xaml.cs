/*
 * Shown while the program exits; it displays a fixed message followed by a count of seconds. A
 * DispatcherTimer, started once the window has loaded, raises the count every second and is
 * stopped when the window closes. Alt+Space and Alt+F4 are swallowed, so the system menu and the
 * keyboard close shortcut cannot be used.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Xceed.Wpf.Toolkit;
using System.Windows.Threading;

namespace zaldenex
{
    /// <summary>
    /// ExitProgressWnd.xaml 的交互逻辑
    /// </summary>
    public partial class ExitProgressWnd : Window
    {
        /// <summary>
        /// Created only in the Loaded handler, so it is still null if the window closes before
        /// loading; OnClosing checks for that.
        /// </summary>
        private DispatcherTimer m_timer;
        private int m_counter = 0;

        public ExitProgressWnd()
        {
            this.InitializeComponent();
            this.Loaded += ExitProgressWnd_Loaded;
        }

        void ExitProgressWnd_Loaded(object sender, RoutedEventArgs e)
        {
            this.TInfo.FontSize = 20;
            this.TInfo.Text = String.Format("程序退出中，请勿强行关闭！ {0:d}", 0);

            this.m_timer = new DispatcherTimer();
            this.m_timer.Tick += new EventHandler((object sender1, EventArgs e1) =>
            {
                this.TInfo.FontSize = 20;
                // Pre-increment makes the first tick show 1 after the initial 0.
                this.TInfo.Text = String.Format("程序退出中，请勿强行关闭！ {0:d}", ++m_counter);
            });
            this.m_timer.Interval = new TimeSpan(0, 0, 1);
            this.m_timer.Start();
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            if (this.m_timer != null)
            {
                this.m_timer.Stop();
            }
            base.OnClosing(e);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            // Modifiers must equal Alt alone, so a combination such as Alt+Shift+F4 reaches the
            // base handler.
            if ((System.Windows.Input.Keyboard.Modifiers == ModifierKeys.Alt) && e.SystemKey == Key.Space)
            {
                e.Handled = true;
            }
            else if ((System.Windows.Input.Keyboard.Modifiers == ModifierKeys.Alt) && e.SystemKey == Key.F4)
            {
                e.Handled = true;
            }
            else
            {
                base.OnKeyDown(e);
            }
        }
    }
}
