/*
 * Serves as a fixed 2000 by 2000 drawing surface that must sit directly inside a ScrollViewer,
 * because its scroll members cast Parent to one. It scrolls that viewer when the pointer nears an
 * edge, forwards zoom changes to the designers placed on it, and passes window handle and location
 * requests up to the owning editor. Static helpers build tooltips, buttons and elements parsed
 * from XAML text.
 */
namespace SourceCode.Workflow.VisualDesigners
{
    using System;
    using System.Text;
    using System.IO;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Markup;
    using System.Windows.Media;
    using SourceCode.Workflow.VisualDesigners.WizardHost;
    using System.Security.Permissions;

    public class KPREditorsContainer : Canvas
    {
        private KPREditor _parentEditorContainer;

        public KPREditorsContainer(KPREditor parentEditorContainer)
        {
            this._parentEditorContainer = parentEditorContainer;
            this.Width = 2000;
            this.Height = 2000;
        }

        internal KPREditor RootEditor
        {
            get
            {
                return _parentEditorContainer;
            }
        }

        /// <summary>
        /// Parent as ScrollViewer gives null when the parent is anything else, so reading this then
        /// throws a NullReferenceException.
        /// </summary>
        internal double HorizontalScrollOffset
        {
            get
            {
                return (this.Parent as ScrollViewer).HorizontalOffset;
            }
        }

        internal double VerticalScrollOffset
        {
            get
            {
                return (this.Parent as ScrollViewer).VerticalOffset;
            }
        }


        internal void CheckScroll()
        {
            CheckScroll(null);
        }

        /// <summary>
        /// A direct cast, so a parent that is not a ScrollViewer throws InvalidCastException here.
        /// </summary>
        internal ScrollViewer ScrollViewer
        {
            get
            {
                return (ScrollViewer)this.Parent;
            }
        }

        /// <summary>
        /// A drag event supplies its own position; otherwise the current mouse position relative to
        /// the viewer is used. Edges are 10 units wide at left and top but 30 at right and bottom,
        /// and each hit moves 10 units: for an ActualWidth of 500, X 475 passes 470 and scrolls
        /// right by 10. Horizontal and vertical checks are separate, so a corner scrolls both ways
        /// in one call.
        /// </summary>
        internal void CheckScroll(DragEventArgs e)
        {
            Point cursorPos = Mouse.GetPosition(this.Parent as ScrollViewer);

            if (e != null)
                cursorPos = e.GetPosition(this.Parent as ScrollViewer);

            // left
            if (cursorPos.X <= 10)
            {
                ScrollViewer.ScrollToHorizontalOffset(((ScrollViewer)this.Parent).HorizontalOffset - 10);
            }

            // right
            if (cursorPos.X >= ((FrameworkElement)this.Parent).ActualWidth - 30)
            {
                ScrollViewer.ScrollToHorizontalOffset(((ScrollViewer)this.Parent).HorizontalOffset + 10);
            }

            // up
            if (cursorPos.Y <= 10)
            {
                ScrollViewer.ScrollToVerticalOffset(((ScrollViewer)this.Parent).VerticalOffset - 10);
            }

            // down
            if (cursorPos.Y >= ((FrameworkElement)this.Parent).ActualHeight - 30)
            {
                ScrollViewer.ScrollToVerticalOffset(((ScrollViewer)this.Parent).VerticalOffset + 10);
            }
        }

        /// <summary>
        /// The parsed root is cast to FrameworkElement, so XAML whose root is another type throws
        /// InvalidCastException; the stream is disposed once loading ends.
        /// </summary>
        internal static FrameworkElement GetXAMLObject(byte[] xamlbytes)
        {
            Object obj = null;

            using (MemoryStream ms = new MemoryStream(xamlbytes))
            {
                obj = XamlReader.Load(ms);
            }

            return (FrameworkElement)obj;
        }

        internal static FrameworkElement GetXAMLObject(string xaml)
        {
            byte[] xamlBytes = Encoding.UTF8.GetBytes(xaml);
            return GetXAMLObject(xamlBytes);
        }

        public static ToolTip CreateSimpleTooltip(string message)
        {
            ToolTip tooltip = new ToolTip();

            TextBlock textBlock = new TextBlock();
            textBlock.FontSize = 11;
            textBlock.FontFamily = new FontFamily("Arial");
            textBlock.Foreground = new SolidColorBrush(Colors.Black);
            textBlock.Text = message;

            tooltip.Content = textBlock;
            return tooltip;
        }
        internal IntPtr ParentHandle
        {
            get
            {
                return _parentEditorContainer.ParentHandle;
            }
        }
        internal Point GetWindowLocation()
        {
            return _parentEditorContainer.GetWindowLocation();
        }

        /// <summary>
        /// Only direct children that are BaseDesigner receive the zoom level; other children are
        /// skipped.
        /// </summary>
        internal void OnZoomed(double currentZoomLevel)
        {
            foreach (object kar in this.Children)
            {
                if (kar is BaseDesigner)
                {
                    (kar as BaseDesigner).OnZoomed(currentZoomLevel);
                }
            }
        }

        /// <summary>
        /// AccessText lets an underscore in the text mark the button's access key.
        /// </summary>
        internal static Button CreateButton(string text)
        {
            Button btnKey = new Button();
            btnKey.Width = 80;
            btnKey.Height = 26;

            AccessText lblKey = new AccessText();
            lblKey.Text = text;

            btnKey.Content = lblKey;
            return btnKey;
        }

        internal static WizardButtonCanvas CreateWizardButton(string text, double width, WizardButtonStyles style)
        {
            return new WizardButtonCanvas(text, width, style);
        }
    }
}
