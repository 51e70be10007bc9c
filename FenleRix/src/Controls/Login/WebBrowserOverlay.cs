using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using LanbeTro;

namespace FenleRix.Controls.Login
{
    /// <summary>
    /// A borderless window holding WPF's WebBrowser, kept over its placement target. The
    /// WebBrowser is a native window and cannot be drawn inside WPF's animated layers, so it
    /// floats over the spot the login panel keeps free for it.
    /// </summary>
    public class WebBrowserOverlay : Window
    {
        public WebBrowser WebBrowser
        {
            get { return _webBrowser; }
        }

        public WebBrowserOverlay(FrameworkElement placementTarget)
        {
            GarlanixTracer.TraceInformation("Start");

            _placementTarget = placementTarget;
            WindowStyle = WindowStyle.None;
            ResizeMode = ResizeMode.NoResize;
            ShowInTaskbar = false;
            ShowActivated = false;
            Owner = Window.GetWindow(placementTarget);
            Content = _webBrowser;

            _placementTarget.LayoutUpdated += PlacementTarget_LayoutUpdated;
            if (Owner != null)
            {
                Owner.LocationChanged += Owner_LocationChanged;
            }
            IsVisibleChanged += WebBrowserOverlay_IsVisibleChanged;
        }

        void WebBrowserOverlay_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue)
            {
                PlaceOverTarget();
            }
        }

        void Owner_LocationChanged(object sender, EventArgs e)
        {
            PlaceOverTarget();
        }

        void PlacementTarget_LayoutUpdated(object sender, EventArgs e)
        {
            PlaceOverTarget();
        }

        /// <summary>
        /// Puts the window on the target's screen rectangle, in device-independent units.
        /// </summary>
        void PlaceOverTarget()
        {
            if (!IsVisible || PresentationSource.FromVisual(_placementTarget) == null)
            {
                return;
            }

            Point topLeft = _placementTarget.PointToScreen(new Point(0, 0));
            Matrix fromDevice = PresentationSource.FromVisual(_placementTarget).CompositionTarget.TransformFromDevice;
            topLeft = fromDevice.Transform(topLeft);

            Left = topLeft.X;
            Top = topLeft.Y;
            Width = Math.Max(1, _placementTarget.ActualWidth);
            Height = Math.Max(1, _placementTarget.ActualHeight);
        }

        private readonly FrameworkElement _placementTarget;
        private readonly WebBrowser _webBrowser = new WebBrowser();
    }
}
