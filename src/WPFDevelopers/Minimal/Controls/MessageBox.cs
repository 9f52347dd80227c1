/*
 * Shows a custom modal message box over whichever application window is active, and dims that
 * window while the box is open. Every Show overload builds a WPFMessageBox from its arguments and
 * passes it to GetWindow. GetWindow lays a half-transparent black grid over the active window's
 * content and shows the box as a dialog owned by that window. It then restores the original
 * content and returns the box's Result. If no window is active, the box is shown without an owner
 * and GetWindow returns without waiting for it.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace WPFDevelopers.Minimal.Controls
{
    /// <summary>
    /// 自定义消息框
    /// </summary>
    public static class MessageBox
    {
        public static MessageBoxResult Show(string messageBoxText)
        {
            return GetWindow(new Controls.WPFMessageBox(messageBoxText));
        }
        public static MessageBoxResult Show(string messageBoxText, string caption)
        {
            return GetWindow(new Controls.WPFMessageBox(messageBoxText, caption));
        }
        public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button)
        {
            return GetWindow(new Controls.WPFMessageBox(messageBoxText, caption, button));
        }
        public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxImage icon)
        {
            return GetWindow(new Controls.WPFMessageBox(messageBoxText, caption, icon));
        }
        public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button, MessageBoxImage icon)
        {
            return GetWindow(new Controls.WPFMessageBox(messageBoxText, caption, button, icon));
        }
        private static MessageBoxResult GetWindow(WPFMessageBox msg)
        {
            // CenterOwner takes effect only when Owner is set further down, which happens only on
            // the active-window path.
            msg.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            Window parentWindow = null;
            if (Application.Current.Windows.Count > 0)
                parentWindow = Application.Current.Windows.OfType<Window>().FirstOrDefault(o => o.IsActive == true);
            if (parentWindow != null)
            {
                // An alpha of 0x80 (128 of 255) gives a black layer about half opaque, so the
                // window stays visible but dimmed.
                var grid = new Grid { Background = new SolidColorBrush(System.Windows.Media.Color.FromArgb(0x80, 0x00, 0x00, 0x00)) };
                var oldContent = parentWindow.Content as UIElement;
                // The old content is detached before it goes into mainGrid, because a WPF element
                // can have only one logical parent at a time.
                parentWindow.Content = null;
                var mainGrid = new Grid();
                mainGrid.Children.Add(oldContent);
                // The overlay is added after the old content, so it draws on top of it.
                mainGrid.Children.Add(grid);
                parentWindow.Content = mainGrid;
                msg.Owner = parentWindow;
                // ShowDialog blocks until the box closes, so the restore below runs only after the
                // user answers.
                msg.ShowDialog();
                // Clearing the children releases oldContent from mainGrid so that it can become
                // the window's Content again.
                mainGrid.Children.Clear();
                parentWindow.Content = oldContent;
            }
            else
                msg.Show();
            return msg.Result;
        }
    }
}
