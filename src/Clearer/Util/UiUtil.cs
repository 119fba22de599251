using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace Clearer.Util
{
    public class UiUtil
    {
        /// <summary>
        /// The nearest element of that type below root in the visual tree, breadth first, or
        /// null. The tree exists once the element is loaded and its template applied.
        /// </summary>
        public static T FindChildOfType<T>(DependencyObject root) where T : DependencyObject
        {
            Queue<DependencyObject> queue = new Queue<DependencyObject>();
            queue.Enqueue(root);

            while (queue.Count > 0)
            {
                DependencyObject current = queue.Dequeue();
                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(current); i++)
                {
                    DependencyObject child = VisualTreeHelper.GetChild(current, i);
                    if (child is T)
                    {
                        return (T)child;
                    }
                    queue.Enqueue(child);
                }
            }

            return null;
        }
    }
}
