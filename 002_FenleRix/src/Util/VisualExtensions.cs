using System.Windows;
using System.Windows.Media;

namespace FenleRix.Util
{
    public static class VisualExtensions
    {
        /// <summary>
        /// A thickness that was never set: all four sides 0.
        /// </summary>
        public static bool IsUnset(this Thickness thickness)
        {
            return thickness.Left == 0 && thickness.Top == 0 && thickness.Right == 0 && thickness.Bottom == 0;
        }

        /// <summary>
        /// Depth-first search of the element's visual children; null when none is of type T.
        /// </summary>
        public static T FindFirstChildOfType<T>(this DependencyObject parent) where T : DependencyObject
        {
            if (parent == null)
            {
                return null;
            }

            int count = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < count; i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(parent, i);
                T found = child as T ?? child.FindFirstChildOfType<T>();
                if (found != null)
                {
                    return found;
                }
            }

            return null;
        }
    }
}
