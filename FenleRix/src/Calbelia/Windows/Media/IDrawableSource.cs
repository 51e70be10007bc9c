namespace Calbelia.Windows.Media
{
    /// <summary>
    /// Denotes a source of a drawable.
    /// </summary>
    public interface IDrawableSource
    {
        /// <summary>
        /// Read-only, so consumers can query the drawable but cannot replace it.
        /// </summary>
        IDrawable Drawable { get; }
    }
}
