/*
 * Lets the user pick one SmartObject method, by browsing or dragging, into a single-field K2 text
 * box, and copies that choice into the InfoPathSOMethod data object. Both constructors store the
 * window handle that owns every error message shown here. Only the wizard-hosted constructor
 * leaves _bWizardHostDependant true, and on Loaded that flag decides whether the box gets its
 * browse context from the wizard or from a new plugin manager. Leaving the page runs SaveData, and
 * validating runs ValidatePage and then SaveData; both turn any exception into a shown message and
 * a false result. SaveData resolves the chosen server's environment field and splits its value
 * into server and port.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;

namespace SourceCode.Workflow.Wizards.InfoPath
{
	using AdvancedSettings;
	using SourceCode.Configuration;
	using SourceCode.Workflow.Authoring;
	using SourceCode.Workflow.Design;
	using SourceCode.Workflow.Design.InfoPath;
	using SourceCode.Workflow.Plugins.ObjectBrowser;
	using SourceCode.Workflow.Wizards.SharePoint;
	using SourceCode.Workflow.Wizards.InfoPath.Resources;
	using SourceCode.Workflow.WizardFramework;
	using SourceCode.Framework;
	using System.Windows.Controls.Primitives;

	/// <summary>
	/// Interaction logic for SmartObjectMethodSelectionPage.xaml
	/// </summary>
	public partial class SmartObjectMethodSelectionPage : WizardPage
	{
		private string _oldServerValue = string.Empty;
		private System.Windows.Media.Imaging.BitmapImage _imgTestConnection;
		private System.Windows.Media.Imaging.BitmapImage _imgConnectionPassed;
		private System.Windows.Media.Imaging.BitmapImage _imgConnectionFailed;
		private bool _isInitialized = false;
		private FormTemplateItem _formTemplate = null;
		private ManageAdvancedSettings _infoPathAdvancedSettings = null;
		private bool _hasValidServer = false;

		/// <summary>
		/// True for the wizard-hosted constructor; the window-handle constructor clears it, so
		/// InitializeK2TextBoxControls builds its own ObjectBrowserPluginsManager instead of asking
		/// the wizard for a context service.
		/// </summary>
		private bool _bWizardHostDependant = true;
		/// <summary>
		/// Owner window for error messages, taken either from the wizard host or passed in
		/// directly.
		/// </summary>
		IntPtr _winHandle = IntPtr.Zero; 

		#region --< Constructor(s) >--

		/// <summary>
		/// Initializes a new instance of the <see cref="SmartObjectMethodSelectionPage"/> class.
		/// </summary>
		/// <param name="dataObject">The data object.</param>
		/// <param name="formTemplate">The form template.</param>
		/// <param name="baseWizard">The base wizard.</param>
		public SmartObjectMethodSelectionPage(InfoPathSOMethod dataObject, FormTemplateItem formTemplate, SourceCode.Workflow.WizardFramework.PropertyWizard baseWizard)
			: base(dataObject)
		{
			//input validation
			if (formTemplate == null) { throw new ArgumentNullException("formTemplate"); }
			if (baseWizard == null) { throw new ArgumentNullException("baseWizard"); }

			// baseWizard is null-checked above because its Host supplies the message owner handle
			// here.
			_winHandle = baseWizard.Host.WindowHandle;
			_formTemplate = formTemplate;
			this.Wizard = baseWizard;
			InitializeComponent();
		}

		public SmartObjectMethodSelectionPage(InfoPathSOMethod dataObject, FormTemplateItem formTemplate, IntPtr winHandle)
			: base(dataObject)
		{
			//input validation
			if (formTemplate == null) { throw new ArgumentNullException("formTemplate"); }

			_formTemplate = formTemplate;
			_bWizardHostDependant = false;

			_winHandle = winHandle;

			InitializeComponent();
		}

        #endregion --</ Constructor(s) >--


		#region --< Properties >--

		/// <summary>
		/// Gets the SmartObject info path data object.
		/// </summary>
		/// <value>The SmartObject info path data object.</value>
		private InfoPathSOMethod SOInfoPathData
		{
			get { return this.DataObject as InfoPathSOMethod; }
		}


		/// <summary>
		/// Gets the connection string.
		/// </summary>
		/// <value>The connection string.</value>
		private string ConnectionString
		{
			// Comes from the configuration's host server setting; SaveData contacts the server
			// only when this is non-empty.
			get { return ConfigurationManager.HostServer; }
		}

		public bool EnableAddToMainDataSource
		{
			// Only enables or disables the checkbox; SaveData reads its checked state into
			// AddToMainDataSource.
			get { return chkAddToMainDS.IsEnabled; }
			set { chkAddToMainDS.IsEnabled = value; }
		}

		#endregion --</ Properties >--


		#region --< Base overrides >--

		/// <summary>
		/// Called when once user is redirected to current wizard page.
		/// </summary>
		/// <remarks>This override is being used as a replacement for PageActivated </remarks>
		/// <param name="e"></param>
		protected override void OnInitialized(EventArgs e)
		{
			base.OnInitialized(e);

			this.Enabled = true;
			this.PageHelpIndex = "02010";
			_isInitialized = true;

			Common.InitializeResources(this);
		}

		protected override bool OnDeactivate()
		{
			try
			{
				// Saves without running ValidatePage first; any exception from SaveData is shown
				// to the user and reported to the wizard as false.
				this.SaveData();
				return true;
			}
			catch (Exception ex)
			{
				Common.ShowMessage(_winHandle, ModalWindowIconTypes.Error, ex.Message);
				return false;
			}
		}

		protected override bool OnValidate()
		{
			try
			{
				// Saving only after a passing check means SaveData on this path never sees an
				// empty method box.
				bool isValid = this.ValidatePage();
				if (isValid)
				{
					this.SaveData();
				}
				return isValid;
			}
			catch (Exception ex)
			{
				Common.ShowMessage(_winHandle, ModalWindowIconTypes.Error, ex.Message);
				return false;
			}
		}
		#endregion --</ Base overrides >--


		#region --< Control Event Handlers/Methods >--

		/// <summary>
		/// Handles the Loaded event of the WizardPage control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The instance containing the event data.</param>
		private void WizardPage_Loaded(object sender, RoutedEventArgs e)
		{
			try
			{
				// Failures while wiring the browse context are shown but do not stop the page from
				// loading.
				this.InitializeK2TextBoxControls();
			}
			catch (Exception ex)
			{
				Common.ShowMessage(_winHandle, ModalWindowIconTypes.Error, ex.Message);
			}
		}

		/// <summary>
		/// Refuses a drop of a SmartObject field part flagged IsSmartObjectOnly by setting Effects
		/// to None; any other dragged content keeps the effects already set.
		/// </summary>
		private void txtSmartObjectServerMethod_OnDragOver(object sender, DragEventArgs e)
		{
			// Check if the dragged item's format is supported
			if (e.Data.GetDataPresent(SourceCode.Framework.Design.ClipBoardFormats.CF_PersistableObjectFormat))
			{
				// Get the dragged item
				MemoryStream stream = e.Data.GetData(SourceCode.Framework.Design.ClipBoardFormats.CF_PersistableObjectFormat) as MemoryStream;
				// The dragged data is a serialized PersistableObject, rebuilt here only to inspect
				// its type and flag.
				SerializationInfoProvider serializationProvider = new SerializationInfoProvider();
				PersistableObject item = serializationProvider.Load(stream);

				if (item is SmartObjectFieldPart)
				{
					SmartObjectFieldPart sofp = item as SmartObjectFieldPart;
					if (sofp.IsSmartObjectOnly)
					{
						e.Effects = DragDropEffects.None;
					}
				}
			}
		}

		/// <summary>
		/// Same rule as the drag check, applied when a part is added: only a SmartObjectFieldPart
		/// whose IsSmartObjectOnly is false is accepted, and every other part type is rejected.
		/// </summary>
		private bool txtSmartObjectServerMethod_AddingFieldPart(object sender, K2FieldPart part)
		{
			return part is SmartObjectFieldPart && ((SmartObjectFieldPart)part).IsSmartObjectOnly == false;
		}

		#endregion --</ Control Event Handlers/Methods >--


		#region --< Methods >--

		/// <summary>
		/// Initializes the K2 text box controls.
		/// </summary>
		private void InitializeK2TextBoxControls()
		{
			Type[] filter = new Type[] { typeof(SmartObjectFieldPart) };

			// The browse context comes from the wizard when hosted, otherwise from a newly
			// initialized plugin manager assigned directly as PluginContext.
			if(_bWizardHostDependant)
			{
				SourceCode.Workflow.Wizards.SharePoint.Common.Shared.AddContextService(this.txtSmartObjectServerMethod, this.Wizard);	
			}
			else
			{
				ObjectBrowserPluginsManager manager = new ObjectBrowserPluginsManager();
				manager.InitializeObjectBrowserPlugins();
				txtSmartObjectServerMethod.PluginContext = manager;
			}
			// No typing, no smart window, a single field and only SmartObjectFieldPart entries,
			// which is why SaveData can cast Parts[0] to that type.
			txtSmartObjectServerMethod.AllowUserInput = false;
			txtSmartObjectServerMethod.DisableSmartWindow = true;
			txtSmartObjectServerMethod.SingleField = true;

			txtSmartObjectServerMethod.FieldPartFilter = filter;

			txtSmartObjectServerMethod.ContextBrowserButton = this.btnSmartObjectServerMethodContextBrowser;
		}

		/// <summary>
		/// Loads the data.
		/// </summary>
		private void LoadData()
		{
		}

		/// <summary>
		/// Saves the data.
		/// </summary>
		private void SaveData()
		{
			// A settings manager is built on each save. It first initializes without a server and
			// connects only when a connection string exists but no environment templates were
			// loaded, then disconnects straight away.
			SourceCode.EnvironmentSettings.Client.EnvironmentSettingsManager settingsManager = new SourceCode.EnvironmentSettings.Client.EnvironmentSettingsManager(false);
			settingsManager.ConnectionString = this.ConnectionString;
			settingsManager.InitializeSettingsManager(false);
			if (!string.IsNullOrEmpty(this.ConnectionString) && settingsManager.EnvironmentTemplates.Count <= 0)
			{
				settingsManager.ConnectToServer();
				settingsManager.InitializeSettingsManager(true);
				settingsManager.Disconnect();
			}
			// Reads the single selected part; the text of its Server part names an environment
			// field whose Value holds the server address.
			SmartObjectFieldPart fieldPart = ((SmartObjectFieldPart)this.txtSmartObjectServerMethod.K2Field.Parts[0]);
			SourceCode.EnvironmentSettings.Client.EnvironmentField serverSettings = settingsManager.CurrentEnvironment.EnvironmentFields.GetItemByName(((K2FieldPart)fieldPart.Server).Text);
			SetServerConnectionSettings(serverSettings.Value);

			this.SOInfoPathData.ServerEnviromentFieldDescription = ((K2FieldPart)fieldPart.Server).Text;
			this.SOInfoPathData.SmartObjectServer = ((PersistableObject)fieldPart.Server).Clone<K2Field>();
			this.SOInfoPathData.MethodName = ((K2FieldPart)fieldPart.MethodName).Text;
			this.SOInfoPathData.MethodDisplayName = ((K2FieldPart)fieldPart.MethodDisplayName).Text;
			this.SOInfoPathData.DisplayName = ((K2FieldPart)fieldPart.DisplayName).Text;
			this.SOInfoPathData.Name = ((K2FieldPart)fieldPart.Name).Text;
			this.SOInfoPathData.Guid = fieldPart.SmartObjectGuid.ToString();
			this.SOInfoPathData.IsListMethod = fieldPart.IsListMethod;
            this.SOInfoPathData.AddToMainDataSource = chkAddToMainDS.IsChecked.Value;
		}

		/// <summary>
		/// Validates the page.
		/// </summary>
		/// <returns></returns>
		private bool ValidatePage()
		{
			// A hidden page never blocks validation.
			if (!this.Visible)
			{
				return true;
			}

			// Check if SmartObject method is not empty
			if (this.txtSmartObjectServerMethod.K2Field.Text.Length == 0)
			{
				ShowK2Error(this.txtSmartObjectServerMethod, Resource.errorSmartObjectMethodEmpty);
				return false;
			}

			return true;
		}

		/// <summary>
		/// Sets the server connection settings.
		/// </summary>
		/// <param name="fullName">Full name.</param>
		private void SetServerConnectionSettings(string fullName)
		{
			// A null or empty value leaves Server and Port as they were.
			if (String.IsNullOrEmpty(fullName))
			{
				return;
			}

			// Example: "srv01:6000" splits into two parts, giving Server "srv01" and Port 6000.
			string[] parts = fullName.Split(':');
			bool containsPort = (parts.Length > 1);

			if (!containsPort)
			{
				// Without a colon, the whole value becomes Server, and Port defaults to 5555
				// unless a ';'-separated segment contains "Port=". For example,
				// "Host=srv01;Port=6000" gives Port 6000 while Server keeps the full string. A
				// non-numeric port makes int.Parse throw, and the calling save reports that as an
				// error.
				SOInfoPathData.Server = String.Concat(new string[] { fullName });
				SOInfoPathData.Port = 5555;
				foreach (string s in fullName.Split(';'))
				{
					if (s.Contains("Port="))
					{
						SOInfoPathData.Port = int.Parse(s.Replace("Port=", ""));
						break;
					}
				}
			}
			else
			{
				SOInfoPathData.Server = parts.GetValue(0).ToString();
				// With more than one colon, segments after the second are ignored; a non-numeric
				// second segment makes Convert.ToInt32 throw FormatException.
				SOInfoPathData.Port = Convert.ToInt32(parts.GetValue(1).ToString());
			}
		}

		#endregion --</ Methods >--
    }
}
