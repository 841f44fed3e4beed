/*
 * Backs a WPF "add reference" canvas whose tabs offer .NET, COM, project, web and service
 * references. Each tab's picker control is built the first time its tab is shown, hooked to
 * selection (and, on three tabs, double-click) events, and added to that tab's host panel.
 * References picked through Browse, Select or double-click go into _selectedItems, the list shown
 * in lvSelectedItems, with duplicates skipped; the modal window's OK button is enabled when an
 * item is added and disabled when the list empties. On OK, COM, .NET and project items are all
 * checked against the project's reference collection before any is added. CanvasModalWindow must
 * be set before the canvas loads.
 */
#pragma warning disable 1591

namespace SourceCode.Workflow.Wizards.References.Project
{
	using System;
	using System.Collections.Generic;
	using System.Collections.Specialized;
	using System.Linq;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Documents;
	using System.Windows.Input;
	using SourceCode.Framework;
	using SourceCode.ProjectSystem;
	using Microsoft.Win32;
	using System.Reflection;
	using System.IO;
	using System.Reflection.Emit;
	using WinForms = System.Windows.Forms;
	using SourceCode.Workflow.Design.References;
	using ProjectResources = SourceCode.Workflow.Wizards.References.Project.Resources;

	/// <summary>
	/// Interaction logic for ProjectReferenceCanvas.xaml
	/// </summary>
	public partial class ProjectReferenceCanvas : Canvas
	{

		private string _popupTitleString;
		/// <summary>
		/// Positions of the tabs in tabReferences; InvalidateVisuals and Ticker_Tick switch on
		/// these, and Select_Click uses the same numbers as literals.
		/// </summary>
		private const int _netIndex = 0;
		private const int _comIndex = 1;
		private const int _projectIndex = 2;
		private const int _webIndex = 3;
		private const int _serviceIndex = 4;
		/// <summary>
		/// -1 means no tab has been shown yet, which makes Refresh a no-op; otherwise the last tab
		/// index InvalidateVisuals was run for.
		/// </summary>
		private int _cachedIndex = -1;
		/// <summary>
		/// Fed into the lblComponentFiles resource format in Browse_Click; the part after the bar
		/// is the pattern the file dialog matches.
		/// </summary>
		private const string _cfileExtensions = "(*.dll;*.tlb;*.olb;*.ocx;*.exe;*.manifest)|*.dll;*.tlb;*.olb;*.ocx;*.exe;*.manifest";

		private IModalWindow _canvasModalWindow;
		private IProject _currentProject;
		private ReferenceItemCollection _selectedItems;
		private ProjectReferenceCollection _projectReferenceCollection;
		private ProjectReferencesPropertyWizardDefinition _projectReferencesPropertyWizardDefinition;

		private UserControl _assemblyReferenceControl;
		private UserControl _comReferenceControl;
		private UserControl _projectReferenceControl;
		private UserControl _webReferenceControl;
		private UserControl _serviceReferenceControl;


		/// <summary>
		/// Static, so the flag is shared by every instance of this canvas; it marks that a
		/// one-second key-buffer timer is already running.
		/// </summary>
		private static bool _isTicking;
		private bool _isOkEnabled;
		private WinForms.Timer _ticker;
		/// <summary>
		/// Holds the letters and digits typed since the timer started; emptied after each tick.
		/// </summary>
		private string _keysPressed;

		#region Constructor

		public ProjectReferenceCanvas(ProjectReferencesPropertyWizardDefinition projectReferencesPropertyWizardDefinition,
			ProjectReferenceCollection projectReferenceCollection, IProject currentProject)
		{
			_selectedItems = new ReferenceItemCollection();
			_currentProject = currentProject;
			_projectReferencesPropertyWizardDefinition = projectReferencesPropertyWizardDefinition;
			_projectReferenceCollection = projectReferenceCollection;
			this.InitializeComponent();

			// With the project-references feature off, the project tab is both disabled and
			// collapsed, so it cannot be chosen.
			if (!K2LicenseProvider.IsFeatureEnabled("Allow Project References"))
			{
				this.tabItemProject.IsEnabled = false;
				this.tabItemProject.Visibility = Visibility.Collapsed;
			}
		}
		#endregion

		#region Properties
		/// <summary>
		/// Created on first use with a 1000 ms interval; Ticker_Tick stops it, so each start gives
		/// a single tick.
		/// </summary>
		private WinForms.Timer Ticker
		{
			get
			{
				if (this._ticker == null)
				{
					this._ticker = new WinForms.Timer();
					this._ticker.Interval = 1000;
					this._ticker.Tick += new EventHandler(Ticker_Tick);
				}
				return this._ticker;
			}
		}

		/// <summary>
		/// Gets and sets the modal window title string
		/// </summary>
		public string PopupTitleString
		{
			get
			{
				// A null or empty title falls back to the resource title, so assigning an empty
				// string restores the default.
				if (string.IsNullOrEmpty(this._popupTitleString))
				{
					this._popupTitleString = ProjectResources.Resources.titleAddReference;
				}
				return this._popupTitleString;
			}
			set
			{
				this._popupTitleString = value;
			}
		}
		internal IModalWindow CanvasModalWindow
		{
			get { return _canvasModalWindow; }
			set { _canvasModalWindow = value; }
		}

		#endregion

		#region Methods

		/// <summary>
		/// Runs one second after the first key of a burst, stops the timer so it fires once, and
		/// hands the buffered keys to the current tab's control; on the web and service tabs the
		/// keys are dropped, but the buffer is still cleared.
		/// </summary>
		private void Ticker_Tick(object sender, EventArgs e)
		{
			Ticker.Stop();
			_isTicking = false;
			switch (this.tabReferences.SelectedIndex)
			{
				case _netIndex:
					(_assemblyReferenceControl as IReferenceControl).OnKeysPressed(_keysPressed);
					break;
				case _comIndex:
					(_comReferenceControl as IReferenceControl).OnKeysPressed(_keysPressed);
					break;
				case _projectIndex:
					(_projectReferenceControl as IReferenceControl).OnKeysPressed(_keysPressed);
					break;
			}
			_keysPressed = string.Empty;
		}

		/// <summary>
		/// Each load starts with an empty selection and OK disabled, so CanvasModalWindow must
		/// already be assigned here.
		/// </summary>
		private void ProjectReferenceCanvas_Loaded(object sender, RoutedEventArgs e)
		{
			//Reset the collection
			this._selectedItems.Clear();

			_canvasModalWindow.DisableButton(ModalWindowButtonTypes.OK);

			var serviceReference = _serviceReferenceControl as ServiceReferenceControl;
		}

		/// <summary>
		/// Each chosen file is read with AssemblyName.GetAssemblyName; a file that is not a managed
		/// assembly (BadImageFormatException) or cannot be read shows an error and is skipped,
		/// while the others become .NET reference items with the file name, full path and assembly
		/// version.
		/// </summary>
		private void Browse_Click(object sender, RoutedEventArgs e)
		{
			WinForms.OpenFileDialog browseComponents = new WinForms.OpenFileDialog();
			browseComponents.Multiselect = true;
			browseComponents.DefaultExt = ".dll";
			browseComponents.Filter = string.Format(ProjectResources.Resources.lblComponentFiles, _cfileExtensions);
			WinForms.DialogResult result = browseComponents.ShowDialog();

			if (result == WinForms.DialogResult.OK)
			{
				foreach (string file in browseComponents.FileNames)
				{
					bool isAssembly = false;
					AssemblyName assemblyName = null;
					FileInfo fileInfo = null;
					try
					{
						fileInfo = new FileInfo(file);
						assemblyName = AssemblyName.GetAssemblyName(file);
						isAssembly = true;
					}
					catch (BadImageFormatException bifEx)
					{
						Common.ShowDetailedMessage(_canvasModalWindow.WindowHandle, ModalWindowIconTypes.OkNotOK, string.Format(ProjectResources.Resources.errorUnmanagedAssembly, file), bifEx.ToString());
					}
					catch (Exception ex)
					{
						Common.ShowDetailedMessage(_canvasModalWindow.WindowHandle, ModalWindowIconTypes.OkNotOK, string.Format(ProjectResources.Resources.errorAssemblyFile, file), ex.ToString());
					}
					if (isAssembly)
					{
						ReferenceItem item = new ReferenceItem();
						item.Name = fileInfo.Name;
						item.Location = fileInfo.FullName;
						item.Version = assemblyName.Version.ToString();
						item.Runtime = RuntimeTypes.Net;

						// Only references not already in the list are added; adding one enables
						// OK.
						if (!this._selectedItems.Contains(item, true, true))
						{
							this._isOkEnabled = true;
							_canvasModalWindow.EnableButton(ModalWindowButtonTypes.OK);

							this._selectedItems.Add(item);
						}
					}
				}
				// Rebinds the list to the collection after the batch of files.
				this.lvSelectedItems.DataContext = _selectedItems;
			}
		}

		/// <summary>
		/// Asks the current tab's control for its chosen references and appends those not already
		/// listed; any exception is swallowed, leaving the list as it was at that point.
		/// </summary>
		private void Select_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				ReferenceItem[] results = null;
				IReferenceControl referenceControl = null;
				switch (this.tabReferences.SelectedIndex)
				{
					case 0:
						results = (_assemblyReferenceControl as IReferenceControl).OnSelectReference();
						referenceControl = (_assemblyReferenceControl as IReferenceControl);
						break;
					case 1:
						results = (_comReferenceControl as IReferenceControl).OnSelectReference();
						referenceControl = (_comReferenceControl as IReferenceControl);
						break;
					case 2:
						results = (_projectReferenceControl as IReferenceControl).OnSelectReference();
						referenceControl = (_projectReferenceControl as IReferenceControl);
						break;
					case 3:
						results = (_webReferenceControl as IReferenceControl).OnSelectReference();
						referenceControl = (_webReferenceControl as IReferenceControl);
						break;
					case 4:
						results = (_serviceReferenceControl as IReferenceControl).OnSelectReference();
						referenceControl = (_serviceReferenceControl as IReferenceControl);
						break;
				}

				if (results != null)
				{
					foreach (var item in results)
					{
						if (!this._selectedItems.Contains(item, true, true))
						{
							this._isOkEnabled = true;
							_canvasModalWindow.EnableButton(ModalWindowButtonTypes.OK);

							this._selectedItems.Add(item);
							// Clears the picker's own selection once one of its items has been
							// taken over into the list.
							referenceControl.SelectedItem = null;
						}
					}
				}
			}
			catch
			{ }
		}

		/// <summary>
		/// The selected items are copied first because the list view is bound to _selectedItems:
		/// removing an item also removes it from lvSelectedItems.SelectedItems, which would change
		/// that collection while it is being enumerated.
		/// </summary>
		private void Remove_Click(object sender, RoutedEventArgs e)
		{
			List<ReferenceItem> referencesToBeRemoved = new List<ReferenceItem>();
			foreach (var selectedItem in this.lvSelectedItems.SelectedItems)
			{
				referencesToBeRemoved.Add(selectedItem as ReferenceItem);
			}

			foreach (ReferenceItem item in referencesToBeRemoved)
			{
				this._selectedItems.Remove(item);
			}

			// An empty list leaves nothing to add, so OK is disabled again.
			if (this._selectedItems.Count <= 0)
			{
				this._isOkEnabled = false;
				_canvasModalWindow.DisableButton(ModalWindowButtonTypes.OK);
			}

			// The removed items were the selection, so Remove is turned off until something new is
			// selected.
			this.btRemove.IsEnabled = false;
		}

		private void TabReferences_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// SelectionChanged is a routed event, so selections in lists inside a tab also reach
			// this handler; comparing with the cached index rebuilds only when the tab itself
			// changes.
			if (tabReferences.SelectedIndex == _cachedIndex)
				return;

			_cachedIndex = tabReferences.SelectedIndex;

			InvalidateVisuals();
		}
		/// <summary>
		/// Same rule as after Remove: an emptied collection disables OK.
		/// </summary>
		private void SelectedItems_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			if (this._selectedItems.Count <= 0)
			{
				this._isOkEnabled = false;
				_canvasModalWindow.DisableButton(ModalWindowButtonTypes.OK);
			}
		}

		private void SelectedItems_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// Remove is usable only while a reference item is selected in the list.
			if (this.lvSelectedItems.SelectedItem is ReferenceItem)
			{
				this.btRemove.IsEnabled = true;
			}
			else
			{
				this.btRemove.IsEnabled = false;
			}
		}

		internal void CanvasModalWindow_CancelClicked(object sender, ModalWindowButtonClickEventArgs e)
		{

		}

		/// <summary>
		/// Works in two passes so nothing is added when any selected reference already exists. The
		/// first pass builds each COM, .NET or project reference and, on a match in the project
		/// collection, shows a message and sets e.Cancelled so the window stays open. The second
		/// pass adds them all. Items of other runtimes fall to the default branch and are not added
		/// here.
		/// </summary>
		internal void CanvasModalWindow_OKClicked(object sender, ModalWindowButtonClickEventArgs e)
		{
			if (!this._isOkEnabled)
			{
				return;
			}

			if (this._projectReferencesPropertyWizardDefinition != null)
			{
				RuntimeTypes runtime;
				foreach (ReferenceItem item in _selectedItems)
				{
					runtime = item.Runtime;
					switch (runtime)
					{
						case RuntimeTypes.Com:
							// The COM version is read as "major.minor", so "2.4" gives major 2 and
							// minor 4; the locale id defaults to 0 unless AdditionalInfo carries
							// an "Lcid" entry.
							string[] versionParts = item.Version.Split('.');
							int majorVersion = int.Parse(versionParts[0]);
							int minorVersion = int.Parse(versionParts[1]);
							int lcid = 0;
							if (item.AdditionalInfo.ContainsKey("Lcid"))
								lcid = Convert.ToInt16(item.AdditionalInfo["Lcid"]);
							COMReference comReference = new COMReference(item.Name, item.ReferenceGuid, majorVersion, minorVersion, lcid);
							if (_projectReferenceCollection.Contains(comReference))
							{
								Common.ShowDetailedMessage(_canvasModalWindow.WindowHandle, ModalWindowIconTypes.OkNotOK, string.Format(ProjectResources.Resources.errorItemContained, "COM", item.Name, item.Version), string.Empty);
								e.Cancelled = true;
								return;
							}
							break;
						case RuntimeTypes.Net:
							SourceCode.ProjectSystem.AssemblyReference assemblyReference = new SourceCode.ProjectSystem.AssemblyReference(item.Location);
							if (_projectReferenceCollection.Contains(assemblyReference))
							{
								Common.ShowDetailedMessage(_canvasModalWindow.WindowHandle, ModalWindowIconTypes.OkNotOK, string.Format(ProjectResources.Resources.errorItemContained, ".NET", item.Name, item.Version), string.Empty);
								e.Cancelled = true;
								return;
							}
							break;
						case RuntimeTypes.Project:
							SourceCode.ProjectSystem.ProjectReference projectRef = new SourceCode.ProjectSystem.ProjectReference(item.Location);
							if (_projectReferenceCollection.Contains(projectRef))
							{
								Common.ShowDetailedMessage(_canvasModalWindow.WindowHandle, ModalWindowIconTypes.OkNotOK, string.Format(ProjectResources.Resources.errorItemContained, "Project", item.Name, item.Version), string.Empty);
								e.Cancelled = true;
								return;
							}
							break;
						default:
							break;
					}
				}

				//Actually add them
				foreach (ReferenceItem item in _selectedItems)
				{
					// Each item is added inside its own try, so one failure shows its message and
					// the remaining items are still added.
					try
					{
						runtime = item.Runtime;
						switch (runtime)
						{
							case RuntimeTypes.Com:
								string[] versionParts = item.Version.Split('.');
								int majorVersion = int.Parse(versionParts[0]);
								int minorVersion = int.Parse(versionParts[1]);
								int lcid = 0;
								if (item.AdditionalInfo.ContainsKey("Lcid"))
									lcid = Convert.ToInt16(item.AdditionalInfo["Lcid"]);
								COMReference comReference = new COMReference(item.Name, item.ReferenceGuid, majorVersion, minorVersion, lcid);
								_projectReferenceCollection.AddItem(comReference);

								break;
							case RuntimeTypes.Net:
								SourceCode.ProjectSystem.AssemblyReference assemblyReference = new SourceCode.ProjectSystem.AssemblyReference(item.Location);
								_projectReferenceCollection.AddItem(assemblyReference);
								break;
							case RuntimeTypes.Project:
								SourceCode.ProjectSystem.ProjectReference projectRef = new SourceCode.ProjectSystem.ProjectReference(item.Location);
								_projectReferenceCollection.AddItem(projectRef);
								break;
							default:
								break;
						}
					}
					catch (Exception ex)
					{
						Common.ShowDetailedMessage(_canvasModalWindow.WindowHandle, ModalWindowIconTypes.OkNotOK, ex.Message, ex.ToString());
					}
				}

			}
		}
		/// <summary>
		/// The first key of a burst starts the timer; later keys only add to the buffer. The
		/// letters and digits of the key's name are appended, so Key.A adds "A" and Key.D5 adds
		/// "D5". Marking the event handled stops it routing further.
		/// </summary>
		private void ProjectReferenceCanvas_KeyUp(object sender, KeyEventArgs e)
		{
			if (!_isTicking)
			{
				_isTicking = true;
				Ticker.Start();
			}
			string key = e.Key.ToString();
			for (int i = 0; i < key.Length; i++)
			{
				if (char.IsLetterOrDigit(key [i]))
				{
					this._keysPressed += key [i];
				}
			}
			e.Handled = true;

		}

		/// <summary>
		/// A double-click adds the item straight to the list, skipping duplicates, without using
		/// the Select button.
		/// </summary>
		private void References_OnDoubleClicked(object sender, DoubleClickEventArgs e)
		{
			if (e.ReferenceItem != null)
			{
				if (!this._selectedItems.Contains(e.ReferenceItem, true, true))
				{
					this._isOkEnabled = true;
					_canvasModalWindow.EnableButton(ModalWindowButtonTypes.OK);

					this._selectedItems.Add(e.ReferenceItem);
				}
			}
		}

		private void Reference_OnSelectionChanged(object sender, EventArgs e)
		{
			// Keeps Select in step with whether the raising control has an item selected.
			var referenceItem = (sender as IReferenceControl).SelectedItem;
			ToggleSelectButton(referenceItem);
		}

		/// <summary>
		/// Once a tab has been shown, reselects it and rebuilds its state.
		/// </summary>
		public void Refresh()
		{
			if (_cachedIndex != -1)
			{
				this.tabReferences.SelectedIndex = _cachedIndex;
				InvalidateVisuals();
			}
		}

		/// <summary>
		/// Shows a wait cursor while the current tab's control is fetched or created, then sets
		/// Browse from the control's AllowBrowseButton and Select from its current selection;
		/// exceptions are swallowed and the finally block always restores the cursor.
		/// </summary>
		private void InvalidateVisuals()
		{
			try
			{
				WinForms.Cursor.Current = WinForms.Cursors.WaitCursor;

				IReferenceControl referenceControl = null;
				switch (this.tabReferences.SelectedIndex)
				{
					case _netIndex:
						NetReferenceControlSelected(ref referenceControl);
						break;
					case _comIndex:
						ComReferenceControlSelected(ref referenceControl);
						break;
					case _projectIndex:
						ProjectReferenceControlSelected(ref referenceControl);
						break;
					case _webIndex:
						WebReferenceControlSelected(ref referenceControl);
						break;
					case _serviceIndex:
						ServiceReferenceControlSelected(ref referenceControl);
						break;
				}
				if (referenceControl != null)
				{
					this.btBrowse.IsEnabled = referenceControl.AllowBrowseButton;
					referenceControl.EnableFocusVisual();
					ToggleSelectButton(referenceControl);
				}
			}
			catch
			{ }
			finally
			{
				WinForms.Cursor.Current = WinForms.Cursors.Default;
			}
		}

		/// <summary>
		/// Creates the control only on the first visit, so its event handlers are subscribed and it
		/// is added to the panel exactly once; later visits just return it through the ref
		/// parameter.
		/// </summary>
		private void NetReferenceControlSelected(ref IReferenceControl currentControl)
		{

			if (_assemblyReferenceControl == null)
			{
				_assemblyReferenceControl = new AssemblyReferenceControl();
				currentControl = _assemblyReferenceControl as IReferenceControl;
				currentControl.OnDoubleClicked += new EventHandler<DoubleClickEventArgs>(References_OnDoubleClicked);
				currentControl.OnSelectionChanged += Reference_OnSelectionChanged;
				ctrlAssemblyReferences.Children.Add(_assemblyReferenceControl);
			}
			else
			{
				currentControl = _assemblyReferenceControl as IReferenceControl;
			}

		}

		private void ComReferenceControlSelected(ref IReferenceControl currentControl)
		{

			if (_comReferenceControl == null)
			{
				_comReferenceControl = new ComReferenceControl();
				currentControl = _comReferenceControl as IReferenceControl;
				currentControl.OnDoubleClicked += new EventHandler<DoubleClickEventArgs>(References_OnDoubleClicked);
				currentControl.OnSelectionChanged += Reference_OnSelectionChanged;
				ctrlComReferences.Children.Add(_comReferenceControl);
			}
			else
			{
				currentControl = _comReferenceControl as IReferenceControl;
			}
		}

		private void ProjectReferenceControlSelected(ref IReferenceControl currentControl)
		{

			if (_projectReferenceControl == null)
			{
				_projectReferenceControl = new ProjectReferenceControl(this._currentProject, this._projectReferenceCollection);
				currentControl = _projectReferenceControl as IReferenceControl;
				currentControl.OnDoubleClicked += new EventHandler<DoubleClickEventArgs>(References_OnDoubleClicked);
				currentControl.OnSelectionChanged += Reference_OnSelectionChanged;
				ctrlProjectReferences.Children.Add(_projectReferenceControl);
			}
			else
			{
				currentControl = _projectReferenceControl as IReferenceControl;
			}
		}

		private void WebReferenceControlSelected(ref IReferenceControl currentControl)
		{

			if (_webReferenceControl == null)
			{
				// The web control gets no double-click handler, so double-clicking there adds
				// nothing to the list.
				_webReferenceControl = new WebReferenceControl(this._currentProject, this);
				currentControl = _webReferenceControl as IReferenceControl;
				currentControl.OnSelectionChanged += new EventHandler<EventArgs>(Reference_OnSelectionChanged);
				ctrlWebReferences.Children.Add(_webReferenceControl);
			}
			else
			{
				currentControl = _webReferenceControl as IReferenceControl;
			}
		}

		private void ServiceReferenceControlSelected(ref IReferenceControl currentControl)
		{
			if (_serviceReferenceControl == null)
			{
				// The service control needs the modal window handle, so this tab cannot be built
				// before CanvasModalWindow is set.
				_serviceReferenceControl = new ServiceReferenceControl(this._currentProject, this._projectReferenceCollection, this._canvasModalWindow.WindowHandle);
				currentControl = _serviceReferenceControl as IReferenceControl;
				currentControl.OnSelectionChanged += new EventHandler<EventArgs>(Reference_OnSelectionChanged);
				ctrlServiceReferences.Children.Add(_serviceReferenceControl);
			}
			else
			{
				// On later visits the handle is assigned again, so the control uses the current
				// modal window's handle.
				if (_serviceReferenceControl is ServiceReferenceControl)
				{
					((ServiceReferenceControl)_serviceReferenceControl).WindowHandle = _canvasModalWindow.WindowHandle;
				}

				currentControl = _serviceReferenceControl as IReferenceControl;
			}
		}

		/// <summary>
		/// Select is enabled only while the current picker has an item selected.
		/// </summary>
		private void ToggleSelectButton(object referenceItem)
		{
			if (referenceItem != null)
			{
				this.btSelect.IsEnabled = true;
			}
			else
			{
				this.btSelect.IsEnabled = false;
			}
		}

		private void ToggleSelectButton(IReferenceControl referenceControl)
		{
			var referenceItem = referenceControl.SelectedItem;
			ToggleSelectButton(referenceItem);
		}

		/// <summary>
		/// Sets up the selected-items list once the XAML is initialized: Remove starts disabled,
		/// multiple selection lets Remove delete several items at once, and the list is bound to
		/// the collection.
		/// </summary>
		protected override void OnInitialized(EventArgs e)
		{
			base.OnInitialized(e);

			this.btRemove.IsEnabled = false;
			this.lvSelectedItems.SelectionMode = SelectionMode.Multiple;
			this.lvSelectedItems.DataContext = this._selectedItems;
			LocalizeControls();

		}

		/// <summary>
		/// Fills labels and button captions from the resource strings after the shared resources
		/// are loaded.
		/// </summary>
		private void LocalizeControls()
		{
			Common.InitializeResources(this);
			lblSelectedItems.Content = ProjectResources.Resources.lblSelectedItems;

			btBrowse.Content = ProjectResources.Resources.btBrowse;
			btSelect.Content = ProjectResources.Resources.btSelect;
			btRemove.Content = ProjectResources.Resources.btRemove;

			lblCOM.Content = ProjectResources.Resources.lblCOM;
			lblNet.Content = ProjectResources.Resources.lblNET;
			lblProject.Content = ProjectResources.Resources.lblProject;
			lblWeb.Content = ProjectResources.Resources.lblWeb;
			lblService.Content = ProjectResources.Resources.lblService;
		}
		#endregion
	}
}

#pragma warning restore 1591
