/*
 * Shows a scrollable list of field rows in the stackObjectControls panel, built from XML field
 * elements, and reads, writes, filters, sorts and validates their values. AddItem builds an
 * ObjectListBoxControl through CreateItem and AddUIItem. Once DelayedLoadingEnabled is on and 25
 * children exist, it instead adds a light PlaceholderItem that keeps the call's arguments.
 * SyncDelayedItems swaps placeholders lying within 50 pixels of the viewport for real rows in the
 * same slot; it runs after filtering, after sorting, and 150 ms after the last scroll-bar
 * movement. Because the panel mixes both kinds of child, every walk over it tests the type first,
 * and a value set on a placeholder is kept on it and replayed through SetValueById once the row is
 * built.
 */
namespace SourceCode.WebDesigner.DesignerPlugin.General.Controls
{
	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Globalization;
	using System.Linq;
	using System.Text;
	using System.Text.RegularExpressions;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Controls.Primitives;
	using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Threading;
    using SourceCode.WebDesigner.DesignerPlugin.General.Expressions;
	using Sourcecode.WebDesigner.Designer;
	using Sourcecode.WebDesigner.Designer.DragDrop;
	using Sourcecode.WebDesigner.Designer.Loaders;
    using SourceCode.WebDesigner.Designer.ObjectModel;
    using System.Xml.Linq;

	public partial class ObjectListBox : UserControl, IDisposable, IDragDrop
	{

        #region Class Members

        private bool _showLoader;
		/// <summary>
		/// Passed to every built row by UpdateCheckboxVisibility and to each new row in AddUIItem.
		/// UpdateTextboxesLayout also reads it to choose the wider row widths used when the
		/// checkbox column is hidden.
		/// </summary>
		private bool _hideCheckbox;
		/// <summary>
		/// Becomes true through AllowOnlyDataFieldsToBeDropped and nothing here sets it back. While
		/// true, CreateItem skips the boolean and date branches, default expression rows refuse
		/// typed input and multiple drops, and OnDragOver accepts only ContextRuleTemplate data
		/// whose resolver is "DataFieldContext".
		/// </summary>
		private bool _allowOnlyDataFieldsToBeDropped;
		/// <summary>
		/// Copied onto each default expression builder at the moment CreateItem builds it, so the
		/// value in force when a row is created is the one that row keeps.
		/// </summary>
		private bool _transverseDropValidation;

        /// <summary>
		/// The default update column width
		/// </summary>
		private double _updateColumn1Width;
		/// <summary>
		/// The default update 2 column wiedth
		/// </summary>
		private double _updateColumn2Width;

		/// <summary>
		/// The name button margin
		/// </summary>
		private double _nameButtonMarginLeft;

		/// <summary>
		/// The disposed state
		/// </summary>
		private bool _isDisposed;

		/// <summary>
		/// Tracks whether a multiline note editor has focus; the GotFocus and LostFocus handlers
		/// that CreateItem attaches to note rows set and clear it.
		/// </summary>
		private bool _multilineFocussed;

        #endregion

        #region Constructor

        /// <summary>
        /// Sets the localised captions, then records the designed widths of both update columns and
        /// the name button's left margin, because UpdateCheckboxVisibility rebuilds them from these
        /// numbers. Scroll-bar hooks wait for ContentScroller.Loaded, since the scroll viewer's
        /// template parts do not exist yet while the constructor runs.
        /// </summary>
        public ObjectListBox()
        {
            this.InitializeComponent();

            this.txtFilter.Watermark = General.Resources.Search;
            this.lblFilterHeader.Text = General.Resources.DefaultFilterFieldSearchHeader;

            this.lblSearch.Text = General.Resources.FilterSearch;
            this.lblShow.Text = General.Resources.FilterShow;

            this.chkAllFields.Content = General.Resources.FilterAllFields;
            this.chkRequiredFields.Content = General.Resources.FilterRequiredFields;

            this.btnName.Content = General.Resources.FilterName;
            this.btnUpdate.Content = General.Resources.FilterUpdateOrFilterHeader;

            // Captured once here; hiding the checkbox later sets both columns to 0, and showing it
            // again restores exactly these stored widths.
            _updateColumn1Width = this.UpdateColumn1.Width.Value;
            _updateColumn2Width = this.UpdateColumn2.Width.Value;
            _nameButtonMarginLeft = this.btnName.Margin.Left;

            // The loader starts hidden and only ShowLoader makes it visible.
            this.loader.Visibility = Visibility.Collapsed;

            // Must exist before the first AddItem, SyncDelayedItems or ClearItems call, all of
            // which use this list.
            _delayedItems = new List<PlaceholderItem>();
            
            this.ContentScroller.Loaded += ContentScroller_Loaded;

        }
        #endregion

        #region Events

        /// <summary>
        /// Raised by Select after SelectedItem has been updated, with this list as the sender and
        /// empty arguments.
        /// </summary>
        public event EventHandler ItemSelected;
        /// <summary>
        /// Re-raises the TextChanged event of every row created through AddUIItem, with this list
        /// as the sender and the row's original event arguments.
        /// </summary>
        public event EventHandler<C1.Silverlight.RichTextBox.C1TextChangedEventArgs> ItemTextChanged;

		#endregion

		#region Implementation of IDragDrop

        #endregion

        #region Implementation of IObjectListBox
       
		/// <summary>
		/// Gets all items.
		/// </summary>
		/// <value>All items.</value>
		public List<IObjectListBoxControl> AllItems
		{
			get
			{
                // A new list is built on each read, so callers get a snapshot. Each child is cast
                // directly to IObjectListBoxControl, so placeholders are included and any child
                // that does not implement the interface makes the cast throw.
                List<IObjectListBoxControl> AllObjects = new List<IObjectListBoxControl>();
				foreach (UIElement uiObject in this.stackObjectControls.Children)
				{
                    AllObjects.Add((IObjectListBoxControl)uiObject);                                  
				}
                return AllObjects;
			}
		}

        public bool IsSelectable { get; set; }

        /// <summary>
        /// Assigned only by Select, which also clears IsSelected on every other built row.
        /// </summary>
        public ObjectListBoxControl SelectedItem { get; internal set; }

        /// <summary>
        /// Gets or sets a value indicating whether [show loader].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [show loader]; otherwise, <c>false</c>.
        /// </value>
		public bool ShowLoader
		{
			get { return _showLoader; }
			set
			{
				// Showing the loader hides the "no fields" label so the two never appear together.
				// Hiding it brings that label back only when the panel has no children.
				_showLoader = value;

				if (_showLoader)
				{
					this.lblNoFields.Visibility = Visibility.Collapsed;

					this.loader.Visibility = Visibility.Visible;
					this.loader.StartAnimation();
				}
				else
				{
					// Counts every child, placeholders included; a list that holds only
					// placeholders therefore does not show the label here.
					if (this.stackObjectControls.Children.Count == 0)
					{
						this.lblNoFields.Visibility = Visibility.Visible;
					}

					this.loader.Visibility = Visibility.Collapsed;
					this.loader.StopAnimation();
				}
			}
		}

		/// <summary>
		/// Gets the info label.
		/// </summary>
		/// <value>The info label.</value>
		public TextBlock NoFields
		{
			// Exposes the label so callers can change its text; ShowLoader, AddUIItem and
			// UpdateTextboxesLayout also switch its visibility.
			get { return this.lblNoFields; }
		}

		#endregion

		#region Public Properties

		/// <summary>
		/// Gets or sets the filter header.
		/// </summary>
		/// <value>The filter header.</value>
		public string FilterHeader
		{
			get { return this.lblFilterHeader.Text; }
			set { this.lblFilterHeader.Text = value; }
		}

	    private bool _showHeader = true;
        public bool ShowHeader
        {
            get
            {
                return _showHeader;
            }
            set
            {
                // Each assignment applies one of two fixed layouts: without the header the row is
                // 34 pixels high and uses ContentPanelStyle5, with it the row is 63 pixels and
                // uses ContentPanelStyle4 and the filter header label is shown.
                _showHeader = value;

                if (!_showHeader)
                {
                    // The style is looked up in this control's own resources; the as-cast gives
                    // null when the key is absent, and assigning null clears the header's style.
                    Style currentStyle = base.Resources["ContentPanelStyle5"] as Style;

                    GridLength gridHeight = new GridLength(34);

                    HeaderRow.Height = gridHeight;
                    ContentHeader.Style = currentStyle;
                    lblFilterHeader.Visibility = Visibility.Collapsed;
                }
                else
                {
                    Style currentStyle = base.Resources["ContentPanelStyle4"] as Style;

                    GridLength gridHeight = new GridLength(63);

                    HeaderRow.Height = gridHeight;
                    ContentHeader.Style = currentStyle;
                    lblFilterHeader.Visibility = Visibility.Visible;
                }

            }


        }

        /// <summary>
		/// Gets or sets the filter header.
		/// </summary>
		/// <value>The filter header.</value>
		public string ActionHeader
		{
            // Reads and writes the same lblFilterHeader text as FilterHeader, so setting either
            // one replaces what the other set.
            get { return this.lblFilterHeader.Text; }
            set { this.lblFilterHeader.Text = value; }
		}

		/// <summary>
		/// Gets or sets a value indicating whether [transverse drop validation].
		/// </summary>
		/// <value>
		/// 	<c>true</c> if [transverse drop validation]; otherwise, <c>false</c>.
		/// </value>
		public bool TransverseDropValidation
		{
			get
			{
				return _transverseDropValidation;
			}
			set
			{
				// Only stored here; CreateItem reads it when it builds each default expression
				// row, so it must be set before the items are added to take effect on them.
				_transverseDropValidation = value;
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether [hide checkbox].
		/// </summary>
		/// <value>
		/// 	<c>true</c> if [hide checkbox]; otherwise, <c>false</c>.
		/// </value>
		public bool HideCheckbox
		{
			get
			{
				return _hideCheckbox;
			}
			set
			{
				// The new value is applied at once to the header columns and to every built row;
				// rows added later receive it in AddUIItem, and placeholders receive it when they
				// are built.
				_hideCheckbox = value;
				UpdateCheckboxVisibility();
			}
		}

		public bool MultilineFocussed
		{
			get { return _multilineFocussed; }
			// Plain flag with no side effects; the focus handlers on note editors keep it current.
			set { _multilineFocussed = value; } 
		}

        public ScrollViewer Scroller
        {
            // The setter only replaces the field; the scroll-bar hooks made at load time stay on
            // the scroll viewer that was current then, while SyncDelayedItems reads offsets from
            // whatever ContentScroller now holds.
            get { return ContentScroller; }
            set { ContentScroller = value; }
        }

        public StackPanel StackPanel 
        {
            // Gives direct access to the children, which may be PlaceholderItem rows as well as
            // ObjectListBoxControl rows.
            get { return this.stackObjectControls; }
        }

        /// <summary>
        /// Read on each AddItem call. Turning it on only affects fields added after the panel
        /// reaches 25 children; turning it off does not build placeholders that already exist.
        /// </summary>
        public bool DelayedLoadingEnabled { get; set; }

        public bool IsDisposed
        {
            get { return _isDisposed; }
        }

        /// <summary>
        /// Debounce timer for scrolling. DoScrollTimer restarts it on each movement and its tick
        /// runs SyncDelayedItems once.
        /// </summary>
        private DispatcherTimer _scrollTimer;
        /// <summary>
        /// Threshold on the panel's child count, placeholders included. With DelayedLoadingEnabled
        /// on and 25 children present, the 26th field and every later one start as placeholders.
        /// </summary>
        private const int MAX_IMMEDIATE_CONTROLS = 25;
        /// <summary>
        /// Pixels added above and below the visible area when SyncDelayedItems decides which
        /// placeholders to build.
        /// </summary>
        private const double VIEWPORT_BUFFER = 50;
        /// <summary>
        /// The scroll viewer's vertical bar, found in its template; it is disabled while
        /// placeholders are being built.
        /// </summary>
        private ScrollBar _verticalScrollBar;

        
        /// <summary>
        /// Returns false while the scroll viewer has no template child yet, so the caller can retry
        /// later. On success it hooks Scroll and ValueChanged, which both lead to DoScrollTimer,
        /// and creates the 150 ms debounce timer in a stopped state.
        /// </summary>
        private bool AttachScrollerValueChangedEvent()
        {
            // A templated control's first visual child is its template root, which is where
            // template parts such as the scroll bar are named.
            FrameworkElement elem = VisualTreeHelper.GetChild(this.ContentScroller, 0) as FrameworkElement;
            if (elem != null)
            {
                // Relies on the template containing a ScrollBar named VerticalScrollBar; the
                // as-cast gives null otherwise and the next line would throw.
                this._verticalScrollBar = elem.FindName("VerticalScrollBar") as ScrollBar;
                this._verticalScrollBar.Scroll += ScrollBar_Scroll;
                this._verticalScrollBar.ValueChanged += this.ScrollBar_ValueChanged;
                _scrollTimer = new DispatcherTimer();
                // With 150 ms and a restart on every movement, SyncDelayedItems runs 150 ms after
                // the last scroll event rather than once per event.
                _scrollTimer.Interval = new TimeSpan(0, 0, 0, 0, 150);
                _scrollTimer.Tick += ScrollTimer_Tick;
                _scrollTimer.Stop();
                return true;
            }
            return false;
        }

        /// <summary>
        /// True only while ScrollBar_Scroll is running; ScrollBar_ValueChanged does not touch the
        /// timer while it is set.
        /// </summary>
        private bool _scrolled = false;

        /// <summary>
        /// Holds every placeholder added since the last ClearItems, in the order added. Entries
        /// stay after their row is built, so SyncDelayedItems uses IndexOf returning -1 to skip the
        /// ones already replaced.
        /// </summary>
        private List<PlaceholderItem> _delayedItems;

        private void ScrollBar_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // ValueChanged fires for every change of the bar's value, including changes that do
            // not come through the Scroll event, so both paths feed the same debounce.
            if (!_scrolled)
            {
                DoScrollTimer();
            }
        }

        /// <summary>
        /// Stopping and restarting resets the countdown, so steady scrolling keeps postponing the
        /// tick until the movement pauses.
        /// </summary>
        private void DoScrollTimer()
        {
            if (!_scrollTimer.IsEnabled)
            {
                _scrollTimer.Start();
            }
            else
            {
                _scrollTimer.Stop();
                _scrollTimer.Start();
            }                
        }

        private void ContentScroller_Loaded(object sender, RoutedEventArgs e)
        {
            // When the template is not ready at load time, a separate timer retries the hook every
            // 250 ms through Timer_Tick.
            if (!AttachScrollerValueChangedEvent())
            {
                DispatcherTimer timer = new DispatcherTimer();
                timer.Interval = new TimeSpan(0, 0, 0, 0, 250);
                timer.Tick += Timer_Tick;
                timer.Start();
            }
        }

        private void ScrollBar_Scroll(object sender, EventArgs e)
        {
            // The flag wraps the call so that a ValueChanged raised during it does not restart the
            // timer a second time.
            this._scrolled = true;
            DoScrollTimer();
            this._scrolled = false;
        }

        private void ScrollTimer_Tick(object sender, EventArgs e)
        {
            // The timer stops itself so that one pause in scrolling causes exactly one sync. The
            // direct cast would throw for a sender of another type; the null check covers only a
            // null sender.
            DispatcherTimer scrollTimerHandle = (DispatcherTimer) sender;
            if (scrollTimerHandle != null)
            {
                scrollTimerHandle.Stop();
            }
            // The bar is disabled while placeholders are swapped, so the offset that
            // SyncDelayedItems read at its start stays valid during the swap.
            this._verticalScrollBar.IsEnabled = false;
            SyncDelayedItems();
            this._verticalScrollBar.IsEnabled = true;
        }

        private void Timer_Tick(object sender, EventArgs e)
        {
            // The retry timer keeps ticking every 250 ms until the hook succeeds and only then
            // stops itself.
            if (AttachScrollerValueChangedEvent())
            {
                DispatcherTimer timerHandle = (DispatcherTimer)sender;
                if (timerHandle != null) timerHandle.Stop();
            }
        }

        /// <summary>
        /// Updates the textboxes layout.
        /// </summary>
        public void UpdateTextboxesLayout()
        {
            // Forces a layout pass first so that ActualHeight values reflect the current children
            // before they are summed.
            if (this.stackObjectControls != null)
            {
                this.stackObjectControls.UpdateLayout();

                // Used when the panel has not been measured and reports a height of 0.
                double listSize = 211;

                if (this.stackObjectControls.ActualHeight != 0)
                    listSize = this.stackObjectControls.ActualHeight;

                double cummulativeSize = 0;

                int itemIndex = 0;
                bool IsFull = false;

                // First pass: adds up the heights of the visible built rows. Placeholders fail the
                // as-cast and are not counted, and a row not yet measured counts with its
                // MinHeight. itemIndex counts the rows that were added in.
                for (int j = 0; j < this.stackObjectControls.Children.Count; j++)
                {
                    if (this.stackObjectControls.Children[j].Visibility == Visibility.Visible)
                    {
                        ObjectListBoxControl objListBoxControl = this.stackObjectControls.Children[j] as ObjectListBoxControl;
                        if (objListBoxControl != null)
                        {
                            objListBoxControl.UpdateLayout();

                            double newSize = 0;

                            if (objListBoxControl.ActualHeight == 0)
                            {
                                newSize = objListBoxControl.MinHeight;
                            }
                            else
                            {
                                newSize = objListBoxControl.ActualHeight;
                            }
                            cummulativeSize = (cummulativeSize + newSize);

                            itemIndex++;
                        }
                    }
                    
                }
                
                // Example: with listSize 211 and rows of 27 pixels, seven rows sum to 189 and the
                // list is not full; eight rows sum to 216, which exceeds 210, so it is full.
                if (cummulativeSize > (listSize - 1))
                {
                    IsFull = true;
                }
                else
                {
                    IsFull = false;
                }

                ObjectListBoxControl newObjListBoxControl = null;
                // Second pass: for each visible built row, places the search highlight and sets
                // the row's fixed width.
                for (int i = 0; i < this.stackObjectControls.Children.Count; i++)
                {
                    if (!(this.stackObjectControls.Children[i] is PlaceholderItem))
                    {
                        newObjListBoxControl = (ObjectListBoxControl)this.stackObjectControls.Children[i];
                        if (newObjListBoxControl.Visibility != Visibility.Collapsed)
                        {
                            // An empty search text hides every highlight.
                            if (this.txtFilter.GetText().Length > 0)
                            {
                                // When the name starts with the search text, the highlight begins
                                // at position 0. Its width is measured by placing the same
                                // leading substring into the hidden lblTitleWidth. This test is
                                // case-sensitive, while the next branch is not.
                                if (newObjListBoxControl.DisplayName.StartsWith(this.txtFilter.GetText()))
                                {
                                    // The name starts with the search text, so it is at least as
                                    // long as the search text.
                                    lblTitleWidth.Text = newObjListBoxControl.DisplayName.Substring(0, this.txtFilter.GetText().Length);
                                    lblTitleWidth.UpdateLayout();
                                    
                                    newObjListBoxControl.SelectionRectangle.Visibility = Visibility.Visible;
                                    newObjListBoxControl.SelectionRectangle.Width = lblTitleWidth.ActualWidth;
                                }
                                else if (newObjListBoxControl.DisplayName.ToLower().IndexOf(this.txtFilter.GetText().ToLower()) > -1)
                                {
                                    // Case-insensitive fallback. Example: name "Due Date", search
                                    // "date": startIndex is 4, the hidden label measures "Date"
                                    // for the rectangle's width, and the row's own label measures
                                    // "Due " for its left margin.
                                    int startIndex = 0;
                                    startIndex = newObjListBoxControl.DisplayName.ToLower().IndexOf(this.txtFilter.GetText().ToLower());

                                    lblTitleWidth.Text = newObjListBoxControl.DisplayName.Substring(startIndex, this.txtFilter.GetText().Length);
                                    lblTitleWidth.UpdateLayout();

                                    newObjListBoxControl.lblStartWidth.Text = newObjListBoxControl.DisplayName.Substring(0, startIndex);
                                    newObjListBoxControl.lblStartWidth.UpdateLayout();

                                    // The prefix width moves the rectangle so it sits under the
                                    // matched text rather than at the start of the name.
                                    newObjListBoxControl.SelectionRectangle.Margin = new Thickness(newObjListBoxControl.lblStartWidth.ActualWidth, 0, 0, 0);
                                    newObjListBoxControl.SelectionRectangle.Width = lblTitleWidth.ActualWidth;
                                    newObjListBoxControl.SelectionRectangle.Visibility = Visibility.Visible;
                                }
                                else
                                {
                                    newObjListBoxControl.SelectionRectangle.Visibility = Visibility.Collapsed;
                                }
                            }
                            else
                            {
                                newObjListBoxControl.SelectionRectangle.Visibility = Visibility.Collapsed;
                            }

                            // Full lists get rows 17 pixels narrower than the others: 271 against
                            // 288 with the toggle button shown, 297 against 314 with the checkbox,
                            // 351 against 368 without it. The date picker's first column follows
                            // the same 17-pixel step, 118 against 135.
                            if (IsFull)
                            {
                                if (newObjListBoxControl.btnToggle.Visibility == Visibility.Visible)
                                {
                                    // Min, Max and Width all get the same value so the row's width
                                    // is fixed regardless of its content.
                                    newObjListBoxControl.grdControl.MaxWidth = 250 + 21;
                                    newObjListBoxControl.grdControl.Width = 250 + 21;
                                    newObjListBoxControl.grdControl.MinWidth = 250 + 21;

                                    // Expects the row's grid to hold at least one child; only a
                                    // date picker in the first slot gets its column narrowed.
                                    if (newObjListBoxControl.grdControl.Children[0] is DateTimePickerControl)
                                    {
                                        ((DateTimePickerControl)newObjListBoxControl.grdControl.Children[0]).layoutRoot.ColumnDefinitions[0].Width = new GridLength(118);
                                    }
                                }
                                else
                                {
                                    // A hidden checkbox column frees space, so the row widens from
                                    // 297 to 351 pixels.
                                    if (!this.HideCheckbox)
                                    {
                                        newObjListBoxControl.grdControl.MaxWidth = 261 + 36;
                                        newObjListBoxControl.grdControl.Width = 261 + 36;
                                        newObjListBoxControl.grdControl.MinWidth = 261 + 36;
                                    }
                                    else
                                    {
                                        newObjListBoxControl.grdControl.MaxWidth = 315 + 36;
                                        newObjListBoxControl.grdControl.Width = 315 + 36;
                                        newObjListBoxControl.grdControl.MinWidth = 315 + 36;
                                    }
                                }
                            }
                            else
                            {
                                // The same layout for a list that is not full, each width 17
                                // pixels wider than in the full case.
                                if (newObjListBoxControl.btnToggle.Visibility == Visibility.Visible)
                                {
                                    newObjListBoxControl.grdControl.MaxWidth = 250 + 38;
                                    newObjListBoxControl.grdControl.Width = 250 + 38;
                                    newObjListBoxControl.grdControl.MinWidth = 250 + 38;

                                    if (newObjListBoxControl.grdControl.Children[0] is DateTimePickerControl)
                                    {
                                        ((DateTimePickerControl)newObjListBoxControl.grdControl.Children[0]).layoutRoot.ColumnDefinitions[0].Width = new GridLength(135);
                                    }
                                }
                                else
                                {
                                    if (!this.HideCheckbox)
                                    {
                                        newObjListBoxControl.grdControl.MaxWidth = 261 + 53;
                                        newObjListBoxControl.grdControl.Width = 261 + 53;
                                        newObjListBoxControl.grdControl.MinWidth = 261 + 53;
                                    }
                                    else
                                    {
                                        newObjListBoxControl.grdControl.MaxWidth = 315 + 53;
                                        newObjListBoxControl.grdControl.Width = 315 + 53;
                                        newObjListBoxControl.grdControl.MinWidth = 315 + 53;
                                    }

                                }
                            }
                        }
                    }
                }

                // itemIndex counts only visible built rows, so the label also appears when every
                // visible child is a placeholder.
                if (itemIndex == 0)
                {
                    this.lblNoFields.Visibility = Visibility.Visible;
                }
                else
                {
                    this.lblNoFields.Visibility = Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// Filters the fields.
        /// </summary>
        /// <param name="resetAll">if set to <c>true</c> [reset all].</param>
        public void FilterFields(bool resetAll)
        {
            // Hides rows whose name does not contain the search text, and, while "required fields"
            // is ticked, every row that is not required. Afterwards it builds any placeholders now
            // in view and relays out the rows.
            var bIsRequiredFields = false;

            // When the checkbox does not exist, no row visibility changes, but the layout update
            // at the end still runs.
            if (this.chkRequiredFields != null)
            {
                bIsRequiredFields = this.chkRequiredFields.IsChecked.Value;
                int objVisibleCount = 0;

                ObjectListBoxControl newObjListBoxControl = null;
                for (int i = 0; i < this.stackObjectControls.Children.Count; i++)
                {
                    var child = (FrameworkElement)this.stackObjectControls.Children[i];
                    var control = (IObjectListBoxControl)child;

                    // With resetAll false, rows already collapsed stay collapsed, so the filter
                    // can only narrow the list; with true, every row is tested again. The handlers
                    // in this control always pass true.
                    if (child.Visibility != Visibility.Collapsed || resetAll)
                    {
                        // Both the search text and the names are upper-cased, so the Contains test
                        // ignores case.
                        var text = this.txtFilter.GetText().ToUpper();
                        string controlDisplayName;
                        bool controlIsRequired;

                        // Placeholders are judged from their stored XML (title and required
                        // attribute), so they filter like built rows without being built.
                        if (child is PlaceholderItem)
                        {
                            var placeholder = (PlaceholderItem)child;
                            controlDisplayName = placeholder.DisplayName.ToUpper();
                            controlIsRequired = placeholder.IsRequired;
                        }
                        else
                        {
                            newObjListBoxControl = (ObjectListBoxControl)this.stackObjectControls.Children[i];
                            // A built row's name is taken from its title's tooltip text rather
                            // than from DisplayName.
                            controlDisplayName = ToolTipService.GetToolTip(newObjListBoxControl.txtTitle).ToString().ToUpper();
                            // A row counts as required only when its required marker exists and is
                            // visible; AddUIItem hides the marker on unticked rows outside the
                            // create wizard.
                            controlIsRequired = newObjListBoxControl.requiredFieldGrid.Children.Count > 0 && 
                                                newObjListBoxControl.requiredFieldGrid.Children[0].Visibility == Visibility.Visible;
                        }

                        // The required test wins over the text test. Example: with "required"
                        // ticked and search "NA", a non-required "Name" is hidden, a required
                        // "Name" is shown and a required "Title" is hidden.
                        if (bIsRequiredFields && !controlIsRequired)
                        {
                            child.Visibility = Visibility.Collapsed;
                        }
                        else if (controlDisplayName.Contains(text))
                        {
                            child.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            child.Visibility = Visibility.Collapsed;
                        }
                    }
                }

                // Hiding and showing rows moves the others up or down, so placeholders that now
                // fall in the viewport are built.
                this.SyncDelayedItems();
            }

            // Widths and the "no fields" label depend on which rows are visible, so the layout is
            // always refreshed at the end.
            this.UpdateTextboxesLayout();
        }

        /// <summary>
        /// Filters the specified filter mode.
        /// </summary>
        /// <param name="filterMode">The filter mode.</param>
        private void Filter(FilterMode filterMode)
        {
			// Sorts by copying the children into a list, clearing the panel and adding them back
			// in the new order; an element must leave its old parent before it can be added again.
			var collection = new List<FrameworkElement>();

			foreach(FrameworkElement element in this.stackObjectControls.Children)
			{
				collection.Add(element);
			}
			this.stackObjectControls.Children.Clear();
			
            switch (filterMode)
            {
                case FilterMode.ASC:

					// String.CompareTo compares using the current culture. List.Sort is not
					// stable, so rows with equal names may change relative order.
					collection.Sort(
                        (FrameworkElement x, FrameworkElement y) =>
                        {
                            string x1 = ((IObjectListBoxControl)x).DisplayName;
                            string y1 = ((IObjectListBoxControl)y).DisplayName;
                            return x1.CompareTo(y1);
                        }
                    );
					
                    break;

                case FilterMode.DESC:

					// Same comparison with the arguments swapped, giving descending order.
					collection.Sort(
							(FrameworkElement x, FrameworkElement y) =>
							{
                                string x1 = ((IObjectListBoxControl)x).DisplayName;
                                string y1 = ((IObjectListBoxControl)y).DisplayName;
								return y1.CompareTo(x1);
							}
						);

                    break;

				case FilterMode.UnSelected:

					// Ticked rows first. For placeholders, "ticked" means a value is waiting to be
					// applied. Within each group, order may change because the sort is not stable.
					collection.Sort(
						(FrameworkElement x, FrameworkElement y) =>
						{
							bool x1 = ((IObjectListBoxControl)x).IsChecked();
							bool y1 = ((IObjectListBoxControl)y).IsChecked();
							if (x1 && !y1) return -1;
							if (!x1 && y1) return 1;
							return 0;
						}
					);

					break;

				case FilterMode.Selected:

					// The reverse of the previous case: unticked rows first, ticked rows last.
					collection.Sort(
						(FrameworkElement x, FrameworkElement y) =>
						{
							bool x1 = ((IObjectListBoxControl)x).IsChecked();
							bool y1 = ((IObjectListBoxControl)y).IsChecked();
							if (x1 && !y1) return 1;
							if (!x1 && y1) return -1;
							return 0;
						}
					);

					break;
            }

			// Re-adding keeps each element's visibility, so rows hidden by the filter stay hidden
			// after sorting.
			foreach (var obj in collection)
			{
				this.stackObjectControls.Children.Add(obj);
			}

            // Reordering moves placeholders to new positions, so any now in view are built.
            this.SyncDelayedItems();
                 
        }

		/// <summary>
		/// Sets the items allowed to be dragged into this list. If you do not set this items may drag into the objectlistbox. This is NOT reversible once set to true
		/// </summary>
		public void AllowOnlyDataFieldsToBeDropped()
		{
			// Takes effect for rows created after this call; rows already built keep their
			// controls and drop settings.
			this._allowOnlyDataFieldsToBeDropped = true;
		}

		/// <summary>
		/// Updates the checkbox visibility.
		/// </summary>
		private void UpdateCheckboxVisibility()
		{
			// Hiding zeroes both update columns and removes the update sort button and its
			// separator. Showing restores the widths recorded by the constructor.
			if (_hideCheckbox)
			{
				this.UpdateColumn1.Width = new GridLength(0);
				this.UpdateColumn2.Width = new GridLength(0);

				// The margin is always derived from the recorded original, not from the current
				// margin. Example: an original left margin of 10 gives 5 when hidden and 15 when
				// shown, so repeated calls do not drift.
				this.btnName.Margin = new Thickness(_nameButtonMarginLeft - 5, this.btnName.Margin.Top, this.btnName.Margin.Right, this.btnName.Margin.Bottom);

				this.btnUpdate.Visibility = Visibility.Collapsed;
				this.UpdateColumnSeparator.Visibility = Visibility.Collapsed;
			}
			else
			{
				this.UpdateColumn1.Width = new GridLength(_updateColumn1Width);
				this.UpdateColumn2.Width = new GridLength(_updateColumn2Width);

				this.btnName.Margin = new Thickness(_nameButtonMarginLeft + 5, this.btnName.Margin.Top, this.btnName.Margin.Right, this.btnName.Margin.Bottom);

				this.btnUpdate.Visibility = Visibility.Visible;
				this.UpdateColumnSeparator.Visibility = Visibility.Visible;
			}

			// The as-cast gives null for a placeholder, which is skipped.
			for(int i = 0; i < this.stackObjectControls.Children.Count; i++)
			{
				ObjectListBoxControl item = this.stackObjectControls.Children[i] as ObjectListBoxControl;

				if (item != null)
					item.UpdateCheckboxVisibility(_hideCheckbox);
			}
		}

		/// <summary>
		/// Looks up the first built row whose ID equals the argument and reads its value according
		/// to the type of its default control. Checked mirrors the row's edit checkbox. When the
		/// row's expression builder is visible, Value is that builder's XML instead of the plain
		/// control value. With no match, or a control type not listed here, an empty
		/// ValueAndChecked is returned.
		/// </summary>
		public ValueAndChecked FindValueByName(string id)
		{
			ValueAndChecked valueAndChecked = new ValueAndChecked();

			for (int i = 0; i < this.stackObjectControls.Children.Count; i++)
			{
				// The as-cast gives null for a placeholder, which is skipped.
				ObjectListBoxControl newObjListBoxControl = this.stackObjectControls.Children[i] as ObjectListBoxControl;

				if (newObjListBoxControl != null && newObjListBoxControl.ID == id)
				{
					// GetDefaultControl is called again on the next lines; the branches below are
					// chosen by the runtime type of what it returns.
					if (newObjListBoxControl.GetDefaultControl() != null)
					{
						object siblingObject = null;
                        
						siblingObject = newObjListBoxControl.GetDefaultControl();

						if (siblingObject is BooleanControl)
						{
							BooleanControl currentObjValue = (BooleanControl)siblingObject;

							if (newObjListBoxControl.chkEdit.IsChecked == true)
							{
								valueAndChecked.Checked = true;
							}
							else
							{
								valueAndChecked.Checked = false;
							}

							// The expression builder replaces the plain control when it is
							// visible, so its XML is returned in place of the control's value.
							if (((WatermarkExpressionBuilder)newObjListBoxControl.GetExpressionControl()).Visibility == Visibility.Visible)
							{
								valueAndChecked.Value = ((WatermarkExpressionBuilder)newObjListBoxControl.GetExpressionControl()).GetXml();
							}
							else
							{
								// A boolean is written with bool.ToString, giving "True" or
								// "False", which Boolean.Parse in SetValueById reads back.
								valueAndChecked.Value = currentObjValue.Value.ToString();
							}

							return valueAndChecked;
						}
						else if (siblingObject is DropDownCombo)
						{
							DropDownCombo currentObjValue = (DropDownCombo)siblingObject;

							if (newObjListBoxControl.chkEdit.IsChecked == true)
							{
								valueAndChecked.Checked = true;
							}
							else
							{
								valueAndChecked.Checked = false;
							}

							if (((WatermarkExpressionBuilder)newObjListBoxControl.GetExpressionControl()).Visibility == Visibility.Visible)
							{
								valueAndChecked.Value = ((WatermarkExpressionBuilder)newObjListBoxControl.GetExpressionControl()).GetXml();
								return valueAndChecked;
							}
							else
							{
								// With no expression and no selection this branch does not return,
								// so the loop moves on; unless a later row has the same ID, the
								// result carries Checked but no Value.
								if (currentObjValue.SelectedItemData != null)
								{
									valueAndChecked.Value = currentObjValue.SelectedItemData.ToString();
									return valueAndChecked;
								}
							}

						}
						else if (siblingObject is DateTimePickerControl)
						{
							if (newObjListBoxControl.chkEdit.IsChecked == true)
							{
								valueAndChecked.Checked = true;
							}
							else
							{
								valueAndChecked.Checked = false;
							}

							DateTimePickerControl currentObjValue = (DateTimePickerControl)siblingObject;

							if (((WatermarkExpressionBuilder)newObjListBoxControl.GetExpressionControl()).Visibility == Visibility.Visible)
							{
								valueAndChecked.Value = ((WatermarkExpressionBuilder)newObjListBoxControl.GetExpressionControl()).GetXml();
							}
							else
							{
								// DateTime.MinValue means no date was chosen, which is reported as
								// an empty string.
								if (currentObjValue.SelectedDate == DateTime.MinValue)
								{
									valueAndChecked.Value = string.Empty;
								}
								else
								{
									// DateTime.ToString uses the current culture, matching the
									// DateTime.TryParse that SetValueById uses to read it back.
									valueAndChecked.Value = currentObjValue.SelectedDate.ToString();
								}
							}

							return valueAndChecked;
						}
						else if (siblingObject is TimePickerControl)
						{
							if (newObjListBoxControl.chkEdit.IsChecked == true)
							{
								valueAndChecked.Checked = true;
							}
							else
							{
								valueAndChecked.Checked = false;
							}

							TimePickerControl currentObjValue = (TimePickerControl)siblingObject;

							if (((WatermarkExpressionBuilder)newObjListBoxControl.GetExpressionControl()).Visibility == Visibility.Visible)
							{
								valueAndChecked.Value = ((WatermarkExpressionBuilder)newObjListBoxControl.GetExpressionControl()).GetXml();
							}
							else
							{
								valueAndChecked.Value = currentObjValue.SelectedTime.ToString();
							}

							return valueAndChecked;
						}
						else if (siblingObject is WatermarkExpressionBuilder)
						{
							// When the default control is itself an expression builder, its XML is
							// the value and no separate expression view is checked.
							if (newObjListBoxControl.chkEdit.IsChecked == true)
							{
								valueAndChecked.Checked = true;
							}
							else
							{
								valueAndChecked.Checked = false;
							}

							WatermarkExpressionBuilder currentObjValue = (WatermarkExpressionBuilder)siblingObject;

							if (!currentObjValue.IsEmpty())
							{
							    valueAndChecked.Value = currentObjValue.GetXml();
							}
							else
							{
								valueAndChecked.Value = string.Empty;
							}
                            
							return valueAndChecked;
						}
						else if (siblingObject is FriendlyUrlControl)
						{
							if (newObjListBoxControl.chkEdit.IsChecked == true)
							{
								valueAndChecked.Checked = true;
							}
							else
							{
								valueAndChecked.Checked = false;
							}

							FriendlyUrlControl currentObjValue = (FriendlyUrlControl)siblingObject;

							// An empty URL gives an empty value even when a description has been
							// entered.
							if (!currentObjValue.txtUrl.IsEmpty())
							{
								valueAndChecked.Value = currentObjValue.GetFriendlyUrl();
							}
							else
							{
								valueAndChecked.Value = string.Empty;
							}

							return valueAndChecked;
						}
						else if (siblingObject is CheckBoxListControl)
						{
							if (newObjListBoxControl.chkEdit.IsChecked == true)
							{
								valueAndChecked.Checked = true;
							}
							else
							{
								valueAndChecked.Checked = false;
							}

							if (((WatermarkExpressionBuilder)newObjListBoxControl.GetExpressionControl()).Visibility == Visibility.Visible)
							{
								valueAndChecked.Value = ((WatermarkExpressionBuilder)newObjListBoxControl.GetExpressionControl()).GetXml();
							}
							else
							{
								CheckBoxListControl currentObjValue = (CheckBoxListControl)siblingObject;

								// The list's selected data is returned as it is, in the list's own
								// text form.
								valueAndChecked.Value = currentObjValue.SelectedItemData;
							}

							return valueAndChecked;
						}
					}
				}
			}
			// Reached when no built row has the ID or the matching row's control type is not one
			// of those handled above.
			return valueAndChecked;
		}

    	/// <summary>
    	/// Writes a value into the row with the given ID, ticks its edit checkbox and switches
    	/// between the plain control and the expression builder according to the value.
    	/// Placeholders with the ID only store the value. The first matching built row of a handled
    	/// type ends the search, except for URL rows, after which scanning continues.
    	/// </summary>
    	public void SetValueById(string id, string value)
		{
			bool IsExpression = false;

			// Any value containing this marker is treated as expression XML and parsed with
			// XElement.Parse, which throws on malformed XML; every other value goes to the plain
			// control. value must not be null, since Contains is called on it.
			if (value.Contains("<Expression Simple=\"True\""))
				IsExpression = true;

    		for (int i = 0; i < this.stackObjectControls.Children.Count; i++)
			{
				UIElement child = this.stackObjectControls.Children[i];

				// A placeholder cannot take the value yet; it is stored and SyncDelayedItems
				// replays it through this method once the row is built. The scan continues, so
				// every placeholder with the ID stores it.
				if (child is PlaceholderItem)
				{
					PlaceholderItem placeholder = (PlaceholderItem)child;

					if (placeholder.ID == id)
					{
						placeholder.ShouldSetValue = true;
						placeholder.ValueToSet = value;
					}
					continue;
				}

				if (!(child is ObjectListBoxControl)) continue;

				ObjectListBoxControl newObjListBoxControl = (ObjectListBoxControl)this.stackObjectControls.Children[i];

				// Only rows whose ID matches exactly are changed; the comparison is
				// case-sensitive.
				if (newObjListBoxControl.ID == id)
				{
					if (newObjListBoxControl.GetDefaultControl() != null)
					{
						object sibilingObject = null;
						
						sibilingObject = newObjListBoxControl.GetDefaultControl();

						if (sibilingObject is BooleanControl)
						{
							BooleanControl currentObjValue = (BooleanControl)sibilingObject;

							// Setting any value also ticks the row's edit checkbox.
							newObjListBoxControl.chkEdit.IsChecked = true;

							// The expression path shows the builder, hides the plain control and
							// stops the row from collapsing on drag leave; the plain path does the
							// reverse.
							if (IsExpression)
							{
								((WatermarkExpressionBuilder)newObjListBoxControl.GetExpressionControl()).SetValue(XElement.Parse(value));

								((WatermarkExpressionBuilder)newObjListBoxControl.GetExpressionControl()).Visibility = Visibility.Visible;

								newObjListBoxControl.btnToggle.ShowExpression = true;
								newObjListBoxControl.CollapseOndragLeave = false;

								currentObjValue.Visibility = Visibility.Collapsed;
							}
							else
							{
								((WatermarkExpressionBuilder)newObjListBoxControl.GetExpressionControl()).Visibility = Visibility.Collapsed;

								currentObjValue.Visibility = Visibility.Visible;
								currentObjValue.Visibility = Visibility.Visible;

								newObjListBoxControl.btnToggle.ShowExpression = false;

								// Boolean.Parse accepts "True" or "false" in any case and throws
								// on anything else, such as "1" or an empty string.
								currentObjValue.Value = Boolean.Parse(value);
							}
							return;
						}
						else if (sibilingObject is CheckBoxListControl)
						{
							CheckBoxListControl currentObjValue = (CheckBoxListControl)sibilingObject;

							newObjListBoxControl.chkEdit.IsChecked = true;

							if (IsExpression)
							{
								((WatermarkExpressionBuilder)newObjListBoxControl.GetExpressionControl()).SetValue(XElement.Parse(value));

								((WatermarkExpressionBuilder)newObjListBoxControl.GetExpressionControl()).Visibility = Visibility.Visible;

								newObjListBoxControl.btnToggle.ShowExpression = true;
								newObjListBoxControl.CollapseOndragLeave = false;

								currentObjValue.Visibility = Visibility.Collapsed;
							}
							else
							{
								((WatermarkExpressionBuilder)newObjListBoxControl.GetExpressionControl()).Visibility = Visibility.Collapsed;
								currentObjValue.Visibility = Visibility.Visible;
								currentObjValue.Visibility = Visibility.Visible;

								newObjListBoxControl.btnToggle.ShowExpression = false;

								// The value is handed to the list as its selected data in the same
								// text form that FindValueByName returns.
								currentObjValue.SelectedItemData = value;
							}
							return;
						}
						else if (sibilingObject is DropDownCombo)
						{
							newObjListBoxControl.chkEdit.IsChecked = true;

							DropDownCombo currentObjValue = (DropDownCombo)sibilingObject;

							if (IsExpression)
							{
								((WatermarkExpressionBuilder)newObjListBoxControl.GetExpressionControl()).SetValue(XElement.Parse(value));

								currentObjValue.Visibility = Visibility.Collapsed;

								((WatermarkExpressionBuilder)newObjListBoxControl.GetExpressionControl()).Visibility = Visibility.Visible;

								newObjListBoxControl.btnToggle.ShowExpression = true;
								newObjListBoxControl.CollapseOndragLeave = false;
							}
							else
							{
								((WatermarkExpressionBuilder)newObjListBoxControl.GetExpressionControl()).Visibility = Visibility.Collapsed;
								currentObjValue.Visibility = Visibility.Visible;
								currentObjValue.SelectedItemData = value;
								currentObjValue.Select();

								newObjListBoxControl.btnToggle.ShowExpression = false;
							}
							return;
						}
						else if (sibilingObject is DateTimePickerControl)
						{
							newObjListBoxControl.chkEdit.IsChecked = true;

							DateTimePickerControl currentObjValue = (DateTimePickerControl)sibilingObject;

							if (IsExpression)
							{
								((WatermarkExpressionBuilder)newObjListBoxControl.GetExpressionControl()).SetValue(XElement.Parse(value));

								currentObjValue.Visibility = Visibility.Collapsed;

								((WatermarkExpressionBuilder)newObjListBoxControl.GetExpressionControl()).Visibility = Visibility.Visible;

								newObjListBoxControl.btnToggle.ShowExpression = true;
								newObjListBoxControl.CollapseOndragLeave = false;
							}
							else
							{
								((WatermarkExpressionBuilder)newObjListBoxControl.GetExpressionControl()).Visibility = Visibility.Collapsed;

								currentObjValue.Visibility = Visibility.Visible;

								DateTime newValue;
								// A date that fails to parse leaves the picker's previous date
								// unchanged.
								if (DateTime.TryParse(value, out newValue))
								{
									currentObjValue.SelectedDate = newValue;
								}

								newObjListBoxControl.btnToggle.ShowExpression = false;
							}
							return;
						}
						else if (sibilingObject is TimePickerControl)
						{
							newObjListBoxControl.chkEdit.IsChecked = true;

							TimePickerControl currentObjValue = (TimePickerControl)sibilingObject;

							if (IsExpression)
							{
								((WatermarkExpressionBuilder)newObjListBoxControl.GetExpressionControl()).SetValue(XElement.Parse(value));

								currentObjValue.Visibility = Visibility.Collapsed;

								((WatermarkExpressionBuilder)newObjListBoxControl.GetExpressionControl()).Visibility = Visibility.Visible;

								newObjListBoxControl.btnToggle.ShowExpression = true;
								newObjListBoxControl.CollapseOndragLeave = false;
							}
							else
							{
								((WatermarkExpressionBuilder)newObjListBoxControl.GetExpressionControl()).Visibility = Visibility.Collapsed;

								currentObjValue.Visibility = Visibility.Visible;
								// The time picker takes the text as it is, without parsing here.
								currentObjValue.SelectedTime = value;

								newObjListBoxControl.btnToggle.ShowExpression = false;
							}
							return;
						}
						else if (sibilingObject is WatermarkExpressionBuilder)
						{
							newObjListBoxControl.chkEdit.IsChecked = true;

							WatermarkExpressionBuilder currentObjValue = (WatermarkExpressionBuilder)sibilingObject;
							// The builder is emptied first, so an empty value leaves it empty and
							// a new value never mixes with an old one.
							currentObjValue.SetValue(string.Empty);

							if (value != string.Empty)
							{
								if (IsExpression)

									currentObjValue.SetValue(XElement.Parse(value));
								else
									currentObjValue.SetValue(value);
							}

							// For a builder row the toggle always shows the expression state,
							// whatever kind of value was set.
							newObjListBoxControl.btnToggle.ShowExpression = true;
							return;
						}

						else if (sibilingObject is FriendlyUrlControl)
						{
							newObjListBoxControl.chkEdit.IsChecked = true;
							FriendlyUrlControl urlControl = (FriendlyUrlControl)sibilingObject;

							// A URL value is an XML document; an empty value leaves the control's
							// current data in place. XDocument.Parse throws on malformed input.
							if (!string.IsNullOrEmpty(value))
							{
								urlControl.Datasource = XDocument.Parse(value);
								urlControl.Databind();
							}
							// This branch has no return, so the loop keeps checking later rows.
							newObjListBoxControl.btnToggle.ShowExpression = false;
						}
					}
				}
			}
		}

		/// <summary>
		/// Is it a number check
		/// </summary>
		/// <param name="value">The value.</param>
		/// <returns></returns>
		private bool IsNumeric(string value)
		{
			// Matches an optional minus sign, one or more digits and an optional fraction of at
			// least one digit, with a dot as the separator regardless of culture. Example: "12"
			// and "-3.50" match; "1e5", ".5", "+1" and "1,000" do not.
			Regex numericExpression = new Regex(@"^-?\d+(\.\d+)?$");
			Match match = numericExpression.Match(value);

			return match.Success;
		}

		/// <summary>
		/// Validates the fields.
		/// </summary>
		/// <param name="Checkable">if set to <c>true</c> [checkable].</param>
		/// <returns></returns>
		public string ValidateFields(bool Checkable = false)
		{
			// Collects one line per problem, each ending in a newline; an empty result means every
			// checked row passed.
			StringBuilder messages = new StringBuilder();
            
			// With Checkable false every built row is validated; with Checkable true only built
			// rows whose edit checkbox is ticked. Placeholders never reach the checks below.
			bool checkValidation = false;

			// Check Required Fields
			for (int i = 0; i < this.stackObjectControls.Children.Count; i++)
			{
				// The type is checked before the cast, so placeholders are never cast here.
				if ((this.stackObjectControls.Children[i] is ObjectListBoxControl && ((ObjectListBoxControl)this.stackObjectControls.Children[i]).chkEdit.IsChecked == true && Checkable) || !Checkable)
				{
					checkValidation = true;
				}
				else
				{
					checkValidation = false;
				}

				if (checkValidation && this.stackObjectControls.Children[i] is ObjectListBoxControl)
				{
					// The type and length checks apply only to non-empty expression builders whose
					// expression is plain text: a Text element and no ExpressionField.
					if (((ObjectListBoxControl)this.stackObjectControls.Children[i]).GetDefaultControl() is WatermarkExpressionBuilder)
					{
						// Tag holds the lower-cased Type or DotNetType text that CreateItem stores
						// on expression-builder rows.
						string dataType = ((ObjectListBoxControl)this.stackObjectControls.Children[i]).Tag.ToString();
						int maxLength = ((ObjectListBoxControl)this.stackObjectControls.Children[i]).MaxLength;

						if (!((WatermarkExpressionBuilder)((ObjectListBoxControl)this.stackObjectControls.Children[i]).GetDefaultControl()).IsEmpty())
						{
							XDocument doc = XDocument.Parse(((WatermarkExpressionBuilder)((ObjectListBoxControl)this.stackObjectControls.Children[i]).GetDefaultControl()).GetXml());
							if (doc.Element("Expression").Element("ExpressionField") == null && doc.Element("Expression").Element("Text") != null)
							{
								// The text is lower-cased before parsing and before the length
								// check.
								var text = MainApplication.SelectSingleNode(doc.Root, "Expression/Text").Value.ToLower();
								bool badValue = false;

								// Types not listed get no type check. Example: Tag "system.int32"
								// with text "12a" fails int.TryParse and adds the numeric-field
								// message; "number" and "currency" use the culture-free IsNumeric
								// pattern.
								switch (dataType)
								{
									case "system.decimal":
										decimal parsedDecimal;
										badValue = !decimal.TryParse(text, out parsedDecimal);
										break;

									case "system.double":
										double parsedDouble;
										badValue = !double.TryParse(text, out parsedDouble);
										break;

									case "system.int64":
										long parsedLong;
										badValue = !long.TryParse(text, out parsedLong);
										break;

									case "system.int32":
										int parsedInt;
										badValue = !int.TryParse(text, out parsedInt);
										break;

									case "system.datetime":
										DateTime parsedDatetime;
										badValue = !DateTime.TryParse(text, out parsedDatetime);
										break;

									case "number":
									case "currency":
										badValue = !IsNumeric(text);
										break;
								}

								if (badValue)
								{
									messages.Append(General.Resources.MessageValidateNumericField.Replace("{0}", ((ObjectListBoxControl)this.stackObjectControls.Children[i]).txtTitle.Text) + Environment.NewLine);
								}

								// A MaxLength of 0 means no limit. Example: MaxLength 10 and the
								// text "hello world" (11 characters) add the max-length message.
								if (maxLength > 0 && text.Length > maxLength)
								{
									messages.Append(string.Format(General.Resources.MessageValidateMaxLength, maxLength, ((ObjectListBoxControl)this.stackObjectControls.Children[i]).txtTitle.Text) + Environment.NewLine);
								}
							}
						}
					}

					// Check for Required Fields
					if (((ObjectListBoxControl)this.stackObjectControls.Children[i]).requiredFieldGrid.Children.Count > 0)
					{
						// A row counts as required here when its required grid has any child,
						// whether the marker is visible or not; each control type then has its own
						// emptiness rule.
						if (((ObjectListBoxControl)this.stackObjectControls.Children[i]).GetDefaultControl() is DateTimePickerControl)
						{
							// && binds tighter than ||: the message is added when the date picker
							// is visible with no date, or when the expression builder is visible
							// and empty.
							if (((DateTimePickerControl)((ObjectListBoxControl)this.stackObjectControls.Children[i]).GetDefaultControl()).SelectedDate == DateTime.MinValue && ((DateTimePickerControl)((ObjectListBoxControl)this.stackObjectControls.Children[i]).GetDefaultControl()).Visibility == Visibility.Visible || ((WatermarkExpressionBuilder)((ObjectListBoxControl)this.stackObjectControls.Children[i]).GetExpressionControl()).IsEmpty() && ((WatermarkExpressionBuilder)((ObjectListBoxControl)this.stackObjectControls.Children[i]).GetExpressionControl()).Visibility == Visibility.Visible)
							{
								messages.Append(General.Resources.MessageRequiredField.Replace("{0}", ((ObjectListBoxControl)this.stackObjectControls.Children[i]).txtTitle.Text) + Environment.NewLine);
							}
						}

						if (((ObjectListBoxControl)this.stackObjectControls.Children[i]).GetDefaultControl() is FriendlyUrlControl)
						{
							// A required URL needs both the address and the description.
							if (((FriendlyUrlControl)((ObjectListBoxControl)this.stackObjectControls.Children[i]).GetDefaultControl()).txtUrl.IsEmpty() ||
								((FriendlyUrlControl)((ObjectListBoxControl)this.stackObjectControls.Children[i]).GetDefaultControl()).txtDescription.IsEmpty())
							{
								messages.Append(General.Resources.MessageRequiredField.Replace("{0}", ((ObjectListBoxControl)this.stackObjectControls.Children[i]).txtTitle.Text) + Environment.NewLine);
							}
						}

						if (((ObjectListBoxControl)this.stackObjectControls.Children[i]).GetDefaultControl() is WatermarkExpressionBuilder)
						{
							if (((WatermarkExpressionBuilder)((ObjectListBoxControl)this.stackObjectControls.Children[i]).GetDefaultControl()).IsEmpty())
							{
								messages.Append(General.Resources.MessageRequiredField.Replace("{0}", ((ObjectListBoxControl)this.stackObjectControls.Children[i]).txtTitle.Text) + Environment.NewLine);
							}
						}

						if (((ObjectListBoxControl)this.stackObjectControls.Children[i]).GetDefaultControl() is DropDownCombo)
						{
							var expressionControl = (WatermarkExpressionBuilder)((ObjectListBoxControl)this.stackObjectControls.Children[i]).GetExpressionControl();
							var dropDownCombo = (DropDownCombo)((ObjectListBoxControl)this.stackObjectControls.Children[i]).GetDefaultControl();
							// A visible combo with nothing chosen (the "please select" entry
							// carries null data) or a visible empty expression counts as missing.
							if (dropDownCombo.SelectedItemData == null && dropDownCombo.Visibility == Visibility.Visible ||
								expressionControl.IsEmpty() && expressionControl.Visibility == Visibility.Visible)
							{
								messages.Append(General.Resources.MessageRequiredField.Replace("{0}", ((ObjectListBoxControl)this.stackObjectControls.Children[i]).txtTitle.Text) + Environment.NewLine);
							}
						}

						if (((ObjectListBoxControl)this.stackObjectControls.Children[i]).GetDefaultControl() is CheckBoxListControl)
						{
							var expressionControl = (WatermarkExpressionBuilder)((ObjectListBoxControl)this.stackObjectControls.Children[i]).GetExpressionControl();
							var checkBoxListControlControl = (CheckBoxListControl)((ObjectListBoxControl)this.stackObjectControls.Children[i]).GetDefaultControl();
							// The check-box list reports no selection as an empty string.
							if (checkBoxListControlControl.SelectedItemData == "" && checkBoxListControlControl.Visibility == Visibility.Visible ||
								expressionControl.IsEmpty() && expressionControl.Visibility == Visibility.Visible)
							{
								messages.Append(General.Resources.MessageRequiredField.Replace("{0}", ((ObjectListBoxControl)this.stackObjectControls.Children[i]).txtTitle.Text) + Environment.NewLine);
							}
						}

						// A required boolean is checked only while its text box is shown, and then
						// only its expression builder must be non-empty.
						if (((ObjectListBoxControl)this.stackObjectControls.Children[i]).GetDefaultControl() is BooleanControl && ((ObjectListBoxControl)this.stackObjectControls.Children[i]).TextBoxShown && ((WatermarkExpressionBuilder)((ObjectListBoxControl)this.stackObjectControls.Children[i]).GetExpressionControl()).IsEmpty())
						{
							messages.Append(General.Resources.MessageRequiredField.Replace("{0}", ((ObjectListBoxControl)this.stackObjectControls.Children[i]).txtTitle.Text) + Environment.NewLine);
						}
					}
					else
					{
						// Non-required rows are checked only for partly or wrongly filled values.
						string displayName = ((ObjectListBoxControl)this.stackObjectControls.Children[i]).txtTitle.Text;
						bool chkBox = ((ObjectListBoxControl)this.stackObjectControls.Children[i]).chkEdit.IsChecked.Value;

						if (((ObjectListBoxControl)this.stackObjectControls.Children[i]).GetDefaultControl() is DateTimePickerControl)
						{
							DateTimePickerControl defaultControl = (DateTimePickerControl)((ObjectListBoxControl)this.stackObjectControls.Children[i]).GetDefaultControl();
							var expressionControl = (WatermarkExpressionBuilder)((ObjectListBoxControl)this.stackObjectControls.Children[i]).GetExpressionControl();

							// Only a date the user changed and then left empty is reported.
							if (defaultControl.DateChanged() && defaultControl.SelectedDate == DateTime.MinValue && defaultControl.Visibility == Visibility.Visible)
							{
								// Unlike the other messages, the display name, a full stop and the
								// newline are all put into the {0} slot.
								messages.Append(General.Resources.MessageValidateDateField.Replace("{0}", displayName + "." + Environment.NewLine));
							}
						}

						if (((ObjectListBoxControl)this.stackObjectControls.Children[i]).GetDefaultControl() is DropDownCombo)
						{
							DropDownCombo defaultControl = (DropDownCombo)((ObjectListBoxControl)this.stackObjectControls.Children[i]).GetDefaultControl();
							var expressionControl = (WatermarkExpressionBuilder)((ObjectListBoxControl)this.stackObjectControls.Children[i]).GetExpressionControl();

							// A ticked combo row with no selection and no expression is reported
							// even though the field is not required.
							if (defaultControl.SelectedItemData == null && expressionControl.Visibility == Visibility.Collapsed && chkBox)
							{
								messages.Append(General.Resources.MessageRequiredField.Replace("{0}", displayName) + Environment.NewLine);
							}
						}

						if (((ObjectListBoxControl)this.stackObjectControls.Children[i]).GetDefaultControl() is FriendlyUrlControl)
						{
							// Once either part of a URL is filled, the description is always
							// needed and the address is needed while the control is visible.
							if (!((FriendlyUrlControl)((ObjectListBoxControl)this.stackObjectControls.Children[i]).GetDefaultControl()).txtUrl.IsEmpty() ||
								!((FriendlyUrlControl)((ObjectListBoxControl)this.stackObjectControls.Children[i]).GetDefaultControl()).txtDescription.IsEmpty())
							{
								if (((FriendlyUrlControl)((ObjectListBoxControl)this.stackObjectControls.Children[i]).GetDefaultControl()).txtUrl.IsEmpty() && ((FriendlyUrlControl)((ObjectListBoxControl)this.stackObjectControls.Children[i]).GetDefaultControl()).Visibility == Visibility.Visible ||
									((FriendlyUrlControl)((ObjectListBoxControl)this.stackObjectControls.Children[i]).GetDefaultControl()).txtDescription.IsEmpty())
								{
									messages.Append(General.Resources.MessageRequiredField.Replace("{0}", ((ObjectListBoxControl)this.stackObjectControls.Children[i]).txtTitle.Text) + Environment.NewLine);
								}
							}
						}
					}
				}
			}
		    
			return messages.ToString();
		}

        /// <summary>
        /// Determines whether the specified val is numeric.
        /// </summary>
        /// <param name="val">The val.</param>
        /// <param name="NumberStyle">The number style.</param>
        /// <returns>
        ///     <c>true</c> if the specified val is numeric; otherwise, <c>false</c>.
        /// </returns>
        public bool isNumeric(string val, NumberStyles NumberStyle)
        {
            double result;

            // Unlike IsNumeric, this parse follows the given NumberStyles and the current
            // culture's separators, so the same text can pass or fail depending on the culture.
            return Double.TryParse(val, NumberStyle, CultureInfo.CurrentCulture, out result);
        }

        #endregion

        #region Implementation of IDisposable

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            // The flag is set first so IsDisposed already reads true while rows are being
            // disposed. Only built rows are disposed; placeholders are just removed with the rest.
            this._isDisposed = true;
            for (int i = 0; i < this.stackObjectControls.Children.Count; i++)
            {
                if (this.stackObjectControls.Children[i] is ObjectListBoxControl)
                {
                    ((ObjectListBoxControl)this.stackObjectControls.Children[i]).Dispose();
                }
            }
            // Clearing the panel leaves _delayedItems untouched here, unlike ClearItems.
            this.stackObjectControls.Children.Clear();
        }

        /// <summary>
        /// Clears the items.
        /// </summary>
        public void ClearItems()
        {
            // Empties the list for reuse: built rows are disposed, and both the panel and the
            // placeholder list are cleared so later syncs cannot find stale placeholders.
            // IsDisposed stays false.
            foreach (var child in this.stackObjectControls.Children)
            {
                if (child is ObjectListBoxControl)
                {
                    ((ObjectListBoxControl)child).Dispose();
                }
            }
            this.stackObjectControls.Children.Clear();
            // Without this, SyncDelayedItems would keep looping over placeholders that are no
            // longer in the panel.
            this._delayedItems.Clear();
        }

        /// <summary>
        /// Sets the drag panel.
        /// </summary>
        /// <param name="dragPanel">The drag panel.</param>
        public void SetDragPanel(Panel dragPanel)
        {
        }

        /// <summary>
        /// Gets the <see cref="SourceCode.WebDesigner.DesignerPlugin.General.Controls.ObjectListBoxControl"/> at the specified index.
        /// </summary>
        /// <value></value>
        public ObjectListBoxControl Items(int index)
        {
            // An index outside the children throws ArgumentOutOfRangeException; a placeholder at
            // the index gives null.
            if (this.stackObjectControls.Children[index] != null && this.stackObjectControls.Children[index] is ObjectListBoxControl)
                return (ObjectListBoxControl)this.stackObjectControls.Children[index];
            else
                return null;
        }

        /// <summary>
        /// Counts this instance.
        /// </summary>
        public int Count()
        {
            // Counts every child, placeholders included, so it can differ from the number of built
            // rows.
            return this.stackObjectControls.Children.Count();
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Populates the controls.
        /// </summary>
        /// <param name="el">The el.</param>
        public void PopulateControls(XElement el)
        {
            // Each child element needs an id attribute and a Value child, otherwise a
            // NullReferenceException is thrown. XElement.Value returns only text, so an expression
            // must be stored as escaped text inside Value for SetValueById to recognise it.
            foreach (XElement xe in el.Elements())
            {
                SetValueById(xe.Attribute("id").Value.ToString(), xe.Element("Value").Value.ToString());
            }
        }

        /// <summary>
        /// Populates the controls.
        /// </summary>
        /// <param name="el">The el.</param>
        /// <param name="UseNameForId">if set to <c>true</c> [use name for id].</param>
        public void PopulateControls(XElement el, bool UseNameForId)
        {
            // With UseNameForId, only Property children are read and their Name element supplies
            // the ID; otherwise this behaves like the one-argument overload.
            if (UseNameForId)
            {

                foreach (XElement xe in el.Elements("Property"))
                {
                    SetValueById(xe.Element("Name").Value.ToString(), xe.Element("Value").Value.ToString());
                }
            }
            else
            {
                foreach (XElement xe in el.Elements())
                {
                    SetValueById(xe.Attribute("id").Value.ToString(), xe.Element("Value").Value.ToString());
                }
            }
        }

		/// <summary>
		/// Populates the controls.
		/// </summary>
		/// <param name="el">The el.</param>
		/// <param name="UseNameForId">if set to <c>true</c> [use name for id].</param>
		/// <param name="UseInternalName">if set to <c>true</c> [use internal name].</param>
		public void PopulateControls(XElement el, bool UseNameForId, bool UseInternalName)
		{
            // UseInternalName takes precedence over UseNameForId; the internalName attribute then
            // supplies the ID.
            if (UseInternalName)
            {
                foreach (XElement xe in el.Elements())
                {
                    SetValueById(xe.Attribute("internalName").Value.ToString(), xe.Element("Value").Value.ToString());
                }
            }
            else if (UseNameForId)
            {
                foreach (XElement xe in el.Elements("Property"))
                {
                    SetValueById(xe.Element("Name").Value.ToString(), xe.Element("Value").Value.ToString());
                }
            }
            else
            {
                foreach (XElement xe in el.Elements())
                {
                    SetValueById(xe.Attribute("id").Value.ToString(), xe.Element("Value").Value.ToString());
                }
            }
		}

		/// <summary>
		/// Populates the SP metadata filters.
		/// </summary>
		/// <param name="el">The el.</param>
		public void PopulateSPMetadataFilters(XElement el)
		{
			// Each outer Property holds inner Property elements with Name and Value children.
			// Single throws unless exactly one inner Property is named "InternalName" and exactly
			// one is named "Value"; their Value texts become the ID and the value.
			foreach (XElement xe in el.Elements("Property"))
			{
				SetValueById(xe.Elements("Property").Single(x => x.Element("Name").Value == "InternalName").Element("Value").Value,
							 xe.Elements("Property").Single(x => x.Element("Name").Value == "Value").Element("Value").Value);
			}
		}

		/// <summary>
		/// Adds the item.
		/// </summary>
		/// <param name="el">The el.</param>
		/// <param name="populateWithDefaultValues">if set to <c>true</c> [populate with default values].</param>
		/// <param name="isCreate">if set to <c>true</c> [is create].</param>
		public void AddItem(XElement el, bool populateWithDefaultValues, bool isCreate)
		{
            // Plain fields: IsCrmFields is false.
            AddItem(el, populateWithDefaultValues, isCreate, false);
        }


		/// <summary>
		/// Adds the item.
		/// </summary>
		/// <param name="el">The el.</param>
		/// <param name="populateWithDefaultValues">if set to <c>true</c> [populate with default values].</param>
		/// <param name="isCreate">if set to <c>true</c> [is create].</param>
		/// <param name="IsCrmFields">if set to <c>true</c> [is CRM fields].</param>
        public void AddItem(XElement el, bool populateWithDefaultValues, bool isCreate, bool IsCrmFields)
        {
            // The ID comes from the first attribute whose local name is "id", so a namespaced id
            // attribute also matches; a missing one throws a NullReferenceException on .Value.
            // Required markers are honoured.
            AddItem(el, populateWithDefaultValues, isCreate, IsCrmFields, el.Attributes().FirstOrDefault(a => a.Name.LocalName == "id").Value.ToString(), false);
        }

		/// <summary>
		/// Adds the item.
		/// </summary>
		/// <param name="el">The el.</param>
		/// <param name="populateWithDefaultValues">if set to <c>true</c> [populate with default values].</param>
		/// <param name="isCreate">if set to <c>true</c> [is create].</param>
		/// <param name="IsCrmFields">if set to <c>true</c> [is CRM fields].</param>
		/// <param name="useInternalName">if set to <c>true</c> [use internal name].</param>
		public void AddItem(XElement el, bool populateWithDefaultValues, bool isCreate, bool IsCrmFields, bool useInternalName)
		{
			// Keying rows by internalName also passes ignoreRequired as true, so such rows are
			// never marked required.
			if (useInternalName)
            {
				AddItem(el, populateWithDefaultValues, isCreate, IsCrmFields, el.Attributes().FirstOrDefault(a => a.Name.LocalName == "internalName").Value.ToString(), true);
			}
			else
            {
				AddItem(el, populateWithDefaultValues, isCreate, IsCrmFields, el.Attributes().FirstOrDefault(a => a.Name.LocalName == "id").Value.ToString(), false);
			}
		}

        /// <summary>
        /// Adds the UI item.
        /// </summary>
        /// <param name="displayName">The display name.</param>
        /// <param name="obj">The obj.</param>
        /// <param name="id">The id.</param>
        /// <param name="type">The type.</param>
        /// <param name="CreateWiz">if set to <c>true</c> [create wiz].</param>
        /// <param name="crmType">Type of the CRM.</param>
        /// <param name="internalName">Name of the internal.</param>
        /// <param name="required">The required.</param>
        /// <param name="populateWithDefaultValues">if set to <c>true</c> [populate with default values].</param>
        /// <returns></returns>
        public ObjectListBoxControl AddUIItem(string displayName, UIElement obj, string id, string type, bool CreateWiz, string crmType, string internalName, string required, bool populateWithDefaultValues, int index = -1)
        {
            // Wraps the given editor in a new row, applies the current checkbox setting, adds the
            // required marker when required is "true", and appends the row or inserts it at index.
            // Returns the row so CreateItem can set Tag and MaxLength on it.
            ObjectListBoxControl newControl = new ObjectListBoxControl(displayName, obj, id, type, CreateWiz, crmType, internalName, populateWithDefaultValues, required);
            newControl.UpdateCheckboxVisibility(this._hideCheckbox);
            
            newControl.ID = id;
            
            lblNoFields.Visibility = Visibility.Collapsed;

            // Compared with lower-case "true"; CreateItem lower-cases the attribute first, and
            // "false" is passed when required is being ignored.
            if (required == "true")
            {
                newControl.requiredFieldGrid.Children.Add(new RequiredField());
                newControl.requiredFieldGrid.Children[0].Visibility = Visibility.Visible;

                // In the create wizard a required field is ticked and its checkbox locked, so it
                // cannot be left out.
                if (CreateWiz)
                {
                    newControl.chkEdit.IsChecked = true;
                    newControl.chkEdit.IsEnabled = false;
                }

                // Outside the wizard the marker is hidden while the field is unticked, which also
                // keeps FilterFields from treating it as required.
                if (!CreateWiz)
                {
                    if (newControl.chkEdit.IsChecked.Value == false)
                    {
                        newControl.requiredFieldGrid.Children[0].Visibility = Visibility.Collapsed;
                    }
                }
            }

            // Every row built here feeds ItemTextChanged.
            newControl.TextChanged += objListboxControl_TextChanged;

            // -1 appends; SyncDelayedItems passes the index the placeholder held, so the built row
            // takes the same position.
            if (index < 0)
            {
                this.stackObjectControls.Children.Add(newControl);
            }
            else
            {
                this.stackObjectControls.Children.Insert(index, newControl);
            }
            

            return newControl;
        }

        private void objListboxControl_TextChanged(object sender, C1.Silverlight.RichTextBox.C1TextChangedEventArgs e)
        {
            // The event is raised only when something is subscribed, with this list as the sender.
            if (this.ItemTextChanged != null)
            {
                this.ItemTextChanged.Invoke(this, e);
            }
        }

        /// <summary>
        /// A light row kept in the panel until its field is built. Its fixed height lets
        /// SyncDelayedItems compute positions without building anything, and it implements
        /// IObjectListBoxControl so sorting, filtering and AllItems treat it like a row.
        /// </summary>
        private class PlaceholderItem : UserControl, IObjectListBoxControl
        {
            /// <summary>
            /// Fixed row heights: 27 pixels by default and 72 for note fields; CreateItem also
            /// gives the note editor NOTE_HEIGHT.
            /// </summary>
            internal const double DEFAULT_HEIGHT = 27;
            internal const double NOTE_HEIGHT = 72;

            public PlaceholderItem(string text, string dataType)
            {
                this.Initialize(text, dataType);
            }

            /// <summary>
            /// Builds a half-transparent grid of three columns (64 pixels, 154 pixels, rest)
            /// holding an unwired checkbox, the field title and a "Loading..." label.
            /// </summary>
            private void Initialize(string text, string dataType)
            {
                if (dataType == "note")
                {
                    this.Height = NOTE_HEIGHT;
                }
                else
                {
                    this.Height = DEFAULT_HEIGHT;
                }

                Grid grid = new Grid();
                grid.Opacity = .5;

                ColumnDefinition colDef = new ColumnDefinition();
                colDef.Width = new GridLength(64, GridUnitType.Pixel);
                grid.ColumnDefinitions.Add(colDef);
                colDef = new ColumnDefinition();
                colDef.Width = new GridLength(154, GridUnitType.Pixel);
                grid.ColumnDefinitions.Add(colDef);
                colDef = new ColumnDefinition();
                colDef.Width = new GridLength(1, GridUnitType.Star);
                grid.ColumnDefinitions.Add(colDef);

                CheckBox checkBox = new CheckBox();
                checkBox.Style = Application.Current.Resources["BlackPointCheckBox"] as Style;
                checkBox.HorizontalAlignment = HorizontalAlignment.Center;
                checkBox.VerticalAlignment = VerticalAlignment.Top;
                checkBox.Margin = new Thickness(25, 4, 0, 0);
                grid.Children.Add(checkBox);

                TextBlock label = new TextBlock();
                label.Text = text;
                label.VerticalAlignment = VerticalAlignment.Top;
                label.Margin = new Thickness(7, 4, 0, 0);
                Grid.SetColumn(label, 1);
                grid.Children.Add(label);

                label = new TextBlock();
                label.Text = "Loading...";
                label.VerticalAlignment = VerticalAlignment.Top;
                label.HorizontalAlignment = HorizontalAlignment.Left;
                label.Margin = new Thickness(0, 4, 0, 0);
                Grid.SetColumn(label, 2);
                grid.Children.Add(label);

                this.Content = grid;
            }

            /// <summary>
            /// Set by AddItem right after construction. DisplayName copes with a null Info, but ID
            /// and IsRequired read it without a check.
            /// </summary>
            public ItemInfo Info { get; set; }
            /// <summary>
            /// Set by SetValueById while the row is not yet built; SyncDelayedItems replays
            /// ValueToSet after building the row.
            /// </summary>
            public bool ShouldSetValue { get; set; }
            public string ValueToSet { get; set; }

            public string DisplayName
            {
                get
                {
                    if (this.Info != null)
                    {
                        // The Title element of the stored field XML, the same text the built row
                        // is given as its title.
                        return this.Info.Element.Element("Title").Value.ToString();
                    }
                    else
                    {
                        return string.Empty;
                    }
                }
            }

            public string ID
            {
                // Read from the field's id attribute, which SyncDelayedItems passes to
                // SetValueById after building the row.
                get { return this.Info.Element.Attribute("id").Value; }
            }

            public bool IsChecked()
            {
                // A pending value makes the placeholder count as ticked for the Selected and
                // UnSelected sorts.
                return this.ShouldSetValue;
            }

            public bool IsRequired
            {
                get
                {
                    // When required markers are being ignored, the placeholder is never required,
                    // matching the built row.
                    if (this.Info.IgnoreRequired)
                    {
                        return false;
                    }

                    XAttribute reqiuredAttribute = this.Info.Element.Attribute("required");
                    bool result;
                    // A missing or unparsable attribute counts as not required; bool.TryParse
                    // ignores case. Example: "True" gives true, "yes" gives false.
                    if (reqiuredAttribute != null && bool.TryParse(reqiuredAttribute.Value, out result))
                    {
                        return result;
                    }
                    else
                    {
                        return false;
                    }
                }
            }

            ValueAndChecked IObjectListBoxControl.Value
            {
                get
                {
                    // Returns whatever SetValueById has stored; both parts are default values
                    // until then.
                    return new ValueAndChecked() {Checked = this.ShouldSetValue, Value = this.ValueToSet};
                }
            }
        }

        /// <summary>
        /// Holds the arguments of a deferred AddItem call so CreateItem can later be called with
        /// exactly the same values.
        /// </summary>
        private class ItemInfo
        {
            public XElement Element { get; set; }
            public bool PopulateWithDefaultValues { get; set; }
            public bool IsCreate { get; set; }
            public bool IsCrmFields { get; set; }
            public string Id { get; set; }
            public bool IgnoreRequired { get; set; }
            public PlaceholderItem Placeholder { get; set; }
        }

        /// <summary>
        /// Every other AddItem overload ends here. It builds the row now, or defers it behind a
        /// placeholder once delayed loading is on and the panel already holds 25 or more children.
        /// </summary>
        public void AddItem(XElement el, bool populateWithDefaultValues, bool isCreate, bool isCrmFields, string id, bool ignoreRequired)
        {
            // Placeholders count towards the threshold, so once it is reached every later field is
            // deferred.
            if (this.DelayedLoadingEnabled && this.stackObjectControls.Children.Count >= MAX_IMMEDIATE_CONTROLS)
            {
                ItemInfo info = new ItemInfo();
                info.Element = el;
                info.PopulateWithDefaultValues = populateWithDefaultValues;
                info.IsCreate = isCreate;
                info.IsCrmFields = isCrmFields;
                info.Id = id;
                info.IgnoreRequired = ignoreRequired;

                // The field needs a Title element and a datatype attribute here as well, or this
                // throws.
                string displayName = el.Element("Title").Value;
                string dataType = el.Attributes().FirstOrDefault(a => a.Name.LocalName == "datatype").Value.ToString().ToLower();
                PlaceholderItem placeholder = new PlaceholderItem(displayName, dataType);
                placeholder.Info = info;
                this.stackObjectControls.Children.Add(placeholder);
                // The placeholder is not built here even if it is in view; the next
                // SyncDelayedItems call (after scrolling, filtering or sorting) decides.
                this._delayedItems.Add(placeholder);
            }
            else
            {
                this.CreateItem(el, populateWithDefaultValues, isCreate, isCrmFields, id, ignoreRequired);
            }
        }

        /// <summary>
        /// Builds every visible placeholder that lies fully inside the viewport widened by 50
        /// pixels on each side. Built rows take the placeholder's slot and receive any value stored
        /// on it.
        /// </summary>
        private void SyncDelayedItems()
        {
            // Read once, so every placeholder in this pass is measured against the same scroll
            // position.
            double offset = this.ContentScroller.VerticalOffset;
            double viewport = this.ContentScroller.ViewportHeight;


            for (int i = 0; i < this._delayedItems.Count; i++)
            {
                PlaceholderItem placeholder = this._delayedItems[i];

                // Placeholders hidden by the filter are not built.
                if (placeholder.Visibility != Visibility.Collapsed)
                {
                    // Example: offset 300 and viewport 200 give a window from 250 to 550 pixels.
                    double minOffset = offset - VIEWPORT_BUFFER;
                    double maxOffset = offset + viewport + VIEWPORT_BUFFER;


                    // -1 means the placeholder was already replaced or removed, so it is skipped.
                    int index = this.stackObjectControls.Children.IndexOf(placeholder);
                    if (index >= 0)
                    {
                        double cummulativeHeight = 0;
                        // Adds up the heights of the visible rows up to, but not including, this
                        // placeholder. Collapsed rows add nothing, so the running total follows
                        // the filtered layout and not the full list.
                        foreach (FrameworkElement item in this.stackObjectControls.Children)
                        {
                            if (item == placeholder) break;
                            if (item.Visibility == Visibility.Visible)
                            {
                                cummulativeHeight += item.ActualHeight;
                            }
                        }

                        // The placeholder's fixed Height gives its bottom edge. Example, with the
                        // 250 to 550 window: a start of 260 and height 27 end at 287 and are
                        // built; a start of 540 ends at 567 and waits.
                        double endingHeight = cummulativeHeight + placeholder.Height;
                        // Only placeholders lying completely inside the window are built; one
                        // crossing either edge stays as it is.
                        bool isIronSphere = cummulativeHeight >= minOffset && endingHeight <= maxOffset;
                        if (isIronSphere)
                        {
                            // Removing first frees the slot that CreateItem then fills through the
                            // same index.
                            this.stackObjectControls.Children.RemoveAt(index);

                            ItemInfo info = placeholder.Info;
                            XElement valueElement = info.Element.Element("Value");
                            if (valueElement != null && !info.PopulateWithDefaultValues)
                            {
                                // When defaults are not wanted, the element's Value is blanked
                                // before the row is built. Any value that was set while the row
                                // was deferred is applied afterwards through SetValueById.
                                valueElement.SetValue(string.Empty);
                            }

                            this.CreateItem(info.Element, info.PopulateWithDefaultValues, info.IsCreate, info.IsCrmFields, info.Id, info.IgnoreRequired, index);

                            // The stored value is applied only after the row exists, because
                            // SetValueById skips placeholders with a matching ID and only changes
                            // built rows.
                            if (placeholder.ShouldSetValue)
                            {
                                this.SetValueById(placeholder.ID, placeholder.ValueToSet);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reads the field's datatype, required flag, Type and internalName, chooses an editor by
        /// datatype, and adds the row through AddUIItem at index. Boolean and date fields are tried
        /// first, then the datatype cases below.
        /// </summary>
        private void CreateItem(XElement el, bool populateWithDefaultValues, bool isCreate, bool isCrmFields, string id, bool ignoreRequired, int index = -1)
        {
            // The datatype attribute is required and is lower-cased, so the case labels below are
            // lower-case.
            string dataType = el.Attributes().FirstOrDefault(a => a.Name.LocalName == "datatype").Value.ToString().ToLower();
            string required;
            // Passing "false" keeps AddUIItem from adding a required marker.
            if (ignoreRequired)
            {
                required = "false";
            }
            else
            {
                required = el.Attributes().FirstOrDefault(a => a.Name.LocalName == "required").Value.ToString().ToLower();
            }
            // Type and internalName are optional; both default to an empty string.
            string typeName = string.Empty;
            if (el.Element("Type") != null)
            {
                typeName = el.Element("Type").Value;
            }
            string internalName = string.Empty;
            if (el.Attribute("internalName") != null)
            {
                internalName = el.Attribute("internalName").Value;
            }

            ObjectListBoxControl newControl = null;

            // While only data fields may be dropped, boolean and date fields skip their own
            // editors and fall into the cases below.
            if (!this._allowOnlyDataFieldsToBeDropped && Utilities.IsBoolean(dataType))
            {
                BooleanControl boolObj = new BooleanControl(id);
                boolObj.IsTabStop = false;
                if (populateWithDefaultValues)
                {
                    // Only "true" or "1", in any case, give true. Example: "True" gives true,
                    // "yes" gives false. Without default values the control keeps its own initial
                    // value.
                    if (el.Element("Value").Value.ToLower() == "true" || el.Element("Value").Value.ToLower() == "1")
                    {
                        boolObj.Value = true;
                    }
                    else
                    {
                        boolObj.Value = false;
                    }
                }

                newControl = this.AddUIItem(el.Element("Title").Value, boolObj, id, dataType, isCreate, typeName, internalName, required, populateWithDefaultValues, index);
            }
            else if (!this._allowOnlyDataFieldsToBeDropped && Utilities.IsDateTime(dataType))
            {
                UIElement dtpObj;
                // Format "DATEONLY" or "date" in any case gives a date-only picker, "time" a time
                // picker; any other format or no Format element gives a date-and-time picker.
                if (el.Element("Format") != null)
                {
                    if (el.Element("Format").Value.ToUpper() == "DATEONLY")
                    {
                        dtpObj = new DateTimePickerControl(true);
                    }
                    else if (string.Equals(el.Element("Format").Value, "date", StringComparison.OrdinalIgnoreCase))
                    {
                        dtpObj = new DateTimePickerControl(true);
                    }
                    else if (string.Equals(el.Element("Format").Value, "time", StringComparison.OrdinalIgnoreCase))
                    {
                        dtpObj = new TimePickerControl();
                    }
                    else
                    {
                        dtpObj = new DateTimePickerControl(false);
                    }

                }
                else
                {
                    dtpObj = new DateTimePickerControl(false);
                }

                // The default "[today]" applies only to date pickers; a time picker and any other
                // default value are left unset here.
                if (populateWithDefaultValues && el.Element("Value").Value == "[today]")
                {
                    if (dtpObj is DateTimePickerControl)
                    {
                        ((DateTimePickerControl)dtpObj).SelectedDate = DateTime.Now;
                    }
                }

                newControl = this.AddUIItem(el.Element("Title").Value, dtpObj, id, dataType, isCreate, typeName, internalName, required, populateWithDefaultValues, index);
            }
            else
            {
                switch (dataType)
                {
                    // Every choice is added, including repeats; the delimiter comes from the
                    // SPDelimiter attribute, otherwise a comma.
                    case "multichoice":

                        XAttribute delimiterAttribute = el.Attributes().FirstOrDefault(a => a.Name.LocalName == "SPDelimiter");

                        CheckBoxListControl chkboxCmb = new CheckBoxListControl(delimiterAttribute != null ? delimiterAttribute.Value : ",");

                        foreach (XElement choice in el.Element("Choices").Elements())
                        {
                            chkboxCmb.AddItem(choice.Value);
                        }

                        newControl = this.AddUIItem(el.Element("Title").Value, chkboxCmb, id, dataType, isCreate, typeName, internalName, required, populateWithDefaultValues, index);

                        break;

                    // The key of the dictionary decides duplicates. CRM choices show their Name
                    // and carry their Value as data; other choices use their text for both.
                    case "choice":

                        DropDownCombo comboBox = new DropDownCombo();

                        Dictionary<string, string> dictionary = new Dictionary<string, string>();

                        // Populate the combo box with the data on the passed in XElement
                        foreach (XElement choice in el.Element("Choices").Elements())
                        {
                            // This duplicate test looks up the same key that Add uses: the Name
                            // element for CRM fields and the choice's whole text otherwise.
                            if (!dictionary.ContainsKey(isCrmFields ? choice.Element("Name").Value : choice.Value))
                            {
                                if (isCrmFields)
                                {
                                    dictionary.Add(choice.Element("Name").Value, choice.Element("Value").Value);
                                }
                                else
                                {
                                    dictionary.Add(choice.Value, choice.Value);
                                }
                            }
                        }

                        // The first entry carries null data, so SelectedItemData is null while
                        // nothing is chosen, which ValidateFields relies on.
                        comboBox.AddItem(General.Resources.PleaseSelect, null, true);

                        bool selectedItemWasFound = false;
                        foreach (var keyValuePair in dictionary)
                        {
                            if (isCrmFields)
                            {
                                comboBox.AddItem(keyValuePair.Key, keyValuePair.Value);
                            }
                            else
                            {
                                comboBox.AddItem(keyValuePair.Value, keyValuePair.Value);
                            }

                            // The default is matched against the data value. Example, CRM choice
                            // Name "Open" with Value "1" and field Value "1": the text shown is
                            // "Open" and the data is "1". If several choices match, the last one
                            // wins.
                            if (el.Element("Value").Value == keyValuePair.Value && populateWithDefaultValues)
                            {
                                if (isCrmFields)
                                {
                                    comboBox.SelectedItemText = keyValuePair.Key;
                                }
                                else
                                {
                                    comboBox.SelectedItemText = keyValuePair.Value;
                                }
                                comboBox.SelectedItemData = keyValuePair.Value;
                                selectedItemWasFound = true;
                            }
                        }

                        // With no matching default, the combo shows the "please select" text.
                        if (!selectedItemWasFound)
                        {
                            comboBox.SelectedItemText = General.Resources.PleaseSelect;
                        }

                        newControl = this.AddUIItem(el.Element("Title").Value, comboBox, id, dataType, isCreate, typeName, internalName, required, populateWithDefaultValues, index);

                        break;

                    // Lookup choices use the Id element as data and the Value element as shown
                    // text.
                    case "lookup":

                        DropDownCombo dropDown = new DropDownCombo();

                        dictionary = new Dictionary<string, string>();

                        // Populate the combo box with the data on the passed in XElement
                        foreach (XElement choice in el.Element("Choices").Elements())
                        {
                            // A choice whose Id or shown value is already present is skipped.
                            // Example: choices (1, "A") and (2, "A") keep only the first.
                            if (dictionary.ContainsKey(choice.Element("Id").Value))
                            {
                                continue;
                            }
                            if (dictionary.ContainsValue(choice.Element("Value").Value))
                            {
                                continue;
                            }
                            dictionary.Add(choice.Element("Id").Value, choice.Element("Value").Value);
                        }


                        dropDown.AddItem(General.Resources.PleaseSelect, null, true);

                        selectedItemWasFound = false;
                        foreach (var keyValuePair in dictionary)
                        {
                            dropDown.AddItem(keyValuePair.Value, keyValuePair.Key);

                            // The default is matched against the Id, not the shown text.
                            if (el.Element("Value").Value == keyValuePair.Key && populateWithDefaultValues)
                            {
                                dropDown.SelectedItemText = keyValuePair.Value;
                                dropDown.SelectedItemData = keyValuePair.Key;
                                selectedItemWasFound = true;
                            }
                        }

                        if (!selectedItemWasFound)
                        {
                            dropDown.SelectedItemText = General.Resources.PleaseSelect;
                        }

                        newControl = this.AddUIItem(el.Element("Title").Value, dropDown, id, dataType, isCreate, typeName, internalName, required, populateWithDefaultValues, index);

                        break;

                    // Notes get a multiline string editor NOTE_HEIGHT high, whose focus is tracked
                    // in _multilineFocussed.
                    case "note":
                        WatermarkExpressionBuilder multilineExpression = new WatermarkExpressionBuilder();
                        multilineExpression.EnableMultilineExpressions(true);

                        multilineExpression.LostFocus += ExprBuilder_LostFocussed;
                        multilineExpression.GotFocus += ExprBuilder_GotFocussed;

                        multilineExpression.VerticalAlignment = VerticalAlignment.Stretch;

                        multilineExpression.ExpressionType = "system.string";

                        multilineExpression.EnableExtendedStringDragDrop();

                        multilineExpression.Height = PlaceholderItem.NOTE_HEIGHT;

                        ((FrameworkElement)multilineExpression).Name = id;
                        newControl = this.AddUIItem(el.Element("Title").Value, multilineExpression, id, dataType, isCreate, typeName, internalName, required, populateWithDefaultValues, index);

                        // CRM notes need a DotNetType element, other notes a Type element; its
                        // lower-cased text becomes the Tag that ValidateFields reads.
                        if (isCrmFields)
                        {
                            newControl.Tag = el.Element("DotNetType").Value.ToLower();
                        }
                        else
                        {
                            newControl.Tag = el.Element("Type").Value.ToLower();
                        }

                        // The row is set 3 pixels taller than the note editor's 72 pixels.
                        newControl.Height = 75;
                        break;

                    case "url":

                        FriendlyUrlControl friendlyUrlExpression = new FriendlyUrlControl();

                        friendlyUrlExpression.VerticalAlignment = VerticalAlignment.Stretch;

                        ((FrameworkElement)friendlyUrlExpression).Name = id;
                        newControl = this.AddUIItem(el.Element("Title").Value, friendlyUrlExpression, id, dataType, isCreate, typeName, internalName, required, populateWithDefaultValues, index);

                        // URL rows need a Type element here, even though the rest of CreateItem
                        // treats Type as optional.
                        newControl.Tag = el.Element("Type").Value.ToLower();

                        break;

                    // Every other datatype gets a single-line expression builder.
                    default:
                        var expressionBuilder = new WatermarkExpressionBuilder();

                        // While only data fields may be dropped, typing is disabled, a single drop
                        // is allowed and the watermark explains this.
                        if (this._allowOnlyDataFieldsToBeDropped)
                        {
                            expressionBuilder.DisableUserType();
                            expressionBuilder.DisableMultipleDrop();

                            expressionBuilder.Watermark = General.Resources.ExpressionDropOnlydataFields;
                        }

                        if (this._transverseDropValidation)
                        {
                            expressionBuilder.TransverseDropValidation = true;
                        }

                        // Numeric, string and byte-array types pass their datatype to the builder.
                        if (Utilities.IsNumeric(dataType) || Utilities.IsString(dataType) || dataType == "system.byte[]")
                        {
                            expressionBuilder.ExpressionType = dataType;
                            expressionBuilder.SetParentType(dataType, false);
                        }

                        // setup string handling
                        if (Utilities.IsString(dataType) || dataType == "text" || dataType == "user" || dataType == "system.string")
                        {
                            // String-like types end as "system.string" even if the previous block
                            // set a type, because this later assignment wins.
                            expressionBuilder.ExpressionType = "system.string";
                            expressionBuilder.EnableExtendedStringDragDrop();
                        }
                        else if (dataType == "currency")
                        {
                            // Currency fields are typed as "number", which ValidateFields checks
                            // with the IsNumeric pattern.
                            expressionBuilder.ExpressionType = "number";
                        }

                        expressionBuilder.VerticalAlignment = VerticalAlignment.Stretch;

                        ((FrameworkElement)expressionBuilder).Name = id;

                        // A default is applied only when it is non-empty. A deferred row keeps
                        // its Value when defaults are wanted.
                        if (populateWithDefaultValues && el.Element("Value").Value.ToString().Length > 0)
                        {
                            expressionBuilder.SetValue(el.Element("Value").Value);
                        }

                        // The builder's name was set to the field ID just before, and the row is
                        // added with the same ID.
                        newControl = this.AddUIItem(el.Element("Title").Value, expressionBuilder, id, dataType, isCreate, typeName, internalName, required, populateWithDefaultValues, index);

                        // if this is a crm field add the tag as the .net type. Used when setting expression string types.
                        if (isCrmFields)
                        {
                            newControl.Tag = el.Element("DotNetType").Value.ToLower();
                        }
                        else
                        {
                            newControl.Tag = el.Element("Type").Value.ToLower();
                        }
                        break;
                }
            }
            

            // Applied to whichever row was created. An empty MaxLength is ignored, and a
            // non-numeric one makes Convert.ToInt32 throw a FormatException.
            if (el.Element("MaxLength") != null && !string.IsNullOrEmpty(el.Element("MaxLength").Value))
            {
                newControl.MaxLength = Convert.ToInt32(el.Element("MaxLength").Value);
            }
        }
        #endregion

        #region Public Methods

        public StackPanel StackObjectControls()
        {
            // Returns the same panel as the StackPanel property.
            return this.stackObjectControls;
        }

		public void ExprBuilder_GotFocussed(object sender, RoutedEventArgs e)
		{
			// Attached to note editors in CreateItem.
			_multilineFocussed = true;
		}

		public void ExprBuilder_LostFocussed(object sender, RoutedEventArgs e)
		{
			_multilineFocussed = false;
		}

		/// <summary>
		/// Clears IsSelected on every other built row but does not set it on item itself.
		/// SelectedItem is assigned even when item is null, and ItemSelected is raised afterwards.
		/// </summary>
		public void Select(ObjectListBoxControl item)
		{
			foreach (UIElement child in this.stackObjectControls.Children)
			{
				if (child != item && child is ObjectListBoxControl)
				{
					((ObjectListBoxControl)child).IsSelected = false;
				}
			}

			this.SelectedItem = item;

			if (this.ItemSelected != null) this.ItemSelected.Invoke(this, EventArgs.Empty);
		}

		public IDragDrop OnDragOver(object dragData, MouseEventArgs e)
		{
			// Any drag is accepted unless only data fields are allowed, in which case only a
			// ContextRuleTemplate with resolver "DataFieldContext" is.
			bool drop = !this._allowOnlyDataFieldsToBeDropped;

			if (!drop)
			{
				ContextRuleTemplate contextRuleTemplate = dragData as ContextRuleTemplate;

				if (contextRuleTemplate != null)
				{
					drop = contextRuleTemplate.ResolverClass == "DataFieldContext";
				}
			}

			if (drop)
			{
				IDragDrop idd = null;

				// Rows are asked in panel order and the first visible built row that returns a
				// target wins; placeholders and hidden rows are never asked.
				foreach (var child in this.stackObjectControls.Children)
				{
					if (child is ObjectListBoxControl && ((UIElement)child).Visibility == Visibility.Visible)
					{
						idd = ((ObjectListBoxControl)child).OnDragOver(dragData, e);

						if (idd != null)
						{
							return idd;
						}
					}
				}
			}

			return null;
		}

		public void OnDragLeave(object dragdata, MouseEventArgs e)
		{
			// Every visible built row is told, since any of them may have shown drag feedback.
			foreach (var child in this.stackObjectControls.Children)
			{
				if (child is ObjectListBoxControl && ((UIElement)child).Visibility == Visibility.Visible)
				{
					((ObjectListBoxControl)child).OnDragLeave(dragdata, e);
				}
			}
		}

		public void OnDrop(object dragData, MouseEventArgs e)
		{
		}

		#endregion

		#region Privates

		private void btnNameFilter_Click(object sender, RoutedEventArgs e)
		{
			// A checked name button sorts names ascending, an unchecked one descending.
			if (btnName.IsChecked == true)
			{
				this.Filter(FilterMode.ASC);
			}
			else
			{
				this.Filter(FilterMode.DESC);
			}
		}

		private void btnUpdateFilter_Click(object sender, RoutedEventArgs e)
		{
			// A checked update button uses Selected, which puts unticked rows first; unchecked
			// uses UnSelected, which puts ticked rows first.
			if (btnUpdate.IsChecked == true)
			{
				this.Filter(FilterMode.Selected);
			}
			else
			{
				this.Filter(FilterMode.UnSelected);
			}
		}

        private void txtFilter_KeyUp(object sender, KeyEventArgs e)
        {
            // Every key release, Backspace included, re-filters with resetAll true so rows hidden
            // by earlier text can reappear.
            if (e.Key == Key.Back)
            {
                this.FilterFields(true);
            }
            else
            {
                this.FilterFields(true);
            }
        }

        private void chkAllFields_Checked(object sender, RoutedEventArgs e)
        {
            // Re-runs the whole filter with resetAll true.
            this.FilterFields(true);
        }

        private void chkRequiredFields_Checked(object sender, RoutedEventArgs e)
        {
            // The required filter is read inside FilterFields from this checkbox's state.
            this.FilterFields(true);
        }

		/// <summary>
		/// Orders used by Filter: names ascending or descending, or rows grouped by their ticked
		/// state.
		/// </summary>
		enum FilterMode
		{
			ASC,
			DESC,
			UnSelected,
			Selected
		}

		#endregion
	}
}
