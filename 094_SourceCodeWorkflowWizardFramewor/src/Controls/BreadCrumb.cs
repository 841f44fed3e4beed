/*
 * Implements a WPF breadcrumb bar: a horizontal stack of Crumb controls whose first child is a
 * fixed Root crumb, and each later child is one level drilled into. AddCrumb pushes a level and
 * RemoveCrumbsFrom cuts the trail back to a given crumb. Both clear the leaf selection, can refill
 * the expanded list with the last crumb's children, and then raise SelectedCrumbChanged followed
 * by EnsureSelectedItem. The expanded list shows the last crumb's children as BreadCrumbData rows,
 * and picking a drillable row pushes its crumb. SelectedPath and SelectedPathXml read and rebuild
 * the whole trail, while two DispatcherTimers scroll the crumb strip near its edges.
 */
using System;
using System.Windows.Controls;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using System.Xml.Linq;
using System.ComponentModel;

namespace SourceCode.Workflow.WizardFramework.Controls
{
    public partial class BreadCrumb
    {
        #region Events

        /// <summary>
        /// Raised when the leaf item changes, either from the SelectedItem setter or from
        /// EnsureSelectedItem; args are EventArgs.Empty.
        /// </summary>
        public event EventHandler<EventArgs> SelectedItemChanged;
        /// <summary>
        /// Raised after the trail changes through AddCrumb, RemoveCrumbsFrom or the SelectedPath
        /// setter, and withheld while DisableEvents is true.
        /// </summary>
        public event EventHandler<EventArgs> SelectedCrumbChanged;

        #endregion

        #region Private Members

        /// <summary>
        /// Moves the scroll viewer by _scrollDelta on every tick, and the delta grows a little each
        /// tick.
        /// </summary>
        private DispatcherTimer _scrollTimer;
        private double _scrollDelta;
        /// <summary>
        /// Starting size of _scrollDelta when edge scrolling begins; the sign gives the direction.
        /// </summary>
        private double _scrollSmallJump = 0.5;
        /// <summary>
        /// Interval in milliseconds, read once in the constructor, so changing it later does not
        /// retune the timer.
        /// </summary>
        private int _scrollSpeed = 10;
        /// <summary>
        /// One-shot timer armed on mouse leave that restarts scrolling toward the right end after
        /// one second.
        /// </summary>
        private DispatcherTimer _snapToEndTimer;
        /// <summary>
        /// Backing value of ExpandedContent; when true, trail and child changes refill
        /// lbExpandedContent.
        /// </summary>
        private bool _expandedContent = false;
        private Crumb _root;
        /// <summary>
        /// Set by the SelectedPath setter while it rebuilds, so that AddCrumb raises no
        /// SelectedCrumbChanged for each added crumb.
        /// </summary>
        private bool _ignoreCrumbChangeEvents = false;
        /// <summary>
        /// Leaf item picked in the expanded list, separate from the crumbs; every trail change
        /// resets it to null.
        /// </summary>
        private BreadCrumbData _selectedItem;
        private bool _disableEvents = false;

        #endregion

        #region Valuepaths

        private List<string> _displayValuePaths = new List<string>() { "value" };
        private List<string> _idValuePaths = new List<string>() { "key" };
        private List<string> _descriptionValuePaths = new List<string>() { "description" };
        private List<string> _allowDrillDownPaths = new List<string>() { "allowDrillDown" };
        private List<string> _itemCategoryTypes = new List<string>() { "Type" };

        #endregion
        
        #region CTOR

        /// <summary>
        /// Both timers start disabled. Root is the first stack child and gets this control as
        /// controller, so crumbs added beneath it receive the controller through the Crumb.Items
        /// handler.
        /// </summary>
        public BreadCrumb()
        {
            InitializeComponent();

            _snapToEndTimer = new DispatcherTimer();
            _snapToEndTimer.Interval = TimeSpan.FromSeconds(1);
            _snapToEndTimer.Tick += _snapToEndTimer_Tick;

            _scrollTimer = new DispatcherTimer();
            _scrollTimer.Interval = TimeSpan.FromMilliseconds(_scrollSpeed);
            _scrollTimer.Tick += _scrollTimer_Tick;

            _root = new Crumb("Root", "Root", "Root", true);
            _root.SetControllerRecursive(this);

            stackCrumbs.Children.Add(_root);

            // Adding children to Root refreshes the list for whichever crumb is currently last,
            // and that crumb is not necessarily Root.
            _root.Items.CollectionChanged += Items_CollectionChanged;
            btnRoot.Click += btnRoot_Click;
        }

        /// <summary>
        /// Sizes the third grid column to fill the width the first two leave, minus 25, and never
        /// below 200. For example, ActualWidth 600 with columns of 40 and 150 gives 385.
        /// </summary>
        private void BreadCrumb_Loaded(object sender, RoutedEventArgs e)
        {
            GridView gridView = lbExpandedContent.View as GridView;
            gridView.Columns[2].Width = Math.Max(200, lbExpandedContent.ActualWidth - gridView.Columns[1].Width - gridView.Columns[0].Width - 25);
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
        }

        #endregion

        #region Content

        #region Events

        /// <summary>
        /// In non-folder mode a drillable row is not kept as the selection: the field is cleared
        /// with no event. Other rows go through SelectedItem so the change event fires. With
        /// AutoDrillDown, drillable rows are pushed at once; folder mode never auto-pushes.
        /// </summary>
        void lbExpandedContent_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems != null && e.AddedItems.Count > 0)
            {
                BreadCrumbData dd = (BreadCrumbData)e.AddedItems[0];
                if (dd.AllowDrillDown && IsFolderBreadCrumb == false)
                    _selectedItem = null;
                else
                    SelectedItem = dd;
                if (AutoDrillDown && dd != null && dd.AllowDrillDown && IsFolderBreadCrumb == false)
                    AddCrumb(((BreadCrumbData)lbExpandedContent.SelectedItem).Tag as Crumb, true);
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Cuts the trail back to Root alone.
        /// </summary>
        void btnRoot_Click(object sender, RoutedEventArgs e)
        {
            RemoveCrumbsFrom(_root);
        }

        /// <summary>
        /// Goes up one level by cutting back to the second-to-last crumb; with only Root present it
        /// does nothing.
        /// </summary>
        private void btnLevelUp_Click(object sender, RoutedEventArgs e)
        {
            if (stackCrumbs.Children.Count > 1)
                RemoveCrumbsFrom((Crumb)stackCrumbs.Children[stackCrumbs.Children.Count - 2]);
        }

        /// <summary>
        /// A double-click drills into a drillable row whatever AutoDrillDown or folder mode are set
        /// to.
        /// </summary>
        private void lbExpandedContent_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if(lbExpandedContent.SelectedItem != null && ((BreadCrumbData)lbExpandedContent.SelectedItem).AllowDrillDown == true)
                AddCrumb(((BreadCrumbData)lbExpandedContent.SelectedItem).Tag as Crumb, true);
        }

        /// <summary>
        /// Handles changes to Root's direct children only; deeper crumbs refresh through their own
        /// handler in Crumb.
        /// </summary>
        void Items_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if(_expandedContent)
                PopulateExpandedContent((Crumb)stackCrumbs.Children[stackCrumbs.Children.Count - 1]);
        }

        /// <summary>
        /// Setting true shows the list and fills it from the last crumb, and setting false hides it
        /// and empties it. Assigning the same value again still refills or clears.
        /// </summary>
        public bool ExpandedContent
        {
            get
            {
                return _expandedContent;
            }
            set
            {
                _expandedContent = value;
                if (_expandedContent)
                {
                    lbExpandedContent.Items.Clear();
                    lbExpandedContent.Visibility = Visibility.Visible;
                    PopulateExpandedContent((Crumb)stackCrumbs.Children[stackCrumbs.Children.Count - 1]);
                }
                else
                {
                    lbExpandedContent.Visibility = Visibility.Collapsed;
                    lbExpandedContent.Items.Clear();
                }
            }
        }

        /// <summary>
        /// Rebuilds the list from the given crumb's direct children, one row each, with Tag holding
        /// the child Crumb for a later drill-down. Icon takes one of the two URI properties
        /// according to AllowDrillDown.
        /// </summary>
        internal void PopulateExpandedContent(Crumb crumb)
        {
            lbExpandedContent.Items.Clear();
            foreach (Crumb item in crumb.Items)
            {
                int index = lbExpandedContent.Items.Add(new BreadCrumbData()
                {
                    Id = item.Id,
                    Item = (string)item.btnCurrentItem.Content,
                    Description = item.Description,
                    AllowDrillDown = item.AllowDrillDown,
                    Icon = item.AllowDrillDown ? DrillDownImageUri : NoDrillDownImageUri,
                    Tag = item
                });
                // In folder mode the row whose Id equals SelectedId is selected first; otherwise
                // the row matching the current leaf's Id is selected. Setting SelectedIndex raises
                // SelectionChanged and so runs lbExpandedContent_SelectionChanged during the
                // refill.
                if (IsFolderBreadCrumb && SelectedId != null && SelectedId == item.Id)
                {
                    if (lbExpandedContent.SelectedIndex != index)
                        lbExpandedContent.SelectedIndex = index;
                }
                else if (_selectedItem != null && _selectedItem.Id == item.Id)
                {
                    if (lbExpandedContent.SelectedIndex != index)
                        lbExpandedContent.SelectedIndex = index;
                }
            }
        }
        #endregion

        #region Autoscroll

        #region Events

        /// <summary>
        /// Restarts rightward scrolling at the small step and switches itself off, so after the
        /// pointer leaves the strip drifts to its end.
        /// </summary>
        void _snapToEndTimer_Tick(object sender, EventArgs e)
        {
            _scrollDelta = _scrollSmallJump;
            _scrollTimer.IsEnabled = true;
            _snapToEndTimer.IsEnabled = false;
        }

        /// <summary>
        /// Speeds up by 0.2 per tick in the current direction, so from 0.5 the steps run 0.7, 0.9,
        /// 1.1. A delta of 0, as set on mouse enter, counts as rightward. Only reaching the right
        /// end stops the timer here.
        /// </summary>
        void _scrollTimer_Tick(object sender, EventArgs e)
        {
            if(_scrollDelta < 0)
                _scrollDelta -= 0.2;
            else
                _scrollDelta += 0.2;
            scrollViewerMain.ScrollToHorizontalOffset(scrollViewerMain.HorizontalOffset + _scrollDelta);
            if (scrollViewerMain.HorizontalOffset >= scrollViewerMain.ScrollableWidth)
                _scrollTimer.IsEnabled = false;
        }

        /// <summary>
        /// Cancels a pending snap-to-end and starts the timer. CheckAutoScroll sets a direction
        /// only inside an edge zone, otherwise the delta stays 0 and the first ticks drift right.
        /// </summary>
        private void BreadCrumb_MouseEnter(object sender, MouseEventArgs e)
        {
            _snapToEndTimer.IsEnabled = false;
            Point mousePoint = e.GetPosition(sender as IInputElement);
            _scrollDelta = 0;
            _scrollTimer.IsEnabled = true;
            CheckAutoScroll(mousePoint);
        }

        /// <summary>
        /// The middle band from 24 to ActualWidth-48 stops scrolling, and coming back into an edge
        /// zone restarts it with a fresh small step. For example, at width 400, x below 24 scrolls
        /// left and x above 352 scrolls right.
        /// </summary>
        private void BreadCrumb_MouseMove(object sender, MouseEventArgs e)
        {
            Point mousePoint = e.GetPosition(sender as IInputElement);
            if (mousePoint.X >= 24 && mousePoint.X <= this.ActualWidth - 48)
                _scrollTimer.IsEnabled = false;
            else if (_scrollTimer.IsEnabled == false)
            {
                _scrollTimer.IsEnabled = true;
                CheckAutoScroll(mousePoint);
            }
        }

        /// <summary>
        /// Leaving stops edge scrolling and arms the one-second snap to the end.
        /// </summary>
        private void BreadCrumb_MouseLeave(object sender, MouseEventArgs e)
        {
            _scrollTimer.IsEnabled = false;
            _snapToEndTimer.IsEnabled = true;
        }

        #endregion

        #region SupportMethods

        /// <summary>
        /// Resets the speed to the small step in the direction of the nearer edge; in the middle
        /// band _scrollDelta is left as it was.
        /// </summary>
        private void CheckAutoScroll(Point mousePoint)
        {
            if (mousePoint.X < 24)
                _scrollDelta = -_scrollSmallJump;
            else if (mousePoint.X > this.ActualWidth - 48)
                _scrollDelta = _scrollSmallJump;
        }

        #endregion

        #endregion

        #region Scroll to end

        /// <summary>
        /// Forces a layout pass so ScrollableWidth is current before jumping to the end.
        /// </summary>
        private void BreadCrumb_Initialized(object sender, EventArgs e)
        {
            this.UpdateLayout();
            scrollViewerMain.ScrollToEnd();
        }

        #endregion

        #endregion

        #region Public

        #region Properties

        public Crumb Root
        {
            get { return _root; }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Pushes a crumb as the new last level and clears the leaf selection. The crumb is not
        /// added to any parent's Items here. With updateList false only the stack changes, with no
        /// refill, scroll or event, which lets SelectedPath add several levels and refresh only on
        /// the last.
        /// </summary>
        public void AddCrumb(Crumb item, bool updateList = true)
        {
            lbExpandedContent.Items.Clear();
            _selectedItem = null;
            stackCrumbs.Children.Add(item);
            if (updateList)
            {
                if (_expandedContent)
                    PopulateExpandedContent((Crumb)stackCrumbs.Children[stackCrumbs.Children.Count - 1]);
                this.UpdateLayout();
                // Starts the edge-scroll timer with whatever _scrollDelta currently holds.
                _scrollTimer.IsEnabled = true;
                // EnsureSelectedItem runs only when a handler is attached and events are on, so
                // without subscribers the leaf stays null after a push.
                if (!_disableEvents && !_ignoreCrumbChangeEvents && SelectedCrumbChanged != null)
                {
                    SelectedCrumbChanged(this, EventArgs.Empty);
                    EnsureSelectedItem();
                }
            }
        }

        /// <summary>
        /// When no leaf is selected, treats the last crumb itself as the leaf: drillable, no icon,
        /// Tag set to the crumb. It then raises SelectedItemChanged without checking DisableEvents;
        /// both callers check it first.
        /// </summary>
        private void EnsureSelectedItem()
        {
            if (_selectedItem == null)
            {
                Crumb crumb = (Crumb)stackCrumbs.Children[stackCrumbs.Children.Count - 1];

                _selectedItem = new BreadCrumbData()
                {
                    AllowDrillDown = true,
                    Description = crumb.Description,
                    Icon = null,
                    Id = crumb.Id,
                    Item = crumb.Text,
                    Tag = crumb
                };

                if (SelectedItemChanged != null)
                    SelectedItemChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Keeps every crumb up to and including the given one and removes the rest. A crumb that
        /// is not in the stack removes nothing, yet the selection is still cleared and the event
        /// still fires. updateList gates only the refill; layout, scrolling and the event happen
        /// regardless, and _ignoreCrumbChangeEvents is not checked.
        /// </summary>
        internal void RemoveCrumbsFrom(Crumb crumb, bool updateList = true)
        {
            lbExpandedContent.Items.Clear();
            _selectedItem = null;
            for (int i = 0; i < stackCrumbs.Children.Count; i++)
                if (stackCrumbs.Children[i] == crumb)
                {
                    // For example, with stack Root, A, B, C and crumb A at i=1, this removes 2
                    // children starting at index 2, leaving Root and A.
                    stackCrumbs.Children.RemoveRange(i + 1, stackCrumbs.Children.Count - i - 1);
                    break;
                }
            if (_expandedContent && updateList)
                PopulateExpandedContent((Crumb)stackCrumbs.Children[stackCrumbs.Children.Count - 1]);
            this.UpdateLayout();
            // The ScrollViewer clamps the huge offset to ScrollableWidth, which lands the view at
            // the right end.
            scrollViewerMain.ScrollToHorizontalOffset(99999999);
            if (!_disableEvents && SelectedCrumbChanged != null)
            {
                SelectedCrumbChanged(this, EventArgs.Empty);
                EnsureSelectedItem();
            }
        }

        /// <summary>
        /// Writes SelectedPath as a Path element with an Item per entry, each holding Id, Content,
        /// Description and AllowDrillDown. Entries with Id Root are left out. A null entry, such as
        /// an unset trailing leaf, becomes an Item with empty strings and false. Crumb entries come
        /// out with AllowDrillDown false because SelectedPath does not copy it.
        /// </summary>
        public XElement SelectedPathXml
        {
            get
            {
                XElement result = new XElement("Path");
                foreach (BreadCrumbData item in SelectedPath)
                {
                    if(item == null || item.Id != "Root")
                    if (item != null)
                    result.Add(new XElement("Item",
                        new XElement("Id", item.Id),
                        new XElement("Content", item.Item),
                        new XElement("Description", item.Description),
                        new XElement("AllowDrillDown", item.AllowDrillDown)
                    ));
                    else
                        result.Add(new XElement("Item",
                        new XElement("Id", ""),
                        new XElement("Content", ""),
                        new XElement("Description", ""),
                        new XElement("AllowDrillDown", false)
                    ));
                }
                return result;
            }
            // A null value or a root not named Path yields an empty list, which clears the trail.
            // Every Item needs all four child elements and a parsable boolean, or this throws. An
            // empty placeholder Item comes back as an entry with Id "" rather than as null.
            set
            {
                List <BreadCrumbData> result = new List<BreadCrumbData>();
                if (value != null && value.Name.LocalName == "Path")
                    foreach(XElement item in value.Elements("Item"))
                        result.Add(new BreadCrumbData()
                        {
                             Id = item.Element("Id").Value,
                             Item = item.Element("Content").Value,
                             Description = item.Element("Description").Value,
                             AllowDrillDown = bool.Parse( item.Element("AllowDrillDown").Value)
                        });
                SelectedPath = result;
            }
        }

        /// <summary>
        /// Lists each crumb from Root to the last with Id, text and description, then appends the
        /// leaf, which may be null. The list is therefore one longer than the stack, and its crumb
        /// entries carry no Tag.
        /// </summary>
        public List<BreadCrumbData> SelectedPath
        {
            get
            {
                List<BreadCrumbData> result = new List<BreadCrumbData>();
                for (int i = 0; i < stackCrumbs.Children.Count; i++)
                    result.Add(new BreadCrumbData() { Id = ((Crumb)stackCrumbs.Children[i]).Id, Item = (string)((Crumb)stackCrumbs.Children[i]).btnCurrentItem.Content, Description = ((Crumb)stackCrumbs.Children[i]).Description });
                result.Add(_selectedItem);
                return result;
            }
            set
            {
                // Rebuilds from scratch. Each new crumb is also added to the previous crumb's
                // Items so it is listed as that parent's child.
                int index = 0;
                _ignoreCrumbChangeEvents = true;
                // Cutting back to Root here still raises SelectedCrumbChanged and may set a
                // fallback leaf, because RemoveCrumbsFrom ignores _ignoreCrumbChangeEvents.
                RemoveCrumbsFrom(_root, false);
                Crumb previous = _root;
                if (value != null)
                {
                    // Folder mode turns each non-null entry into a crumb; only the last updates
                    // the list. Otherwise the last entry is the selected item and not a crumb, so
                    // only entries up to Count-2 become crumbs. Neither branch skips a leading
                    // Root entry, so a path read from SelectedPath adds a second Root crumb.
                    if (IsFolderBreadCrumb)
                    {
                        foreach (BreadCrumbData item in value)
                        {
                            if (index < value.Count && item != null)
                            {
                                Crumb tmp = new Crumb(item.Id, item.Item, item.Description, item.AllowDrillDown);
                                // This add fires the parent's collection handler, which hands the
                                // controller to the new crumb and refills the list with the
                                // parent's children.
                                previous.Add(tmp);
                                // Example for [A, B, C, null]: A and B are added quietly, and C
                                // refreshes because index 2 equals Count-2 and the last entry is
                                // null; the null entry itself is skipped.
                                AddCrumb(tmp, index == value.Count - 1 || (index == value.Count - 2 && value[value.Count - 1] == null));
                                previous = tmp;
                            }
                            index++;
                        }
                    }
                    else
                    {
                        foreach (BreadCrumbData item in value)
                        {
                            if (index < value.Count - 1)
                            {
                                Crumb tmp = new Crumb(item.Id, item.Item, item.Description, item.AllowDrillDown);
                                previous.Add(tmp);
                                // Example for [A, B, X]: A and B become crumbs and B refreshes at
                                // index 1; X only becomes SelectedItem below.
                                AddCrumb(tmp, index == value.Count - 2);
                                previous = tmp;
                            }
                            index++;
                        }
                    }
                }
                // Raises one SelectedCrumbChanged for the whole rebuild, before the leaf is set.
                if (!_disableEvents && SelectedCrumbChanged != null)
                    SelectedCrumbChanged(this, EventArgs.Empty);

                // The last entry becomes the leaf even in folder mode, where it was also pushed as
                // a crumb; a null or empty path clears it.
                if (value != null && value.Count > 0 && value[value.Count - 1] != null)
                    SelectedItem = value[value.Count - 1];
                else
                    SelectedItem = null;
                _ignoreCrumbChangeEvents = false;
            }
        }

        /// <summary>
        /// The last stack child; this is Root when no level has been added.
        /// </summary>
        public Crumb SelectedCrumb
        {
            get { return stackCrumbs.Children[stackCrumbs.Children.Count - 1] as Crumb; }
        }

        /// <summary>
        /// Changes only when the Id differs or one side is null. A new object with the same Id
        /// keeps the old object and raises nothing.
        /// </summary>
        public BreadCrumbData SelectedItem
        {
            get { return _selectedItem; }
            set
            {
                if (_selectedItem != value)
                {
                    if (_selectedItem == null || value == null || _selectedItem.Id != value.Id)
                    {
                        _selectedItem = value;
                        if (!_disableEvents && SelectedItemChanged != null)
                            SelectedItemChanged(this, EventArgs.Empty);
                    }
                }
            }
        }

        public List<string> DisplayValuePaths { get { return _displayValuePaths; } }
        public List<string> IdValuePaths { get { return _idValuePaths; } }
        public List<string> DescriptionValuePaths { get { return _descriptionValuePaths; } }
        public List<string> AllowDrillDownPaths { get { return _allowDrillDownPaths; } }
        public List<string> ItemCategoryTypes { get { return _itemCategoryTypes; } }

        /// <summary>
        /// Stored as each list row's Icon, picked by the row's AllowDrillDown.
        /// </summary>
        public string DrillDownImageUri { get; set; }
        public string NoDrillDownImageUri { get; set; }

        /// <summary>
        /// Suppresses SelectedCrumbChanged and setter-raised SelectedItemChanged, while crumbs and
        /// selection still change.
        /// </summary>
        public bool DisableEvents 
        { 
            get { return _disableEvents; }
            set
            {
                _disableEvents = value;
            }
        }

        /// <summary>
        /// True while the expanded list holds any rows.
        /// </summary>
        public bool HasPopulatedItems
        {
            get
            {
                return lbExpandedContent.Items.Count > 0;
            }
        }

        /// <summary>
        /// Each of these six accessors returns an empty string when nothing is selected.
        /// </summary>
        public string SelectedCrumbId
        {
            get
            {
                if (SelectedCrumb == null)
                    return string.Empty;
                return SelectedCrumb.Id;
            }
        }

        /// <summary>
        /// Returns the crumb Id, the same value as SelectedCrumbId.
        /// </summary>
        public string SelectedCrumbData
        {
            get
            {
                if (SelectedCrumb == null)
                    return string.Empty;
                return SelectedCrumb.Id;
            }
        }

        public string SelectedCrumbText
        {
            get
            {
                if (SelectedCrumb == null)
                    return string.Empty;
                return SelectedCrumb.Text;
            }
        }

        public string SelectedItemId
        {
            get
            {
                if (SelectedItem == null)
                    return string.Empty;
                return SelectedItem.Id;
            }
        }

        /// <summary>
        /// Returns the leaf Id, the same value as SelectedItemId.
        /// </summary>
        public string SelectedItemData
        {
            get
            {
                if (SelectedItem == null)
                    return string.Empty;
                return SelectedItem.Id;
            }
        }

        public string SelectedItemText
        {
            get
            {
                if (SelectedItem == null)
                    return string.Empty;
                return SelectedItem.Item;
            }
        }

        /// <summary>
        /// When true, picking a drillable row pushes its crumb without needing a double-click.
        /// </summary>
        public bool AutoDrillDown { get; set; }

        /// <summary>
        /// In folder mode drillable rows can be the leaf and are never auto-pushed, list selection
        /// follows SelectedId, and SelectedPath turns every entry into a crumb.
        /// </summary>
        public bool IsFolderBreadCrumb { get; set; }


        private string _strSelectedCrumb;

        /// <summary>
        /// Read only in folder mode during a list refill to choose the row to select; setting it
        /// does not refill the list.
        /// </summary>
        public string SelectedId
        {
            get
            {
                return _strSelectedCrumb;
            }
            set
            {
                _strSelectedCrumb = value;
            }
        }

        public string CategoryType { get; set; }

        #endregion

        #endregion
   }


    /// <summary>
    /// One list row or SelectedPath entry. Tag holds a Crumb for list rows and for
    /// EnsureSelectedItem's fallback, and is null for entries built from SelectedPath or XML.
    /// </summary>
    public class BreadCrumbData
    {
        public string Id { get; set; }
        public string Item { get; set; }
        public string Description { get; set; }
        public bool AllowDrillDown { get; set; }
        public object Tag { get; set; }
        public object Icon { get; set; }
    }
}
