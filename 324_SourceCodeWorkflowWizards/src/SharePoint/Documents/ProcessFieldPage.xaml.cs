using SourceCode.Framework;

namespace SourceCode.Workflow.Wizards.SharePoint.Documents
{
	using System;
	using System.Collections.Generic;
	using System.Diagnostics;
	using System.Diagnostics.CodeAnalysis;
	using System.Globalization;
	using System.Windows;
	using System.Windows.Controls;
	using Authoring;
	using Common;
	using Design;
	using Design.SharePoint.Documents;
	using WizardFramework;
	using WizardFramework.Controls;
	using WizardFramework.Localization;
	using Resource = SourceCode.Workflow.Wizards.SharePoint.Documents.Resources.Resource;
	using ActionTypes = SourceCode.Workflow.Common.SharePoint.Document.ActionTypes;
	using ItemTypes = SourceCode.Workflow.Common.SharePoint.ProcessFields.ItemTypes;

	/// <summary>
	/// Page for associating a field with a ProcessField
	/// </summary>
	public partial class ProcessFieldPage : WizardPage
	{
		#region Instantiation

		/// <summary>
		/// Initializes a new instance of the <see cref="ProcessFieldPage"/> class.
		/// </summary>
		/// <param name="obj">The Persistable Object.</param>
		/// <param name="wizardData">The wizard data.</param>
		public ProcessFieldPage(PersistableContainerObject obj, WizardData wizardData)
			: base(obj)
		{
			InitializeComponent();

			// The definition is reached through the event item's parent DocumentEvent, so this
			// page must be built on a DocumentEvent whose wizard definition is a
			// DocumentWizardDefinition; any other data object makes this chain of casts throw.
			this._documentWizardDefinition = ((Authoring.Event)(((ExecutableItem) this.EventItem).Parent as DocumentEvent)).WizardDefinition as DocumentWizardDefinition;
			this.WizardData = wizardData;

			// The help index depends on the selected action, and actions not listed keep the base
			// page's index. The same mapping is applied again in OnActivate, so both places must
			// be changed together.
			switch (this._documentWizardDefinition.SelectedAction)
			{
				case ActionTypes.CopyDocumentTo:
					this.PageHelpIndex = "16015";
					break;
				case ActionTypes.MoveDocumentTo:
					this.PageHelpIndex = "16022";
					break;
				case ActionTypes.UpdateMetaDataForDocument:
					this.PageHelpIndex = "16026";
					break;
				case ActionTypes.CheckInDocument:
					this.PageHelpIndex = "16032";
					break;
				case ActionTypes.CheckOutDocument:
					this.PageHelpIndex = "16036";
					break;
				case ActionTypes.UndoCheckOutDocument:
					this.PageHelpIndex = "16038";
					break;
				case ActionTypes.DeleteDocument:
					this.PageHelpIndex = "16040";
					break;
			}

			// Both handlers are attached here and detached in Dispose.
			this.Loaded += this.DocumentProcessField_Loaded;
			this._k2TxtProcessField.AddingFieldPart += this._k2TxtProcessField_AddingFieldPart;
		}
		#endregion

		#region Properties

		/// <summary>
		/// Gets or sets the property wizard.
		/// </summary>
		/// <value>The property wizard.</value>
		public PropertyWizard PropertyWizard
		{
			get
			{
				// A live Wizard always takes priority and is cached, so the value is still
				// returned after Wizard becomes null. The getter throws only when no wizard was
				// ever set or cached, so it never returns null.
				if (this._propertyWizard == null && this.Wizard == null)
				{
					throw new NullReferenceException("PropertyWizard cannot be null.");
				}

				if (this.Wizard != null)
				{
					this._propertyWizard = this.Wizard;
				}

				return this._propertyWizard;
			}

			set
			{
				this._propertyWizard = value;
			}
		}

		/// <summary>
		/// Gets or sets the control parent window.
		/// </summary>
		/// <value>The control parent window.</value>
		public Window ControlParentWindow
		{
			get { return this._controlParentWindow; }
			set { this._controlParentWindow = value; }
		}

		/// <summary>
		/// Returns the current DocumentEvent object
		/// </summary>
		/// <value>The event.</value>
		public DocumentEvent Event
		{
			get { return this.DataObject as DocumentEvent; }
		}

		/// <summary>
		/// Returns the current DocumentEventItem object
		/// </summary>
		/// <value>The event item.</value>
		public DocumentEventItem EventItem
		{
			get { return (this.DataObject as DocumentEvent).EventItem; }
		}

		/// <summary>
		/// Returns the current resource manager object
		/// </summary>
		public ResManager ResMngr
		{
			get
			{
				if (this._resMngr == null)
				{
					this._resMngr = new ResManager("SourceCode.Workflow.Wizards.SharePoint.Documents.Resources.Resource");
				}

				return this._resMngr;
			}
		}

		/// <summary>
		/// Gets the current culture info.
		/// </summary>
		/// <value>The culture info.</value>
		public CultureInfo CI
		{
			get { return CultureInfo.CurrentUICulture; }
		}

		/// <summary>
		/// Gets or sets the wizard data object which keeps reference to the current process object and the currently active activity
		/// </summary>
		/// <value>The wizard data.</value>
		public WizardData WizardData
		{
			get { return this._wizardData; }
			set { this._wizardData = value; }
		}
		#endregion

		#region Methods and Functions

		#region Protected/Public Methods

		#region Set Plugin Context

		/// <summary>
		/// Passes the PluginContext and initializes all controls accordingly.
		/// </summary>
		protected override void OnSetPluginContext()
		{
			// The base context is set first, then resources and the text box context services that
			// depend on it.
			base.OnSetPluginContext();

			this.InitializeResources();
			this.SetControlsPluginContext();
		}
		#endregion Set Plugin Context

		#region OnActivate
		/// <summary>
		/// The Activation Event is fired whenever a page has to be initialized.
		/// In this event resources are loaded into the controls,
		/// controls are initialized and other actions are performed.
		/// </summary>
		protected override bool OnActivate()
		{
			this.InitScreen();

			switch (this._documentWizardDefinition.SelectedAction)
			{
				case ActionTypes.CopyDocumentTo:
					this.PageHelpIndex = "16015";
					break;
				case ActionTypes.MoveDocumentTo:
					this.PageHelpIndex = "16022";
					break;
				case ActionTypes.UpdateMetaDataForDocument:
					this.PageHelpIndex = "16026";
					break;
				case ActionTypes.CheckInDocument:
					this.PageHelpIndex = "16032";
					break;
				case ActionTypes.CheckOutDocument:
					this.PageHelpIndex = "16036";
					break;
				case ActionTypes.UndoCheckOutDocument:
					this.PageHelpIndex = "16038";
					break;
				case ActionTypes.DeleteDocument:
					this.PageHelpIndex = "16040";
					break;
			}

			return true;
		}
		#endregion

		#region OnDeactivate
		/// <summary>
		/// The Deactivation Event is fired whenever a page will be switched.
		/// In this event the changes made are saved locally,
		/// so that they can be synced with all other pages if the cancel button is pressed.
		/// </summary>
		protected override bool OnDeactivate()
		{
			// save input to the data model
			switch (this._documentWizardDefinition.SelectedAction)
			{
				case ActionTypes.CopyDocumentTo:
					this._currentCopyItem = this._documentWizardDefinition.CurrentItem as CopyItem;
					this._currentCopyItem.UsePartOfProcessItems = true;
					// The field is cloned so that later edits in the text box do not change the
					// saved item. The item always receives a field, even an empty one, and the
					// same pattern repeats for every action below.
					this._currentCopyItem.ProcessField = this._k2TxtProcessField.K2Field.Clone<K2Field>();

					// The name is written only when a field is set, so an empty selection leaves
					// the item's previous name in place.
					if (!this._k2TxtProcessField.IsEmpty)
					{
						// The text box is restricted to a single field in InitControls, so the
						// first part is the selected process field, read here as an XmlFieldPart.
						this._currentCopyItem.ProcessFieldName = ((this._k2TxtProcessField.K2Field.Parts[0]) as XmlFieldPart).XmlFieldName;
					}

					break;
				case ActionTypes.MoveDocumentTo:
					this._currentMoveItem = this._documentWizardDefinition.CurrentItem as MoveItem;
					this._currentMoveItem.UsePartOfProcessItems = true;
					this._currentMoveItem.ProcessField = this._k2TxtProcessField.K2Field.Clone<K2Field>();

					if (!this._k2TxtProcessField.IsEmpty)
					{
						this._currentMoveItem.ProcessFieldName = ((this._k2TxtProcessField.K2Field.Parts[0]) as XmlFieldPart).XmlFieldName;
					}

					break;
				case ActionTypes.UpdateMetaDataForDocument:
					this._currentUpdateMetaDataItem = this._documentWizardDefinition.CurrentItem as UpdateMetaDataItem;
					this._currentUpdateMetaDataItem.UsePartOfProcessItems = true;
					this._currentUpdateMetaDataItem.ProcessField = this._k2TxtProcessField.K2Field.Clone<K2Field>();

					if (!this._k2TxtProcessField.IsEmpty)
					{
						this._currentUpdateMetaDataItem.ProcessFieldName = ((this._k2TxtProcessField.K2Field.Parts[0]) as XmlFieldPart).XmlFieldName;
					}

					// The check box is only ever set from a bool in InitControls, so IsChecked has
					// a value here.
					this._currentUpdateMetaDataItem.PreserveMetadata = this._chkPreserveMetadata.IsChecked.Value;
					break;
				case ActionTypes.CheckInDocument:
					this._currentCheckInItem = this._documentWizardDefinition.CurrentItem as CheckInItem;
					this._currentCheckInItem.UsePartOfProcessItems = true;
					this._currentCheckInItem.ProcessField = this._k2TxtProcessField.K2Field.Clone<K2Field>();

					if (!this._k2TxtProcessField.IsEmpty)
					{
						this._currentCheckInItem.ProcessFieldName = ((this._k2TxtProcessField.K2Field.Parts[0]) as XmlFieldPart).XmlFieldName;
					}

					break;
				case ActionTypes.CheckOutDocument:
					this._currentCheckOutItem = this._documentWizardDefinition.CurrentItem as CheckOutItem;
					this._currentCheckOutItem.UsePartOfProcessItems = true;
					this._currentCheckOutItem.ProcessField = this._k2TxtProcessField.K2Field.Clone<K2Field>();

					if (!this._k2TxtProcessField.IsEmpty)
					{
						this._currentCheckOutItem.ProcessFieldName = ((this._k2TxtProcessField.K2Field.Parts[0]) as XmlFieldPart).XmlFieldName;
					}

					break;
				case ActionTypes.UndoCheckOutDocument:
					this._currentUndoCheckOutItem = this._documentWizardDefinition.CurrentItem as UndoCheckOutItem;
					this._currentUndoCheckOutItem.UsePartOfProcessItems = true;
					this._currentUndoCheckOutItem.ProcessField = this._k2TxtProcessField.K2Field.Clone<K2Field>();

					if (!this._k2TxtProcessField.IsEmpty)
					{
						this._currentUndoCheckOutItem.ProcessFieldName = ((this._k2TxtProcessField.K2Field.Parts[0]) as XmlFieldPart).XmlFieldName;
					}

					break;
				case ActionTypes.DeleteDocument:
					this._currentDeletionItem = this._documentWizardDefinition.CurrentItem as DeletionItem;
					this._currentDeletionItem.UsePartOfProcessItems = true;
					this._currentDeletionItem.ProcessField = this._k2TxtProcessField.K2Field.Clone<K2Field>();

					if (!this._k2TxtProcessField.IsEmpty)
					{
						this._currentDeletionItem.ProcessFieldName = ((this._k2TxtProcessField.K2Field.Parts[0]) as XmlFieldPart).XmlFieldName;
					}

					break;
			}

			return true;
		}
		#endregion

		#region OnValidate
		/// <summary>
		/// The Validation Event is called for every page when the Finish button is pressed.
		/// In this event the page is checked for empty fields and so far possible validity of entries.
		/// </summary>
		/// <returns></returns>
		protected override bool OnValidate()
		{
			// Each failing rule shows its own error on the text box and makes the page report
			// invalid.
			var b = true;

			if (this._k2TxtProcessField.IsEmpty)
			{
				b = false;
				this.ShowK2Error(this._k2TxtProcessField, SPSharedResources.errorEmptyValue);
			}
			else
			{
				// i follows each item's position in CopyColl so that the item being edited, at
				// SelectedItemID, is not compared with itself. Otherwise an existing item would
				// always count as its own duplicate.
				var i = 0;

				if (this._documentWizardDefinition.SelectedAction.Equals(ActionTypes.CopyDocumentTo))
				{
					if (this.EventItem.CopyColl.Count > 0)
					{
						foreach (CopyItem itemCopy in this.EventItem.CopyColl)
						{
							if (!this._documentWizardDefinition.SelectedItemID.Equals(i))
							{
								// Copy items with an empty target field are never treated as
								// duplicates.
								if (!itemCopy.TargetProcessField.Parts.Count.Equals(0)
								    && Validation.StandardValidation.IsMatchingK2Fields(
									    itemCopy.TargetProcessField,
									    this._k2TxtProcessField.K2Field))
								{
									this.ShowK2Error(this._k2TxtProcessField, SPSharedResources.errorDuplicateItem);
									b = false;
								}
								else if (b)
								{
									this.HideK2Error(this._k2TxtProcessField);
								}
							}

							i++;
						}
					}
				}

				// The XML field checks run only when the field is set and not a duplicate.
				if (b)
				{
					var x = (this._k2TxtProcessField.K2Field.Parts[0] as XmlFieldPart);

					// The chosen name must be one of the current process's XmlFields before it is
					// checked against the schema.
					if (this.WizardData.CurrentActivity.Process.XmlFields.Contains(x.XmlFieldName))
					{
						// The part is evaluated against the embedded default field schema named by
						// this resource string.
						if (Validation.StandardValidation.EvaluateXmlFieldPartWithSchema(this.WizardData.CurrentActivity.Process, x, "SourceCode.Workflow.Design.SharePoint.ProcessFields.DefaultField.xml"))
						{
							this.HideK2Error(this._k2TxtProcessField);
						}
						else
						{
							b = false;
							this.ShowK2Error(this._k2TxtProcessField, SPSharedResources.errorInvalidProcessField);
						}
					}
					else
					{
						b = false;
						this.ShowK2Error(this._k2TxtProcessField, SPSharedResources.errorMissingXMLField);
					}
				}
			}

			return b;
		}
		#endregion

		#region Dispose
		/// <summary>
		/// Releases all resources used.
		/// </summary>
		/// <param name="disposing">if set to <c>true</c> object will be disposed.</param>
		protected override void Dispose(bool disposing)
		{
			// Handlers are detached before the text box is disposed, so no event reaches a
			// disposed control.
			if (disposing)
			{
				if (this._k2TxtProcessField != null)
				{
					this._k2TxtProcessField.AddingFieldPart -= this._k2TxtProcessField_AddingFieldPart;
				}

				this.Loaded -= this.DocumentProcessField_Loaded;

				// dispose of the controls if they have not been disposed of.
				if (this._k2TxtProcessField != null)
				{
					this._k2TxtProcessField.Dispose();
					this._k2TxtProcessField = null;
				}

				if (this._resMngr != null)
				{
					this._resMngr.Dispose();
				}
			}

			// Cached references are cleared whether or not managed disposal was requested.
			this._resMngr = null;

			this._currentCopyItem = null;

			this._currentMoveItem = null;

			this._currentUpdateMetaDataItem = null;

			this._currentCheckInItem = null;

			this._currentCheckOutItem = null;

			this._currentUndoCheckOutItem = null;

			this._currentDeletionItem = null;

			base.Dispose(disposing);
		}

		#endregion

		#endregion Protected/Public Methods

		#region Private Methods

		#region Event_Handler

		/// <summary>
		/// Page loaded
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The e.</param>
		private void DocumentProcessField_Loaded(object sender, RoutedEventArgs e)
		{
			// This gives the field keyboard focus as soon as the page is shown.
			this._k2TxtProcessField.Focus();
			this._k2TxtProcessField.SelectAll();
			this._k2TxtProcessField.TabIndex = 1;
		}

		/// <summary>
		/// K2s the text box process field_ adding field part.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="part">The part.</param>
		/// <returns></returns>
		private bool _k2TxtProcessField_AddingFieldPart(object sender, K2FieldPart part)
		{
			var b = true;

			// Only XML field parts are checked, and any other kind of part is accepted. An XML
			// field is accepted if it is valid for either the None or the Document item type, each
			// with Link as the second type.
			if (part is XmlFieldPart)
			{
				if (!Validation.StandardValidation.IsValidSPIntegrationField(this._wizardData.CurrentProcess, part as XmlFieldPart, ItemTypes.None, ItemTypes.Link)
					&& !Validation.StandardValidation.IsValidSPIntegrationField(this._wizardData.CurrentProcess, part as XmlFieldPart, ItemTypes.Document, ItemTypes.Link))
				{
					(sender as K2TextBox).Clear();
					// The box is cleared and false is returned, so the text box rejects the part.
					this.ShowK2Error(sender as K2TextBox, SPSharedResources.errorInvalidContent);
					b = false;
					return false;
				}
			}

			return b;
		}
		#endregion Event_Handler

		#region Screen Initialization

		/// <summary>
		/// Initializes the screen layout.
		/// </summary>
		internal void InitScreenLayout()
		{
			// remove the control in case it has been added
			if (this.grdMain.Children.Contains(this._k2TxtProcessField))
			{
				// This layout runs on every activation. Each control is taken out first because
				// WPF throws when an element that already has a parent is added again.
				this.grdMain.Children.Remove(this._k2TxtProcessField);
			}

			if (this.grdMain.Children.Contains(this._btnProcessField))
			{
				this.grdMain.Children.Remove(this._btnProcessField);
			}

			if (this.grdMain.Children.Contains(this._chkPreserveMetadata))
			{
				this.grdMain.Children.Remove(this._chkPreserveMetadata);
			}

			// add the controls back into the screen
			Grid.SetColumn(this._k2TxtProcessField, 1);
			this.grdMain.Children.Add(this._k2TxtProcessField);
			Grid.SetColumn(this._btnProcessField, 3);
			this.grdMain.Children.Add(this._btnProcessField);

			// The preserve-metadata option is shown only for metadata updates on event items at
			// version 2.0 or later. In all other cases it stays out of the grid.
			if (this._documentWizardDefinition.SelectedAction == ActionTypes.UpdateMetaDataForDocument && this.EventItem.CurrentVersion >= new Version("2.0"))
			{
				this._chkPreserveMetadata.Content = Resource.labelPerserveMetadataNotUpdated;
				this._chkPreserveMetadata.Margin = new Thickness(6, 0, 0, 0);
				Grid.SetColumn(this._chkPreserveMetadata, 1);
				Grid.SetRow(this._chkPreserveMetadata, 2);
				this.grdMain.Children.Add(this._chkPreserveMetadata);
			}
		}

		/// <summary>
		/// Initializes the controls.
		/// </summary>
		private void InitControls()
		{
			// The browse button is linked to the text box, and the box accepts one field chosen
			// from the browser, never typed text.
			this._k2TxtProcessField.ContextBrowserButton = this._btnProcessField;
			this._btnProcessField.Style = (Style)this.FindResource("K2ContextBrowserButtonStyle");
			this._k2TxtProcessField.SingleField = true;
			this._k2TxtProcessField.AllowUserInput = false;
			// The box starts with an empty field tied to the event item and is replaced below when
			// the current item matches the selected action's type.
			this._k2TxtProcessField.K2Field = new K2Field(this.EventItem);

			switch (this._documentWizardDefinition.SelectedAction)
			{
				case ActionTypes.CopyDocumentTo:
					this._currentCopyItem = this._documentWizardDefinition.CurrentItem as CopyItem;

					if (this._currentCopyItem != null)
					{
						this._k2TxtProcessField.K2Field = this._currentCopyItem.ProcessField;
					}

					break;
				case ActionTypes.MoveDocumentTo:
					this._currentMoveItem = this._documentWizardDefinition.CurrentItem as MoveItem;

					if (this._currentMoveItem != null)
					{
						this._k2TxtProcessField.K2Field = this._currentMoveItem.ProcessField;
					}

					break;
				case ActionTypes.UpdateMetaDataForDocument:
					this._currentUpdateMetaDataItem = this._documentWizardDefinition.CurrentItem as UpdateMetaDataItem;

					if (this._currentUpdateMetaDataItem != null)
					{
						this._k2TxtProcessField.K2Field = this._currentUpdateMetaDataItem.ProcessField;
						this._chkPreserveMetadata.IsChecked = this._currentUpdateMetaDataItem.PreserveMetadata;
					}

					break;
				case ActionTypes.CheckInDocument:
					this._currentCheckInItem = this._documentWizardDefinition.CurrentItem as CheckInItem;

					if (this._currentCheckInItem != null)
					{
						this._k2TxtProcessField.K2Field = this._currentCheckInItem.ProcessField;
					}

					break;
				case ActionTypes.CheckOutDocument:
					this._currentCheckOutItem = this._documentWizardDefinition.CurrentItem as CheckOutItem;

					if (this._currentCheckOutItem != null)
					{
						this._k2TxtProcessField.K2Field = this._currentCheckOutItem.ProcessField;
					}

					break;
				case ActionTypes.UndoCheckOutDocument:
					this._currentUndoCheckOutItem = this._documentWizardDefinition.CurrentItem as UndoCheckOutItem;

					if (this._currentUndoCheckOutItem != null)
					{
						this._k2TxtProcessField.K2Field = this._currentUndoCheckOutItem.ProcessField;
					}

					break;
				case ActionTypes.DeleteDocument:
					this._currentDeletionItem = this._documentWizardDefinition.CurrentItem as DeletionItem;

					if (this._currentDeletionItem != null)
					{
						this._k2TxtProcessField.K2Field = this._currentDeletionItem.ProcessField;
					}

					break;
			}
		}

		/// <summary>
		/// Initialize the page
		/// </summary>
		internal void InitScreen()
		{
			// The order matters: resources and context services first, then layout places the
			// controls, then the controls are filled from the saved item.
			this.InitializeResources();
			this.SetControlsPluginContext();
			this.InitScreenLayout();
			this.InitControls();
		}

		/// <summary>
		/// Initializes the resources.
		/// </summary>
		internal void InitializeResources()
		{
			this.ResMngr.InitializeResources(this);
		}
		#endregion Screen Initialization

		#endregion Private Methods

		#endregion Methods and Functions

		#region Private Members

		#region Local Variables

		/// <summary>
		/// K2 textbox for process fields
		/// </summary>
		private K2TextBox _k2TxtProcessField = new K2TextBox();

		/// <summary>
		/// Button for selecting a process field
		/// </summary>
		private Button _btnProcessField = new Button();

		/// <summary>
		/// The property wizard
		/// </summary>
		private PropertyWizard _propertyWizard;

		/// <summary>
		/// The control parent window
		/// </summary>
		private Window _controlParentWindow;

		/// <summary>
		/// The res mngr
		/// </summary>
		private ResManager _resMngr;

		/// <summary>
		/// The wizard data
		/// </summary>
		private WizardData _wizardData;

		/// <summary>
		/// The documentWizardDefinition
		/// </summary>
		private DocumentWizardDefinition _documentWizardDefinition;

		/// <summary>
		/// The currentCopyItem
		/// </summary>
		private CopyItem _currentCopyItem;

		/// <summary>
		/// The currentMoveItem
		/// </summary>
		private MoveItem _currentMoveItem;

		/// <summary>
		/// The currentUpdateMetaDataItem
		/// </summary>
		private UpdateMetaDataItem _currentUpdateMetaDataItem;

		/// <summary>
		/// The currentCheckInItem
		/// </summary>
		private CheckInItem _currentCheckInItem;

		/// <summary>
		/// The currentCheckOutItem
		/// </summary>
		private CheckOutItem _currentCheckOutItem;

		/// <summary>
		/// The currentUndoCheckOutItem
		/// </summary>
		private UndoCheckOutItem _currentUndoCheckOutItem;

		/// <summary>
		/// The currentDeletionItem
		/// </summary>
		private DeletionItem _currentDeletionItem;

		/// <summary>
		/// The preserve metadata check box
		/// </summary>
		private System.Windows.Controls.CheckBox _chkPreserveMetadata = new System.Windows.Controls.CheckBox();

		#endregion Local Variables

		#region Private Methods

		/// <summary>
		/// Sets the K2TextBox owner windows handle so the context browser can target itself on this window instead of running off and sitting behind the configuration wizard.
		/// </summary>
		private void SetK2TextBoxHandles()
		{
			// initialize the parent handles from the property wizard if
			// this was not done already

			if (this.ControlParentWindow == null)
			{
				// With no parent window given, the context browser is tied to the host's window
				// handle. When there is no host, no owner is set.
				if (this.PropertyWizard.Host != null)
				{
					var hwnd = this.PropertyWizard.Host.WindowHandle;
					this._k2TxtProcessField.ParentWindowHandle = this.PropertyWizard.Host.WindowHandle;
				}
			}
			else
			{
				// An explicit parent window takes priority over the host handle.
				this._k2TxtProcessField.ParentWindow = this.ControlParentWindow;
			}
		}

		/// <summary>
		/// Sets the plugin context.
		/// </summary>
		private void SetControlsPluginContext()
		{
			// The PropertyWizard getter throws instead of returning null, so this check passes
			// whenever the getter returns.
			if (this.PropertyWizard != null)
			{
				Common.Shared.AddContextService(this._k2TxtProcessField, this.PropertyWizard);
				// The text box is limited to content fields.
				Common.Shared.SetK2TextboxProperties(this._k2TxtProcessField, true, Common.FieldFilters.ContentField);
			}
		}
		#endregion Private Methods
	}
	#endregion Private Members
}
