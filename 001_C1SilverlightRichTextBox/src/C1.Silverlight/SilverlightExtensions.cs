using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

namespace C1.Silverlight
{
    /// <summary>
    /// Helpers the box's views use on the elements they draw.
    /// </summary>
    internal static class SilverlightExtensions
    {
        /// <summary>Takes the element out of the panel, content control or decorator that holds it.</summary>
        public static void RemoveFromParent(this FrameworkElement element)
        {
            DependencyObject parent = element.Parent ?? VisualTreeHelper.GetParent(element);
            var panel = parent as Panel;
            if (panel != null)
            {
                panel.Children.Remove(element);
            }
            var content = parent as ContentControl;
            if (content != null && content.Content == element)
            {
                content.Content = null;
            }
            var decorator = parent as Decorator;
            if (decorator != null && decorator.Child == element)
            {
                decorator.Child = null;
            }
        }

        /// <summary>Sets on the element each value the style's setters give.</summary>
        public static void ApplyStyle(this FrameworkElement element, Style style)
        {
            foreach (SetterBase setterBase in style.Setters)
            {
                var setter = setterBase as Setter;
                if (setter != null)
                {
                    element.SetValue(setter.Property, setter.Value);
                }
            }
        }

        /// <summary>Runs the action later on the dispatcher's thread.</summary>
        public static DispatcherOperation BeginInvoke(this Dispatcher dispatcher, Action action)
        {
            return dispatcher.BeginInvoke((Delegate)action);
        }
    }
}
