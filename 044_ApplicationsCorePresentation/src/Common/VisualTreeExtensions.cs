using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace Common
{
    public static class VisualTreeExtensions
    {
        /// <summary>
        /// The visual parents of an element, nearest first, up to the root; the element itself is
        /// not included.
        /// </summary>
        public static IEnumerable<DependencyObject> VisualAncestors(this DependencyObject element)
        {
            for (var parent = VisualTreeHelper.GetParent(element); parent != null; parent = VisualTreeHelper.GetParent(parent))
            {
                yield return parent;
            }
        }
    }
}
