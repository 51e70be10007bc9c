using System.Windows;
using System.Windows.Media;
using Calbelia.Windows.Documents;

namespace Calbelia.Windows.Media
{
    /// <summary>
    /// Denotes a drawable.
    /// </summary>
    public interface IDrawable : IHighlightable
    {
        /// <summary>
        /// A custom, user-defined object.
        /// </summary>
        object Tag { get; set; }
        /// <summary>
        /// Renders the visuals.
        /// </summary>
        /// <param name="adornedElement">The associated adorned element.</param>
        /// <param name="drawingContext">The drawing context.</param>
        // ReSharper disable once UnusedParameter.Global
        void OnRender(UIElement adornedElement, DrawingContext drawingContext);
    }
}
