/*
 * Builds the wizard page that edits the properties of a publishing page web part, creating one
 * labelled K2TextBox row per property at run time. A value-type web part gets one row for the web
 * part itself, and only that row checks dropped field parts. Each activation clears and rebuilds
 * the rows, then wires every text box to the wizard's context service. OnValidate requires at
 * least one non-empty box and checks each value against the declared type of its property. It then
 * writes the accepted fields to the web part, or to the matching property found through the text
 * box name.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using SourceCode.Framework;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Design.SharePoint.Publishing;
using SourceCode.Workflow.Wizards.SharePoint.Common;
using SourceCode.Workflow.Wizards.Validation;
using SourceCode.Workflow.WizardFramework;
using SourceCode.Workflow.WizardFramework.Controls;
using SourceCode.Workflow.WizardFramework.Localization;

namespace SourceCode.Workflow.Wizards.SharePoint.Publishing.PageFieldsFeature
{
	/// <summary>
	/// Interaction logic for SharePointWebPartProperties.xaml.
	/// </summary>
	public partial class SharePointWebPartProperties : WizardPage
	{
		/// <summary>
		/// Used as ParentWindow for the generated text boxes when the page has no Wizard. Only the
		/// second constructor sets it, apart from the property setter.
		/// </summary>
		private Window _avalonWindow;

		private ResManager _resourceManager;
		private IWizardHostService _wizardHostService;
		private IModalWindow _modalWindow;

		/// <summary>
		/// Must be assigned before the page loads or activates. LoadData, the Loaded handler and
		/// OnValidate all read it without a null check.
		/// </summary>
		private PublishingPageWebPart _publishingPageWebPart;

		/// <summary>
		/// Generated text boxes in row order, recreated on every activation. For a value-type web
		/// part it holds exactly one box.
		/// </summary>
		public List<K2TextBox> MyK2TxTWebPartProperties;

		private SharePointValidation _sharePointValidation;

		/// <summary>
		/// Holds only the value-type row's text box. Property rows use a local variable of the same
		/// name, so this field and the drop handler stay tied to that single box.
		/// </summary>
		private K2TextBox MyK2TextBox;

		#region Constructors

		public SharePointWebPartProperties(PersistableContainerObject dataObj) : base(dataObj)
		{
			InitializeComponent();
			PageHelpIndex = "20026";
			Loaded += SharePointWebPartProperties_Loaded;
		}


		/// <summary>
		/// Same setup as the first constructor, but also records the window that generated text
		/// boxes use as their parent when Wizard is null.
		/// </summary>
		public SharePointWebPartProperties(PersistableContainerObject dataObj, Window avalonWindow) : base(dataObj)
		{
			InitializeComponent();
			PageHelpIndex = "20026";
			_avalonWindow = avalonWindow;
			Loaded += SharePointWebPartProperties_Loaded;
		}

		#endregion

		#region Private Properties

		private PublishingServerEventItem EventItem => ((PublishingServerEvent) DataObject).EventItem;

		#endregion

		#region Public Properties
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
			get { return ((Design.SharePoint.Publishing.PublishingServerEvent) DataObject).WizardDefinition as PublishingServerEventWizardDefinition; }
		}


		/// <summary>
		/// Gets and sets the publishing page webpart
		/// </summary>
		public PublishingPageWebPart PublishingPageWebPart
		{
			get { return _publishingPageWebPart; }
			set { _publishingPageWebPart = value; }
		}

		public List<K2TextBox> K2TxTWebPartProperties
		{
			get { return MyK2TxTWebPartProperties; }
			set { MyK2TxTWebPartProperties = value; }
		}

		public Window AvalonWindow
		{
			get { return _avalonWindow; }
			set { _avalonWindow = value; }
		}


		#endregion

		#region Properties
		/// <summary>
		/// Gets the SharePoint validation.
		/// </summary>
		public SharePointValidation SharePointValidation
		{
			get
			{
				// Created lazily and only once WizardHost is set; until then the getter returns
				// null unless the setter was used.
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

		/// <summary>
		/// Fires when wizard page is initialized.
		/// </summary>
		/// <param name="e"></param>
		protected override void OnInitialized(EventArgs e)
		{
			base.OnInitialized(e);
		}

		/// <summary>
		/// Fires when wizard activated.
		/// </summary>
		protected override bool OnActivate()
		{
			InitializePage();

			return base.OnActivate();
		}

		/// <summary>
		/// Fires when wizard deactivated.
		/// </summary>
		protected override bool OnDeactivate()
		{
			Save();

			return base.OnDeactivate();
		}

		/// <summary>
		/// Fires when wizard validating.
		/// </summary>
		protected override bool OnValidate()
		{
			// Filled by K2Regex.CheckForType and shown on the text box whose value fails the type
			// check.
			string exceptionMessage = string.Empty;

			#region Validate all textboxes

			// Check to see if it is the default
			bool textboxIsDefault = true;
			// Stops at the first box with content. The page is rejected only when every box is
			// empty.
			for (int i = 0; i < K2TxTWebPartProperties.Count; i++)
			{
				if (!K2TxTWebPartProperties[i].IsEmpty)
				{
					textboxIsDefault = false;
					break;
				}
			}

			if (textboxIsDefault)
			{
				ShowK2Error(K2TxTWebPartProperties[0], SPSharedResources.errorEmptyValue);
				return false;
			}

			#endregion

			//Value type page field?
			if (PublishingPageWebPart.IsValueType)
			{
				// Checks only the first box. For a value-type web part it is the only box, and
				// when its field has no parts the web part's value is reset to an empty K2Field.
				if (K2TxTWebPartProperties[0].K2Field.Parts.Count != 0)
				{
					foreach (var x in K2TxTWebPartProperties)
					{
						if (!x.IsEmpty)
						{
							if (x.DesignTimeValue.Length > 0)
							{
								var typeSystem = TypeCode.String;

								// Type.GetType with throwOnError false returns null for a name it
								// cannot resolve, and GetTypeCode(null) is Empty. So
								// "System.Int32" is checked as Int32, while an unknown name falls
								// back to String.
								if (Type.GetTypeCode(Type.GetType(PublishingPageWebPart.TypeAsString, false, true)) != TypeCode.Empty)
									typeSystem = Type.GetTypeCode(Type.GetType(PublishingPageWebPart.TypeAsString, false, true));

									// A valid value assigns the text box's field to the web part.
									// An invalid one shows the message and returns false, which
									// stops validation before Save.
									if (K2Regex.CheckForType(x.DesignTimeValue, typeSystem, out exceptionMessage))
									{
										PublishingPageWebPart.K2Field = x.K2Field;
									}
									else
									{
										ShowK2Error(x, exceptionMessage);
										return false;
									}
							}
						}
						else
						{
							// An empty box clears the web part's value by giving it a new, empty
							// K2Field.
							PublishingPageWebPart.K2Field = new K2Field();
						}
					}
				}
				else
				{
					PublishingPageWebPart.K2Field = new K2Field();
				}
			}
			else
			{
				foreach (var x in K2TxTWebPartProperties)
				{
					if (!x.IsEmpty)
					{
						// Maps the text box back to its property through the name LoadData gave
						// it: "TxT_Width" becomes the key "Width".
						string propType = PublishingPageWebPart.PublishingPageWebPartProperties[x.Name.Replace("TxT_", "")].TypeAsString;
						if (x.DesignTimeValue.Length > 0)
						{
							var typeSystem = TypeCode.String;

							if (Type.GetTypeCode(Type.GetType(propType, false, true)) != TypeCode.Empty)
								typeSystem = Type.GetTypeCode(Type.GetType(propType, false, true));

									if (K2Regex.CheckForType(x.DesignTimeValue, typeSystem, out exceptionMessage))
									{
										PublishingPageWebPart.PublishingPageWebPartProperties[x.Name.Replace("TxT_", "")].K2Field = x.K2Field;
									}
									else
									{
										ShowK2Error(x, exceptionMessage);
										return false;
									}
						}
					}
					else
					{
						// An emptied property box resets that property to a new, empty K2Field.
						PublishingPageWebPart.PublishingPageWebPartProperties[x.Name.Replace("TxT_", "")].K2Field = new K2Field();
					}
				}
			}

			Save();

			return base.OnValidate();
		}

		protected internal virtual string OnGetInfoTipText()
		{
			return ResourceManager.GetString("TODO_INFOTIP", CultureInfo);
		}

		#endregion

		#region Dispose

		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (_resourceManager != null)
				{
					_resourceManager.Dispose();
				}

				if (_publishingPageWebPart != null)
				{
					_publishingPageWebPart.Dispose();
					_publishingPageWebPart = null;

				}

				// Only empties and drops the list. The text boxes inside it are disposed through
				// their K2PageFieldProperty rows further down.
				if (K2TxTWebPartProperties != null)
				{
					K2TxTWebPartProperties.Clear();
					K2TxTWebPartProperties = null;
				}
                if ( MyK2TextBox != null )
                {
                    // Detaches the drop handler from the value-type box before disposing it, so
                    // the box keeps no reference back to this page.
                    MyK2TextBox.AddingFieldPart -= MyK2TextBox_FieldPartDrop;
                    MyK2TextBox.Dispose();
                    MyK2TextBox = null;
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

				// Each generated row is disposed through its K2PageFieldProperty container, which
				// covers the property rows that have no field of their own.
				foreach (UIElement element in WebPartProperties.Children)
				{
					if (element is K2PageFieldProperty)
						((element as K2PageFieldProperty)).Dispose();
				}

				Loaded -= SharePointWebPartProperties_Loaded;
				Loaded -= SharePointWebPartProperties_Loaded;
			}

			_wizardHostService = null;
			_resourceManager = null;

			_sharePointValidation = null;

			base.Dispose(disposing);
		}

		#endregion

		#region Session Functions

		private void SharePointWebPartProperties_Loaded(object sender, RoutedEventArgs e)
		{
			var MyCount = K2TxTWebPartProperties.Count;
			// Sets the page heading from the web part's title each time the page is loaded.
			txbSharePointWebPartTitle.Text = PublishingPageWebPart.Title.DesignTimeValue;
		}

		/// <summary>
		/// Handles the FieldPartDrop event of the K2TextBox control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="part">The field part being added to the text box.</param>
		private bool MyK2TextBox_FieldPartDrop(object sender, K2FieldPart part)
		{
			//all wizards which accept an XmlFieldPart must call StandardValidation.EvaluateSchema
			var schemaReturn = true;

			// Applies the same two schema checks as the expanded page field editor. A match
			// against the page field schema refuses the drop, and a match against the process
			// field definition with a one-length XPath refuses it with an error.
			if (part is XmlFieldPart)
			{
				schemaReturn = !StandardValidation.EvaluateXmlFieldPartWithSchema(EventItem.Event.Activity.Process, part as XmlFieldPart, "SourceCode.Workflow.Design.SharePoint.Publishing.Resources.PageField.xsd");
				if (!schemaReturn)
				{
					ShowK2Error(sender as K2TextBox, SPSharedResources.errorInvalidContent);
					return false;
				}
			}
			//insure to drop process fields only
			if (part is XmlFieldPart)
			{
				schemaReturn = !StandardValidation.EvaluateXmlFieldPartWithSchema(EventItem.Event.Activity.Process, part as XmlFieldPart, "SourceCode.Workflow.Design.SharePoint.ProcessFields.DefaultField.xml");
				if (!schemaReturn && (part as XmlFieldPart).XPath.Length == 1)
				{
					//this is the process data which is not accessible
					ShowK2Error(sender as K2TextBox, SPSharedResources.errorInvalidContent);
					return false;
				}
			}

			return schemaReturn;
		}
		#endregion

		#region Private Methods
		private void InitializeResources()
		{
			ResourceManager.InitializeResources(this);
		}

		private void InitializePage()
		{
			// A new list and a cleared panel on every activation keep the rows from piling up when
			// the page is shown more than once.
			K2TxTWebPartProperties = new List<K2TextBox>();
			WebPartProperties.Children.Clear();
			// LoadData must run first because InitializeK2 walks the list that LoadData fills.
			LoadData();
			InitializeK2(K2TxTWebPartProperties);
			InitializeResources();
		}

		private void LoadData()
		{
			if (PublishingPageWebPart.IsValueType)
			{
               //create the label
                var  myTxBlock = new TextBlock();
                // The comparison ignores case, so a title of "url" or "Url" is shown as "URL",
                // while any other title is shown unchanged.
                if (PublishingPageWebPart.Title.DesignTimeValue.ToUpper() == "URL")
                {
				    myTxBlock.Text = PublishingPageWebPart.Title.DesignTimeValue.ToUpper();
                }
                else
                {
                    myTxBlock.Text = PublishingPageWebPart.Title.DesignTimeValue;
                }
				myTxBlock.HorizontalAlignment = HorizontalAlignment.Left;
				myTxBlock.Margin = new Thickness(8, 0, 0, 0);
               
				//create the textbox
				MyK2TextBox = new K2TextBox();
				MyK2TextBox.Name = "TxT_" + PublishingPageWebPart.Title;
				MyK2TextBox.HorizontalContentAlignment = HorizontalAlignment.Left;
				MyK2TextBox.HorizontalAlignment = HorizontalAlignment.Left;
				MyK2TextBox.TabIndex = 0;
				// Only this value-type box gets the drop handler; property boxes accept dropped
				// parts without the schema checks.
				MyK2TextBox.AddingFieldPart += MyK2TextBox_FieldPartDrop;
				MyK2TextBox.SingleField = false;
				MyK2TextBox.AllowUserInput = true;
				// The box is handed the web part's own K2Field, which OnValidate later replaces
				// with the box's field.
				MyK2TextBox.K2Field = PublishingPageWebPart.K2Field;

				//create the contextbrowserbutton and pass it to the textbox
				var ContextBrowserButton = new Button();
				ContextBrowserButton.Name = "CMDK2CTX_" + PublishingPageWebPart.Title;
				// FindResource throws when the style key cannot be found in the page's resource
				// lookup.
				ContextBrowserButton.Style = (Style) FindResource("K2ContextBrowserButtonStyle");
				MyK2TextBox.ContextBrowserButton = ContextBrowserButton;
				MyK2TextBox.IsRequired = false;

				//add the new textbox to our List
				K2TxTWebPartProperties.Add(MyK2TextBox);
				MyK2TextBox.SingleField = false;
				MyK2TextBox.AcceptsReturn = true;
				MyK2TextBox.AcceptsTab = true;
				MyK2TextBox.EnableFormatting = false;

				//create the main grid
				var gridPageFieldProperty = new K2PageFieldProperty("GRID_" + PublishingPageWebPart.Title, myTxBlock, MyK2TextBox, ContextBrowserButton);
				//Add to our stackpanel
				WebPartProperties.Children.Add(gridPageFieldProperty);
			}
			else
			{
				// Tab indexes follow the property order, starting at 0.
				var MyLabelTabIndex = 0;
				//put it into a for loop to create different textboxes		
				foreach (PublishingPageWebPartProperty x in PublishingPageWebPart.PublishingPageWebPartProperties)
				{
					//create the label
					var MyTxBlock = new TextBlock();
					if (x.Name.ToUpper() == "URL")
					{
						MyTxBlock.Text = x.Name.ToUpper();
					}
					else
					{
						MyTxBlock.Text = x.Name;
					}

					MyTxBlock.HorizontalAlignment = HorizontalAlignment.Left;
					MyTxBlock.Margin = new Thickness(8, 0, 0, 0);

					//create the textbox
					var MyK2TextBox = new K2TextBox();
					// OnValidate depends on this "TxT_" name format to find the property again.
					MyK2TextBox.Name = "TxT_" + x.Name;
					MyK2TextBox.HorizontalContentAlignment = HorizontalAlignment.Left;
					MyK2TextBox.HorizontalAlignment = HorizontalAlignment.Left;
					MyK2TextBox.TabIndex = MyLabelTabIndex;
					MyK2TextBox.SingleField = false;
					MyK2TextBox.AllowUserInput = true;
					MyK2TextBox.K2Field = x.K2Field;

					//create the contextbrowserbutton and pass it to the textbox
					var MyK2ContextBrowserButton = new Button();
					MyK2ContextBrowserButton.Name = "CMDK2CTX_" + x.Name;
					MyK2ContextBrowserButton.Style = (Style) FindResource("K2ContextBrowserButtonStyle");
					MyK2TextBox.ContextBrowserButton = MyK2ContextBrowserButton;
					MyK2TextBox.IsRequired = false;

					K2TxTWebPartProperties.Add(MyK2TextBox);

					//create the main grid
					var MyGrid = new K2PageFieldProperty("GRID_" + x.Name, MyTxBlock, MyK2TextBox, MyK2ContextBrowserButton);
					//Add to our stackpanel
					WebPartProperties.Children.Add(MyGrid);

					MyLabelTabIndex++;

				}
			}
		}

		private void InitializeK2(List<K2TextBox> K2TxTWebPartProperties)
		{
			foreach (var c in K2TxTWebPartProperties)
			{
				Shared.AddContextService(c, WizardHost.CurrentWizard as PropertyWizard);
				Shared.SetK2TextboxProperties(c, false);
				// A page with no Wizard has no owner for the box's pop-ups, so the window passed
				// to the second constructor is used as ParentWindow.
				if (Wizard == null)
				{
					c.ParentWindow = AvalonWindow;
				}
			}
		}

		private bool Save()
		{
			return true;
		}
		#endregion
	}
}
