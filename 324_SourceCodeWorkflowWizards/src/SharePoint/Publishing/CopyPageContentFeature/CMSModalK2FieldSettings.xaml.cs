/*
 * Binds one publishing page field to a K2 XML field at process or activity scope, inside a wizard
 * page. The constructor receives the page field and its content mapping. Each activation copies
 * the mapping's K2Field into the K2 textbox and fills in the labels. The create button opens a
 * modal single-textbox window, and its closed handler either reuses a matching XML field or
 * creates a new one, then puts it in the textbox. Validation and deactivation both call Save,
 * which writes the textbox field back into the mapping. The cancel flag is shared between the two
 * modal handlers so they can tell Cancel from OK.
 */
using System;
using System.Diagnostics;
using System.ComponentModel;
using System.Windows.Controls;
using SourceCode.Workflow.WizardFramework;
using SourceCode.Workflow.WizardFramework.Localization;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Design.SharePoint.Publishing;
using SourceCode.Workflow.Wizards.SharePoint.Common;
using SourceCode.Workflow.Wizards.SharePoint.Shared.ControlContent;
using SourceCode.Framework;
using SourceCode.Framework.Design;

namespace SourceCode.Workflow.Wizards.SharePoint.Publishing.CopyPageContentFeature
{
  public partial class CMSModalK2FieldSettings : WizardPage
  {

    # region Member Variables
    /// <summary>
    /// Assigned from outside through WizardHost and null until then; modal windows,
    /// SharePointValidation and the context service all need it.
    /// </summary>
    private IWizardHostService _wizardHostService = null;
    private ResManager _resourceManager = null;
    private PublishingPageField MyPublishingPageField = null;
    private PublishingPageFieldContentMapping MyPublishingPageFieldMapping = null;
    private XmlFieldPart MyXmlFieldPart = null;
    private SharePointValidation _sharePointValidation = null;
    private IModalWindow _modalWindow = null;
    /// <summary>
    /// The dialog page and its K2Field live for the lifetime of the create-field dialog, so the
    /// closed handler can read ReturnValue; Dispose releases them.
    /// </summary>
    private SingleTextBox _k2TextBoxWindow = null;
    private K2Field _inputK2Field = null;
    /// <summary>
    /// Compared case-insensitively against "PROCESS" and "ACTIVITY"; any other value skips the
    /// duplicate checks and field creation.
    /// </summary>
    private string _xmlFieldScope = null;
    /// <summary>
    /// Reset to false when the dialog opens and set to true by the cancel handler before it closes
    /// the window, so the closed handler can tell Cancel apart from OK.
    /// </summary>
    private bool _bCreateFieldCancelled = false;
    # endregion

    # region Constructor
    /// <summary>
    /// Constructor
    /// </summary>
    public CMSModalK2FieldSettings(PersistableContainerObject dataObj, PublishingPageField PublishingPageField, PublishingPageFieldContentMapping PublishingPageFieldMapping)
      : base(dataObj)
    {
      InitializeComponent();
      this.MyPublishingPageField = PublishingPageField;
      this.MyPublishingPageFieldMapping = PublishingPageFieldMapping;

      this.Loaded += new System.Windows.RoutedEventHandler(CMSModalK2FieldSettings_Loaded);
      this.K2TxTFieldName.AddingFieldPart += new SourceCode.Workflow.WizardFramework.Controls.AddingPartHandler(K2TxTFieldName_AddingFieldPart);

      // Default scope; LoadData also prefixes the scope label with it, giving "Process " followed
      // by the XML field label.
      this.XmlFieldScope = "Process";
    }
    #endregion


    #region Properties
    PublishingServerEventItem EventItem
    {
      // A direct cast, so a DataObject that is not a PublishingServerEvent throws
      // InvalidCastException.
      get { return ((PublishingServerEvent)this.DataObject).EventItem; }
    }

    public IWizardHostService WizardHost
    {
      get { return this._wizardHostService; }
      set { this._wizardHostService = value; }
    }

    public PublishingServerEventWizardDefinition WizardDefinition
    {
      // The `as` yields null for another DataObject type, so reading WizardDefinition then throws
      // NullReferenceException.
      get { return ((Authoring.Event)(this.DataObject as PublishingServerEvent)).WizardDefinition as PublishingServerEventWizardDefinition; }
    }

    public PublishingPageField PublishingPageField
    {
      get { return this.MyPublishingPageField; }
      set { this.MyPublishingPageField = value; }
    }

    public PublishingPageFieldContentMapping PublishingPageFieldMapping
    {
      get { return this.MyPublishingPageFieldMapping; }
      set { this.MyPublishingPageFieldMapping = value; }
    }

    public XmlFieldPart XmlFieldPart
    {
      get { return this.MyXmlFieldPart; }
      set { this.MyXmlFieldPart = value; }
    }

    public string XmlFieldScope
    {
      get { return this._xmlFieldScope; }
      set { this._xmlFieldScope = value; }
    }

    public SharePointValidation SharePointValidation
    {
      get
      {
        // Created lazily, and only once a host is set; before that the getter returns null.
        if (this.WizardHost != null && this._sharePointValidation == null)
        {
          this._sharePointValidation = new SharePointValidation(this.WizardHost, (PersistableContainerObject)this.EventItem, this.EventItem.CredentialCache);

        }

        return this._sharePointValidation;
      }
      set { this._sharePointValidation = value; }
    }

    public ResManager ResourceManager
    {
      get
      {
        // Created on first use from the embedded resource base name and reused for every later
        // lookup.
        if (this._resourceManager == null)
          this._resourceManager = new ResManager("SourceCode.Workflow.Wizards.SharePoint.Publishing.Resources.Resources");

        return this._resourceManager;
      }
    }

    /// <summary>
    /// Gets the CultureInfo
    /// </summary>
    public System.Globalization.CultureInfo CultureInfo
    {
      get { return System.Globalization.CultureInfo.CurrentUICulture; }
    }
    #endregion


    #region Events
    /// <summary>
    /// Raises the Initialized event. This method is invoked whenever IsInitialized is set to true internally. 
    /// </summary>
    protected override void OnInitialized(System.EventArgs e)
    {
      base.OnInitialized(e);
    }

    /// <summary>
    /// Occurs when the current wizard page is the active page
    /// </summary>
    /// <returns>A System.Boolean</returns>
    protected override bool OnActivate()
    {
      // Reloads the textbox from the mapping each time the page is shown; OnDeactivate saves
      // first, so earlier edits are kept.
      this.InitializePage();
      return base.OnActivate();
    }

    /// <summary>
    /// Occurs when the current wizard page is no longer the active page
    /// </summary>
    /// <returns>A System.Boolean</returns>
    protected override bool OnDeactivate()
    {
      // Persists the current textbox field into the mapping so leaving the page keeps the
      // selection.
      this.Save();
      return base.OnDeactivate();
    }

    /// <summary>
    /// Occurs when the current wizard page is validated
    /// </summary>
    /// <returns>A System.Boolean</returns>
    protected override bool OnValidate()
    {
      string strErrorInvalidProcessMappingField = this.ResourceManager.GetString("errorInvalidProcessMappingField", this.CultureInfo);
      string strErrorProcessFieldExists = this.ResourceManager.GetString("errorProcessFieldExists", this.CultureInfo);

      if (this.K2TxTFieldName.IsEmpty)
      {
        this.ShowK2Error(this.K2TxTFieldName, strErrorInvalidProcessMappingField);
        return false;
      }

      // The expression and duplicate checks apply only to the Save action; for other actions a
      // non-empty value is enough.
      if (this.EventItem.PublishingAction == PublishingServerEventItem.ePublishingAction.Save)
      {
        // A value that K2Regex reports as containing an expression is rejected, because a literal
        // field name is required here.
        if (Validation.K2Regex.CheckForExpression(this.K2TxTFieldName.DesignTimeValue))
        {
          this.ShowK2Error(this.K2TxTFieldName, strErrorInvalidProcessMappingField);
          return false;
        }

        string strNewField = this.K2TxTFieldName.DesignTimeValue;
        // The comparison is case-insensitive: typing "title" when a process field "Title" exists
        // gives "TITLE" on both sides and fails.
        if (this.XmlFieldScope.ToUpper() == "PROCESS")
        {
          foreach (XmlField xField in this.EventItem.Event.Activity.Process.XmlFields)
          {
            if (xField.Name.ToUpper() == strNewField.ToUpper())
            {
              this.ShowK2Error(this.K2TxTFieldName, strErrorProcessFieldExists);
              return false;
            }
          }
        }

        else if (this.XmlFieldScope.ToUpper() == "ACTIVITY")
        {
          foreach (XmlField xField in this.EventItem.Event.Activity.XmlFields)
          {
            if (xField.Name.ToUpper() == strNewField.ToUpper())
            {
              this.ShowK2Error(this.K2TxTFieldName, strErrorProcessFieldExists);
              return false;
            }

          }
        }
      }
      // Keeps the first part as the selected XML field part; `as` gives null if that part is of
      // another type.
      this.XmlFieldPart = this.K2TxTFieldName.K2Field.Parts[0] as XmlFieldPart;

      this.Save();
      return base.OnValidate();
    }

    protected internal virtual string OnGetInfoTipText()
    {
      // Looks up the tip text under a fixed resource key for the current UI culture.
      return this.ResourceManager.GetString("TODO_INFOTIP", this.CultureInfo);
    }

    /// <summary>
    /// Event occurs when some property in plugin context is changed. 
    /// Current implementation just initializes the page.
    /// </summary>
    protected override void OnSetPluginContext()
    {
      base.OnSetPluginContext();
      // A change of plugin context reruns the same initialization as activation.
      this.InitializePage();
    }
    #endregion

    # region Resource Management
    /// <summary>
    /// With disposing true, releases owned objects and detaches handlers; in both cases the
    /// references are cleared afterwards. A freshly created delegate unsubscribes correctly because
    /// delegate equality compares target and method.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
      if (disposing)
      {
        if (this._resourceManager != null)
          this._resourceManager.Dispose();

        if (this.MyPublishingPageField != null)
          this.MyPublishingPageField.Dispose();

        if (this.MyPublishingPageFieldMapping != null)
          this.MyPublishingPageFieldMapping.Dispose();

        if (this.MyXmlFieldPart != null)
          this.MyXmlFieldPart.Dispose();

        if (this._sharePointValidation != null)
          this._sharePointValidation.Dispose();

        if (this._inputK2Field != null)
          this._inputK2Field.Dispose();

        if (this._k2TextBoxWindow != null)
        {
          this._k2TextBoxWindow.Dispose();
          this._k2TextBoxWindow = null;
        }

        if (this._modalWindow != null)
        {
          // Handlers are detached before disposal so a late close event cannot reach this page.
          this._modalWindow.CancelClicked -= new EventHandler<ModalWindowButtonClickEventArgs>(_K2InputWindow_Cancel);
          this._modalWindow.WindowClosed -= new EventHandler(_K2InputWindow_OK);
          ((IDisposable)this._modalWindow).Dispose();
          this._modalWindow = null;
        }

        if (this.K2TxTFieldName != null)
        {
          this.K2TxTFieldName.AddingFieldPart -= new SourceCode.Workflow.WizardFramework.Controls.AddingPartHandler(K2TxTFieldName_AddingFieldPart);
          this.K2TxTFieldName.Dispose();
          this.K2TxTFieldName = null;
          
        }

        this.Loaded -= new System.Windows.RoutedEventHandler(CMSModalK2FieldSettings_Loaded);
      }

      // Cleared whether or not disposing is true.
      this._wizardHostService = null;
      this._resourceManager = null;
      this.txbK2FieldName = null;
      this.MyPublishingPageField = null;
      this.MyPublishingPageFieldMapping = null;
      this.MyXmlFieldPart = null;
      this._sharePointValidation = null;
      this._inputK2Field = null;
      base.Dispose(disposing);
    }
    #endregion


    #region Private voids

    private void CMSModalK2FieldSettings_Loaded(object sender, EventArgs e)
    {
      this.InitializeResources();
    }

    private void CMDCreateField_Click(object sender, System.Windows.RoutedEventArgs e)
    {
      // A fresh K2Field is made on each click to receive the dialog's input.
      this._inputK2Field = new K2Field(this.EventItem);

      Type[] exFieldChaining = new Type[] { };
      this._k2TextBoxWindow = new SingleTextBox(this.WizardHost, this._inputK2Field, this.ResourceManager.GetString("labelUserProcessFieldLabel", this.CultureInfo), true, true, false, exFieldChaining, "");
      // Shows the single-textbox page in a 350 by 70 modal host window.
      this._modalWindow = this.WizardHost.ShowModalWindow(new IWizardPage[] { this._k2TextBoxWindow }, new System.Drawing.Size(350, 70), false);
      // Gives the dialog page the WPF window behind the modal host as its parent.
      this._k2TextBoxWindow.ControlParentWindow = (System.Windows.Window)this._modalWindow.AvalonWindowObject;

      this._modalWindow.SetTitle(this.ResourceManager.GetString("labelUserFieldWindowHeading"));
      this._modalWindow.CancelClicked += new EventHandler<ModalWindowButtonClickEventArgs>(_K2InputWindow_Cancel);
      this._modalWindow.WindowClosed += new EventHandler(_K2InputWindow_OK);
      // Resets the flag so a Cancel from an earlier dialog does not suppress this one's OK.
      this._bCreateFieldCancelled = false;

      // Gives the dialog the process or activity whose existing field names it should validate
      // against.
      if (this.XmlFieldScope.ToUpper() == "PROCESS")
      {
        this._k2TextBoxWindow.CurrentProcessForProcessFieldNameValidation = this.EventItem.Event.Activity.Process;
      }
      else if (this.XmlFieldScope.ToUpper() == "ACTIVITY")
      {
        this._k2TextBoxWindow.CurrentActivityForActivityFieldNameValidation = this.EventItem.Event.Activity;
      }

      this._modalWindow.ShowButton(ModalWindowButtonTypes.Cancel);
      this._modalWindow.ShowButton(ModalWindowButtonTypes.OK);

      this._modalWindow.Show();
      
    }

    private void _K2InputWindow_OK(object sender, EventArgs e)
    {
      // Cancel also ends in WindowClosed, so this guard keeps a cancelled dialog from changing the
      // textbox.
      if (!this._bCreateFieldCancelled)
      {
        // The dialog returns a K2FieldPart whose design-time value is the name typed by the user.
        string newField = ((K2FieldPart)this._k2TextBoxWindow.ReturnValue).DesignTimeValue;
        Boolean bExists = false;
        if (this.XmlFieldScope.ToUpper() == "PROCESS")
        {
          foreach (XmlField xField in this.EventItem.Event.Activity.Process.XmlFields)
          {
            // An existing field is reused only when the name matches case-insensitively and
            // ComparePageFieldXmlField accepts it for this page field. If several match, the last
            // one ends up in the textbox.
            if ((xField.Name.ToUpper() == newField.ToUpper()) && this.EventItem.PublishingPage.ComparePageFieldXmlField(new XmlFieldPart(xField), MyPublishingPageField))
            {
              K2Field inputK2Field = new K2Field(this.EventItem);
              inputK2Field.Parts.Add(new XmlFieldPart(xField));
              this.K2TxTFieldName.K2Field = inputK2Field;
              bExists = true;
            }
          }
        }
        else if (this.XmlFieldScope.ToUpper() == "ACTIVITY")
        {
          foreach (XmlField xField in this.EventItem.Event.Activity.XmlFields)
          {
            if ((xField.Name.ToUpper() == newField.ToUpper()) && this.EventItem.PublishingPage.ComparePageFieldXmlField(new XmlFieldPart(xField), MyPublishingPageField))
            {
              K2Field inputK2Field = new K2Field(this.EventItem);
              inputK2Field.Parts.Add(new XmlFieldPart(xField));
              this.K2TxTFieldName.K2Field = inputK2Field;
              bExists = true;
            }
          }
        }

        // When nothing matched, the publishing page creates a new XML field for this page field in
        // the chosen scope. With an unknown scope, XmlFieldPart keeps its previous value.
        if (!bExists)
        {
          if (this.XmlFieldScope.ToUpper() == "PROCESS")
          {
            this.XmlFieldPart = this.EventItem.PublishingPage.CreatePageFieldXmlField(newField, MyPublishingPageField, PublishingPageFieldContentMapping.eK2FieldScope.Process);
          }
          else if (this.XmlFieldScope.ToUpper() == "ACTIVITY")
          {
            this.XmlFieldPart = this.EventItem.PublishingPage.CreatePageFieldXmlField(newField, MyPublishingPageField, PublishingPageFieldContentMapping.eK2FieldScope.Activity);
          }

          // The part is wrapped in a K2Field for the textbox; the mapping itself changes only when
          // Save runs.
          K2Field inputK2Field = new K2Field(this.EventItem);
          inputK2Field.Parts.Add(this.XmlFieldPart);
          this.K2TxTFieldName.K2Field = inputK2Field;

        }
      }
    }

    private void _K2InputWindow_Cancel(object sender, ModalWindowButtonClickEventArgs e)
    {
      // The flag is set before Close so the closed handler already sees it.
      this._bCreateFieldCancelled = true;
      this._modalWindow.Close();
    }

    private void InitializeResources()
    {
      this.ResourceManager.InitializeResources(this);
    }

    private void InitializePage()
    {
      this.PageHelpIndex = "20007";

      // Shows the mapping's current K2Field in the textbox before labels and context are set up.
      this.K2TxTFieldName.K2Field = this.PublishingPageFieldMapping.K2Field;

      this.LoadData();
      this.InitializeK2();
      this.InitializeResources();
    }

    private void LoadData()
    {
      if (this.PublishingPageField != null)
      {
        this.txbK2FieldName.Text = this.PublishingPageField.Title;
      }

      // Throws if the scope is null; with the constructor default the label reads "Process" plus
      // the XML field label.
      if (this._xmlFieldScope.Length > 0)
      {
        this.txbK2FieldScope.Text = this._xmlFieldScope + " " + this.ResourceManager.GetString("labelXMLField", this.CultureInfo);
      }
      else
      {
        this.txbK2FieldScope.Text = this.ResourceManager.GetString("labelXMLField", this.CultureInfo);
      }

      if (this.EventItem.PublishingAction != PublishingServerEventItem.ePublishingAction.Save)
      {
        // For any action other than Save, the sixth grid column is collapsed to zero width.
        this.gridK2Field.ColumnDefinitions[5].Width = new System.Windows.GridLength(0);
      }
    }

    /// <summary>
    /// Initialize the K2Textbox
    /// </summary>
    private void InitializeK2()
    {
      Common.Shared.AddContextService(this.K2TxTFieldName, this.WizardHost.CurrentWizard as PropertyWizard);
      // Limits the textbox to XmlFieldPart parts.
      Common.Shared.SetK2TextboxProperties(this.K2TxTFieldName, true, true, false, true, new Type[] { typeof(XmlFieldPart) });

      // Links the browse button to the textbox.
      this.K2TxTFieldName.ContextBrowserButton = this.CMDK2CTXFieldName;
    }

    /// <summary>
    /// Returns true only for an XmlFieldPart at XPath "/" whose process or activity XML passes the
    /// PageField.xsd schema check. Any other part type returns false without showing an error.
    /// </summary>
    private bool K2TxTFieldName_AddingFieldPart(object sender, K2FieldPart part)
    {
      bool bValid = false;

      if (part is XmlFieldPart)
      {
        if ((part as XmlFieldPart).XPath == "/")
        {
          // An XmlFieldPart with a scope other than process or activity leaves bValid false and is
          // reported as invalid content.
          if ((part as XmlFieldPart).Scope.ToUpper() == "PROCESS")
          {
            bValid = Validation.StandardValidation.EvaluateXmlFieldPartWithSchema(this.EventItem.Event.Activity.Process, part as XmlFieldPart, "SourceCode.Workflow.Design.SharePoint.Publishing.Resources.PageField.xsd");
          }
          else if ((part as XmlFieldPart).Scope.ToUpper() == "ACTIVITY")
          {
            bValid = Validation.StandardValidation.EvaluateXmlFieldPartWithSchema(this.EventItem.Event.Activity, part as XmlFieldPart, "SourceCode.Workflow.Design.SharePoint.Publishing.Resources.PageField.xsd");
          }

          if (!bValid)
          {
            this.ShowK2Error(this.K2TxTFieldName, SPSharedResources.errorInvalidContent);
            return false;
          }
        }
        else
        {
          this.ShowK2Error(this.K2TxTFieldName, SPSharedResources.errorInvalidContent);
          return false;
        }
      }

      return bValid;
    }

    private bool Save()
    {
      // Writes the textbox field into the mapping; always returns true.
      this.PublishingPageFieldMapping.K2Field = this.K2TxTFieldName.K2Field;
      return true;
    }

    #endregion
  }
}
