namespace SourceCode.Workflow.Wizards.IPC
{
    using IPCEvent = SourceCode.Workflow.Design.IPC.IPCEvent;
    using IPCEventItem = SourceCode.Workflow.Design.IPC.IPCEventItem;
	using System.Data;
	using System;
	using System.Resources;
	using System.Threading;
	using System.Windows;
	using SourceCode.Design;
	using SourceCode.Framework;
	using SourceCode.Workflow.Authoring;
	using SourceCode.Workflow.Design;
	using SourceCode.Workflow.Design.IPC;
	using SourceCode.Workflow.VisualDesigners;
	using SourceCode.Workflow.WizardFramework;
	using SourceCode.Workflow.WizardFramework.Controls;
	using SourceCode.Workflow.WizardFramework.Localization;
	using System.Drawing;

	/// <summary>
	/// Interaction logic for IPCDesignTimeValuesPage.xaml
	/// </summary>
	public partial class IPCDesignTimeValuesPage : WizardPage
	{
		#region Fields (5) 

		private bool _mustValidatePage = true;
		ProcessBrowserPage _processBrowser;
		IWizardHostService _host;
		ResManager _resourceManager;

		#endregion Fields 

		#region Constructors (1) 

		/// <summary>
		/// Initializes a new instance of the <see cref="IPCDesignTimeValuesPage"/> class.
		/// </summary>
		/// <param name="dataObject">The IPC data object.</param>
		/// <param name="host">Wizard host that allows access to the wizard and the custom ability to display controls.</param>
		public IPCDesignTimeValuesPage(IPCInternal dataObject, IWizardHostService host)
			: base(dataObject)
		{
			_host = host;

			this.InitializeComponent();

			//this enables context-sensitive help for pages.

			this.PageHelpIndex = "11006";
		}

		#endregion Constructors 

		#region Properties (6) 

		#region Private Properties

		/// <summary>
		/// Gets the IPC event.
		/// </summary>
		/// <value>The event.</value>
		private IPCEvent Event
		{
			get { return ((IPCInternal)this.DataObject).Event; }
		}

		/// <summary>
		/// Gets the IPC event item.
		/// </summary>
		/// <value>The event item.</value>
		private IPCEventItem EventItem
		{
			get { return ((IPCInternal)this.DataObject).EventItem; }
		}

		/// <summary>
		/// Gets the wizard definition.
		/// </summary>
		/// <value>The wizard definition.</value>
		private IPCWizardDefinition WizardDefinition
		{
			get { return ((Event)this.Event).WizardDefinition as IPCWizardDefinition; }
		}
		#endregion Private Properties

		/// <summary>
		/// Gets or sets a value indicating if the page must be validated before moving to the
		/// next page.
		/// </summary>
		/// <value>
		/// <c>true</c> if the page must validate; otherwise, <c>false</c>.
		/// </value>
		public bool MustValidatePage
		{
			get { return _mustValidatePage; }
			set { _mustValidatePage = value; }
		}
		#endregion Properties 

		#region Protected Methods

		/// <summary>
		/// Raises the <see cref="E:System.Windows.FrameworkElement.Initialized"/> event. This method is invoked whenever <see cref="P:System.Windows.FrameworkElement.IsInitialized"/> is set to true internally.
		/// </summary>
		/// <param name="e">The <see cref="T:System.Windows.RoutedEventArgs"/> that contains the event data.</param>
		/// <seealso cref="SourceCode.Workflow.WizardFramework.WizardPage"/>
		protected override void OnInitialized(EventArgs e)
		{
			base.OnInitialized(e);

			Enabled = true;

			InitializeResources();
			// The text box is configured before LoadData, so a stored process name replaces the
			// empty field created here.
			InitializeK2TextBoxes();
			LoadData();
		}

		/// <summary>
		/// Called when the page is activated.
		/// </summary>
		/// <returns>
		/// True if the page is to proceed.
		/// </returns>
		protected override bool OnActivate()
		{
			HideErrorControls();
			// On activation an empty process shows no error, but a name that does not exist is
			// flagged straight away.
			ValidateProcess(true);

			return base.OnActivate();
		}

		/// <summary>
		/// Called when the page is validated.
		/// </summary>
		/// <returns>
		/// True if the page is to proceed.
		/// </returns>
		protected override bool OnValidate()
		{
			// When validation is switched off, the text is still saved, even if it is empty or
			// unknown.
			if (!MustValidatePage)
			{
				SaveData();
				return true;
			}

			// Data is saved only when validation passes, so a rejected value never reaches the
			// event item.
			bool valid = ValidatePage();

			if (valid)
			{
				SaveData();
			}

			return valid;
		}

		/// <summary>
		/// Allows the user to override the Dispose(bool) method and dispose any resources they see required. The Dispose is fired when
		/// the Dispose() method is called which typically happens when the page collection is raising its ValueRemoved event.
		/// </summary>
		/// <param name="disposing"></param>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (_resourceManager != null)
					_resourceManager.Dispose();

				if (_processBrowser != null)
				{
					_processBrowser.Dispose();
					_processBrowser = null;
				}

				if (txtProcess != null)
				{
					txtProcess.Dispose();
					txtProcess = null;
				}

				if (processField != null)
					processField.Dispose();

				if (pages != null)
				{
					foreach (IWizardPage page in pages)
					{
						page.Dispose();
					}
					pages = null;
				}

				if (modalWindow != null)
					modalWindow.OKClicked -= new EventHandler<ModalWindowButtonClickEventArgs>(ProcessBrowser_OKClicked);
			}

			_resourceManager = null;
			_host = null;
			txbIPCDesignTimeValuesPageTitle = null;
			processField = null;

			base.Dispose(disposing);
		}

		#endregion Protected Methods 

		#region Private Methods (13) 

		private void btnProcessBrowser_Click(object sender, RoutedEventArgs e)
		{
			OpenProcessBrowser();
		}

		/// <summary>
		/// Runs when the browser dialog's OK is pressed. The chosen name becomes a single value
		/// part bound to the event item, and the process is then loaded in the background while a
		/// busy message is shown.
		/// </summary>
		private void ProcessBrowser_OKClicked(object sender, ModalWindowButtonClickEventArgs e)
		{
			processField = new K2Field(this.EventItem);
			processField.Parts.Add(new ValueTypePart(_processBrowser.SelectedItem));
			txtProcess.K2Field = processField;
			wizardHelper = new WizardHelper();

			//busy dialog

			ThreadPool.QueueUserWorkItem(new WaitCallback(RunLongRunningProcess),
				new AutoResetEvent(true));

			// The message text includes the chosen process name below the loading text. The busy
			// message is shown only when the host's current wizard is a PropertyWizard.
			string messageText = _resourceManager.GetString("messageProcessLoading", System.Globalization.CultureInfo.CurrentCulture) + System.Environment.NewLine + processField.DesignTimeValue;
			if (_host.CurrentWizard is PropertyWizard)
				wizardHelper.ShowWizardIsBusy(_host.CurrentWizard as PropertyWizard, messageText);
		}

		private Authoring.K2Field processField;

		WizardHelper wizardHelper;

		/// <summary>
		/// Runs on a thread-pool thread. It writes WizardDefinition.Process there, and the busy
		/// message is closed only after the load returns plus one second.
		/// </summary>
		private void RunLongRunningProcess(object e)
		{
			try
			{
				var process = WizardDefinition.LoadProcess(Event, processField.DesignTimeValue);
				Dispatcher.Invoke(new Action(() => WizardDefinition.Process = process));
			}
			catch (Exception)
			{
			}
			finally
			{
				Thread.Sleep(1000);
				wizardHelper.CloseWizardIsBusy();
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
		/// Initializes the k2 text boxes.
		/// </summary>
		private void InitializeK2TextBoxes()
		{
			Type[] types = new Type[] { typeof(ValueTypePart) };

			txtProcess.AllowUserInput = true;
			// Only ValueTypePart parts are accepted, so the field holds plain values typed or
			// picked by the user.
			txtProcess.SingleField = false;
			txtProcess.FieldPartFilter = types;
			txtProcess.K2Field = new K2Field(this.Event);
			txtProcess.ContextBrowserButton = btnProcessContextBrowser;
			txtProcess.PluginContext = this.Event;
		}

		/// <summary>
		/// Loads the data.
		/// </summary>
		private void LoadData()
		{
			// An empty stored name leaves the blank field from InitializeK2TextBoxes in place.
			if (!string.IsNullOrEmpty(this.EventItem.ProcessDesignTime))
			{
				K2Field field = new K2Field();
				field.Parts.Add(new ValueTypePart(this.EventItem.ProcessDesignTime));
				txtProcess.K2Field = field;
			}
		}

		/// <summary>
		/// Saves the data.
		/// </summary>
		private void SaveData()
		{
			// The text box's design-time value is what gets persisted, not the K2Field object
			// itself.
			this.EventItem.ProcessDesignTime = this.txtProcess.DesignTimeValue;
		}

		/// <summary>
		/// Hides the error controls.
		/// </summary>
		private void HideErrorControls()
		{
			try
			{
				HideK2Error(txtProcess);
			}
			catch { }
		}

		/// <summary>
		/// Validates whether the page is valid
		/// </summary>
		/// <returns>true if the page is valid</returns>
		private bool ValidatePage()
		{
			if (!Visible)
				return true;

			HideErrorControls();

			bool ret = true;
			bool tempBool = false;

			tempBool = ValidateProcess(false);

			if (!tempBool)
			{
				ret = false;
			}

			return ret;
		}

		/// <summary>
		/// Validates the process.
		/// </summary>
		/// <param name="onlyShowExistsError">if set to <c>true</c> [only show exists error].</param>
		/// <returns></returns>
		private bool ValidateProcess(bool onlyShowExistsError)
		{
			// Emptiness is checked first, so ProcessExists is only called with a non-empty value.
			if (txtProcess.IsEmpty)
			{
				if (!onlyShowExistsError)
				{
					ShowK2Error(txtProcess, SourceCode.Workflow.Wizards.IPC.Resources.Resource.errorProcessEmpty);
				}

				return false;
			}
			else if (!WizardDefinition.ProcessExists(Event, txtProcess.K2Field.DesignTimeValue))
			{
				ShowK2Error(txtProcess, SourceCode.Workflow.Wizards.IPC.Resources.Resource.errorProcessNotExists);
				return false;
			}

			return true;
		}

		/// <summary>
		/// Opens the process browser.
		/// </summary>
		private void OpenProcessBrowser()
		{
			// The current text is passed on so that the matching entry is preselected in the
			// browser, compared without regard to case.
			_processBrowser = new ProcessBrowserPage(this.DataObject as IPCInternal, WizardDefinition.LoadProcesses(Event).ToArray(), GetProcessDTV());

			// The page size is narrowed to Int16 for System.Drawing.Size; for example 400 by 350
			// becomes 400 by 350.
			System.Drawing.Size size = new System.Drawing.Size(Convert.ToInt16(_processBrowser.Width), Convert.ToInt16(_processBrowser.Height));
			pages = new IWizardPage[] { _processBrowser };

			modalWindow = _host.ShowModalWindow(pages, size, false);
			modalWindow.OKClicked += new EventHandler<ModalWindowButtonClickEventArgs>(ProcessBrowser_OKClicked);
			modalWindow.SetTitle(SourceCode.Workflow.Wizards.IPC.Resources.Resource.dialogProcessBrowser);
			modalWindow.ShowButton(ModalWindowButtonTypes.OK);
			modalWindow.ShowButton(ModalWindowButtonTypes.Cancel);
			modalWindow.Show();
		}
		#endregion Private Methods 

		IWizardPage[] pages;
		IModalWindow modalWindow;

		string GetProcessDTV()
		{
			return this.txtProcess.K2Field.DesignTimeValue;
		}
	}
}
