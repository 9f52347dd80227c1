/*
 * The window that WPFDevelopers.Minimal.Controls.MessageBox shows: the caption as title, an icon
 * sign for the MessageBoxImage, the text, and the buttons of the MessageBoxButton. Result holds
 * the button pressed; closing the window otherwise gives Cancel (or No / OK where there is no
 * Cancel button).
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace WPFDevelopers.Minimal.Controls
{
    /// <summary>
    /// Builds the whole dialog in code in the constructor, with no markup. Result is preset from
    /// the button set before any button exists, and each button's Click handler overwrites it with
    /// its own value and then closes the window. Enter and Esc press the buttons marked IsDefault
    /// and IsCancel, so the keyboard goes through the same handler. The icon column appears only
    /// when IconSign returns a sign, and IconBrush then picks its colour.
    /// </summary>
    public class WPFMessageBox : Window
    {
        public MessageBoxResult Result { get; private set; }

        public WPFMessageBox(string text)
            : this(text, "", MessageBoxButton.OK, MessageBoxImage.None)
        {
        }

        public WPFMessageBox(string text, string caption)
            : this(text, caption, MessageBoxButton.OK, MessageBoxImage.None)
        {
        }

        public WPFMessageBox(string text, string caption, MessageBoxButton button)
            : this(text, caption, button, MessageBoxImage.None)
        {
        }

        public WPFMessageBox(string text, string caption, MessageBoxImage icon)
            : this(text, caption, MessageBoxButton.OK, icon)
        {
        }

        public WPFMessageBox(string text, string caption, MessageBoxButton button, MessageBoxImage icon)
        {
            Title = caption ?? "";
            // The window sizes itself to its content but stays between 280 and 600 wide. The text
            // wraps at 500, so long messages grow the window in height rather than width.
            SizeToContent = SizeToContent.WidthAndHeight;
            ResizeMode = ResizeMode.NoResize;
            ShowInTaskbar = false;
            MinWidth = 280;
            MaxWidth = 600;

            // This preset is what Result keeps when the window is closed without a button. For
            // example, YesNo leaves No, while OKCancel and YesNoCancel fall to the default branch
            // and leave Cancel.
            switch (button)
            {
                case MessageBoxButton.OK:
                    Result = MessageBoxResult.OK;
                    break;
                case MessageBoxButton.YesNo:
                    Result = MessageBoxResult.No;
                    break;
                default:
                    Result = MessageBoxResult.Cancel;
                    break;
            }

            var body = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(16) };
            // A null sign, for None or any value not listed in IconSign, leaves the text as the
            // only child of the body row.
            string sign = IconSign(icon);
            if (sign != null)
            {
                body.Children.Add(new TextBlock
                {
                    Text = sign,
                    FontSize = 28,
                    FontWeight = FontWeights.Bold,
                    Foreground = IconBrush(icon),
                    Margin = new Thickness(0, 0, 12, 0),
                    VerticalAlignment = VerticalAlignment.Top,
                });
            }
            body.Children.Add(new TextBlock
            {
                Text = text ?? "",
                TextWrapping = TextWrapping.Wrap,
                MaxWidth = 500,
                VerticalAlignment = VerticalAlignment.Center,
            });

            var buttons = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                HorizontalAlignment = HorizontalAlignment.Right,
                Margin = new Thickness(16, 0, 16, 12),
            };
            // In each set the first button is the default and the last is the cancel button. The
            // OK set has a single button that is both, so Enter and Esc each give OK.
            switch (button)
            {
                case MessageBoxButton.OK:
                    buttons.Children.Add(CreateButton("确定", MessageBoxResult.OK, true, true));
                    break;
                case MessageBoxButton.OKCancel:
                    buttons.Children.Add(CreateButton("确定", MessageBoxResult.OK, true, false));
                    buttons.Children.Add(CreateButton("取消", MessageBoxResult.Cancel, false, true));
                    break;
                case MessageBoxButton.YesNo:
                    buttons.Children.Add(CreateButton("是", MessageBoxResult.Yes, true, false));
                    buttons.Children.Add(CreateButton("否", MessageBoxResult.No, false, true));
                    break;
                case MessageBoxButton.YesNoCancel:
                    buttons.Children.Add(CreateButton("是", MessageBoxResult.Yes, true, false));
                    buttons.Children.Add(CreateButton("否", MessageBoxResult.No, false, false));
                    buttons.Children.Add(CreateButton("取消", MessageBoxResult.Cancel, false, true));
                    break;
            }

            var root = new DockPanel();
            // The button row is docked to the bottom and added before the body. The body is added
            // last, so a DockPanel that fills with its last child gives the body all the space
            // left above the buttons.
            DockPanel.SetDock(buttons, Dock.Bottom);
            root.Children.Add(buttons);
            root.Children.Add(body);
            Content = root;
        }

        private Button CreateButton(string text, MessageBoxResult result, bool isDefault, bool isCancel)
        {
            var btn = new Button
            {
                Content = text,
                MinWidth = 72,
                Margin = new Thickness(8, 0, 0, 0),
                Padding = new Thickness(8, 2, 8, 2),
                IsDefault = isDefault,
                IsCancel = isCancel,
            };
            btn.Click += (s, e) =>
            {
                // Result is stored before Close, so a caller that reads it after the window closes
                // sees the pressed button.
                Result = result;
                Close();
            };
            return btn;
        }

        private static string IconSign(MessageBoxImage icon)
        {
            switch (icon)
            {
                // Error and Stop share the numeric value of Hand, Warning that of Exclamation, and
                // Information that of Asterisk in MessageBoxImage, so each of these cases covers
                // its aliases as well.
                case MessageBoxImage.Hand: return "✖";
                case MessageBoxImage.Question: return "?";
                case MessageBoxImage.Exclamation: return "!";
                case MessageBoxImage.Asterisk: return "i";
                default: return null;
            }
        }

        private static Brush IconBrush(MessageBoxImage icon)
        {
            switch (icon)
            {
                case MessageBoxImage.Hand: return Brushes.Red;
                case MessageBoxImage.Exclamation: return Brushes.DarkOrange;
                // Question and Asterisk fall to this default colour, which is only used when
                // IconSign gave a sign.
                default: return Brushes.SteelBlue;
            }
        }
    }
}
