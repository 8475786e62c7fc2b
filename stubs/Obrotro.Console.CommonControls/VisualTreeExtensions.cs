// Stand-in for the maker's Obrotro.Console.CommonControls library (Console Common Controls): visual tree search.
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace Obrotro.Console.CommonControls
{
    public static class VisualTreeExtensions
    {
        /// <summary>
        /// The first descendant of <paramref name="element"/> in the visual tree (depth first, in child order)
        /// that is a <typeparamref name="T"/>; null when there is none.
        /// </summary>
        public static T FindVisualChild<T>(this DependencyObject element) where T : DependencyObject
        {
            if (!(element is Visual || element is Visual3D))
            {
                return null;
            }

            int count = VisualTreeHelper.GetChildrenCount(element);
            for (int i = 0; i < count; i++)
            {
                var child = VisualTreeHelper.GetChild(element, i);
                var found = child as T ?? child.FindVisualChild<T>();
                if (found != null)
                {
                    return found;
                }
            }

            return null;
        }
    }
}
