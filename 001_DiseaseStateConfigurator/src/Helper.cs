/*
 * Walks the WPF visual tree with VisualTreeHelper, either upward to the nearest ancestor of a
 * given type or downward yielding every descendant of a type.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace DiseaseStateConfigurator
{
    class Helper
    {
        /// <summary>
        /// Recurses one parent at a time and returns the nearest ancestor assignable to T, never
        /// the child itself; returns null once the root has been passed.
        /// </summary>
        public static T FindParent<T>(DependencyObject child) where T : DependencyObject
        {
            //get parent item
            DependencyObject parentObject = VisualTreeHelper.GetParent(child);

            //we've reached the end of the tree
            if (parentObject == null) return null;

            //check if the parent matches the type we're looking for
            T parent = parentObject as T;
            if (parent != null)
                return parent;
            else
                return FindParent<T>(parentObject);
        }

        /// <summary>
        /// Lazy depth-first search: each child is yielded before its own descendants, and a
        /// matching child's subtree is still searched, so nested matches appear too; a null root
        /// yields nothing.
        /// </summary>
        public static IEnumerable<T> FindVisualChildren<T>(DependencyObject depObj)
            where T : DependencyObject
        {
            if (depObj != null)
            {
                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(depObj); i++)
                {
                    DependencyObject child = VisualTreeHelper.GetChild(depObj, i);

                    if (child != null && child is T)
                    {
                        yield return (T)child;
                    }

                    foreach (T childOfChild in FindVisualChildren<T>(child))
                    {
                        yield return childOfChild;
                    }
                }
            }
        }
    }

}
