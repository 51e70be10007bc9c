/*
 * Depth-first search of a WPF visual tree for the first descendant of type T; returns null when
 * there is none or the root is null.
 */
using System.Windows;
using System.Windows.Media;

namespace FenleRix.Controls
{
    public static class UIHelper
    {
        internal static T GetChildOfType<T>(this DependencyObject depObj)
        where T : DependencyObject
        {
            if (depObj == null)
            {
                return null;
            }

            for (var i = 0; i < VisualTreeHelper.GetChildrenCount(depObj); i++)
            {
                var child = VisualTreeHelper.GetChild(depObj, i);
                // Each child is tested before its own subtree, and a whole subtree is searched
                // before the next sibling.
                var result = (child as T) ?? GetChildOfType<T>(child);
                if (result != null)
                {
                    return result;
                }
            }

            return null;
        }
    }
}
