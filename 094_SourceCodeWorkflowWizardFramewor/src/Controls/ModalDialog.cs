/*
 * Provides a text box with an ellipsis button that opens a breadcrumb browser in a modal window
 * and writes the chosen path back into the text box. Clicking the button raises
 * BrowseButtonClicked. ShowPopUp then wraps the shared BreadCrumb in a fresh
 * BreadCrumbContainerPage inside a ModalDialogWindow and blocks on ShowDialog. On OK or Cancel, a
 * one-shot handler hides the window, raises PopUpClosed (which this control also subscribes to)
 * and detaches the breadcrumb. The selection properties read through to the breadcrumb but cache
 * the last non-null value, and getControlValueXML serializes the text and selection to XML.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using SourceCode.Framework;
using System.Xml.Serialization;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design;
using System.Linq;
using System.Windows.Media;
using SourceCode.Workflow.WizardFramework.Controls;

namespace SourceCode.Workflow.WizardFramework.Controls
{
    public class ModalDialog : UserControl
    {
        private K2TextBox _txtInput;
        private Button _btnEllipses;
        private BreadCrumb _breadCrumbControl;
        private Window _window;
        private bool _isRequired = false;
        private bool _isReadOnly = false;
        private bool _isValid = false;
        private bool _showLoading = false;
        private BreadCrumbData _breadCrumbItem;

        /// <summary>
        /// Cached values returned when the breadcrumb reports null. crumbItemData is shared by
        /// SelectedCrumbData and SelectedCrumbId, so each getter can return the value the other one
        /// stored last.
        /// </summary>
        string crumbItemData = string.Empty;
        string crumbItemText = string.Empty;
        string itemData = string.Empty;
        string itemText = "";

        public ModalDialog(BreadCrumb breadcrumb)
        {
            this._breadCrumbControl = breadcrumb;
            InitializeControls();
        }

        public ModalDialog()
        {
            this._breadCrumbControl = new BreadCrumb();
            // Name is read during construction, before any initializer assigns it, so the
            // breadcrumb ends up named "_breadCrumb".
            this._breadCrumbControl.Name = this.Name + "_breadCrumb";
            InitializeControls();
        }

        public event EventHandler BrowseButtonClicked;
        public event ModalDialogWindow.ModalWindowEventHandler PopUpClosed;
        public event EventHandler LinkButtonClicked;
        public event EventHandler SelectedItemChanged;
        public event EventHandler DoubleClicked;
		public event EventHandler BreadCrumbLoaded;

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
        }

        /// <summary>
        /// Raises BrowseButtonClicked with null args before the popup opens; ShowPopUp then blocks
        /// until the dialog returns.
        /// </summary>
        public void BtnEllipses_Click(object sender, RoutedEventArgs e)
        {
			if (BrowseButtonClicked != null)
				BrowseButtonClicked(this, null);
            ShowPopUp();          
        }

        /// <summary>
        /// Runs on every close through PopUpClosed; only OK with a non-null selected path changes
        /// the text.
        /// </summary>
        private void ModalDialog_PopUpClosed(object sender, ModalWindowEventArgs e)
        {
            if (e.modalwindowButton == ModalWindowButton.Ok && BreadCrumbControl != null && BreadCrumbControl.SelectedPath != null)
            {
                var value = string.Empty;
                var id = string.Empty;

                // Drops null entries and Root, then joins item names with backslashes. A name is
                // written only when its Id differs from the previous entry's Id. Example: Root,
                // A(id 1), B(id 2), B(id 2) gives "A\B".
                foreach (var item in BreadCrumbControl.SelectedPath.Where(x => x != null && x.Item != "Root" && x.Id != "Root").ToList())
                {
                    if (item.Id != id)
                    {
                        if (id != string.Empty)
                            value += @"\";
                        value += item.Item;
                    }

                    id = item.Id;
                }

                // Replaces the text box's whole field with a single value part holding the joined
                // path string.
                TxtInput.K2Field = new K2Field(new ValueTypePart(value));
            }
        }

        #region Public Variables
        /// <summary>
        /// Gets the text box.
        /// </summary>
        /// <value>The text in the control.</value>
        public K2TextBox TxtInput
        {
            get { return _txtInput; }
        }

        /// <summary>
        /// Gets the ellipses.
        /// </summary>
        /// <value>The ellipses button.</value>
        public Button BtnEllipses
        {
            get { return _btnEllipses; }
        }

        public string Title { get; set; }

        public BreadCrumb BreadCrumbControl
        {
            set { _breadCrumbControl = value; }
            get { return _breadCrumbControl; }
        }

        /// <summary>
        /// Walks up the logical Parent chain for at most 100 levels looking for a Window. If none
        /// is found, it returns the last Window assigned or found, which can be null.
        /// </summary>
        public Window ParentWindow
        {
            get
            {
                var parent = Parent as FrameworkElement;
                int count = 0;

                while (parent != null && count < 100)
                {
                    if (parent is Window)
                        break;

                    parent = parent.Parent as FrameworkElement;

                    count++;
                }

                if (parent is Window)
                    _window = parent as Window;

                return _window;
            }
            set { _window = value; }
        }

        public bool IsRequired
        {
            get { return _isRequired; }
            set
            {
                if (TxtInput != null)
                    TxtInput.IsRequired = value;

                _isRequired = value;
            }
        }

        public bool IsReadOnly
        {
            get { return _isReadOnly; }
            set
            {
                TxtInput.IsReadOnly = value;
                _isReadOnly = value;
            }
        }

        public bool IsValid
        {
            get { return _isValid; }
            set { _isValid = value; }
        }

        /// <summary>
        /// Takes effect only while a popup container exists, from ShowPopUp until the close handler
        /// clears it. Outside that time the value is ignored and the getter keeps its old value.
        /// True shows the spinner and disables the container grid.
        /// </summary>
        public bool ShowLoading
        {
            get { return _showLoading; }
            set
            {
				if (breadcrumbContainer != null && breadcrumbContainer.loaderAnimation != null)
				{
                    _showLoading = value;
                    breadcrumbContainer.loaderAnimation.Visibility = _showLoading ? Visibility.Visible : Visibility.Hidden;
                    breadcrumbContainer.Enabled = !_showLoading;
                }
            }
        }

        /// <summary>
        /// Maps the Root crumb to an empty string; when the breadcrumb reports null data, the last
        /// cached value is returned instead.
        /// </summary>
        public string SelectedCrumbData
        {
			get
			{
				if (BreadCrumbControl != null && BreadCrumbControl.SelectedCrumbData != null)
				{
					if (BreadCrumbControl.SelectedCrumb.Id == "Root")
                    {
						crumbItemData = string.Empty;
                    }
					else
                    {
						crumbItemData = BreadCrumbControl.SelectedCrumbData;
                    }
				}
				return crumbItemData;
			}			
        }

        /// <summary>
        /// Stores the crumb Id in the same cache field that SelectedCrumbData uses; the setter
        /// changes only that cache, not the breadcrumb.
        /// </summary>
        public string SelectedCrumbId
        {
			get
			{
				if (BreadCrumbControl != null && BreadCrumbControl.SelectedCrumbId != null)
					crumbItemData = BreadCrumbControl.SelectedCrumbId;

				return crumbItemData;
			}
			set
			{
				crumbItemData = value;
			}			
        }

        public string SelectedCrumbText
        {
            
            get
            {
				if (BreadCrumbControl != null && BreadCrumbControl.SelectedCrumbText != null)
					crumbItemText = BreadCrumbControl.SelectedCrumbText;

				return crumbItemText;
			}
        }

        /// <summary>
        /// The setter does nothing when there is no breadcrumb; otherwise it updates both the cache
        /// and the breadcrumb's own selection.
        /// </summary>
        public BreadCrumbData SelectedItem
        {
            get
            {
				if (BreadCrumbControl != null && BreadCrumbControl.SelectedItem != null)
					_breadCrumbItem = BreadCrumbControl.SelectedItem;

				return _breadCrumbItem;
			}

            set
            {
				if (BreadCrumbControl != null)
				{
					_breadCrumbItem = value;
					BreadCrumbControl.SelectedItem = value;
				}

			}
        }

        public string SelectedItemData
        {
            get
            {
				if (BreadCrumbControl != null && BreadCrumbControl.SelectedItemData != null)
					itemData = BreadCrumbControl.SelectedItemData;

				return itemData;
			}
        }

        public string SelectedItemText
        {
            get
            {
				if (BreadCrumbControl != null && BreadCrumbControl.SelectedItemText != null)
					itemText = BreadCrumbControl.SelectedItemText;

				return itemText;
			}
        }

        /// <summary>
        /// Prefers the selected item over the selected crumb. A Root Id becomes null, and with
        /// neither selected the result is an empty string.
        /// </summary>
        public string returnBreadCrumbId
        {
            get
            {
                string id = "";

                if (BreadCrumbControl.SelectedItem != null)
                    id = BreadCrumbControl.SelectedItem.Id;
                else if (BreadCrumbControl.SelectedCrumb != null)
                    id = BreadCrumbControl.SelectedCrumb.Id;

                if (id == "Root")
                    id = null;

                return id;
            }
        }

        /// <summary>
        /// Same preference as returnBreadCrumbId, but returns the item's Item or the crumb's Text;
        /// Root gives null and no selection gives an empty string.
        /// </summary>
        public string returnBreadCrumbValue
        {
            get
            {
                string value = "";

                if (BreadCrumbControl.SelectedItem != null)
                    value = BreadCrumbControl.SelectedItem.Item;
                else if (BreadCrumbControl.SelectedCrumb != null)
                    value = BreadCrumbControl.SelectedCrumb.Text;

                if (value == "Root")
                    value = null; 

                return value;
            }
        }

        public string textFieldValue
        {
            get
            {
                return TxtInput.K2Field.Text;
            }
        }
        #endregion

		/// <summary>
		/// Fills WaterMarkExpression from the text box and, when an item is selected, BreadCrumb
		/// from its Id; folder breadcrumbs also store the selected path XML. With nothing selected
		/// the other two properties stay null, and XmlSerializer omits null members.
		/// </summary>
		public string getControlValueXML
		{
			get
			{
				XmlObjects.ModalDialog xoModal = new XmlObjects.ModalDialog();
				
                xoModal.WaterMarkExpression = TxtInput.K2Field.Text;
				
                if (BreadCrumbControl.SelectedItem != null)
                        {
					if (BreadCrumbControl.IsFolderBreadCrumb)
                    {
						xoModal.BreadCrumb = BreadCrumbControl.SelectedItem.Id;
						xoModal.BreadCrumb_Data = BreadCrumbControl.SelectedPathXml.ToString();
					}
					else
                    {
						xoModal.BreadCrumb = BreadCrumbControl.SelectedItem.Id;
					}                    
				}

				return SerializeObject.ToXML<XmlObjects.ModalDialog>(xoModal);
			}
		}

		/// <summary>
		/// Non-null only while a popup is open; ShowPopUp creates it and the close handler sets it
		/// back to null.
		/// </summary>
		private BreadCrumbContainerPage breadcrumbContainer { get; set; }

        private void InitializeControls()
        {
            // Setup root grid
            var gridMain = new Grid
            {
                VerticalAlignment = VerticalAlignment.Stretch,
                HorizontalAlignment = HorizontalAlignment.Stretch
            };

            // Setup Grid with two columns
            gridMain.RowDefinitions.Add(new RowDefinition() { Name = "row1", MaxHeight = 24 });
            // The text box fills the first column, and the 25-pixel button sits in a fixed
            // 30-pixel second column; the single row is capped at 24 pixels.
            gridMain.ColumnDefinitions.Add(new ColumnDefinition() { Name = "column1" });
            gridMain.ColumnDefinitions.Add(new ColumnDefinition() { Name = "column2", Width = new GridLength(30) });

            AddChild(gridMain);

            // Create text box
            _txtInput = new K2TextBox
            {
                Name = "txtInput",
                HorizontalAlignment = HorizontalAlignment.Stretch,
                VerticalAlignment = VerticalAlignment.Stretch
            };

            Grid.SetRow(_txtInput, 0);
            Grid.SetColumn(_txtInput, 0);

            _txtInput.Visibility = Visibility.Visible;

             gridMain.Children.Add(_txtInput);

            // Create ellipses button
            _btnEllipses = new Button
            {
                Name = "btnEllipses",
                Content = "...",
                HorizontalAlignment = HorizontalAlignment.Stretch,
                VerticalAlignment = VerticalAlignment.Stretch,
                Padding = new Thickness(3, 0, 0, 0),
                Width = 25
            };

            Grid.SetRow(_btnEllipses, 0);
            Grid.SetColumn(_btnEllipses, 1);

            _btnEllipses.Visibility = Visibility.Visible;
            _btnEllipses.Click += BtnEllipses_Click;

             gridMain.Children.Add(_btnEllipses);

            // Add popup closed event handler
             PopUpClosed += ModalDialog_PopUpClosed;

            // Loaded is wired only for the breadcrumb given or created in the constructor; a
            // control assigned later through BreadCrumbControl is not hooked here.
            if (_breadCrumbControl != null)
                _breadCrumbControl.Loaded += BreadCrumbControl_Loaded;
        }

        public void ShowPopUp()
        {
            // The window's Height and Width below come from the container's fixed 531x660 page
            // size.
            breadcrumbContainer = new BreadCrumbContainerPage(_breadCrumbControl);

            ModalDialogWindow modalPage = new ModalDialogWindow
            {
                Height = breadcrumbContainer.Height,
                Width = breadcrumbContainer.Width,
                Content = breadcrumbContainer,
                WindowHandle = new WindowInteropHelper(ParentWindow).Handle,
                Header = !string.IsNullOrEmpty(Title) ? Title : ""
            };

            // Declared as null first so the anonymous delegate can refer to itself and unsubscribe
            // from both OkClick and CancelClick, which makes each popup's handler run once.
            ModalDialogWindow.ModalWindowEventHandler PopUpClosed_Handler = null;

            PopUpClosed_Handler = delegate(object sender, ModalWindowEventArgs e)
            {
                modalPage.OkClick -= PopUpClosed_Handler;
                modalPage.CancelClick -= PopUpClosed_Handler;

                // The window is hidden rather than closed, so ModalDialogWindow.OnClosed does not
                // run on this path.
                modalPage.Visibility = Visibility.Hidden;
                
                if (PopUpClosed != null)
                    PopUpClosed(sender, e);

                // Runs after PopUpClosed so listeners still find the breadcrumb in place;
                // detaching it lets the next ShowPopUp put it in a fresh container.
                breadcrumbContainer.removeControls();
                breadcrumbContainer = null;
                modalPage = null;
            };

            modalPage.CancelClick += PopUpClosed_Handler;
            modalPage.OkClick += PopUpClosed_Handler;

            // Blocks until the dialog ends; the close handler above runs from inside this call.
            modalPage.ShowDialog();

        }

        #region Breadcrumb Control Events

		/// <summary>
		/// Forwards the breadcrumb as sender, not this control.
		/// </summary>
		private void BreadCrumbControl_Loaded(object sender, RoutedEventArgs e)
		{
			if (BreadCrumbLoaded != null)
				BreadCrumbLoaded(sender, e);
		}
        
        /// <summary>
        /// These public forwarders pass the breadcrumb's sender through unchanged. Nothing in this
        /// control subscribes them, so callers wire them to the breadcrumb.
        /// </summary>
        public void BreadCrumbControl_DoubleClicked(object sender, EventArgs e)
        {
            if (DoubleClicked != null)
                DoubleClicked(sender, e);
        }

        public void BreadCrumbControl_LinkButtonClicked(object sender, EventArgs e)
        {
            if (LinkButtonClicked != null)
                LinkButtonClicked(sender, e);
        }

        public void BreadCrumbControl_SelectedItemChanged(object sender, EventArgs e)
        {
            if (SelectedItemChanged != null)
                SelectedItemChanged(sender, e);
        }

        #endregion

        public void Dispose()
        {
        }
    }
}
