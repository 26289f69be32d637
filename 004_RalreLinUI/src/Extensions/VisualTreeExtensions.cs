using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace RalreLin.UI.Extensions
{
    public static class VisualTreeExtensions
    {
        /// <summary>
        /// Every descendant of type T in the visual tree, depth first, each element before its own
        /// children. The element itself is not included.
        /// </summary>
        public static IEnumerable<T> FindVisualChildren<T>(this DependencyObject parent) where T : DependencyObject
        {
            for (var i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);
                if (child is T typedChild)
                {
                    yield return typedChild;
                }

                foreach (var descendant in child.FindVisualChildren<T>())
                {
                    yield return descendant;
                }
            }
        }
    }
}
