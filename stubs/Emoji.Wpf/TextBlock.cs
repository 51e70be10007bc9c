// Stand-in for the Emoji.Wpf library's TextBlock (Emoji.Wpf.TextBlock), which no registry serves
// here: a WPF TextBlock that shows its emoji text, in the system's emoji font.
using System.Windows.Media;

namespace Emoji.Wpf
{
    /// <summary>
    /// A TextBlock for text holding emoji.
    /// </summary>
    public class TextBlock : System.Windows.Controls.TextBlock
    {
        public TextBlock()
        {
            FontFamily = new FontFamily("Segoe UI Emoji");
        }
    }
}
