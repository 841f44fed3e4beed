/*
 * A tree view for the document designer that adds Ctrl and Shift mouse gestures for inserting
 * content into its items. When the mouse moves with Ctrl held (and an image on the clipboard) or
 * with Shift held, GetMainInsertLocationFor finds the item under the pointer and whether to insert
 * above or below it. That item then shows a preview indicator. A left click with the same modifier
 * performs the insert through the item's DoInsertSomething or DoAddSomething, and releasing Ctrl
 * clears the previews. Selection lives in the parent view's shared selection service, and clicks
 * reset it before the base tree view handles them.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace SourceCode.Workflow.VisualDesigners
{
    public class DocumentDesignerTreeView : TreeView
    {
        /// <summary>
        /// View whose Selection service holds the designer's shared selection; SetSelectedItem and
        /// ResetAllSelectedItems both work through it.
        /// </summary>
        SourceCode.Framework.View _parentView;
        /// <summary>
        /// Raised before the base double-click handling; a subscriber that sets Handled stops the
        /// base TreeView behaviour from running.
        /// </summary>
        public event EventHandler<MouseButtonEventArgs> MyMouseDoubleClicked;
        /// <summary>
        /// Raised from OnMouseWheel ahead of base scrolling; a subscriber setting Handled
        /// suppresses that scrolling.
        /// </summary>
        public event EventHandler<MouseWheelEventArgs> MyMouseWheel;
        public event EventHandler SelectedItemChanged;

        public DocumentDesignerTreeView(SourceCode.Framework.View parentView)
        {
            _parentView = parentView;
            // Overriding the system highlight brushes in this control's own resources makes
            // selected items draw with a WhiteSmoke background and black text instead of the
            // system selection colours.
            Resources.Add(SystemColors.HighlightBrushKey, Brushes.WhiteSmoke);
            Resources.Add(SystemColors.HighlightTextBrushKey, Brushes.Black);
        }

        #region Provide additional events

        protected override void OnMouseDoubleClick(MouseButtonEventArgs e)
        {
            if(MyMouseDoubleClicked != null)
                MyMouseDoubleClicked(this, e);
            if (!e.Handled)
                base.OnMouseDoubleClick(e);
        }

        protected override void OnMouseWheel(MouseWheelEventArgs e)
        {
            if (MyMouseWheel != null)
                MyMouseWheel(this, e);
            if (!e.Handled)
                base.OnMouseWheel(e);
        }
        #endregion

        /// <summary>
        /// Asks each top-level item to recompute its widths; every entry in Items must be a
        /// DocumentDesignerTreeViewItem or the foreach cast throws InvalidCastException.
        /// </summary>
        public void UpdateWidths()
        {
            foreach (DocumentDesignerTreeViewItem item in Items)
            {
                item.UpdateWidths();
            }
        }

        /// <summary>
        /// Lets other code route a wheel event through OnMouseWheel, so MyMouseWheel subscribers
        /// and base scrolling both see it.
        /// </summary>
        internal void DoMouseWheel(MouseWheelEventArgs e)
        {
            OnMouseWheel(e);
        }

        /// <summary>
        /// Searches parent and its descendants depth-first for the item to insert at, with point in
        /// this tree view's coordinates, and reports through isAbove where the insert goes. Near
        /// the item's top it picks the item with isAbove true; near the header's bottom, while
        /// still inside the header, it picks it with isAbove false. Otherwise the first matching
        /// child wins, and failing that the item itself if its header is under the mouse, leaving
        /// isAbove as the caller set it. Returns null when nothing matches.
        /// </summary>
        DocumentDesignerTreeViewItem GetMainInsertLocationFor(Point point, DocumentDesignerTreeViewItem parent, ref bool isAbove)
        {
            Point topOfItemPoint = parent.TranslatePoint(new Point(0, 0), this);
            // The pointer is read again relative to the item, so point must come from the current
            // mouse position for the two readings to agree.
            Point actualPoint = Mouse.GetPosition(parent);
            // For an item whose top is at Y=100 with a 30-high header, a point at Y=105 gives
            // |100-105|=5 < 10 and a relative Y of 5 > 0, so it inserts above; a point at Y=120
            // fails this test but gives |130-120|=10 < 15 with relative Y 20 < 30, so it inserts
            // below.
            if (Math.Abs(topOfItemPoint.Y - point.Y) < 10 && actualPoint.Y > 0)
            {
                //if it's very close to the top of the item which is bound to be less than the top of a header - definitely insert here.
                isAbove = true;
                return parent;
            }
            else
            {
                if (Math.Abs(topOfItemPoint.Y + (parent.Header as FrameworkElement).RenderSize.Height - point.Y) < 15)
                {
                    //if it's very close to the bottom of the header and the mouse is still within the header - insert below it.
                    if (actualPoint.Y < (parent.Header as FrameworkElement).RenderSize.Height)
                    {
                        isAbove = false;
                        return parent;
                    }
                }
            }
            foreach (DocumentDesignerTreeViewItem treeViewItem in parent.Items)
            {
                DocumentDesignerTreeViewItem bigger = GetMainInsertLocationFor(point, treeViewItem, ref isAbove);
                if (bigger != null)
                    return bigger;
            }
            // Header must be a DocumentDesignerHeadingStackPanel; any other header type makes the
            // cast null and this line throw NullReferenceException.
            if ((parent.Header as DocumentDesignerHeadingStackPanel).IsMouseOver)
                return parent;
            return null;
        }

        protected override void OnPreviewKeyUp(KeyEventArgs e)
        {
            base.OnPreviewKeyUp(e);
            // Once neither Ctrl key is held, previews are cleared from every top-level item on any
            // key release, including a Shift preview.
            if (!Keyboard.IsKeyDown(Key.RightCtrl) && !Keyboard.IsKeyDown(Key.LeftCtrl))
            {
                foreach (DocumentDesignerTreeViewItem item in Items)
                {
                    item.HideInsertIndicator(false);
                    item.HideInsertIntoHeaderLocation();
                }
            }

        }

        /// <summary>
        /// Ctrl takes precedence over Shift. Ctrl-click inserts only when the WPF clipboard reports
        /// an image, while Shift-click inserts regardless. In both cases the first top-level item
        /// that yields a target gets the insert and the method returns. A non-negative header
        /// insert index chooses DoInsertSomething, and a negative one chooses DoAddSomething. The
        /// event is not marked handled, so normal click handling still follows.
        /// </summary>
        protected override void OnPreviewMouseLeftButtonDown(System.Windows.Input.MouseButtonEventArgs e)
        {
            base.OnPreviewMouseLeftButtonDown(e);

            if (Keyboard.IsKeyDown(Key.RightCtrl) || Keyboard.IsKeyDown(Key.LeftCtrl))
            {
                foreach (DocumentDesignerTreeViewItem item in Items)
                {
                    item.HideInsertIndicator(false);
                }
                // Position in this tree view's coordinates, as GetMainInsertLocationFor expects.
                Point point = Mouse.GetPosition(this);
                foreach (DocumentDesignerTreeViewItem treeViewItem in Items)
                {
                    bool isAbove = false;
                    DocumentDesignerTreeViewItem bigger = GetMainInsertLocationFor(point, treeViewItem, ref isAbove);
                    if (bigger != null)
                    {
                        if (Clipboard.ContainsImage())
                        {
                            int insertIndex = bigger.GetInsertIntoHeaderLocation();
                            if (insertIndex > -1)
                            {
                                bigger.DoInsertSomething(isAbove, insertIndex);
                                return;
                            }
                            else
                            {
                                bigger.DoAddSomething(isAbove);
                                return;
                            }
                        }
                    }
                }
            }
            else if (Keyboard.IsKeyDown(Key.RightShift) || Keyboard.IsKeyDown(Key.LeftShift))
            {
                foreach (DocumentDesignerTreeViewItem item in Items)
                {
                    item.HideInsertIndicator(false);
                }
                Point point = Mouse.GetPosition(this);
                foreach (DocumentDesignerTreeViewItem treeViewItem in Items)
                {
                    bool isAbove = false;
                    DocumentDesignerTreeViewItem bigger = GetMainInsertLocationFor(point, treeViewItem, ref isAbove);
                    if (bigger != null)
                    {
                        int insertIndex = bigger.GetInsertIntoHeaderLocation();
                        if (insertIndex > -1)
                        {
                            bigger.DoInsertSomething(isAbove, insertIndex);
                            return;
                        }
                        else
                        {
                            bigger.DoAddSomething(isAbove);
                            return;
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Returns the clipboard image wrapped in an Image sized to the bitmap, or null when
        /// neither clipboard holds one. The WPF clipboard is tried first; otherwise the Windows
        /// Forms clipboard's GDI image is re-encoded as BMP into memory and decoded back into a WPF
        /// bitmap.
        /// </summary>
        internal static Image GetClipboardImage()
        {
            Image image = new Image();
            if (Clipboard.ContainsImage())
            {
                BitmapSource clipboardImage = Clipboard.GetImage();
                image.Source = clipboardImage;
            }
            else if (System.Windows.Forms.Clipboard.ContainsImage())
            {                
                System.Drawing.Image gdiImage = System.Windows.Forms.Clipboard.GetImage();
                if (gdiImage != null)
                {
                    using (gdiImage)
                    {
                        using (MemoryStream stream = new MemoryStream())
                        {
                            gdiImage.Save(stream, System.Drawing.Imaging.ImageFormat.Bmp);
                            stream.Position = 0;

                            // OnLoad caching decodes the pixels immediately, so the frame stays
                            // usable after the memory stream and the GDI image are disposed at the
                            // end of the using blocks.
                            BitmapDecoder decoder = BmpBitmapDecoder.Create(stream, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.OnLoad);
                            image.Source = decoder.Frames[0];
                        }

                    }
                }
            }
            if (image != null && image.Source != null)
            {
                // Fixes the Image's size to the bitmap's size in device-independent units.
                image.Width = image.Source.Width;
                image.Height = image.Source.Height;
                return image;
            }
            else
                return null;
        }

        /// <summary>
        /// Unlike OnPreviewKeyUp, this passes each item's own selection state to
        /// HideInsertIndicator.
        /// </summary>
        void HideAllInsertIndicators()
        {
            foreach (DocumentDesignerTreeViewItem item in Items)
            {
                item.HideInsertIndicator(item.IsSelected);
                item.HideInsertIntoHeaderLocation();
            }
        }

        /// <summary>
        /// Clears the shared selection and every item's selection state before the base tree view
        /// processes the click.
        /// </summary>
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            ResetAllSelectedItems();
            base.OnMouseLeftButtonDown(e);
        }

        /// <summary>
        /// Adds to the shared selection without removing anything already selected, so a single
        /// selection needs ResetAllSelectedItems first.
        /// </summary>
        internal void SetSelectedItem(DocumentSelectedItem selectedItem)
        {
            // Just set the selected object in the shared selection container
            _parentView.Selection.SetSelectedComponents(new object[] {selectedItem}, SelectionTypes.Add);
        }

        internal void ResetAllSelectedItems()
        {
            // Just reset the selected object from the shared selection container
            _parentView.Selection.SetSelectedComponents(_parentView.Selection.GetSelectedComponents(), SelectionTypes.Remove);

            // Cascade deselects to all items
            foreach (DocumentDesignerTreeViewItem item in Items)
            {
                item.ResetAllSelectedItems();
            }
        }

        /// <summary>
        /// Shows a live preview of where a Ctrl- or Shift-click would insert, first clearing all
        /// existing previews. With Ctrl and an image on the WPF clipboard, the indicator receives a
        /// freshly read clipboard image on each move; with Shift it receives none.
        /// </summary>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (Keyboard.IsKeyDown(Key.RightCtrl) || Keyboard.IsKeyDown(Key.LeftCtrl))
            {
                HideAllInsertIndicators();
                Point point = Mouse.GetPosition(this);
                foreach (DocumentDesignerTreeViewItem treeViewItem in Items)
                {
                    bool isAbove = false;
                    DocumentDesignerTreeViewItem bigger = GetMainInsertLocationFor(point, treeViewItem, ref isAbove);
                    if (bigger != null)
                    {
                        if (Clipboard.ContainsImage())
                        {
                            int insertIndex = bigger.GetInsertIntoHeaderLocation();
                            if (insertIndex > -1)
                            {
                                bigger.ShowInsertIntoHeaderLocation(isAbove, insertIndex);
                            }
                            else
                            {
                                bigger.ShowInsertIndicator(isAbove, GetClipboardImage());
                            }
                        }
                    }
                }
            }
            else if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
            {
                HideAllInsertIndicators();
                Point point = Mouse.GetPosition(this);
                // gotOne limits the Shift preview to the first top-level item that yields a
                // target.
                bool gotOne = false;
                foreach (DocumentDesignerTreeViewItem treeViewItem in Items)
                {
                    bool isAbove = false;
                    if (!gotOne)
                    {
                        DocumentDesignerTreeViewItem bigger = GetMainInsertLocationFor(point, treeViewItem, ref isAbove);
                        if (bigger != null)
                        {
                            gotOne = true;
                            int insertIndex = bigger.GetInsertIntoHeaderLocation();
                            if (insertIndex > -1)
                            {
                                bigger.ShowInsertIntoHeaderLocation(isAbove, insertIndex);
                            }
                            else
                            {
                                bigger.ShowInsertIndicator(isAbove, null);
                            }
                        }
                    }
                }
            }
        }
    }   
}
