/*
 * Stand-in for the Extended.Wpf.Toolkit package (not served by the package registry here): the
 * IntegerUpDown spinner the price ladder uses (its Value, null at first as in the package). A
 * text box holds the value and sets it as the user types; the ▲▼ buttons step it by one.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/toolkit", "Xceed.Wpf.Toolkit")]

namespace Xceed.Wpf.Toolkit
{
    /// <summary>
    /// Only the ▲▼ buttons step the value here; the toolkit control also spins on the Up and Down
    /// keys and the mouse wheel and clamps to its Minimum and Maximum, which this stub does not
    /// have.
    /// </summary>
    public class IntegerUpDown : UserControl
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
            "Value", typeof(int?), typeof(IntegerUpDown),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnValueChanged));

        private readonly TextBox _text = new TextBox { VerticalContentAlignment = VerticalAlignment.Center };

        public int? Value
        {
            get { return (int?)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public IntegerUpDown()
        {
            var up = new RepeatButton { Content = "▲", FontSize = 7, Padding = new Thickness(2, 0, 2, 0) };
            var down = new RepeatButton { Content = "▼", FontSize = 7, Padding = new Thickness(2, 0, 2, 0) };
            up.Click += (s, e) => Step(1);
            down.Click += (s, e) => Step(-1);

            var buttons = new UniformGrid();
            buttons.Rows = 2;
            buttons.Children.Add(up);
            buttons.Children.Add(down);
            DockPanel.SetDock(buttons, Dock.Right);

            var panel = new DockPanel();
            panel.Children.Add(buttons);
            panel.Children.Add(_text);
            Content = panel;

            _text.Text = Value.ToString();
            _text.LostFocus += (s, e) => Commit();
            _text.TextChanged += (s, e) => { int v; if (int.TryParse(_text.Text.Trim(), out v)) Value = v; };
        }

        private void Step(int delta)
        {
            Commit();
            Value = (Value ?? 0) + delta;
        }

        private void Commit()
        {
            int v;
            if (int.TryParse(_text.Text.Trim(), out v))
                Value = v;
            else
                _text.Text = Value.ToString();
        }

        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var ctl = (IntegerUpDown)d;
            ctl._text.Text = e.NewValue == null ? "" : e.NewValue.ToString();
        }
    }
}
