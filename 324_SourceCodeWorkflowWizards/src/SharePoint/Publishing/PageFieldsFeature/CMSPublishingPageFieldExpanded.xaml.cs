/*
 * Edits the content of a single publishing page field in a larger multi-line text box with a
 * formatting toolbar. The constructor builds the committed Field from the data object and hooks
 * the drop check. Each activation wires the text box to the wizard's context service and hands it
 * a clone of Field. Edits go back into Field only when Save runs, on deactivation or after a
 * successful validation. Field parts dropped into the box go through two schema checks, and a
 * check can cancel the drop.
 */
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using SourceCode.Framework;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Design.SharePoint.Publishing;
using SourceCode.Workflow.Wizards.SharePoint.Common;
using SourceCode.Workflow.Wizards.Validation;
using SourceCode.Workflow.WizardFramework;
using SourceCode.Workflow.WizardFramework.Controls;
using SourceCode.Workflow.WizardFramework.Localization;
using System.Globalization;

namespace SourceCode.Workflow.Wizards.SharePoint.Publishing.PageFieldsFeature
{
    /// <summary>
    /// Interaction logic for CMSPublishingPageFieldExpanded.xaml.
    /// </summary>
    public partial class CMSPublishingPageFieldExpanded : WizardPage
	{
		#region Fields

		private ResManager _resourceManager;
		private IWizardHostService _wizardHostService;
		private IModalWindow _modalWindow;

		/// <summary>
		/// Committed field content. The text box works on a clone, so this object changes only when
		/// Save replaces it.
		/// </summary>
		private K2Field _k2Field;
		private PublishingPageField _publishingPageField;

		private SharePointValidation _sharePointValidation;
		#endregion

		#region Constructors
		/// <summary>
		/// Field is built from the data object before any activation, so InitializePage always has
		/// something to clone. The drop handler subscribed here is removed again in Dispose.
		/// </summary>
		public CMSPublishingPageFieldExpanded(PersistableContainerObject dataObj) : base(dataObj)
		{
			InitializeComponent();
			Field = new K2Field(dataObj);

			Loaded += CMSPublishingPageFieldExpanded_Loaded;
            K2TxTPublishingPageFieldContentExpanded.AddingFieldPart += K2TxTPublishingPageFieldContentExpanded_FieldPartDrop;
        }
		#endregion

		#region Properties

		/// <summary>
		/// Casts DataObject on every read, so the page only works when its data object is a
		/// PublishingServerEvent. Any other type throws InvalidCastException.
		/// </summary>
		private PublishingServerEventItem EventItem
		{
			get { return ((PublishingServerEvent)DataObject).EventItem; }
		}

		/// <summary>
		/// Gets or sets the wizard framework Kickstart.
		/// </summary>
		/// <value>An object which encapsulates the host kickstart initialiting the plugin.</value>
		public IWizardHostService WizardHost
		{
			get { return _wizardHostService; }
			set { _wizardHostService = value; }
		}

        /// <summary>
        /// Gets the Wizard Definition.
        /// </summary>
        /// <value>The Wizard Definition.</value>
        public PublishingServerEventWizardDefinition WizardDefinition
        {
            get { return ((Design.SharePoint.Publishing.PublishingServerEvent)DataObject).WizardDefinition as PublishingServerEventWizardDefinition; }
        }

		/// <summary>
		/// Gets/sets the page field
		/// </summary>
		public PublishingPageField PublishingPageField
		{
			get { return _publishingPageField; }
			set { _publishingPageField = value; }
		}

		/// <summary>
		/// Gets or sets the K2 field.
		/// </summary>
		/// <value>The K2 field.</value>
		public K2Field Field
		{
			get { return _k2Field; }
			set { _k2Field = value; }
		}

		/// <summary>
		/// Gets the SharePoint validation.
		/// </summary>
		public SharePointValidation SharePointValidation
		{
			get
			{
				// Created lazily and only once WizardHost is set. Before that the getter returns
				// null unless a value was assigned through the setter.
				if (WizardHost != null && _sharePointValidation == null)
				{
					_sharePointValidation = new SharePointValidation(WizardHost, EventItem, EventItem.CredentialCache);
				}

				return _sharePointValidation;
			}

			set { _sharePointValidation = value; }
		}
		public ResManager ResourceManager
		{
			get
			{
				if (_resourceManager == null)
				{
					_resourceManager = new ResManager("SourceCode.Workflow.Wizards.SharePoint.Publishing.Resources.Resources");
				}

				return _resourceManager;
			}
		}

		public CultureInfo CultureInfo
		{
			get
			{
				return CultureInfo.CurrentUICulture;
			}
		}
		#endregion

		#region Overridden Methods
		protected override void OnInitialized(EventArgs e)
		{
			base.OnInitialized(e);
		}

		protected override bool OnActivate()
		{
			// Runs the full setup on every activation, so the text box gets a fresh clone of Field
			// each time the page is shown.
			InitializePage();

			return base.OnActivate();
		}

		protected override bool OnDeactivate()
		{
			// Leaving the page commits the text box content into Field even when OnValidate was
			// not called.
			Save();
			return base.OnDeactivate();
		}

		protected override bool OnValidate()
		{
            // Empty content returns false before Save, so an empty box blocks the page and leaves
            // Field unchanged.
            if (K2TxTPublishingPageFieldContentExpanded.IsEmpty)
			{
                ShowK2Error(K2TxTPublishingPageFieldContentExpanded, ResourceManager.GetString("errorInvalidPublishingPageFieldContent", CultureInfo));
				return false;
			}

			HideK2Error(K2TxTPublishingPageFieldContentExpanded);

			Save();

			return base.OnValidate();
		}

		protected internal virtual string OnGetInfoTipText()
		{
			return ResourceManager.GetString("TODO_INFOTIP", CultureInfo);
		}
		protected override void OnSetPluginContext()
		{
			base.OnSetPluginContext();
		}
		#endregion

		#region Dispose
		/// <summary>
		/// Disposes the owned helpers and the content text box, then drops the references so the
		/// page holds nothing after disposal.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (_resourceManager != null)
				{
					_resourceManager.Dispose();
				}

				if (_publishingPageField != null)
				{
					_publishingPageField.Dispose();
				}

				if (_k2Field != null)
				{
					_k2Field.Dispose();
					_k2Field = null;
				}

				if (_sharePointValidation != null)
				{
					_sharePointValidation.Dispose();
				}

				if (_modalWindow != null)
				{
					_modalWindow.Dispose();
					_modalWindow = null;
				}

				if (_publishingPageField != null)
				{
					_publishingPageField.Dispose();
				}

                if (K2TxTPublishingPageFieldContentExpanded != null)
                {
                    // The handler is detached before the text box is disposed, so the box keeps no
                    // reference back to this page.
                    K2TxTPublishingPageFieldContentExpanded.AddingFieldPart -= K2TxTPublishingPageFieldContentExpanded_FieldPartDrop;
                    K2TxTPublishingPageFieldContentExpanded.Dispose();
                    K2TxTPublishingPageFieldContentExpanded = null;
                }

                Loaded -= CMSPublishingPageFieldExpanded_Loaded;
            }

			_wizardHostService = null;
			_resourceManager = null;

			_publishingPageField = null;
			_sharePointValidation = null;
			_publishingPageField = null;

			base.Dispose(disposing);
        }
		#endregion

		#region Events

		private void CMSPublishingPageFieldExpanded_Loaded(object sender, RoutedEventArgs e)
		{

		}

        private bool K2TxTPublishingPageFieldContentExpanded_FieldPartDrop(object sender, K2FieldPart part)
        {
            //all wizards which accept an XmlFieldPart must call StandardValidation.EvaluateSchema
            bool schemaReturn = true;

            // Parts other than XmlFieldPart skip both checks and are accepted; the method returns
            // the initial true.
            if (part is XmlFieldPart)
            {
                // A part whose field matches the page field schema is rejected and the drop does
                // not go through, as in the page field boxes this editor expands.
                schemaReturn = !StandardValidation.EvaluateXmlFieldPartWithSchema(EventItem.Event.Activity.Process, part as XmlFieldPart, "SourceCode.Workflow.Design.SharePoint.Publishing.Resources.PageField.xsd");
                if (!schemaReturn)
                {
                    ShowK2Error(sender as K2TextBox, SPSharedResources.errorInvalidContent);
                    return false;
                }
            }
            //insure to drop process fields only
            if ( part is XmlFieldPart )
            {
               // The second check runs only for parts that passed the first, and it tests them
               // against the process field definition.
               schemaReturn = !StandardValidation.EvaluateXmlFieldPartWithSchema( EventItem.Event.Activity.Process, part as XmlFieldPart, "SourceCode.Workflow.Design.SharePoint.ProcessFields.DefaultField.xml" );
                // When this evaluation matches and the XPath has a length of one, the error is
                // shown on the sending text box and the drop is refused.
                if (!schemaReturn && ( part as XmlFieldPart ).XPath.Length == 1)
                {
                    //this is the process data which is not accessible
                    ShowK2Error(sender as K2TextBox, SPSharedResources.errorInvalidContent);
                    return false;
                }
            }

            // Trace for an XmlFieldPart that passes the first check: if the second evaluation
            // returns true with a longer XPath, schemaReturn is false and the drop is refused
            // without an error message. If it returns false, the drop is accepted.
            return schemaReturn;
        }

		private void InitializeResources()
		{
			ResourceManager.InitializeResources(this);
		}

		private void InitializePage()
		{
            PageHelpIndex = "20029";

			InitializeK2();

            // The clone keeps edits out of Field until Save, so abandoned edits do not alter the
            // committed content.
            K2TxTPublishingPageFieldContentExpanded.K2Field = Field.Clone<K2Field>();

            InitializeResources();

            LoadData();
        }


		#region Private Functions

		private void LoadData()
		{

            // PublishingPageField must be assigned before activation. Its Title is appended, after
            // a space, to whatever text the label already holds.
            txbCMSPublishingPageFieldExpandedField.Text = txbCMSPublishingPageFieldExpandedField.Text + " " + PublishingPageField.Title;
		}

		private void InitializeK2()
		{
			// WizardHost must be set before activation. The cast yields null when the current
			// wizard is not a PropertyWizard.
			Shared.AddContextService(K2TxTPublishingPageFieldContentExpanded, WizardHost.CurrentWizard as PropertyWizard);
			Shared.SetK2TextboxProperties(K2TxTPublishingPageFieldContentExpanded, false);
			K2TxTPublishingPageFieldContentExpanded.ContextBrowserButton = CMDK2CTXPublishingPageFieldContentExpanded;

			//So that the Control accepts return and tab keys
			K2TxTPublishingPageFieldContentExpanded.AcceptsReturn = true;
			K2TxTPublishingPageFieldContentExpanded.AcceptsTab = true;
			// The toolbar is created once; later activations keep the one already in the grid.
			foreach (UIElement child in gridHTMLToolbar.Children)
			{
				if (child is FormattingToolbar)
				{
					// This early return also skips the EnableFormatting changes below, so later
					// activations keep the state left by the first one.
					return;
				}
			}
			// Formatting is switched off while the toolbar is built against the text box and
			// switched back on once the toolbar exists.
			K2TxTPublishingPageFieldContentExpanded.EnableFormatting = false;
			//creating the formatting toolbar
			var tlb = new FormattingToolbar(K2TxTPublishingPageFieldContentExpanded);
			tlb.Margin = new Thickness(8, 0, 0, 0);
			K2TxTPublishingPageFieldContentExpanded.EnableFormatting = true;
			gridHTMLToolbar.Children.Add(tlb);
		}

		private bool Save()
		{
			// Stores a clone, not the text box's own field, so later typing in the box does not
			// change Field until the next Save.
			Field = K2TxTPublishingPageFieldContentExpanded.K2Field.Clone<K2Field>();
			return true;
		}

		#endregion

		#endregion

	}
}
