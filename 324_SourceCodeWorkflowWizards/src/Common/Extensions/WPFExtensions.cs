using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace SourceCode.Workflow.Wizards.Common.Extensions
{
    public static class WPFExtensions
    {
        /// <summary>
        /// Depth-first: an element's matching descendants are yielded before the element itself.
        /// Non-element logical children such as strings are tested against T but not searched.
        /// </summary>
        public static IEnumerable<T> GetLocigalChildElements<T>(this FrameworkElement element) where T: class
        {
            foreach (object e in LogicalTreeHelper.GetChildren(element))
            {
                if (e is FrameworkElement)
                {
                    foreach (T t in (e as FrameworkElement).GetLocigalChildElements<T>())
                        yield return t;
                }

                
                // IsAssignableFrom already covers the other two tests and also lets an interface
                // match.
                if (e.GetType() == typeof(T) || e.GetType().IsSubclassOf(typeof(T)) || typeof(T).IsAssignableFrom(e.GetType()))
                    yield return e as T;
            }
        }

        /// <summary>
        /// Find a child element of a specified type/name.
        /// </summary>
        /// <typeparam name="T">The type of the element to find.</typeparam>
        /// <param name="name">The element name to find.</param>
        /// <returns>The element with the specified type and name; null if the element was not found.</returns>
        public static T FindChild<T>(this FrameworkElement element, string name) where T : class
        {
            // Returns the first hit from any descendant's name scope; the cast yields null if that
            // element is not a T, without searching further.
            foreach (FrameworkElement e in element.GetLocigalChildElements<FrameworkElement>())
            {
                object child = e.FindName(name);
                if (child != null)
                    return child as T;
            }
            return default(T);
        }

        /// <summary>
        /// Find a parent element of a specified type.
        /// </summary>
        /// <typeparam name="T">The type of the parent element.</typeparam>
        /// <returns>The parent element; null if not found.</returns>
        public static T GetParent<T>(this FrameworkElement element) where T : class
        {
            // Walks the logical parent chain only; an element whose Parent is null, such as a
            // template part, returns null.
            DependencyObject parent = element.Parent;

            if (element.Parent is T)
                return element.Parent as T;

            if(parent is FrameworkElement)
                return GetParent<T>(parent as FrameworkElement);

            return null;
        }

        public static IEnumerable<T> GetVisualChildElements<T>(this DependencyObject dependencyObject) where T : DependencyObject
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(dependencyObject); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(dependencyObject, i);

                // A matching child is returned without searching inside it, so nested matches
                // beneath it are skipped.
                if (child != null && child is T)
                {
                    yield return child as T;
                    continue;
                }

                foreach (T d in child.GetVisualChildElements<T>())
                {
                    if (d != null)
                        yield return d;
                    else
                        continue;
                }
            }
        }
    }
}
