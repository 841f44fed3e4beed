using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Sourcecode.WebDesigner.Designer.MVC;

namespace Sourcecode.WebDesigner.Designer
{
    /// <summary>
    /// Make the outcome rules wizard drop down control                                                              
    /// </summary>
    public partial class DropDownListControl : UserControl, IDisposable, IKeyboardReceiver
    {
        #region Private Fields

        DropDownListItemControl _selectedItem;
        IDropdownParent _parent;
        DropDownListItemControl _lastItem;
        bool _isFancy;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="DropDownListControl"/> class.
        /// </summary>
        /// <param name="isFancy">if set to <c>true</c> [is fancy].</param>
        /// <param name="parent">The parent.</param>
        public DropDownListControl(bool isFancy, IDropdownParent parent)
        {
            _parent = parent;
            _isFancy = isFancy;

            // Required to initialize variables
            InitializeComponent();

            // Nothing is selected until the user picks an item or SelectFirst is called; Tag
            // throws while this is null.
            _selectedItem = null;
        }

        #endregion

        #region Public Methods
        /// <summary>
        /// Add an item to the drop down list.
        /// </summary>
        /// <param name="text">The text.</param>
        /// <param name="tag">The tag.</param>
        public void AddItem(string text, object tag)
        {
            // Short overloads default to left alignment and no italics.
            AddItem(text, tag, null, true, false);
        }
        public void AddItem(string text, object tag, bool isItalic)
        {
            AddItem(text, tag, null, true, isItalic);
        }

        /// <summary>
        /// Add an item to the drop down list.
        /// </summary>
        /// <param name="text">The text.</param>
        /// <param name="tag">The tag.</param>
        /// <param name="image">The image.</param>
        public void AddItem(string text, object tag, UserControl image)
        {
            AddItem(text, tag, image, true, false);
        }

        /// <summary>
        /// Add an item to the drop down list.
        /// </summary>
        /// <param name="text">The Text.</param>
        /// <param name="tag">The Tag.</param>
        /// <param name="image">The Image.</param>
        /// <param name="alignLeft">if set to <c>true</c> [align left].</param>
        /// <param name="isItalic">if set to <c>true</c> [is italic].</param>
        public void AddItem(string text, object tag, UserControl image, bool alignLeft, bool isItalic)
        {
            // List items take the fancy flag given to the list's constructor.
            DropDownListItemControl item = new DropDownListItemControl(this, text, image, tag, _isFancy, alignLeft, isItalic);
            
            ItemsStack.Children.Add(item);
            if (image != null)
            {
                // The icon column appears once any item has an image and is never hidden again.
                IconBorder.Visibility = Visibility.Visible;
            }
        }


        #endregion

        #region Internal Methods
        /// <summary>
        /// Call when an item is selected.
        /// </summary>
        /// <param name="outcomeParticipantLineControl">The outcome participant line control.</param>
        internal void OnItemSelected(DropDownListItemControl outcomeParticipantLineControl)
        {
            // The selection is stored before ItemSelected is raised so handlers can read
            // SelectedItem and Tag.
            _selectedItem = outcomeParticipantLineControl;
            if (ItemSelected != null)
            {
                ItemSelected(this, EventArgs.Empty);
            }
        }
        #endregion

        #region Public Events
        /// <summary>
        /// Occurs when [item selected].
        /// </summary>
        public event EventHandler ItemSelected;
        #endregion

        #region Public Properties
        /// <summary>
        /// Gets the tag.
        /// </summary>
        public object Tag
        {
            get { return _selectedItem.Tag; }
        }

        /// <summary>
        /// Gets the selected item.
        /// </summary>
        public DropDownListItemControl SelectedItem
        {
            get { return _selectedItem; }
        }
        #endregion

        #region IDisposable Members

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            // Every child is assumed to be a DropDownListItemControl; any other child would cause
            // a null reference.
            foreach (var item in ItemsStack.Children)
            {
                (item as DropDownListItemControl).Dispose();
            }
        }

        #endregion

        #region Internal Methods
        /// <summary>
        /// Clears the items.
        /// </summary>
        internal void ClearItems()
        {
            // Items are disposed before removal so their icon content and tags are released.
            foreach (var item in ItemsStack.Children)
            {
                (item as DropDownListItemControl).Dispose();
            }
            ItemsStack.Children.Clear();
        }
        /// <summary>
        /// Selects the first.
        /// </summary>
        internal void SelectFirst()
        {
            // Throws if the list is empty.
            _selectedItem = ItemsStack.Children[0] as DropDownListItemControl;
        }

        #region IKeyboardReceiver Members
        /// <summary>
        /// Called when [key down].
        /// </summary>
        /// <param name="key">The key.</param>
        public void OnKeyDown(Key key)
        {
            // Escape cancels the drop-down through whichever of the three known parent types owns
            // it; other parents ignore it.
            if (key == Key.Escape)
            {
                if (_parent is LookInDropDownButton)
                {
                    (_parent as LookInDropDownButton).CancelDropdown();
                }
                else if (_parent is DropDownCombo)
                {
                    (_parent as DropDownCombo).CancelDropdown();
                }
                else if (_parent is NewOutcomeRulesWizardControl)
                {
                    (_parent as NewOutcomeRulesWizardControl).CancelDropdown();
                }
            }
        }
        #endregion

        /// <summary>
        /// Fixes the last fansy item height.
        /// </summary>
        internal void FixLastFansyItemHeight()
        {
            (ItemsStack.Children[ItemsStack.Children.Count - 1] as DropDownListItemControl).FixFansyHeight();
            // Height is 26 per item plus 8; for example, 4 items give 4 * 26 + 8 = 112.
            Height = ItemsStack.Children.Count * 26 + 8;
        }
        #endregion

        #region Internal Methods                                                                       
        /// <summary>
        /// Fixes the last item icon margin.
        /// </summary>
        internal void FixLastItemIconMargin()
        {
            // Applied only once; _lastItem stays set, so items added later never get the
            // adjustment.
            if (ItemsStack.Children.Count > 0 && _lastItem == null)
            {
                _lastItem = ItemsStack.Children[ItemsStack.Children.Count - 1] as DropDownListItemControl;
                _lastItem.FixLastItemIconMargin();
            }
        }
        #endregion

        #region Event Handlers
        void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // With six items or fewer, each item loses one pixel on the right.
            if (ItemsStack.Children.Count <= 6)
            {
                foreach (var item in ItemsStack.Children)
                {
                    DropDownListItemControl child = (DropDownListItemControl)item;
                    child.Margin = new Thickness(child.Margin.Left, child.Margin.Top, child.Margin.Right - 1, child.Margin.Bottom);
                }
            }
        }
        #endregion
    }
}
