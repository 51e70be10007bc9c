using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace FenleRix.Controls
{
    /// <summary>
    /// A button that shows a LoadingSpinner over itself while ShowSpinner is true (set by
    /// SpinnerLayerControl while the button's request waits for its answer).
    /// </summary>
    public class ButtonWithSpinner : Button
    {
        public bool ShowSpinner
        {
            get { return (bool)GetValue(ShowSpinnerProperty); }
            set { SetValue(ShowSpinnerProperty, value); }
        }

        public static readonly DependencyProperty ShowSpinnerProperty = DependencyProperty.Register("ShowSpinner", typeof(bool), typeof(ButtonWithSpinner), new PropertyMetadata(false, OnShowSpinnerChanged));

        private static void OnShowSpinnerChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ButtonWithSpinner)d).UpdateSpinner((bool)e.NewValue);
        }

        private void UpdateSpinner(bool show)
        {
            AdornerLayer layer = AdornerLayer.GetAdornerLayer(this);
            if (show && _spinnerAdorner == null && layer != null)
            {
                _spinnerAdorner = new SpinnerAdorner(this);
                layer.Add(_spinnerAdorner);
            }
            else if (!show && _spinnerAdorner != null)
            {
                if (layer != null)
                {
                    layer.Remove(_spinnerAdorner);
                }
                _spinnerAdorner = null;
            }
            // A second click while the request is pending would send it twice.
            IsHitTestVisible = !show;
        }

        private SpinnerAdorner _spinnerAdorner;

        /// <summary>
        /// Covers the button with a spinner on the button's own background.
        /// </summary>
        private class SpinnerAdorner : Adorner
        {
            public SpinnerAdorner(ButtonWithSpinner button) : base(button)
            {
                _spinner = new LoadingSpinner { Background = button.Background ?? Brushes.White, Foreground = button.Foreground };
                AddVisualChild(_spinner);
            }

            protected override int VisualChildrenCount { get { return 1; } }

            protected override Visual GetVisualChild(int index) { return _spinner; }

            protected override Size MeasureOverride(Size constraint)
            {
                _spinner.Measure(AdornedElement.RenderSize);
                return AdornedElement.RenderSize;
            }

            protected override Size ArrangeOverride(Size finalSize)
            {
                _spinner.Width = finalSize.Width;
                _spinner.Height = finalSize.Height;
                _spinner.Arrange(new Rect(finalSize));
                return finalSize;
            }

            private readonly LoadingSpinner _spinner;
        }
    }
}
