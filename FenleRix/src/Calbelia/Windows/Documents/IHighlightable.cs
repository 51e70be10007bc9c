namespace Calbelia.Windows.Documents
{
    /// <summary>
    /// Denotes an item that can be highlighted.
    /// </summary>
    public interface IHighlightable
    {
        /// <summary>
        /// Whether the item is highlighted.
        /// </summary>
        bool IsHighlighted { get; set; }
    }
}
