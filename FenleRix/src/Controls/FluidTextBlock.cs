using System.Windows;
using System.Windows.Documents;
using System.Windows.Controls;

namespace FenleRix.Controls
{
    /// <summary>
    /// A TextBlock with a DependencyProperty bindible to the Inline property
    /// The resulting behavior is that the bound Inline will automatically reflect the TextBlock's FontSize, Foreground, FontStyle, etc.
    /// </summary>
    class FluidTextBlock : TextBlock
    {
        public static readonly DependencyProperty FluidInlineProperty =
            DependencyProperty.Register(
                "FluidInline", 
                typeof(Inline),
                typeof(FluidTextBlock),
                new FrameworkPropertyMetadata(
                    null,
                    FrameworkPropertyMetadataOptions.AffectsRender,
                    new PropertyChangedCallback(OnFluidInlineChanged)));

        public Inline FluidInline
        {
            get
            {
                return (Inline)GetValue(FluidInlineProperty);
            }
            set
            {
                SetValue(FluidInlineProperty, value);
                // Setting the value through the property also fires OnFluidInlineChanged, so these
                // lines repeat the same clear and add.
                Inlines.Clear();
                if (value != null)
                    Inlines.Add(value);
            }
        }

        /// <summary>
        /// Also runs for bindings and styles, which bypass the CLR setter. A null new value
        /// leaves the Inlines empty.
        /// </summary>
        private static void OnFluidInlineChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            TextBlock tb = d as TextBlock;
            tb.Inlines.Clear();
            Inline i = e.NewValue as Inline;
            if (i != null)
                tb.Inlines.Add(i);
        }
    }
}
