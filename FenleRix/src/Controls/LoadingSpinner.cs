/*
 * Draws a three-quarter circle and spins it with a RotateTransform about the control's centre. The
 * constructor hooks a visibility handler that starts a one-second 0 to 360 degree animation,
 * repeated forever, and removes it again. OnRender sizes the arc to the smaller side.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace FenleRix.Controls
{
    /// <summary>
    /// A turning arc that tells the user a request is on its way. It turns only while visible.
    /// </summary>
    public class LoadingSpinner : Control
    {
        public LoadingSpinner()
        {
            Width = 24;
            Height = 24;
            Foreground = Brushes.Gray;
            RenderTransformOrigin = new Point(0.5, 0.5);
            // The field initializer has already run before this constructor body, so the transform
            // is not null here.
            RenderTransform = _rotation;
            IsVisibleChanged += LoadingSpinner_IsVisibleChanged;
        }

        void LoadingSpinner_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue)
            {
                DoubleAnimation turn = new DoubleAnimation(0, 360, TimeSpan.FromSeconds(1)) { RepeatBehavior = RepeatBehavior.Forever };
                _rotation.BeginAnimation(RotateTransform.AngleProperty, turn);
            }
            else
            {
                // Passing null removes the animation, so the angle returns to its base value of 0.
                _rotation.BeginAnimation(RotateTransform.AngleProperty, null);
            }
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            double size = Math.Min(ActualWidth, ActualHeight);
            // The arc keeps 2 pixels free on each side for the 2-wide pen, so sizes of 4 or less
            // give no usable radius. For example, 24 by 24 gives a radius of 10.
            if (size <= 4)
            {
                return;
            }
            if (Background != null)
            {
                drawingContext.DrawRectangle(Background, null, new Rect(0, 0, ActualWidth, ActualHeight));
            }

            // Three quarters of a circle, centred in the control.
            double radius = (size - 4) / 2;
            Point centre = new Point(ActualWidth / 2, ActualHeight / 2);
            StreamGeometry arc = new StreamGeometry();
            using (StreamGeometryContext context = arc.Open())
            {
                context.BeginFigure(new Point(centre.X, centre.Y - radius), false, false);
                // Going clockwise from the top point to the left point, with the large-arc flag
                // set, sweeps 270 degrees through the right and bottom.
                context.ArcTo(new Point(centre.X - radius, centre.Y), new Size(radius, radius), 0, true, SweepDirection.Clockwise, true, false);
            }
            drawingContext.DrawGeometry(null, new Pen(Foreground, 2), arc);
        }

        private readonly RotateTransform _rotation = new RotateTransform();
    }
}
