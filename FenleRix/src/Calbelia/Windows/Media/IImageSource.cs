using System.Windows.Media;

namespace Calbelia.Windows.Media
{
    /// <summary>
    /// Denotes a image source.
    /// </summary>
    public interface IImageSource
    {
        /// <summary>
        /// Read-only, so consumers can query the image but cannot replace it.
        /// </summary>
        ImageSource ImageSource { get; }
    }
}
