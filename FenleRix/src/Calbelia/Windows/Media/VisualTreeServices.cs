using System.Windows;
using System.Windows.Media;

namespace Calbelia.Windows.Media
{
    public static class VisualTreeServices
    {
        /// <summary>
        /// Walks up the visual tree from the element's parent; returns null when no ancestor is of
        /// type T.
        /// </summary>
        public static T GetFirstAncestorOfType<T>(DependencyObject element) where T : DependencyObject
        {
            DependencyObject parent = element != null ? VisualTreeHelper.GetParent(element) : null;

            while (parent != null && !(parent is T))
            {
                parent = VisualTreeHelper.GetParent(parent);
            }

            return parent as T;
        }
    }
}
