/*
 * Shows a scrollable, wrapping set of image tiles with captions, keeps one tile selected at a
 * time, and forwards clicks and drag-and-drop on the tiles as its own events. K2ImageView hosts a
 * ScrollViewer holding a WrapPanel, with a rounded Rectangle drawn over it as a frame. Each tile
 * is a K2ImageViewItem held both in the panel and in _items, in the same order. Tile size is
 * stored in the view and pushed into every item, whose SizeChanged handler recomputes its image,
 * caption and overlay sizes. Both classes release handlers and references through a Dispose(bool)
 * pair guarded by _isDisposed.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Collections.Generic;
using System.Windows.Media;
using System.Windows.Shapes;

namespace SourceCode.Workflow.WizardFramework.Controls
{
    public class K2ImageView : Canvas, IDisposable
    {
        public delegate void ItemDoubleClickDelegate(object sender, MouseButtonEventArgs e);
        public delegate void ItemSelectedDelegate(object sender, MouseButtonEventArgs e);
        public delegate void ImageDropDelegate(object sender, DragEventArgs e);
        public delegate void ImageDragOverDelegate(object sender, DragEventArgs e);
        public event ItemDoubleClickDelegate ItemDoubleClick;
        public event ItemSelectedDelegate ItemSelected;
        public event ImageDropDelegate ImageDrop;
        public event ImageDragOverDelegate ImageDragOver;

        private ScrollViewer _scrollView;
        private WrapPanel _imagePanel;
        private Rectangle _border;
        /// <summary>
        /// Mirrors the tiles in _imagePanel; AddItem and Clear keep both in step, and selection
        /// walks this list.
        /// </summary>
        private List<K2ImageViewItem> _items;
        /// <summary>
        /// Size applied to every tile: 60 by 60 unless changed through ImageWidth and ImageHeight.
        /// </summary>
        private double _imageWidth;
        private double _imageHeight;
        private bool _isDisposed;

        public K2ImageView()
        {
            _items = new List<K2ImageViewItem>();
            _imageHeight = 60;
            _imageWidth = 60;
            _imagePanel = new WrapPanel();
            _imagePanel.Margin = new Thickness(10, 10, 10, 10);
            _imagePanel.Orientation = Orientation.Horizontal;
            _imagePanel.FlowDirection = System.Windows.FlowDirection.LeftToRight;
            
            _scrollView = new ScrollViewer();
            _scrollView.Content = _imagePanel;
            // The scroll view is offset by one pixel so it sits inside the 1px border stroke; the
            // border is added after it so it draws on top.
            SetTop(_scrollView, 1);
            SetLeft(_scrollView, 1);
            
            _border = new Rectangle();
            _border.RadiusX = 3;
            _border.RadiusY = 3;
            _border.Stroke = new SolidColorBrush(Color.FromRgb(149, 150, 163));
            _border.StrokeThickness = 1;
            
            Children.Add(_scrollView);
            Children.Add(_border);
            this.Loaded += new RoutedEventHandler(K2ImageView_Loaded);
        }

        /// <summary>
        /// Sizes are taken once, when the control loads. For an ActualWidth of 200 and an
        /// ActualHeight of 150, the border is 200 by 150 and the scroll view is 196 by 146 at
        /// (1,1), which leaves a gap inside the stroke. Later resizes of the view do not run this
        /// again.
        /// </summary>
        void K2ImageView_Loaded(object sender, RoutedEventArgs e)
        {
            _border.Width = ActualWidth;
            _border.Height = ActualHeight;
            _scrollView.Width = ActualWidth - 4;
            _scrollView.Height = ActualHeight - 4;
        }

        /// <summary>
        /// Takes the place of an existing placeholder element. In a Grid it copies the
        /// placeholder's size, margin, alignment, row and column; on a Canvas it copies its size,
        /// top and left. It then removes the placeholder and inserts this view in its place. Any
        /// parent that is not a Grid is handled as a Canvas.
        /// </summary>
        public K2ImageView(FrameworkElement Container): this()
        {
            FrameworkElement Parent = (FrameworkElement) Container.Parent;
            if (Parent is Grid)
            {
                this.Width = Container.Width;
                this.Height = Container.Height;
                this.Margin = Container.Margin;
                this.HorizontalAlignment = Container.HorizontalAlignment;
                this.VerticalAlignment = Container.VerticalAlignment;

                int col = Grid.GetColumn(Container);
                int row = Grid.GetRow(Container);
                (Parent as Grid).Children.Remove(Container);
                Grid.SetRow(this, row);
                Grid.SetColumn(this, col);
                (Parent as Grid).Children.Add(this);
            }
            else
            {
                double top = Canvas.GetTop(Container);
                double left = Canvas.GetLeft(Container);
                this.Width = Container.Width;
                this.Height = Container.Height;
                (Parent as Canvas).Children.Remove(Container);
                (Parent as Canvas).Children.Add(this);
                Canvas.SetTop(this, top);
                Canvas.SetLeft(this, left);
            }
        }

        /// <summary>
        /// Forces the item to the view's tile size before showing it, so a tile built with other
        /// dimensions is resized; its SizeChanged handler then lays out the inner parts.
        /// </summary>
        public void AddItem(K2ImageViewItem item)
        {
            item.Width = _imageWidth;
            item.Height = _imageHeight;

            AddEvents(item);
            _items.Add(item);
            _imagePanel.Children.Add(item);
        }

        /// <summary>
        /// Builds the tile at the current size from the start, so no later resize is needed.
        /// </summary>
        public void AddItem(Image Source, string Title, string Name)
        {
            K2ImageViewItem item = new K2ImageViewItem(Source, Title, Name, _imageWidth, _imageHeight);

            AddEvents(item);
            _items.Add(item);
            _imagePanel.Children.Add(item);
        }

        /// <summary>
        /// Every tile added goes through here, so its clicks and drag events reach this view's
        /// handlers; Dispose removes the same four handlers.
        /// </summary>
        private void AddEvents(K2ImageViewItem item)
        {
            item.MouseLeftButtonDown += new MouseButtonEventHandler(item_MouseLeftButtonDown);
            item.PreviewDrop += new DragEventHandler(item_PreviewDrop);
            item.PreviewDragEnter += new DragEventHandler(item_PreviewDragEnter);
            item.PreviewDragOver += new DragEventHandler(item_PreviewDragOver);
        }

        void item_PreviewDragOver(object sender, DragEventArgs e)
        {
            if (ImageDragOver != null)
                ImageDragOver(sender, e);
        }

        /// <summary>
        /// Drag-enter on a tile is reported through ImageDragOver as well, so subscribers get one
        /// event for both entering and moving over a tile.
        /// </summary>
        void item_PreviewDragEnter(object sender, DragEventArgs e)
        {
            if (ImageDragOver != null)
                ImageDragOver(sender, e);
        }

        void item_PreviewDrop(object sender, DragEventArgs e)
        {
            if (ImageDrop != null)
                ImageDrop(sender, e);
        }

        /// <summary>
        /// Selection is exclusive: the clicked tile becomes selected and every other tile in _items
        /// is cleared, which also hides their highlight. A ClickCount of 1 raises ItemSelected and
        /// 2 raises ItemDoubleClick; a third rapid click still changes the selection but raises
        /// neither event.
        /// </summary>
        void item_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            foreach (K2ImageViewItem item in _items)
                if (item == (sender as K2ImageViewItem))
                    item.IsSelected = true;
                else
                    item.IsSelected = false;

            if (e.ClickCount == 1)
            {
                if (ItemSelected != null)
                    ItemSelected(sender, e);
            }
            else if (e.ClickCount == 2)
            {
                if (ItemDoubleClick != null)
                    ItemDoubleClick(sender, e);
            }
        }

        /// <summary>
        /// Called by both size setters. Changing Width and Height on each tile fires its
        /// SizeChanged once layout runs, and that resizes the tile's contents.
        /// </summary>
        private void RefreshLayout()
        {
            foreach(K2ImageViewItem item in _items)
            {
                item.Width = _imageWidth;
                item.Height = _imageHeight;
            }
        }

        /// <summary>
        /// Removes tiles from both collections without unhooking their events or disposing them.
        /// </summary>
        public void Clear()
        {
            _imagePanel.Children.Clear();
            _items.Clear();
        }

        public double ImageWidth
        {
            get { return _imageWidth; }
            set
            {
                _imageWidth = value;
                RefreshLayout();
            }
        }

        public double ImageHeight
        {
            get { return _imageHeight; }
            set
            {
                _imageHeight = value;
                RefreshLayout();
            }
        }

        /// <summary>
        /// Returns the list itself, so adding to it bypasses AddItem: such an entry gets no
        /// handlers, no enforced size and no place in the panel.
        /// </summary>
        public List<K2ImageViewItem> ImageItems
        {
            get { return _items; }
        }

        /// <summary>
        /// On the finalizer path, Dispose(false) leaves the visual tree alone and only drops
        /// references and event subscribers.
        /// </summary>
        ~K2ImageView()
        {
            Dispose(false);
            _isDisposed = true;
        }

        public void Dispose()
        {
            if (_isDisposed)
                return;

            Dispose(true);
            GC.SuppressFinalize(this);
            _isDisposed = true;
        }

        /// <summary>
        /// With disposing true, it detaches each tile's handlers and disposes the tile, then clears
        /// the panel and the list. Both paths then null the scroll view, the list and all four
        /// events, so the view must not be used after this.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (_isDisposed)
                return;

            if (disposing)
            {
                this.Loaded -= K2ImageView_Loaded;
                if (_imagePanel.Children.Count > 0)
                {
                    // Each child is cast to K2ImageViewItem; the panel is private and only AddItem
                    // puts children into it.
                    foreach (K2ImageViewItem item in _imagePanel.Children)
                    {
                        item.MouseLeftButtonDown -= item_MouseLeftButtonDown;
                        item.PreviewDrop -= item_PreviewDrop;
                        item.PreviewDragEnter -= item_PreviewDragEnter;
                        item.PreviewDragOver -= item_PreviewDragOver;
                        item.Dispose();
                    }
                    _imagePanel.Children.Clear();
                }

                if (_items != null)
                    _items.Clear();

                _border = null;
                _imagePanel = null;
            }
            _scrollView = null;
            _items = null;
            ItemDoubleClick = null;
            ImageDragOver = null;
            ImageDrop = null;
            ItemSelected = null;
        }

        public bool IsDisposed
        {
            get { return _isDisposed; }
        }
    }

    /// <summary>
    /// One tile: a canvas holding an inner canvas with three layers. The image and caption are
    /// stacked at a 4px inset, a border rectangle stays hidden until BorderColor is set, and a
    /// translucent gradient highlight is drawn last over both. The highlight shows on hover and
    /// stays visible while IsSelected is true.
    /// </summary>
    public class K2ImageViewItem : Canvas, IDisposable
    {
        internal bool _isSelected;
        private bool _isDisposed;
        const double cDefaultWidth = 60;
        const double cDefaultHeight = 60;

        internal delegate void IsSelectedChangedDelegate(object sender);
        /// <summary>
        /// Raised by the IsSelected setter on every assignment, including one that does not change
        /// the value.
        /// </summary>
        internal event IsSelectedChangedDelegate IsSelectedChange;

        internal System.Windows.Controls.Border _hl;
        System.Windows.Controls.ToolTip _tooltip;
        Rectangle _border;
        Canvas _container;
        StackPanel _frameBorder;
        System.Windows.Controls.Image _image;
        TextBlock _text;
        string _name;
        bool _isRequired;
        bool _isConfigured;
        System.Windows.Media.Color _borderColor;

        public K2ImageViewItem() {

            _tooltip = new System.Windows.Controls.ToolTip();
            ToolTip = _tooltip;
            _border = new Rectangle();
            _border.Stroke = Brushes.Red;
            _border.StrokeThickness = 1;
            _border.RadiusY = 2;
            _border.RadiusX = 2;
            _border.Visibility = Visibility.Hidden;

            LinearGradientBrush _hlbg = new LinearGradientBrush();
            _hlbg.GradientStops.Add(new GradientStop(Color.FromRgb(250, 255, 158),0));
            _hlbg.GradientStops.Add(new GradientStop(Color.FromRgb(242, 179, 69), 1));
            _hlbg.StartPoint = new Point(0, 0);
            _hlbg.EndPoint = new Point(0, 1);

            _hl = new System.Windows.Controls.Border();
            _hl.Background = _hlbg;
            _hl.BorderBrush = Brushes.Orange;
            _hl.BorderThickness = new Thickness(1);
            _hl.CornerRadius = new CornerRadius(3);
            _hl.Opacity = 0.3;
            _hl.Visibility = Visibility.Hidden;


            // These starting sizes last only until UpdateSizes runs, either from a constructor or
            // from SizeChanged on first layout.
            _image = new System.Windows.Controls.Image();
            _image.Stretch = Stretch.Fill;
            _image.StretchDirection = StretchDirection.Both;
            _image.Width = 60;
            _image.Height = 50;

            _text = new TextBlock();
            _text.TextWrapping = TextWrapping.NoWrap;
            _text.TextTrimming = TextTrimming.CharacterEllipsis;
            _text.FontFamily = new FontFamily("Arial");
            _text.FontSize = 12;
            _text.Foreground = new SolidColorBrush(Color.FromRgb(0, 21, 110));
            _text.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
            _frameBorder = new StackPanel();
            _frameBorder.Orientation = System.Windows.Controls.Orientation.Vertical;
            _frameBorder.Width = 60;
            _frameBorder.Height = 60;
            _frameBorder.Children.Add(_image);
            _frameBorder.Children.Add(_text);
            Canvas.SetLeft(_frameBorder, 4);
            Canvas.SetTop(_frameBorder, 4);

            _container = new Canvas();
            _container.Children.Add(_frameBorder);
            _container.Children.Add(_border);
            // Added last, so the highlight is painted above the image, caption and border.
            _container.Children.Add(_hl);
            this.Width = 60;
            this.Height = 60;
            VerticalAlignment = System.Windows.VerticalAlignment.Center;
            HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
            Children.Add(_container);
            this.Margin = new Thickness(5, 5, 5, 5);

            // AllowDrop lets the tile receive the preview drag events that K2ImageView forwards.
            this.AllowDrop = true;
            this.Width = cDefaultWidth;
            this.Height = cDefaultHeight;
            this.SizeChanged += new SizeChangedEventHandler(K2ImageViewItem_SizeChanged);
        }

        /// <summary>
        /// UpdateSizes is called directly because SizeChanged only fires after layout, and the
        /// inner sizes should be right as soon as the tile is built.
        /// </summary>
        public K2ImageViewItem(Image img, string Text): this()
        {
            if (img != null)
                _image.Source = img.Source;
            _name = "";
            _text.Text = Text;
            _tooltip.Content = Text;
            UpdateSizes();
        }

        /// <summary>
        /// Each constructor in the chain sets the size and calls UpdateSizes again, so the last one
        /// to run decides the final layout.
        /// </summary>
        public K2ImageViewItem(Image img, string Text, string Name): this(img, Text)
        {
            _name = Name;
            this.Width = cDefaultWidth;
            this.Height = cDefaultHeight;
            UpdateSizes();
        }

        public K2ImageViewItem(Image img, string Text, string Name, double Width, double Height): this(img, Text, Name)
        {
            this.Width = Width;
            this.Height = Height;
            UpdateSizes();
        }

        /// <summary>
        /// Derives the inner layout from the tile size. It keeps 4px on each side around the
        /// content and reserves 15px for the caption line. For a 60 by 60 tile the stack is 52 by
        /// 52, the image 52 by 37, and the border and highlight cover the full 60 by 60. A tile
        /// height below 23 would give the image a negative height, which WPF rejects.
        /// </summary>
        private void UpdateSizes()
        {
            _frameBorder.Width = Width - 8;
            _frameBorder.Height = Height - 8;
            _image.Height = _frameBorder.Height - 15;
            _image.Width = _frameBorder.Width;
            _text.Height = 15;
            _text.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
            _text.VerticalAlignment = System.Windows.VerticalAlignment.Center;
            _border.Width = Width;
            _border.Height = Height;
            _hl.Width = Width;
            _hl.Height = Height;
        }

        void K2ImageViewItem_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            UpdateSizes();
        }

        protected override void OnMouseEnter(MouseEventArgs e)
        {
            _hl.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// A selected tile keeps its highlight after the pointer leaves; setting IsSelected to
        /// false hides it.
        /// </summary>
        protected override void OnMouseLeave(MouseEventArgs e)
        {
            if (!_isSelected)
                _hl.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Assigning any colour also makes the border visible.
        /// </summary>
        public System.Windows.Media.Color BorderColor
        {
            get
            {
                return _borderColor;
            }
            set
            {
                _borderColor = value;
                _border.Stroke = new SolidColorBrush(value);
                _border.Visibility = Visibility.Visible; 
            }
        }

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                _isSelected = value;
                if (_isSelected)
                    _hl.Visibility = Visibility.Visible;
                else
                    _hl.Visibility = Visibility.Hidden;

                if (IsSelectedChange != null)
                    IsSelectedChange(this);
            }
        }

        /// <summary>
        /// Shadows the element's own Name and stores the value in _name instead of the WPF name
        /// property. The two-argument constructor sets it to an empty string.
        /// </summary>
        public string Name { get { return _name; } set { _name = value; } }
        public string Title { get { return _text.Text; } set { _text.Text = value; } }
        /// <summary>
        /// The setter only replaces the field; the Image element already in the tile's stack panel
        /// remains the one displayed.
        /// </summary>
        public Image Image { get { return _image; } set { _image = value; } }

        ~K2ImageViewItem()
        {
            Dispose(false);
            _isDisposed = true;
        }

        public void Dispose()
        {
            if (_isDisposed)
                return;

            Dispose(true);
            GC.SuppressFinalize(this);
            _isDisposed = true;
        }

        /// <summary>
        /// With disposing true, it unhooks SizeChanged so UpdateSizes can no longer run against the
        /// nulled child references. Both paths clear IsSelectedChange.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.SizeChanged -= K2ImageViewItem_SizeChanged;
                _border = null;
                _container = null;
                _frameBorder = null;
                _hl = null;
                _image = null;
                _text = null;
                _tooltip = null;
            }
            IsSelectedChange = null;
        }

        public bool IsDisposed
        {
            get { return _isDisposed; }
        }
    }
}
