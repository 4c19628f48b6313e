/*
 * Adds a depth-first search of the WPF visual tree that returns the first descendant of type T, or
 * null when there is none.
 */
using System.Windows;
using System.Windows.Media;

namespace EvsaNia.ViewModels
{
    public static class VisualTreeHelperExtensions
    {
        public static T FindVisualChild<T>(this DependencyObject parent) where T : DependencyObject
        {
            int childsNum = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < childsNum; i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(parent, i);
                if (child is T result)
                {
                    return result;
                }
                // The parent itself is never tested. Each child is checked before its own subtree,
                // so a match under an earlier sibling wins over a later sibling.
                T childOfChild = FindVisualChild<T>(child);
                if (childOfChild != null)
                {
                    return childOfChild;
                }
            }
            return null;
        }
    }
}
