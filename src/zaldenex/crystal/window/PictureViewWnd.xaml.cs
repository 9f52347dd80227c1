/*
 * Image viewer window that shows a bitmap and lets the user pan by dragging with the left button
 * and zoom with the wheel around the pointer. Both act on the TransformGroup resource "Imageview"
 * found from IMG, whose child 0 is a ScaleTransform and child 1 a TranslateTransform. mouseDown
 * and mouseXY carry the drag between the down, move and up handlers.
 */
using System;
using System.CodeDom.Compiler;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using MahApps.Metro.Controls;

namespace zaldenex.crystal.window
{
    public partial class PictureViewWnd
    {
        private Boolean m_IsMouseLeftButtonDown;

        public PictureViewWnd()
        {
            InitializeComponent();
        }

        public void ShowImage(System.Windows.Media.Imaging.BitmapSource bitmapSource)
        {
            ImageData.Source = bitmapSource;

            this.Show();
            this.Focus();
        }

        public void ShowImage(System.Windows.Media.Imaging.BitmapImage img)
        {
            ImageData.Source = img;

            this.Show();
            this.Focus();
        }


        bool mouseDown = false;
        Point mouseXY;

        private void IMG1_MouseLeftButtonDown(Object sender, MouseButtonEventArgs e)
        {
            var img = sender as ContentControl;
            if(img == null)
                return;

            // Capture keeps move and up events coming here after the pointer leaves the control,
            // so the drag does not end with mouseDown still set.
            img.CaptureMouse();

            mouseDown = true;
            // Drag start in control coordinates. DoMouseMove replaces it after each step, so every
            // move applies only the new delta.
            mouseXY = e.GetPosition(img);
        }

        private void IMG1_MouseLeftButtonUp(Object sender, MouseButtonEventArgs e)
        {
            var img = sender as ContentControl;
            if (img == null)
                return;

            img.ReleaseMouseCapture();
            mouseDown = false;
        }

        private void IMG1_MouseMove(Object sender, MouseEventArgs e)
        {
            var img = sender as ContentControl;
            if (img == null)
                return;

            if (mouseDown)
            {
                DoMouseMove(img, e);
            }
        }

        private void DoMouseMove(ContentControl img, MouseEventArgs e)
        {
            // Stops panning once the left button is up, even if mouseDown was left set.
            if (e.LeftButton != MouseButtonState.Pressed)
                return;

            TransformGroup group = IMG.FindResource("Imageview") as TransformGroup;

            TranslateTransform trans = group.Children[1] as TranslateTransform;
            System.Windows.Point Point_Mouse = e.GetPosition(img);

            // Adds the pointer's movement since the last event, e.g. from (10,10) to (15,8) adds 5
            // to X and -2 to Y.
            trans.X = trans.X - (mouseXY.X - Point_Mouse.X);
            trans.Y = trans.Y - (mouseXY.Y - Point_Mouse.Y);

            mouseXY = Point_Mouse;
        }

        private void IMG1_MouseWheel(Object sender, MouseWheelEventArgs e)
        {
            var img = sender as ContentControl;
            if (img == null)
                return;

            Point Point_Mouse = e.GetPosition(img);
            TransformGroup group = IMG.FindResource("Imageview") as TransformGroup;

            // One standard wheel notch of 120 gives 0.12, which is added to the scale. Zoom
            // therefore changes by fixed steps, not by a ratio.
            double delta = e.Delta * 0.001;

            DoWheelZoom(group, Point_Mouse, delta);
        }

        void DoWheelZoom(TransformGroup group, Point point, double delta)
        {
            // The image point under the pointer before scaling, used afterwards to put that point
            // back under the pointer.
            Point Point_MouseOnTargetBefore = group.Inverse.Transform(point);

            ScaleTransform scaleTransform_Target = group.Children[0] as ScaleTransform;

            // Refuses steps that would take the scale below 0.1. Only ScaleX is checked, since
            // both axes change together.
            if (scaleTransform_Target.ScaleX + delta < 0.1)
                return;

            scaleTransform_Target.ScaleX += delta;
            scaleTransform_Target.ScaleY += delta;

            TranslateTransform translateTransform_Target = group.Children[1] as TranslateTransform;

            // Sets the translation so that scale times the image point plus the translation equals
            // the pointer, e.g. image point 50, new scale 2 and pointer 80 give X = -(100 - 80) =
            // -20.
            translateTransform_Target.X = (-1) * (Point_MouseOnTargetBefore.X * scaleTransform_Target.ScaleX - point.X);
            translateTransform_Target.Y = (-1) * (Point_MouseOnTargetBefore.Y * scaleTransform_Target.ScaleY - point.Y);
        }
    }
}
