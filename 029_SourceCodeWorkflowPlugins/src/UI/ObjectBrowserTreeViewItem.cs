/*
 * Shows one object-browser item as a WPF tree node and keeps it in step with the item's children,
 * text and visibility through events it subscribes to. Clicks, double-clicks, keys, drag-over and
 * drop are passed on to the item's plugin. Children load lazily: an item that allows querying gets
 * a placeholder child so it shows an expander, and expanding it either loads and rebuilds the
 * child nodes now or lets the item load asynchronously and add nodes through the dispatcher. Each
 * child node gets the same services, window handle, platform, UI manager and parent tree as its
 * parent. Right-click asks the item for verbs and shows them through a menu command service,
 * dragging builds a WinForms or WPF data object to match Platform, and removed or disposed nodes
 * unsubscribe from their items.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;
using System.Windows.Controls.Primitives;
using Framework = SourceCode.Framework;
using Design = SourceCode.Framework.Design;
using ObjectBrowser = SourceCode.Workflow.Plugins.ObjectBrowser;
using System.Windows.Threading;
using System.ComponentModel;
using System.Text.RegularExpressions;
using System.ComponentModel.Design;
using System.Diagnostics;

namespace SourceCode.Workflow.Plugins.UI
{
    public class ObjectBrowserTreeViewItem : TreeViewItem, SourceCode.Workflow.WizardFramework.Interfaces.IContextBrowserItem,IDisposable
	{
        /// <summary>
        /// Fires MouseDown_Tick, which starts a drag of this node's own item. It is created stopped
        /// with a 1 ms interval, so once started it fires on the next dispatcher tick.
        /// </summary>
        private DispatcherTimer _timer = null;
        /// <summary>
        /// Used by editBox_Accepted to accept a rename only when the run matched from the start of
        /// the text covers the whole text.
        /// </summary>
        private Regex _validInput = null;
        /// <summary>
        /// Set while a verb query or context menu is in progress for this node, so a second
        /// right-click release cannot start another one.
        /// </summary>
        private bool _showingContextMenu = false;
        private Grid _content;
        private TextBlock _txbText;
        private Image _imgIcon;
        /// <summary>
        /// Set for the span of StartDrag and cleared in its finally block. It blocks a right-button
        /// drag from starting again while a drag is already running.
        /// </summary>
        private bool _isDragging = false;
        /// <summary>
        /// Pointer position, relative to the root, recorded on left button down. OnPreviewMouseMove
        /// measures drag distance from here.
        /// </summary>
        private Point _startPoint;
        private ToolTip _tooltip;
        /// <summary>
        /// Opens the tooltip 400 ms after the pointer enters the header border. Created only when
        /// the node has a tooltip.
        /// </summary>
        private DispatcherTimer _toolTipOpenTimer;
        /// <summary>
        /// Closes an open tooltip 5000 ms after it was opened.
        /// </summary>
        private DispatcherTimer _toolTipCloseTimer;
        /// <summary>
        /// Template part named "Bd" from the applied template. Its MouseEnter and MouseLeave drive
        /// the tooltip timers.
        /// </summary>
        private Border _headerBorder = null;

        /// <summary>
        /// Bool dependency property that defaults to false. This class only stores and exposes it.
        /// </summary>
        public static readonly DependencyProperty ShowChildrenAsListProperty;

        internal event EventHandler BeforeDoDragDrop;

        static ObjectBrowserTreeViewItem()
        {
            // The property is registered before any instance is created, so the ShowChildrenAsList
            // accessors always find it.
            ObjectBrowserTreeViewItem.ShowChildrenAsListProperty = DependencyProperty.Register("ShowChildrenAsList", typeof(bool), typeof(ObjectBrowserTreeViewItem), new UIPropertyMetadata(false));
            // Makes themes and styles look up a style keyed on this type instead of the plain
            // TreeViewItem style.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(ObjectBrowserTreeViewItem), new FrameworkPropertyMetadata(typeof(ObjectBrowserTreeViewItem)));
        }

        /// <summary>
        /// Locked by ShowContextMenu so that only one menu display for this node at a time adds,
        /// shows and removes verbs on the menu service.
        /// </summary>
        private volatile object mutex = new object();


        /// <summary>
        /// Sets up the state every node shares. The item-specific set-up happens only in the
        /// overload that takes a browser item.
        /// </summary>
        public ObjectBrowserTreeViewItem()
		{
            _timer = new DispatcherTimer();
            _timer.Interval = new TimeSpan(0, 0, 0, 0, 1);
            _timer.Tick += MouseDown_Tick;
            // The timer is left stopped. It runs only when something starts it.
            _timer.Stop();

            // Example: "abc12" matches over all 5 characters and is accepted. "ab 12" matches only
            // "ab" (2 of 5 characters), so the rename is refused.
            _validInput = new Regex(@"[0-9,A-Z,a-z]*");

            // make sure the background matches whats in the stylesheet.
            Background = Brushes.White;            
        }

        /// <summary>
        /// The order matters: ObjectBrowserItem must be set before Initialize, because Initialize
        /// reads _browserItem throughout.
        /// </summary>
        public ObjectBrowserTreeViewItem(ObjectBrowser.IObjectBrowserItem browserItem):this()
        {
            ObjectBrowserItem = browserItem;
            AttachObjectBrowserItemEvents(browserItem);
            Initialize();
        }

        #region Intialization

        /// <summary>
        /// Builds the header from the item's text and icon, adds a placeholder child for queryable
        /// items, applies the item's visibility, and creates the tooltip and its timers only when
        /// there is something to show.
        /// </summary>
        private void Initialize()
        {
            // A node starts collapsed, so the collapsed image is used, but only when the item has
            // both an open and a collapsed image.
            if (_browserItem.Image != null && _browserItem.CollapsedImage != null)
                _icon = _browserItem.CollapsedImage.Source;

            _text = _browserItem.Text;

            Header = CreateContent();   

            // The placeholder gives the node an expander before any real children exist.
            // OnExpanded removes it when loading synchronously.
            if (_browserItem.AllowQuery)
                Items.Add(new DummyItem());

            if (_browserItem.IsVisible)
                Visibility = Visibility.Visible;
            else
                Visibility = Visibility.Collapsed;

            // A tooltip is built only when the item has a description or its text contains the
            // empty-environment-variable error message. The error message wins when both apply.
            if (!string.IsNullOrEmpty(_browserItem.Description)
                || Text.Contains(SourceCode.Workflow.Plugins.Properties.Resources.ErrorMessage_EmptyEnvironmentVariable))
            {
                _tooltip = new ToolTip();
                _tooltip.IsOpen = false;

                if (Text.Contains(SourceCode.Workflow.Plugins.Properties.Resources.ErrorMessage_EmptyEnvironmentVariable))
                {
                    _tooltip.Content = SourceCode.Workflow.Plugins.Properties.Resources.ErrorMessage_EmptyEnvironmentVariable;
                }
                else
                    _tooltip.Content = _browserItem.Description;


                // Places the tooltip at the pointer rather than at the node's edge.
                _tooltip.Placement = System.Windows.Controls.Primitives.PlacementMode.MousePoint;

                _toolTipOpenTimer = new DispatcherTimer();
                _toolTipOpenTimer.Interval = new TimeSpan(0, 0, 0, 0, 400);
                _toolTipOpenTimer.Tick += new EventHandler(_toolTipOpenTimer_Tick);
                _toolTipCloseTimer = new DispatcherTimer();
                _toolTipCloseTimer.Interval = new TimeSpan(0, 0, 0, 0, 5000);
                _toolTipCloseTimer.Tick += new EventHandler(_toolTipCloseTimer_Tick);
            }
        }

        /// <summary>
        /// Subscribes to the item's collection, property and visibility events so that changes to
        /// the data source are mirrored in the tree. Dispose(true) removes each of these handlers.
        /// </summary>
        private void AttachObjectBrowserItemEvents(ObjectBrowser.IObjectBrowserItem browserItem)
        {
            // we want to bind to events so that we can
            // update the tree view and the corrosponding datasource
            // at the same time.
            browserItem.OnClear += new EventHandler<EventArgs>(ObjectBrowserItem_OnClear);
            browserItem.OnItemAdded += new EventHandler<ObjectBrowser.ItemAddEventArgs>(ObjectBrowserItem_OnItemAdded);
            browserItem.OnItemRemoved += new EventHandler<ObjectBrowser.ItemRemoveEventArgs>(ObjectBrowserItem_OnItemRemoved);
            browserItem.PropertyChanged += new PropertyChangedEventHandler(ObjectBrowserItem_PropertyChanged);
            browserItem.VisibilityChanged += new EventHandler<ObjectBrowser.VisibilityEventArgs>(browserItem_VisibilityChanged);
        }

        /// <summary>
        /// Collapsed rather than Hidden, so a hidden item also takes up no space in the tree.
        /// </summary>
        void browserItem_VisibilityChanged(object sender, ObjectBrowser.VisibilityEventArgs e)
        {
            if (e.IsVisible)
                Visibility = Visibility.Visible;
            else
                Visibility = Visibility.Collapsed;
        }

        #endregion

        #region Context and Drag and Drop Menus

        /// <summary>
        /// Does nothing when there are no verbs. Otherwise it picks a menu service, registers any
        /// verb whose command ID the service does not yet know, shows the object-browser context
        /// menu at the given screen point, and always removes the verbs again afterwards.
        /// </summary>
        private void ShowContextMenu(SourceCode.Workflow.Plugins.ObjectBrowser.QueryMenuEventArgs args, Point point)
        {
            lock (this.mutex)
            {
                if (args.Verbs.Count == 0)
                    return;

                // Defaults to the host (Visual Studio) menu when the node has no parent tree. With
                // a parent tree, the tree's UseVisualStudioMenu setting decides.
                bool useVisualStudioMenuSetting = true;
                // incase this is an object browser started from the designer we should use the
                // visual studio menu
                if (_parentTreeView != null)
                    useVisualStudioMenuSetting = _parentTreeView.UseVisualStudioMenu;

                IMenuCommandService menuService = null;

                if (useVisualStudioMenuSetting)
                {
                    // the is an environment we cast safely
                    if (_objectBrowserService != null && _objectBrowserService.Site != null)
                        menuService = _objectBrowserService.Site.GetService(typeof(IMenuCommandService)) as IMenuCommandService;
                    else if (_serviceProvider != null && !(_serviceProvider is IObjectBrowserService))
                        menuService = _serviceProvider.GetService(typeof(IMenuCommandService)) as IMenuCommandService;
                }
                else
                {
                    // When the host menu is not wanted, the shared menu service kept on
                    // ObjectBrowserTreeView is used.
                    menuService = ObjectBrowserTreeView.MenuService;
                }

                // we where unable to use the visual studio menu so we need to create an
                // instance of the the menu service
                if (menuService == null)
                    menuService = ObjectBrowserTreeView.MenuService;

                if (menuService != null)
                {
                    try
                    {
                        foreach (SourceCode.Workflow.Plugins.ObjectBrowser.ObjectBrowserVerb verb in args.Verbs)
                        {
                            // A command ID that is already registered is not added again, since
                            // adding a duplicate command to the service would fail.
                            if (menuService.FindCommand(verb.CommandID) == null)
                                menuService.AddCommand(verb);
                        }

                        menuService.ShowContextMenu(SourceCode.Framework.StandardCommandIdentifiers.ObjectBrowserCtxMenu,
                            (int)point.X,
                            (int)point.Y);
                    }
                    catch (Exception ex)
                    {
                        // Failures while adding verbs or showing the menu are only traced. The
                        // finally block still removes the verbs and clears the flag.
                        Trace.WriteLine(ex.Message);
                    }
                    finally
                    {
                        // Removing the verbs keeps one item's commands from staying registered and
                        // showing up in the next item's menu.
                        ClearVerbs(menuService, args.Verbs);
                        _showingContextMenu = false;
                    }
                }
            }
        }

        /// <summary>
        /// Removes every verb in the collection from the menu service.
        /// </summary>
        private void ClearVerbs(IMenuCommandService menuService, SourceCode.Workflow.Plugins.ObjectBrowser.ObjectBrowserVerbCollection verbs)
        {
            foreach (SourceCode.Workflow.Plugins.ObjectBrowser.ObjectBrowserVerb verb in verbs)
                menuService.RemoveCommand(verb);
        }

        #endregion

        /// <summary>
        /// Hooks hover on the template's header border, so the tooltip timers follow the header
        /// rather than the whole node including its children.
        /// </summary>
        public override void OnApplyTemplate()
        {
            _headerBorder = GetTemplateChild("Bd") as Border;
            _headerBorder.MouseEnter += _headerBorder_MouseEnter;
            _headerBorder.MouseLeave += _headerBorder_MouseLeave;

            base.OnApplyTemplate();
        }

        /// <summary>
        /// The base handling runs first, and then the item's plugin gets the click along with the
        /// item it was on.
        /// </summary>
        protected override void OnMouseUp(MouseButtonEventArgs e)
        {
            base.OnMouseUp(e);
            _browserItem.ObjectBrowserPlugin.OnClick(_browserItem, e);
        }

        /// <summary>
        /// A drag starts when the left button is held, or the right button is held and no drag is
        /// running, and the pointer has moved past the system minimum drag distance from
        /// _startPoint. Example: with a horizontal minimum of 4 and a move from X=10 to X=15, 5
        /// &gt; 4 and the drag starts.
        /// </summary>
        protected override void OnPreviewMouseMove(MouseEventArgs e)
        {
            //NOTE:The drag and drop has to be on the actual tree view item and not the collection.

            if (e.LeftButton == MouseButtonState.Pressed || (e.RightButton == MouseButtonState.Pressed && !_isDragging))
            {
                Point position = e.GetPosition(null);
                if (Math.Abs(position.X - _startPoint.X) > SystemParameters.MinimumHorizontalDragDistance
                    || Math.Abs(position.Y - _startPoint.Y) > SystemParameters.MinimumVerticalDragDistance)
                {
                    // Marked handled before the drag starts so the tree does not also treat the
                    // move as a selection gesture.
                    e.Handled = true;
                    StartDrag(e);
                }


            }
            base.OnPreviewMouseMove(e);

        }

        protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            // Recorded in the preview (tunnelling) phase, so the start point is known even if a
            // child or the tree handles the press.
            _startPoint = e.GetPosition(null);
            base.OnPreviewMouseLeftButtonDown(e);
        }

        /// <summary>
        /// This is done for event the event that the user makes use of dragdrop
        /// while the application is not try and drag and drop. in such an instance
        /// the code will throw an exception.
        /// </summary>
        /// <param name="e"></param>
        private void StartDrag(MouseEventArgs e)
        {
            try
            {
                _isDragging = true;

                ObjectBrowserTreeViewItem item = _parentTreeView.SelectedItem as ObjectBrowserTreeViewItem;

                if (item == null)
                {
                    _isDragging = false;
                    return;
                }

                // A drag happens only when the item allows it and has either raw drag data or a
                // ready-made data object.
                if (item.ObjectBrowserItem.AllowDrag)
                {
                    if (item.ObjectBrowserItem.DragData != null || item.ObjectBrowserItem.DragDataObject != null)
                    {

                        //we create the dragdrop data object as well as a bitmap to
                        //draw the drag bitmap.
                        if (_platform == PlatformDestination.WinForms)
                        {
                            System.Windows.Forms.DataObject dragDropDataObject = new System.Windows.Forms.DataObject();
                            // A default empty "Text" entry. It is replaced when the item supplies
                            // its own data object; otherwise the item's DragData is added next to
                            // it under DragDataFormat.
                            dragDropDataObject.SetData("Text", string.Empty);

                            if (item.ObjectBrowserItem.DragDataObject is System.Windows.Forms.DataObject)
                                dragDropDataObject = item.ObjectBrowserItem.DragDataObject as System.Windows.Forms.DataObject;
                            else if (item.ObjectBrowserItem.DragData != null)
                                dragDropDataObject.SetData(item.ObjectBrowserItem.DragDataFormat, item.ObjectBrowserItem.DragData);

                            // WinForms drag and drop is started from a control, so a throwaway
                            // Label is used only to call DoDragDrop.
                            System.Windows.Forms.Label control = new System.Windows.Forms.Label();
                            control.DoDragDrop(dragDropDataObject, System.Windows.Forms.DragDropEffects.Copy);
                        }
                        else if (_platform == PlatformDestination.WPF)
                        {
                            DataObject dragDropDataObject = new DataObject();
                            dragDropDataObject.SetData("Text", "");

                            if (item.ObjectBrowserItem.DragDataObject is DataObject)
                                dragDropDataObject = item.ObjectBrowserItem.DragDataObject as DataObject;
                            else if (item.ObjectBrowserItem.DragData != null)
                                dragDropDataObject.SetData(item.ObjectBrowserItem.DragDataFormat, item.ObjectBrowserItem.DragData);

                            // Lets the parent tree react just before the WPF drag begins. The
                            // WinForms path does not make this call.
                            if (ParentTreeView != null)
                                ParentTreeView.OnBeforeDoDragDrop();


                            DragDrop.DoDragDrop(this, dragDropDataObject, DragDropEffects.Copy);
                        }
                    }
                }
            }
            catch
            {
            }
            finally
            {
                _isDragging = false;
            }
        }

        /// <summary>
        /// Right-pressing selects this node so that the release that follows queries the menu for
        /// it. Handling the event stops parent nodes from selecting themselves as the event
        /// bubbles.
        /// </summary>
        protected override void OnMouseRightButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseRightButtonDown (e);

            IsSelected = true;
            e.Handled = true;
        }   
     
        protected override void OnMouseRightButtonUp(MouseButtonEventArgs e)
        {
            // This 
            // 1. has to be here so that the context menus are not bubbled
            //    to the items parent, in-case the menu is opened on
            //    a child treeviewitem.
            // 2. This has to come before the _ShowingContextMenu check
            //    as this flag is used to make sure that when the context menu is shown
            //    that no other process is blocking the context menu opening up,either
            //    by pop up another context menu or doing some work.
            e.Handled = true;

            base.OnMouseLeftButtonUp(e);

            // A menu query or menu is already in progress for this item. The flag is reset once
            // the query and any menu have finished.
            if (_showingContextMenu)
                return;
          
            // Only concrete ObjectBrowserItem instances can build a QueryMenuEventArgs, so other
            // item types get no context menu.
            if (_browserItem is ObjectBrowser.ObjectBrowserItem)
            {
                if (_parentTreeView != null)
                    _parentTreeView.Cursor = System.Windows.Input.Cursors.Wait;

                _showingContextMenu = true;//Set flag that the context menu is being shown

                ObjectBrowser.QueryMenuEventArgs queryMenuEventArgs = new SourceCode.Workflow.Plugins.ObjectBrowser.QueryMenuEventArgs(_browserItem as ObjectBrowser.ObjectBrowserItem);
                _browserItem.QueryMenu(queryMenuEventArgs);

                if (_parentTreeView != null)
                    _parentTreeView.Cursor = System.Windows.Input.Cursors.Arrow;

                if (queryMenuEventArgs.Verbs.Count > 0)
                {
                    // Control.MousePosition is in screen coordinates, which ShowContextMenu passes
                    // on to the menu service as whole numbers.
                    Point ptMousePosition = new Point(System.Windows.Forms.Control.MousePosition.X, System.Windows.Forms.Control.MousePosition.Y);
                    this.ShowContextMenu(queryMenuEventArgs, ptMousePosition);
                    e.Handled = true;
                }

                // Cleared again even when the item returned no verbs, so the next right-click can
                // query once more.
                _showingContextMenu = false;
            }

        }

        /// <summary>
        /// Passes the double-click on to the item's plugin after the base handling, such as
        /// expanding or collapsing.
        /// </summary>
        protected override void OnMouseDoubleClick(MouseButtonEventArgs e)
        {
            base.OnMouseDoubleClick(e);
            _browserItem.ObjectBrowserPlugin.OnDoubleClick(_browserItem, e);
        }

        /// <summary>
        /// A node whose item does not allow querying only resets the cursor. Otherwise the node
        /// switches to the open icon and loads its children, and then the nearest CustomTreeView
        /// ancestor is told about the expansion.
        /// </summary>
        protected override void OnExpanded(RoutedEventArgs e)
        {
            base.OnExpanded(e);

            this.Cursor = Cursors.Wait;

            if (ObjectBrowserItem != null)
            {
                if (!ObjectBrowserItem.AllowQuery)
                {
                    this.Cursor = Cursors.Arrow;
                    return;
                }

                if (ObjectBrowserItem.Image != null && ObjectBrowserItem.Image != null)
                {
                    Icon = ObjectBrowserItem.Image.Source;
                    UpdateContent();
                }
            }

            // For asynchronous loading the item raises OnItemAdded for each child, and
            // ObjectBrowserItem_OnItemAdded posts those to the dispatcher.
            if (_browserItem.SupportsAsyncLoading)
                _browserItem.LoadItems();
            else
            {
                // Drops the placeholder added in Initialize before real children are added.
                if (Items.Count > 0 && Items[0] is DummyItem)
                    Items.RemoveAt(0);

                if (!_browserItem.ItemsLoaded)
                    _browserItem.LoadItems();
                else
                {
                    // When children were loaded before, the nodes are rebuilt only if their count
                    // differs from the item's. Example: the item now has 3 children and the node
                    // shows 2, so all nodes are cleared and 3 are made again.
                    if (_browserItem.Items.Count > 0 && Items.Count != _browserItem.Items.Count)
                    {
                        Items.Clear();
                        foreach (ObjectBrowser.IObjectBrowserItem browserItem in _browserItem.Items)
                            Items.Add(CreateTreeViewItem(browserItem));
                    }
                }
            }

            this.Cursor = Cursors.Arrow;

            // Walks up the logical parents (tree items and their containers) until a
            // CustomTreeView is found. When there is none, nobody is notified.
            FrameworkElement parent = Parent as FrameworkElement;

            while (parent != null)
            {
                if (parent is CustomTreeView)
                {
                    ((CustomTreeView)parent).ItemExpanded(this);
                    break;
                }

                parent = parent.Parent as FrameworkElement;
            }
        }

        /// <summary>
        /// Child nodes copy this node's services, window handle, platform, UI manager and parent
        /// tree. Context menus, drag and modal messages depend on these, so every level of the tree
        /// shares the same context.
        /// </summary>
        private ObjectBrowserTreeViewItem CreateTreeViewItem(ObjectBrowser.IObjectBrowserItem item)
        {
            ObjectBrowserTreeViewItem newItem = new ObjectBrowserTreeViewItem(item);

            newItem.ObjectBrowserService = this.ObjectBrowserService;
            newItem.ServiceProvider = this.ServiceProvider;
            newItem.WindowHandle = this.WindowHandle;
            newItem.Platform = this.Platform;
            newItem.UIManager = this.UIManager;
            newItem.ParentTreeView = this.ParentTreeView;

            return newItem;
        }

        /// <summary>
        /// Switches back to the collapsed icon when the item has both images, then tells the
        /// nearest CustomTreeView ancestor, the same way OnExpanded does.
        /// </summary>
        protected override void OnCollapsed(RoutedEventArgs e)
        {
            base.OnCollapsed(e);

            if (ObjectBrowserItem != null && ObjectBrowserItem.Image != null && ObjectBrowserItem.CollapsedImage != null)
            {
                Icon = ObjectBrowserItem.CollapsedImage.Source;
                UpdateContent();
            }

            FrameworkElement parent = Parent as FrameworkElement;

            while (parent != null)
            {
                if (parent is CustomTreeView)
                {
                    ((CustomTreeView)parent).ItemCollapsed(this);
                    break;
                }

                parent = parent.Parent as FrameworkElement;
            }
        }

        /// <summary>
        /// Only stores the open icon; UpdateContent or CreateContent is what puts a stored icon
        /// into the header.
        /// </summary>
        protected override void OnSelected(RoutedEventArgs e)
        {
            base.OnSelected(e);

            // the open state image gets displayed
            // when an item is clicked also.
            if (ObjectBrowserItem != null && ObjectBrowserItem.Image != null && ObjectBrowserItem.Image != null)
                Icon = ObjectBrowserItem.Image.Source;
        }

        /// <summary>
        /// The base key handling (for example arrow navigation) runs first. The plugin then sees
        /// the key, and marking it handled stops it from bubbling to parent nodes.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            _browserItem.ObjectBrowserPlugin.OnKeyDown(_browserItem, e);

            e.Handled = true;
        }

        /// <summary>
        /// Used to check if the drag is being executed on a K2 object
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        private bool ContainsK2Format(IDataObject obj)
        {
            foreach (string format in obj.GetFormats())
            {
                if (format.Equals(Framework.Design.ClipBoardFormats.CF_PersistableObjectFormat))
                    return true;

                if (format.Equals(Framework.Design.ClipBoardFormats.CF_PersistableObjectFormatList))
                    return true;

                if (format.Equals(Framework.Design.ClipBoardFormats.CF_GetPersistableObjectFormatListFromDesigner))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Data with none of those formats is ignored unless the item allows other formats.
        /// Otherwise the WPF event is wrapped, with its key states cast to int, and the plugin
        /// decides what to do, for example setting the drag effects.
        /// </summary>
        protected override void OnDragOver(DragEventArgs e)
        {
            base.OnDragOver(e);

            if (!_browserItem.AllowNonK2Formats && !ContainsK2Format(e.Data))
                return;

            ObjectBrowser.ObjectBrowserDragEventArgs objectBrowserDragEventArgs = new ObjectBrowser.ObjectBrowserDragEventArgs(e.Data, (int)e.KeyStates);
            objectBrowserDragEventArgs.DragEventArgs = e;
            objectBrowserDragEventArgs.Source = e.OriginalSource;
            _browserItem.ObjectBrowserPlugin.OnDragOver(_browserItem, objectBrowserDragEventArgs);
        }

        /// <summary>
        /// Filters formats the same way as OnDragOver and then gives the drop to the item's plugin.
        /// </summary>
        protected override void OnDrop(DragEventArgs e)
        {
            base.OnDrop(e);

            if (!_browserItem.AllowNonK2Formats && !ContainsK2Format(e.Data))
                return;

            ObjectBrowser.ObjectBrowserDragEventArgs objectBrowserDragEventArgs = new ObjectBrowser.ObjectBrowserDragEventArgs(e.Data, (int)e.KeyStates);
            objectBrowserDragEventArgs.DragEventArgs = e;
            objectBrowserDragEventArgs.Source = e.OriginalSource;
            _browserItem.ObjectBrowserPlugin.OnDragDrop(_browserItem, objectBrowserDragEventArgs);
        }

        /// <summary>
        /// Disposes child nodes taken out of the collection before the base handles the change, so
        /// they drop their subscriptions to their items' events.
        /// </summary>
        protected override void OnItemsChanged(System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Remove)
            {
                if (e.OldItems != null)
                {
                    foreach (object item in e.OldItems)
                    {
                        if (item is IDisposable)
                            ((IDisposable)item).Dispose();
                    }
                }
            }
            else if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Reset)
            {
                if (e.OldItems != null)
                {
                    foreach (object item in e.OldItems)
                    {
                        if (item is IDisposable)
                            ((IDisposable)item).Dispose();
                    }
                }
            }

            base.OnItemsChanged(e);
        }

        /// <summary>
        /// This event gets fired by the mouse down timer
        /// and starts the drag and drop operation.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void MouseDown_Tick(object sender, EventArgs e)
        {
            _timer.Stop();
            try
            {
                if (_browserItem.AllowDrag)
                {
                    if (_browserItem.DragData != null || _browserItem.DragDataObject != null)
                    {

                        //we create the dragdrop data object as well as a bitmap to
                        //draw the drag bitmap.
                        if (_platform == PlatformDestination.WinForms)
                        {
                            System.Windows.Forms.DataObject dragDropDataObject = new System.Windows.Forms.DataObject();
                            dragDropDataObject.SetData("Text", string.Empty);

                            if (_browserItem.DragDataObject is System.Windows.Forms.DataObject)
                                dragDropDataObject = _browserItem.DragDataObject as System.Windows.Forms.DataObject;
                            else if (_browserItem.DragData != null)
                                dragDropDataObject.SetData(_browserItem.DragDataFormat, _browserItem.DragData);

                            System.Windows.Forms.Label control = new System.Windows.Forms.Label();
                            control.DoDragDrop(dragDropDataObject, System.Windows.Forms.DragDropEffects.Copy);
                        }
                        else if (_platform == PlatformDestination.WPF)
                        {
                            DataObject dragDropDataObject = new DataObject();
                            dragDropDataObject.SetData("Text", "");

                            if (_browserItem.DragDataObject is DataObject)
                                dragDropDataObject = _browserItem.DragDataObject as DataObject;
                            else if (_browserItem.DragData != null)
                                dragDropDataObject.SetData(_browserItem.DragDataFormat, _browserItem.DragData);

                            if (ParentTreeView != null)
                                ParentTreeView.OnBeforeDoDragDrop();



                            DragDrop.DoDragDrop(this, dragDropDataObject, DragDropEffects.Copy);
                        }
                    }
                }
            }
            finally
            {
                _isDragging = false;
            }
        }

        #region Tooltip

        private void _toolTipCloseTimer_Tick(object sender, EventArgs e)
        {
            _toolTipCloseTimer.Stop();
            _tooltip.IsOpen = false;
        }

        private void _toolTipOpenTimer_Tick(object sender, EventArgs e)
        {
            // Opening the tooltip starts the close timer, so the tooltip stays open for at most
            // 5000 ms unless the pointer leaves first.
            _toolTipOpenTimer.Stop();
            _tooltip.IsOpen = true;
            _toolTipCloseTimer.Start();
        }

        #endregion

        #region BrowserItem Events

        /// <summary>
        /// The item was emptied, so all child nodes are cleared. OnItemsChanged disposes them when
        /// the Reset reports old items.
        /// </summary>
        private void ObjectBrowserItem_OnClear(object sender, EventArgs e)
        {
            Items.Clear();
        }

        private void ObjectBrowserItem_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The property name is compared without regard to case, and only a text change
            // refreshes the header.
            if (e.PropertyName.ToLower().Equals("text"))
            {
                Text = _browserItem.Text;
                Header = UpdateContent();
            }
        }

        private void ObjectBrowserItem_OnItemRemoved(object sender, ObjectBrowser.ItemRemoveEventArgs e)
        {
            // Removes only the first child node whose item equals the removed item. Removing it
            // makes OnItemsChanged dispose that node.
            for (int i = 0; i < Items.Count; i++)
            {
                ObjectBrowserTreeViewItem treeItem = Items[i] as ObjectBrowserTreeViewItem;

                if (treeItem != null && treeItem.ObjectBrowserItem.Equals(e.RemoveItem))
                {
                    Items.Remove(treeItem);
                    break;
                }
            }
        }

        private void ObjectBrowserItem_OnItemAdded(object sender, ObjectBrowser.ItemAddEventArgs e)
        {
            // For asynchronous loading, the node is added later through the dispatcher and always
            // appended at the end, whatever index was given.
            if ((sender as ObjectBrowser.IObjectBrowserItem).SupportsAsyncLoading)
            {
                // since items where added, we need to update the ui. to do this 
                // we use the dispacther to add these items asynchronously,
                // adding the items to  the ui
                Dispatcher.BeginInvoke(DispatcherPriority.Normal, new AddItemHandler(AddItemAsync), e.NewItem);
            }
            else
            {
                // An index of -1 means append. Any other index inserts the node at that position
                // in Items.
                if (e.Index == -1)
                    Items.Add(CreateTreeViewItem(e.NewItem));
                else
                    Items.Insert(e.Index, CreateTreeViewItem(e.NewItem));
            }
        }

        /// <summary>
        /// Runs on the dispatcher thread, which is where Items may be changed.
        /// </summary>
        private void AddItemAsync(ObjectBrowser.IObjectBrowserItem item)
        {
            Items.Add(CreateTreeViewItem(item));
        }

        #endregion

        #region Header Border

        /// <summary>
        /// Stops both timers and closes the tooltip, so a pending open cannot show it after the
        /// pointer has left.
        /// </summary>
        private void _headerBorder_MouseLeave(object sender, MouseEventArgs e)
        {
            if (_tooltip != null)
            {
                _toolTipOpenTimer.Stop();
                _toolTipCloseTimer.Stop();

                _tooltip.IsOpen = false;
            }
        }

        private void _headerBorder_MouseEnter(object sender, MouseEventArgs e)
        {
            // Starts the open timer only when the tooltip is not already showing.
            if (_tooltip != null && !_tooltip.IsOpen)
            {
                _toolTipOpenTimer.Start();
            }
        }
        #endregion

        /// <summary>
        /// Pushes the current _icon (when set) and _text into the existing header grid and returns
        /// that grid. It assumes CreateContent has already built the grid.
        /// </summary>
        protected Grid UpdateContent()
        {
            if (_icon != null)
                _imgIcon.Source = _icon;

            _txbText.Text = _text;

            return _content;
        }

        /// <summary>
        /// Builds the header grid once and reuses it afterwards. Later calls only reapply a
        /// non-null icon. The text block takes _text only when it is first created.
        /// </summary>
        protected Grid CreateContent()
        {
            if (_content == null)
            {

                _content = new Grid();

                ColumnDefinition colDefinition;

                colDefinition = new ColumnDefinition();
                // Columns: 0 holds the icon, 1 is a 5-unit gap, 2 holds the text, and 3 is a
                // 5-unit trailing gap.
                _content.ColumnDefinitions.Add(colDefinition);

                colDefinition = new ColumnDefinition();
                colDefinition.Width = new GridLength(5);
                _content.ColumnDefinitions.Add(colDefinition);

                colDefinition = new ColumnDefinition();
                colDefinition.Width = new GridLength(1, GridUnitType.Star);
                _content.ColumnDefinitions.Add(colDefinition);

                colDefinition = new ColumnDefinition();
                colDefinition.Width = new GridLength(5);
                _content.ColumnDefinitions.Add(colDefinition);
            }

            if (_imgIcon == null)
            {
                _imgIcon = new Image();
                _imgIcon.SnapsToDevicePixels = true;
                // With Stretch.None and a fixed 16 by 16 size, the icon is shown at its natural
                // size and clipped rather than scaled.
                _imgIcon.Stretch = System.Windows.Media.Stretch.None;
                _imgIcon.Width = 16;
                _imgIcon.Height = 16;
                _imgIcon.VerticalAlignment = VerticalAlignment.Center;
                _imgIcon.HorizontalAlignment = HorizontalAlignment.Center;

                _content.Children.Add(_imgIcon);
            }

            if (_icon != null)
                _imgIcon.Source = _icon;


            if (_txbText == null)
            {
                _txbText = new TextBlock();
                _txbText.Text = _text;
                _txbText.VerticalAlignment = VerticalAlignment.Center;

                Grid.SetColumn(_txbText, 2);

                _content.Children.Add(_txbText);
            }

            // A fixed 18-unit row height, which fits the 16-unit icon with a little room.
            _content.Height = 18;

            return _content;
        }

        /// <summary>
        /// Hooks an edit box's accept and cancel results to the handlers below.
        /// </summary>
        private void InitalizeEditBox(EditBox editBox)
        {
            editBox.Accepted += new EventHandler<RoutedEventArgs>(editBox_Accepted);
            editBox.Cancelled += new EventHandler<RoutedEventArgs>(editBox_Cancelled);
        }

        /// <summary>
        /// Puts the existing header grid back in place of the edit box.
        /// </summary>
        private void editBox_Cancelled(object sender, RoutedEventArgs e)
        {
            Header = CreateContent();
        }

        /// <summary>
        /// Refuses names that contain characters outside the allowed class by showing a modal
        /// message owned by WindowHandle, and leaves the name unchanged. An accepted name is
        /// trimmed and stored on both the item and this node.
        /// </summary>
        private void editBox_Accepted(object sender, RoutedEventArgs e)
        {
            EditBox editBox = sender as EditBox;

            if (_validInput.Match(editBox.Text).Value.Length != editBox.Text.Length)
            {
                SourceCode.Workflow.VisualDesigners.WizardHost.ModalWindow.ShowMessage(WindowHandle,
                    SourceCode.Framework.ModalWindowIconTypes.Information,
                    SourceCode.Workflow.Plugins.Properties.Resources.MessageBoxTitle_General,
                    SourceCode.Workflow.Plugins.Properties.Resources.ExceptionMessage_InvalidChars,
                    new Framework.ModalWindowButtonTypes[] { Framework.ModalWindowButtonTypes.OK });

                return;
            }

            ObjectBrowserItem.Text = editBox.Text.Trim();

            Text = editBox.Text.Trim();
            Header = CreateContent();

        }

        #region Properties

        public bool ShowChildrenAsList
        {
            get { return (bool)GetValue(ShowChildrenAsListProperty); }
            set { SetValue(ShowChildrenAsListProperty, value); }
        }

        private ImageSource _icon = null;
        /// <summary>
        /// Only stores the image. It shows up at the next UpdateContent or CreateContent call.
        /// </summary>
        public ImageSource Icon
        {
            set
            {
                _icon = value;
            }
        }

        private string _text;
        public string Text
        {
            get { return _text; }
            set
            {
                _text = value;
            }
        }

        /// <summary>
        /// The setter does not use the given grid as the header. It copies the source of each Image
        /// child (cloned) and the text of each TextBlock child, with the last one of each winning,
        /// and then rebuilds the header. The getter returns the node's own header grid, building it
        /// if needed.
        /// </summary>
        public Grid Content
        {
            set
            {
                if (value != null)
                {
                    foreach (var child in value.Children)
                    {
                        if (child is Image)
                            _icon = (child as Image).Source.Clone();

                        if (child is TextBlock)
                            _text = (child as TextBlock).Text;
                    }

                    Header = CreateContent();
                }
            }
            get
            {
                return CreateContent();
            }
        }

        private ObjectBrowser.IObjectBrowserItem _browserItem;
        /// <summary>
        /// Moves the Disposed subscription from the old item to the new one. The other item events
        /// are attached only by AttachObjectBrowserItemEvents.
        /// </summary>
        public SourceCode.Workflow.Plugins.ObjectBrowser.IObjectBrowserItem ObjectBrowserItem
        {
            get
            {
                return _browserItem;
            }
            set
            {
                if (_browserItem is ObjectBrowser.ObjectBrowserItem)
                    (_browserItem as ObjectBrowser.ObjectBrowserItem).Disposed -= new EventHandler(ObjectBrowserTreeViewItem_Disposed);

                _browserItem = value;

                if (_browserItem is ObjectBrowser.ObjectBrowserItem)
                    (_browserItem as ObjectBrowser.ObjectBrowserItem).Disposed += new EventHandler(ObjectBrowserTreeViewItem_Disposed);
            }
        }

        private IObjectBrowserService _objectBrowserService = null;
        public IObjectBrowserService ObjectBrowserService
        {
            get { return _objectBrowserService; }
            set { _objectBrowserService = value; }
        }

        private IServiceProvider _serviceProvider = null;
        public IServiceProvider ServiceProvider
        {
            get { return _serviceProvider; }
            set { _serviceProvider = value; }
        }

        private IntPtr _windowHandle = IntPtr.Zero;
        /// <summary>
        /// Owner window for modal messages shown by this node. It is passed on to child nodes.
        /// </summary>
        public IntPtr WindowHandle
        {
            get { return _windowHandle; }
            set { _windowHandle = value; }
        }

        /// <summary>
        /// Picks whether drags use WinForms or WPF drag and drop. Any other value means no drag
        /// starts.
        /// </summary>
        private PlatformDestination _platform;
        public PlatformDestination Platform
        {
            get { return _platform; }
            set { _platform = value; }
        }

        private ObjectBrowser.IObjectBrowserUIManager _uiManager = null;
        public ObjectBrowser.IObjectBrowserUIManager UIManager
        {
            get { return _uiManager; }
            set { _uiManager = value; }
        }

        private ObjectBrowserTreeView _parentTreeView = null;
        /// <summary>
        /// This is a reference to the tree view
        /// </summary>
        public ObjectBrowserTreeView ParentTreeView
        {
            get { return _parentTreeView; }
            set { _parentTreeView = value; }
        }

        #endregion

        #region IDisposable Implementation

        private bool _isDisposed = false;
        /// <summary>
        /// The finalizer runs Dispose(false), which touches no other managed objects and only
        /// clears references.
        /// </summary>
        ~ObjectBrowserTreeViewItem()
        {
            Dispose(false);
            _isDisposed = true;
        }

        /// <summary>
        /// Runs once: later calls return at once. It also stops the finalizer from running again.
        /// </summary>
        public void Dispose()
        {
            if (_isDisposed)
                return;

            Dispose(true);
            GC.SuppressFinalize(this);
            _isDisposed = true;
        }

        /// <summary>
        /// With disposing true it disposes and clears the child nodes, stops timers and
        /// unsubscribes from every item, border and timer event. Both paths then drop the remaining
        /// references.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                for (int i = 0; i < Items.Count; i++)
                {
                    if (Items[i] is IDisposable)
                        (Items[i] as IDisposable).Dispose();
                }

                Items.Clear();

                if (_timer != null)
                {
                    _timer.Stop();
                    _timer.Tick -= MouseDown_Tick;
                }

                if (_browserItem != null)
                {
                    _browserItem.OnClear -= new EventHandler<EventArgs>(ObjectBrowserItem_OnClear);
                    _browserItem.OnItemAdded -= new EventHandler<ObjectBrowser.ItemAddEventArgs>(ObjectBrowserItem_OnItemAdded);
                    _browserItem.OnItemRemoved -= new EventHandler<ObjectBrowser.ItemRemoveEventArgs>(ObjectBrowserItem_OnItemRemoved);
                    _browserItem.PropertyChanged -= new PropertyChangedEventHandler(ObjectBrowserItem_PropertyChanged);
                    _browserItem.VisibilityChanged -= new EventHandler<ObjectBrowser.VisibilityEventArgs>(browserItem_VisibilityChanged);

                    if (_browserItem is ObjectBrowser.ObjectBrowserItem)
                        (_browserItem as ObjectBrowser.ObjectBrowserItem).Disposed -= new EventHandler(ObjectBrowserTreeViewItem_Disposed);
                }


                if (_headerBorder != null)
                {
                    _headerBorder.MouseEnter -= _headerBorder_MouseEnter;
                    _headerBorder.MouseLeave -= _headerBorder_MouseLeave;
                }

                if (_toolTipOpenTimer != null)
                {
                    _toolTipOpenTimer.Stop();
                    _toolTipOpenTimer.IsEnabled = false;
                    _toolTipOpenTimer.Tick -= new EventHandler(_toolTipOpenTimer_Tick);
                }


                if (_toolTipCloseTimer != null)
                {
                    _toolTipCloseTimer.Stop();
                    _toolTipCloseTimer.IsEnabled = false;
                    _toolTipCloseTimer.Tick -= new EventHandler(_toolTipCloseTimer_Tick);
                }

                _content = null;
                _icon = null;
                _parentTreeView = null;
                _txbText = null;
                _imgIcon = null;
            }


            // Clearing the event field drops every BeforeDoDragDrop subscriber.
            BeforeDoDragDrop = null;
            _objectBrowserService = null;
            _serviceProvider = null;
            _uiManager = null;
            _validInput = null;
            mutex = null;
            _browserItem = null;
            _timer = null;
        }

        public bool IsDisposed
        {
            get
            {
                return _isDisposed;
            }
        }

        /// <summary>
        /// When the underlying item is disposed, this node disposes itself and removes itself from
        /// its parent node or tree.
        /// </summary>
        private void ObjectBrowserTreeViewItem_Disposed(object sender, EventArgs e)
        {
            if (!_isDisposed)
            {
                Dispose();

                if (Parent is ObjectBrowserTreeViewItem)
                    ((ObjectBrowserTreeViewItem)Parent).Items.Remove(this);
                else if (Parent is CustomTreeView)
                    ((CustomTreeView)Parent).Items.Remove(this);
            }
        }

        #endregion

        #region IContextBrowserItem Members

        /// <summary>
        /// Exposes the item's drag data for IContextBrowserItem, or null once the node has no item,
        /// for example after Dispose.
        /// </summary>
        public object DragData
        {
            get 
            {
                if (_browserItem != null)
                    return _browserItem.DragData;

                return null;
            }
        }

        #endregion
    }
}
