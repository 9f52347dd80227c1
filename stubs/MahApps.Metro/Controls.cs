/*
 * Stand-in for the MahApps.Metro package (not served by the package registry here): only the two
 * controls the project uses. MetroWindow is a plain Window; ProgressRing is a spinner that turns
 * while IsActive is true and hides itself while it is false.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;

[assembly: XmlnsDefinition("http://metro.mahapps.com/winfx/xaml/controls", "MahApps.Metro.Controls")]

namespace MahApps.Metro.Controls
{
    /// <summary>
    /// Here this is an ordinary WPF Window; the MahApps MetroWindow draws its own title bar and
    /// border, which this stub does not.
    /// </summary>
    public class MetroWindow : Window
    {
    }

    public class ProgressRing : Control
    {
        public static readonly DependencyProperty IsActiveProperty = DependencyProperty.Register(
            "IsActive", typeof(bool), typeof(ProgressRing), new PropertyMetadata(true, OnIsActiveChanged));

        private readonly RotateTransform _rotate = new RotateTransform();
        private readonly DoubleAnimation _spin = new DoubleAnimation(0, 360, new Duration(TimeSpan.FromSeconds(1))) { RepeatBehavior = RepeatBehavior.Forever };

        public bool IsActive
        {
            get { return (bool)GetValue(IsActiveProperty); }
            set { SetValue(IsActiveProperty, value); }
        }

        public ProgressRing()
        {
            var arc = new Ellipse
            {
                Stroke = Brushes.SteelBlue,
                StrokeThickness = 3,
                StrokeDashArray = new DoubleCollection { 4, 2 },
                RenderTransformOrigin = new Point(0.5, 0.5),
                RenderTransform = _rotate
            };
            AddVisualChild(arc);
            _arc = arc;
            Update();
        }

        private readonly Ellipse _arc;

        protected override int VisualChildrenCount { get { return 1; } }
        protected override Visual GetVisualChild(int index) { return _arc; }

        protected override Size MeasureOverride(Size constraint)
        {
            _arc.Measure(constraint);
            return new Size(double.IsInfinity(constraint.Width) ? 20 : constraint.Width,
                            double.IsInfinity(constraint.Height) ? 20 : constraint.Height);
        }

        protected override Size ArrangeOverride(Size arrangeBounds)
        {
            _arc.Arrange(new Rect(arrangeBounds));
            return arrangeBounds;
        }

        private static void OnIsActiveChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ProgressRing)d).Update();
        }

        private void Update()
        {
            Visibility = IsActive ? Visibility.Visible : Visibility.Collapsed;
            _rotate.BeginAnimation(RotateTransform.AngleProperty, IsActive ? _spin : null);
        }
    }
}
