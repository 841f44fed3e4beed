/*
 * Lets a designer search a user-role provider for users and groups, show them in a tree with their
 * properties, and turn a chosen node into a field part. That part is either dragged out or
 * inserted into a bound text box. A search starts from the ribbon, or from a key-up routed through
 * WindowOKClick, and passes through a BackgroundWorker that only posts RunSearch back to the
 * dispatcher; RunSearch then fills DataContext with user nodes followed by group nodes. Property
 * lists for both node kinds are read lazily from SmartObject list methods and reused across
 * searches. Dragging and OK both go through GetUserFieldPart, and the connections, handlers and
 * popups set up on load are released in Dispose.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing.Imaging;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Threading;
using System.ComponentModel;

using SourceCode.Categories.Client;
using SourceCode.Framework;
using SourceCode.Framework.Design;
using SourceCode.Hosting.Client.BaseAPI;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.Security.UserRoleManager.Client;
using SourceCode.Security.UserRoleManager.Management;
using SourceCode.SmartObjects.Authoring;
using SourceCode.SmartObjects.Client;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.WizardFramework.Controls;
using SourceCode.Workflow.Common.HostedServers;

namespace SourceCode.Workflow.Plugins.UserBrowser
{
	/// <summary>
	/// Interaction logic for SearchUsersGroups.xaml
	/// </summary>
	public partial class SearchUsersGroups : Canvas, IDisposable
	{
		#region NestedClasses

		/// <summary>
		/// Lets the background worker hand RunSearch to the dispatcher, so the search itself runs
		/// on the UI thread where it can read the controls and set DataContext.
		/// </summary>
		private delegate void SearchDelegate();

		#endregion NestedClasses

		#region Fields

		/// <summary>
		/// Provider label names read from the server on load; a sorted copy fills the provider
		/// combo box.
		/// </summary>
		private string[] _labels;
		private string _defaultLabel;
		private string _popupTitle;
		/// <summary>
		/// Set only by GroupProperties, but UserProperties checks it too, so the user property list
		/// is rebuilt on each read until GroupProperties has been read once.
		/// </summary>
		private bool _groupPropertiesInitialized;
		/// <summary>
		/// Mouse position within the tree at the last left-button press; HasLeftDragThreshold
		/// measures the drag distance from it.
		/// </summary>
		private Point _currentMousePos;
		private SourceCode.SmartObjects.Client.SmartObject _userSmartObject;
		private SourceCode.SmartObjects.Client.SmartObject _groupSmartObject;
		private K2InputWindow _canvasModalWindow;
		private SourceCode.Security.UserRoleManager.Management.UserRoleManager _userRoleManager = null;
		private UserRoleManagerServer _userRoleManagerServer = null;
		private K2RibbonItem _searchRibbonItem;
		private K2RibbonItem _removeAllRibbonItem;
		private BackgroundWorker _searchWorker;
		private ObservableUser _dragItem;
		/// <summary>
		/// Holds one error popup per control so ShowK2Error can reuse it and Dispose can release
		/// them all.
		/// </summary>
		private List<K2Error> _k2errList = new List<K2Error>();
        public K2TextBox _boundK2TextBox;

		private List<SourceCode.SmartObjects.Client.SmartProperty> _userProperties;
		private List<SourceCode.SmartObjects.Client.SmartProperty> _groupProperties;
		/// <summary>
		/// Per-press drag cache: both are cleared on each left-button press and rebuilt by
		/// GetDragDataObject on the first move that passes the threshold.
		/// </summary>
		private DataObject _currentDragObject;
		private object _currentDragData;

		#endregion Fields

        #region Constructors

        /// <summary>
        /// Setup that needs the combo boxes, labels and server waits for the Loaded event; the
        /// constructor only builds the XAML tree and hooks that handler.
        /// </summary>
        public SearchUsersGroups()
		{
			this.InitializeComponent();

            _groupPropertiesInitialized = false;

            this.Loaded += new RoutedEventHandler(SearchUsersGroups_Loaded);
		}

		#endregion Constructors

		#region Properties

        /// <summary>
        /// Text box that WindowOKClick inserts the chosen field part into at its caret; Dispose
        /// also disposes it, so it belongs to this control once set.
        /// </summary>
        public K2TextBox BoundK2TextBox
        {
            get { return _boundK2TextBox; }
            set{_boundK2TextBox = value;}
        }

		private ObservableUser DragItem
		{
			get { return _dragItem; }
			set { _dragItem = value; }
		}

		/// <summary>
		/// Represents the informatoin for the User class
		/// </summary>
		private SourceCode.SmartObjects.Client.SmartObject UserSmartObject
		{
			get
			{
				return _userSmartObject;
			}
		}

		/// <summary>
		/// Represents the informatoin for the Group class
		/// </summary>
		private SourceCode.SmartObjects.Client.SmartObject GroupSmartObject
		{
			get
			{
				return _groupSmartObject;
			}
		}

		/// <summary>
		/// Fetched from the server on first read, and fetched again whenever the cached value is
		/// null or empty.
		/// </summary>
		public string DefaultLabelName
		{
			get
			{
				if (string.IsNullOrEmpty(_defaultLabel))
				{
					_defaultLabel = UserRoleManagerServer.GetDefaultLabelName();
				}
				return _defaultLabel;
			}
		}

		/// <summary>
		/// Created through UserBrowserHelper on first read; a value set internally replaces it, and
		/// that instance's connection is what Dispose releases.
		/// </summary>
		public SourceCode.Security.UserRoleManager.Management.UserRoleManager UserRoleManager
		{
			get
			{
				if (_userRoleManager == null)
				{
					_userRoleManager = UserBrowserHelper.InitializeRoleManager();
				}
				return _userRoleManager;
			}
			internal set { _userRoleManager = value; }
		}

		/// <summary>
		/// Created lazily like UserRoleManager; labels, property queries, searches and name
		/// formatting all go through this instance.
		/// </summary>
		public UserRoleManagerServer UserRoleManagerServer
		{
			get
			{
				if (_userRoleManagerServer == null)
				{
					_userRoleManagerServer = UserBrowserHelper.InitializeRoleManagerServer();
				}
				return _userRoleManagerServer;
			}
			internal set { _userRoleManagerServer = value; }
		}

		internal K2InputWindow CanvasModalWindow
		{
			get { return _canvasModalWindow; }
			set { _canvasModalWindow = value; }
		}

		internal string PopupTitleString
		{
			get { return _popupTitle; }
		}

		/// <summary>
		/// Format the serialized field part is stored under in the drag data object; drop targets
		/// must look for this format.
		/// </summary>
		public string DragDataFormat
		{
			get { return SourceCode.Framework.Design.ClipBoardFormats.CF_PersistableObjectFormat; }
		}

		/// <summary>
		/// False when no node is selected, so a drag never starts from nothing; otherwise true once
		/// the mouse has left a box centred on the press point.
		/// </summary>
		private bool HasLeftDragThreshold
		{
			get
			{
				if (tvUsers.SelectedItem == null) return false;

				double forthHeight = SystemParameters.MinimumVerticalDragDistance * 2;
				double halfWidth = SystemParameters.MinimumHorizontalDragDistance * 2;

				Size dragThreshold = new Size(halfWidth, forthHeight);
				Rect dragRect = new Rect(_currentMousePos, dragThreshold);
				// The box is twice the system minimum drag distance on each axis, shifted back by
				// half, so it spans the press point plus or minus the minimum. If the minimum were
				// 4 and the press was at (100,50), the box would run 96..104 by 46..54, and a move
				// to (105,50) would start a drag.
				dragRect.Offset(dragThreshold.Width / -2, dragThreshold.Height / -2);

				Point currentMousePos = MouseUtilities.GetMousePosition(tvUsers);

				return !dragRect.Contains(currentMousePos);
			}
		}

		/// <summary>
		/// Copies the return properties of the user list method into a fresh list and, through the
		/// ref argument, also sets _userSmartObject, which the user field parts are initialised
		/// with.
		/// </summary>
		private List<SourceCode.SmartObjects.Client.SmartProperty> UserProperties
		{
            get
            {
                if (!_groupPropertiesInitialized)
                {
                    _userProperties = new List<SmartProperty>();
                    PopulateSmartProperties(ref _userSmartObject, _userProperties, UserBrowserHelper.cGetUsersName, UserBrowserHelper.cGetUsersMethod);
                }
                return _userProperties;
            }
		}

		/// <summary>
		/// Same as for users; after the first read the list is cached and the flag is set.
		/// </summary>
		public List<SourceCode.SmartObjects.Client.SmartProperty> GroupProperties
		{
			get
			{
				if (!_groupPropertiesInitialized)
				{
					_groupProperties = new List<SmartProperty>();
					PopulateSmartProperties(ref _groupSmartObject, _groupProperties, UserBrowserHelper.cGetGroupsName, UserBrowserHelper.cGetGroupsMethod);
					_groupPropertiesInitialized = true;
				}
				return _groupProperties;
			}
		}

		/// <summary>
		/// Built on the first read after a press by GetDragDataObject, which also replaces
		/// _currentDragObject; null when no field part could be built.
		/// </summary>
		private object CurrentDragData
		{
			get
			{
				if (_currentDragData == null)
				{
					_currentDragData = GetDragDataObject();
				}
				return _currentDragData;
			}
		}

		#endregion Properties

		#region Interface Overrides

		/// <summary>
		/// Hooks the tree's drag handlers once the XAML-defined tree exists; Dispose removes the
		/// same three.
		/// </summary>
		protected override void OnInitialized(EventArgs e)
		{
			base.OnInitialized(e);

			tvUsers.PreviewMouseLeftButtonDown += new MouseButtonEventHandler(Users_PreviewMouseLeftButtonDown);
			tvUsers.PreviewMouseMove += new MouseEventHandler(Users_PreviewMouseMove);
			tvUsers.DragLeave += new DragEventHandler(Users_DragLeave);
		}

		#endregion Interface Overrides

		#region Event Methods

		/// <summary>
		/// Starts a new potential drag: records the start point and drops the previous press's
		/// data, so the next drag serializes the node selected now.
		/// </summary>
		private void Users_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			_currentMousePos = MouseUtilities.GetMousePosition(tvUsers);
			
			//Clear state data
			_currentDragObject = null;
			_currentDragData = null;
		}

		private void Users_PreviewMouseMove(object sender, MouseEventArgs e)
		{
			if (Mouse.LeftButton != MouseButtonState.Pressed)
				return;

			if (!HasLeftDragThreshold) return;

			// CurrentDragData must be evaluated before _currentDragObject is used, because reading
			// it the first time creates the DataObject; the && order guarantees that.
			if (tvUsers.SelectedItem != null && CurrentDragData != null)
			{
				_currentDragObject.SetData(DragDataFormat, CurrentDragData);
				// An empty text entry is added alongside the persistable format.
				_currentDragObject.SetData("Text", "");
                // DoDragDrop blocks until the drop completes or is cancelled; only Copy is
                // offered.
                DragDrop.DoDragDrop(tvUsers, _currentDragObject, DragDropEffects.Copy);
			}
		}

		/// <summary>
		/// Reports every effect as allowed once the drag leaves the tree.
		/// </summary>
		private void Users_DragLeave(object sender, DragEventArgs e)
		{
			e.Effects = DragDropEffects.All;
		}

		/// <summary>
		/// Fills labels and choices from resources, then the server-dependent parts. The search
		/// worker is created last, so a search triggered before this handler finishes has no
		/// worker.
		/// </summary>
		private void SearchUsersGroups_Loaded(object sender, RoutedEventArgs e)
		{
			lblSearch.Content = Properties.Resources.lblSearch;
			lblSearchType.Content = Properties.Resources.lblSearchType;
			lblUserProvider.Content = Properties.Resources.lblUserProvider;

			txtSearchText.Focus();
			txtSearchText.TextChanged += new TextChangedEventHandler(SearchText_TextChanged);
			_popupTitle = Properties.Resources.lblFindUsersTitle;

			ComboBoxItem item = new ComboBoxItem();
			// Tag values are the keys GetSearchString switches on; Content is only the displayed
			// text.
			item.Tag = "StartsWith";
			item.Content = Properties.Resources.lblStartsWith;
			cboSearchType.Items.Add(item);

			item = new ComboBoxItem();
			item.Tag = "EndsWith";
			item.Content = Properties.Resources.lblEndsWith;
			cboSearchType.Items.Add(item);

			item = new ComboBoxItem();
			item.Tag = "Contains";
			item.Content = Properties.Resources.lblContains;
			cboSearchType.Items.Add(item);

			item = new ComboBoxItem();
			item.Tag = "Equals";
			item.Content = Properties.Resources.lblEqualTo;
			cboSearchType.Items.Add(item);

			// Selects the starts-with entry by its displayed text.
			cboSearchType.Text = Properties.Resources.lblStartsWith;

			// First server call on load; UserRoleManagerServer connects lazily here.
			_labels = UserRoleManagerServer.GetLabels();

			ArrayList labelList = new ArrayList();

			foreach (string sItem in _labels)
			{
				ComboBoxItem lblItem = new ComboBoxItem();
				lblItem.Tag = sItem;
				lblItem.Content = sItem;

				labelList.Add(sItem);
			}

			// Provider names appear alphabetically, and the first name after sorting becomes the
			// default because Text is only set while it is still empty.
			labelList.Sort();

			foreach (string providerName in labelList)
			{
				cboSearchProvider.Items.Add(providerName);
				if (string.IsNullOrEmpty(cboSearchProvider.Text))
				{
					cboSearchProvider.Text = providerName;
				}
			}

			InitializeRibbon();

			_searchWorker = new BackgroundWorker();
			_searchWorker.WorkerSupportsCancellation = true;
			_searchWorker.DoWork += new DoWorkEventHandler(SearchWorker_DoWork);
			_searchWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(SearchWorkerCompleted);
		}

		/// <summary>
		/// The clear-all button is enabled only while the search text has non-blank content; the
		/// null check covers text changes before the ribbon exists.
		/// </summary>
		private void SearchText_TextChanged(object sender, TextChangedEventArgs e)
		{
			if (_removeAllRibbonItem != null)
			{
				if (!string.IsNullOrEmpty(txtSearchText.DesignTimeValue.Trim()))
				{
					_removeAllRibbonItem.IsEnabled = true;
				}
				else
				{
					_removeAllRibbonItem.IsEnabled = false;
				}
			}
		}

		/// <summary>
		/// Fires as soon as DoWork returns, which is right after RunSearch is posted, so it can
		/// re-enable the button before the search has run; RunSearch enables it again itself.
		/// </summary>
		private void SearchWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			_searchRibbonItem.IsEnabled = true;
		}

		/// <summary>
		/// Runs on a worker thread but only queues RunSearch on the dispatcher at normal priority.
		/// </summary>
		private void SearchWorker_DoWork(object sender, DoWorkEventArgs e)
		{
			this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new SearchDelegate(RunSearch));
		}

		/// <summary>
		/// Clearing DataContext removes the current results along with the text.
		/// </summary>
		private void _removeAllRibbonItem_Click(object sender, RoutedEventArgs e)
		{
			txtSearchText.Clear();
			txtSearchText.Focus();
			this.DataContext = null;
		}

		/// <summary>
		/// Search stays disabled until completion, so RunWorkerAsync is not called while the worker
		/// is still busy; BackgroundWorker throws in that case.
		/// </summary>
		private void _searchRibbonItem_Click(object sender, RoutedEventArgs e)
		{
			_searchRibbonItem.IsEnabled = false;
			_searchWorker.RunWorkerAsync();
		}

		#endregion Event Methods

		#region User Methods

		internal void WindowCancelClick(object sender, RoutedEventArgs e)
		{
			this._canvasModalWindow.Close();
		}

		/// <summary>
		/// Shared by the OK click and key-up. A PreviewKeyUp routed here starts a search, leaves
		/// the window open and is marked handled so it goes no further. Any other event inserts the
		/// selected node and closes the window.
		/// </summary>
		internal void WindowOKClick(object sender, RoutedEventArgs e)
		{
            if (e.RoutedEvent.Name.Equals("PreviewKeyUp"))
            {
                e.Handled = true;
                _searchRibbonItem.IsEnabled = false;
                _searchWorker.RunWorkerAsync();
                return;
            }
			
            // With no bound text box, or when no field part can be built, the window just closes.
            if (BoundK2TextBox != null)
			{
				UserFieldPart userActionFieldPart = GetUserFieldPart();
				if (userActionFieldPart != null)
				{
					BoundK2TextBox.InsertFieldPart(userActionFieldPart, BoundK2TextBox.CaretPosition);
				}
			}

			this._canvasModalWindow.Close();
		}

		/// <summary>
		/// This method displays the error message in form of a tooltip over the control passed into it.
		/// </summary>
		public void ShowK2Error(object applyToControl, string ErrorMessage)
		{
			// Controls are matched by reference, so a repeat error on the same control updates and
			// re-shows its existing popup instead of adding another.
			bool isApplied = false;
			//Check if already error displayed for the same control
			foreach (K2Error k2Err in _k2errList)
			{
				if (k2Err.PlacementControl == applyToControl)
				{
					k2Err.ErrorMessage = ErrorMessage;

					k2Err.Header = "Error";
					k2Err.Show();
					isApplied = true;
					break;
				}
			}

			if (isApplied == false)
			{
				K2Error k2err = new K2Error(applyToControl as Control);

				k2err.ErrorMessage = ErrorMessage;
				k2err.Header = "Error";
				k2err.Show();
				_k2errList.Add(k2err);
			}
		}

		/// <summary>
		/// This method hides the error message in form of a tooltip over the control passed into it.
		/// </summary>
		public void HideK2Error(object applyToControl)
		{
			// Closes only the first popup for the control; it stays in the list, so a later
			// ShowK2Error reuses it.
			foreach (K2Error k2Err in _k2errList)
			{
				if (k2Err.PlacementControl == applyToControl)
				{
					k2Err.Close();
					break;
				}
			}
		}

		/// <summary>
		/// Turns the tree selection into a field part. A user or group node is wrapped as a
		/// synthetic FQN property of itself, while a property node is used directly and sets
		/// isUserProperty; any other selection yields null.
		/// </summary>
		private UserFieldPart GetUserFieldPart()
		{
			UserFieldPart userFieldPart = null;

			bool isUserProperty = false;
			ObservableUserProperty userProperty = null;

			if (tvUsers.SelectedItem is ObservableUser)
			{
				ObservableUser user = tvUsers.SelectedItem as ObservableUser;
				userProperty = new ObservableUserProperty(UserBrowserHelper.cFqnProperty, UserBrowserHelper.cFqnProperty, user);
			}
			else if (tvUsers.SelectedItem is ObservableUserProperty)
			{
				isUserProperty = true;
				userProperty = tvUsers.SelectedItem as ObservableUserProperty;
			}

			if (userProperty != null)
			{
				string selectedUser = String.Empty;
				if (UserRoleManagerServer != null)
				{
					// The name used in field parts is the owner's FQN when present, otherwise the
					// server's formatted name prefixed with the label. For label L and a formatted
					// name "N", the result is "L:N"; a formatted name already containing "L:" is
					// kept as is.
					if (!string.IsNullOrEmpty(userProperty.Owner.FQN))
					{
						selectedUser = userProperty.Owner.FQN;
					}
					else
					{
						selectedUser = UserRoleManagerServer.FormatItemName(userProperty.Owner.UserName, userProperty.Owner.LabelName);
						string lblPrefix = userProperty.Owner.LabelName + ":";
						if (!selectedUser.Contains(lblPrefix))
						{
							selectedUser = lblPrefix + selectedUser;
						}
					}
				}

				// The system type decides user versus group, compared case-insensitively; whether
				// a property node was selected then picks the whole-object builder or the
				// single-property builder.
				if (userProperty.Owner.SystemType.Equals("User", StringComparison.InvariantCultureIgnoreCase))
				{
					if (isUserProperty)
					{
						userFieldPart = GetUserPropertyDragDataObject(selectedUser, userProperty.SystemName);
					}
					else
					{
						userFieldPart = GetUserDragDataObject(selectedUser, userProperty.Owner.UserName);
					}
				}
				else if (isUserProperty)
				{
					userFieldPart = GetGroupPropertyDragDataObject(selectedUser, userProperty.SystemName);
				}
				else
				{
					userFieldPart = GetGroupDragDataObject(selectedUser);
				}
			}
			return userFieldPart;
		}

		/// <summary>
		/// Creates a fresh DataObject each time and stores the serialized field part stream as the
		/// cached drag data, which stays null if no part was built.
		/// </summary>
		private object GetDragDataObject()
		{
			_currentDragObject = new DataObject();
			_currentDragData = null;

			UserFieldPart userFieldPart = GetUserFieldPart();

			if (userFieldPart != null)
			{
				_currentDragData = userFieldPart.CloneToStream();
			}

			return _currentDragData;
		}

		/// <summary>
		/// Builds a value-type user part: the user SmartObject's get-user method takes the selected
		/// name as its FQN input and returns FQN. On failure the error is shown and whatever was
		/// built so far is returned, either null or a partly configured part.
		/// </summary>
		private UserFieldPart GetUserDragDataObject(String selectedUser, String displayName)
		{
			UserFieldPart userFieldPart = null;
			try
			{
				userFieldPart = new UserFieldPart(selectedUser, displayName, UserFieldPart.UserPartTypes.User);
				userFieldPart.IsValueType = true;
				userFieldPart.SmartObjectFieldPart.Initialize(UserSmartObject, UserBrowserHelper.cGetUserMethod, false);
				userFieldPart.SmartObjectFieldPart.Server = DesignHelper.GetDefaultFieldFromEnvironment(typeof(Workflow.Design.EnvironmentSettings.SmartObjectField));
				userFieldPart.SmartObjectFieldPart.Properties.Inputs[UserBrowserHelper.cFqnProperty].Values[0] = new K2Field(new ValueTypePart(selectedUser));
				userFieldPart.SmartObjectFieldPart.Properties.Returns[UserBrowserHelper.cFqnProperty].IsSelected = true;
			}
			catch (Exception ex)
			{
                UserBrowserHelper.ShowErrorMessage(_canvasModalWindow.WindowHandle, ex);
			}
			return userFieldPart;
		}

		/// <summary>
		/// Like the whole-user builder, but not a value type, and it returns the chosen property
		/// propName instead of FQN.
		/// </summary>
		private UserFieldPart GetUserPropertyDragDataObject(String selectedUser, String propName)
		{
			UserFieldPart userFieldPart = null;
			try
			{
				userFieldPart = new UserFieldPart(selectedUser, UserFieldPart.UserPartTypes.User);
				userFieldPart.IsValueType = false;
				userFieldPart.SmartObjectFieldPart.Initialize(UserSmartObject, UserBrowserHelper.cGetUserMethod, false);
				userFieldPart.SmartObjectFieldPart.Server = DesignHelper.GetDefaultFieldFromEnvironment(typeof(Workflow.Design.EnvironmentSettings.SmartObjectField));
				userFieldPart.SmartObjectFieldPart.Properties.Inputs[UserBrowserHelper.cFqnProperty].Values[0] = new K2Field(new ValueTypePart(selectedUser));
				userFieldPart.SmartObjectFieldPart.Properties.Returns[propName].IsSelected = true;
			}
			catch (Exception ex)
			{
                UserBrowserHelper.ShowErrorMessage(_canvasModalWindow.WindowHandle, ex);
			}
			return userFieldPart;
		}

		/// <summary>
		/// The group part is a list built on the user SmartObject's group-users method, called with
		/// list set to true. It takes the provider label and group name as inputs and returns FQN.
		/// The label is taken from the combo box as shown, without the colon stripping that
		/// FindGroups applies.
		/// </summary>
		private UserFieldPart GetGroupDragDataObject(string selectedGroup)
		{
			UserFieldPart userFieldPart = null;
			try
			{
				userFieldPart = new UserFieldPart(selectedGroup, UserFieldPart.UserPartTypes.Group);
				userFieldPart.IsList = true;
				userFieldPart.SmartObjectFieldPart.Initialize(UserSmartObject, UserBrowserHelper.cGetGroupUsersMethod, true);
				userFieldPart.SmartObjectFieldPart.Server = DesignHelper.GetDefaultFieldFromEnvironment(typeof(Workflow.Design.EnvironmentSettings.SmartObjectField));
				userFieldPart.SmartObjectFieldPart.Properties.Inputs[UserBrowserHelper.cGroupLabelNameProperty].Values[0] = new K2Field(new ValueTypePart(cboSearchProvider.Text));
				userFieldPart.SmartObjectFieldPart.Properties.Inputs[UserBrowserHelper.cGroupNameProperty].Values[0] = new K2Field(new ValueTypePart(selectedGroup));
				userFieldPart.SmartObjectFieldPart.Properties.Returns[UserBrowserHelper.cFqnProperty].IsSelected = true;
			}
			catch (Exception ex)
			{
                UserBrowserHelper.ShowErrorMessage(_canvasModalWindow.WindowHandle, ex);
			}
			return userFieldPart;
		}

		/// <summary>
		/// A group property part uses the group SmartObject and its get-group method, with the
		/// selected group name as the FQN input and propName as the return.
		/// </summary>
		private UserFieldPart GetGroupPropertyDragDataObject(string selectedGroup, String propName)
		{
			UserFieldPart userFieldPart = null;
			try
			{
				userFieldPart = new UserFieldPart(selectedGroup, UserFieldPart.UserPartTypes.Group);
				userFieldPart.IsValueType = false;
				userFieldPart.SmartObjectFieldPart.Initialize(GroupSmartObject, UserBrowserHelper.cGetGroupMethod, false);
				userFieldPart.SmartObjectFieldPart.Server = DesignHelper.GetDefaultFieldFromEnvironment(typeof(Workflow.Design.EnvironmentSettings.SmartObjectField));
				userFieldPart.SmartObjectFieldPart.Properties.Inputs[UserBrowserHelper.cFqnProperty].Values[0] = new K2Field(new ValueTypePart(selectedGroup));
				userFieldPart.SmartObjectFieldPart.Properties.Returns[propName].IsSelected = true;
			}
			catch (Exception ex)
			{
                UserBrowserHelper.ShowErrorMessage(_canvasModalWindow.WindowHandle, ex);
			}
			return userFieldPart;
		}

		/// <summary>
		/// Converts a GDI bitmap resource into a WPF Image by encoding it as PNG; it is used for
		/// the ribbon icons.
		/// </summary>
		public Image GetImage(System.Drawing.Bitmap image)
		{
			Image systemImage = new Image();
			systemImage.Source = SourceCode.Workflow.WizardFramework.Controls.CommonMethods.CreateBitmapFromSource(image, ImageFormat.Png);
			return systemImage;
		}

		/// <summary>
		/// Search starts enabled; clear-all starts disabled until text is typed or a search returns
		/// results.
		/// </summary>
		private void InitializeRibbon()
		{
			_searchRibbonItem = new K2RibbonItem();
			_searchRibbonItem.SetContent(Properties.Resources.lblRibbonSearch, GetImage(Properties.Resources.Search));
			_searchRibbonItem.Click += new RoutedEventHandler(_searchRibbonItem_Click);
			_searchRibbonItem.IsEnabled = true;

			actionRibbon.Items.Add(_searchRibbonItem);

			actionRibbon.Items.Add(new K2RibbonSeperator());

			_removeAllRibbonItem = new K2RibbonItem();
			
			_removeAllRibbonItem.SetContent(Properties.Resources.lblRibbonClearAll, GetImage(Properties.Resources.RemoveAll));
			_removeAllRibbonItem.Click += new RoutedEventHandler(_removeAllRibbonItem_Click);
			_removeAllRibbonItem.IsEnabled = false;

			actionRibbon.Items.Add(_removeAllRibbonItem);
		}

		/// <summary>
		/// Builds the provider query pattern. It trims the text, strips any asterisks the user
		/// typed, then adds wildcards according to the search-type tag. For example, " smi*th "
		/// becomes "*smith*" with Contains, "*smith" with EndsWith and "smith" with Equals.
		/// </summary>
		private string GetSearchString()
		{
			string searchText = txtSearchText.DesignTimeValue.Trim();

			searchText = searchText.Replace("*", String.Empty);

			ComboBoxItem selectedItem = cboSearchType.SelectedItem as ComboBoxItem;
			if (selectedItem.Tag != null)
			{
				switch (selectedItem.Tag.ToString())
				{
					case "StartsWith":
						searchText += "*";
						break;
					case "EndsWith":
						searchText = "*" + searchText;
						break;
					case "Contains":
						searchText = "*" + searchText + "*";
						break;
				}
			}

			return searchText;
		}

		/// <summary>
		/// Creates one node per SmartObject property, each pointing back at its owner so
		/// GetUserFieldPart can reach the user or group.
		/// </summary>
		private List<ObservableUserProperty> CreatePropertyCollection(List<SourceCode.SmartObjects.Client.SmartProperty> smartProperties, ObservableUser owner)
		{
			List<ObservableUserProperty> userPropertyCollection = new List<ObservableUserProperty>();
			foreach (SmartProperty property in smartProperties)
			{
				ObservableUserProperty userProperty = new ObservableUserProperty();
				userProperty.Owner = owner;
				userProperty.SystemName = property.Name;
				userProperty.DisplayName = property.Metadata.DisplayName;

				userPropertyCollection.Add(userProperty);
			}
			return userPropertyCollection;
		}

		/// <summary>
		/// Users come first, then groups, in one collection; both searches use the same pattern and
		/// provider. Blank search text leaves the previous results in place and only re-enables
		/// search. Any exception is reported and stops the rest of the search.
		/// </summary>
		private void RunSearch()
		{
			try
			{
				if (!string.IsNullOrEmpty(txtSearchText.DesignTimeValue.Trim()))
				{
					string searchText = GetSearchString();
					ObservableCollection<ObservableUser> treeSource = new ObservableCollection<ObservableUser>();

					// Read before the user search, so _userSmartObject and the property list are
					// loaded before the nodes are built.
					List<SmartProperty> userProps = this.UserProperties;

					IUserCollection users = this.FindUsers(searchText, null);
					if (users != null)
					{
						foreach (IUser user in users)
						{
							ObservableUser owner = new ObservableUser(user, cboSearchProvider.Text);
							owner.SmartProperties = CreatePropertyCollection(userProps, owner);

							treeSource.Add(owner);
						}
					}

					List<SmartProperty> groupProps = this.GroupProperties;

					IGroupCollection groups = this.FindGroups(searchText);
					if (groups != null)
					{
						foreach (IGroup group in groups)
						{
							ObservableUser owner = new ObservableUser(group, cboSearchProvider.Text);
							owner.SmartProperties = CreatePropertyCollection(groupProps, owner);

							treeSource.Add(owner);
						}
					}

					// Replaces the previous results in a single assignment.
					this.DataContext = treeSource;

					if (treeSource.Count > 0)
					{
						_removeAllRibbonItem.IsEnabled = true;
					}
				}
				_searchRibbonItem.IsEnabled = true;
			}
			catch (Exception ex)
			{
				UserBrowserHelper.ShowErrorMessage(_canvasModalWindow.WindowHandle, ex);
			}
		}

		/// <summary>
		/// Asks the provider, with colons removed from the label, for its group query properties.
		/// It then sends a query where only the name property carries the pattern and every other
		/// property is null; an empty pattern is sent as null.
		/// </summary>
		private IGroupCollection FindGroups(string groupname)
		{
			Dictionary<string, object> quaries = new Dictionary<string, object>();
			groupname = (!String.IsNullOrEmpty(groupname) ? groupname : null);

			IDictionary<string, string> groupProps = UserRoleManagerServer.QueryGroupProperties(cboSearchProvider.Text.Replace(":", String.Empty));
			foreach (KeyValuePair<string, string> prop in groupProps)
			{
				if (prop.Key == Properties.Resources.propName)
				{
					quaries.Add(prop.Key, groupname);
				}
				else
				{
					quaries.Add(prop.Key, null);
				}
			}

			return UserRoleManagerServer.FindGroups(null, quaries, cboSearchProvider.Text.Replace(":", String.Empty));
		}

		/// <summary>
		/// Same shape as FindGroups but for users, with the email property also set; RunSearch
		/// passes a null email, so only the name is filtered.
		/// </summary>
		private IUserCollection FindUsers(string name, string email)
		{
			Dictionary<string, object> quaries = new Dictionary<string, object>();
			email = (!String.IsNullOrEmpty(email) ? email : null);
			name = (!String.IsNullOrEmpty(name) ? name : null);

			IDictionary<string, string> groupProps = UserRoleManagerServer.QueryUserProperties(cboSearchProvider.Text.Replace(":", String.Empty));
			foreach (KeyValuePair<string, string> prop in groupProps)
			{
				if (prop.Key == Properties.Resources.propName)
				{
					quaries.Add(prop.Key, name);
				}
				else if (prop.Key == Properties.Resources.propEmail)
				{
					quaries.Add(prop.Key, email);
				}
				else
				{
					quaries.Add(prop.Key, null);
				}
			}

			return UserRoleManagerServer.FindUsers(null, quaries, cboSearchProvider.Text.Replace(":", String.Empty));
		}

		/// <summary>
		/// Loads the named SmartObject from the configured host server into targetSmartObject,
		/// passed by ref so the field itself is set, and appends the return properties of its
		/// methodName list method. A failure is shown and leaves the list partly filled or empty;
		/// the server object is disposed either way.
		/// </summary>
		private void PopulateSmartProperties(ref SmartObjects.Client.SmartObject targetSmartObject, List<SmartProperty> targetCollection, string smartObjectName, string methodName)
		{
			SourceCode.Workflow.Common.HostedServers.SmartObjects smartObjects = null;

			try
			{
                smartObjects = new SourceCode.Workflow.Common.HostedServers.SmartObjects(SourceCode.Configuration.ConfigurationManager.HostServer);

				targetSmartObject = smartObjects.GetSmartObject(smartObjectName);
				if (targetSmartObject != null)
				{
					foreach (SmartProperty item in targetSmartObject.ListMethods[methodName].ReturnProperties)
					{
						targetCollection.Add(item);
					}
				}
			}
			catch (Exception ex)
			{
                UserBrowserHelper.ShowErrorMessage(_canvasModalWindow.WindowHandle, ex);
			}
			finally
			{
				if (smartObjects != null)
				{
					smartObjects.Dispose();
				}
			}
		}

		#endregion User Methods

        #region IDisposable Members

        public void Dispose()
        {
            this.Dispose(true);
        }

        /// <summary>
        /// Only Dispose(true) calls this here. The disposing branch unhooks handlers, disposes the
        /// connections, worker, bound text box, ribbon items and error popups, and drops the named
        /// controls; the fields after it are cleared in both cases.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.Loaded -= new RoutedEventHandler(SearchUsersGroups_Loaded);

                if ((_userRoleManager != null) && (_userRoleManager.Connection != null))
                {
                    if (_userRoleManager.Connection != null) _userRoleManager.Connection.Dispose();
                }
                if ((_userRoleManagerServer != null) && (_userRoleManagerServer.Connection != null))
                {
                    if (_userRoleManagerServer.Connection != null) _userRoleManagerServer.Connection.Dispose();
                }
                if (_searchWorker != null)
                {
                    _searchWorker.Dispose();
                }
                if (_boundK2TextBox != null)
                {
                    _boundK2TextBox.Dispose();
                }
                if (_userProperties != null)
                {
                    _userProperties.Clear();
                }
                if (_groupProperties != null)
                {
                    _groupProperties.Clear();
                }
                if (_searchRibbonItem != null)
                {
                    _searchRibbonItem.Dispose();
                }
                if (_removeAllRibbonItem != null)
                {
                    _removeAllRibbonItem.Click -= new RoutedEventHandler(_removeAllRibbonItem_Click);
                    _removeAllRibbonItem.Dispose();
                }
                if (tvUsers != null)
                {
                    tvUsers.PreviewMouseLeftButtonDown -= new MouseButtonEventHandler(Users_PreviewMouseLeftButtonDown);
                    tvUsers.PreviewMouseMove -= new MouseEventHandler(Users_PreviewMouseMove);
                    tvUsers.DragLeave -= new DragEventHandler(Users_DragLeave);
                }
                if (_searchWorker != null)
                {
                    _searchWorker.DoWork -= new DoWorkEventHandler(SearchWorker_DoWork);
                    _searchWorker.RunWorkerCompleted -= new RunWorkerCompletedEventHandler(SearchWorkerCompleted);
                }
                if (txtSearchText != null)
                {
                    txtSearchText.TextChanged -= new TextChangedEventHandler(SearchText_TextChanged);
                }
                if (_searchRibbonItem != null)
                {
                    _searchRibbonItem.Click -= new RoutedEventHandler(_searchRibbonItem_Click);
                }

                // After their connections are disposed, DeleteConnection is called on each manager
                // as well.
                if (_userRoleManager != null) _userRoleManager.DeleteConnection();
                if (_userRoleManagerServer != null) _userRoleManagerServer.DeleteConnection();

                if (_k2errList != null)
                {
                    foreach (K2Error k2err in _k2errList)
                    {
                        k2err.Dispose();
                    }
                    _k2errList.Clear();
                }

                cboSearchType = null;
                actionRibbon = null;
                cboSearchProvider = null;
                lblSearch = null;
                lblSearchType = null;
                lblUserProvider = null;
                tvUsers = null;
                txtSearchText = null;
                Border = null;
            }

            _k2errList = null;
            _userRoleManager = null;
            _userRoleManagerServer = null;
            _removeAllRibbonItem = null;
            _searchRibbonItem = null;

            _labels = null;
            _defaultLabel = null;
            _popupTitle = null;
            _userSmartObject = null;
            _groupSmartObject = null;
            _canvasModalWindow = null;
            _searchRibbonItem = null;
            _searchWorker = null;
            _dragItem = null;
            _boundK2TextBox = null;
            _userProperties = null;
            _groupProperties = null;
            _currentDragObject = null;
            _currentDragData = null;
        }

        #endregion
    }
}
