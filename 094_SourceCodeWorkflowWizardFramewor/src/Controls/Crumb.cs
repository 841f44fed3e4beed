/*
 * Defines one breadcrumb level: a text button and a dropdown button, with an id, description,
 * drill-down flag and an observable collection of child crumbs. Children are not shown in the
 * strip; the owning BreadCrumb pushes them with AddCrumb. A crumb needs its controller before its
 * buttons are clicked. SetControllerRecursive sets it for a whole subtree, and the Items handler
 * sets it for new children of a crumb that already has one.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Collections.ObjectModel;

namespace SourceCode.Workflow.WizardFramework.Controls
{
    public partial class Crumb
    {
        #region Private Members

        private string _id = string.Empty;
        private string _description = string.Empty;
        private bool _alowDrillDown = true;
        /// <summary>
        /// Child crumbs; each addition passes on the controller and refreshes the controller's
        /// list.
        /// </summary>
        private ObservableCollection<Crumb> _items;
        /// <summary>
        /// Owning BreadCrumb, null until SetControllerRecursive or a parent's Items handler assigns
        /// it.
        /// </summary>
        private BreadCrumb _controller;

        #endregion

        #region CTOR

        public Crumb()
        {
            InitializeComponent();
            _items = new ObservableCollection<Crumb>();
            _items.CollectionChanged += _items_CollectionChanged;
        }

        public Crumb(string id, string text, string description, bool allowDrillDown)
            : this()
        {
            // The text lives only as the button content, and Text and BreadCrumb read it back from
            // there.
            btnCurrentItem.Content = text;
            _id = id;
            _description = description;
            _alowDrillDown = allowDrillDown;
        }

        #endregion

        #region Public

        #region Properties

        public string Text
        {
            get { return (string)btnCurrentItem.Content; }
        }

        public string Id
        {
            get { return _id; }
        }

        public string Description
        {
            get { return _description; }
        }

        public bool AllowDrillDown
        {
            get { return _alowDrillDown; }
            set { _alowDrillDown = value; }
        }

        public string ItemCategoryType { get; set; }

        #endregion

        #endregion

        #region Private Methods

        /// <summary>
        /// Clicking a crumb's own text removes every level after it.
        /// </summary>
        private void btnCurrentItem_Click(object sender, RoutedEventArgs e)
        {
            _controller.RemoveCrumbsFrom(this);
        }

        /// <summary>
        /// New children and their descendants inherit this crumb's controller. The controller's
        /// list is then refilled with this crumb's children even when ExpandedContent is off.
        /// Removals and additions before a controller exists do nothing here.
        /// </summary>
        void _items_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (_controller != null && e.NewItems != null)
            {
                foreach (Crumb item in e.NewItems)
                    item.SetControllerRecursive(_controller);
                _controller.PopulateExpandedContent(this);
            }
        }

        /// <summary>
        /// With the expanded list showing, this only lists the children there. Otherwise it builds
        /// a new popup; picking an entry closes it, cuts the trail back to this crumb and pushes
        /// the picked child.
        /// </summary>
        private void btnDropdown_Click(object sender, RoutedEventArgs e)
        {
            if (_controller.ExpandedContent)
                _controller.PopulateExpandedContent(this);
            else
            {
                Popup popup = new Popup();
                DropdownList dl = new DropdownList(new OnDropdownItemSelectedDelegate((Crumb item) => { 
                        popup.IsOpen = false;
                        _controller.RemoveCrumbsFrom(this);
                        _controller.AddCrumb(item);
                        _controller.UpdateLayout();
                }));
                foreach (Crumb item in _items)
                    dl.lbItems.Items.Add(new ListBoxItem() { Content = item.btnCurrentItem.Content, Tag = item });

                popup.Effect = new DropShadowEffect() { BlurRadius = 1, Color = Colors.Black, Direction = 1, ShadowDepth = 2 };
                popup.MinWidth = 200;
                popup.MinHeight = 50;
                popup.Child = dl;
                popup.PlacementTarget = this;
                popup.Placement = PlacementMode.RelativePoint;
                // Offsets are measured from the crumb's top-left, putting the popup just below it
                // and 40 left of its right edge.
                popup.VerticalOffset = this.ActualHeight;
                popup.HorizontalOffset = this.ActualWidth - 40; 
                popup.PopupAnimation = PopupAnimation.Fade;
                // With StaysOpen false, a click outside the popup closes it.
                popup.StaysOpen = false;
                popup.IsOpen = true;
            }
        }

        #endregion

        #region Internal

        public ObservableCollection<Crumb> Items
        {
            get { return _items; }
        }

        /// <summary>
        /// Assigns the controller to this crumb, then depth-first to every descendant.
        /// </summary>
        public void SetControllerRecursive(BreadCrumb controller)
        {
            _controller = controller;
            foreach (Crumb item in _items)
                item.SetControllerRecursive(controller);
        }

        /// <summary>
        /// Adds in order and returns this crumb so trees can be built by chaining; each add fires
        /// the collection handler.
        /// </summary>
        public Crumb Add(params Crumb[] crumbs)
        {
            foreach (Crumb crumb in crumbs)
                _items.Add(crumb);
            return this;
        }

        #endregion
    }
}
