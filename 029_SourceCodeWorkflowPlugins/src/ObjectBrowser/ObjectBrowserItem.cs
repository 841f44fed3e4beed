/*
 * Forms the shared base of tree nodes. Each node keeps its plugin, its parent, display data and
 * flags, and holds its children in Items from the base container. Refresh, Search, ContextChanged
 * and SetFilter walk down the tree recursively and raise events that views subscribe to. Dispose
 * raises Disposed and then drops every handler, so subscribers are no longer referenced by the
 * node.
 */
using System;
using System.ComponentModel;
using System.Windows;

namespace SourceCode.Workflow.Plugins.ObjectBrowser
{
    /// <summary>
    /// Base of every node of the ObjectBrowser tree. A node belongs to a plugin, loads its children
    /// on demand through OnLoadItems, offers menu verbs through QueryMenu and drag data through
    /// DragData and DragDataFormat, and follows the plugin's context and filter.
    /// </summary>
    public abstract class ObjectBrowserItem : ObjectBrowserItemsContainer, IObjectBrowserItem
    {
        private ObjectBrowserPlugin _objectBrowserPlugin;
        private ObjectBrowserItem _parent;
        private ObjectBrowserImage _image;
        private ObjectBrowserImage _collapsedImage;
        private string _text;
        private string _description;
        private object _tag;
        /// <summary>
        /// Items can be queried and are visible by default. Drag, drop and name editing stay off
        /// until they are enabled.
        /// </summary>
        private bool _allowQuery = true;
        private bool _allowDrag;
        private bool _allowDrop;
        private bool _allowNameEdit;
        private bool _isVisible = true;
        private bool _allowNonK2Formats;
        /// <summary>
        /// Null means the item declares no types, which SetFilter treats as always matching.
        /// </summary>
        private Type[] _containedTypes;

        public event EventHandler<FilteringChangedEventArgs> FilterChanged;
        public event EventHandler<VisibilityEventArgs> VisibilityChanged;
        public event PropertyChangedEventHandler PropertyChanged;
        public event ItemsRefreshedHandler OnItemsRefreshing;
        public event ItemsRefreshedHandler OnItemsRefreshed;
        public event EventHandler Disposed;

        protected ObjectBrowserItem(ObjectBrowserPlugin plugin)
        {
            _objectBrowserPlugin = plugin;
            // Gives the child collection its owner. Each child's Parent is a separate field that
            // is set through the Parent property.
            Items.Parent = this;
        }

        public int MenuItemsCount
        {
            get
            {
                // Runs QueryMenu afresh on every read and counts the verbs it leaves in e. Nothing
                // is cached, so an override's work is repeated each time the count is read.
                QueryMenuEventArgs e = new QueryMenuEventArgs(this);
                QueryMenu(e);
                return e.Verbs.Count;
            }
        }

        public ObjectBrowserImage Image
        {
            get { return _image; }
            // PropertyChanged is raised on every set, even when the value does not change. Text
            // and Description behave the same way.
            set { _image = value; OnPropertyChanged("Image"); }
        }

        public ObjectBrowserImage CollapsedImage
        {
            get { return _collapsedImage; }
            set { _collapsedImage = value; OnPropertyChanged("CollapsedImage"); }
        }

        public string Text
        {
            get { return _text; }
            set { _text = value; OnPropertyChanged("Text"); }
        }

        public virtual string Description
        {
            get { return _description; }
            set { _description = value; OnPropertyChanged("Description"); }
        }

        public virtual object DragData
        {
            // The base item offers no drag data, so DragDataObject returns null unless a subclass
            // overrides both DragData and DragDataFormat.
            get { return null; }
        }

        public virtual string DragDataFormat
        {
            get { return null; }
        }

        /// <summary>
        /// The drag data packed under its format, or null when the item has none.
        /// </summary>
        public virtual object DragDataObject
        {
            get
            {
                object data = DragData;
                // Both a value and a non-empty format are needed. The WPF DataObject stores the
                // data under that format name.
                if (data == null || string.IsNullOrEmpty(DragDataFormat)) return null;
                return new DataObject(DragDataFormat, data);
            }
        }

        public virtual void QueryMenu(QueryMenuEventArgs e)
        {
        }

        public object Tag
        {
            get { return _tag; }
            set { _tag = value; }
        }

        public bool AllowQuery
        {
            get { return _allowQuery; }
            set { _allowQuery = value; }
        }

        public bool AllowDrag
        {
            get { return _allowDrag; }
            set { _allowDrag = value; }
        }

        public bool AllowDrop
        {
            get { return _allowDrop; }
            set { _allowDrop = value; }
        }

        public bool AllowNameEdit
        {
            get { return _allowNameEdit; }
            set { _allowNameEdit = value; }
        }

        public bool IsVisible
        {
            get { return _isVisible; }
            set
            {
                _isVisible = value;
                // Raised on every set, including one that keeps the same value.
                if (VisibilityChanged != null) VisibilityChanged(this, new VisibilityEventArgs(value));
            }
        }

        public bool AllowNonK2Formats
        {
            get { return _allowNonK2Formats; }
            set { _allowNonK2Formats = value; }
        }

        public ObjectBrowserPlugin ObjectBrowserPlugin
        {
            get { return _objectBrowserPlugin; }
            set { _objectBrowserPlugin = value; }
        }

        public ObjectBrowserItem Parent
        {
            get { return _parent; }
            set { _parent = value; }
        }

        public Type[] ContainedTypes
        {
            get { return _containedTypes; }
            set { _containedTypes = value; }
        }

        /// <summary>
        /// Drops the children and loads them again.
        /// </summary>
        public void Refresh()
        {
            // The order matters: listeners hear of the refresh before the old children are
            // disposed. The collection is then emptied and LoadItems fills it again, and only
            // after that is OnItemsRefreshed raised.
            if (OnItemsRefreshing != null) OnItemsRefreshing(this);
            foreach (ObjectBrowserItem item in Items)
            {
                if (item != null) item.Dispose();
            }
            Items.Clear();
            LoadItems();
            if (OnItemsRefreshed != null) OnItemsRefreshed(this);
        }

        /// <summary>
        /// Adds this item when its text holds the search string (case ignored), then searches the
        /// children. A quick search goes only through children already loaded.
        /// </summary>
        public virtual void Search(string searchString, ObjectBrowserItemCollection searchResults, bool quickSearch)
        {
            // An empty search string or a missing result collection ends the search at once.
            if (string.IsNullOrEmpty(searchString) || searchResults == null) return;
            // For example, for text "Customer Orders" and the search "order", IndexOf finds a
            // match at 9, so the item is added. A null text never matches.
            if (_text != null && _text.IndexOf(searchString, StringComparison.OrdinalIgnoreCase) >= 0) searchResults.Add(this);
            // A full search loads unloaded children first. A quick search skips this step and sees
            // only the children that are already loaded.
            if (!quickSearch && !ItemsLoaded) LoadItems();
            foreach (ObjectBrowserItem item in Items)
            {
                if (item != null) item.Search(searchString, searchResults, quickSearch);
            }
        }

        public virtual void RegisterMetaData(string registerType)
        {
        }

        /// <summary>
        /// Tells this item, then its loaded children, of the new context.
        /// </summary>
        public void ContextChanged(object oldContext, object newContext)
        {
            // The item handles the change before its children, and only children already in Items
            // are told.
            OnContextChanged(oldContext, newContext);
            foreach (ObjectBrowserItem item in Items)
            {
                if (item != null) item.ContextChanged(oldContext, newContext);
            }
        }

        protected virtual void OnContextChanged(object oldContext, object newContext)
        {
        }

        /// <summary>
        /// An item that declares contained types is shown only when one of them is in the filter,
        /// and passes the filter on to its children that declare theirs. Items that declare none
        /// keep their visibility.
        /// </summary>
        public void SetFilter(Type[] filter)
        {
            FilteringChangedEventArgs args = new FilteringChangedEventArgs(filter);
            // For example, ContainedTypes {A, B} with filter {B} gives Matches and the item stays
            // visible, while filter {C} gives NoMatch and hides it. A null or empty filter, or an
            // item without types, matches without touching visibility or children.
            if (filter == null || filter.Length == 0 || ContainedTypes == null || ContainedTypes.Length == 0)
            {
                args.Result = FilterResultTypes.Matches;
            }
            else
            {
                args.Result = FilterResultTypes.NoMatch;
                foreach (Type containedType in ContainedTypes)
                {
                    // The loop does not stop at the first hit, but any hit among the types makes
                    // the result Matches.
                    if (Array.IndexOf(filter, containedType) >= 0) args.Result = FilterResultTypes.Matches;
                }
                IsVisible = args.Result != FilterResultTypes.NoMatch;
                foreach (ObjectBrowserItem item in Items)
                {
                    // Children are filtered even when this item is hidden. Children with no
                    // declared types are skipped and keep their visibility.
                    if (item != null && item.ContainedTypes != null && item.ContainedTypes.Length > 0) item.SetFilter(filter);
                }
            }
            // Raised in both branches, after any visibility change has been made.
            OnFilterChanged(args);
        }

        protected virtual void OnFilterChanged(FilteringChangedEventArgs args)
        {
            if (FilterChanged != null) FilterChanged(this, args);
        }

        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        protected override void Dispose(bool disposing)
        {
            // base.Dispose runs first, and Disposed is raised only for an explicit dispose. After
            // that every handler and reference is cleared, so subscribers and tagged data are no
            // longer held by this item.
            base.Dispose(disposing);
            if (disposing && Disposed != null) Disposed(this, EventArgs.Empty);
            Disposed = null;
            FilterChanged = null;
            VisibilityChanged = null;
            PropertyChanged = null;
            OnItemsRefreshing = null;
            OnItemsRefreshed = null;
            _parent = null;
            _tag = null;
            _containedTypes = null;
        }
    }
}
