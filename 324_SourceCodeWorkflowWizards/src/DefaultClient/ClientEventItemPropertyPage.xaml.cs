/*
 * Provides a wizard page for a client event's name, its task item URL and its additional URL with
 * a platform name, plus two flags for appending a serial number to those URLs. LoadData fills the
 * controls from the page's DataObject when the plugin context is set and each time the page is
 * activated. SaveData writes them back to the event and its DefaultClientWizardDefinition when the
 * page is deactivated. OnValidate checks the name first, then each URL whose checkbox is ticked.
 * For a valid URL with serial numbering on, it also adds a serial number part to the field, so
 * validation can change the URL. The checkbox handlers enable or disable the related controls and
 * keep a cleared URL so it can be brought back.
 */
using System;
using System.Drawing.Imaging;
using System.Windows;
using System.Windows.Controls;
using SourceCode.Workflow.WizardFramework;
using SourceCode.Workflow.WizardFramework.Controls;
using SourceCode.Workflow.Wizards.Validation;
using Authoring = SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design;


namespace SourceCode.Workflow.Wizards.DefaultClient
{
    using ClientEvent = SourceCode.Workflow.Authoring.ClientEvent;
	#region ClientItemPropertyPage
	public partial class ClientEventItemPropertyPage : WizardPage
	{
		#region Fields
		/// <summary>
		/// Holds the task URL field that was cleared when its checkbox was unticked, so ticking the
		/// box again restores it. It is null if the box was empty at that moment.
		/// </summary>
		private Authoring.K2Field _oldTaskURL;
		/// <summary>
		/// Does the same job as _oldTaskURL, but for the additional URL box.
		/// </summary>
		private Authoring.K2Field _oldAdditionalURL;
		private string _oldPlatformName;
		#endregion

		#region Constructor
		/// <summary>
		/// The event is passed to the base page. LoadData and SaveData read it back through
		/// DataObject instead of keeping a field of their own.
		/// </summary>
		public ClientEventItemPropertyPage(ClientEvent clientEvent)
			: base(clientEvent)
		{
			this.InitializeComponent();
			this.InitializeResources();
			base.PageHelpIndex = "06002";
		}
		#endregion

		#region OnSetPluginContext
		protected override void OnSetPluginContext()
		{
			LoadData();
		}
		#endregion

		#region WizardPage Methods
		/// <summary>
		/// Each time the page is shown, this ties both URL boxes to the host window handle and to
		/// their context browser buttons, then reloads the controls from the event.
		/// </summary>
		protected override bool OnActivate()
		{
			k2txtURL.ParentWindowHandle = Wizard.Host.WindowHandle;
			k2txtURL.ContextBrowserButton = btnContext_k2txtURL;
			k2txtAdditionalURL.ParentWindowHandle = Wizard.Host.WindowHandle;
			k2txtAdditionalURL.ContextBrowserButton = btnContext_k2txtAdditionalURL;
			LoadData();
			return true;
		}
		/// <summary>
		/// Saves on every departure from the page, whatever the direction, so the event always
		/// holds the latest entries.
		/// </summary>
		protected override bool OnDeactivate()
		{
			SaveData();
			return true;
		}
		/// <summary>
		/// An invalid event name stops validation at once. The two URL checks both run, so errors
		/// on both boxes can be shown together.
		/// </summary>
		protected override bool OnValidate()
		{
			if (!ValidateEventName())
			{
				return false;
			}
			bool Error = false;
			if (this.chkClientEventItemPropertyPage_TaskItemURL.IsChecked == true)
			{
				if (k2txtURL.IsEmpty == true)
				{
					ShowK2Error(this.k2txtURL, SourceCode.Workflow.Wizards.DefaultClient.Resources.Resource.errClientEventItemPropertyPage_URL);
					Error = true;
				}
				else
				{
					if (!StandardValidation.IsUrl(k2txtURL.K2Field, false))
					{
						ShowK2Error(this.k2txtURL, SourceCode.Workflow.Wizards.DefaultClient.Resources.Resource.errClientEventItemPropertyPage_InValidURL);
						Error = true;
					}
					else
					{
						HideK2Error(this.k2txtURL);
						// The serial number part is appended only after the URL has passed the
						// empty and URL-format checks.
						CheckURLforSerialNo(k2txtURL, (bool)chkClientEventItemPropertyPage_AppendSerialNumber.IsChecked);
					}
				}
			}
			if (this.chkClientEventItemPropertyPage_AdditionalURL.IsChecked == true)
			{
				if (k2txtAdditionalURL.IsEmpty == true)
				{
					ShowK2Error(this.k2txtAdditionalURL, SourceCode.Workflow.Wizards.DefaultClient.Resources.Resource.errClientEventItemPropertyPage_URL);
					Error = true;
				}
				else
				{
					if (!StandardValidation.IsUrl(k2txtAdditionalURL.K2Field, false))
					{
						ShowK2Error(this.k2txtAdditionalURL, SourceCode.Workflow.Wizards.DefaultClient.Resources.Resource.errClientEventItemPropertyPage_InValidURL);
						Error = true;
					}
					else
					{
						HideK2Error(this.k2txtAdditionalURL);
						CheckURLforSerialNo(k2txtAdditionalURL, (bool)chkClientEventItemPropertyPage_AppendSerialNumberAdditional.IsChecked);
					}
				}
			}

			return (!Error);
		}
		#endregion

		#region InitializeResources
		/// <summary>
		/// Loads localized text for the page. A failure is shown in a modal error box and not
		/// rethrown, so the constructor still finishes.
		/// </summary>
		private void InitializeResources()
		{
			try
			{
				using (WizardFramework.Localization.ResManager resManager = new WizardFramework.Localization.ResManager("SourceCode.Workflow.Wizards.DefaultClient.Resources.Resource"))
				{
					resManager.InitializeResources((WizardPage)this);
				}
			}
			catch (Exception excp)
			{
				SourceCode.Workflow.VisualDesigners.WizardHost.ModalWindow.ShowMessage(base.Wizard.Host.WindowHandle, SourceCode.Framework.ModalWindowIconTypes.Error, Wizards.Resources.MessageBoxTitle_General, excp.Message.ToString(), SourceCode.Framework.ModalWindowButtonTypes.OK);
			}
		}
		#endregion

		#region Events
		private void Page_Loaded(object sender, EventArgs e)
		{
			k2txtURL.Focus();
		}
		private void chkClientEventItemPropertyPage_TaskItemURL_Checked(object sender, RoutedEventArgs e)
		{
			this.k2txtURL.IsEnabled = true;
			this.chkClientEventItemPropertyPage_AppendSerialNumber.IsEnabled = true;
			// Ticking the task URL box turns serial number appending on by default.
			this.chkClientEventItemPropertyPage_AppendSerialNumber.IsChecked = true;
			if (_oldTaskURL != null)
			{
				k2txtURL.K2Field = _oldTaskURL; // BUG #437006.  Recall old text.
			}
		}
		private void chkClientEventItemPropertyPage_TaskItemURL_Unchecked(object sender, RoutedEventArgs e)
		{
			this.k2txtURL.IsEnabled = false;
			this.chkClientEventItemPropertyPage_AppendSerialNumber.IsEnabled = false;
			this.chkClientEventItemPropertyPage_AppendSerialNumber.IsChecked = false;
			// Keeps the current field before clearing the box, so an untick followed by a tick
			// returns the same text. An empty box leaves nothing to restore.
			if (k2txtURL.IsEmpty == false)
			{
				_oldTaskURL = k2txtURL.K2Field; // BUG #437006.  Save old text.
				k2txtURL.Clear();
			}
			else
			{
				_oldTaskURL = null; // BUG #437006.  Save old text.
			}

			this.chkClientEventItemPropertyPage_AppendSerialNumber.IsChecked = false;
		}
		private void chkClientEventItemPropertyPage_AdditionalURL_Checked(object sender, RoutedEventArgs e)
		{
			this.k2txtAdditionalURL.IsEnabled = true;
			// The platform name box and the context button are enabled only together with the
			// additional URL.
			this.k2txtPlatformName.IsEnabled = true;
			this.chkClientEventItemPropertyPage_AppendSerialNumberAdditional.IsEnabled = true;
			this.chkClientEventItemPropertyPage_AppendSerialNumberAdditional.IsChecked = true;
			this.btnContext_k2txtAdditionalURL.IsEnabled = true;
			if (_oldAdditionalURL != null)
			{
				k2txtAdditionalURL.K2Field = _oldAdditionalURL; // BUG #437006.  Recall old text.
			}
		}
		private void chkClientEventItemPropertyPage_AdditionalURL_Unchecked(object sender, RoutedEventArgs e)
		{
			this.k2txtAdditionalURL.IsEnabled = false;
			this.k2txtPlatformName.IsEnabled = false;
			this.chkClientEventItemPropertyPage_AppendSerialNumberAdditional.IsEnabled = false;
			this.chkClientEventItemPropertyPage_AppendSerialNumberAdditional.IsChecked = false;
			this.btnContext_k2txtAdditionalURL.IsEnabled = false;
			if (k2txtAdditionalURL.IsEmpty == false)
			{
				_oldAdditionalURL = k2txtAdditionalURL.K2Field; // BUG #437006.  Save old text.
				k2txtAdditionalURL.Clear();
			}
			else
			{
				_oldAdditionalURL = null; // BUG #437006.  Save old text.
			}
			this.chkClientEventItemPropertyPage_AppendSerialNumberAdditional.IsChecked = false;
		}
		#endregion

		/// <summary>
		/// Uses a safe cast, so a DataObject that is not a ClientEvent leaves the controls
		/// unchanged. A URL box is filled only when its send flag is true; otherwise any text left
		/// in it is cleared.
		/// </summary>
		private void LoadData()
		{
			ClientEvent clientEvent = DataObject as ClientEvent;

			if (clientEvent != null)
			{
				k2txtEventName.K2Field = new Authoring.K2Field(new ValueTypePart(clientEvent.Name));

				if (clientEvent.EventItem.SendToInternet == true)
				{
					this.chkClientEventItemPropertyPage_TaskItemURL.IsChecked = clientEvent.EventItem.SendToInternet;
					this.k2txtURL.K2Field = clientEvent.EventItem.InternetUrl;
				}
				else
				{
					if (this.k2txtURL.IsEmpty == false)
					{
						k2txtURL.Clear();
						this.chkClientEventItemPropertyPage_TaskItemURL.IsChecked = false;
					}
				}

				if (clientEvent.EventItem.SendToMobile == true)
				{
					this.chkClientEventItemPropertyPage_AdditionalURL.IsChecked = clientEvent.EventItem.SendToMobile;
					this.k2txtAdditionalURL.K2Field = clientEvent.EventItem.MobileUrl;
					this.k2txtPlatformName.K2Field = new Authoring.K2Field(new ValueTypePart(clientEvent.EventItem.MobilePlatform));
				}
				else
				{
					if (this.k2txtAdditionalURL.IsEmpty == false)
					{
						k2txtAdditionalURL.Clear();
					}
				}

				// Falls back to the platform name "ASP" when neither the event nor an earlier load
				// supplied one.
				if (k2txtPlatformName.IsEmpty)
				{
					k2txtPlatformName.K2Field = new Authoring.K2Field(new ValueTypePart("ASP"));
				}

				// Assigned the (same) clientEvent to the context; this will allow
				// the items container.
				k2txtURL.PluginContext = clientEvent;
				k2txtAdditionalURL.PluginContext = clientEvent;

				// The event's WizardDefinition must be a DefaultClientWizardDefinition, or this
				// cast throws.
				this.chkClientEventItemPropertyPage_AppendSerialNumber.IsChecked = ((DefaultClientWizardDefinition)clientEvent.WizardDefinition).AppendSerialNo;
                this.chkClientEventItemPropertyPage_AppendSerialNumberAdditional.IsChecked = ((DefaultClientWizardDefinition)clientEvent.WizardDefinition).AppendSerialNoAdditional;
            }
		}
		/// <summary>
		/// Unlike LoadData, this uses a direct cast, which throws if DataObject is set but is not a
		/// ClientEvent.
		/// </summary>
		private void SaveData()
		{
			ClientEvent clientEvent = (ClientEvent)DataObject;

			if (clientEvent != null)
			{
				((DefaultClientWizardDefinition)clientEvent.WizardDefinition).AppendSerialNo = (bool)this.chkClientEventItemPropertyPage_AppendSerialNumber.IsChecked;
				((DefaultClientWizardDefinition)clientEvent.WizardDefinition).AppendSerialNoAdditional = (bool)this.chkClientEventItemPropertyPage_AppendSerialNumberAdditional.IsChecked;

                // Assigns the name only when it has changed, so an unchanged name is not written
                // again.
                if (clientEvent.Name != this.k2txtEventName.K2Field.DesignTimeValue)
				{
					clientEvent.Name = this.k2txtEventName.K2Field.DesignTimeValue;
				}
                if (this.chkClientEventItemPropertyPage_TaskItemURL.IsChecked == true)
				{
					clientEvent.EventItem.InternetUrl = this.k2txtURL.K2Field;
					// The task item platform is always stored as the name of the ASP enum value.
					// Only the additional URL takes a platform from the page.
					clientEvent.EventItem.InternetPlatform = ClientEventItem.WorklistPlatform.ASP.ToString();
					clientEvent.EventItem.SendToInternet = true;
				}
				else
				{
					// An unticked box clears the URL, the platform and the send flag, so LoadData
					// will show that section as empty next time.
					clientEvent.EventItem.InternetUrl = null;
					clientEvent.EventItem.InternetPlatform = null;
					clientEvent.EventItem.SendToInternet = false;
				}
                if (this.chkClientEventItemPropertyPage_AdditionalURL.IsChecked == true)
				{
					clientEvent.EventItem.MobileUrl = this.k2txtAdditionalURL.K2Field;
					clientEvent.EventItem.MobilePlatform = this.k2txtPlatformName.K2Field.DesignTimeValue;
					clientEvent.EventItem.SendToMobile = true;
				}
				else
				{
					clientEvent.EventItem.MobileUrl = null;
					clientEvent.EventItem.MobilePlatform = null;
					clientEvent.EventItem.SendToMobile = false;
				}
			}
		}
		/// <summary>
		/// An empty name fails before the object-name check runs. Otherwise IsValidK2ObjectName
		/// judges the typed name against the event, and its error message is shown on failure.
		/// </summary>
		private bool ValidateEventName()
		{
			if (this.k2txtEventName.IsEmpty)
			{
				ShowK2Error(this.k2txtEventName, SourceCode.Workflow.Wizards.DefaultClient.Resources.Resource.errClientEventItemPropertyPage_EventName);
				return false;
			}

			string errorMessage = String.Empty;

            if (!StandardValidation.IsValidK2ObjectName(DataObject as Authoring.K2Object, k2txtEventName.K2Field.DesignTimeValue, out errorMessage))
            {
                ShowK2Error( k2txtEventName, errorMessage );
                return false;
            }

			HideK2Error(k2txtEventName);
			return true;
		}
		private bool URLContainsSerialNo(Authoring.K2Field field)
		{
			foreach (Authoring.K2FieldPart fieldPart in field.Parts)
			{
				if (fieldPart is Workflow.Design.SerialNoFieldPart)
				{
					return true;
				}
			}
			return false;
		}
		private void CheckURLforSerialNo(K2TextBox oTextBox, bool isChecked)
		{
			if (isChecked)
			{
				Authoring.K2Field oField = oTextBox.K2Field;
				if (oField.Parts.Count > 0)
				{
					bool found = false;
					foreach (Authoring.K2FieldPart oFieldPart in oField.Parts)
					{
						if (oFieldPart is SerialNoFieldPart)
						{
							found = true;
						}
					}
					if (!found)
					{
						if (oField.DesignTimeValue.ToUpper().IndexOf('?') == -1)
						{
							oField.Parts.Add(new ValueTypePart("?"));
						}
						else
						{
							oField.Parts.Add(new ValueTypePart("&"));
						}
						oField.Parts.Add(new SerialNoFieldPart());
					}
				}
				// The field is written back to the text box whenever appending is on, even if no
				// part was added.
				oTextBox.K2Field = oField;
			}
		}
	}
	#endregion
}
