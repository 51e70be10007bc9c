using System.Windows;
using System.Windows.Controls;

namespace FenleRix.Util
{
    public static class ScrollHelper
    {
        /// <summary>
        /// The element itself when it is a ScrollViewer, otherwise the first ScrollViewer in its
        /// visual tree (e.g. the one inside a ListBox's template); null when there is none.
        /// </summary>
        public static DependencyObject GetScrollViewer(DependencyObject element)
        {
            if (element is ScrollViewer)
            {
                return element;
            }

            return element.FindFirstChildOfType<ScrollViewer>();
        }
    }
}
