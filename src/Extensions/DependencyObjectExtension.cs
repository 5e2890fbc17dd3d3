/*
 * Walks WPF element trees to yield descendants of a requested type. FindChildren recurses
 * depth-first through GetChildObjects, which reads the logical tree for FrameworkElement and
 * ContentElement nodes and the visual tree for everything else. FindVisualChildren walks only the
 * visual tree. All three are lazy iterators, so no tree is walked until the result is enumerated.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace TELTAFEN.Extensions
{
    internal static class DependencyObjectExtension
    {
        public static IEnumerable<T> FindChildren<T>(this DependencyObject source) where T : DependencyObject
        {
            if (source != null)
            {
                var childs = GetChildObjects(source);
                // Each match is yielded before its own descendants, giving pre-order output. A
                // node that matches still has its children searched.
                foreach (DependencyObject child in childs)
                {
                    //analyze if children match the requested type
                    if (child != null && child is T)
                        yield return (T)child;
                    //recurse tree
                    foreach (T descendant in FindChildren<T>(child))
                        yield return descendant;
                }
            }
        }

        public static IEnumerable<DependencyObject> GetChildObjects(this DependencyObject parent)
        {
            if (parent == null)
                yield break;

            if (parent is ContentElement || parent is FrameworkElement)
            {
                //use the logical tree for content / framework elements
                foreach (object obj in LogicalTreeHelper.GetChildren(parent))
                {
                    var depObj = obj as DependencyObject;
                    // Logical children can include plain content such as strings, which are not
                    // DependencyObjects and are skipped.
                    if (depObj != null) yield return depObj;
                }
            }
            else
            {
                //use the visual tree per default
                int count = VisualTreeHelper.GetChildrenCount(parent);
                for (int i = 0; i < count; i++)
                {
                    yield return VisualTreeHelper.GetChild(parent, i);
                }
            }
        }

        public static IEnumerable<T> FindVisualChildren<T>(this DependencyObject depObj) where T : DependencyObject
        {
            if (depObj == null)
                yield break;

            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(depObj); i++)
            {
                DependencyObject ithChild = VisualTreeHelper.GetChild(depObj, i);
                if (ithChild == null) continue;
                // This never switches to the logical tree, so children that exist only in the
                // logical tree are not returned.
                if (ithChild is T t) yield return t;
                foreach (T childOfChild in FindVisualChildren<T>(ithChild)) yield return childOfChild;
            }
        }
    }
}
