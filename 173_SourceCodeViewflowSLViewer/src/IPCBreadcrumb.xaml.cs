using System;
using System.Windows;
using System.Windows.Controls;
using SourceCode.Viewflow.Controls;
using System.Windows.Browser;
using System.Collections.Generic;

namespace SourceCode.Viewflow.SLViewer
{
    /// <summary>
    /// Event arguments raised by the <see cref="IPCBreadcrumb.Click"/> event.
    /// </summary>
    public class BreadcrumbEventArgs : EventArgs
    {
        public BreadcrumbEventArgs()
        {
        }

        /// <summary>
        /// Initializes a new instance of <see cref="BreadcrumbEventArgs"/>.
        /// </summary>
        /// <param name="index">The index of the user control clicked.</param>
        public BreadcrumbEventArgs(int index)
        {
            this.Index = index;
        }

        /// <summary>
        /// Gets the index of the breadcrumb that was clicked.
        /// </summary>
        public int Index { get; private set; }
    }

    /// <summary>
    /// Represents the breadcrumb control for the UIComponents.
    /// </summary>
    /// <remarks>
    /// The <see cref="StackPanel"/> contains a hyperlink for each breadcrumb, starting from the left.
    /// Breadcrumbs that do not fit in the available width are placed in a shortcut menu
    /// opened from a "..." hyperlink.
    /// </remarks>
    public partial class IPCBreadcrumb : UserControl
    {
        private const Double ViewContainerHeaderWidth = 238;
        /// <summary>
        /// This one menu is cleared and reused on every Update, and it holds the crumbs that
        /// overflow.
        /// </summary>
        private ContextMenu _shortcutMenu;

        /// <summary>
        /// Event raised when the user control is clicked.
        /// </summary>
        public event EventHandler<BreadcrumbEventArgs> Click;

        /// <summary>
        /// Initializes a new instance of <see cref="IPCBreadcrumb"/>.
        /// </summary>
        public IPCBreadcrumb()
        {
            this.InitializeComponent();
            this._shortcutMenu = new ContextMenu();
            this.Breadcrumbs = new Dictionary<int, String>();
        }

        private void shortcutButton_Click(object sender, RoutedEventArgs e)
        {
            _shortcutMenu.IsOpen = true;
        }

        private void crumb_Click(object sender, RoutedEventArgs e)
        {
            // The sender's Tag holds the crumb's integer key, which every hyperlink and menu item
            // gets when it is created.
            if (Click != null)
                Click(this, new BreadcrumbEventArgs((int)((FrameworkElement)sender).Tag));
        }

        /// <summary>
        /// Updates the control to show the current control state.
        /// </summary>
        public void Update()
        {
            // If there are no breadcrumbs, nothing is rebuilt and the existing children stay as
            // they are.
            if (this.Breadcrumbs.Count > 0)
            {
                // This assumes the parent is a StackPanel whose third child is the title
                // TextBlock. Any other layout throws here.
                Double titleSize = ((TextBlock)((StackPanel)base.Parent).Children[2]).ActualWidth;
                if (this.stackCrumbs.Children.Count > 1)
                {
                    // Handlers are detached before the children are cleared, so the discarded
                    // elements no longer call crumb_Click.
                    for (Int32 i = 1; i < this.stackCrumbs.Children.Count; i++)
                    {
                        if (this.stackCrumbs.Children[i] is HyperlinkButton)
                        {
                            ((HyperlinkButton)this.stackCrumbs.Children[i]).Click -= new RoutedEventHandler(crumb_Click);
                        }
                    }
                }

                if (this._shortcutMenu.Items.Count > 0)
                {
                    foreach (FrameworkElement item in this._shortcutMenu.Items)
                    {
                        if (item is MenuItem)
                        {
                            ((MenuItem)item).Click -= new RoutedEventHandler(crumb_Click);
                        }
                    }
                }

                this.stackCrumbs.Children.Clear();
                this._shortcutMenu.Items.Clear();

                HyperlinkButton shortcutButton = null;
                // This is the width left for crumbs. For example, a body clientWidth of 1000 and a
                // title of 120 leave 1000 - (238 + 120) = 642.
                Double documentWidth = (Double)HtmlPage.Document.Body.GetProperty("clientWidth") - (IPCBreadcrumb.ViewContainerHeaderWidth + titleSize);
                Double crumbWidth = 0;
                foreach (KeyValuePair<Int32, String> crumb in this.Breadcrumbs)
                {
                    TextBlock separator = new TextBlock();
                    separator.Text = " > ";

                    TextBlock crumbButton = new TextBlock()
                    {
                        Text = crumb.Value,
                        Tag = crumb.Key
                    };

                    crumbWidth += crumbButton.ActualWidth + separator.ActualWidth + separator.ActualWidth;
                    // The running width only grows, so once one crumb overflows, every later crumb
                    // also goes into the menu.
                    if (crumbWidth > documentWidth)
                    {
                        // The "..." link and its separator are added only once, just before the
                        // first crumb that overflows.
                        if (shortcutButton == null)
                        {
                            shortcutButton = new HyperlinkButton();
                            shortcutButton.Content = ". . .";
                            shortcutButton.Click += new RoutedEventHandler(shortcutButton_Click);
                            this.stackCrumbs.Children.Add(shortcutButton);
                            this.stackCrumbs.Children.Add(separator);
                            ContextMenuService.SetContextMenu(shortcutButton, this._shortcutMenu);

                        }

                        MenuItem item = new MenuItem();
                        item.Header = crumb.Value;
                        item.Tag = crumb.Key;
                        item.Click += new RoutedEventHandler(crumb_Click);
                        this._shortcutMenu.Items.Add(item);
                    }
                    else
                    {
                        HyperlinkButton hb = new HyperlinkButton();
                        hb.Content = crumb.Value;
                        hb.Tag = crumb.Key;
                        hb.Click += new RoutedEventHandler(crumb_Click);
                        this.stackCrumbs.Children.Add(hb);
                        this.stackCrumbs.Children.Add(separator);
                    }
                }
            }
        }

        /// <summary>
        /// Gets the breadcrumbs to generate, keyed by index.
        /// </summary>
        public Dictionary<Int32, String> Breadcrumbs { get; private set; }
    }
}
