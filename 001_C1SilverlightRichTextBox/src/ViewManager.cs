/*
 * Connects a document model to its drawn form. Each text element gets a view created on demand
 * from a type-to-factory table and cached. Viewport and size changes flow into the document's root
 * view, whose size changes in turn resize the canvases. Redraw requests are merged into one
 * dispatcher call to ReallyRedraw, which shifts the canvas by the viewport, gathers any style
 * overrides for the visible lines, and draws the root view. Drawn line elements are cached per
 * line; text changes bump a layout generation and drop views of removed elements, and Clean
 * detaches everything.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using C1.Silverlight.RichTextBox.Documents;
using System.Windows.Input;

namespace C1.Silverlight.RichTextBox
{
    /// <summary>
    /// The ViewManager class mediates between the C1Document Model 
    /// and the underlying Silverlight view representation.
    /// For each C1TextElement object, a TextElementView is created and stored in a Dictionary.
    /// A ViewManger instance is created in the model for every view of the document it has.
    /// For example, when a document is associated with a standard c1 richtextbox, there are
    /// two views, one for the control editor and another for the clipboard.
    /// </summary>
    /// <remarks> 
    /// Each model document can have several views. Inside the view manager,
    /// each text element of the model is kept inside a TextElementView, which
    /// mediates between the model and the ui representation. Each view has a size
    /// that corresponds to the space it occupies inside the document. It may recompute
    /// its size when text changes go through its model text element. The view manager
    /// manages a canvas where the whole document is drawn using transformations for
    /// each text element view.
    /// </remarks>
    internal class ViewManager
    {
        public const int BackgroundLayer = 10;
        public const int InlineLayer = 30;

        private C1Document _document;
        /// <summary>
        /// One view per element, filled lazily by GetView. Entries are removed when their elements
        /// are deleted or cleaned.
        /// </summary>
        internal Dictionary<C1TextElement, TextElementView> _views = new Dictionary<C1TextElement, TextElementView>();
        private Panel _rootCanvas;
        internal Canvas _canvas;
        internal Canvas _persistentCanvas;
        private Rect _viewport;
        private Dictionary<Type, Func<C1TextElement, TextElementView>> _viewTypes;
        private Sizef _availableSize;
        private bool _drawCaret;
        private bool _drawSelection;
        /// <summary>
        /// True while a ReallyRedraw call is queued, so further Redraw calls add no second one.
        /// </summary>
        private bool _redrawing;
        internal DocumentMonitor _documentMonitor;
        /// <summary>
        /// In design mode, or without an HTML host page, redraws run synchronously instead of going
        /// through the dispatcher.
        /// </summary>
        private bool _instantRedraw;

        #region public API

        public ViewManager(C1Document document, Panel canvas, int tabSize)
        {
            _instantRedraw = System.ComponentModel.DesignerProperties.GetIsInDesignMode(canvas) || !System.Windows.Browser.HtmlPage.IsEnabled;

            TabSize = tabSize;
            _document = document;
            _documentMonitor = new DocumentMonitor(_document);
            _rootCanvas = canvas;
            _canvas = new Canvas();
            _persistentCanvas = new Canvas();
            // _canvas is added before _persistentCanvas, so persistent content renders above the
            // line content.
            _rootCanvas.Children.Add(_canvas);
            _rootCanvas.Children.Add(_persistentCanvas);

            Selection = new C1TextRange(document.ContentStart, document.ContentStart);
            LineCache = new LineCache();

            InitializeViewTypes();
            // The root view's desired size feeds the container size, whose width is never smaller
            // than the viewport width.
            GetView(_document).DesiredSizeChanged += (s) => UpdateContainerSize();
            // Keeps the host panel and both canvases the same size as the root view's final size.
            GetView(_document).FinalSizeChanged += (s) => 
            {
                canvas.Width = _persistentCanvas.Width = _canvas.Width = s.FinalSize.Width;
                canvas.Height = _persistentCanvas.Height = _canvas.Height = s.FinalSize.Height;
            };

            _document.TextChanging += OnTextChanging;
        }

        private void InitializeViewTypes()
        {
            // Each view type is wrapped in a BoxView. Inline UI containers and tables turn off
            // Expand; the other entries keep its default.
            _viewTypes = new Dictionary<Type, Func<C1TextElement, TextElementView>>
            {
                { typeof(C1Document), el => new BoxView(new FlowView(this, el)) },
                { typeof(C1Paragraph), el => new BoxView(new FlowView(this, el)) },
                { typeof(C1List), el => new BoxView(new ListView(this, el)) },
                { typeof(C1ListItem), el => new BoxView(new FlowView(this, el)) },
                { typeof(C1InlineUIContainer), el => new BoxView(new UIContainerView(this, el)) { Expand = false } },
                { typeof(C1BlockUIContainer), el => new BoxView(new UIContainerView(this, el)) {  } },
                { typeof(C1Table), el => new BoxView(new TableView(this, el)) { Expand = false } },
                { typeof(C1TableCell), el => new BoxView(new FlowView(this, el)) },
            };
        }

        public Canvas PersistentCanvas { get { return _persistentCanvas; } }

        public C1Document Document { get { return _document; } }

        /// <summary>
        /// Changing the viewport recomputes the container size and redraws. Setting the same value
        /// does nothing.
        /// </summary>
        public Rect Viewport
        {
            get { return _viewport; }
            set
            {
                if (_viewport != value)
                {
                    _viewport = value;
                    UpdateContainerSize();
                    Redraw();
                }
            }
        }

        public Sizef AvailableSize
        {
            get { return _availableSize; }
            set
            {
                if (_availableSize != value)
                {
                    _availableSize = value;
                    // Pushes the size to the root view so the document lays out against it.
                    GetView(Document).AvailableSize = _availableSize;
                }
            }
        }

        /// <summary>
        /// Toggling selection or caret drawing invalidates the cached lines covering the current
        /// selection, so those lines are redrawn.
        /// </summary>
        public bool DrawSelection
        {
            get { return _drawSelection; }
            set
            {
                if (_drawSelection != value)
                {
                    _drawSelection = value;
                    InvalidateDraw(Selection);
                }
            }
        }

        public bool DrawCaret
        {
            get { return _drawCaret; }
            set
            {
                if (_drawCaret != value)
                {
                    _drawCaret = value;
                    InvalidateDraw(Selection);
                }
            }
        }

        public Brush SelectionBackground { get; set; }

        public C1TextRange Selection { get; set; }

        public uint LayoutGeneration { get; private set; }

        public void IncrementLayoutGeneration()
        {
            LayoutGeneration++;
        }

        /// <summary>
        /// Several calls before the queued redraw runs produce a single ReallyRedraw.
        /// </summary>
        public void Redraw()
        {
            if (_instantRedraw)
                ReallyRedraw();
            else
            {
                if (!_redrawing)
                {
                    _redrawing = true;
                    _canvas.Dispatcher.BeginInvoke(ReallyRedraw);
                }
            }
        }

        /// <summary>
        /// Creates and caches a view on first request. An element whose type, and every base type,
        /// lacks a factory gets null, and that null is not cached.
        /// </summary>
        public TextElementView GetView(C1TextElement element)
        {
            TextElementView view = null;
            if (!_views.TryGetValue(element, out view))
            {
                var createView = FindCreateView(element.GetType());
                if (createView != null)
                {
                    view = createView(element);
                    _views[element] = view;
                }
            }
            return view;
        }

        public bool IsViewType(C1TextElement element)
        {
            return FindCreateView(element.GetType()) != null;
        }

        public C1TextPointer GetPositionFromPoint(Point point)
        {
            return GetView(_document).GetPositionFromPoint(point);
        }

        public C1TextElement GetElementFromPoint(Point point)
        {
            return GetView(_document).GetElementFromPoint(point);
        }

        public Rect GetRectFromPosition(C1TextPointer position)
        {
            return GetView(_document).GetRectFromPosition(position);
        }

        /// <summary>
        /// Takes the last entry of the lines that the root view reports for the position.
        /// </summary>
        public Line GetLine(C1TextPointer position)
        {
            return GetView(_document).GetLines(position).Last();
        }

        /// <summary>
        /// Walks the reported lines from the end of the list toward the start and uses the first
        /// one that has a neighbour in the requested direction. The neighbour is then hit-tested at
        /// xCoord, at its top when moving forward and its bottom when moving back. If no line has
        /// such a neighbour, the original position is returned.
        /// </summary>
        public C1TextPointer GetPositionInNextLine(LogicalDirection dir, C1TextPointer position, float xCoord)
        {
            var lines = GetView(_document).GetLines(position);
            Line target = null;

            // Use closest line. First try before, then after, depending on the direction.
            for (var i = lines.Count - 1; i >= 0; i--)
            {
                var line = lines[i];
                if (dir == LogicalDirection.Forward && line.Next != null)
                {
                    target = line.Next;
                    break;
                }
                if (dir == LogicalDirection.Backward && line.Previous != null)
                {
                    target = line.Previous;
                    break;
                }
            }

            if (target != null)
            {
                return target.GetPositionFromPoint(
                    new Point(
                        xCoord,
                        target.Top + (dir == LogicalDirection.Forward ? 0 : target.Height)));
            }

            return position;
        }

        /// <summary>
        /// Clears both canvases, the event monitor, the text-change subscription, the view cache
        /// and the style override.
        /// </summary>
        public void Clean()
        {
            _persistentCanvas.Children.Clear();
            _canvas.Children.Clear();
            _documentMonitor.Clean();
            _document.TextChanging -= OnTextChanging;
            _views.Clear();
            StyleOverride = null;
        }

        public void AttachEvent(C1TextElement source, Action attach, Action detach)
        {
            _documentMonitor.AttachEvent(source, attach, detach);
        }

        public IStyleOverride StyleOverride { get; set; }

        #endregion // public API
        #region caching, partial redraw

        private LineCache LineCache { get; set; }

        /// <summary>
        /// Marks cached line drawings in the range as stale, then schedules a redraw.
        /// </summary>
        public void InvalidateDraw(C1TextRange range)
        {
            LineCache.InvalidateDraw(range);
            Redraw();
        }

        /// <summary>
        /// Caches the element for the line and adds it to the canvas unless it is already there.
        /// </summary>
        public void Draw(Line line, UIElement element)
        {
            LineCache.Cache(line, element);
            if (!_canvas.Children.Contains(element))
                _canvas.Children.Add(element);
        }

        /// <summary>
        /// Returns the cached element for the line, or null. A cached element no longer on the
        /// canvas is added back.
        /// </summary>
        public UIElement Lookup(Line line)
        {
            var element = LineCache.Lookup(line);
            if (element != null && !_canvas.Children.Contains(element))
                _canvas.Children.Add(element);
            return element;
        }

        #endregion
        #region view cleanup

        public void RemoveViews(IEnumerable<C1TextElement> elements)
        {
            foreach (var element in elements)
                _views.Remove(element);
        }

        /// <summary>
        /// Unlike RemoveViews, this also clears the monitored events of the elements.
        /// </summary>
        public void CleanViews(IEnumerable<C1TextElement> elements)
        {
            RemoveViews(elements);
            _documentMonitor.CleanEvents(elements);
        }

        #endregion

        public int TabSize { get; private set; }

        #region internal stuff

        /// <summary>
        /// Width is the larger of viewport width and desired width. Height is the desired height.
        /// </summary>
        private void UpdateContainerSize()
        {
            var view = GetView(Document);
            view.ContainerSize = new Sizef(System.Math.Max((float)Viewport.Width, view.DesiredSize.Width), view.DesiredSize.Height);
        }

        /// <summary>
        /// Clears the queued flag first, so a Redraw issued during drawing queues another pass.
        /// </summary>
        internal void ReallyRedraw()
        {
            _redrawing = false;

            // Shifts the drawing up and left by the viewport offset, rounded to whole pixels.
            _rootCanvas.Margin = new Thickness(-Math.Round(Viewport.Left), -Math.Round(Viewport.Top), 0, 0);

            // The focused control is captured here and focused again after the draw pass.
            var focused = FocusManager.GetFocusedElement() as Control;

            // Every persistent child is collapsed before drawing. Those the draw pass does not
            // show again stay hidden.
            foreach (UIElement child in _persistentCanvas.Children)
                child.Visibility = Visibility.Collapsed;
            {
                IEnumerable<C1RangeStyle> styles;
                if (StyleOverride != null)
                {
                    // Override styles are requested only for the range from the leaf line at the
                    // viewport top to the one at its bottom. Document start or end is used where
                    // no line is found.
                    var first = FindLeafLine(Viewport.Top);
                    var last = FindLeafLine(Viewport.Bottom);
                    styles = StyleOverride.GetStyles(new C1TextRange(first != null ? first.Start : Document.ContentStart, last != null ? last.End : Document.ContentEnd));
                }
                else
                    styles = new C1RangeStyle[0];

                GetView(_document).Draw(new DrawContext(styles));
            }

            if (focused != null) focused.Focus();

            // Removes from the canvas the elements that the line cache's Clean returns.
            foreach (var child in LineCache.Clean())
                _canvas.Children.Remove(child);
        }

        /// <summary>
        /// Descends from the root view. At each level it picks the line spanning y, clamped to the
        /// first or last line when y falls outside them. It then moves into the view of that line's
        /// first fragment element, stopping at a leaf element, a view with no lines, or a null
        /// view. It returns the last line picked, or null when the root view has no lines.
        /// </summary>
        private Line FindLeafLine(double y)
        {
            TextElementView view = GetView(_document);
            Line prefer = null;
            while (view != null && !view.Element.IsLeaf && view.Lines.Count > 0)
            {
                var index = Algorithms.FindValue(view.Lines, i => i.Top, i => i.Top + i.Height, y);
                var line =  index < 0 ? view.Lines.First() : index >= view.Lines.Count ? view.Lines.Last() : view.Lines[index];
                prefer = line;
                view = GetView(line.Fragments[0].Element);
            }
            return prefer;
        }

        /// <summary>
        /// Walks up the base types until a factory is found, so a subclass uses its nearest
        /// registered ancestor's factory. It returns null once object's base is passed.
        /// </summary>
        private Func<C1TextElement, TextElementView> FindCreateView(Type type)
        {
            Func<C1TextElement, TextElementView> func = null;
            do
            {
                _viewTypes.TryGetValue(type, out func);
                type = type.BaseType;
            }
            while (func == null && type != null);
            return func;
        }

        private void OnTextChanging(object sender, C1TextChangedEventArgs e)
        {
            // Invalidate the cache.
            IncrementLayoutGeneration();

            // Remove views for deleted fragments.
            e.OnChanged(() => RemoveViews(e.OldElements));
        }

        #endregion
    }
}
