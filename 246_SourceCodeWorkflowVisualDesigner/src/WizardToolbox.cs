/*
 * Builds a scrollable toolbox that lists configured wizards grouped under their toolbox
 * categories, and lets the user select an entry or drag it onto the designer. The toolbox
 * constructor walks the configured categories. It adds a header row per category and an entry for
 * each wizard that is marked for the toolbox and named by one of the category's items, then drops
 * headers whose category ended up empty. Each entry keeps a reference to the toolbox: resizing the
 * toolbox passes the new width to every entry, and pressing an entry first clears selection across
 * all rows. A drag creates a fresh wizard instance and hands the entry itself to WPF
 * drag-and-drop, so a drop target reads the wizard from WizardInstance.
 */
using System;
using SourceCode.Workflow.WizardFramework;
using SourceCode.Workflow.WizardFramework.Controls;
using SC = SourceCode.Configuration;
using Drawing = System.Drawing;
using System.Windows.Controls;
using System.Configuration;
using Forms = System.Windows.Forms;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Windows;
using System.Collections.Generic;
using System.Windows.Input;
using System.Xaml;
using System.Windows.Markup;
using K2ImageType = SourceCode.Framework.K2ImageType;

namespace SourceCode.Workflow.VisualDesigners
{
    public class WizardToolBox : Canvas
    {
        /// <summary>
        /// Holds every header and entry in display order; DeselectAll and SetWidth walk its
        /// children.
        /// </summary>
        StackPanel _wizardItemsContainer;
        ScrollViewer _scrollViewer;
        Rectangle _border;

        public WizardToolBox()
        {
            // Starting size only. SizeChanged later replaces it with the laid-out size through
            // SetWidth and SetHeight.
            this.Width = 170;
            this.Height = 500;

            SolidColorBrush bkBrush = new SolidColorBrush(Colors.White);
            this.Background = bkBrush;

            //Create a black border rectangle
            _border = new Rectangle();
            _border.Width = this.Width;
            _border.Height = this.Height;
            _border.Stroke = new SolidColorBrush(Colors.Black);

            _scrollViewer = new ScrollViewer();
            _scrollViewer.Width = this.Width;
            _scrollViewer.Height = this.Height;
            // Only vertical scrolling is offered; entry widths are kept narrower than the toolbox
            // instead.
            _scrollViewer.HorizontalScrollBarVisibility = ScrollBarVisibility.Hidden;
            SetTop(_scrollViewer, 0);
            SetLeft(_scrollViewer, 0);
            this.Children.Add(_scrollViewer);

            _wizardItemsContainer = new StackPanel();
            _wizardItemsContainer.Background = new SolidColorBrush(Colors.Transparent);
            _wizardItemsContainer.CanVerticallyScroll = true;
            _wizardItemsContainer.ScrollOwner = _scrollViewer;
            _scrollViewer.Content = _wizardItemsContainer;
            WizardToolboxItem tempItem;
           
            // x counts every row added so far and sets its Canvas top at 22 units per row; y
            // counts the wizard entries added for the current category.
            int x = 0;
            
            foreach (SC.ToolboxCategoryElement category in SC.ConfigurationManager.ToolboxCategories)
            {
                tempItem = new WizardToolboxItem(this, category.Text);
                _wizardItemsContainer.Children.Add(tempItem);
                SetTop(tempItem, (22 * x));
                SetLeft(tempItem, 0);
                x++;
                int y = 0;

                // Each configured toolbox item is matched by name against the full wizard list. An
                // item that names no wizard, or a wizard with ShowInToolbox off, produces no
                // entry.
                foreach (SC.ToolboxItemElement item in category.ToolboxItems)
                {
                    foreach (SC.WizardElement wizard in SC.ConfigurationManager.Wizards)
                    {
                        // An entry whose construction throws, for example when the wizard cannot
                        // be instantiated, is left out and the scan continues.
                        try
                        {
                            if (wizard.ShowInToolbox && wizard.Name == item.Name)
                            {
                                tempItem = new WizardToolboxItem(this, wizard.Name, wizard.Text, wizard.Description);
                                _wizardItemsContainer.Children.Add(tempItem);
                                SetTop(tempItem, (22 * x));
                                SetLeft(tempItem, 10);
                                x++;
                                y++;
                            }
                        }
                        catch
                        {
                            //Do nothing this item can't be added to the toolbox.
                        }
                    }
                }

                // No entry was added for this category, so tempItem still points at the category
                // header and the header is removed. x was already advanced for that header.
                if (y==0)
                {
                    y--;
                    _wizardItemsContainer.Children.Remove(tempItem);
                }
            }
            
            this.SizeChanged += new SizeChangedEventHandler(WizardToolBox_SizeChanged);
        }

        /// <summary>
        /// Every child is a WizardToolboxItem, so each one removes its own selection frame. Headers
        /// have no frame and do nothing.
        /// </summary>
        internal void DeselectAll()
        {
            foreach (object item in this._wizardItemsContainer.Children)
            {
                (item as WizardToolboxItem).Deselect();
            }
        }

        /// <summary>
        /// A press on the toolbox background clears any selection.
        /// </summary>
        protected override void OnMouseDown(System.Windows.Input.MouseButtonEventArgs e)
        {
            base.OnMouseDown(e);
            this.DeselectAll();
        }

        Image LoadImage(Drawing.Bitmap bmp)
        {
            return Utilities.CreateBitmapFromResource(bmp);
        }

        /// <summary>
        /// Keeps the scroll viewer, border and entry widths in step with the laid-out size.
        /// </summary>
        private void WizardToolBox_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            this.SetWidth(e.NewSize.Width);
            this.SetHeight(e.NewSize.Height);
        }

        internal StackPanel WizardsContainer
        {
            get { return _wizardItemsContainer; }
        }

        /// <summary>
        /// Entries recompute their own width from this new value, so Width must be set before the
        /// loop runs.
        /// </summary>
        public void SetWidth(double newWidth)
        {
            this.Width = newWidth;
            _scrollViewer.Width = this.Width;
            _border.Width = this.Width;
            foreach (object item in this._wizardItemsContainer.Children)
            {
                if (item is WizardToolboxItem)
                {
                    (item as WizardToolboxItem).UpdateWidth();
                }
            }
        }

        public void SetHeight(double newHeight)
        {
            this.Height = newHeight;
            _scrollViewer.Height = this.Height;
            _border.Height = this.Height;
        }
    }

    /// <summary>
    /// A toolbox row, either a category header (first constructor) or a draggable wizard entry
    /// (second constructor). Headers leave _highlight and _selection null, which turns hover and
    /// selection off for them.
    /// </summary>
    public class WizardToolboxItem : Canvas
    {
        private WizardToolBox _parentToolBox;
        private string _wizardName;
        private string _displayName;
        private SourceCode.Framework.IWizard _wizardInstance;
        private string _description = "";
        /// <summary>
        /// True only for wizard entries. It gates the start of a drag and the narrower width in
        /// UpdateWidth.
        /// </summary>
        private bool _canBeDragged = false;
        private Rectangle _highlight;
        private Rectangle _selection;
        private Grid _icon;
        /// <summary>
        /// _mightStartDragging is set on a left press, _isDragging is set once the pointer has
        /// moved far enough, and both are cleared on release.
        /// </summary>
        private bool _mightStartDragging = false;
        private bool _isDragging = false;
        private Point _mouseDownPoint;

        public WizardToolboxItem(WizardToolBox parentToolBox, string categoryName)
        {
            this._canBeDragged = false;
            this._description = "";
            this._displayName = categoryName;
            this._parentToolBox = parentToolBox;
            this._wizardName = "";

            // Headers are 25 units narrower than the toolbox and 15 tall. The clip below rounds
            // their corners with a radius of 3.
            this.Width = _parentToolBox.Width - 25;
            this.Height = 15;
            this.Margin = new Thickness(2, 0, 2, 0);

            this.Background = new SolidColorBrush(Colors.WhiteSmoke);

            //Create canvas to have round corners
            RectangleGeometry rg = new RectangleGeometry(new Rect(0, 0, this.Width, this.Height), 3, 3);
            this.Clip = rg;

            TextBlock labelBlock = new TextBlock();
            labelBlock.Text = categoryName;
            labelBlock.FontFamily = new FontFamily("Arial");
            labelBlock.FontWeight = FontWeights.Bold;
            labelBlock.FontSize = 11;
            labelBlock.Foreground = new SolidColorBrush(Colors.Black);
            SetLeft(labelBlock, 5);
            SetTop(labelBlock, 3);
            this.Children.Add(labelBlock);

            labelBlock = new TextBlock();
            labelBlock.Text = "";
            labelBlock.FontFamily = new FontFamily("Arial");
            labelBlock.FontSize = 11;
            labelBlock.Foreground = new SolidColorBrush(Colors.Black);
            _wizardInstance = null;
        }

        /// <summary>
        /// Shows the hover outline. The Contains check stops the same rectangle from being added
        /// twice, which a panel would reject because the element already has a parent.
        /// </summary>
        protected override void OnMouseEnter(MouseEventArgs e)
        {
            base.OnMouseEnter(e);
            if (_highlight != null)
            {
                if (!this.Children.Contains(_highlight))
                {
                    this.Children.Add(_highlight);
                }
            }
        }

        /// <summary>
        /// Removes the hover outline when the pointer leaves, if it is shown.
        /// </summary>
        protected override void OnMouseLeave(MouseEventArgs e)
        {
            base.OnMouseLeave(e);
            if (_highlight != null)
            {
                if (this.Children.Contains(_highlight))
                {
                    this.Children.Remove(_highlight);
                }
            }
        }

        public WizardToolboxItem(WizardToolBox parentToolBox, string wizardName, string displayName, string description)
        {
            this._canBeDragged = true;
            this._description = description;
            this._displayName = displayName;
            this._parentToolBox = parentToolBox;
            this._wizardName = wizardName;

            // Entries start 25 units narrower than the toolbox and 20 tall. UpdateWidth later
            // makes them 35 narrower.
            this.Width = _parentToolBox.Width - 25;
            this.Height = 20;
            this.Margin = new Thickness(2, 1, 2, 1);
            this.Background = new SolidColorBrush(Colors.White);

            //Create canvas to have round corners
            RectangleGeometry rg = new RectangleGeometry(new Rect(0, 0, this.Width, this.Height), 3, 3);
            this.Clip = rg;

            // This instance is used only to read the wizard type's attributes and is cleared at
            // the end of the constructor.
            _wizardInstance = SC.ConfigurationManager.CreateInstance(SourceCode.Configuration.ConfigurationManager.Wizards[_wizardName]);

            if (_wizardInstance != null)
            {
                try
                {
                    // A DescriptionAttribute on the wizard type, inherited ones included, replaces
                    // the configured description. Only the local parameter changes, so the tooltip
                    // uses the new text while _description keeps the constructor's value. Any
                    // failure keeps the configured text.
                    object[] attributes = _wizardInstance.GetType().GetCustomAttributes(typeof(SourceCode.Framework.DescriptionAttribute), true);
                    SourceCode.Framework.DescriptionAttribute descriptionAttribute = null;
                    if (attributes.Length > 0)
                    {
                        descriptionAttribute = attributes[0] as SourceCode.Framework.DescriptionAttribute;
                    }

                    if (descriptionAttribute != null)
                    {
                        description = descriptionAttribute.Description;
                    }
                }
                catch { }

                try
                {
                    // Same override for the display name shown in the row, again changing only the
                    // local parameter.
                    object[] attributes = _wizardInstance.GetType().GetCustomAttributes(typeof(SourceCode.Framework.DisplayNameAttribute), true);
                    SourceCode.Framework.DisplayNameAttribute displayNameAttribute = null;
                    if (attributes.Length > 0)
                    {
                        displayNameAttribute = attributes[0] as SourceCode.Framework.DisplayNameAttribute;
                    }

                    if (displayNameAttribute != null)
                    {
                        displayName = displayNameAttribute.DisplayName;
                    }
                }
                catch { }
            }

            TextBlock tooltipTextBox;
            TextBlock nameTextBlock = new TextBlock();
            nameTextBlock.Text = displayName;
            nameTextBlock.FontFamily = new FontFamily("Arial");
            nameTextBlock.FontSize = 11;
            nameTextBlock.Foreground = new SolidColorBrush(Colors.Black);
            SetLeft(nameTextBlock, 32);
            SetTop(nameTextBlock, 5);
            this.Children.Add(nameTextBlock);

            // A tooltip is created only when the description is non-empty.
            if (!string.IsNullOrEmpty(description))
            {
                // Create the TextBlock to use as the tooltip.
                tooltipTextBox = new TextBlock();
                tooltipTextBox.Text = description;
                tooltipTextBox.FontFamily = new FontFamily("Arial");
                tooltipTextBox.FontSize = 11;
                tooltipTextBox.Foreground = new SolidColorBrush(Colors.Black);

                // Enable tooltip.
                ToolTip = new ToolTip();
                (ToolTip as ToolTip).Content = tooltipTextBox;

                // Associate the mouse gestures with the tooltip.
                KeyValueConfigurationElement kvp = SourceCode.Configuration.ConfigurationManager.Wizards[_wizardName].Settings["MouseGestures"];
                // The wizard's MouseGestures setting, when configured, is appended on a new line
                // through the resource format string.
                if (kvp != null)
                {
                    tooltipTextBox.Text = tooltipTextBox.Text + "\r\n" + string.Format(SourceCode.Workflow.VisualDesigners.Resources.Tooltip_MouseGestures, kvp.Value);
                }
            }

            // Hover outline: the same size as the row, with a black stroke, rounded to match the
            // clip.
            _highlight = new Rectangle();
            _highlight.Width = this.Width;
            _highlight.Height = this.Height;
            _highlight.RadiusX = 3;
            _highlight.RadiusY = 3;
            _highlight.Stroke = new SolidColorBrush(Colors.Black);

            // Selection frame: inset by 1, one unit smaller and drawn with a 2-unit navy stroke,
            // so it sits inside the clipped row.
            _selection = new Rectangle();
            _selection.Width = this.Width - 1;
            _selection.Height = this.Height - 1;
            _selection.RadiusX = 3;
            _selection.RadiusY = 3;
            _selection.Stroke = new SolidColorBrush(Colors.Navy);
            _selection.StrokeThickness = 2;
            SetLeft(_selection, 1);
            SetTop(_selection, 1);

            // A second instance supplies the icon. The image type decides how the icon becomes a
            // WPF element.
            var wizardInstance = SourceCode.Configuration.ConfigurationManager.CreateInstance(SourceCode.Configuration.ConfigurationManager
                                                            .Wizards[_wizardName]);
            var type = wizardInstance.Definition.Image.Type;
            switch (type)
            {
                // The blank grid's 64 x 64 size is overridden to 16 x 16 below.
                case K2ImageType.None: { _icon = GetBlankIcon(); } break;
                case K2ImageType.Icon:
                    {
                        _icon = new Grid();
                        var image = new System.Windows.Controls.Image();
                        image.Source = CommonMethods.CreateBitmapSourceFromBitmap(wizardInstance.Definition.Image.Icon);
                        _icon.Children.Add(image);
                    }
                    break;
                case K2ImageType.Xaml:
                case K2ImageType.XamlBytes:
                    {
                        _icon = new Grid();
                        FrameworkElement o = KPREditorsContainer.GetXAMLObject(wizardInstance.Definition.Image.XamlBytes);
                        // XAML images are scaled to 16 x 16 by their declared size; a 32 x 48
                        // drawing gets scale factors of 0.5 and one third.
                        o.LayoutTransform = new ScaleTransform(16.0 / o.Width, 16.0 / o.Height);
                        _icon.Children.Add(o);
                    }
                    break;
                case K2ImageType.Png:
                    // The first PNG frame is decoded with OnLoad caching, so its pixels are read
                    // in full while the row is being built.
                    BitmapSource bmpSrc = new PngBitmapDecoder(wizardInstance.Definition.Image.PngStream, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.OnLoad).Frames[0];
                    _icon = new Grid();
                    var image1 = new System.Windows.Controls.Image();
                    image1.Source = bmpSrc;
                    _icon.Children.Add(image1);
                    break;
            }

            // Each icon type ends up as a 16 x 16 transparent cell placed at (3, 3), to the left
            // of the name text at x 32.
            _icon.Background = Brushes.Transparent;
            _icon.Width = 16;
            _icon.Height = 16;
            this.Children.Add(_icon);

            SetLeft(_icon, 3);
            SetTop(_icon, 3);
            // As a result, WizardInstance returns null until a drag begins.
            _wizardInstance = null;
        }

        internal Grid GetBlankIcon()
        {
            return new Grid()
                {
                    Background = new SolidColorBrush(Colors.Transparent),
                    Width = 64,
                    Height = 64
                };
        }

        /// <summary>
        /// Wizard entries are 35 units narrower than the toolbox and headers 25, so a 200-wide
        /// toolbox gives entries 165 and headers 175. The rounded clip and the outline widths are
        /// rebuilt to match, and any exception is ignored.
        /// </summary>
        internal void UpdateWidth()
        {
            try
            {
                if (this._canBeDragged)
                {
                    this.Width = _parentToolBox.Width - 35;
                }
                else
                {
                    this.Width = _parentToolBox.Width - 25;
                }

                RectangleGeometry rg = new RectangleGeometry(new Rect(0, 0, this.Width, this.Height), 3, 3);
                this.Clip = rg;

                if (_highlight != null)
                {
                    _highlight.Width = this.Width;
                }

                if (_selection != null)
                {
                    _selection.Width = this.Width - 1;
                }
            }
            catch (Exception)
            { }
        }

        public SourceCode.Framework.IWizard WizardInstance
        {
            get { return this._wizardInstance; }
        }

        /// <summary>
        /// A drag starts only after a press on a draggable entry followed by a move of more than 5
        /// units on either axis. For example, a press at (10, 10) that moves to (14, 16) starts a
        /// drag because 6 &gt; 5.
        /// </summary>
        protected override void OnMouseMove(System.Windows.Input.MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (e.LeftButton == System.Windows.Input.MouseButtonState.Pressed && _mightStartDragging == true)
            {
                Point newmDown = e.GetPosition(this);
                // Only drag when user moved the mouse by a reasonable amount.
                if (Math.Abs(newmDown.X - _mouseDownPoint.X) > 5 || Math.Abs(newmDown.Y - _mouseDownPoint.Y) > 5)
                {
                    _isDragging = true;
                    _mightStartDragging = false;
                    // Capture is released before DoDragDrop so the drag operation can track the
                    // mouse. A new wizard instance is created for the drop target, which receives
                    // this entry as the drag data. DoDragDrop returns once the drop completes or
                    // is cancelled.
                    this.ReleaseMouseCapture();
                    _wizardInstance = SourceCode.Configuration.ConfigurationManager.CreateInstance(SourceCode.Configuration.ConfigurationManager.Wizards[_wizardName]);
                    System.Windows.DragDrop.DoDragDrop(this, this, DragDropEffects.Copy);
                }
            }
        }

        /// <summary>
        /// Removes the selection frame if it is shown. For headers the frame is null and nothing
        /// happens.
        /// </summary>
        internal void Deselect()
        {
            if (_selection != null)
            {
                if (this.Children.Contains(_selection))
                {
                    this.Children.Remove(_selection);
                }
            }
        }

        /// <summary>
        /// A single click that did not turn into a drag selects the entry, after the press handler
        /// has already cleared the other rows. Releasing the button always ends capture and resets
        /// the drag state.
        /// </summary>
        protected override void OnMouseUp(System.Windows.Input.MouseButtonEventArgs e)
        {
            base.OnMouseUp(e);
            if (e.ClickCount == 1 && !this._isDragging && _selection != null && !this.Children.Contains(_selection))
            {
                this.Children.Add(_selection);
            }
            this.ReleaseMouseCapture();
            this._mightStartDragging = false;
            this._isDragging = false;
        }

        /// <summary>
        /// Clears selection across the toolbox first. For draggable entries it then records the
        /// press point and captures the mouse, so moves outside the row still reach OnMouseMove.
        /// Headers are not captured and cannot start a drag, and any error is shown in an error
        /// box.
        /// </summary>
        protected override void OnMouseLeftButtonDown(System.Windows.Input.MouseButtonEventArgs e)
        {
            _parentToolBox.DeselectAll();
            try
            {
                if (_canBeDragged == true)
                {
                    _mightStartDragging = true;
                    _isDragging = false;
                    _mouseDownPoint = e.GetPosition(this);
                    CaptureMouse();
                }
            }
            catch (Exception ex)
            {
                Utilities.DisplayError(ex);
                return;
            }
        }
    }
}
