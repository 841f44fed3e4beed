/*
 * Builds the header of a document designer tree item as a vertical stack with four parts in order:
 * a container of extra objects above, a heading label, a description label, and a container of
 * extra objects below. Each extra image or text label is wrapped in its own Canvas and placed in
 * one of the two containers, either at an index or at the container's outer edge. When the caller
 * passes no key, ImageAdded or TextboxAdded lets a subscriber supply one, and the document view's
 * layout data for that key is stored in the inner element's Tag and then renumbered. A gray insert
 * bar is moved into a container to preview a drop position, and GetAllParagraphs flattens
 * everything, in visual order, into paragraphs for saving.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;
using SourceCode.Workflow.Design;

namespace SourceCode.Workflow.VisualDesigners
{
    /// <summary>
    /// A <see cref="System.Windows.Controls.StackPanel"/> that holds a heading and a description text label,
    /// with additional images and text blocks above and below them.
    /// </summary>
    public class DocumentDesignerHeadingStackPanel : StackPanel, IDisposable
    {
        #region Fields (10)

        /// <summary>
        /// Re-entrancy guards for the width handlers. While one label's width change is being
        /// passed to the other label, the matching flag is false so the change does not bounce
        /// back.
        /// </summary>
        bool doDescription = true;
        bool doHeading = true;
        TextLabel _heading;
        TextLabel _description;
        SourceCode.Workflow.Design.DocumentView _documentView;
        /// <summary>
        /// Extra text labels created by AddText, kept so Dispose can unhook and dispose them.
        /// </summary>
        List<TextLabel> _textLabels;
        System.Windows.Controls.StackPanel _aboveObjectsContainer;
        System.Windows.Controls.StackPanel _belowObjectsContainer;
        /// <summary>
        /// Gray 500 by 3 bar that previews where a new object will go. It is placed inside at most
        /// one of the two object containers and is removed before objects are added or counted.
        /// </summary>
        Canvas _insertIndicator;
        bool _isDisposed;

        #endregion Fields

        #region Constructors (2)

        /// <summary>
        /// Creates an instance initialized with the parent <see cref="Framework.View"/>.
        /// </summary>
        private DocumentDesignerHeadingStackPanel(Framework.View view)
        {
            _textLabels = new List<TextLabel>();
            _insertIndicator = new Canvas();
            _insertIndicator.Width = 500;
            _insertIndicator.Height = 3;
            _insertIndicator.Background = Brushes.Gray;
            _insertIndicator.Opacity = 0.8;
            // Stays null when the view is not a DocumentView; AddImage and AddText read layout
            // data through this field.
            _documentView = view as SourceCode.Workflow.Design.DocumentView;
            Orientation = Orientation.Vertical;
            HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
            _aboveObjectsContainer = new StackPanel();
            _aboveObjectsContainer.Orientation = Orientation.Vertical;
            _aboveObjectsContainer.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
            // The above container is inserted at position 0 so it comes before the heading and
            // description that the public constructor adds later.
            Children.Insert(0, _aboveObjectsContainer);
            _belowObjectsContainer = new StackPanel();
            _belowObjectsContainer.Orientation = Orientation.Vertical;
            _belowObjectsContainer.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
            Children.Add(_belowObjectsContainer);
            // A maximum Z-index lets the below container draw over any sibling it overlaps.
            Panel.SetZIndex(_belowObjectsContainer, int.MaxValue);
        }

        /// <summary>
        /// Creates an instance initialized with all available properties.
        /// </summary>
        public DocumentDesignerHeadingStackPanel(Framework.View view, string headerText, string descriptionText, string prefix, double prefixWidth, Grid icon, double fontSize, bool bold, bool addCheckBox)
            : this(view)
        {
            // The heading gets the real prefix, icon and optional checkbox. The description below
            // gets an empty prefix of the same width, an icon placeholder and a checkbox
            // placeholder, so both texts start at the same x position.
            _heading = new TextLabel(headerText, view);
            _heading.AddPrefix(prefix, prefixWidth);
            if (icon != null)
            {
                _heading.AddIcon(icon);
            }
            else
            {
                _heading.AddIconPlaceHolder();
            }
            _heading.SetIconWidthHeight(24, 24);
            if (addCheckBox)
            {
                _heading.AddCheckbox();
            }
            // Both labels are fixed in place inside this panel; only their text, font and size
            // change.
            _heading.DisableLocationChange();
            _heading.ChangeFont(new FontFamily("Arial"), fontSize, bold, false);
            _heading.SetBackground(Colors.Transparent);
            // These handlers raise HeadingChanged and keep the description's width in step with
            // the heading.
            _heading.TextChanged += new EventHandler(_heading_TextChanged);
            _heading.WidthUpdated += new EventHandler(_heading_WidthUpdated);
            Children.Add(_heading);

            _description = new TextLabel(descriptionText, view);
            _description.AddPrefix("", prefixWidth);
            _description.AddIconPlaceHolder();
            _description.SetIconWidthHeight(24, 24);
            if (addCheckBox)
            {
                _description.AddCheckboxPlaceHolder();
            }
            _description.DisableLocationChange();
            _description.ChangeFont(new FontFamily("Arial"), fontSize, false, false);
            _description.SetBackground(Colors.Transparent);
            _description.TextChanged += new EventHandler(_description_TextChanged);
            _description.WidthUpdated += new EventHandler(_description_WidthUpdated);
            Children.Add(_description);
            // At this point Children is above, below, heading, description, because the below
            // container was added before the labels. This call moves it back to the end.
            UpdateChildZOrders();
        }


        #endregion Constructors

        #region Events (4)

        public event EventHandler HeadingChanged;
        public event EventHandler DescriptionChanged;

        /// <summary>
        /// fires when image is added
        /// </summary>
        public event EventHandler<ObjectAddedEventArgs> ImageAdded;

        /// <summary>
        /// fires when text is added
        /// </summary>
        public event EventHandler<ObjectAddedEventArgs> TextboxAdded;

        #endregion Events

        #region Methods

        /// <summary>
        /// Adds an image above or below the objects
        /// </summary>
        internal void AddImage(Image image, bool isAbove, double tabWidth, int index)
        {
            // An empty key marks a newly added object, so a key is requested through ImageAdded
            // and the indexes are renumbered.
            AddImage(image, isAbove, tabWidth, index, "");
        }

        /// <summary>
        /// Adds an image above or below the objects
        /// </summary>
        internal void AddImage(Image image, bool isAbove, double tabWidth, int index, string key)
        {
            // A null image is ignored.
            if (image != null)
            {
                // An image with no explicit size, or a size of zero, takes the size of its source
                // so the wrapper canvas can be sized.
                if (double.IsNaN(image.Width) || image.Width == 0)
                {
                    image.Width = image.Source.Width;
                }
                if (double.IsNaN(image.Height) || image.Height == 0)
                {
                    image.Height = image.Source.Height;
                }
                // The indicator is removed first so that index counts only real objects, and so
                // SetAdditionalObjectsLeft does not meet the childless indicator canvas.
                HideInsertIntoHeaderLocation();
                Canvas cnv = new Canvas();
                // The image sits tabWidth in from the canvas's left edge. For example, a tab of 40
                // and an image 200 wide give a canvas 240 wide with the image at left 40.
                cnv.Width = tabWidth + image.Width;
                cnv.Height = image.Height;
                cnv.HorizontalAlignment = HorizontalAlignment.Left;
                Canvas.SetLeft(image, tabWidth);
                cnv.Children.Add(image);
                // An index of -1 puts the object on the outer edge: at the top of the above
                // container, or at the end of the below container.
                if (isAbove)
                {
                    if (index > -1)
                    {
                        _aboveObjectsContainer.Children.Insert(index, cnv);
                    }
                    else
                    {
                        _aboveObjectsContainer.Children.Insert(0, cnv);
                    }
                }
                else
                {
                    if (index > -1)
                    {
                        _belowObjectsContainer.Children.Insert(index, cnv);
                    }
                    else
                    {
                        _belowObjectsContainer.Children.Add(cnv);
                    }
                }
                // Every existing extra object in both containers is realigned to this tabWidth,
                // not only the new one.
                SetAdditionalObjectsLeft(tabWidth);
                // True when the caller supplied a key, as when restoring a stored object. In that
                // case no event is raised and no renumbering happens.
                bool keyWasDifferent = key.Length > 0;
                if (key.Length <= 0 && ImageAdded != null)
                {
                    // A new key is a GUID in braces format. The handler may replace it through
                    // e.Key; if the handler leaves it empty, no layout data is attached.
                    string newKey = Guid.NewGuid().ToString("b");
                    ObjectAddedEventArgs e = new ObjectAddedEventArgs(isAbove, index, tabWidth, image, newKey);
                    ImageAdded(this, e);
                    if (e.Key.Length > 0) key = e.Key;
                }
                if (key.Length > 0)
                {
                    // The layout data is stored on the image itself, not on the wrapper canvas,
                    // because UpdateIndexes reads it from each canvas's first child.
                    DocumentViewAdditionalObjectLayoutData layoutData = _documentView.AdditionalObjectLayoutData(key);
                    image.Tag = layoutData;
                }
                // Renumbering writes each object's container position into its layout data. It
                // runs only for newly added objects.
                if (!keyWasDifferent)
                {
                    UpdateIndexes();
                }
            }
        }

        /// <summary>
        /// Removes bitmap effect from all children of the container
        /// </summary>
        internal void ResetAllSelectedItems()
        {
            // Clears the selection glow from every Canvas child in both containers, including the
            // insert indicator if it is present.
            foreach (object obj in _aboveObjectsContainer.Children)
            {
                if (obj is Canvas)
                {
                    (obj as Canvas).BitmapEffect = null;
                }
            }
            foreach (object obj in _belowObjectsContainer.Children)
            {
                if (obj is Canvas)
                {
                    (obj as Canvas).BitmapEffect = null;
                }
            }
        }

        /// <summary>
        /// Method to test for mouse click and act on it
        /// </summary>
        internal void CheckMouseDown(MouseButtonEventArgs e)
        {
            // Selection is cleared across the whole tree first, so at most one object glows at a
            // time.
            DocumentDesignerTreeView parent = GetRootTree();
            parent.ResetAllSelectedItems();
            OuterGlowBitmapEffect glow = new OuterGlowBitmapEffect();
            // The first wrapper under the mouse in the above container wins. The below container
            // is searched only when nothing above matched.
            foreach (object obj in _aboveObjectsContainer.Children)
            {
                Canvas cnv = obj as Canvas;
                if (cnv != null && cnv.IsMouseOver)
                {
                    cnv.BitmapEffect = glow;
                    parent.SetSelectedItem(new DocumentSelectedItem(_aboveObjectsContainer, cnv));
                    // Marking the event handled stops the tree view item's own left-button
                    // handling, so clicking an extra object does not select the tree item.
                    e.Handled = true;
                    break;
                }
            }
            if (!e.Handled)
            {
                foreach (object obj in _belowObjectsContainer.Children)
                {
                    Canvas cnv = obj as Canvas;
                    if (cnv != null && cnv.IsMouseOver)
                    {
                        cnv.BitmapEffect = glow;
                        parent.SetSelectedItem(new DocumentSelectedItem(_belowObjectsContainer, cnv));
                        e.Handled = true;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Adds text above or below the objects
        /// </summary>
        internal void AddText(string text, bool isAbove, double tabWidth, int index)
        {
            // An empty key marks a new text area, as in the image overload.
            AddText(text, isAbove, tabWidth, index, "");
        }

        /// <summary>
        /// Adds text above or below the objects
        /// </summary>
        internal void AddText(string text, bool isAbove, double tabWidth, int index, string key)
        {
            HideInsertIntoHeaderLocation();
            TextLabel tl = new TextLabel(text, _documentView);
            Canvas.SetLeft(tl, tabWidth);
            tl.SetBackground(Colors.Transparent);
            // Every text area starts as Arial 12 regular. A stored font from the layout data
            // replaces this further down.
            tl.ChangeFont(new FontFamily("Arial"), 12, false, false);
            tl.DisableLocationChange();
            tl.TextChanged += new EventHandler(tl_TextChanged);
            tl.FontChanged += tl_FontChanged;
            // Kept so Dispose can unhook tl_TextChanged and tl_FontChanged.
            _textLabels.Add(tl);
            Canvas cnv = new Canvas();
            cnv.Children.Add(tl);
            if (isAbove)
            {
                if (index > -1)
                {
                    _aboveObjectsContainer.Children.Insert(index, cnv);
                }
                else
                {
                    _aboveObjectsContainer.Children.Insert(0, cnv);
                }
            }
            else
            {
                if (index > -1)
                {
                    _belowObjectsContainer.Children.Insert(index, cnv);
                }
                else
                {
                    _belowObjectsContainer.Children.Add(cnv);
                }
            }
            SetAdditionalObjectsLeft(tabWidth);
            // The label must measure itself before its size is copied to the wrapper canvas.
            tl.UpdateAllPositions();
            tl.UpdateWidth();
            tl.UpdateHeight();
            cnv.Tag = tabWidth;
            // The canvas width is the tab plus the label width, and its height is the label
            // height, as for images.
            cnv.Width = tabWidth + tl.Width;
            cnv.Height = tl.Height;
            // Heading and description widths are refreshed, and every text wrapper's height is
            // re-synced, after the insert.
            UpdateWidths();
            UpdateHeights();
            bool keyWasDifferent = key.Length > 0;
            if (key.Length <= 0 && TextboxAdded != null)
            {
                string newKey = Guid.NewGuid().ToString("b");
                ObjectAddedEventArgs e = new ObjectAddedEventArgs(isAbove, index, tabWidth, tl, newKey);
                TextboxAdded(this, e);
                if (e.Key.Length > 0) key = e.Key;
            }
            if (key.Length > 0)
            {
                SourceCode.Workflow.Design.DocumentViewAdditionalObjectLayoutData layoutData = _documentView.AdditionalObjectLayoutData(key);
                if (!string.IsNullOrEmpty(layoutData.FontData))
                {
                    // FontData has the form family,size,style,style as written by tl_FontChanged.
                    // For example, "Arial,12,Bold,None" gives Arial at size 12, bold and not
                    // italic. The style checks ignore letter case. Writer and reader both use the
                    // current culture's number format for the size.
                    string[] fontInfo = layoutData.FontData.Split(new char[] { ',' });
                    FontFamily ff = new FontFamily(fontInfo[0]);
                    double size = double.Parse(fontInfo[1]);
                    bool bold = fontInfo[2].ToUpper() == "BOLD";
                    bool italic = fontInfo[3].ToUpper() == "ITALIC";
                    tl.ChangeFont(ff, size, bold, italic);
                }
                // The text and font are tracked for changes afterwards; tl_TextChanged and
                // tl_FontChanged copy them into this layout data.
                tl.Tag = layoutData;
            }
            // As in AddImage, indexes are renumbered only for newly added text.
            if (!keyWasDifferent)
            {
                UpdateIndexes();
            }
        }

        /// <summary>
        /// Gets the left position of the text in the designer
        /// </summary>
        internal double GetTextLeftPosition()
        {
            // New objects use this value as their tab width so that they line up with the
            // heading's text.
            return _heading.GetTextLeftPosition();
        }

        /// <summary>
        /// Gets the list of paragraphs for the save process
        /// </summary>
        internal List<Paragraph> GetAllParagraphs(int indentIndex)
        {
            // Paragraphs follow the visual order: extra objects above, then heading, then
            // description, then extra objects below.
            List<Paragraph> paragraphs = new List<Paragraph>();
            foreach (Object objj in _aboveObjectsContainer.Children)
            {
                Canvas cj = objj as Canvas;
                if (cj.Children[0] is System.Windows.Controls.Image)
                {
                    // The selection glow is removed so it is not captured in the saved bitmap.
                    cj.BitmapEffect = null;
                    // The whole wrapper canvas is rendered, including its transparent tab margin,
                    // at 96 DPI, so the pixel size equals the canvas size truncated to whole
                    // units.
                    RenderTargetBitmap bitmap = new RenderTargetBitmap((int)cj.Width, (int)cj.Height, 96, 96, PixelFormats.Pbgra32);
                    bitmap.Render(cj);
                    Image img = new Image();
                    img.Source = bitmap;
                    img.Width = img.Source.Width;
                    img.Height = img.Source.Height;
                    Paragraph p = new Paragraph();
                    p.Inlines.Add(new InlineUIContainer(img, p.ContentEnd));
                    paragraphs.Add(p);
                }
                else if (cj.Children[0] is TextLabel)
                {
                    TextLabel tl = cj.Children[0] as TextLabel;
                    // Extra text is indented one level deeper than the heading and description.
                    paragraphs.Add(tl.GetParagraph(indentIndex + 1));
                }
            }
            paragraphs.Add(_heading.GetParagraph(indentIndex));
            paragraphs.Add(_description.GetParagraph(indentIndex));
            foreach (Object objj in _belowObjectsContainer.Children)
            {
                Canvas cj = objj as Canvas;
                if (cj.Children[0] is System.Windows.Controls.Image)
                {
                    cj.BitmapEffect = null;
                    RenderTargetBitmap bitmap = new RenderTargetBitmap((int)cj.Width, (int)cj.Height, 96, 96, PixelFormats.Pbgra32);
                    bitmap.Render(cj);
                    Image img = new Image();
                    img.Source = bitmap;
                    img.Width = img.Source.Width;
                    img.Height = img.Source.Height;
                    Paragraph p = new Paragraph();
                    p.Inlines.Add(new InlineUIContainer(img, p.ContentEnd));
                    paragraphs.Add(p);
                }
                else if (cj.Children[0] is TextLabel)
                {
                    TextLabel tl = cj.Children[0] as TextLabel;
                    paragraphs.Add(tl.GetParagraph(indentIndex + 1));
                }
            }
            return paragraphs;
        }

        /// <summary>
        /// Gets a value indicating whether the checkbox is checked or not
        /// </summary>
        internal bool Checked
        {
            get
            {
                // Reflects the heading's checkbox; the description has only a placeholder.
                return _heading.Checked;
            }
        }

        /// <summary>
        /// Gets or sets the heading text
        /// </summary>
        internal string Heading
        {
            get
            {
                return _heading.Text;
            }
            set
            {
                _heading.Text = value;
            }
        }

        /// <summary>
        /// Gets or sets the description text
        /// </summary>
        internal string Description
        {
            get
            {
                return _description.Text;
            }
            set
            {
                _description.Text = value;
            }
        }

        /// <summary>
        /// Gets if the element is disposed or not
        /// </summary>
        public bool IsDisposed
        {
            get { return _isDisposed; }
        }

        /// <summary>
        /// Adjusts the left edge of additional objects
        /// </summary>
        internal void SetAdditionalObjectsLeft(double newLeft)
        {
            // Each child must be a Canvas whose first child is the object. For example, newLeft 30
            // and an object 120 wide give a canvas 150 wide.
            foreach (System.Windows.Controls.Canvas cnv in _aboveObjectsContainer.Children)
            {
                cnv.Width = newLeft + (cnv.Children[0] as FrameworkElement).Width;
                Canvas.SetLeft(cnv.Children[0], newLeft);
            }
            foreach (System.Windows.Controls.Canvas cnv in _belowObjectsContainer.Children)
            {
                cnv.Width = newLeft + (cnv.Children[0] as FrameworkElement).Width;
                Canvas.SetLeft(cnv.Children[0], newLeft);
            }
        }

        /// <summary>
        /// Starts the editing process for the text block that is MouseOver is true
        /// </summary>
        internal void StartEditing()
        {
            // Only the heading or description can start editing this way; extra text labels are
            // not checked here.
            if (_heading.IsMouseOver)
            {
                _heading.StartEditing();
            }
            else if (_description.IsMouseOver)
            {
                _description.StartEditing();
            }
        }

        /// <summary>
        /// Updated the widths of the various text controls in the element
        /// </summary>
        public void UpdateWidths()
        {
            // The labels are null only after Dispose.
            if (_heading != null) _heading.UpdateWidth();
            if (_description != null) _description.UpdateWidth();
        }

        /// <summary>
        /// Updates the heights of the text controls
        /// </summary>
        public void UpdateHeights()
        {
            if (_heading != null) _heading.UpdateHeight();
            if (_description != null) _description.UpdateHeight();
            // Wrapper canvases follow their text labels' heights; image wrappers keep their size.
            foreach (System.Windows.Controls.Canvas cnv in _aboveObjectsContainer.Children)
            {
                if (cnv.Children[0] is TextLabel)
                {
                    TextLabel tl = cnv.Children[0] as TextLabel;
                    tl.UpdateHeight();
                    cnv.Height = tl.Height;
                }
            }
            foreach (System.Windows.Controls.Canvas cnv in _belowObjectsContainer.Children)
            {
                if (cnv.Children[0] is TextLabel)
                {
                    TextLabel tl = cnv.Children[0] as TextLabel;
                    tl.UpdateHeight();
                    cnv.Height = tl.Height;
                }
            }
        }

        /// <summary>
        /// Unhooks the handlers before disposing each label, then drops references and clears every
        /// event. When called from the finalizer, disposing is false and nothing is done.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (_heading != null)
                {
                    _heading.TextChanged -= _heading_TextChanged;
                    _heading.WidthUpdated -= _heading_WidthUpdated;
                    _heading.Dispose();
                }
                if (_description != null)
                {
                    _description.TextChanged -= _description_TextChanged;
                    _description.WidthUpdated -= _description_WidthUpdated;
                    _description.Dispose();
                }
                if (_textLabels != null)
                {
                    foreach (TextLabel tl in _textLabels)
                    {
                        tl.TextChanged -= tl_TextChanged;
                        tl.FontChanged -= tl_FontChanged;
                        tl.Dispose();
                    }
                    _textLabels.Clear();
                }
                _aboveObjectsContainer = null;
                _belowObjectsContainer = null;
                _insertIndicator = null;
                _documentView = null;
                TextboxAdded = null;
                ImageAdded = null;
                HeadingChanged = null;
                DescriptionChanged = null;
                _heading = null;
                _description = null;
                _textLabels = null;
            }
        }

        protected override void OnMouseWheel(MouseWheelEventArgs e)
        {
            // the native process fires for all objects in the visual tree that this method has been fired on
            // this is a test to fire the event on the correct object only
            FrameworkElement par = this.Parent as FrameworkElement;
            // Climbs the logical parents to the nearest DocumentDesignerTreeView. The base
            // handling runs only if that tree leaves the event unhandled.
            while (par != null)
            {
                if (par is DocumentDesignerTreeView)
                {
                    break;
                }
                par = par.Parent as FrameworkElement;
            }
            if (par != null && par is DocumentDesignerTreeView)
            {
                (par as DocumentDesignerTreeView).DoMouseWheel(e);
            }
            if (!e.Handled)
            {
                base.OnMouseWheel(e);
            }
        }

        private void _description_TextChanged(object sender, EventArgs e)
        {
            if (DescriptionChanged != null)
            {
                DescriptionChanged(_description, EventArgs.Empty);
            }
        }

        private void _description_WidthUpdated(object sender, EventArgs e)
        {
            // When the description's width changes, the heading is updated with doDescription
            // false. The heading's own WidthUpdated then skips updating the description, which
            // ends the exchange after one round.
            if (_heading != null && doHeading)
            {
                doDescription = false;
                _heading.UpdateWidth();
                doDescription = true;
            }
        }

        private void _heading_TextChanged(object sender, EventArgs e)
        {
            if (HeadingChanged != null)
            {
                HeadingChanged(_heading, EventArgs.Empty);
            }
        }

        private void _heading_WidthUpdated(object sender, EventArgs e)
        {
            // Mirror of _description_WidthUpdated; doHeading is cleared so the description's
            // update does not call back into the heading.
            if (_description != null && doDescription)
            {
                doHeading = false;
                _description.UpdateWidth();
                doHeading = true;
            }
        }

        /// <summary>
        /// Gets the parent <see cref="System.Windows.Controls.TreeView"/> of this element
        /// </summary>
        private DocumentDesignerTreeView GetRootTree()
        {
            object par = this.Parent;
            // Each parent up to the tree is expected to be a TreeViewItem.
            while (!(par is DocumentDesignerTreeView))
            {
                par = (par as TreeViewItem).Parent;
            }
            return par as DocumentDesignerTreeView;
        }

        private void tl_FontChanged(object sender, FontChangedEventArgs e)
        {
            TextLabel tl = sender as TextLabel;
            if (tl != null && tl.Tag != null)
            {
                ((DocumentViewAdditionalObjectLayoutData)tl.Tag).FontData = (tl.FontName.Length > 0 ? tl.FontName : "Arial") + "," + tl.FontSize.ToString() + "," + (tl.FontIsBold ? "Bold" : "None") + "," + (tl.FontIsItalic ? "Italic" : "None");
            }
        }

        private void tl_TextChanged(object sender, EventArgs e)
        {
            // Heights are refreshed first because edited text can change a label's height.
            UpdateHeights();
            TextLabel tl = sender as TextLabel;
            if (tl != null && tl.Tag != null)
            {
                ((DocumentViewAdditionalObjectLayoutData)tl.Tag).Data = tl.Text;
            }
        }

        /// <summary>
        /// Removes the insert indicator from the element
        /// </summary>
        internal void HideInsertIntoHeaderLocation()
        {
            // Removing an element that is not present does nothing, so calling this on both
            // containers is always harmless.
            _aboveObjectsContainer.Children.Remove(_insertIndicator);
            _belowObjectsContainer.Children.Remove(_insertIndicator);
        }

        /// <summary>
        /// Gets the position of the insert indicator if it is visible
        /// </summary>
        internal int GetInsertIntoHeaderLocation()
        {
            Mouse.GetPosition(this);
            // Positions count only real objects and skip the indicator, so the result matches the
            // index AddImage and AddText expect. For example, with [image, indicator, text] and
            // the mouse over the text, the result is 1.
            int retval = -1;
            foreach (UIElement cnv in _aboveObjectsContainer.Children)
            {
                if (!cnv.Equals(_insertIndicator))
                {
                    retval++;
                    if ((cnv as FrameworkElement).IsMouseOver)
                    {
                        return retval;
                    }
                }
            }
            // Over the indicator itself, its index in the container equals the number of objects
            // before it.
            if (_insertIndicator.IsMouseOver && _insertIndicator.Parent == _aboveObjectsContainer)
            {
                return _aboveObjectsContainer.Children.IndexOf(_insertIndicator);
            }
            // The below container is numbered again from 0, so an equal result can refer to either
            // container.
            retval = -1;
            foreach (UIElement cnv in _belowObjectsContainer.Children)
            {
                if (!cnv.Equals(_insertIndicator))
                {
                    retval++;
                    if ((cnv as FrameworkElement).IsMouseOver)
                    {
                        return retval;
                    }
                }
            }
            if (_insertIndicator.IsMouseOver && _insertIndicator.Parent == _belowObjectsContainer)
            {
                return _belowObjectsContainer.Children.IndexOf(_insertIndicator);
            }
            // -1 means the mouse is over no extra object and not over the indicator.
            return -1;
        }

        /// <summary>
        /// Updates the Indexes on the CustomLayoutData element
        /// </summary>
        private void UpdateIndexes()
        {
            // Positions are numbered from 0 separately in each container. Every wrapper's first
            // child must carry layout data in its Tag, and the indicator must be absent.
            int counter = -1;
            foreach (Canvas cnv in _aboveObjectsContainer.Children)
            {
                counter++;
                DocumentViewAdditionalObjectLayoutData data = (cnv.Children[0] as FrameworkElement).Tag as DocumentViewAdditionalObjectLayoutData;
                data.Index = counter;
            }
            counter = -1;
            foreach (Canvas cnv in _belowObjectsContainer.Children)
            {
                counter++;
                DocumentViewAdditionalObjectLayoutData data = (cnv.Children[0] as FrameworkElement).Tag as DocumentViewAdditionalObjectLayoutData;
                data.Index = counter;
            }
        }

        /// <summary>
        /// Displays the insert indicator in the element
        /// </summary>
        internal void ShowInsertIntoHeaderLocation(bool isAbove, int index)
        {
            if (isAbove)
            {
                // The indicator is removed from the target container before it is reinserted, and
                // index counts the container's current children.
                _aboveObjectsContainer.Children.Remove(_insertIndicator);
                _aboveObjectsContainer.Children.Insert(index, _insertIndicator);
            }
            else
            {
                _belowObjectsContainer.Children.Remove(_insertIndicator);
                _belowObjectsContainer.Children.Insert(index, _insertIndicator);
            }
        }

        private void UpdateChildZOrders()
        {
            // Removing and re-adding moves the below container to the end of Children, after the
            // heading and description.
            Children.Remove(_belowObjectsContainer);
            Children.Add(_belowObjectsContainer);
        }

        #endregion Methods

        #region IDisposable Members

        ~DocumentDesignerHeadingStackPanel()
        {
            // The finalizer releases nothing itself; it only marks the panel as disposed.
            Dispose(false);
            _isDisposed = true;
        }

        public void Dispose()
        {
            // Repeated calls are ignored once the panel has been disposed.
            if (_isDisposed) return;
            Dispose(true);
            GC.SuppressFinalize(this);
            _isDisposed = true;
        }

        #endregion


    }
}
