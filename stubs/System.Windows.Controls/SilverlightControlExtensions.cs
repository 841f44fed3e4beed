// Stand-in (see the project file): members of Silverlight's controls and application that WPF's
// sealed or shared types lack, as extension members handing on to WPF's own.
using System.Linq;
using System.Windows.Documents;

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
    }
}
