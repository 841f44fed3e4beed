namespace SourceCode.Workflow.Wizards.IPC
{
	using System.ComponentModel;
	using System.Data;
	using System;
	using System.Resources;
	using System.Windows;
	using SourceCode.Design;
	using SourceCode.Framework;
	using SourceCode.Framework.Data;
	using SourceCode.Framework.Design;
	using SourceCode.Framework.Utilities;
	using SourceCode.Workflow.Authoring;
	using SourceCode.Workflow.Common.IPC;
	using SourceCode.Workflow.Design.IPC;
	using SourceCode.Workflow.VisualDesigners;
	using SourceCode.Workflow.WizardFramework;
	using SourceCode.Workflow.WizardFramework.Controls;
	using SourceCode.Workflow.WizardFramework.Localization;

	/// <summary>
	/// Interaction logic for ProcessBrowserPage.xaml
	/// </summary>
	public partial class ProcessBrowserPage : WizardPage
	{
		#region Fields (2) 

		private string[] _processes;

		string _selectedItem = String.Empty;

		ResManager _resourceManager;
		#endregion Fields 

		#region Constructors (1) 

		/// <summary>
		/// Initializes a new instance of the <see cref="ProcessBrowserPage"/> class.
		/// </summary>
		/// <param name="dataObject">The IPC data object.</param>
		/// <param name="processes">The process names.</param>
		/// <param name="selectedItem">The selected item.</param>
		public ProcessBrowserPage(IPCInternal dataObject, string[] processes, string selectedItem)
			: base(dataObject)
		{
			// The fields must be set before InitializeComponent, because OnInitialized fires while
			// the XAML root loads and reads _processes to fill the list.
			_selectedItem = selectedItem;
			_processes = processes;

			this.InitializeComponent();

			this.PageHelpIndex = "11007";
		}

		#endregion Constructors 

		#region Properties (4) 

		/// <summary>
		/// Gets the selected item.
		/// </summary>
		/// <value>The selected item.</value>
		public string SelectedItem
		{
			get
			{
				if (lstProcesses.SelectedItem == null)
				{
					return String.Empty;
				}

				// Column 0 is the single "name" column built in GetProcesses, so this is the
				// process name as shown in the list.
				return (lstProcesses.SelectedItem as DataRowView).Row.ItemArray[0].ToString();
			}
		}

		#region Private Properties

		/// <summary>
		/// Gets the IPC event.
		/// </summary>
		/// <value>The event.</value>
		private IPCEvent Event
		{
			get
			{
				return ((IPCInternal)this.DataObject).Event;
			}
		}

		/// <summary>
		/// Gets the IPC event item.
		/// </summary>
		/// <value>The event item.</value>
		private IPCEventItem EventItem
		{
			get
			{
				return ((IPCInternal)this.DataObject).EventItem;
			}
		}

		/// <summary>
		/// Gets the wizard definition.
		/// </summary>
		/// <value>The wizard definition.</value>
		private IPCWizardDefinition WizardDefinition
		{
			get
			{
				return ((Event)this.Event).WizardDefinition as IPCWizardDefinition;
			}
		}
		#endregion Private Properties

		#endregion Properties 

		#region Protected Methods

		/// <summary>
		/// Raises the <see cref="E:System.Windows.FrameworkElement.Initialized"/> event. This method is invoked whenever <see cref="P:System.Windows.FrameworkElement.IsInitialized"/> is set to true internally.
		/// </summary>
		/// <param name="e">The <see cref="T:System.Windows.RoutedEventArgs"/> that contains the event data.</param>
		/// <seealso cref="SourceCode.Workflow.WizardFramework.WizardPage"/>
		protected override void OnInitialized(EventArgs e)
		{
			// Data context and resources are set up here rather than in Loaded, so
			// _resourceManager exists by the time the Loaded handler reads the tooltip string.
			base.OnInitialized(e);

			Enabled = true;

			lstProcesses.DataContext = GetProcesses();
			lstProcesses.UpdateLayout();

			InitializeResources();
		}

		/// <summary>
		/// Called when the page is activated.
		/// </summary>
		/// <returns>
		/// True if the page is to proceed.
		/// </returns>
		protected override bool OnActivate()
		{
			return true;
		}

		/// <summary>
		/// Called when the page is deactivated.
		/// </summary>
		/// <returns>
		/// True if the page is to proceed.
		/// </returns>
		protected override bool OnDeactivate()
		{
			return true;
		}

		/// <summary>
		/// Called when the page is validated.
		/// </summary>
		/// <returns>
		/// True if the page is to proceed.
		/// </returns>
		protected override bool OnValidate()
		{
			return ValidatePage();
		}

		/// <summary>
		/// Allows the user to override the Dispose(bool) method and dispose any resources they see required. The Dispose is fired when
		/// the Dispose() method is called which typically happens when the page collection is raising its ValueRemoved event.
		/// </summary>
		/// <param name="disposing"></param>
		protected override void Dispose(bool disposing)
		{
			// The manager is disposed only on an explicit dispose, but the reference is dropped in
			// both cases.
			if (disposing)
			{
				if (_resourceManager != null)
					_resourceManager.Dispose();
			}

			_resourceManager = null;

			base.Dispose(disposing);
		}

		#endregion Protected Methods 

		#region Private Methods (7) 

		/// <summary>
		/// Loaded fires after OnInitialized has bound the list, so the items are there for
		/// SetDefaultItem to match against.
		/// </summary>
		private void ProcessBrowserPage_Loaded(object sender, RoutedEventArgs e)
		{
			SetDefaultItem();
			imgWarning.Source = SourceCode.Workflow.WizardFramework.Controls.CommonMethods.CreateBitmapFromSource(SourceCode.Workflow.Wizards.IPC.Resources.Resource.Warning, System.Drawing.Imaging.ImageFormat.Png);
			imgWarning.ToolTip = _resourceManager.GetString("labelProcessBrowserPage_Warning", System.Globalization.CultureInfo.CurrentCulture);

			// The warning icon is only kept visible when the wizard definition reports WFI
			// processes.
			if (WizardDefinition.IsWFIProcessesPresent == false)
			{
				imgWarning.Visibility = Visibility.Collapsed;
			}
		}

		private void lstProcesses_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			// Only double-clicks that land on an item confirm the dialog; a double-click on empty
			// list space does nothing.
			bool dclicked = SourceCode.Workflow.Wizards.InfoPath.Common.ClickedItem(e);
			if (dclicked)
			{
				(this.Parent as IModalWindow).InvokeButtonClick(ModalWindowButtonTypes.OK);
				(this.Parent as IModalWindow).Close(true);
			}
		}

		/// <summary>
		/// Initializes the resources.
		/// </summary>
		private void InitializeResources()
		{
			_resourceManager = new ResManager("SourceCode.Workflow.Wizards.IPC.Resources.Resource");
			_resourceManager.InitializeResources(this);
		}

		/// <summary>
		/// Builds a one-table, one-column DataSet whose table and column names must match the XAML
		/// binding path Tables[processes] and DisplayMemberPath "name". An empty array gives an
		/// empty list; a null array throws in the loop.
		/// </summary>
		private DataSet GetProcesses()
		{
			DataSet ds = new DataSet();
			ds.Tables.Add("processes");
			ds.Tables["processes"].Columns.Add(new DataColumn("name"));
			DataRow row = null;
			foreach (string p in _processes)
			{
				row = ds.Tables["processes"].NewRow();
				// The row is attached to the table first and filled afterwards; either order
				// leaves the same content in the table.
				ds.Tables["processes"].Rows.Add(row);
				row[0] = p;
			}
			return ds;
		}

		/// <summary>
		/// Validates whether the page is valid
		/// </summary>
		/// <returns>true if the page is valid</returns>
		private bool ValidatePage()
		{
			// A hidden page never blocks the wizard.
			if (!Visible)
				return true;

			if (lstProcesses.SelectedItem == null)
			{
				ShowK2Error(lstProcesses, SourceCode.Workflow.Wizards.IPC.Resources.Resource.errorNoProcessSelect);
				return false;
			}

			return true;
		}

		/// <summary>
		/// Sets the default item.
		/// </summary>
		private void SetDefaultItem()
		{
			// The comparison ignores case, and the first match wins. With no match, nothing is
			// selected, and validation then refuses to proceed.
			foreach (DataRowView v in lstProcesses.Items)
			{
				if (v.Row.ItemArray[0].ToString().ToLower().Equals(_selectedItem.ToLower()))
				{
					lstProcesses.SelectedItem = v;
					break;
				}
			}
		}
		#endregion Private Methods 
	}
}
