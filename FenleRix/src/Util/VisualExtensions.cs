using FenleRix.Controls;
using System.Windows;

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
        /// Depth-first search of the element's visual children; null when none is of type T
        /// (UIHelper.GetChildOfType, under the name its callers use).
        /// </summary>
        public static T FindFirstChildOfType<T>(this DependencyObject parent) where T : DependencyObject
        {
            return UIHelper.GetChildOfType<T>(parent);
        }
    }
}
