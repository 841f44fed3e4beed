// Stand-in (see the project file): members of Silverlight's controls and application that WPF's
// sealed or shared types lack, as extension members handing on to WPF's own.
using System.Linq;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Interop;

namespace System.Windows.Controls
{
    public static class SilverlightControlExtensions
    {
        extension(RichTextBox box)
        {
            /// <summary>Silverlight's RichTextBox.Blocks: the blocks of the box's document.</summary>
            public BlockCollection Blocks => box.Document.Blocks;
        }

        extension(Application application)
        {
            /// <summary>
            /// Silverlight's Application.RootVisual: the application's main visual, shown here as
            /// the content of the application's main window.
            /// </summary>
            public UIElement RootVisual
            {
                get { return application.MainWindow == null ? null : application.MainWindow.Content as UIElement; }
                set
                {
                    if (application.MainWindow == null)
                        application.MainWindow = new Window();
                    application.MainWindow.Content = value;
                    application.MainWindow.Show();
                }
            }
        }

        extension(Application application)
        {
            /// <summary>Silverlight's Application.Host: the plug-in host, here the main window.</summary>
            public SilverlightHost Host => new SilverlightHost(application);
        }

        extension(MediaElement media)
        {
            /// <summary>Silverlight's MediaElement.AutoPlay: whether the media plays once loaded.</summary>
            public bool AutoPlay
            {
                get { return media.LoadedBehavior == MediaState.Play; }
                set { media.LoadedBehavior = value ? MediaState.Play : MediaState.Manual; }
            }
        }

        extension(FocusManager)
        {
            /// <summary>Silverlight's FocusManager.GetFocusedElement(): the element with keyboard focus.</summary>
            public static object GetFocusedElement() => Keyboard.FocusedElement;
        }

        /// <summary>A named element of the element's name scope, for a tree child that is a FrameworkElement.</summary>
        public static object FindName(this DependencyObject element, string name)
        {
            FrameworkElement frameworkElement = element as FrameworkElement;
            return frameworkElement == null ? null : frameworkElement.FindName(name);
        }

        /// <summary>Silverlight's UIElementCollection is a generic list: the element at an index.</summary>
        public static UIElement ElementAt(this UIElementCollection children, int index)
        {
            return children[index];
        }

        /// <summary>Silverlight's UIElementCollection is a generic list: the number of elements.</summary>
        public static int Count(this UIElementCollection children)
        {
            return children.Count;
        }

        /// <summary>Silverlight's UIElementCollection is a generic list: its last element.</summary>
        public static UIElement Last(this UIElementCollection children)
        {
            return children.Cast<UIElement>().Last();
        }

        /// <summary>Silverlight's UIElementCollection is a generic list: the elements that match.</summary>
        public static System.Collections.Generic.IEnumerable<UIElement> Where(this UIElementCollection children, Func<UIElement, bool> predicate)
        {
            return children.Cast<UIElement>().Where(predicate);
        }

        /// <summary>Silverlight's UIElementCollection is a generic list: a copy of its elements.</summary>
        public static UIElement[] ToArray(this UIElementCollection children)
        {
            return children.Cast<UIElement>().ToArray();
        }
    }
}
