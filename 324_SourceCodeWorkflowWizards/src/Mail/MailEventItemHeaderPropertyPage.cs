/*
 * Wizard page that edits the header of an e-mail sent either by a mail event or by an e-mail
 * escalation action: sender, To/Cc/Bcc recipients, recipient checkboxes, subject, importance,
 * event name and one attachment field. The constructor works out the owning process, activity and
 * attachments version from the data object. OnSetPluginContext and OnActivate both set up
 * resources and controls and then call LoadData, which copies the stored IMailItem values into the
 * controls. OnValidate runs ValidateData and records the outcome, and OnDeactivate writes the
 * controls back through SaveData. The recipient boxes turn dropped user, group or role parts into
 * lookups on a fixed e-mail SmartObject and keep ';' separators between parts as the content
 * changes.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using SmartObjectsReference = SourceCode.Workflow.Common.HostedServers.SmartObjects;
using System.Data;
using SourceCode.Framework;
using WorkflowWizards = SourceCode.Workflow.Design.Mail;
using MailDesign = SourceCode.Workflow.Design.Mail;
using EnvironmentSettings = SourceCode.Workflow.Design.EnvironmentSettings;
using design = SourceCode.Workflow.Design;
using SimpleRules = SourceCode.Workflow.Design.SimpleRules;
using Authoring = SourceCode.Workflow.Authoring;
using WizardFramework = SourceCode.Workflow.WizardFramework;
using ModalWindow = SourceCode.Workflow.VisualDesigners.WizardHost.ModalWindow;
using SourceCode.Workflow.Design.Mail;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Design.Escalations;
using SourceCode.Workflow.Design.Escalations.Escalation;
using SourceCode.Workflow.Design.Escalations.Action;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design.Interop;
using SourceCode.Workflow.WizardFramework.Localization;
using SourceCode.Workflow.Wizards.Validation;
using SourceCode.Workflow.Wizards.SharePoint.Common;
using SourceCode.SmartObjects.Client;
using SourceCode.Workflow.Common.HostedServers;
using SourceCode.Workflow.Interop;
using SourceCode.Workflow.WizardFramework.Controls;
using SourceCode.Workflow.VisualDesigners.ModalForms;

namespace SourceCode.Workflow.Wizards.Mail
{
	/// <summary>
	/// this is wizard page class
	/// </summary>
	public partial class MailEventItemHeaderPropertyPage : WizardFramework.WizardPage
	{
		#region WizardPage

		#region Constructor

		//---------------------------------
		// CURRENT SMTP ATTACHMENTS VERSION
		//---------------------------------
		private int _currentAttachmentsVersion;

		// the activity
		private Authoring.Activity _activity;

		/// <summary>
		/// Set by OnValidate to the inverse of the last ValidateData result.
		/// </summary>
		private bool pageInErrorState;
		/// <summary>
		/// Resolved in the constructor and handed to Common.WrapFieldPart when an attachment part
		/// is added. It stays null when the data object is neither an escalation nor a mail event,
		/// or when the escalation container is not an activity, event or process.
		/// </summary>
		private Authoring.Process _process;
		private WizardPages.AddressPage _addressPage;
		private MailEventItem.eFieldType _fieldType;
		private SourceCode.Framework.IModalWindow modalWindow;
		/// <summary>
		/// Created lazily by the ResourceManager property. LoadData reads this field directly for
		/// the default From address, so InitializeResources must run first to create it; both
		/// OnSetPluginContext and OnActivate call it before LoadData.
		/// </summary>
		private ResManager _resourceManager;

		/// <summary>
		/// Class constructor
		/// </summary>
		/// <param name="mailobject"></param>
		public MailEventItemHeaderPropertyPage( PersistableContainerObject mailobject )
			: base( mailobject )
		{
			this.PageHelpIndex = "10002";

			// For an escalation, the container can be an activity, an event (whose activity is
			// used) or a process. For a process container, _activity stays null and only _process
			// is set.
			if ( mailobject is DefaultEscalation )
			{
				DefaultEscalation escalation = mailobject as DefaultEscalation;

				if ( escalation.Container is Authoring.Activity )
				{
					_activity = escalation.Container as Authoring.Activity;
					_process = _activity.Process;
				}
				else if (escalation.Container is Authoring.Event)
				{
					Event oEvent = escalation.Container as Authoring.Event; 
					_activity = oEvent.Activity;
					_process = _activity.Process;
				}
				else if ( escalation.Container is Authoring.Process )
				{
					_process = escalation.Container as Authoring.Process;
				}

				// Falls back to version 2 when the escalation has no e-mail action, so attachments
				// are not blocked in that case. Example: an EmailEscalationAction with
				// AttachmentsVersion 1 gives 1, and both the attachment drop handler and the
				// browse button then show the upgrade warning and refuse the attachment.
				_currentAttachmentsVersion = escalation.Action == null || !( escalation.Action is EmailEscalationAction ) ?
					2 : ( ( EmailEscalationAction ) escalation.Action ).AttachmentsVersion;
			}
			else if (mailobject is MailEvent)
			{
				// For a mail event, the activity is reached through the event that owns the event
				// item, and the attachments version is read from the item itself.
				MailEvent mailEvent = ((MailEvent)mailobject);
				
				_activity = ((SourceCode.Workflow.Authoring.EventItem)(mailEvent.EventItem)).Event.Activity;
				_process = _activity.Process;
				_currentAttachmentsVersion = mailEvent.EventItem.AttachmentsVersion;
			}
			// InitializeComponent creates the named controls from markup, so the attachment
			// handlers below can only be attached after it has run.
			InitializeComponent();
			
			// Attachment handlers are attached once, here. The recipient handlers are attached in
			// ConfigureK2TextBoxes instead. Dispose detaches both attachment handlers.
			this.k2txtAttachments.FieldPartAdded += new SourceCode.Workflow.WizardFramework.Controls.FieldPartAddedHandler(k2txtAttachments_FieldPartAdded);
			this.k2txtAttachments.AddingFieldPart += new AddingPartHandler(k2txtAttachments_AddingFieldPart);
		}
		#endregion

		#region IWizardPage Members

		/// <summary>
		/// The order matters: InitializeResources creates the resource manager that LoadData reads,
		/// and InitializeK2Controls sets the attachment and importance visibility that LoadData may
		/// then override.
		/// </summary>
		protected override void OnSetPluginContext()
		{
			base.OnSetPluginContext();

			InitializeResources();

			InitializeK2Controls();

			this.LoadData();
		}

		/// <summary>
		/// Registers the wizard as a context service on every editable textbox and applies the
		/// shared textbox settings. From and To get true as the second argument, while Cc, Bcc and
		/// Attachments get false. It then sets visibility by wizard mode: the escalation management
		/// editor shows importance and hides attachments; any other mode hides importance unless
		/// the data object is a DefaultEscalation, and shows attachments.
		/// </summary>
		private void InitializeK2Controls()
		{
			Shared.AddContextService(this.k2txtFrom, this.Wizard);
			Shared.AddContextService(this.k2txtTo, this.Wizard);
			Shared.AddContextService(this.k2txtSubject, this.Wizard);
			Shared.AddContextService(this.k2txtAttachments, this.Wizard);
			Shared.AddContextService(this.k2txtCc, this.Wizard);
			Shared.AddContextService(this.k2txtBcc, this.Wizard);

			Shared.SetK2TextboxProperties(k2txtFrom, true);
			Shared.SetK2TextboxProperties(k2txtTo, true);
			Shared.SetK2TextboxProperties(k2txtCc, false);
			Shared.SetK2TextboxProperties(k2txtBcc, false);
			Shared.SetK2TextboxProperties(k2txtAttachments, false, true, false, new Type[] { typeof(Functions.Design.FunctionFieldPart), typeof(SourceCode.Workflow.Design.SmartObjectFieldPart), typeof(DataFieldPart), typeof(XmlFieldPart), typeof(SourceCode.Workflow.Design.ComplexTypeReferenceFieldPart), typeof(SourceCode.Workflow.Design.ItemReferenceFieldPart), typeof(WorkflowContextFieldPart) });

			// Only From, Subject and Attachments get their context browser buttons here. To, Cc
			// and Bcc get theirs in ConfigureK2TextBoxes, and only when a wizard host exists.
			this.k2txtFrom.ContextBrowserButton = this.cmdK2txtFrom;
			this.k2txtSubject.ContextBrowserButton = this.cmdK2txtSubject;
			this.k2txtAttachments.ContextBrowserButton = this.cmdK2txtAttachments;

			if (this.Wizard.WizardMode == WizardModes.EscalationManagementEditor)
			{
				this.labelMailEventItemHeaderPropertyPage_Importance.Visibility = Visibility.Visible;
				this.cbImportance.Visibility = Visibility.Visible;

				this.labelMailEventItemHeaderPropertyPage_Attachments.Visibility = Visibility.Collapsed;
				this.k2txtAttachments.Visibility = Visibility.Collapsed;
				this.cmdK2txtAttachments.Visibility = Visibility.Collapsed;
				this.cmdK2txtAttachmentsBrowse.Visibility = Visibility.Collapsed;
			}
			else
			{
				if (! (this.DataObject is DefaultEscalation))
				{
					this.labelMailEventItemHeaderPropertyPage_Importance.Visibility = Visibility.Collapsed;
					this.cbImportance.Visibility = Visibility.Collapsed;
				}

				this.labelMailEventItemHeaderPropertyPage_Attachments.Visibility = Visibility.Visible;
				this.k2txtAttachments.Visibility = Visibility.Visible;
				this.cmdK2txtAttachments.Visibility = Visibility.Visible;
				this.cmdK2txtAttachmentsBrowse.Visibility = Visibility.Visible;
			}
		}

		/// <summary>
		/// Returning false rejects the part before it reaches the attachments box. An attachments
		/// version below 2 warns and rejects every part. Otherwise data and XML parts are accepted
		/// only when Common.CanWrapDataFieldAsAttachment allows them, workflow context parts defer
		/// to Common.CanWrapWorkflowContextFieldPartAsAttachment, and every other part type is
		/// accepted.
		/// </summary>
		private bool k2txtAttachments_AddingFieldPart(object sender, Authoring.K2FieldPart part)
		{
			bool valid = true;
			if (this._currentAttachmentsVersion < 2)
			{
				//version is older than that required to work with complex type references
				ModalWindow.ShowMessage(
					this.Wizard.Host.WindowHandle,
					ModalWindowIconTypes.Warning,
					SourceCode.Workflow.Wizards.Mail.Resources.Resource.errorUpgradeEventTemplatesHeading,
					SourceCode.Workflow.Wizards.Mail.Resources.Resource.errorUpgradeEventTemplates,
					new ModalWindowButtonTypes[] { ModalWindowButtonTypes.OK });
				valid = false;
			}
			if (valid)
			{
				if (part is DataFieldPart || part is XmlFieldPart)
				{
					if (Common.CanWrapDataFieldAsAttachment(part))
					{
						return true;
					}
					return false;
				}
				if (part is WorkflowContextFieldPart)
				{
					return Common.CanWrapWorkflowContextFieldPartAsAttachment(part);
				}
				return true;
			}
			return false;
		}

		/// <summary>
		/// Runs after a part has been accepted into the attachments box. The box is passed by ref
		/// along with the resolved process and activity, and the local copy is then written back so
		/// that any replacement made by WrapFieldPart reaches the field.
		/// </summary>
		private void k2txtAttachments_FieldPartAdded(object sender, Authoring.K2FieldPart part)
		{
			SourceCode.Workflow.WizardFramework.Controls.K2TextBox text = this.k2txtAttachments;
			Common.WrapFieldPart(this._process, this._activity, part, ref text);
			this.k2txtAttachments = text;
		}

		/// <summary>
		/// Each activation reloads the whole page from the data object. SetDestinationUser must
		/// come after LoadData because it may untick the destination-user checkbox that LoadData
		/// has just set from the stored value.
		/// </summary>
		protected override bool OnActivate()
		{
			this.InitializeResources();
			this.InitializeK2Controls();

			this.ConfigureK2TextBoxes();
			this.LoadData();

			this.SetDestinationUser();

			// To, Cc and Bcc are forced to be editable, to accept drops and to show their browse
			// buttons on every activation, whatever state they were left in.
			this.k2txtTo.IsReadOnly = false;
			this.k2txtCc.IsReadOnly = false;
			this.k2txtBcc.IsReadOnly = false;

			this.k2txtTo.AllowDrop = true;
			this.k2txtCc.AllowDrop = true;
			this.k2txtBcc.AllowDrop = true;

			this.cmdK2txtTo.Visibility = Visibility.Visible;
			this.cmdK2txtCc.Visibility = Visibility.Visible;
			this.cmdK2txtBcc.Visibility = Visibility.Visible;

			return true;
		}

		/// <summary>
		/// ValidateData shows errors on the controls as a side effect; this method also keeps the
		/// failure in pageInErrorState.
		/// </summary>
		protected override bool OnValidate()
		{
			bool success = ValidateData();
			this.pageInErrorState = !success;
			return success;
		}

		/// <summary>
		/// Leaving the page saves. The result is false, leaving nothing written, when the event
		/// name is invalid, and SaveData throws when the data object has no mail item.
		/// </summary>
		protected override bool OnDeactivate()
		{
			return SaveData();
		}

		/// <summary>
		/// Dispose
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			// The textboxes are detached from their handlers and disposed only when disposing is
			// true, and each field is set to null so a repeated call skips it. The resource
			// manager, host and process references are cleared in both cases.
			if (disposing)
			{
				if (k2txtTo != null)
				{
					// A new delegate built from the same target and method compares equal to the
					// one attached earlier, so this removes the existing subscription.
					this.k2txtTo.AddingFieldPart -= new AddingPartHandler(AddingFieldPart);
					this.k2txtTo.Dispose();
					k2txtTo = null;
				}

				if (k2txtFrom != null)
				{
					this.k2txtFrom.AddingFieldPart -= new AddingPartHandler(k2txtFrom_AddingFieldPart);
					this.k2txtFrom.Dispose();
					k2txtFrom = null;
				}

				if (k2txtCc != null)
				{
					this.k2txtCc.AddingFieldPart -= new AddingPartHandler(AddingFieldPart);
					this.k2txtCc.Dispose();
					k2txtCc = null;
				}

				if (k2txtBcc != null)
				{
					this.k2txtBcc.AddingFieldPart -= new AddingPartHandler(AddingFieldPart);
					this.k2txtBcc.Dispose();
					k2txtBcc = null;
				}
				if (k2txtAttachments != null)
				{
					this.k2txtAttachments.FieldPartAdded -= new SourceCode.Workflow.WizardFramework.Controls.FieldPartAddedHandler(k2txtAttachments_FieldPartAdded);
					this.k2txtAttachments.AddingFieldPart -= new AddingPartHandler(k2txtAttachments_AddingFieldPart);
					this.k2txtAttachments.Dispose();
					k2txtAttachments = null;
				}

				if (_resourceManager != null)
				{
					_resourceManager.Dispose();
				}
			}

			_resourceManager = null;
			_IWizardHostService = null;
			_process = null;
			base.Dispose(disposing);
		}

		/// <summary>
		/// Set by k2txtFrom_AddingFieldPart and read and reset by k2txtFrom_TextChanged, so that a
		/// change caused by a dropped part can be told apart from other edits.
		/// </summary>
		private bool _fieldPartDropped = false;
		private bool _bWizardContinue = false;
		/// <summary>
		/// Backing field for the WizardHost property; Dispose clears it.
		/// </summary>
		public SourceCode.Framework.IWizardHostService _IWizardHostService;

		#endregion

		#region Properties

		/// <summary>
		/// Let's pages use IMailEventEventItem and IMailEventAttachments properties.
		/// This allows the same page to be used for Escalations and Mail events.
		/// </summary>
		public MailDesign.IMailItemWithAttachments IMailEventEventItemWithEscalations
		{
			// Returns the event item for a MailEvent, the action for a DefaultEscalation whose
			// action is an EmailEscalationAction, and null in every other case. LoadData uses it
			// only inside its MailEvent branch.
			get
			{
				if (this.DataObject is MailDesign.MailEvent)
				{
					return ((MailDesign.MailEvent)this.DataObject).EventItem;
				}

				if (this.DataObject is DefaultEscalation)
				{
					DefaultEscalation escalation = this.DataObject as DefaultEscalation;

					if (escalation.Action is EmailEscalationAction)
					{
						EmailEscalationAction action = (EmailEscalationAction)escalation.Action;
						return action;
					}
				}

				return null;
			}
		}

		public SourceCode.Framework.IWizardHostService WizardHost
		{
			get
			{
				return _IWizardHostService;
			}
			set
			{
				_IWizardHostService = value;
			}
		}

		public SourceCode.Workflow.Design.Mail.MailWizardDefinition WizardDefinition
		{
			get
			{
				// Only meaningful when DataObject is a MailEvent, since the cast goes through
				// MailEvent.
				return ((Event)(this.DataObject as MailEvent)).WizardDefinition as SourceCode.Workflow.Design.Mail.MailWizardDefinition;
			}
		}

		public WizardFramework.PropertyWizard baseWizard
		{
			set
			{
				this.Wizard = value;
			}
		}

		/// <summary>
		/// Looks for the mail item in this order: the event item of an Event, the action of an
		/// Escalation, then the data object itself. Returns null when none of them implements
		/// IMailItem. LoadData stops on null, while SaveData throws.
		/// </summary>
		private SourceCode.Workflow.Design.Mail.IMailItem Properties
		{
			get
			{
				if (this.DataObject is Authoring.Event &&
					(this.DataObject as Authoring.Event).EventItem is WorkflowWizards.IMailItem)
				{
					return (SourceCode.Workflow.Design.Mail.IMailItem)((this.DataObject as Authoring.Event).EventItem);
				}
				else if (this.DataObject is Escalation &&
					(this.DataObject as Escalation).Action is WorkflowWizards.IMailItem)
				{
					return (SourceCode.Workflow.Design.Mail.IMailItem)((this.DataObject as Escalation).Action);
				}
				else if (this.DataObject is WorkflowWizards.IMailItem)
				{
					return (SourceCode.Workflow.Design.Mail.IMailItem)(this.DataObject);
				}
				else
				{
					return null;
				}
			}
		}

		#endregion

		#region Resources

		public SourceCode.Workflow.WizardFramework.Localization.ResManager ResourceManager
		{
			get
			{
				if (_resourceManager == null)
				{
					// The name is the base name of the mail wizard resource set; the instance is
					// created once and reused until Dispose.
					_resourceManager = new ResManager("SourceCode.Workflow.Wizards.Mail.Resources.Resource");
				}
				return _resourceManager;
			}
		}

		public System.Globalization.CultureInfo CultureInfo
		{
			get
			{
				return System.Globalization.CultureInfo.CurrentUICulture;
			}
		}

		/// <summary>
		/// Applies localized text to the page and to the three importance items. A failure is shown
		/// in a modal error window rather than thrown, so activation goes on with whatever text was
		/// already there.
		/// </summary>
		private void InitializeResources()
		{
			try
			{
				//Label titles
				this.ResourceManager.InitializeResources(this);

				this.cbiHigh.Content = SourceCode.Workflow.Wizards.Mail.Resources.Resource.cbiHigh;
				this.cbiNormal.Content = SourceCode.Workflow.Wizards.Mail.Resources.Resource.cbiNormal;
				this.cbiLow.Content = SourceCode.Workflow.Wizards.Mail.Resources.Resource.cbiLow;
			}
			catch (Exception ex)
			{
				ModalWindow.ShowMessage(
					ModalWindowIconTypes.Error,
					SourceCode.Workflow.Wizards.Resources.MessageBoxTitle_General,
					ex.Message.ToString(),
					new ModalWindowButtonTypes[] { ModalWindowButtonTypes.OK });
			}

		}

		#endregion

		#region Methods

		/// <summary>
		/// Event names only accept plain value parts. The recipient boxes get the host's service
		/// provider, the add and lost-focus handlers and their browse buttons only when a host
		/// exists. This method runs on every activation.
		/// </summary>
		private void ConfigureK2TextBoxes()
		{
			// Event name is a simple value.
			k2txtEventName.FieldPartFilter = new[] { typeof(ValueTypePart) };

			if (this.Wizard.Host != null)
			{
				k2txtFrom.PluginContext = this.Wizard.Host.ServiceProvider;
				this.k2txtFrom.AddingFieldPart += new AddingPartHandler(k2txtFrom_AddingFieldPart);

				k2txtTo.PluginContext = this.Wizard.Host.ServiceProvider;
				this.k2txtTo.AddingFieldPart += new AddingPartHandler(AddingFieldPart);
				this.k2txtTo.LostFocus += new RoutedEventHandler(this.LostFocus_Handler);
				this.k2txtTo.FieldPartAdded += new SourceCode.Workflow.WizardFramework.Controls.FieldPartAddedHandler(this.FieldPartAdded);
				k2txtTo.ContextBrowserButton = this.cmdK2txtTo;

				k2txtCc.PluginContext = this.Wizard.Host.ServiceProvider;
				this.k2txtCc.AddingFieldPart += new AddingPartHandler(AddingFieldPart);
				this.k2txtCc.LostFocus += new RoutedEventHandler(this.LostFocus_Handler);
				this.k2txtCc.FieldPartAdded += new SourceCode.Workflow.WizardFramework.Controls.FieldPartAddedHandler(this.FieldPartAdded);
				k2txtCc.ContextBrowserButton = this.cmdK2txtCc;

				k2txtBcc.PluginContext = this.Wizard.Host.ServiceProvider;
				this.k2txtBcc.AddingFieldPart += new AddingPartHandler(AddingFieldPart);
				this.k2txtBcc.LostFocus += new RoutedEventHandler(this.LostFocus_Handler);
				this.k2txtBcc.FieldPartAdded += new SourceCode.Workflow.WizardFramework.Controls.FieldPartAddedHandler(this.FieldPartAdded);
				k2txtBcc.ContextBrowserButton = this.cmdK2txtBcc;

				k2txtSubject.PluginContext = this.Wizard.Host.ServiceProvider;

				k2txtAttachments.PluginContext = this.Wizard.Host.ServiceProvider;
			}
		}

		/// <summary>
		/// Switches a user part from value form to its SmartObject form so that the From line can
		/// resolve an address. The part is rejected when that SmartObject exposes no return
		/// properties. Otherwise only the return property named exactly "Email" stays selected.
		/// </summary>
		private bool k2txtFrom_AddingFieldPart(object sender, K2FieldPart part)
		{
			if (part is SourceCode.Workflow.Design.UserFieldPart)
			{
				// If a Value type, then this must be switched to suit the 'From' field property.
				if ((part as SourceCode.Workflow.Design.UserFieldPart).IsValueType)
				{
					(part as SourceCode.Workflow.Design.UserFieldPart).IsValueType = false;

					// It's possible, depending on the assembly cleanup, that the SmartObject is exposed as unknown while the user part was constructed.
					// In this case, we wouldn't have any properties to select.
					if ((part as SourceCode.Workflow.Design.UserFieldPart).SmartObjectFieldPart.Properties.Returns.Keys.Count == 0)
						return false;

					// Example: returns "Email" and "Name" leave Email selected and Name cleared.
					// The comparison is case-sensitive, so "EMAIL" would not match.
					foreach (string key in (part as SourceCode.Workflow.Design.UserFieldPart).SmartObjectFieldPart.Properties.Returns.Keys)
					{
						if ((part as SourceCode.Workflow.Design.UserFieldPart).SmartObjectFieldPart.Properties.Returns[key].Name == "Email")
						{
							(part as SourceCode.Workflow.Design.UserFieldPart).SmartObjectFieldPart.Properties.Returns[key].IsSelected = true;
						}
						else
						{
							(part as SourceCode.Workflow.Design.UserFieldPart).SmartObjectFieldPart.Properties.Returns[key].IsSelected = false;
						}
					}
				}
			}

			// The flag is set before the type check, so a rejected data part still counts as a
			// drop for the next text change. Example: a data field of type Integer returns false
			// here, while a String data field returns true.
			_fieldPartDropped = true;
			// Only text data fields are allowed on the From line.
			if (part is DataFieldPart && ((DataFieldPart)part).Type != Authoring.DataTypes.String)
				return false;
			return true;

		}

		/// <summary>
		/// When the box holds exactly one part and no AddingFieldPart call came before this change,
		/// all parts are cleared. Any other change only resets the flag. Example: dropping a user
		/// part sets the flag, so the next change keeps the part and clears the flag.
		/// </summary>
		private void k2txtFrom_TextChanged(object sender, TextChangedEventArgs e)
		{
			if (this.k2txtFrom.FieldPartCount == 1 && _fieldPartDropped == false)
			{
				K2Field field = this.k2txtFrom.K2Field;
				field.Parts.Clear();
				this.k2txtFrom.K2Field = field;

			}
			else
			{
				_fieldPartDropped = false;
			}
		}

		/// <summary>
		/// Returns false without touching any control when no mail item can be found. Otherwise it
		/// fills every control from the item, picks the attachment content, shows or hides the
		/// event name rows, and sets importance and layout from the stored values.
		/// </summary>
		private bool LoadData()
		{
			SourceCode.Workflow.Design.Mail.IMailItem properties = this.Properties;

			#region Check for NULL
			if (properties == null)
			{
				return false;
			}
			#endregion

			this.k2txtFrom.K2Field = properties.From;
			// An empty From is replaced with the environment SMTP field whose name comes from the
			// "Environment_From_Address" resource. This is why _resourceManager must already
			// exist.
			if (this.k2txtFrom.IsEmpty)
			{
				this.k2txtFrom.K2Field = Design.DesignHelper.GetFieldFromEnvironment(typeof(Design.EnvironmentSettings.SMTPField), _resourceManager.GetString("Environment_From_Address"));
			}

			this.k2txtTo.K2Field = properties.To;
			this.k2txtCc.K2Field = properties.Cc;
			this.k2txtBcc.K2Field = properties.Bcc;

			this.checkboxMailEventItemHeaderPropertyPage_ToSpecify.IsChecked = properties.ToSpecify;
			this.checkboxMailEventItemHeaderPropertyPage_ToDestUser.IsChecked = properties.ToDestinationUser;
			this.checkboxMailEventItemHeaderPropertyPage_ToOriginator.IsChecked = properties.ToOriginator;
			// When all three recipient options are false, ToSpecify is ticked on screen so that
			// the at-least-one-option check in ValidateData can pass.
			if (!properties.ToSpecify && !properties.ToDestinationUser && !properties.ToOriginator)
			{
				// Everything was unticked.
				// The previous version didn't enforce the 'ToSpecify' option.
				this.checkboxMailEventItemHeaderPropertyPage_ToSpecify.IsChecked = true;
			}

			this.k2txtSubject.K2Field = this.Properties.Subject;

			//Check to see if this is a mail event or an escalation
			if (this.DataObject is MailEvent)
			{
				// In build mode, the box shows stored content only when there is exactly one
				// attachment and it either has the marker file name that SaveData writes or is
				// flagged as single-line. Any other number or shape, and every other mode, gives
				// an empty field. Example: two stored attachments show as empty, and a build-mode
				// save then clears the collection and writes only what the box holds.
				if (this.Wizard.WizardMode == WizardModes.BuildEditor)
				{
					if (this.IMailEventEventItemWithEscalations.Attachments.Count == 1 &&
						(
							this.IMailEventEventItemWithEscalations.Attachments[0].FileName.Text == "{B5EEFC50-FDC9-4AE5-BDA8-4535A414887A}" ||
							this.IMailEventEventItemWithEscalations.Attachments[0].IsSingleLineAttachments
						)
					)
					{
						this.k2txtAttachments.K2Field = this.IMailEventEventItemWithEscalations.Attachments[0].Content;
					}
					else
					{
						this.k2txtAttachments.K2Field = new K2Field();
					}
				}
				else
				{
					this.k2txtAttachments.K2Field = new K2Field();
				}
			}
			else if (this.DataObject is DefaultEscalation)
			{
				// The escalation branch uses the same one-attachment test, but when the test fails
				// the box keeps the field it already had instead of being reset.
				if ((this.DataObject as DefaultEscalation).Action is EmailEscalationAction)
				{
					EmailEscalationAction action = (EmailEscalationAction)(this.DataObject as DefaultEscalation).Action;

					// Filter out no-reply for reset.
					if (action.Attachments.Count == 1 && (
							action.Attachments[0].FileName.Text == "{B5EEFC50-FDC9-4AE5-BDA8-4535A414887A}" ||
							action.Attachments[0].IsSingleLineAttachments
						)
					)
					{
						this.k2txtAttachments.K2Field = action.Attachments[0].Content;
					}
				}
			}

			// The event name is editable only for Event data objects. For anything else its label,
			// box and both grid rows collapse to zero height so no gap is left in the layout.
			if (this.DataObject is Event)
			{
				this.k2txtEventName.K2Field = new K2Field(new ValueTypePart(((Event)this.DataObject).Name));
			}
			else
			{
				this.labelMailEventItemHeaderPropertyPage_EventName.Visibility = Visibility.Collapsed;
				this.k2txtEventName.Visibility = Visibility.Collapsed;
				this.EventNameRow.MinHeight = 0;
				this.EventNameRow.Height = new GridLength(0);
				this.EventNameSeparatorRow.MinHeight = 0;
				this.EventNameSeparatorRow.Height = new GridLength(0);
			}

			// Stored importance 0 is shown as normal, 1 as low and 2 as high, and any other value
			// as normal. SaveData stores the Tag of the selected item, so the round trip depends
			// on those Tags matching this mapping.
			switch (properties.Importance)
			{
				case 0:
					this.cbImportance.SelectedItem = this.cbiNormal;
					break;
				case 1:
					this.cbImportance.SelectedItem = this.cbiLow;
					break;
				case 2:
					this.cbImportance.SelectedItem = this.cbiHigh;
					break;
				default:
					this.cbImportance.SelectedItem = this.cbiNormal;
					break;
			}

			// This runs after InitializeK2Controls and overrides its visibility choices. Without
			// advanced mode, importance moves to grid row 16 and attachments show. With it,
			// importance sits on row 14 and is shown, and attachments are hidden. Example: the
			// escalation editor with RunAdvanceMode false shows attachments again.
			if (! properties.RunAdvanceMode)
			{
				Grid.SetRow(this.labelMailEventItemHeaderPropertyPage_Importance, 16);
				Grid.SetRow(this.cbImportance, 16);

				this.labelMailEventItemHeaderPropertyPage_Attachments.Visibility = Visibility.Visible;
				this.k2txtAttachments.Visibility = Visibility.Visible;
				this.cmdK2txtAttachments.Visibility = Visibility.Visible;
				this.cmdK2txtAttachmentsBrowse.Visibility = Visibility.Visible;
			}
			else
			{
				Grid.SetRow(this.labelMailEventItemHeaderPropertyPage_Importance, 14);
				Grid.SetRow(this.cbImportance, 14);

				this.cbImportance.Visibility = Visibility.Visible;

				this.labelMailEventItemHeaderPropertyPage_Attachments.Visibility = Visibility.Collapsed;
				this.k2txtAttachments.Visibility = Visibility.Collapsed;
				this.cmdK2txtAttachments.Visibility = Visibility.Collapsed;
				this.cmdK2txtAttachmentsBrowse.Visibility = Visibility.Collapsed;
			}

			return true;
		}

		/// <summary>
		/// Every check runs even after one has failed, so all errors appear together. success
		/// starts from the event name result and later checks can only set it to false.
		/// </summary>
		private bool ValidateData()
		{
			bool success = true;
			try
			{
				success = ValidateEventName();

				if (this.k2txtFrom.IsEmpty || this.k2txtFrom.DesignTimeValue.Contains(";"))
				{
					this.ShowK2Error(k2txtFrom, SourceCode.Workflow.Wizards.Mail.Resources.Resource.errorFromAddressRequiresOne);
					success = false;
				}
				else if (!(StandardValidation.IsEmail(k2txtFrom)))
				{
					this.ShowK2Error(k2txtFrom, SourceCode.Workflow.Wizards.Mail.Resources.Resource.errorFromAddress);
					success = false;
				}
				else
				{
					this.HideK2Error(k2txtFrom);
				}

				// With ToSpecify ticked, To is required and must be valid, while Cc and Bcc are
				// checked only when they are filled in. Earlier errors on the three boxes are
				// cleared first so that only current problems show.
				if (checkboxMailEventItemHeaderPropertyPage_ToSpecify.IsChecked.Value)
				{
					base.HideK2Error(this.k2txtTo);
					base.HideK2Error(this.k2txtCc);
					base.HideK2Error(this.k2txtBcc);

					bool isBlank = true;

					if (!k2txtTo.IsEmpty)
					{
						isBlank = false;
						if (!(StandardValidation.IsEmail(k2txtTo)))
						{
							this.ShowK2Error(k2txtTo, SourceCode.Workflow.Wizards.Mail.Resources.Resource.errorInvalidToAddress);
							success = false;
						}
					}
					else
					{
						//The To is empty
						this.ShowK2Error(k2txtTo, SourceCode.Workflow.Wizards.Mail.Resources.Resource.errorInvalidToAddress);
						success = false;
					}

					if (!k2txtCc.IsEmpty)
					{
						isBlank = false;
						if (!(StandardValidation.IsEmail(k2txtCc)))
						{
							this.ShowK2Error(k2txtCc, SourceCode.Workflow.Wizards.Mail.Resources.Resource.errorInvalidCCAddress);
							success = false;
						}
					}

					if (!k2txtBcc.IsEmpty)
					{
						isBlank = false;
						if (!(StandardValidation.IsEmail(k2txtBcc)))
						{
							this.ShowK2Error(k2txtBcc, SourceCode.Workflow.Wizards.Mail.Resources.Resource.errorInvalidBCCAddress);
							success = false;
						}
					}

					if (isBlank)
					{
						this.ShowK2Error(k2txtTo, SourceCode.Workflow.Wizards.Mail.Resources.Resource.errorInvalidToAddress);
						success = false;
					}
				}
				else
				{
					// With ToSpecify unticked, To is not checked at all. Cc and Bcc are
					// format-checked only when ToOriginator is ticked and the box is not empty.
					base.HideK2Error(this.k2txtTo);
					base.HideK2Error(this.k2txtCc);
					base.HideK2Error(this.k2txtBcc);

					//check the settings if they are filled correctly:
					if (this.checkboxMailEventItemHeaderPropertyPage_ToOriginator.IsChecked.Value)
					{
						if (!this.k2txtCc.IsEmpty && !(StandardValidation.IsEmail(k2txtCc)))
						{
							this.ShowK2Error(k2txtCc, SourceCode.Workflow.Wizards.Mail.Resources.Resource.errorInvalidCCAddress);
							success = false;
						}

						if (!this.k2txtBcc.IsEmpty && !(StandardValidation.IsEmail(k2txtBcc)))
						{
							this.ShowK2Error(this.k2txtBcc, SourceCode.Workflow.Wizards.Mail.Resources.Resource.errorInvalidBCCAddress);
							success = false;
						}
					}
				}

				// Check that at least one of the checkboxes is ticked.
				bool isChecked = false;
				if (this.checkboxMailEventItemHeaderPropertyPage_ToSpecify.IsChecked.Value)
				{
					isChecked = true;
				}
				if (this.checkboxMailEventItemHeaderPropertyPage_ToDestUser.IsChecked.Value)
				{
					isChecked = true;
				}
				if (this.checkboxMailEventItemHeaderPropertyPage_ToOriginator.IsChecked.Value)
				{
					isChecked = true;
				}

				// When no recipient option is ticked, the same error is shown on all three
				// checkboxes. Once any one is ticked, all three errors are cleared.
				if (!isChecked)
				{
					base.ShowK2Error(this.checkboxMailEventItemHeaderPropertyPage_ToSpecify, SourceCode.Workflow.Wizards.Mail.Resources.Resource.errorcheckboxMailEventItemHeaderPropertyPage);
					base.ShowK2Error(checkboxMailEventItemHeaderPropertyPage_ToDestUser, SourceCode.Workflow.Wizards.Mail.Resources.Resource.errorcheckboxMailEventItemHeaderPropertyPage);
					base.ShowK2Error(checkboxMailEventItemHeaderPropertyPage_ToOriginator, SourceCode.Workflow.Wizards.Mail.Resources.Resource.errorcheckboxMailEventItemHeaderPropertyPage);

					success = false;
				}
				else
				{
					base.HideK2Error(this.checkboxMailEventItemHeaderPropertyPage_ToSpecify);
					base.HideK2Error(this.checkboxMailEventItemHeaderPropertyPage_ToDestUser);
					base.HideK2Error(this.checkboxMailEventItemHeaderPropertyPage_ToOriginator);
				}
			}
			catch (Exception ex)
			{
				success = false;
				throw ex;
			}

			return success;
		}

		/// <summary>
		/// Applies only to Event data objects. An empty name gets a fixed message, and any other
		/// name is checked by IsValidK2ObjectName against the data object, which supplies the
		/// message. SaveData calls this too, so the name is checked again on leaving the page.
		/// </summary>
		private bool ValidateEventName()
		{
			if (this.DataObject is Event)
			{
				if (k2txtEventName.IsEmpty)
				{
					base.ShowK2Error(k2txtEventName, "Event Name cannot be blank.");
					return false;
				}

				string errorMessage = string.Empty;
				bool valid = StandardValidation.IsValidK2ObjectName(this.DataObject as K2Object, this.k2txtEventName.K2Field.DesignTimeValue, out errorMessage);
				if (!valid)
				{
					base.ShowK2Error(k2txtEventName, errorMessage);
					return false;
				}
				else
				{
					base.HideK2Error(k2txtEventName);
				}
			}
			return true;
		}

		/// <summary>
		/// Throws when there is no mail item, and returns false without writing anything when the
		/// event name is invalid. Otherwise it copies every header control back into the item and
		/// always returns true.
		/// </summary>
		private bool SaveData()
		{
			bool success = true;

			SourceCode.Workflow.Design.Mail.IMailItem properties = this.Properties;

			#region Check for NULL

			if (properties == null)
			{
				throw new Exception(SourceCode.Workflow.Wizards.Mail.Resources.Resource.errorIMailItem);
			}
			#endregion

			if (!ValidateEventName())
				return false;

			properties.From = k2txtFrom.K2Field;
			properties.To = k2txtTo.K2Field;
			properties.Cc = k2txtCc.K2Field;
			properties.Bcc = k2txtBcc.K2Field;
			properties.ToSpecify = checkboxMailEventItemHeaderPropertyPage_ToSpecify.IsChecked.Value;
			properties.ToDestinationUser = checkboxMailEventItemHeaderPropertyPage_ToDestUser.IsChecked.Value;
			properties.ToOriginator = checkboxMailEventItemHeaderPropertyPage_ToOriginator.IsChecked.Value;
			properties.Subject = this.k2txtSubject.K2Field;
			// Attachments are written only in build mode and only when the item supports them. The
			// collection is cleared first, then at most one attachment is added, holding the box
			// content, the marker file name and the single-line flag. This is exactly the shape
			// LoadData looks for. In other modes the stored attachments are left as they are.
			if (this.Wizard.WizardMode == WizardModes.BuildEditor && properties is MailDesign.IMailItemWithAttachments)
			{
				((MailDesign.IMailItemWithAttachments)properties).Attachments.Clear();
				if (!this.k2txtAttachments.IsEmpty && this.k2txtAttachments.K2Field.Parts.Count > 0)
				{
					//⬤ ⬤ ⬤ ⬤ ⬤ ⬤ ⬤ ⬤ ⬤ ⬤ ⬤ ⬤ ⬤ ⬤ ⬤ ⬤ ⬤ ⬤ ⬤ ⬤ ⬤ ⬤ ⬤ ⬤
					//
					// A GIGANTIC WARNING!!! ANY CODE WE CHANGE IN HERE FOR BUILD WILL MORE THAN LIKELY
					// CAUSE A BUG FOR ESCALATIONS. MAKE SURE YOU TEST ESCALATIONS THOROUGHLY.
					//
					//⬤ ⬤ ⬤ ⬤ ⬤ ⬤ ⬤ ⬤ ⬤ ⬤ ⬤ ⬤ ⬤ ⬤ ⬤ ⬤ ⬤ ⬤ ⬤ ⬤ ⬤ ⬤ ⬤ ⬤

					// We put the attachment in, consisting of the tokenised data and the "No-Reply" to make sure that it
					// is a single line attachment.
					SourceCode.Workflow.Design.Mail.MailAttachmentCollection atts =
						((MailDesign.IMailItemWithAttachments)properties).Attachments;

					MailAttachmentItem att = new MailAttachmentItem();

					att.Content = this.k2txtAttachments.K2Field;
					att.FileName = new K2Field(new ValueTypePart("{B5EEFC50-FDC9-4AE5-BDA8-4535A414887A}"));
					att.IsSingleLineAttachments = true;

					atts.Add(att);
				}
			}
			// Set the importance field.
			properties.Importance = System.Convert.ToInt32(((ComboBoxItem)this.cbImportance.SelectedItem).Tag);

			// The event name is saved from the design-time value of the name box, after it has
			// passed ValidateEventName.
			if (this.DataObject is Event)
			{
				((Event)this.DataObject).Name = this.k2txtEventName.K2Field.DesignTimeValue;
			}

			return true;
		}


		/// <summary>
		/// Finds the activity from an Activity, from an Event, or from the parent of an Escalation.
		/// IsEnabled takes disableCheckbox directly, so true enables the destination-user checkbox.
		/// It stays false when no activity is found or the activity has no destinations, and in
		/// that case the checkbox is also unticked.
		/// </summary>
		private void SetDestinationUser()
		{
			Activity activity = null;

			bool disableCheckbox = false;

			if (this.DataObject is Activity)
			{
				activity = this.DataObject as Activity;
			}

			if (this.DataObject is Authoring.Event)
			{
				activity = (this.DataObject as Authoring.Event).Activity;
			}

			if (this.DataObject is Escalation)
			{
				if ((this.DataObject as Escalation).Parent is Activity)
				{
					activity = (this.DataObject as Escalation).Parent as Activity;
				}

				if ((this.DataObject as Escalation).Parent is Authoring.Event)
				{
					activity = ((this.DataObject as Escalation).Parent as Authoring.Event).Activity;
				}
			}

			if (activity != null)
			{
				Design.SimpleRules.SimpleDestinationRule Rule = null;
				InteropDestinationRule destRule = null;

				// If its interop, and has events, enable it.
				if (activity is InteropActivity)
				{
					destRule = ((InteropActivity)activity).DestinationRule;

					if (!string.IsNullOrEmpty(destRule.Extender.ExtenderProjectContent))
					{
						disableCheckbox = true;
					}
				}
				else
				{
					// Other activities cast their rule to SimpleDestinationRule and need at least
					// one destination set. Example: a rule with two sets enables the checkbox, and
					// a rule with zero sets disables it.
					if (activity.Type != ActivityTypes.Interop)
					{
						Rule = ((Design.SimpleRules.SimpleDestinationRule)activity.DestinationRule);
					}

					if (Rule != null && Rule.DestinationSets.Count > 0)
					{
						disableCheckbox = true;
					}
				}
			}

			this.checkboxMailEventItemHeaderPropertyPage_ToDestUser.IsEnabled = disableCheckbox;

			// Uncheck it if it's disabled.
			if (!disableCheckbox)
			{
				this.checkboxMailEventItemHeaderPropertyPage_ToDestUser.IsChecked = false;
			}
		}

		#endregion

		#endregion

		#region Event Handlers

		private void Page_Loaded(object sender, RoutedEventArgs e)
		{
			this.k2txtFrom.Focus();
		}

		#region ToField and ToSpecify Enabling
		/// <summary>
		/// Enables owner fields if the ToSpecify is checked
		/// </summary>
		/// <param name="sender">object sender</param>
		/// <param name="e">routed events</param>
		private void ToField_Checked(object sender, RoutedEventArgs e)
		{
			// The non-short-circuit & evaluates all four null checks, which guards against the
			// checkbox handler firing before the textboxes exist. With ToSpecify unticked, only To
			// is disabled, while Cc, Bcc and Subject stay enabled.
			if (this.k2txtFrom != null & this.k2txtTo != null & this.k2txtCc != null & this.k2txtBcc != null)
			{
				if (this.checkboxMailEventItemHeaderPropertyPage_ToSpecify.IsChecked.Value)
				{
					this.k2txtTo.IsEnabled = true;
					this.k2txtCc.IsEnabled = true;
					this.k2txtBcc.IsEnabled = true;
				}
				else
				{
					this.k2txtTo.IsEnabled = false;
					this.k2txtCc.IsEnabled = true;
					this.k2txtBcc.IsEnabled = true;
					this.k2txtSubject.IsEnabled = true;
				}
			}
		}
		#endregion

		#region ContextualParent, Process and Value handling
		/// <summary>
		/// Get the persistable container object from the object selected
		/// </summary>
		/// <param name="persistableContainerObject"></param>
		/// <returns>persistablecontainerobject</returns>
		private PersistableContainerObject GetContextualParent(PersistableContainerObject persistableContainerObject)
		{
			// An escalation yields its action as an EmailEscalationAction, or null for any other
			// action type; a MailEvent yields its event item; anything else yields null.
			if (persistableContainerObject is Authoring.Escalation)
			{
				return (persistableContainerObject as Authoring.Escalation).Action as EmailEscalationAction;
			}
			if (persistableContainerObject is SourceCode.Workflow.Design.Mail.MailEvent)
			{
				return (persistableContainerObject as SourceCode.Workflow.Design.Mail.MailEvent).EventItem;
			}
			return null;
		}

		/// <summary>
		/// Get the process from the object selected.
		/// </summary>
		/// <param name="persistableContainerObject"></param>
		/// <returns>process</returns>
		private Process GetContextualProcess(PersistableContainerObject persistableContainerObject)
		{
			// For an escalation argument, the process is taken from this page's DataObject rather
			// than from the argument: through an activity, an event's activity, or the
			// escalation's parent. The result is null when none of these match.
			if (persistableContainerObject is Authoring.Escalation)
			{
				if (this.DataObject is Activity)
				{
					return (this.DataObject as Activity).Process;
				}

				if (this.DataObject is Event)
				{
					return (this.DataObject as Event).Activity.Process;
				}

				if (this.DataObject is Escalation)
				{
					if ((this.DataObject as Escalation).Parent is Activity)
					{
						return ((this.DataObject as Escalation).Parent as Activity).Process;
					}

					if ((this.DataObject as Escalation).Parent is Event)
					{
						return ((this.DataObject as Escalation).Parent as Event).Activity.Process;
					}
				}

				return null;
			}

			if (persistableContainerObject is SourceCode.Workflow.Design.Mail.MailEvent)
			{
				return (persistableContainerObject as MailEvent).Activity.Process;
			}

			return null;
		}

		#endregion

		#region To AddingFieldPart Event
		/// <summary>
		/// Filter for To, Cc and Bcc. User and item reference parts are always accepted. A
		/// SmartObject part is accepted only when at least one return property is selected. A
		/// non-string data field is rejected, and anything else is accepted. Example: a SmartObject
		/// part with nothing selected returns false.
		/// </summary>
		private bool AddingFieldPart(Object sender, K2FieldPart part)
		{
			if (part is UserFieldPart)
			{
				return true;
			}
			else if (part is ItemReferenceFieldPart)
			{
				return true;
			}
			else if (part is SmartObjectFieldPart)
			{
				SmartObjectFieldPart smartObjectFieldPart = part as SmartObjectFieldPart;
				foreach (string intKey in smartObjectFieldPart.Properties.Returns.Keys)
				{
					if (smartObjectFieldPart.Properties.Returns[intKey].IsSelected)
					{
						return true;
					}
				}
				return false;
			}
			else
				if (part is DataFieldPart && ((DataFieldPart)part).Type != Authoring.DataTypes.String)
				return false;
			else
				return true;
		}
		#endregion

		#region To, CC, BCC, From FieldPartAdded Event and it's methods
		
		/// <summary>
		/// Checks if userFieldPart selected property is E-mail
		/// </summary>
		/// <param name="userFieldPart">User FieldPart</param>
		/// <returns>result</returns>
		private bool IsEmailPropertySelected(UserFieldPart userFieldPart)
		{
			// Keys are upper-cased, so "Email", "email" and "EMAIL" all match. The first matching
			// key decides the result, and false is returned when no key matches.
			foreach (string intKey in userFieldPart.Properties.Returns.Keys)
			{
				if (intKey.ToUpper() == "EMAIL")
				{
					if (userFieldPart.Properties.Returns[intKey].IsSelected)
						return true;
					return false;
				}
			}
			return false;
		}

		/// <summary>
		/// Checks If this User FieldPart is user/group/role user field part
		/// </summary>
		/// <param name="userFieldPart">User FieldPart</param>
		/// <returns></returns>
		private bool IsRootSelected(UserFieldPart userFieldPart)
		{
			// Same case-insensitive key match for "FQN"; any selected key with that name gives
			// true.
			foreach (string intKey in userFieldPart.Properties.Returns.Keys)
			{
				if (intKey.ToUpper() == "FQN")
				{
					if (userFieldPart.Properties.Returns[intKey].IsSelected)
						return true;
				}
			}
			return false;
		}

		/// <summary>
		/// retrieves email smartobject.
		/// </summary>
		/// <returns>result</returns>
		private SmartObject GetEmailSmartObject()
		{
			// Connects with the environment's SmartObject connection string and fetches the
			// SmartObject with this fixed Guid. The connection reference is disposed by the using
			// block. Returns null when nothing is found, and callers pass the result straight on.
			using (SmartObjectsReference refSmartObjects = new SmartObjectsReference(Design.DesignHelper.GetSmartObjectServerConnectionString()))
			{
				SmartObject smartObject = refSmartObjects.GetSmartObject(new Guid("2e15968c-ba36-4262-a5ee-716c7c9c75ed"));
				if (smartObject != null)
				{
					return smartObject;
				}
			}

			return null;
		}

		/// <summary>
		/// Return the useful parts of the security label name.
		/// </summary>
		/// <param name="fqn"></param>
		/// <returns>name</returns>
		private string GetSecurityLabelName(string fqn)
		{
			// Returns the text before the first ':'. Example: "LABEL:DOMAIN\Sales" gives "LABEL",
			// and "Sales" with no colon gives an empty string.
			if (fqn.Contains(":"))
			{
				return fqn.Substring(0, fqn.IndexOf(":"));
			}
			return string.Empty;
		}

		/// <summary>
		/// Reset user fieldpart to general
		/// </summary>
		/// <param name="userFieldPart">User FieldPart</param>
		private void ResetUserFieldPart(UserFieldPart userFieldPart)
		{
			// Clears the selection on every return property of the user part, so that the caller
			// can then select only the property it needs.
			if (userFieldPart.Properties.Returns.Keys.Count > 0)
			{
				foreach (string intKey in userFieldPart.Properties.Returns.Keys)
				{
					userFieldPart.Properties.Returns[intKey].IsSelected = false;
				}
			}
		}

		/// <summary>
		/// Copy & Create the SmartObjectFieldPart from a SmartObject
		/// </summary>
		/// <param name="smartObject">SmartObject</param>
		/// <returns>part</returns>
		private SmartObjectFieldPart CreateSmartObjectFieldPartFromSmartObject(SmartObject smartObject)
		{
			// The new part takes its server from the environment's default SmartObject field
			// setting.
			SmartObjectFieldPart part = new SmartObjectFieldPart(smartObject);
			part.Server = Design.DesignHelper.GetDefaultFieldFromEnvironment(typeof(Design.EnvironmentSettings.SmartObjectField));

			return part;
		}


		/// <summary>
		/// Converts a dropped user, group or role part into a lookup on the e-mail SmartObject.
		/// This handler is detached while the textbox's field is rewritten and attached again
		/// afterwards, so that the rewrite cannot call it again. FormatK2TextBox runs for every
		/// added part, whatever its type.
		/// </summary>
		private void FieldPartAdded(Object sender, K2FieldPart part)
		{
			//check if userfieldpart and then convert into email based smartobject 
			if (part is UserFieldPart)
			{
				(sender as K2TextBox).FieldPartAdded -= new FieldPartAddedHandler(this.FieldPartAdded);

				UserFieldPart userFieldPart = (UserFieldPart)part;

				SmartObjectFieldPart emailSmartObjectFieldPart = null;
				// A user with Email or FQN selected uses the single-user lookup. A group with
				// Email selected uses the group's own address, while FQN selected gives the
				// addresses of its members. A role always gives its members. Any other selection
				// leaves the part unchanged, because the SmartObject part stays null.
				if (userFieldPart.UserPartType == UserFieldPart.UserPartTypes.User)
				{
					if (IsEmailPropertySelected(userFieldPart) || IsRootSelected(userFieldPart))
					{
						emailSmartObjectFieldPart = GetFieldPartForEmailForUser(userFieldPart, emailSmartObjectFieldPart);
						emailSmartObjectFieldPart.Properties.Returns["E_mail"].IsSelected = true;
					}
				}
				else if (userFieldPart.UserPartType == UserFieldPart.UserPartTypes.Group)
				{
					if (IsEmailPropertySelected(userFieldPart))
					{
						emailSmartObjectFieldPart = GetFieldPartForEmailForGroup(userFieldPart, emailSmartObjectFieldPart);
						emailSmartObjectFieldPart.Properties.Returns["E_mail"].IsSelected = true;
					}
					else if (IsRootSelected(userFieldPart))
					{
						emailSmartObjectFieldPart = GetFieldPartForEmailForGroupUsers(userFieldPart, emailSmartObjectFieldPart);
						emailSmartObjectFieldPart.Properties.Returns["E_mail"].IsSelected = true;
					}
				}
				else if (userFieldPart.UserPartType == UserFieldPart.UserPartTypes.Role)
				{
					emailSmartObjectFieldPart = GetFieldPartForEmailForRoleUsers(userFieldPart, emailSmartObjectFieldPart);
					emailSmartObjectFieldPart.Properties.Returns["E_mail"].IsSelected = true;
				}

				if (emailSmartObjectFieldPart != null)
				{
					// The new part is removed and inserted at the same index, so the order of the
					// other parts is kept. Assigning the field back pushes the change to the
					// control, and any failure leaves the original part in place.
					try
					{
						// Find the part index.
						int partIndex = ((K2TextBox)sender).GetPartIndex(part);
						// Get the K2Field.
						K2Field field = ((K2TextBox)sender).K2Field;
						// Remove the K2FieldPart at the index.
						field.Parts.RemoveAt(partIndex);
						// Insert the smartobject fieldpart.
						field.Parts.Insert(partIndex, emailSmartObjectFieldPart);
						// Set the field back on the K2Field.
						((K2TextBox)sender).K2Field = field;
					}
					catch { }
				}
				(sender as K2TextBox).FieldPartAdded += new FieldPartAddedHandler(this.FieldPartAdded);
			}
			// If we don't do this, the last part doesn't get picked up.
			FormatK2TextBox(sender);
		}

		/// <summary>
		/// Return an initalized SmartObjectFieldPart of with Role - Get_E_mail_For_Role_Users method
		/// </summary>
		/// <param name="userFieldPart">User FieldPart</param>
		/// <param name="smartObjectFieldPart">SmartObject FieldPart</param>
		/// <returns>result</returns>
		private SmartObjectFieldPart GetFieldPartForEmailForRoleUsers(UserFieldPart userFieldPart, SmartObjectFieldPart smartObjectFieldPart)
		{
			// The role part is cleared of all selections before it is cloned, so the Role_Name
			// input carries a copy with nothing selected. The original part is also changed by the
			// reset.
			SmartObject emailSmartObject = GetEmailSmartObject();
			smartObjectFieldPart = CreateSmartObjectFieldPartFromSmartObject(emailSmartObject);

			#region Initialize
			//Set Method and Parameters
			smartObjectFieldPart.Initialize(emailSmartObject, "Get_E_mail_For_Role_Users", true);

			ResetUserFieldPart(userFieldPart);
			smartObjectFieldPart.Properties.Inputs["Role_Name"].Values[0] = new K2Field(userFieldPart.Clone<UserFieldPart>());
			#endregion
			return smartObjectFieldPart;
		}

		/// <summary>
		/// Return an initalized SmartObjectFieldPart of with Group - Get_E_mail_For_Group_Users method
		/// </summary>
		/// <param name="userFieldPart">User FieldPart</param>
		/// <param name="smartObjectFieldPart">SmartObject FieldPart</param>
		/// <returns>result</returns>
		private SmartObjectFieldPart GetFieldPartForEmailForGroupUsers(UserFieldPart userFieldPart, SmartObjectFieldPart smartObjectFieldPart)
		{
			// The group's FQN is selected before cloning, so the group name input resolves to the
			// fully qualified name. The provider label input is taken from the text before ':' in
			// the part text.
			SmartObject emailSmartObject = GetEmailSmartObject();
			smartObjectFieldPart = CreateSmartObjectFieldPartFromSmartObject(emailSmartObject);

			#region Initialize
			//Set Method and Parameters
			smartObjectFieldPart.Initialize(emailSmartObject, "Get_E_mail_For_Group_Users", true);

			ResetUserFieldPart(userFieldPart);
			userFieldPart.Properties.Returns["FQN"].IsSelected = true;
			smartObjectFieldPart.Properties.Inputs["Group_Fully_Qualified_Name"].Values[0] = new K2Field(userFieldPart.Clone<UserFieldPart>());
			smartObjectFieldPart.Properties.Inputs["User_Provider_Label"].Values[0] = new K2Field(new ValueTypePart(GetSecurityLabelName(userFieldPart.Text)));
			#endregion

			return smartObjectFieldPart;
		}

		/// <summary>
		/// Return an initalized SmartObjectFieldPart of with Group - Get_E_mail_For_Group method
		/// </summary>
		/// <param name="userFieldPart">User FieldPart</param>
		/// <param name="smartObjectFieldPart">SmartObject FieldPart</param>
		/// <returns>result</returns>
		private SmartObjectFieldPart GetFieldPartForEmailForGroup(UserFieldPart userFieldPart, SmartObjectFieldPart smartObjectFieldPart)
		{
			// Same as the group-users lookup but for the group's own address; only the group FQN
			// input is filled.
			SmartObject emailSmartObject = GetEmailSmartObject();
			smartObjectFieldPart = CreateSmartObjectFieldPartFromSmartObject(emailSmartObject);

			#region Initialize
			//Set Method and Parameters
			smartObjectFieldPart.Initialize(emailSmartObject, "Get_E_mail_For_Group", false);

			ResetUserFieldPart(userFieldPart);
			userFieldPart.Properties.Returns["FQN"].IsSelected = true;
			smartObjectFieldPart.Properties.Inputs["Group_Fully_Qualified_Name"].Values[0] = new K2Field(userFieldPart.Clone<UserFieldPart>());
			#endregion

			return smartObjectFieldPart;
		}

		/// <summary>
		/// Return an initalized SmartObjectFieldPart of with User - Get_E_mail_For_User method
		/// </summary>
		/// <param name="userFieldPart">User FieldPart</param>
		/// <param name="smartObjectFieldPart">SmartObject FieldPart</param>
		/// <returns>result</returns>
		private SmartObjectFieldPart GetFieldPartForEmailForUser(UserFieldPart userFieldPart, SmartObjectFieldPart smartObjectFieldPart)
		{
			// Selects FQN on the user part and passes a clone of it as the single user-name input
			// of the per-user lookup.
			SmartObject emailSmartObject = GetEmailSmartObject();
			smartObjectFieldPart = CreateSmartObjectFieldPartFromSmartObject(emailSmartObject);

			#region Initialize
			//Set Method and Parameters
			smartObjectFieldPart.Initialize(emailSmartObject, "Get_E_mail_For_User", false);

			ResetUserFieldPart(userFieldPart);
			userFieldPart.Properties.Returns["FQN"].IsSelected = true;
			smartObjectFieldPart.Properties.Inputs["User_Fully_Qualified_Name"].Values[0] = new K2Field(userFieldPart.Clone<UserFieldPart>());
			#endregion

			return smartObjectFieldPart;
		}

		#endregion

		#region To, CC, BCC, LostFocus Event and it's methods
		/// <summary>
		/// When the field is lost, it formats it by removing any spaces.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void LostFocus_Handler(object sender, RoutedEventArgs e)
		{
			// Tidies value parts that contain both a space and '@' when the box loses focus. Field
			// events are disabled while the parts are edited, and the field is written back once
			// at the end. Exceptions are shown as an error on the textbox. Parts inserted during
			// the loop are visited again, but they no longer contain spaces, so they pass through
			// unchanged.
			SourceCode.Workflow.WizardFramework.Controls.K2TextBox senderHost = sender as SourceCode.Workflow.WizardFramework.Controls.K2TextBox;
			bool changes = true;
			K2Field field = senderHost.K2Field;
			field.DisableEvents();
			try
			{
				//if there are more than two object lets do some formattings
				//Remove Spaces after or before emails
				//Mainly for copy paste around - You know you just want to throw this email address in an email address.
				if (field.Parts.Count >= 1)
				{
					int partsCount = field.Parts.Count;
					for (int intPosition = 0; intPosition < field.Parts.Count; intPosition++)
					{

						if (field.Parts[intPosition] is ValueTypePart && field.Parts[intPosition].Text.Contains(" ") == true && field.Parts[intPosition].Text.Contains("@"))
						{
							//Take off spaces before and behind the emails
							string part = field.Parts[intPosition].Text;

							if (part == " ")
							{
								//it is just a space join them both to a valuetype part
								field = senderHost.K2Field;
								field.Parts.Insert(intPosition, new ValueTypePart(";"));
								field.Parts.RemoveAt(intPosition + 1);
								senderHost.K2Field = field;

								changes = false;
								break;
							}
							else
							{
								//if it is ours all we need to do is remove the spaces before or after or in front.
								//Check Start of string 
								bool boolPreSpace = false;
								bool boolAfterSpace = false;

								#region Start of String
								// Leading and trailing spaces are noted before Trim so that ';'
								// separators can be put back where the spaces were.
								if (part.Substring(0, 1) == " ")
								{
									boolPreSpace = true;
								}
								#endregion

								#region End of String

								if (part.Substring(part.Length - 1, 1) == " ")
								{
									boolAfterSpace = true;
								}
								#endregion

								//remove all other spaces
								part = part.Trim();

								if (part != ";")
								{
									if (part.Substring(0, 1) == " ")
									{
										//Strip the trailing spaces
										part = part.Substring(1);
										field = senderHost.K2Field;
										field.Parts[intPosition].Value = "";
										field.K2Field.Parts.Insert(intPosition, new ValueTypePart(part));
										field.K2Field.Parts.Insert(intPosition, new ValueTypePart(";"));
									}
									else if (part == "; ")
									{
										string testing = field.Parts[intPosition].Value.ToString();
										field.Parts[intPosition].Value = ";";
									}
									else if (part.Contains(";"))
									{
										string[] checkThemEmails = part.Split(';');
									}
									else
									{
										string[] checkThemEmails = part.Split(' ');
										if (intPosition < field.Parts.Count && checkThemEmails.Length == 1)
										{

											//we only have one email address in our whole value/controlpart/parameter/itemreference
											//Copy & paste rubbish in the middle of the field to allow for easier use.
											field.Parts.RemoveAt(intPosition);
											field.Parts.Insert(intPosition, new ValueTypePart(checkThemEmails[0].ToString()));
											if (boolAfterSpace)
											{
												field.Parts.Insert(intPosition + 1, new ValueTypePart(";"));
											}
											if (boolPreSpace)
											{
												field.Parts.Insert(intPosition, new ValueTypePart(";"));
											}
										}
										else
										{
											//Divide up the emails into separate parts/requiring the re-joining
											field.Parts.RemoveAt(intPosition);

											//loop through the parts and count the number of parts
											int numberOfParts = 0;
											for (int intPart = 0; intPart < field.Parts.Count; intPart++)
											{
												numberOfParts++;
											}

											//Check that the last part is a ;
											int position = field.Parts.Count - 1;
											if (position > 0)
											{
												if (field.Parts[position].Text.ToString() != ";")
												{
													//need to enter one
													field.Parts.Insert(position + 1, new ValueTypePart(";"));
													numberOfParts++;
												}
											}

											//paste all the string into the location
											for (int intPart = 0; intPart < checkThemEmails.Length; intPart++)
											{
												field.Parts.Insert(intPart + numberOfParts, new ValueTypePart(checkThemEmails[intPart].ToString()));
												numberOfParts++;
												if (intPart != checkThemEmails.Length - 1)
												{
													field.Parts.Insert(intPart + numberOfParts, new ValueTypePart(";"));
												}
											}
										}
									}
								}
							}
						}
					}
					if (changes)
					{
						senderHost.K2Field = field;
					}
				}
				e.Handled = true;
			}
			catch (Exception execption)
			{
				base.ShowK2Error(senderHost, execption.Message);
			}
		}

		/// <summary>
		/// Handle the formatting after we have added the smartobject for the email address.
		/// When ever we have no more than 2 parts in the k2textbox we need to add the special characters we sepcify to allow for only one email.
		/// </summary>
		/// <param name="sender"></param>
		private void FormatK2TextBox(object sender)
		{
			//we don't need to requery the words and populate the new collection since we have been doing it as we type and break apart the commas
			//we just need to put back the highlighing for the style.
			SourceCode.Workflow.WizardFramework.Controls.K2TextBox senderHost = sender as SourceCode.Workflow.WizardFramework.Controls.K2TextBox;

			#region adding the colons at the end
			//at the end of the addition of the smartobject or user partsverify that they can only add one but with emails
			//if 0,1,2 greater don't worry about what we doing. (full stop for 0 and 2)
			//if count = 1 just ensure that there is a colom placed at the end
			//Because we are doing it at the end it means that the first colon will need to be entered manually.
			//also it allows you to type in more than one email address
			K2Field field = senderHost.K2Field;
			// With more than one part, a ';' is inserted before the last part unless the part just
			// before it already contains one. Example: two user parts become user, ";", user. Then
			// each pair of neighbouring parts is compared, and one of two adjacent ";" parts is
			// removed, so ";", ";" collapses to a single separator. Errors are shown on the
			// textbox.
			try
			{
				if (senderHost.K2Field.Parts.Count > 1)
				{
					//Check the last one to see if it is a part
					int intPart = senderHost.K2Field.Parts.Count - 1;
					if (senderHost.K2Field.Parts[intPart - 1].Text.Contains(";") == false)
					{
						//insert one before the final part
						field.Parts.Insert(intPart, new ValueTypePart(";"));
						senderHost.K2Field = field;
					}
				}
				#endregion
				int doubleColonsCount = 0;
				for (int intPart = 0; intPart < senderHost.K2Field.Parts.Count; intPart++)
				{
					string part1 = senderHost.K2Field.Parts[intPart].Text;
					if (intPart + 1 < senderHost.K2Field.Parts.Count)
					{
						doubleColonsCount = doubleColonsCount + 1;
						string part2 = senderHost.K2Field.Parts[doubleColonsCount].Text;

						if (part1 == part2)
						{
							if (part2 == ";")
							{
								//duplicate files, doesn't matter what part we grabbed, they are both part 1 and 2
								field = senderHost.K2Field;
								SourceCode.Workflow.Authoring.K2FieldPart toCopy = field.Parts[doubleColonsCount];
								field.Parts.Remove(toCopy);
								senderHost.K2Field = field;
							}
						}
					}
				}
			}
			catch (Exception execption)
			{
				base.ShowK2Error(senderHost, execption.Message);
			}
		}
		#endregion

		/// <summary>
		/// Applies the same attachments-version gate as the attachment drop handler, then passes
		/// the attachments box by ref to Common.BrowseForAttachment. Any exception is shown in a
		/// modal error window over the wizard host.
		/// </summary>
		private void cmdK2txtAttachmentsBrowse_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				bool valid = true;
				if (this._currentAttachmentsVersion < 2)
				{
					//version is older than that required to work with complex type references
					ModalWindow.ShowMessage(
						this.Wizard.Host.WindowHandle,
						ModalWindowIconTypes.Warning,
						SourceCode.Workflow.Wizards.Mail.Resources.Resource.errorUpgradeEventTemplatesHeading,
						SourceCode.Workflow.Wizards.Mail.Resources.Resource.errorUpgradeEventTemplates,
						new ModalWindowButtonTypes[] { ModalWindowButtonTypes.OK });
					valid = false;
				}
				if (valid)
				{
					Common.BrowseForAttachment(ref this.k2txtAttachments, true);
				}
			}
			catch (Exception ex)
			{
				ModalWindow.ShowMessage(
					this.Wizard.Host.WindowHandle,
					ModalWindowIconTypes.Error,
					SourceCode.Workflow.Wizards.Resources.MessageBoxTitle_General,
					ex.Message.ToString(),
					new ModalWindowButtonTypes[] { ModalWindowButtonTypes.OK });
			}
		}

		#endregion

		
	}
}
