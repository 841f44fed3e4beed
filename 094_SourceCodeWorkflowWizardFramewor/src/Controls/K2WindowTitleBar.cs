/*
 * Defines a window title bar control whose one string Title property is stored as a dependency
 * property, so it can be set by styles and bindings.
 */
using System.Windows.Controls;
using System.Windows;

namespace SourceCode.Workflow.WizardFramework.Controls
{
    /// <summary>
    /// Title bar control for wizard windows.
    /// </summary>
    internal class K2WindowTitleBar : Control
    {
        /// <summary>
        /// The empty-string default means Title reads as "" rather than null until set.
        /// </summary>
        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register("Title", typeof(string), typeof(K2WindowTitleBar), new UIPropertyMetadata(""));
        static K2WindowTitleBar()
        {
            // Makes the control use the style keyed by its own type rather than the base Control's
            // style.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(K2WindowTitleBar), new FrameworkPropertyMetadata(typeof(K2WindowTitleBar)));
        }

        public string Title
        {
            get
            {
                return (string)GetValue(TitleProperty);
            }
            set
            {
                SetValue(TitleProperty, value);
            }
        }
    }
}
