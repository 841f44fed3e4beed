/*
 * Provides a tree view item whose Header is a DocumentDesignerHeadingStackPanel, and forwards
 * mouse-down, selection reset, width updates, paragraph export and in-header insert indicators to
 * that header. Width updates, selection resets and indicator hiding also recurse through child
 * items. A separate dark gray bar can be placed at the top or bottom of the header panel, with an
 * optional preview image in a tooltip, to show where an item would be dropped. DoAddSomething
 * reads the clipboard and modifier keys to choose between pasting an image and adding a new text
 * area.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using SourceCode.Workflow.Design;

namespace SourceCode.Workflow.VisualDesigners
{
    /// <summary>
    /// A tree view item of the document designer whose header is a <see cref="DocumentDesignerHeadingStackPanel"/>,
    /// with an insert indicator for adding content above or below it.
    /// </summary>
    public class DocumentDesignerTreeViewItem : TreeViewItem
    {
        #region Fields (4)

        private bool _mayStartDragging;
        private Point _dragMouseDown;
        /// <summary>
        /// An outer canvas whose first child is the visible bar; preview images are never added as
        /// children, so ShowInsertIndicator trims any child after the first.
        /// </summary>
        private Canvas _insertIndicator;
        /// <summary>
        /// Records which side of the header the indicator was last shown on.
        /// </summary>
        private bool _previousIsAbove;

        #endregion Fields

        #region Constructors (1)

        public DocumentDesignerTreeViewItem()
        {
            this.Padding = new Thickness(5);
            // The bar starts 100 by 3 and is widened to 500 each time the indicator is shown.
            _insertIndicator = new Canvas();
            Canvas cnv = new Canvas();
            cnv.Width = 100;
            cnv.Height = 3;
            cnv.Background = Brushes.DarkGray;
            _insertIndicator.Children.Add(cnv);
        }

        #endregion Constructors

        #region Events (1)

        /// <summary>
        /// Occurs when MouseDoubleClick is called
        /// </summary>
        public event EventHandler<MouseButtonEventArgs> MyMouseDoubleClicked;

        #endregion Events

        #region Methods

        /// <summary>
        /// Moves this element up one position in the parent <see cref="System.Windows.Controls.TreeView"/>
        /// </summary>
        internal void MoveMeUp()
        {
            // The parent is either the TreeView itself or another TreeViewItem. An item already
            // first, at index 0, stays where it is; an item at index 2 is removed and reinserted
            // at 1.
            FrameworkElement par = Parent as FrameworkElement;
            int nIndex = -1;
            // remove this from old parent and add to new parent
            if (par is TreeView)
            {
                nIndex = (par as TreeView).Items.IndexOf(this);
                if (nIndex > 0)
                {
                    (par as TreeView).Items.Remove(this);
                    (par as TreeView).Items.Insert(nIndex - 1, this);
                }
            }
            else
            {
                nIndex = (par as TreeViewItem).Items.IndexOf(this);
                if (nIndex > 0)
                {
                    (par as TreeViewItem).Items.Remove(this);
                    (par as TreeViewItem).Items.Insert(nIndex - 1, this);
                }
            }
        }

        /// <summary>
        /// Fires the MyMouseDoubleClicked EventHandler
        /// </summary>
        protected override void OnMouseDoubleClick(MouseButtonEventArgs e)
        {
            // The base double-click handling runs only if no subscriber marked the event handled.
            if (MyMouseDoubleClicked != null)
            {
                MyMouseDoubleClicked(this, e);
            }
            if (!e.Handled)
            {
                base.OnMouseDoubleClick(e);
            }
        }

        /// <summary>
        /// Determines if the element selected or not
        /// </summary>
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            // The header gets the click first. If it selects an extra image or text object, the
            // event is handled and the base selection handling is skipped.
            if (Header is DocumentDesignerHeadingStackPanel)
            {
                (Header as DocumentDesignerHeadingStackPanel).CheckMouseDown(e);
            }
            if (!e.Handled)
            {
                base.OnMouseLeftButtonDown(e);
            }
        }

        /// <summary>
        /// Updates the Widths of the TextBoxes in the element and its children
        /// </summary>
        public void UpdateWidths()
        {
            if (Header is DocumentDesignerHeadingStackPanel)
            {
                (Header as DocumentDesignerHeadingStackPanel).UpdateWidths();
            }
            // Every child item is expected to be a DocumentDesignerTreeViewItem.
            foreach (DocumentDesignerTreeViewItem obj in Items)
            {
                obj.UpdateWidths();
            }
        }

        internal bool DoAddSomething(bool isAbove)
        {
            // An index of -1 places the new object at the container's outer edge.
            return DoAddSomething(isAbove, -1);
        }

        internal bool DoAddSomething(bool isAbove, int index)
        {
            // An image on the clipboard together with either Ctrl key takes precedence and pastes
            // the image. Otherwise either Shift key adds a new text area. The result is true when
            // either key combination matched, even if the header is not a heading panel, and false
            // when nothing was added.
            if (Clipboard.ContainsImage())
            {
                if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                {
                    Image img = DocumentDesignerTreeView.GetClipboardImage();
                    if (Header is DocumentDesignerHeadingStackPanel)
                    {
                        // New objects are aligned with the heading text's left position.
                        double textLeft = (Header as DocumentDesignerHeadingStackPanel).GetTextLeftPosition();
                        (Header as DocumentDesignerHeadingStackPanel).AddImage(img, isAbove, textLeft, index);
                    }
                    return true;
                }
            }
            if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
            {
                if (Header is DocumentDesignerHeadingStackPanel)
                {
                    double textLeft = (Header as DocumentDesignerHeadingStackPanel).GetTextLeftPosition();
                    (Header as DocumentDesignerHeadingStackPanel).AddText(DocumentDesignerResources.NewTextArea, isAbove, textLeft, index);
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Gets the list of paragraphs for the save process
        /// </summary>
        internal virtual List<Paragraph> GetAllParagraphs(int indentIndex)
        {
            // Returns only this item's header paragraphs; child items are not visited here.
            return (Header as DocumentDesignerHeadingStackPanel).GetAllParagraphs(indentIndex);
        }

        internal void ShowInsertIndicator(bool isAbove, Image image)
        {
            // Direct children hide their own indicators, which recurse further down, and are
            // deselected.
            foreach (DocumentDesignerTreeViewItem tv in Items)
            {
                tv.HideInsertIndicator(false);
            }
            (Header as StackPanel).Children.Remove(_insertIndicator);
            _previousIsAbove = isAbove;
            // remove images
            while (_insertIndicator.Children.Count > 1)
            {
                // Children after the bar are removed from the indicator canvas so that only the
                // bar remains.
                _insertIndicator.Children.Remove(_insertIndicator.Children[1]);
            }
            (_insertIndicator.Children[0] as FrameworkElement).Width = 500;
            if (image != null)
            {
                image.Opacity = 0.8;
                // A uniform scale of 100 divided by the image width makes the preview about 100
                // units wide. For example, a 400-wide image is scaled by 0.25.
                image.LayoutTransform = new ScaleTransform(100 / image.Width, 100 / image.Width);
                // Any previous preview tooltip is closed before it is replaced.
                if (_insertIndicator.ToolTip is ToolTip)
                {
                    (_insertIndicator.ToolTip as ToolTip).IsOpen = false;
                }
                ToolTip tt = new ToolTip();
                tt.StaysOpen = true;
                tt.Content = image;
                tt.BorderBrush = null;
                tt.Background = Brushes.Transparent;
                tt.IsOpen = true;
                _insertIndicator.ToolTip = tt;
            }
            // The bar goes before the header's above container or after its below container.
            if (isAbove)
            {
                (Header as StackPanel).Children.Insert(0, _insertIndicator);
            }
            else
            {
                (Header as StackPanel).Children.Add(_insertIndicator);
            }
            IsSelected = true;
        }

        internal void HideInsertIndicator(bool isSelected)
        {
            // Closes and drops any preview tooltip, sets selection to the given value, detaches
            // the bar from whatever panel holds it, and repeats this for all descendant items.
            if (_insertIndicator != null && _insertIndicator.ToolTip != null)
            {
                (_insertIndicator.ToolTip as ToolTip).IsOpen = false;
                _insertIndicator.ToolTip = null;
            }
            IsSelected = isSelected;
            if (_insertIndicator.Parent != null)
            {
                (_insertIndicator.Parent as Panel).Children.Remove(_insertIndicator);
            }
            foreach (DocumentDesignerTreeViewItem tv in Items)
            {
                tv.HideInsertIndicator(isSelected);
            }
        }

        internal int GetInsertIntoHeaderLocation()
        {
            return (Header as DocumentDesignerHeadingStackPanel).GetInsertIntoHeaderLocation();
        }

        internal void ShowInsertIntoHeaderLocation(bool isAbove, int index)
        {
            (Header as DocumentDesignerHeadingStackPanel).ShowInsertIntoHeaderLocation(isAbove, index);
        }

        /// <summary>
        /// Clears the in-header indicator on this item and on every descendant item.
        /// </summary>
        internal void HideInsertIntoHeaderLocation()
        {
            (Header as DocumentDesignerHeadingStackPanel).HideInsertIntoHeaderLocation();
            foreach (DocumentDesignerTreeViewItem tvi in Items)
            {
                tvi.HideInsertIntoHeaderLocation();
            }
        }

        internal void DoInsertSomething(bool isAbove, int insertLocation)
        {
            // insertLocation is passed on as the container index; the add result is not used here.
            DoAddSomething(isAbove, insertLocation);
        }

        /// <summary>
        /// Removes bitmap effect from all children of this item
        /// </summary>
        internal void ResetAllSelectedItems()
        {
            // Clears selection glows in this header and in every descendant's header.
            if (Header is DocumentDesignerHeadingStackPanel)
            {
                (Header as DocumentDesignerHeadingStackPanel).ResetAllSelectedItems();
            }
            foreach (DocumentDesignerTreeViewItem tvi in Items)
            {
                tvi.ResetAllSelectedItems();
            }
        }

        #endregion Methods
    }
}
