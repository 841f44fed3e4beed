/*
 * Edits the SharePoint location and options of the one document action item the wizard has
 * selected, on a WPF wizard page whose extra controls are built in code on top of the XAML grid.
 * Each activation runs InitScreen, which copies SelectedAction into _state, removes and re-adds
 * the controls that action uses, resets the text boxes and then fills them from the current item
 * or, for a new item, from the last item of the same kind. OnValidate clears all errors and
 * resolves site, library, folder and content type through SharePointValidation, which also writes
 * design-time values back to the definition. It then compares the entry with sibling items for
 * duplicates, with six _valid flags carrying the outcome, and OnDeactivate copies the controls
 * back into the current item.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SourceCode.Framework;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Common;
using SourceCode.Workflow.Common.SharePoint;
using SourceCode.Workflow.Common.SharePoint.Document;
using SourceCode.Workflow.Common.SharePoint.ProcessFields;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Design.EnvironmentSettings;
using SourceCode.Workflow.Design.SharePoint.Documents;
using SourceCode.Workflow.Design.SharePoint.ProcessFields;
using SourceCode.Workflow.SharePoint.Common;
using SourceCode.Workflow.VisualDesigners.WizardHost;
using SourceCode.Workflow.Wizards.SharePoint.Browser;
using SourceCode.Workflow.Wizards.SharePoint.Common;
using SourceCode.Workflow.Wizards.SharePoint.Shared.ControlContent;
using SourceCode.Workflow.Wizards.Validation;
using SourceCode.Workflow.WizardFramework;
using SourceCode.Workflow.WizardFramework.Controls;
using SourceCode.Workflow.WizardFramework.Localization;
using K2WizardHost = SourceCode.Workflow.VisualDesigners.WizardHost;

namespace SourceCode.Workflow.Wizards.SharePoint.Documents
{
  /// <summary>
  /// Interaction logic for SettingsPage.xaml
  /// </summary>
  public partial class SettingsPage : WizardPage
  {
    #region Variables

    /// <summary>
    /// Backing value for PropertyWizard; the getter replaces it with the base Wizard whenever that
    /// is set, so a value assigned through the setter is used only while Wizard is null.
    /// </summary>
    private PropertyWizard _propertyWizard;
    private Window _controlParentWindow;
    private ResManager _resMngr;
    private WizardData _wizardData;
    private SharePointValidation _sharePointValidation;
    private DocumentWizardDefinition _documentWizardDefinition;
    /// <summary>
    /// Browser dialog of the latest GetSPSDetails call; btnGetLibrary_Click reads the chosen
    /// library from it after that call returns, and Dispose releases whatever instance is left in
    /// the field.
    /// </summary>
    private DialogWindow _browserDialog;
    /// <summary>
    /// Set true by browserDialog_CancelClicked and reset to false before each browse; the browse
    /// button handlers read it after GetSPSDetails returns and clear the field's error only when
    /// the user did not cancel.
    /// </summary>
    private bool _browserDialogCanceled;
    /// <summary>
    /// Chooses which half of a copy or move item the page edits: true maps the boxes to the Target*
    /// properties and to the Dest design-time site and library in the definition, false maps them
    /// to the source properties and the plain design-time values.
    /// </summary>
    private bool _isDestinationPage;
    /// <summary>
    /// Modal window of the create-process-field dialog; its WindowClosed event drives
    /// modal_WindowClosed, and Dispose unhooks and releases it.
    /// </summary>
    private IModalWindow _modal;
    /// <summary>
    /// Value returned by the create-process-field dialog; modal_WindowClosed passes it to
    /// CreateNewProcessField when the user clicks OK.
    /// </summary>
    private K2Field _modelK2Field;
    /// <summary>
    /// Scratch field whose parts are cleared and refilled whenever the page builds a placeholder
    /// name, a default content type or a new process field; a clone of it is what gets assigned to
    /// a text box, so no box holds this shared instance.
    /// </summary>
    private K2Field _tmpK2Field;
    private SingleTextBox _singleTextBoxPage;
    /// <summary>
    /// Working copies of the design-time site, library, folder and content type; the validators and
    /// the design-time editor pass them by ref to SharePointValidation and write them back to the
    /// definition afterwards.
    /// </summary>
    private K2Field _tmpDesignSiteURL;
    private K2Field _tmpDesignDocLib;
    private K2Field _tmpDesignFolder;
    private K2Field _tmpDesignCType;
    /// <summary>
    /// The editable text boxes, their context browser buttons and the option check boxes are
    /// created here rather than in XAML, and are placed into grdMain by InitScreenLayout,
    /// ToggleContentTypes and InitCheckBoxControls.
    /// </summary>
    private K2TextBox _k2TxtSharePointSiteUrl = new K2TextBox();
    private K2TextBox _k2TxtLibraryName = new K2TextBox();
    private K2TextBox _k2TxtLibraryFolder = new K2TextBox();
    private K2TextBox _k2TxtContentType = new K2TextBox();
    private K2TextBox _k2TxtFileName = new K2TextBox();
    private K2TextBox _k2TxtProcessField = new K2TextBox();
    private Button _btnSharePointSiteUrlCB = new Button();
    private Button _btnLibraryNameCB = new Button();
    private Button _btnLibraryFolderCB = new Button();
    private Button _btnContentTypeCB = new Button();
    private Button _btnFileNameCB = new Button();
    private Button _btnProcessFieldCB = new Button();
    private Label _lblProcessField = new Label();
    private Button _btnNewProcessField = new Button();
    /// <summary>
    /// When false, ToggleContentTypes never adds the content type row, the upload and metadata
    /// validators skip the content type step, and CheckDefaultContentType does not fill the box.
    /// </summary>
    private bool _showContentTypes = true;
    private Label _lblSharePointContentType = new Label();
    private Button _btnGetContentType = new Button();
    private Label _lblAvdFileName = new Label();
    /// <summary>
    /// Action the page is laid out for; it stays None until InitScreen copies SelectedAction, and
    /// the switches in OnValidate and OnDeactivate have no None case, so a page never activated
    /// does no action-specific work there.
    /// </summary>
    private ActionTypes _state = ActionTypes.None;
    private CheckBox _chkFileOverwrite = new CheckBox();
    private CheckBox _chkCheckOut = new CheckBox();
    private CheckBox _chkPreserveMetadata = new CheckBox();
    private CheckBox _chkIncludeVersionHistory = new CheckBox();
    private CheckBox _chkProcessPart = new CheckBox();
    /// <summary>
    /// Typed views of the definition's CurrentItem, recast with as each time they are used; only
    /// the one matching _state and the sub action is meaningful at a time.
    /// </summary>
    private UploadFileSystemItem _currentUploadFileSystemItem;
    private UploadK2FieldItem _currentUploadK2FieldItem;
    private UploadXmlAttItem _currentUploadXmlAttItem;
    private DownloadFileSystemItem _currentDownloadFileSystemItem;
    private DownloadK2FieldItem _currentDownloadK2FieldItem;
    private DownloadXmlAttItem _currentDownloadXmlAttItem;
    private CopyItem _currentCopyItem;
    private MoveItem _currentMoveItem;
    private UpdateMetaDataItem _currentUpdateMetaDataItem;
    private LoadMetaDataItem _currentLoadMetaDataItem;
    private CheckInItem _currentCheckInItem;
    private CheckOutItem _currentCheckOutItem;
    private UndoCheckOutItem _currentUndoCheckOutItem;
    private DeletionItem _currentDeletionItem;

    /// <summary>
    /// Filled as an out value by StandardValidation.GetFormattedUri in IsValidSite; IsValidFilename
    /// shows whatever text it holds when a literal file name fails evaluation.
    /// </summary>
    private string _errorMessage = "";
    /// <summary>
    /// Errors returned by the last SharePointValidation evaluation; the validators read each
    /// entry's error type to choose which text box shows the message.
    /// </summary>
    private List<SharePointValidation.SharePointEvaluationError> _evalErrorArray = new List<SharePointValidation.SharePointEvaluationError>();
    /// <summary>
    /// Per-field results of the current validation pass; OnValidate sets all six to true first, any
    /// helper may set one to false, and IsValidPage ANDs them, so a single failed field blocks the
    /// page.
    /// </summary>
    private bool _validSiteURL = true;
    private bool _validList = true;
    private bool _validListFolder = true;
    private bool _validCType = true;
    private bool _validFileName = true;
    private bool _validProcessField = true;
    /// <summary>
    /// Starts true so the first read of SharePointValidation builds an instance; it stays true, and
    /// the instance is rebuilt on each read, until the wizard host is non-null.
    /// </summary>
    private bool _isSPValidationHostNull = true;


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
        // Throws only when neither a stored wizard nor the base Wizard is present; otherwise
        // Wizard, if set, overwrites the stored value before it is returned.
        if (this._propertyWizard == null && Wizard == null)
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
    /// Gets or sets the current parent window for control services.
    /// </summary>
    /// <value>The current parent window for control services.</value>
    public Window ControlParentWindow
    {
      get { return this._controlParentWindow; }
      set { this._controlParentWindow = value; }
    }

    public DocumentEvent Event
    {
      // Uses an as-cast, so this is null when DataObject is not a DocumentEvent.
      get { return DataObject as DocumentEvent; }
    }

    public DocumentEventItem EventItem
    {
      // Unlike Event, this dereferences the cast directly, so a DataObject that is not a
      // DocumentEvent throws a NullReferenceException here rather than returning null.
      get { return (DataObject as DocumentEvent).EventItem; }
    }

    public ResManager ResMngr
    {
      get
      {
        // Created on first use with the page's resource base name and kept until Dispose releases
        // it.
        if (this._resMngr == null)
        {
          this._resMngr = new ResManager("SourceCode.Workflow.Wizards.SharePoint.Documents.Resources.Resource");
        }
        return this._resMngr;
      }
    }

    public CultureInfo CI
    {
      get { return CultureInfo.CurrentUICulture; }
    }

    public WizardData WizardData
    {
      get { return this._wizardData; }
      set { this._wizardData = value; }
    }

    public SharePointValidation SharePointValidation
    {
      get
      {
        // A validator built while the host was null is discarded and rebuilt on the next read;
        // once built with a host it is reused. Construction reads the shared credential cache from
        // WizardData, so that must already be set.
        if (this._sharePointValidation == null || this._isSPValidationHostNull)
        {
          this._isSPValidationHostNull = (this.PropertyWizard.Host == null);
          this._sharePointValidation = new SharePointValidation(this.PropertyWizard.Host, this.DataObject, _wizardData.GlobalCredentialCache);
        }
        return this._sharePointValidation;
      }
      set { this._sharePointValidation = value; }
    }

    #endregion

    public SettingsPage(PersistableContainerObject obj, WizardData wizardData, bool showContentTypes, bool isDestinationPage)
      : base(obj)
    {
      // InitializeComponent must run first because the handlers below attach to XAML-created
      // controls such as btnGetLibrary and lblSetupDesignTimeValues. The constructor only stores
      // settings and hooks events; the visible layout is built later in InitScreen, and every
      // handler attached here is detached again in Dispose.
      InitializeComponent();
      _wizardData = wizardData;
      // The page relies on the event's WizardDefinition being a DocumentWizardDefinition; every
      // later switch reads SelectedAction, SubActionType and CurrentItem from it.
      _documentWizardDefinition = (DataObject as DocumentEvent).WizardDefinition as DocumentWizardDefinition;
      _showContentTypes = showContentTypes;
      // showContentTypes and isDestinationPage fix the page's shape for its lifetime: the content
      // type row on or off, and the source or target side of copy and move items.
      _isDestinationPage = isDestinationPage;
      _tmpK2Field = new K2Field(EventItem);

      //Button event handlers
      btnTestSiteURL.Click += new RoutedEventHandler(btnTestSiteURL_Click);
      btnGetLibrary.Click += new RoutedEventHandler(btnGetLibrary_Click);
      btnGetLibFolder.Click += new RoutedEventHandler(btnGetLibFolder_Click);
      _chkPreserveMetadata.Checked += new RoutedEventHandler(chkPreserveMetadata_Checked);
      _chkPreserveMetadata.Unchecked += new RoutedEventHandler(chkPreserveMetadata_Unchecked);
      _chkProcessPart.Checked += new RoutedEventHandler(chkProcessPart_Checked);
      _chkProcessPart.Unchecked += new RoutedEventHandler(chkProcessPart_Unchecked);
      _k2TxtProcessField.AddingFieldPart += new AddingPartHandler(k2TxtProcessField_AddingFieldPart);
      _btnNewProcessField.Click += new RoutedEventHandler(btnNewProcessField_Click);
      // IsDefault false keeps Enter pressed in a text box from triggering the create-field button.
      _btnNewProcessField.IsDefault = false;
      // The design-time values label acts as a link: a mouse press opens the SharePoint
      // design-time editor, and the hand cursor marks it as clickable.
      lblSetupDesignTimeValues.MouseDown += new MouseButtonEventHandler(lblSetupDesignTimeValues_MouseDown);
      lblSetupDesignTimeValues.Cursor = Cursors.Hand;
      _btnGetContentType.Click += new RoutedEventHandler(btnGetContentType_Click);
      // Tab order is assigned on Loaded rather than here because it depends on controls InitScreen
      // adds to the grid.
      this.Loaded += new RoutedEventHandler(DocumentAvdSettingsPage_Loaded);
    }

    #region Page Events

    /// <summary>
    /// Called when the framework is initialized the context service. This is useful when
    /// using the plug-in methods to access framework services.
    /// </summary>
    protected override void OnSetPluginContext()
    {
      // Resources, context services and parent windows are set as soon as the framework supplies
      // its plug-in context; InitScreen repeats the same three calls on each activation so they
      // are current again.
      base.OnSetPluginContext();

      InitializeResources();
      SetControlsPluginContext();
      SetK2TextBoxHandles();
    }

    /// <summary>
    /// Runs code when the page is activated.
    /// </summary>
    protected override bool OnActivate()
    {
      // Rebuilds the whole page on every activation, so an action or sub action changed on an
      // earlier wizard page is picked up; the page is always allowed to open.
      InitScreen();
      return true;
    }

    /// <summary>
    /// Runs code when the page is deactivated.
    /// </summary>
    protected override bool OnDeactivate()
    {
      // Writes the controls back into the definition's CurrentItem, choosing the item type by
      // _state and, for upload and download, by SubActionType; it always returns true, so it never
      // stops the user leaving the page. The copy and move source branches and the single-location
      // actions also set UsePartOfProcessItems to false.
      switch (this._state)
      {
        case ActionTypes.Upload:
          switch (this._documentWizardDefinition.SubActionType)
          {
            // Upload - FileSystem
            case SubActionTypes.FileSystem:
              this._currentUploadFileSystemItem = this._documentWizardDefinition.CurrentItem as UploadFileSystemItem;
              // Upload items store the full location, content type, document name, overwrite flag
              // and part-of-process flag; the K2Field and XML attachment branches below store the
              // same set.
              this._currentUploadFileSystemItem.SPSUrl = _k2TxtSharePointSiteUrl.K2Field;
              this._currentUploadFileSystemItem.DocumentLibrary = _k2TxtLibraryName.K2Field;
              this._currentUploadFileSystemItem.DocLibFolder = _k2TxtLibraryFolder.K2Field;
              this._currentUploadFileSystemItem.ContentType = _k2TxtContentType.K2Field;
              this._currentUploadFileSystemItem.DocumentName = _k2TxtFileName.K2Field;
              this._currentUploadFileSystemItem.OverwriteDoc = _chkFileOverwrite.IsChecked.Value;
              this._currentUploadFileSystemItem.PartOfProcess = _chkProcessPart.IsChecked.Value;
              // The process field and its name are stored only when the part-of-process box is
              // ticked; otherwise the item keeps whatever ProcessField it had.
              if (this._currentUploadFileSystemItem.PartOfProcess)
              {
                this._currentUploadFileSystemItem.ProcessField = _k2TxtProcessField.K2Field;
                // The name is taken only when the first part's exact type is XmlFieldPart, since
                // GetType().Equals does not match derived types; an empty box leaves the previous
                // ProcessFieldName in place.
                if (!(_k2TxtProcessField.IsEmpty) && (_k2TxtProcessField.K2Field.Parts[0]).GetType().Equals(typeof(XmlFieldPart)))
                {
                  this._currentUploadFileSystemItem.ProcessFieldName = (_k2TxtProcessField.K2Field.Parts[0] as XmlFieldPart).XmlFieldName;
                }
              }
              break;

            // Upload - K2Field
            case SubActionTypes.K2Field:
              this._currentUploadK2FieldItem = this._documentWizardDefinition.CurrentItem as UploadK2FieldItem;
              this._currentUploadK2FieldItem.SPSUrl = _k2TxtSharePointSiteUrl.K2Field;
              this._currentUploadK2FieldItem.DocumentLibrary = _k2TxtLibraryName.K2Field;
              this._currentUploadK2FieldItem.DocLibFolder = _k2TxtLibraryFolder.K2Field;
              this._currentUploadK2FieldItem.ContentType = _k2TxtContentType.K2Field;
              this._currentUploadK2FieldItem.DocumentName = _k2TxtFileName.K2Field;
              this._currentUploadK2FieldItem.OverwriteDoc = _chkFileOverwrite.IsChecked.Value;
              this._currentUploadK2FieldItem.PartOfProcess = _chkProcessPart.IsChecked.Value;
              if (this._currentUploadK2FieldItem.PartOfProcess)
              {
                this._currentUploadK2FieldItem.ProcessField = _k2TxtProcessField.K2Field;
                if (!(_k2TxtProcessField.IsEmpty) && (_k2TxtProcessField.K2Field.Parts[0]).GetType().Equals(typeof(XmlFieldPart)))
                {
                  this._currentUploadK2FieldItem.ProcessFieldName = (_k2TxtProcessField.K2Field.Parts[0] as XmlFieldPart).XmlFieldName;
                }
              }
              break;

            // Upload - XmlAtt
            case SubActionTypes.XmlAtt:
              this._currentUploadXmlAttItem = this._documentWizardDefinition.CurrentItem as UploadXmlAttItem;
              this._currentUploadXmlAttItem.SPSUrl = _k2TxtSharePointSiteUrl.K2Field;
              this._currentUploadXmlAttItem.DocumentLibrary = _k2TxtLibraryName.K2Field;
              this._currentUploadXmlAttItem.DocLibFolder = _k2TxtLibraryFolder.K2Field;
              this._currentUploadXmlAttItem.DocumentName = _k2TxtFileName.K2Field;
              this._currentUploadXmlAttItem.ContentType = _k2TxtContentType.K2Field;
              this._currentUploadXmlAttItem.OverwriteDoc = _chkFileOverwrite.IsChecked.Value;
              this._currentUploadXmlAttItem.PartOfProcess = _chkProcessPart.IsChecked.Value;
              if (this._currentUploadXmlAttItem.PartOfProcess)
              {
                this._currentUploadXmlAttItem.ProcessField = _k2TxtProcessField.K2Field;
                if (!(_k2TxtProcessField.IsEmpty) && (_k2TxtProcessField.K2Field.Parts[0]).GetType().Equals(typeof(XmlFieldPart)))
                {
                  this._currentUploadXmlAttItem.ProcessFieldName = (_k2TxtProcessField.K2Field.Parts[0] as XmlFieldPart).XmlFieldName;
                }
              }
              break;
          }
          break;

        case ActionTypes.Download:
          switch (this._documentWizardDefinition.SubActionType)
          {
            // Download - FileSystem
            case SubActionTypes.FileSystem:
              this._currentDownloadFileSystemItem = this._documentWizardDefinition.CurrentItem as DownloadFileSystemItem;
              this._currentDownloadFileSystemItem.SPSUrl = _k2TxtSharePointSiteUrl.K2Field;
              this._currentDownloadFileSystemItem.DocumentLibrary = _k2TxtLibraryName.K2Field;
              this._currentDownloadFileSystemItem.DocLibFolder = _k2TxtLibraryFolder.K2Field;
              this._currentDownloadFileSystemItem.DocumentName = _k2TxtFileName.K2Field;
              // Download items keep no content type or process field, only the location, the name
              // and whether to check the document out.
              this._currentDownloadFileSystemItem.CheckOutDoc = _chkCheckOut.IsChecked.Value;
              break;

            // Download - K2Field
            case SubActionTypes.K2Field:
              this._currentDownloadK2FieldItem = this._documentWizardDefinition.CurrentItem as DownloadK2FieldItem;
              this._currentDownloadK2FieldItem.SPSUrl = _k2TxtSharePointSiteUrl.K2Field;
              this._currentDownloadK2FieldItem.DocumentLibrary = _k2TxtLibraryName.K2Field;
              this._currentDownloadK2FieldItem.DocLibFolder = _k2TxtLibraryFolder.K2Field;
              this._currentDownloadK2FieldItem.DocumentName = _k2TxtFileName.K2Field;
              this._currentDownloadK2FieldItem.CheckOutDoc = _chkCheckOut.IsChecked.Value;
              break;

            // Download - XmlAtt
            case SubActionTypes.XmlAtt:
              this._currentDownloadXmlAttItem = this._documentWizardDefinition.CurrentItem as DownloadXmlAttItem;
              this._currentDownloadXmlAttItem.SPSUrl = _k2TxtSharePointSiteUrl.K2Field;
              this._currentDownloadXmlAttItem.DocumentLibrary = _k2TxtLibraryName.K2Field;
              this._currentDownloadXmlAttItem.DocLibFolder = _k2TxtLibraryFolder.K2Field;
              this._currentDownloadXmlAttItem.DocumentName = _k2TxtFileName.K2Field;
              this._currentDownloadXmlAttItem.CheckOutDoc = _chkCheckOut.IsChecked.Value;
              break;
          }
          break;

        case ActionTypes.Copy:
          this._currentCopyItem = this._documentWizardDefinition.CurrentItem as CopyItem;
          // A copy item holds both ends: the destination page fills the Target* properties and the
          // options, the source page fills the source location and document name.
          if (this._isDestinationPage)
          {
            this._currentCopyItem.TargetSiteUrl = _k2TxtSharePointSiteUrl.K2Field;
            this._currentCopyItem.TargetDocLibName = _k2TxtLibraryName.K2Field;
            this._currentCopyItem.TargetDocLibFolder = _k2TxtLibraryFolder.K2Field;
            this._currentCopyItem.OverwriteDoc = _chkFileOverwrite.IsChecked.Value;
            this._currentCopyItem.TargetPartOfProcess = _chkProcessPart.IsChecked.Value;
            this._currentCopyItem.PreserveMetadata = _chkPreserveMetadata.IsChecked.Value;
            this._currentCopyItem.IncludeVersionHistory = _chkIncludeVersionHistory.IsChecked.Value;
            if (this._currentCopyItem.TargetPartOfProcess)
            {
              this._currentCopyItem.TargetProcessField = _k2TxtProcessField.K2Field;
              if (!(_k2TxtProcessField.IsEmpty) && (_k2TxtProcessField.K2Field.Parts[0]).GetType().Equals(typeof(XmlFieldPart)))
              {
                this._currentCopyItem.TargetProcessFieldName = (_k2TxtProcessField.K2Field.Parts[0] as XmlFieldPart).XmlFieldName;
              }
            }
          }
          else
          {
            this._currentCopyItem.SPSUrl = _k2TxtSharePointSiteUrl.K2Field;
            this._currentCopyItem.DocumentLibrary = _k2TxtLibraryName.K2Field;
            this._currentCopyItem.DocLibFolder = _k2TxtLibraryFolder.K2Field;
            this._currentCopyItem.DocumentName = _k2TxtFileName.K2Field;
            // Clearing UsePartOfProcessItems here is what lets the destination page's OnValidate
            // run its same-location and duplicate checks on this item.
            this._currentCopyItem.UsePartOfProcessItems = false;
          }
          break;

        case ActionTypes.Move:
          this._currentMoveItem = this._documentWizardDefinition.CurrentItem as MoveItem;
          // Move destination stores the target location and the three options but, unlike copy, no
          // process field.
          if (this._isDestinationPage)
          {
            this._currentMoveItem.TargetSiteUrl = _k2TxtSharePointSiteUrl.K2Field;
            this._currentMoveItem.TargetDocLibName = _k2TxtLibraryName.K2Field;
            this._currentMoveItem.TargetDocLibFolder = _k2TxtLibraryFolder.K2Field;
            this._currentMoveItem.OverwriteDoc = _chkFileOverwrite.IsChecked.Value;
            this._currentMoveItem.PreserveMetadata = _chkPreserveMetadata.IsChecked.Value;
            this._currentMoveItem.IncludeVersionHistory = _chkIncludeVersionHistory.IsChecked.Value;
          }
          else
          {
            this._currentMoveItem.SPSUrl = _k2TxtSharePointSiteUrl.K2Field;
            this._currentMoveItem.DocumentLibrary = _k2TxtLibraryName.K2Field;
            this._currentMoveItem.DocLibFolder = _k2TxtLibraryFolder.K2Field;
            this._currentMoveItem.DocumentName = _k2TxtFileName.K2Field;
            this._currentMoveItem.UsePartOfProcessItems = false;
          }
          break;

        case ActionTypes.UpdateMetaData:
          this._currentUpdateMetaDataItem = this._documentWizardDefinition.CurrentItem as UpdateMetaDataItem;
          // Update metadata also stores the content type, and PreserveMetadata here is the 'not
          // updated' option that InitCheckBoxControls adds for this action.
          this._currentUpdateMetaDataItem.SPSUrl = _k2TxtSharePointSiteUrl.K2Field;
          this._currentUpdateMetaDataItem.DocumentLibrary = _k2TxtLibraryName.K2Field;
          this._currentUpdateMetaDataItem.DocLibFolder = _k2TxtLibraryFolder.K2Field;
          this._currentUpdateMetaDataItem.ContentType = _k2TxtContentType.K2Field;
          this._currentUpdateMetaDataItem.DocumentName = _k2TxtFileName.K2Field;
          this._currentUpdateMetaDataItem.UsePartOfProcessItems = false;
          this._currentUpdateMetaDataItem.PreserveMetadata = _chkPreserveMetadata.IsChecked.Value;
          break;

        case ActionTypes.LoadMetaData:
          // Load metadata stores location, content type and document name only; it has no options.
          this._currentLoadMetaDataItem = this._documentWizardDefinition.CurrentItem as LoadMetaDataItem;
          this._currentLoadMetaDataItem.SPSUrl = _k2TxtSharePointSiteUrl.K2Field;
          this._currentLoadMetaDataItem.DocumentLibrary = _k2TxtLibraryName.K2Field;
          this._currentLoadMetaDataItem.DocLibFolder = _k2TxtLibraryFolder.K2Field;
          this._currentLoadMetaDataItem.ContentType = _k2TxtContentType.K2Field;
          this._currentLoadMetaDataItem.DocumentName = _k2TxtFileName.K2Field;
          break;

        case ActionTypes.CheckIn:
          // Check-in, check-out, undo check-out and delete store only the location and document
          // name.
          this._currentCheckInItem = this._documentWizardDefinition.CurrentItem as CheckInItem;
          this._currentCheckInItem.SPSUrl = _k2TxtSharePointSiteUrl.K2Field;
          this._currentCheckInItem.DocumentLibrary = _k2TxtLibraryName.K2Field;
          this._currentCheckInItem.DocLibFolder = _k2TxtLibraryFolder.K2Field;
          this._currentCheckInItem.DocumentName = _k2TxtFileName.K2Field;
          this._currentCheckInItem.UsePartOfProcessItems = false;
          break;

        case ActionTypes.CheckOut:
          this._currentCheckOutItem = this._documentWizardDefinition.CurrentItem as CheckOutItem;
          this._currentCheckOutItem.SPSUrl = _k2TxtSharePointSiteUrl.K2Field;
          this._currentCheckOutItem.DocumentLibrary = _k2TxtLibraryName.K2Field;
          this._currentCheckOutItem.DocLibFolder = _k2TxtLibraryFolder.K2Field;
          this._currentCheckOutItem.DocumentName = _k2TxtFileName.K2Field;
          this._currentCheckOutItem.UsePartOfProcessItems = false;
          break;

        case ActionTypes.UndoCheckOut:
          this._currentUndoCheckOutItem = this._documentWizardDefinition.CurrentItem as UndoCheckOutItem;
          this._currentUndoCheckOutItem.SPSUrl = _k2TxtSharePointSiteUrl.K2Field;
          this._currentUndoCheckOutItem.DocumentLibrary = _k2TxtLibraryName.K2Field;
          this._currentUndoCheckOutItem.DocLibFolder = _k2TxtLibraryFolder.K2Field;
          this._currentUndoCheckOutItem.DocumentName = _k2TxtFileName.K2Field;
          this._currentUndoCheckOutItem.UsePartOfProcessItems = false;
          break;

        case ActionTypes.Delete:
          this._currentDeletionItem = this._documentWizardDefinition.CurrentItem as DeletionItem;
          this._currentDeletionItem.SPSUrl = _k2TxtSharePointSiteUrl.K2Field;
          this._currentDeletionItem.DocumentLibrary = _k2TxtLibraryName.K2Field;
          this._currentDeletionItem.DocLibFolder = _k2TxtLibraryFolder.K2Field;
          this._currentDeletionItem.DocumentName = _k2TxtFileName.K2Field;
          this._currentDeletionItem.UsePartOfProcessItems = false;
          break;
      }
      return true;
    }

    /// <summary>
    /// Validates the page before it is left.
    /// </summary>
    protected override bool OnValidate()
    {
      // Position of the sibling item being compared; each duplicate loop advances it once per item
      // and skips the position equal to SelectedItemID, which is the item being edited. Example:
      // three items with SelectedItemID 1 are compared against items 0 and 2 only.
      int j = 0;

      // Clear out any errors
      HideK2Error(_k2TxtSharePointSiteUrl);
      this._validSiteURL = true;
      HideK2Error(_k2TxtLibraryName);
      this._validList = true;
      HideK2Error(_k2TxtLibraryFolder);
      this._validListFolder = true;
      HideK2Error(_k2TxtContentType);
      this._validCType = true;
      HideK2Error(_k2TxtFileName);
      this._validFileName = true;
      HideK2Error(_k2TxtProcessField);
      this._validProcessField = true;

      switch (this._state)
      {
        case ActionTypes.Upload:
          // Validates only the deepest location level that is filled in, because each deeper check
          // also resolves the levels above it: content type when shown and non-empty, else folder
          // when non-empty, else library. Each is called as required, so an empty library is
          // reported.
          if (this._showContentTypes && !(_k2TxtContentType.IsEmpty))
          {
            IsValidContentType(true);
          }
          else if (!(_k2TxtLibraryFolder.IsEmpty))
          {
            IsValidListFolder(true);
          }
          else
          {
            IsValidList(true);
          }
          IsValidFilename();
          // Returns at once when the process field box is disabled, which chkProcessPart_Unchecked
          // does, so an unticked part-of-process box cannot fail here.
          IsValidProcessField();

          switch (this._documentWizardDefinition.SubActionType)
          {
            case SubActionTypes.FileSystem:
              if (EventItem.UploadFileSystemColl.Count > 0)
              {
                foreach (UploadFileSystemItem item in EventItem.UploadFileSystemColl)
                {
                  // Duplicates are looked for only while every field is still valid and only when
                  // overwrite is off: another item with the same site, library, folder and file
                  // name marks the file name box. With overwrite on, such an item is accepted.
                  if (IsValidPage())
                  {
                    if (!(this._documentWizardDefinition.SelectedItemID.Equals(j)))
                    {
                      if (this._chkFileOverwrite.IsChecked.Value == false)
                      {
                        // The three location matches use & so all are evaluated; the file name is
                        // compared only when all three match.
                        bool bSiteURL = StandardValidation.IsMatchingK2Fields(_k2TxtSharePointSiteUrl.K2Field, item.SPSUrl);
                        bool bLib = StandardValidation.IsMatchingK2Fields(_k2TxtLibraryName.K2Field, item.DocumentLibrary);
                        bool bFolder = StandardValidation.IsMatchingK2Fields(_k2TxtLibraryFolder.K2Field, item.DocLibFolder);
                        if ((bSiteURL & bLib & bFolder) && StandardValidation.IsMatchingK2Fields(_k2TxtFileName.K2Field, item.DocumentName))
                        {
                          ShowK2Error(_k2TxtFileName, SPSharedResources.errorDuplicateItem);
                          this._validFileName = false;
                        }
                        else
                          HideK2Error(_k2TxtFileName);
                      }
                      else if (IsValidPage())
                      {
                        HideK2Error(_k2TxtFileName);
                      }
                    }
                  }
                  j++;
                }
              }
              break;
            case SubActionTypes.K2Field:
              if (EventItem.UploadK2FieldColl.Count > 0)
              {
                foreach (UploadK2FieldItem item in EventItem.UploadK2FieldColl)
                {
                  if (IsValidPage())
                  {
                    if (!(this._documentWizardDefinition.SelectedItemID.Equals(j)))
                    {
                      if (this._chkFileOverwrite.IsChecked.Value == false)
                      {
                        bool bSiteURL = StandardValidation.IsMatchingK2Fields(_k2TxtSharePointSiteUrl.K2Field, item.SPSUrl);
                        bool bLib = StandardValidation.IsMatchingK2Fields(_k2TxtLibraryName.K2Field, item.DocumentLibrary);
                        bool bFolder = StandardValidation.IsMatchingK2Fields(_k2TxtLibraryFolder.K2Field, item.DocLibFolder);
                        if ((bSiteURL & bLib & bFolder) && StandardValidation.IsMatchingK2Fields(_k2TxtFileName.K2Field, item.DocumentName))
                        {
                          ShowK2Error(_k2TxtFileName, SPSharedResources.errorDuplicateItem);
                          this._validFileName = false;
                        }
                        else
                          HideK2Error(_k2TxtFileName);
                      }
                      else if (IsValidPage())
                      {
                        HideK2Error(_k2TxtFileName);
                      }
                    }
                  }
                  j++;
                }
              }
              break;
            case SubActionTypes.XmlAtt:
              // For XML attachments the duplicate check runs only when the file name is required,
              // which PopulatePage turns off when the name is derived from a name list or an
              // attachment.
              if (this._k2TxtFileName.IsRequired && EventItem.UploadXmlAttColl.Count > 0)
              {
                foreach (UploadXmlAttItem item in EventItem.UploadXmlAttColl)
                {
                  if (IsValidPage())
                  {
                    if (!(this._documentWizardDefinition.SelectedItemID.Equals(j)))
                    {
                      if (this._chkFileOverwrite.IsChecked.Value == false)
                      {
                        bool bSiteURL = StandardValidation.IsMatchingK2Fields(_k2TxtSharePointSiteUrl.K2Field, item.SPSUrl);
                        bool bLib = StandardValidation.IsMatchingK2Fields(_k2TxtLibraryName.K2Field, item.DocumentLibrary);
                        bool bFolder = StandardValidation.IsMatchingK2Fields(_k2TxtLibraryFolder.K2Field, item.DocLibFolder);
                        if ((bSiteURL & bLib & bFolder) && StandardValidation.IsMatchingK2Fields(_k2TxtFileName.K2Field, item.DocumentName))
                        {
                          ShowK2Error(_k2TxtFileName, SPSharedResources.errorDuplicateItem);
                          this._validFileName = false;
                        }
                        else
                          HideK2Error(_k2TxtFileName);
                      }
                      else if (IsValidPage())
                      {
                        HideK2Error(_k2TxtLibraryFolder);
                      }
                    }
                  }
                  j++;
                }
              }
              break;
          }
          break;
        
        case ActionTypes.Download:
          // Download checks library and folder with isRequired false, then the file name; it does
          // not compare against other download items.
          IsValidList(false);
          IsValidListFolder(false);
          IsValidFilename();
          break;

        case ActionTypes.Copy:
          IsValidList(false);
          IsValidListFolder(false);
          IsValidFilename();
          // Reread from the definition because the source page's OnDeactivate stored the source
          // location this comparison uses.
          this._currentCopyItem = this._documentWizardDefinition.CurrentItem as CopyItem;
          // Destination checks run only for an item whose source page cleared
          // UsePartOfProcessItems; a destination site, library and folder all equal to the source
          // ones on the same item is rejected on the folder box.
          if (this._isDestinationPage && !(this._currentCopyItem.UsePartOfProcessItems))
          {
            if ((StandardValidation.IsMatchingK2Fields(_k2TxtSharePointSiteUrl.K2Field, this._currentCopyItem.SPSUrl) &&
                 StandardValidation.IsMatchingK2Fields(_k2TxtLibraryName.K2Field, this._currentCopyItem.DocumentLibrary) &&
                  StandardValidation.IsMatchingK2Fields(_k2TxtLibraryFolder.K2Field, this._currentCopyItem.DocLibFolder)))
            {
              ShowK2Error(_k2TxtLibraryFolder, Documents.Resources.Resource.errorSourceDestDocLib);
              this._validList = false;
            }
            else
              HideK2Error(_k2TxtLibraryFolder);

            // The process field is checked on the copy destination page only; move destination has
            // none.
            IsValidProcessField();
            if (IsValidPage())
            {
              if (EventItem.CopyColl.Count > 0)
              {
                foreach (CopyItem item in EventItem.CopyColl)
                {
                  if (!(this._documentWizardDefinition.SelectedItemID.Equals(j)))
                  {
                    if (this._chkFileOverwrite.IsChecked.Value == false)
                    {
                      bool bSiteURL = StandardValidation.IsMatchingK2Fields(_k2TxtSharePointSiteUrl.K2Field, item.SPSUrl);
                      bool bLib = StandardValidation.IsMatchingK2Fields(_k2TxtLibraryName.K2Field, item.TargetDocLibName);
                      bool bFolder = StandardValidation.IsMatchingK2Fields(_k2TxtLibraryFolder.K2Field, item.DocLibFolder);
                      // The destination page has no file name box, so the document name compared
                      // is the source DocumentName already stored on the current item.
                      if ((bSiteURL & bLib & bFolder) && StandardValidation.IsMatchingK2Fields((this._documentWizardDefinition.CurrentItem as CopyItem).DocumentName, item.DocumentName))
                      {
                        ShowK2Error(_k2TxtLibraryFolder, SPSharedResources.errorDuplicateItem);
                        this._validFileName = false;
                      }
                      else if (this._validFileName)
                        HideK2Error(_k2TxtLibraryFolder);
                    }
                    else if (IsValidPage())
                    {
                      HideK2Error(_k2TxtLibraryFolder);
                    }
                  }
                  j++;
                }
              }
            }
          }
          break;

        case ActionTypes.Move:
          IsValidList(false);
          IsValidListFolder(false);
          if (!this._isDestinationPage)
          {
            // Move destination hides the file name box, so only the source page checks it.
            IsValidFilename();
          }
          this._currentMoveItem = this._documentWizardDefinition.CurrentItem as MoveItem;
          if (this._isDestinationPage && !(this._currentMoveItem.UsePartOfProcessItems))
          {
            if ((StandardValidation.IsMatchingK2Fields(_k2TxtSharePointSiteUrl.K2Field, this._currentMoveItem.SPSUrl) &&
                 StandardValidation.IsMatchingK2Fields(_k2TxtLibraryName.K2Field, this._currentMoveItem.DocumentLibrary) &&
                  StandardValidation.IsMatchingK2Fields(_k2TxtLibraryFolder.K2Field, this._currentMoveItem.DocLibFolder)))
            {
              ShowK2Error(_k2TxtLibraryFolder, Documents.Resources.Resource.errorSourceDestDocLib);
              this._validList = false;
            }
            else
              HideK2Error(_k2TxtLibraryFolder);

            if (IsValidPage())
            {
              if (EventItem.MoveColl.Count > 0)
              {
                foreach (MoveItem item in EventItem.MoveColl)
                {
                  if (!(this._documentWizardDefinition.SelectedItemID.Equals(j)))
                  {
                    if (this._chkFileOverwrite.IsChecked.Value == false)
                    {
                      bool bSiteURL = StandardValidation.IsMatchingK2Fields(_k2TxtSharePointSiteUrl.K2Field, item.SPSUrl);
                      bool bLib = StandardValidation.IsMatchingK2Fields(_k2TxtLibraryName.K2Field, item.TargetDocLibName);
                      bool bFolder = StandardValidation.IsMatchingK2Fields(_k2TxtLibraryFolder.K2Field, item.DocLibFolder);
                      if ((bSiteURL & bLib & bFolder) && StandardValidation.IsMatchingK2Fields((this._documentWizardDefinition.CurrentItem as MoveItem).DocumentName, item.DocumentName))
                      {
                        ShowK2Error(_k2TxtLibraryFolder, SPSharedResources.errorDuplicateItem);
                        this._validFileName = false;
                      }
                      else if (this._validFileName)
                        HideK2Error(_k2TxtLibraryFolder);
                    }
                    else if (IsValidPage())
                    {
                      HideK2Error(_k2TxtLibraryFolder);
                    }
                  }
                  j++;
                }
              }
            }
          }
          break;

        case ActionTypes.UpdateMetaData:
          if (this._showContentTypes && !(_k2TxtContentType.IsEmpty))
          {
            IsValidContentType(true);
          }
          else if (!(_k2TxtLibraryFolder.IsEmpty))
          {
            IsValidListFolder(true);
          }
          else
          {
            IsValidList(true);
          }
          IsValidFilename();

          // Metadata updates have no overwrite option, so any other item with the same site,
          // library, folder and name is reported as a duplicate.
          if (EventItem.UpdateMetaDataColl.Count > 0)
          {
            foreach (UpdateMetaDataItem item in EventItem.UpdateMetaDataColl)
            {
              if (IsValidPage())
              {
                if (!(this._documentWizardDefinition.SelectedItemID.Equals(j)))
                {
                  bool bSiteURL = StandardValidation.IsMatchingK2Fields(_k2TxtSharePointSiteUrl.K2Field, item.SPSUrl);
                  bool bLib = StandardValidation.IsMatchingK2Fields(_k2TxtLibraryName.K2Field, item.DocumentLibrary);
                  bool bFolder = StandardValidation.IsMatchingK2Fields(_k2TxtLibraryFolder.K2Field, item.DocLibFolder);
                  if ((bSiteURL & bLib & bFolder) && StandardValidation.IsMatchingK2Fields(_k2TxtFileName.K2Field, item.DocumentName))
                  {
                    ShowK2Error(_k2TxtFileName, SPSharedResources.errorDuplicateItem);
                    this._validFileName = false;
                  }
                  else
                    HideK2Error(_k2TxtFileName);
                }
              }
              j++;
            }
          }
          break;

        case ActionTypes.LoadMetaData:
          if (this._showContentTypes && !(_k2TxtContentType.IsEmpty))
          {
            IsValidContentType(true);
          }
          else if (!(_k2TxtLibraryFolder.IsEmpty))
          {
            IsValidListFolder(true);
          }
          else
          {
            IsValidList(true);
          }
          IsValidFilename();
          // Load metadata validates location and name but does not compare against its sibling
          // items.
          break;

        case ActionTypes.CheckIn:
          // Check-in, check-out, undo check-out and delete share one pattern: location with
          // isRequired false, the file name, then a duplicate check against the other items of
          // their collection that ignores any overwrite setting.
          IsValidList(false);
          IsValidListFolder(false);
          IsValidFilename();
          if (EventItem.CheckInColl.Count > 0)
          {
            foreach (CheckInItem item in EventItem.CheckInColl)
            {
              if (IsValidPage())
              {
                if (!(this._documentWizardDefinition.SelectedItemID.Equals(j)))
                {
                  bool bSiteURL = StandardValidation.IsMatchingK2Fields(_k2TxtSharePointSiteUrl.K2Field, item.SPSUrl);
                  bool bLib = StandardValidation.IsMatchingK2Fields(_k2TxtLibraryName.K2Field, item.DocumentLibrary);
                  bool bFolder = StandardValidation.IsMatchingK2Fields(_k2TxtLibraryFolder.K2Field, item.DocLibFolder);
                  if ((bSiteURL & bLib & bFolder) && StandardValidation.IsMatchingK2Fields(_k2TxtFileName.K2Field, item.DocumentName))
                  {
                    ShowK2Error(_k2TxtFileName, SPSharedResources.errorDuplicateItem);
                    this._validFileName = false;
                  }
                  else
                    HideK2Error(_k2TxtFileName);
                }
              }
              j++;
            }
          }
          break;

        case ActionTypes.CheckOut:
          IsValidList(false);
          IsValidListFolder(false);
          IsValidFilename();
          if (EventItem.CheckOutColl.Count > 0)
          {
            foreach (CheckOutItem item in EventItem.CheckOutColl)
            {
              if (IsValidPage())
              {
                if (!(this._documentWizardDefinition.SelectedItemID.Equals(j)))
                {
                  bool bSiteURL = StandardValidation.IsMatchingK2Fields(_k2TxtSharePointSiteUrl.K2Field, item.SPSUrl);
                  bool bLib = StandardValidation.IsMatchingK2Fields(_k2TxtLibraryName.K2Field, item.DocumentLibrary);
                  bool bFolder = StandardValidation.IsMatchingK2Fields(_k2TxtLibraryFolder.K2Field, item.DocLibFolder);
                  if ((bSiteURL & bLib & bFolder) && StandardValidation.IsMatchingK2Fields(_k2TxtFileName.K2Field, item.DocumentName))
                  {
                    ShowK2Error(_k2TxtFileName, SPSharedResources.errorDuplicateItem);
                    this._validFileName = false;
                  }
                  else
                    HideK2Error(_k2TxtFileName);
                }
              }
              j++;
            }
          }
          break;

        case ActionTypes.UndoCheckOut:
          IsValidList(false);
          IsValidListFolder(false);
          IsValidFilename();
          if (EventItem.UndoCheckOutColl.Count > 0)
          {
            foreach (UndoCheckOutItem item in EventItem.UndoCheckOutColl)
            {
              if (IsValidPage())
              {
                if (!(this._documentWizardDefinition.SelectedItemID.Equals(j)))
                {
                  bool bSiteURL = StandardValidation.IsMatchingK2Fields(_k2TxtSharePointSiteUrl.K2Field, item.SPSUrl);
                  bool bLib = StandardValidation.IsMatchingK2Fields(_k2TxtLibraryName.K2Field, item.DocumentLibrary);
                  bool bFolder = StandardValidation.IsMatchingK2Fields(_k2TxtLibraryFolder.K2Field, item.DocLibFolder);
                  if ((bSiteURL & bLib & bFolder) && StandardValidation.IsMatchingK2Fields(_k2TxtFileName.K2Field, item.DocumentName))
                  {
                    ShowK2Error(_k2TxtFileName, SPSharedResources.errorDuplicateItem);
                    this._validFileName = false;
                  }
                  else
                    HideK2Error(_k2TxtFileName);
                }
              }
              j++;
            }
          }
          break;

        case ActionTypes.Delete:
          IsValidList(false);
          IsValidListFolder(false);
          IsValidFilename();
          if (EventItem.DeletionColl.Count > 0)
          {
            foreach (DeletionItem item in EventItem.DeletionColl)
            {
              if (IsValidPage())
              {
                if (!(this._documentWizardDefinition.SelectedItemID.Equals(j)))
                {
                  bool bSiteURL = StandardValidation.IsMatchingK2Fields(_k2TxtSharePointSiteUrl.K2Field, item.SPSUrl);
                  bool bLib = StandardValidation.IsMatchingK2Fields(_k2TxtLibraryName.K2Field, item.DocumentLibrary);
                  bool bFolder = StandardValidation.IsMatchingK2Fields(_k2TxtLibraryFolder.K2Field, item.DocLibFolder);
                  if ((bSiteURL & bLib & bFolder) && StandardValidation.IsMatchingK2Fields(_k2TxtFileName.K2Field, item.DocumentName))
                  {
                    ShowK2Error(_k2TxtFileName, SPSharedResources.errorDuplicateItem);
                    this._validFileName = false;
                  }
                  else
                    HideK2Error(_k2TxtFileName);
                }
              }
              j++;
            }
          }
          break;
      }
      // The result combines the six flags, so any step above that marked a field invalid keeps the
      // wizard on this page.
      return IsValidPage();
    }

    /// <summary>
    /// Unhooks every handler the page attached, disposes the controls and helpers it created, then
    /// drops the remaining references; unhooking with a new delegate works because delegates to the
    /// same method and target compare equal.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        if (this.btnTestSiteURL != null)
        {
          this.btnTestSiteURL.Click -= new RoutedEventHandler(btnTestSiteURL_Click);
        }

        if (this.btnGetLibrary != null)
        {
          this.btnGetLibrary.Click -= new RoutedEventHandler(btnGetLibrary_Click);
        }

        if (this._modal != null)
        {
          // The modal and browser dialog handlers are attached later, in btnNewProcessField_Click
          // and GetSPSDetails, so they are unhooked only when those objects exist.
          this._modal.WindowClosed -= new EventHandler(modal_WindowClosed);
        }

        if (this._browserDialog != null)
        {
          this._browserDialog.CancelClicked -= new EventHandler(browserDialog_CancelClicked);
        }

        if (this.btnGetLibFolder != null)
        {
          this.btnGetLibFolder.Click -= new RoutedEventHandler(btnGetLibFolder_Click);
        }

        if (this._chkPreserveMetadata != null)
        {
          this._chkPreserveMetadata.Checked -= new RoutedEventHandler(chkPreserveMetadata_Checked);
          this._chkPreserveMetadata.Unchecked -= new RoutedEventHandler(chkPreserveMetadata_Unchecked);
        }

        if (this._chkProcessPart != null)
        {
          this._chkProcessPart.Checked -= new RoutedEventHandler(chkProcessPart_Checked);
          this._chkProcessPart.Unchecked -= new RoutedEventHandler(chkProcessPart_Unchecked);
        }

        if (this._k2TxtProcessField != null)
        {
          this._k2TxtProcessField.AddingFieldPart -= new AddingPartHandler(k2TxtProcessField_AddingFieldPart);
        }

        if (this._btnNewProcessField != null)
        {
          this._btnNewProcessField.Click -= new RoutedEventHandler(btnNewProcessField_Click);
        }

        if (this.lblSetupDesignTimeValues != null)
        {
          lblSetupDesignTimeValues.MouseDown -= new MouseButtonEventHandler(lblSetupDesignTimeValues_MouseDown);
        }

        if (this._btnGetContentType != null)
        {
          this._btnGetContentType.Click -= new RoutedEventHandler(btnGetContentType_Click);
        }

        this.Loaded -= new RoutedEventHandler(DocumentAvdSettingsPage_Loaded);
        if (this._browserDialog != null)
        {
          this._browserDialog.Dispose();
          this._browserDialog = null;
        }
        if (this._modal != null)
        {
          this._modal.Dispose();
          this._modal = null;
        }
        if (this._singleTextBoxPage != null)
        {
          this._singleTextBoxPage.Dispose();
          this._singleTextBoxPage = null;
        }
        if (this._modelK2Field != null)
        {
          this._modelK2Field.Dispose();
          this._modelK2Field = null;
        }
        if (this._k2TxtContentType != null)
        {
          this._k2TxtContentType.Dispose();
          this._k2TxtContentType = null;
        }
        if (this._k2TxtFileName != null)
        {
          this._k2TxtFileName.Dispose();
          this._k2TxtFileName = null;
        }
        if (this._k2TxtLibraryFolder != null)
        {
          this._k2TxtLibraryFolder.Dispose();
          this._k2TxtLibraryFolder = null;
        }
        if (this._k2TxtLibraryName != null)
        {
          this._k2TxtLibraryName.Dispose();
          this._k2TxtLibraryName = null;
        }
        if (this._k2TxtProcessField != null)
        {
          this._k2TxtProcessField.Dispose();
          this._k2TxtProcessField = null;
        }
        if (this._k2TxtSharePointSiteUrl != null)
        {
          this._k2TxtSharePointSiteUrl.Dispose();
          this._k2TxtSharePointSiteUrl = null;
        }
        if (this._resMngr != null)
        {
          this._resMngr.Dispose();
        }
        if (this._tmpK2Field != null)
        {
          this._tmpK2Field.Dispose();
        }
        if (_sharePointValidation != null)
        {
          _sharePointValidation.Dispose();
        }
      }
      // These references are cleared whether or not disposing is true; the objects themselves are
      // disposed only in the branch above.
      this._resMngr = null;
      this._tmpK2Field = null;
      this._tmpDesignSiteURL = null;
      this._tmpDesignDocLib = null;
      this._tmpDesignFolder = null;
      this._tmpDesignCType = null;
      this._sharePointValidation = null;
      this._currentUploadFileSystemItem = null;
      this._currentUploadK2FieldItem = null;
      this._currentUploadXmlAttItem = null;
      this._currentDownloadFileSystemItem = null;
      this._currentDownloadK2FieldItem = null;
      this._currentDownloadXmlAttItem = null;
      this._currentCopyItem = null;
      this._currentMoveItem = null;
      this._currentUpdateMetaDataItem = null;
      this._currentLoadMetaDataItem = null;
      this._currentCheckInItem = null;
      this._currentCheckOutItem = null;
      this._currentUndoCheckOutItem = null;
      this._currentDeletionItem = null;

      base.Dispose(disposing);
    }

    #endregion

    #region Event Handlers

    private void btnTestSiteURL_Click(object sender, RoutedEventArgs e)
    {
      // Tests the site named by the URL box's design-time value with the shared credential cache;
      // the outcome is left to WizardHelper and does not change this page's error flags.
      WizardHelper.TestConnection(this.PropertyWizard, _k2TxtSharePointSiteUrl.DesignTimeValue, _wizardData.GlobalCredentialCache);
    }

    private void btnGetLibrary_Click(object sender, RoutedEventArgs e)
    {
      // Browsing for a library first requires a resolvable site; IsValidSite may store a new
      // design-time site URL on the way.
      if (IsValidSite(true))
      {
        this._browserDialogCanceled = false;
        // The library chosen before browsing is kept so a change of library can be detected
        // afterwards.
        string sPreviousSelection = _k2TxtLibraryName.IsEmpty ? "" : _k2TxtLibraryName.DesignTimeValue;
        GetSPSDetails(BrowserType.DocumentLibraries, _k2TxtLibraryName);
        // After a pick that was not cancelled, with content types shown, a change from one
        // non-empty library to another clears the content type, and CheckDefaultContentType fills
        // it with the new library's first content type. Example: replacing "Docs" with "Reports"
        // empties the box, then inserts the first content type of "Reports"; a first pick with the
        // box already filled keeps that value.
        if (this._showContentTypes && this._browserDialogCanceled == false && !_k2TxtLibraryName.IsEmpty)
        {
          if (!sPreviousSelection.Equals("") && !sPreviousSelection.Equals(_k2TxtLibraryName.DesignTimeValue))
          {
            _k2TxtContentType.Clear();
          }
          CheckDefaultContentType(this._browserDialog.SelectedDocumentLibrary, true, false, false);
          HideK2Error(_k2TxtLibraryName);
          HideK2Error(_k2TxtContentType);
        }
      }
      // Runs whether or not the browse happened, so the design-time link reflects any value the
      // validators just stored.
      SetDesignTimeEditValue();
    }

    private void btnGetLibFolder_Click(object sender, RoutedEventArgs e)
    {
      // Folders are browsed inside the resolved library, so the library must validate first.
      if (IsValidList(true))
      {
        this._browserDialogCanceled = false;
        GetSPSDetails(BrowserType.Folders, _k2TxtLibraryFolder);
        if (this._browserDialogCanceled == false)
        {
          HideK2Error(_k2TxtLibraryFolder);
        }
      }
      SetDesignTimeEditValue();
    }

    private void btnGetContentType_Click(object sender, RoutedEventArgs e)
    {
      // Content types are browsed only when the library validates and CheckDefaultContentType,
      // given no list, looks the library up and finds content types enabled and at least one
      // present; otherwise it warns the user and nothing opens.
      if (IsValidList(true) && CheckDefaultContentType(null, false, true, true))
      {
        this._browserDialogCanceled = false;
        GetSPSDetails(BrowserType.ContentTypes, _k2TxtContentType);
        if (this._browserDialogCanceled == false)
        {
          HideK2Error(_k2TxtContentType);
        }
      }
      SetDesignTimeEditValue();
    }

    private void lblSetupDesignTimeValues_MouseDown(object sender, MouseButtonEventArgs e)
    {
      // Working copies are taken so the SharePoint editors can change them by ref; they are
      // written back afterwards whether or not anything changed.
      this._tmpDesignSiteURL = GetDesignTimeSiteUrl();
      this._tmpDesignDocLib = GetDesignTimeDocLib();
      // The content type is read from the non-destination definition value on both source and
      // destination pages.
      this._tmpDesignCType = this._documentWizardDefinition.DesignTimeContentType;

      // Opens the most specific editor that has a stored design-time value: content type, else
      // library, else site. When none is set nothing opens, but the write-back below still runs.
      if (!(_documentWizardDefinition.DesignTimeContentType).DesignTimeValue.Equals(""))
      {
        SharePointValidation.EditSharePointContentType(this._k2TxtSharePointSiteUrl, ref this._tmpDesignSiteURL, this._k2TxtLibraryName, ref this._tmpDesignDocLib, this._k2TxtContentType, ref this._tmpDesignCType, false, BrowserType.DocumentLibraries);
      }
      else if (!(GetDesignTimeDocLib()).DesignTimeValue.Equals(""))
      {
        SharePointValidation.EditSharePointList(this._k2TxtSharePointSiteUrl, ref this._tmpDesignSiteURL, this._k2TxtLibraryName, ref this._tmpDesignDocLib, BrowserType.DocumentLibraries);
      }
      else if (!(GetDesignTimeSiteUrl()).DesignTimeValue.Equals(""))
      {
        SharePointValidation.EditSharePointSite(this._k2TxtSharePointSiteUrl, ref this._tmpDesignSiteURL);
      }

      SetDesignTimeSiteUrl(this._tmpDesignSiteURL);
      SetDesignTimeDocLib(this._tmpDesignDocLib);
      this._documentWizardDefinition.DesignTimeContentType = this._tmpDesignCType;
      SetDesignTimeEditValue();
    }

    private void btnNewProcessField_Click(object sender, RoutedEventArgs e)
    {
      // The button stays disabled until modal_WindowClosed re-enables it, whichever button closed
      // the dialog.
      _btnNewProcessField.IsEnabled = false;
      _modelK2Field = new K2Field(EventItem);
      // The field name dialog edits a new K2Field tied to the event item and receives the current
      // process so the proposed name can be checked against that process's fields.
      _singleTextBoxPage = new SingleTextBox(PropertyWizard.Host, _modelK2Field, SPSharedResources.ContentFieldName, true, true, false, FieldFilters.Empty, "");
      _singleTextBoxPage.ShowContextButton = false;
      _singleTextBoxPage.CurrentProcessForProcessFieldNameValidation = this.WizardData.CurrentProcess;
      // The window is 350 by 70 with OK and Cancel; its result is handled in modal_WindowClosed
      // rather than after Show.
      this._modal = this.PropertyWizard.Host.ShowModalWindow(new IWizardPage[] { _singleTextBoxPage }, new System.Drawing.Size(350, 70), false);
      _singleTextBoxPage.ControlParentWindow = (Window)this._modal.AvalonWindowObject;
      this._modal.ShowButton(ModalWindowButtonTypes.Ok);
      this._modal.ShowButton(ModalWindowButtonTypes.Cancel);
      this._modal.SetTitle(SPSharedResources.dialogHeadingSupplyValue);
      this._modal.WindowClosed += new EventHandler(modal_WindowClosed);
      this._modal.Show();
    }

    private void modal_WindowClosed(object sender, EventArgs e)
    {
      // Only OK turns the entered name into a new process field; Cancel or closing the window just
      // re-enables the button.
      if (this._modal.MostRecentButtonClicked.Equals(ModalWindowButtonTypes.Ok))
      {
        this._modelK2Field = this._singleTextBoxPage.ReturnValue;
        CreateNewProcessField(this._modelK2Field);
      }
      _btnNewProcessField.IsEnabled = true;
    }

    private void browserDialog_CancelClicked(object sender, EventArgs e)
    {
      // Read by the browse handlers after GetSPSDetails returns to decide whether to clear the
      // field's error.
      this._browserDialogCanceled = true;
    }

    private void DocumentAvdSettingsPage_Loaded(object sender, RoutedEventArgs e)
    {
      // Must be in here...
      this.SetPageNavigation();
    }

    private void chkPreserveMetadata_Checked(object sender, RoutedEventArgs e)
    {
      // Version history can be chosen only while metadata is preserved.
      this._chkIncludeVersionHistory.IsEnabled = this._chkPreserveMetadata.IsChecked.GetValueOrDefault();
    }

    private void chkPreserveMetadata_Unchecked(object sender, RoutedEventArgs e)
    {
      // Unticking preserve metadata also unticks version history, so OnDeactivate reads
      // IncludeVersionHistory as false along with PreserveMetadata.
      this._chkIncludeVersionHistory.IsEnabled = false;
      this._chkIncludeVersionHistory.IsChecked = false;
    }

    private void chkProcessPart_Checked(object sender, RoutedEventArgs e)
    {
      // Ticking makes the process field required and usable; unticking reverses all four settings,
      // and IsValidProcessField skips a disabled box.
      this._k2TxtProcessField.IsRequired = true;
      _k2TxtProcessField.IsEnabled = true;
      this._btnProcessFieldCB.IsEnabled = true;
      this._btnNewProcessField.IsEnabled = true;
    }

    private void chkProcessPart_Unchecked(object sender, RoutedEventArgs e)
    {
      this._k2TxtProcessField.IsRequired = false;
      _k2TxtProcessField.IsEnabled = false;
      this._btnProcessFieldCB.IsEnabled = false;
      this._btnNewProcessField.IsEnabled = false;
    }

    private bool k2TxtProcessField_AddingFieldPart(object sender, K2FieldPart part)
    {
      // Rejects an XML field part that StandardValidation accepts neither as an item nor as a file
      // integration field: the box is cleared, the error shown and false returned so the part is
      // not added. Other part types, and accepted XML fields, return true and mark the process
      // field valid.
      if (part is XmlFieldPart && !StandardValidation.IsValidSPIntegrationField(this._wizardData.CurrentProcess, part as XmlFieldPart, ItemTypes.Item, ItemTypes.All) &&
          !StandardValidation.IsValidSPIntegrationField(this._wizardData.CurrentProcess, part as XmlFieldPart, ItemTypes.File, ItemTypes.All))
      {
        (sender as K2TextBox).Clear();
        ShowK2Error(sender as K2TextBox, SPSharedResources.errorInvalidContent);
        this._validProcessField = false;
        return false;
      }
      this._validProcessField = true;
      return true;
    }
    #endregion

    #region Methods

    internal void GetSPSDetails(BrowserType returnType, K2TextBox resultField)
    {
      try
      {
        // The dialog is created anew on each call and given the resolved site URL, the shared
        // credential cache and the text box that receives the chosen value.
        this._browserDialog = new DialogWindow(this.PropertyWizard.Host);
        this._browserDialog.Type = returnType;
        this._browserDialog.SiteURL = GetSiteUrl();

        this._browserDialog.CredentialCache = this.WizardData.GlobalCredentialCache;

        this._browserDialog.ResultField = resultField;
        this._browserDialog.ViewHidden = false;
        // Content type and folder browsing need the parent library, taken from the resolved
        // library's design-time value; library browsing instead asks the dialog to return the
        // selected object, which btnGetLibrary_Click reads as SelectedDocumentLibrary.
        if (returnType.Equals(BrowserType.ContentTypes) || returnType.Equals(BrowserType.Folders))
        {
          this._browserDialog.ParentValue = GetDocLib().DesignTimeValue;
        }
        else
        {
          this._browserDialog.ReturnSelectedObject = true;
          this._browserDialog.IncludeObjects = true;
        }
        this._browserDialog.CancelClicked += new EventHandler(browserDialog_CancelClicked);
        this._browserDialogCanceled = false;
        this._browserDialog.ShowDialog();
   
      }
      catch (System.Exception ex)
      {
        // Any failure while building or showing the dialog is shown on the target box and marks
        // the site invalid, whichever level was being browsed.
        ShowK2Error(resultField, ex.Message);
        this._validSiteURL = false;
      }
      finally
      {
        // The dialog is disposed whether the browse succeeded or failed.
        this._browserDialog.Dispose();
      }
    }

    /// <summary>
    /// Opens the content type and file name rows that InitScreenLayout collapsed. With content
    /// types shown both rows get height and the controls go to grid rows 6 and 8; without them only
    /// the file name is placed, one slot higher in row 6.
    /// </summary>
    internal void ToggleContentTypes()
    {
      if (this._showContentTypes)
      {
        rowCTSpace.Height = new System.Windows.GridLength(6);
        rowCT.Height = GridLength.Auto;
        rowFileNameSpace.Height = new System.Windows.GridLength(6);
        rowFileName.Height = GridLength.Auto;
        // The label alone is tested, because the label, text box, context button and browse button
        // of a group are always added together; this keeps a second activation from adding them
        // twice.
        if (!(this.grdMain.Children.Contains(_lblSharePointContentType)))
        {
          Grid.SetColumn(_lblSharePointContentType, 0);
          Grid.SetRow(_lblSharePointContentType, 6);
          this.grdMain.Children.Add(_lblSharePointContentType);

          Grid.SetColumn(_k2TxtContentType, 1);
          Grid.SetColumnSpan(_k2TxtContentType, 2);
          Grid.SetRow(_k2TxtContentType, 6);
          this.grdMain.Children.Add(_k2TxtContentType);

          Grid.SetColumn(_btnContentTypeCB, 4);
          Grid.SetRow(_btnContentTypeCB, 6);
          this.grdMain.Children.Add(_btnContentTypeCB);
          _btnContentTypeCB.Style = (Style)this.FindResource("K2ContextBrowserButtonStyle");
          _k2TxtContentType.ContextBrowserButton = _btnContentTypeCB;

          _btnGetContentType.Content = Documents.Resources.Resource.btnBrowse;
          Grid.SetColumn(_btnGetContentType, 6);
          Grid.SetRow(_btnGetContentType, 6);
          this.grdMain.Children.Add(_btnGetContentType);

        }

        if (!(this.grdMain.Children.Contains(_lblAvdFileName)))
        {
          Grid.SetColumn(_lblAvdFileName, 0);
          Grid.SetRow(_lblAvdFileName, 8);
          this.grdMain.Children.Add(_lblAvdFileName);

          Grid.SetColumn(_k2TxtFileName, 1);
          Grid.SetColumnSpan(_k2TxtFileName, 2);
          Grid.SetRow(_k2TxtFileName, 8);
          this.grdMain.Children.Add(_k2TxtFileName);

          Grid.SetColumn(_btnFileNameCB, 4);
          Grid.SetRow(_btnFileNameCB, 8);
          this.grdMain.Children.Add(_btnFileNameCB);
          _btnFileNameCB.Style = (Style)this.FindResource("K2ContextBrowserButtonStyle");
          _k2TxtFileName.ContextBrowserButton = _btnFileNameCB;
        }
      }
      else
      {
        // Without content types the rowCT pair is opened only when the file name label is visible,
        // so on copy and move destination pages, where PopulatePage collapses that label, those
        // rows keep the zero height InitScreenLayout set.
        if (_lblAvdFileName.Visibility.Equals(Visibility.Visible))
        {
          rowCTSpace.Height = new System.Windows.GridLength(6);
          rowCT.Height = GridLength.Auto;
        }

        if (!(this.grdMain.Children.Contains(_lblAvdFileName)))
        {
          Grid.SetColumn(_lblAvdFileName, 0);
          Grid.SetRow(_lblAvdFileName, 6);
          this.grdMain.Children.Add(_lblAvdFileName);

          Grid.SetColumn(_k2TxtFileName, 1);
          Grid.SetColumnSpan(_k2TxtFileName, 2);
          Grid.SetRow(_k2TxtFileName, 6);
          this.grdMain.Children.Add(_k2TxtFileName);

          Grid.SetColumn(_btnFileNameCB, 4);
          Grid.SetRow(_btnFileNameCB, 6);
          this.grdMain.Children.Add(_btnFileNameCB);
          _btnFileNameCB.Style = (Style)this.FindResource("K2ContextBrowserButtonStyle");
          _k2TxtFileName.ContextBrowserButton = _btnFileNameCB;
        }
      }
    }

    internal void ToggleIncludeVerionHistory()
    {
      // Only copy and move destination pages show version history; after PopulatePage has set both
      // check boxes, this brings the enabled state into line with the loaded PreserveMetadata
      // value.
      if (this._state == ActionTypes.Move || this._state == ActionTypes.Copy)
      {
        if (this._isDestinationPage)
        {
          this._chkIncludeVersionHistory.IsEnabled = this._chkPreserveMetadata.IsChecked.GetValueOrDefault();
        }
      }
    }

    internal K2Field GetSiteUrl()
    {
      // Combines the URL box with the stored design-time site URL through SharePointValidation;
      // GetSPSDetails and CheckDefaultContentType use the result.
      return SharePointValidation.GetSharePointSite(this._k2TxtSharePointSiteUrl, this.GetDesignTimeSiteUrl());
    }

    internal K2Field GetDesignTimeSiteUrl()
    {
      // Destination pages read and write the Dest design-time site and library, so the source and
      // destination of a copy or move keep separate values.
      return this._isDestinationPage ? this._documentWizardDefinition.DestDesignTimeSiteURL : this._documentWizardDefinition.DesignTimeSiteURL;
    }

    internal void SetDesignTimeSiteUrl(K2Field siteUrl)
    {
      if (this._isDestinationPage)
      {
        this._documentWizardDefinition.DestDesignTimeSiteURL = siteUrl;
      }
      else
      {
        this._documentWizardDefinition.DesignTimeSiteURL = siteUrl;
      }
    }

    internal K2Field GetDocLib()
    {
      return SharePointValidation.GetSharePointList(this._k2TxtLibraryName, this.GetDesignTimeDocLib());
    }

    internal K2Field GetDesignTimeDocLib()
    {
      return this._isDestinationPage ? this._documentWizardDefinition.DestDesignTimeDocLib : this._documentWizardDefinition.DesignTimeDocLib;
    }

    internal void SetDesignTimeDocLib(K2Field docLib)
    {
      if (this._isDestinationPage)
      {
        this._documentWizardDefinition.DestDesignTimeDocLib = docLib;
      }
      else
      {
        this._documentWizardDefinition.DesignTimeDocLib = docLib;
      }
    }

    internal K2Field GetContentType()
    {
      // The content type has one design-time value in the definition, shared by source and
      // destination pages.
      return SharePointValidation.GetSharePointContentType(this._k2TxtContentType, this._documentWizardDefinition.DesignTimeContentType);
    }

    /// <summary>
    /// Removes every optional control first so a change of action between activations leaves none
    /// behind, then adds those the current action uses: overwrite and part-of-process controls for
    /// upload, check-out for download, overwrite and metadata boxes for copy and move destinations
    /// (copy also gets process controls), and preserve metadata for update metadata.
    /// </summary>
    internal void InitCheckBoxControls()
    {
      if (grdMain.Children.Contains(this._chkFileOverwrite))
      {
        grdMain.Children.Remove(this._chkFileOverwrite);
      }
      if (grdMain.Children.Contains(this._chkPreserveMetadata))
      {
        grdMain.Children.Remove(this._chkPreserveMetadata);
      }
      if (grdMain.Children.Contains(this._chkIncludeVersionHistory))
      {
        grdMain.Children.Remove(this._chkIncludeVersionHistory);
      }
      if (grdMain.Children.Contains(this._chkProcessPart))
      {
        grdMain.Children.Remove(this._chkProcessPart);
      }
      if (grdMain.Children.Contains(this._lblProcessField))
      {
        grdMain.Children.Remove(this._lblProcessField);
      }
      if (grdMain.Children.Contains(this._k2TxtProcessField))
      {
        grdMain.Children.Remove(this._k2TxtProcessField);
      }
      if (grdMain.Children.Contains(this._btnProcessFieldCB))
      {
        grdMain.Children.Remove(this._btnProcessFieldCB);
      }
      if (grdMain.Children.Contains(this._btnNewProcessField))
      {
        grdMain.Children.Remove(this._btnNewProcessField);
      }
      if (grdMain.Children.Contains(this._chkCheckOut))
      {
        grdMain.Children.Remove(this._chkCheckOut);
      }
      if (grdMain.Children.Contains(this._chkCheckOut))
      {
        grdMain.Children.Remove(this._chkCheckOut);
      }
      switch (this._state)
      {
        default:
          break;
        case ActionTypes.Upload:
          if (!(this.grdMain.Children.Contains(_chkFileOverwrite)))
          {
            _chkFileOverwrite.Content = Documents.Resources.Resource.labelFileSystemOverwriteAddNewVersion;
            _chkFileOverwrite.Margin = new System.Windows.Thickness(6, 0, 0, 0);
            Grid.SetColumn(_chkFileOverwrite, 1);
            Grid.SetColumnSpan(_chkFileOverwrite, 4);
            Grid.SetRow(_chkFileOverwrite, 10);
            this.grdMain.Children.Add(_chkFileOverwrite);
          }

          if (!(this.grdMain.Children.Contains(_chkProcessPart)))
          {
            _chkProcessPart.Content = Documents.Resources.Resource.chkProcessPart;
            _chkProcessPart.Margin = new System.Windows.Thickness(6, 0, 0, 0);
            // Part-of-process starts ticked, which also enables the process field through its
            // Checked handler; PopulatePage later sets it from the item when one exists.
            _chkProcessPart.IsChecked = true;
            Grid.SetColumn(_chkProcessPart, 1);
            Grid.SetColumnSpan(_chkProcessPart, 5);
            Grid.SetRow(_chkProcessPart, 14);
            this.grdMain.Children.Add(_chkProcessPart);

            _lblProcessField.Content = Documents.Resources.Resource.lblProcessField;
            Grid.SetColumn(_lblProcessField, 0);
            Grid.SetRow(_lblProcessField, 16);
            this.grdMain.Children.Add(_lblProcessField);

            Grid.SetColumn(_k2TxtProcessField, 1);
            Grid.SetColumnSpan(_k2TxtProcessField, 2);
            Grid.SetRow(_k2TxtProcessField, 16);
            this.grdMain.Children.Add(_k2TxtProcessField);

            Grid.SetColumn(_btnProcessFieldCB, 4);
            Grid.SetRow(_btnProcessFieldCB, 16);
            this.grdMain.Children.Add(_btnProcessFieldCB);
            _btnProcessFieldCB.Style = (Style)this.FindResource("K2ContextBrowserButtonStyle");
            _k2TxtProcessField.ContextBrowserButton = _btnProcessFieldCB;

            _btnNewProcessField.Content = Documents.Resources.Resource.btnCreate;
            Grid.SetColumn(_btnNewProcessField, 6);
            Grid.SetRow(_btnNewProcessField, 16);
            this.grdMain.Children.Add(_btnNewProcessField);
          }
          break;
        case ActionTypes.Download:
          if (!(this.grdMain.Children.Contains(_chkCheckOut)))
          {
            _chkCheckOut.Content = Documents.Resources.Resource.chkDocCheckOut;
            _chkCheckOut.Margin = new System.Windows.Thickness(6, 0, 0, 0);
            Grid.SetColumn(_chkCheckOut, 1);
            Grid.SetColumnSpan(_chkCheckOut, 4);
            Grid.SetRow(_chkCheckOut, 10);
            this.grdMain.Children.Add(_chkCheckOut);
          }
          break;
        case ActionTypes.Copy:
          if (this._isDestinationPage)
          {
            // Event items whose CurrentVersion is below 2.0 get the preserve-metadata and
            // version-history rows collapsed to zero height; the check boxes are still added but
            // take no space. Example: CurrentVersion 1.5 compares below 2.0, so all four rows get
            // height 0.
            if (this.EventItem.CurrentVersion < new Version("2.0"))
            {
              this.rowPreserveVersionHistorySpace.Height = new System.Windows.GridLength(0);
              this.rowPreserveVersionHistory.Height = new System.Windows.GridLength(0);
              this.rowPerserveMetadataSpace.Height = new System.Windows.GridLength(0);
              this.rowPerserveMetadata.Height = new System.Windows.GridLength(0);
            }

            if (!(this.grdMain.Children.Contains(_chkFileOverwrite)))
            {
              _chkFileOverwrite.Content = Documents.Resources.Resource.labelFileSystemOverwriteAddNewVersion;
              _chkFileOverwrite.Margin = new System.Windows.Thickness(6, 0, 0, 0);
              Grid.SetColumn(_chkFileOverwrite, 1);
              Grid.SetColumnSpan(_chkFileOverwrite, 4);
              Grid.SetRow(_chkFileOverwrite, 10);
              this.grdMain.Children.Add(_chkFileOverwrite);
            }

            if (!(this.grdMain.Children.Contains(_chkPreserveMetadata)))
            {
              _chkPreserveMetadata.Content = Documents.Resources.Resource.labelPreserveMetadata;
              _chkPreserveMetadata.Margin = new System.Windows.Thickness(6, 0, 0, 0);
              Grid.SetColumn(_chkPreserveMetadata, 1);
              Grid.SetColumnSpan(_chkPreserveMetadata, 4);
              Grid.SetRow(_chkPreserveMetadata, 12);
              this.grdMain.Children.Add(_chkPreserveMetadata);
            }

            if (!(this.grdMain.Children.Contains(_chkIncludeVersionHistory)))
            {
              _chkIncludeVersionHistory.Content = Documents.Resources.Resource.labelIncludeVersionHistory;
              _chkIncludeVersionHistory.Margin = new System.Windows.Thickness(6, 0, 0, 0);
              // Version history sits one column further in than preserve metadata, in row 14 below
              // it.
              Grid.SetColumn(_chkIncludeVersionHistory, 2);
              Grid.SetColumnSpan(_chkIncludeVersionHistory, 3);
              Grid.SetRow(_chkIncludeVersionHistory, 14);
              this.grdMain.Children.Add(_chkIncludeVersionHistory);
            }

            if (!(this.grdMain.Children.Contains(_chkProcessPart)))
            {
              _chkProcessPart.Content = Documents.Resources.Resource.chkProcessPart;
              _chkProcessPart.Margin = new System.Windows.Thickness(6, 0, 0, 0);
              _chkProcessPart.IsChecked = true;
              Grid.SetColumn(_chkProcessPart, 1);
              Grid.SetColumnSpan(_chkProcessPart, 4);
              Grid.SetRow(_chkProcessPart, 16);
              this.grdMain.Children.Add(_chkProcessPart);

              _lblProcessField.Content = Documents.Resources.Resource.lblProcessField;
              Grid.SetColumn(_lblProcessField, 0);
              Grid.SetRow(_lblProcessField, 18);
              this.grdMain.Children.Add(_lblProcessField);

              Grid.SetColumn(_k2TxtProcessField, 1);
              Grid.SetColumnSpan(_k2TxtProcessField, 2);
              Grid.SetRow(_k2TxtProcessField, 18);
              this.grdMain.Children.Add(_k2TxtProcessField);

              Grid.SetColumn(_btnProcessFieldCB, 4);
              Grid.SetRow(_btnProcessFieldCB, 18);
              this.grdMain.Children.Add(_btnProcessFieldCB);
              _btnProcessFieldCB.Style = (Style)this.FindResource("K2ContextBrowserButtonStyle");
              _k2TxtProcessField.ContextBrowserButton = _btnProcessFieldCB;

              _btnNewProcessField.Content = Documents.Resources.Resource.btnCreate;
              Grid.SetColumn(_btnNewProcessField, 6);
              Grid.SetRow(_btnNewProcessField, 18);
              this.grdMain.Children.Add(_btnNewProcessField);
            }
          }
          break;
        case ActionTypes.Move:
          if (this._isDestinationPage)
          {
            if (this.EventItem.CurrentVersion < new Version("2.0"))
            {
              this.rowPreserveVersionHistorySpace.Height = new System.Windows.GridLength(0);
              this.rowPreserveVersionHistory.Height = new System.Windows.GridLength(0);
              this.rowPerserveMetadataSpace.Height = new System.Windows.GridLength(0);
              this.rowPerserveMetadata.Height = new System.Windows.GridLength(0);
            }

            if (!(this.grdMain.Children.Contains(_chkFileOverwrite)))
            {
              _chkFileOverwrite.Content = Documents.Resources.Resource.labelFileSystemOverwriteAddNewVersion;
              _chkFileOverwrite.Margin = new System.Windows.Thickness(6, 0, 0, 0);
              Grid.SetColumn(_chkFileOverwrite, 1);
              Grid.SetColumnSpan(_chkFileOverwrite, 4);
              Grid.SetRow(_chkFileOverwrite, 10);
              this.grdMain.Children.Add(_chkFileOverwrite);
            }

            if (!(this.grdMain.Children.Contains(_chkPreserveMetadata)))
            {
              _chkPreserveMetadata.Content = Documents.Resources.Resource.labelPreserveMetadata;
              _chkPreserveMetadata.Margin = new System.Windows.Thickness(6, 0, 0, 0);
              Grid.SetColumn(_chkPreserveMetadata, 1);
              Grid.SetColumnSpan(_chkPreserveMetadata, 4);
              Grid.SetRow(_chkPreserveMetadata, 12);
              this.grdMain.Children.Add(_chkPreserveMetadata);
            }

            if (!(this.grdMain.Children.Contains(_chkIncludeVersionHistory)))
            {
              _chkIncludeVersionHistory.Content = Documents.Resources.Resource.labelIncludeVersionHistory;
              _chkIncludeVersionHistory.Margin = new System.Windows.Thickness(6, 0, 0, 0);
              Grid.SetColumn(_chkIncludeVersionHistory, 2);
              Grid.SetColumnSpan(_chkIncludeVersionHistory, 3);
              Grid.SetRow(_chkIncludeVersionHistory, 14);
              this.grdMain.Children.Add(_chkIncludeVersionHistory);
            }
          }
          break;
        case ActionTypes.UpdateMetaData:
          if (!(this.grdMain.Children.Contains(_chkPreserveMetadata)))
          {
            // For items below version 2.0 the rowPerserveMetadataNotUpdated row is given zero
            // height.
            if (this.EventItem.CurrentVersion < new Version("2.0"))
            {
              this.rowPerserveMetadataNotUpdated.Height = new System.Windows.GridLength(0);
            }

            _chkPreserveMetadata.Content = Documents.Resources.Resource.labelPerserveMetadataNotUpdated;
            _chkPreserveMetadata.Margin = new System.Windows.Thickness(6, 0, 0, 0);
            Grid.SetColumn(_chkPreserveMetadata, 1);
            Grid.SetColumnSpan(_chkPreserveMetadata, 4);
            Grid.SetRow(_chkPreserveMetadata, 10);
            this.grdMain.Children.Add(_chkPreserveMetadata);
          }
          break;
      }
    }

    /// <summary>
    /// Sets title text, info text and help index from the action, then from sub action or page side
    /// where they differ. Upload and download set an index only for the FileSystem and K2Field sub
    /// actions, so other sub actions such as XmlAtt leave it unchanged; copy and move with the
    /// PartOfProcess sub action overwrite the index chosen for the page side.
    /// </summary>
    internal void SetBarDetails()
    {
      ActionTypes actionType = this._state;
      switch (actionType)
      {
        case ActionTypes.Upload:
          this.TitleBarContent = Documents.Resources.Resource.TitleBar_DocSettings_Upload;
          this.InfoBarContent = Documents.Resources.Resource.InfoBarDesc_DocSettings_Upload;
          if (_documentWizardDefinition.SubActionType.Equals(SubActionTypes.FileSystem))
          {
            this.PageHelpIndex = "16004";
          }
          else if (_documentWizardDefinition.SubActionType.Equals(SubActionTypes.K2Field))
          {
            this.PageHelpIndex = "16007";
          }
          break;
        case ActionTypes.Download:
          this.TitleBarContent = Documents.Resources.Resource.TitleBar_DocSettings_Download;
          this.InfoBarContent = Documents.Resources.Resource.InfoBarDesc_DocSettings_Download;
          if (_documentWizardDefinition.SubActionType.Equals(SubActionTypes.FileSystem))
          {
            this.PageHelpIndex = "16009";
          }
          else if (_documentWizardDefinition.SubActionType.Equals(SubActionTypes.K2Field))
          {
            this.PageHelpIndex = "16011";
          }
          break;
        case ActionTypes.Copy:
          if (this._isDestinationPage)
          {
            this.TitleBarContent = Documents.Resources.Resource.TitleBar_DocSettings_CopyDest;
            this.InfoBarContent = Documents.Resources.Resource.InfoBarDesc_DocSettings_CopyDest;
            this.PageHelpIndex = "16013";
          }
          else
          {
            this.TitleBarContent = Documents.Resources.Resource.TitleBar_DocSettings_CopySource;
            this.InfoBarContent = Documents.Resources.Resource.InfoBarDesc_DocSettings_CopySource;
            this.PageHelpIndex = "16014";
          }
          if (_documentWizardDefinition.SubActionType.Equals(SubActionTypes.PartOfProcess))
          {
            this.PageHelpIndex = "16016";
            break;
          }
          break;
        case ActionTypes.Move:
          if (this._isDestinationPage)
          {
            this.TitleBarContent = Documents.Resources.Resource.TitleBar_DocSettings_MoveDest;
            this.InfoBarContent = Documents.Resources.Resource.InfoBarDesc_DocSettings_MoveDest;
            this.PageHelpIndex = "16017";
          }
          else
          {
            this.TitleBarContent = Documents.Resources.Resource.TitleBar_DocSettings_MoveSource;
            this.InfoBarContent = Documents.Resources.Resource.InfoBarDesc_DocSettings_MoveSource;
            this.PageHelpIndex = "16018";
          }
          if (_documentWizardDefinition.SubActionType.Equals(SubActionTypes.PartOfProcess))
          {
            this.PageHelpIndex = "16023";
            break;
          }
          break;
        case ActionTypes.UpdateMetaData:
          this.TitleBarContent = Documents.Resources.Resource.TitleBar_DocSettings_UpdateMetaData;
          this.InfoBarContent = Documents.Resources.Resource.InfoBarDesc_DocSettings_UpdateMetaData;
          this.PageHelpIndex = "16024";
          break;
        case ActionTypes.LoadMetaData:
          this.TitleBarContent = Documents.Resources.Resource.TitleBar_DocSettings_LoadMetaData;
          this.InfoBarContent = Documents.Resources.Resource.InfoBarDesc_DocSettings_LoadMetaData;
          this.PageHelpIndex = "16028";
          break;
        case ActionTypes.CheckIn:
          this.TitleBarContent = Documents.Resources.Resource.TitleBar_DocSettings_CheckIn;
          this.InfoBarContent = Documents.Resources.Resource.InfoBarDesc_DocSettings_CheckIn;
          this.PageHelpIndex = "16030";
          break;
        case ActionTypes.CheckOut:
          this.TitleBarContent = Documents.Resources.Resource.TitleBar_DocSettings_CheckOut;
          this.InfoBarContent = Documents.Resources.Resource.InfoBarDesc_DocSettings_CheckOut;
          this.PageHelpIndex = "16034";
          break;
        case ActionTypes.UndoCheckOut:
          this.TitleBarContent = Documents.Resources.Resource.TitleBar_DocSettings_UndoCheckOut;
          this.InfoBarContent = Documents.Resources.Resource.InfoBarDesc_DocSettings_UndoCheckOut;
          this.PageHelpIndex = "16037";
          break;
        case ActionTypes.Delete:
          this.TitleBarContent = Documents.Resources.Resource.TitleBar_DocSettings_Delete;
          this.InfoBarContent = Documents.Resources.Resource.InfoBarDesc_DocSettings_Delete;
          this.PageHelpIndex = "16039";
          break;
      }
    }

    internal void SetDesignTimeEditValue()
    {
      // The link starts cleared and disabled and is enabled, underlined and made visible only when
      // a design-time site, library or content type is stored. It is never collapsed here;
      // InitControls collapses it on each activation, so a link shown earlier stays visible but
      // empty and disabled until then.
      lblSetupDesignTimeValues.Text = "";
      lblSetupDesignTimeValues.IsEnabled = false;
      if (!(GetDesignTimeSiteUrl()).DesignTimeValue.Equals("") || !(GetDesignTimeDocLib()).DesignTimeValue.Equals("") || !(_documentWizardDefinition.DesignTimeContentType).DesignTimeValue.Equals(""))
      {
        lblSetupDesignTimeValues.IsEnabled = true;
        lblSetupDesignTimeValues.TextDecorations = System.Windows.TextDecorations.Underline;
        lblSetupDesignTimeValues.Text = SPSharedResources.labelSetupDesignTimeValues;
        lblSetupDesignTimeValues.Visibility = System.Windows.Visibility.Visible;
      }
    }

    internal void CreateNewProcessField(K2Field value)
    {
      // Creates the XML field in the current process named by the dialog value's design-time text,
      // then points the process field box at it through a fresh XmlFieldPart looked up by that
      // name, which depends on CreateXMLField having added it first.
      DefaultField.CreateXMLField(_wizardData.CurrentProcess, value.DesignTimeValue, ItemTypes.Item);
      _tmpK2Field.Parts.Clear();
      _tmpK2Field.Parts.Add(new XmlFieldPart(this._wizardData.CurrentProcess.XmlFields[value.DesignTimeValue], ""));
      _k2TxtProcessField.K2Field = this._tmpK2Field.Clone<K2Field>();
    }

    internal void SetPageNavigation()
    {
      // Site, library and folder controls take the fixed indexes 1 to 9, and focus starts in the
      // site URL box with its text selected. Optional controls continue from 10 in layout order,
      // skipping any not present or not enabled. Example for upload with content types and the
      // process box ticked: content type 10, its browse button 11, file name 12, its context
      // button 13, overwrite 14, part-of-process 15, process field 16, create button 17.
      int tabIndex = 9;
      // First tab will be the SPSURL.Parts[0] K2Textbox
      this._k2TxtSharePointSiteUrl.Focus();
      this._k2TxtSharePointSiteUrl.SelectAll();
      this._k2TxtSharePointSiteUrl.TabIndex = 1;
      this._btnSharePointSiteUrlCB.TabIndex = 2;
      this.btnTestSiteURL.TabIndex = 3;
      this._k2TxtLibraryName.TabIndex = 4;
      this._btnLibraryNameCB.TabIndex = 5;
      this.btnGetLibrary.TabIndex = 6;
      this._k2TxtLibraryFolder.TabIndex = 7;
      this._btnLibraryFolderCB.TabIndex = 8;
      this.btnGetLibFolder.TabIndex = 9;

      if (grdMain.Children.Contains(_k2TxtContentType))
      {
        this._k2TxtContentType.TabIndex = ++tabIndex;
        this._btnGetContentType.TabIndex = ++tabIndex;
      }
      if (this._k2TxtFileName.IsEnabled)
      {
        this._k2TxtFileName.TabIndex = ++tabIndex;
        this._btnFileNameCB.TabIndex = ++tabIndex;
      }
      if (grdMain.Children.Contains(_chkFileOverwrite))
      {
        this._chkFileOverwrite.TabIndex = ++tabIndex;
      }
      if (grdMain.Children.Contains(_chkPreserveMetadata))
      {
        this._chkPreserveMetadata.TabIndex = ++tabIndex;
      }
      if (grdMain.Children.Contains(_chkIncludeVersionHistory))
      {
        this._chkIncludeVersionHistory.TabIndex = ++tabIndex;
      }
      if (grdMain.Children.Contains(_chkProcessPart))
      {
        this._chkProcessPart.TabIndex = ++tabIndex;
        if (this._k2TxtProcessField.IsEnabled)
        {
          this._k2TxtProcessField.TabIndex = ++tabIndex;
        }
        this._btnNewProcessField.TabIndex = ++tabIndex;
      }
    }

    /// <summary>
    /// Fills the boxes from the definition's current item, picking the item type by _state and sub
    /// action. When the site box is still empty afterwards and the matching collection has items,
    /// the location, and the content type where the action has one, is copied from the last item so
    /// a new entry starts where the previous one pointed. Each branch then decides whether the file
    /// name box is shown, enabled and required.
    /// </summary>
    internal void PopulatePage()
    {
      // User input is re-allowed at the start; the branches below turn it off again where the name
      // is derived rather than typed.
      this._k2TxtFileName.AllowUserInput = true;
      switch (this._state)
      {
        default:
          break;
        case ActionTypes.Upload:
          switch (this._documentWizardDefinition.SubActionType)
          {
            case SubActionTypes.FileSystem:
              this._currentUploadFileSystemItem = this._documentWizardDefinition.CurrentItem as UploadFileSystemItem;
              if (this._currentUploadFileSystemItem != null)
              {
                this._k2TxtSharePointSiteUrl.K2Field = this._currentUploadFileSystemItem.SPSUrl;
                this._k2TxtLibraryName.K2Field = this._currentUploadFileSystemItem.DocumentLibrary;
                this._k2TxtLibraryFolder.K2Field = this._currentUploadFileSystemItem.DocLibFolder;
                this._k2TxtContentType.K2Field = this._currentUploadFileSystemItem.ContentType;
                this._k2TxtFileName.K2Field = this._currentUploadFileSystemItem.DocumentName;
                this._chkFileOverwrite.IsChecked = this._currentUploadFileSystemItem.OverwriteDoc;
                this._chkProcessPart.IsChecked = this._currentUploadFileSystemItem.PartOfProcess;
                this._k2TxtProcessField.K2Field = this._currentUploadFileSystemItem.ProcessField;
              }

              if (this._k2TxtSharePointSiteUrl.IsEmpty)
              {
                if (!(EventItem.UploadFileSystemColl.Count.Equals(0)))
                {
                  // Count - 1 selects the newest item; with three items in the collection, index 2
                  // supplies the location.
                  this._k2TxtSharePointSiteUrl.K2Field = EventItem.UploadFileSystemColl[EventItem.UploadFileSystemColl.Count - 1].SPSUrl;
                  this._k2TxtLibraryName.K2Field = EventItem.UploadFileSystemColl[EventItem.UploadFileSystemColl.Count - 1].DocumentLibrary;
                  this._k2TxtLibraryFolder.K2Field = EventItem.UploadFileSystemColl[EventItem.UploadFileSystemColl.Count - 1].DocLibFolder;
                  this._k2TxtContentType.K2Field = EventItem.UploadFileSystemColl[EventItem.UploadFileSystemColl.Count - 1].ContentType;
                }
              }
              this._lblAvdFileName.Visibility = System.Windows.Visibility.Visible;
              this._k2TxtFileName.Visibility = System.Windows.Visibility.Visible;

              if (this._currentUploadFileSystemItem != null)
              {
                // A '*' in the upload file name makes the box show the FilenamesDerivedFromMask
                // text and become disabled and optional; otherwise a box that is empty or still
                // shows that text is seeded with the upload file name and made required.
                if (this._currentUploadFileSystemItem.UploadFileName.DesignTimeValue.Contains("*"))
                {
                  this._tmpK2Field.Parts.Clear();
                  this._tmpK2Field.Parts.Add(new ValueTypePart(Documents.Resources.Resource.FilenamesDerivedFromMask));
                  this._k2TxtFileName.K2Field = this._tmpK2Field.Clone<K2Field>();
                  this._k2TxtFileName.IsEnabled = false;
                  this._btnFileNameCB.IsEnabled = false;
                  this._k2TxtFileName.AllowUserInput = false;
                  this._k2TxtFileName.IsRequired = false;
                }
                else
                {
                  if (this._k2TxtFileName.DesignTimeValue.Equals(Documents.Resources.Resource.FilenamesDerivedFromMask) ||
                      this._k2TxtFileName.IsEmpty)
                  {
                    this._k2TxtFileName.K2Field = this._currentUploadFileSystemItem.UploadFileName;
                  }

                  this._k2TxtFileName.IsEnabled = true;
                  this._btnFileNameCB.IsEnabled = true;
                  this._k2TxtFileName.AllowUserInput = true;
                  this._k2TxtFileName.IsRequired = true;
                }
                this._lblAvdFileName.Visibility = System.Windows.Visibility.Visible;
                this._k2TxtFileName.Visibility = System.Windows.Visibility.Visible;
              }
              break;
            case SubActionTypes.K2Field:
              this._currentUploadK2FieldItem = this._documentWizardDefinition.CurrentItem as UploadK2FieldItem;
              if (this._currentUploadK2FieldItem != null)
              {
                this._k2TxtSharePointSiteUrl.K2Field = this._currentUploadK2FieldItem.SPSUrl;
                this._k2TxtLibraryName.K2Field = this._currentUploadK2FieldItem.DocumentLibrary;
                this._k2TxtLibraryFolder.K2Field = this._currentUploadK2FieldItem.DocLibFolder;
                this._k2TxtContentType.K2Field = this._currentUploadK2FieldItem.ContentType;
                this._k2TxtFileName.K2Field = this._currentUploadK2FieldItem.DocumentName;
                this._chkFileOverwrite.IsChecked = this._currentUploadK2FieldItem.OverwriteDoc;
                this._chkProcessPart.IsChecked = this._currentUploadK2FieldItem.PartOfProcess;
                this._k2TxtProcessField.K2Field = this._currentUploadK2FieldItem.ProcessField;
              }

              if (this._k2TxtSharePointSiteUrl.IsEmpty)
              {
                if (!(EventItem.UploadK2FieldColl.Count.Equals(0)))
                {
                  this._k2TxtSharePointSiteUrl.K2Field = EventItem.UploadK2FieldColl[EventItem.UploadK2FieldColl.Count - 1].SPSUrl;
                  this._k2TxtLibraryName.K2Field = EventItem.UploadK2FieldColl[EventItem.UploadK2FieldColl.Count - 1].DocumentLibrary;
                  this._k2TxtLibraryFolder.K2Field = EventItem.UploadK2FieldColl[EventItem.UploadK2FieldColl.Count - 1].DocLibFolder;
                  this._k2TxtContentType.K2Field = EventItem.UploadK2FieldColl[EventItem.UploadK2FieldColl.Count - 1].ContentType;
                }
              }

              // For a smart object upload field whose first part is a list, the name box shows the
              // FilenamesDerivedFromSONameList text and is disabled and optional.
              if (this._currentUploadK2FieldItem.IsSmartObjectFieldPart)
              {
                if (this._currentUploadK2FieldItem.UploadField.Parts.Count > 0 && (this._currentUploadK2FieldItem.UploadField.Parts[0] as SmartObjectFieldPart).IsList)
                {
                  this._tmpK2Field.Parts.Clear();
                  this._tmpK2Field.Parts.Add(new ValueTypePart(Documents.Resources.Resource.FilenamesDerivedFromSONameList));
                  this._k2TxtFileName.K2Field = this._tmpK2Field.Clone<K2Field>();
                  this._k2TxtFileName.IsEnabled = false;
                  this._btnFileNameCB.IsEnabled = false;
                  this._k2TxtFileName.AllowUserInput = false;
                  this._k2TxtFileName.IsRequired = false;
                }
                else
                {
                  if ((this._k2TxtFileName.IsEmpty) || this._k2TxtFileName.DesignTimeValue.Equals(Documents.Resources.Resource.FilenamesDerivedFromSONameList))
                  {
                    // Otherwise an empty or placeholder box gets a clone of the smart object part
                    // with its selection shifted: if exactly one return is selected, it is
                    // deselected and every other return sharing its first dot-separated segment is
                    // selected. Example: with "Doc.Content" selected among "Doc.Content",
                    // "Doc.Name" and "Info.Name", only "Doc.Name" ends up selected; the item's own
                    // upload field is untouched because a clone is edited.
                    SmartObjectFieldPart tmp = (this._currentUploadK2FieldItem.UploadField.Parts[0] as SmartObjectFieldPart).Clone<SmartObjectFieldPart>();
                    List<Return> uriReturn = tmp.GetSelectedReturn;
                    if (uriReturn.Count == 1)
                    {
                      string[] uriParts = uriReturn[0].Name.Split('.');
                      tmp.Properties.Returns[uriReturn[0].Name].IsSelected = false;
                      foreach (Return _return in tmp.Properties.Returns.Values)
                      {
                        string[] returnParts = _return.Name.Split('.');
                        if (returnParts[0] == uriParts[0] && returnParts[1] != uriParts[1])
                        {
                          _return.IsSelected = true;
                        }
                      }
                    }
                    this._tmpK2Field.Parts.Clear();
                    this._tmpK2Field.Parts.Add(tmp);
                    this._k2TxtFileName.K2Field = this._tmpK2Field.Clone<K2Field>();
                    this._k2TxtFileName.IsEnabled = true;
                    this._btnFileNameCB.IsEnabled = true;
                    this._k2TxtFileName.AllowUserInput = true;
                    this._k2TxtFileName.IsRequired = true;
                  }
                }
              }
              else
              {
                // Non-smart-object fields remove any placeholder text left from an earlier mode
                // and make the name typed and required.
                if (this._k2TxtFileName.DesignTimeValue.Equals(Documents.Resources.Resource.FilenamesDerivedFromIP) ||
                    this._k2TxtFileName.DesignTimeValue.Equals(Documents.Resources.Resource.FilenamesDerivedFromNameList) ||
                    this._k2TxtFileName.DesignTimeValue.Equals(Documents.Resources.Resource.FilenamesDerivedFromSONameList))
                {
                  this._k2TxtFileName.Clear();
                  this._k2TxtFileName.K2Field.Parts.Clear();
                }

                this._k2TxtFileName.IsEnabled = true;
                this._btnFileNameCB.IsEnabled = true;
                this._k2TxtFileName.AllowUserInput = true;
                this._k2TxtFileName.IsRequired = true;
              }
              this._lblAvdFileName.Visibility = System.Windows.Visibility.Visible;
              this._k2TxtFileName.Visibility = System.Windows.Visibility.Visible;
              break;
            case SubActionTypes.XmlAtt:
              this._currentUploadXmlAttItem = this._documentWizardDefinition.CurrentItem as UploadXmlAttItem;
              if (this._currentUploadXmlAttItem != null)
              {
                this._k2TxtSharePointSiteUrl.K2Field = this._currentUploadXmlAttItem.SPSUrl;
                this._k2TxtLibraryName.K2Field = this._currentUploadXmlAttItem.DocumentLibrary;
                this._k2TxtLibraryFolder.K2Field = this._currentUploadXmlAttItem.DocLibFolder;
                this._k2TxtFileName.K2Field = this._currentUploadXmlAttItem.DocumentName;
                this._k2TxtContentType.K2Field = this._currentUploadXmlAttItem.ContentType;
                this._chkFileOverwrite.IsChecked = this._currentUploadXmlAttItem.OverwriteDoc;
                this._chkProcessPart.IsChecked = this._currentUploadXmlAttItem.PartOfProcess;
                // The process field is loaded only when the item is part of the process, so an
                // unticked item leaves the box as InitControls reset it.
                if (this._chkProcessPart.IsChecked.Value)
                {
                  this._k2TxtProcessField.K2Field = this._currentUploadXmlAttItem.ProcessField;
                }
              }

              if (this._k2TxtSharePointSiteUrl.IsEmpty)
              {
                if (!(EventItem.UploadXmlAttColl.Count.Equals(0)))
                {
                  this._k2TxtSharePointSiteUrl.K2Field = EventItem.UploadXmlAttColl[EventItem.UploadXmlAttColl.Count - 1].SPSUrl;
                  this._k2TxtLibraryName.K2Field = EventItem.UploadXmlAttColl[EventItem.UploadXmlAttColl.Count - 1].DocumentLibrary;
                  this._k2TxtLibraryFolder.K2Field = EventItem.UploadXmlAttColl[EventItem.UploadXmlAttColl.Count - 1].DocLibFolder;
                  this._k2TxtContentType.K2Field = EventItem.UploadXmlAttColl[EventItem.UploadXmlAttColl.Count - 1].ContentType;
                }
              }

              if (this._currentUploadXmlAttItem != null)
              {
                // A non-empty NameListField wins, then an IsXmlNodeIPAttachment item that is not a
                // picture attachment; both show fixed text and disable the box. Any other
                // attachment clears those texts and makes the name required.
                if (this._currentUploadXmlAttItem.NameListField.Parts.Count > 0)
                {
                  this._tmpK2Field.Parts.Clear();
                  this._tmpK2Field.Parts.Add(new ValueTypePart(Documents.Resources.Resource.FilenamesDerivedFromNameList));
                  this._k2TxtFileName.K2Field = this._tmpK2Field.Clone<K2Field>();
                  this._k2TxtFileName.IsEnabled = false;
                  this._btnFileNameCB.IsEnabled = false;
                  this._k2TxtFileName.AllowUserInput = false;
                  this._k2TxtFileName.IsRequired = false;
                }
                else if (this._currentUploadXmlAttItem.IsXmlNodeIPAttachment && !this._currentUploadXmlAttItem.IsPictureAttachment)
                {
                  this._tmpK2Field.Parts.Clear();
                  this._tmpK2Field.Parts.Add(new ValueTypePart(Documents.Resources.Resource.FilenamesDerivedFromIP));
                  this._k2TxtFileName.K2Field = this._tmpK2Field.Clone<K2Field>();
                  this._k2TxtFileName.IsEnabled = false;
                  this._btnFileNameCB.IsEnabled = false;
                  this._k2TxtFileName.AllowUserInput = false;
                  this._k2TxtFileName.IsRequired = false;
                }
                else
                {
                  if (this._k2TxtFileName.DesignTimeValue.Equals(Documents.Resources.Resource.FilenamesDerivedFromIP) ||
                      this._k2TxtFileName.DesignTimeValue.Equals(Documents.Resources.Resource.FilenamesDerivedFromNameList))
                  {
                    this._k2TxtFileName.Clear();
                    this._k2TxtFileName.K2Field.Parts.Clear();
                  }

                  this._k2TxtFileName.IsEnabled = true;
                  this._btnFileNameCB.IsEnabled = true;
                  this._k2TxtFileName.AllowUserInput = true;
                  this._k2TxtFileName.IsRequired = true;
                }
                this._lblAvdFileName.Visibility = System.Windows.Visibility.Visible;
                this._k2TxtFileName.Visibility = System.Windows.Visibility.Visible;
              }
              break;
          }
          break;
        case ActionTypes.Download:
          switch (this._documentWizardDefinition.SubActionType)
          {
            case SubActionTypes.FileSystem:
              this._currentDownloadFileSystemItem = this._documentWizardDefinition.CurrentItem as DownloadFileSystemItem;
              if (this._currentDownloadFileSystemItem != null)
              {
                this._k2TxtSharePointSiteUrl.K2Field = this._currentDownloadFileSystemItem.SPSUrl;
                this._k2TxtLibraryName.K2Field = this._currentDownloadFileSystemItem.DocumentLibrary;
                this._k2TxtLibraryFolder.K2Field = this._currentDownloadFileSystemItem.DocLibFolder;
                this._k2TxtFileName.K2Field = this._currentDownloadFileSystemItem.DocumentName;
                this._chkCheckOut.IsChecked = this._currentDownloadFileSystemItem.CheckOutDoc;
              }

              // The download fallback copies no content type because download items have none.
              if (this._k2TxtSharePointSiteUrl.IsEmpty)
              {
                if (!(EventItem.DownloadFileSystemColl.Count.Equals(0)))
                {
                  this._k2TxtSharePointSiteUrl.K2Field = EventItem.DownloadFileSystemColl[EventItem.DownloadFileSystemColl.Count - 1].SPSUrl;
                  this._k2TxtLibraryName.K2Field = EventItem.DownloadFileSystemColl[EventItem.DownloadFileSystemColl.Count - 1].DocumentLibrary;
                  this._k2TxtLibraryFolder.K2Field = EventItem.DownloadFileSystemColl[EventItem.DownloadFileSystemColl.Count - 1].DocLibFolder;
                }
              }
              this._lblAvdFileName.Visibility = System.Windows.Visibility.Visible;
              this._k2TxtFileName.Visibility = System.Windows.Visibility.Visible;
              // Download names are always typed by the user, so the box and its context button are
              // enabled regardless of sub action.
              this._k2TxtFileName.IsEnabled = true;
              this._btnFileNameCB.IsEnabled = true;
              break;
            case SubActionTypes.K2Field:
              this._currentDownloadK2FieldItem = this._documentWizardDefinition.CurrentItem as DownloadK2FieldItem;
              if (this._currentDownloadK2FieldItem != null)
              {
                this._k2TxtSharePointSiteUrl.K2Field = this._currentDownloadK2FieldItem.SPSUrl;
                this._k2TxtLibraryName.K2Field = this._currentDownloadK2FieldItem.DocumentLibrary;
                this._k2TxtLibraryFolder.K2Field = this._currentDownloadK2FieldItem.DocLibFolder;
                this._k2TxtFileName.K2Field = this._currentDownloadK2FieldItem.DocumentName;
                this._chkCheckOut.IsChecked = this._currentDownloadK2FieldItem.CheckOutDoc;
              }

              if (this._k2TxtSharePointSiteUrl.IsEmpty)
              {
                if (!(EventItem.DownloadK2FieldColl.Count.Equals(0)))
                {
                  this._k2TxtSharePointSiteUrl.K2Field = EventItem.DownloadK2FieldColl[EventItem.DownloadK2FieldColl.Count - 1].SPSUrl;
                  this._k2TxtLibraryName.K2Field = EventItem.DownloadK2FieldColl[EventItem.DownloadK2FieldColl.Count - 1].DocumentLibrary;
                  this._k2TxtLibraryFolder.K2Field = EventItem.DownloadK2FieldColl[EventItem.DownloadK2FieldColl.Count - 1].DocLibFolder;
                }
              }
              this._lblAvdFileName.Visibility = System.Windows.Visibility.Visible;
              this._k2TxtFileName.Visibility = System.Windows.Visibility.Visible;
              this._k2TxtFileName.IsEnabled = true;
              this._btnFileNameCB.IsEnabled = true;
              break;
            case SubActionTypes.XmlAtt:
              this._currentDownloadXmlAttItem = this._documentWizardDefinition.CurrentItem as DownloadXmlAttItem;
              if (this._currentDownloadXmlAttItem != null)
              {
                this._k2TxtSharePointSiteUrl.K2Field = this._currentDownloadXmlAttItem.SPSUrl;
                this._k2TxtLibraryName.K2Field = this._currentDownloadXmlAttItem.DocumentLibrary;
                this._k2TxtLibraryFolder.K2Field = this._currentDownloadXmlAttItem.DocLibFolder;
                this._k2TxtFileName.K2Field = this._currentDownloadXmlAttItem.DocumentName;
                this._chkCheckOut.IsChecked = this._currentDownloadXmlAttItem.CheckOutDoc;
              }

              if (this._k2TxtSharePointSiteUrl.IsEmpty)
              {
                if (!(EventItem.DownloadXmlAttColl.Count.Equals(0)))
                {
                  this._k2TxtSharePointSiteUrl.K2Field = EventItem.DownloadXmlAttColl[EventItem.DownloadXmlAttColl.Count - 1].SPSUrl;
                  this._k2TxtLibraryName.K2Field = EventItem.DownloadXmlAttColl[EventItem.DownloadXmlAttColl.Count - 1].DocumentLibrary;
                  this._k2TxtLibraryFolder.K2Field = EventItem.DownloadXmlAttColl[EventItem.DownloadXmlAttColl.Count - 1].DocLibFolder;
                }
              }
              this._lblAvdFileName.Visibility = System.Windows.Visibility.Visible;
              this._k2TxtFileName.Visibility = System.Windows.Visibility.Visible;
              this._k2TxtFileName.IsEnabled = true;
              this._btnFileNameCB.IsEnabled = true;
              break;
          }
          break;
        case ActionTypes.Copy:
          this._currentCopyItem = this._documentWizardDefinition.CurrentItem as CopyItem;
          // Destination loads the Target* values and options; for a new item only the target site
          // is copied from the last copy item. The file name box is collapsed and disabled, which
          // makes IsValidFilename skip it and SetPageNavigation leave it out of the tab order.
          if (this._isDestinationPage)
          {
            if (this._currentCopyItem != null)
            {
              this._k2TxtSharePointSiteUrl.K2Field = this._currentCopyItem.TargetSiteUrl;
              this._k2TxtLibraryName.K2Field = this._currentCopyItem.TargetDocLibName;
              this._k2TxtLibraryFolder.K2Field = this._currentCopyItem.TargetDocLibFolder;
              this._chkFileOverwrite.IsChecked = this._currentCopyItem.OverwriteDoc;
              this._chkPreserveMetadata.IsChecked = this._currentCopyItem.PreserveMetadata;
              this._chkIncludeVersionHistory.IsChecked = this._currentCopyItem.IncludeVersionHistory;
              this._chkProcessPart.IsChecked = this._currentCopyItem.TargetPartOfProcess;
              this._k2TxtProcessField.K2Field = this._currentCopyItem.TargetProcessField;
            }

            if (this._k2TxtSharePointSiteUrl.IsEmpty)
            {
              if (!(EventItem.CopyColl.Count.Equals(0)))
              {
                this._k2TxtSharePointSiteUrl.K2Field = EventItem.CopyColl[EventItem.CopyColl.Count - 1].TargetSiteUrl;
              }
            }

            this._lblAvdFileName.Visibility = System.Windows.Visibility.Collapsed;
            this._k2TxtFileName.IsEnabled = false;
            this._btnFileNameCB.IsEnabled = false;
            this._k2TxtFileName.Visibility = System.Windows.Visibility.Collapsed;
          }
          else
          {
            // The source side loads and falls back to the source location and document name, and
            // keeps the file name box enabled.
            if (this._currentCopyItem != null)
            {
              this._k2TxtSharePointSiteUrl.K2Field = this._currentCopyItem.SPSUrl;
              this._k2TxtLibraryName.K2Field = this._currentCopyItem.DocumentLibrary;
              this._k2TxtLibraryFolder.K2Field = this._currentCopyItem.DocLibFolder;
              this._k2TxtFileName.K2Field = this._currentCopyItem.DocumentName;
            }

            if (this._k2TxtSharePointSiteUrl.IsEmpty)
            {
              if (!(EventItem.CopyColl.Count.Equals(0)))
              {
                this._k2TxtSharePointSiteUrl.K2Field = EventItem.CopyColl[EventItem.CopyColl.Count - 1].SPSUrl;
                this._k2TxtLibraryName.K2Field = EventItem.CopyColl[EventItem.CopyColl.Count - 1].DocumentLibrary;
                this._k2TxtLibraryFolder.K2Field = EventItem.CopyColl[EventItem.CopyColl.Count - 1].DocLibFolder;
              }
            }
            this._k2TxtFileName.IsEnabled = true;
            this._btnFileNameCB.IsEnabled = true;
          }
          break;
        case ActionTypes.Move:
          this._currentMoveItem = this._documentWizardDefinition.CurrentItem as MoveItem;
          // Move follows the same split as copy, without the process field on the destination
          // side.
          if (this._isDestinationPage)
          {
            if (this._currentMoveItem != null)
            {
              this._k2TxtSharePointSiteUrl.K2Field = this._currentMoveItem.TargetSiteUrl;
              this._k2TxtLibraryName.K2Field = this._currentMoveItem.TargetDocLibName;
              this._k2TxtLibraryFolder.K2Field = this._currentMoveItem.TargetDocLibFolder;
              this._chkFileOverwrite.IsChecked = this._currentMoveItem.OverwriteDoc;
              this._chkPreserveMetadata.IsChecked = this._currentMoveItem.PreserveMetadata;
              this._chkIncludeVersionHistory.IsChecked = this._currentMoveItem.IncludeVersionHistory;
            }

            if (this._k2TxtSharePointSiteUrl.IsEmpty)
            {
              if (!(EventItem.MoveColl.Count.Equals(0)))
              {
                this._k2TxtSharePointSiteUrl.K2Field = EventItem.MoveColl[EventItem.MoveColl.Count - 1].TargetSiteUrl;
              }
            }

            this._lblAvdFileName.Visibility = System.Windows.Visibility.Collapsed;
            this._k2TxtFileName.IsEnabled = false;
            this._btnFileNameCB.IsEnabled = false;
            this._k2TxtFileName.Visibility = System.Windows.Visibility.Collapsed;
          }
          else
          {
            if (this._currentMoveItem != null)
            {
              this._k2TxtSharePointSiteUrl.K2Field = this._currentMoveItem.SPSUrl;
              this._k2TxtLibraryName.K2Field = this._currentMoveItem.DocumentLibrary;
              this._k2TxtLibraryFolder.K2Field = this._currentMoveItem.DocLibFolder;
              this._k2TxtFileName.K2Field = this._currentMoveItem.DocumentName;
            }

            if (this._k2TxtSharePointSiteUrl.IsEmpty)
            {
              if (!(EventItem.MoveColl.Count.Equals(0)))
              {
                this._k2TxtSharePointSiteUrl.K2Field = EventItem.MoveColl[EventItem.MoveColl.Count - 1].SPSUrl;
                this._k2TxtLibraryName.K2Field = EventItem.MoveColl[EventItem.MoveColl.Count - 1].DocumentLibrary;
                this._k2TxtLibraryFolder.K2Field = EventItem.MoveColl[EventItem.MoveColl.Count - 1].DocLibFolder;
              }
            }
            this._k2TxtFileName.IsEnabled = true;
            this._btnFileNameCB.IsEnabled = true;
          }
          break;
        case ActionTypes.UpdateMetaData:
          this._currentUpdateMetaDataItem = this._documentWizardDefinition.CurrentItem as UpdateMetaDataItem;
          if (this._currentUpdateMetaDataItem != null)
          {
            this._k2TxtSharePointSiteUrl.K2Field = this._currentUpdateMetaDataItem.SPSUrl;
            this._k2TxtLibraryName.K2Field = this._currentUpdateMetaDataItem.DocumentLibrary;
            this._k2TxtLibraryFolder.K2Field = this._currentUpdateMetaDataItem.DocLibFolder;
            this._k2TxtContentType.K2Field = this._currentUpdateMetaDataItem.ContentType;
            this._k2TxtFileName.K2Field = this._currentUpdateMetaDataItem.DocumentName;
            this._chkPreserveMetadata.IsChecked = this._currentUpdateMetaDataItem.PreserveMetadata;
          }

          // Update and load metadata fall back to the last item's content type as well as its
          // location.
          if (this._k2TxtSharePointSiteUrl.IsEmpty)
          {
            if (!(EventItem.UpdateMetaDataColl.Count.Equals(0)))
            {
              this._k2TxtSharePointSiteUrl.K2Field = EventItem.UpdateMetaDataColl[EventItem.UpdateMetaDataColl.Count - 1].SPSUrl;
              this._k2TxtLibraryName.K2Field = EventItem.UpdateMetaDataColl[EventItem.UpdateMetaDataColl.Count - 1].DocumentLibrary;
              this._k2TxtLibraryFolder.K2Field = EventItem.UpdateMetaDataColl[EventItem.UpdateMetaDataColl.Count - 1].DocLibFolder;
              this._k2TxtContentType.K2Field = EventItem.UpdateMetaDataColl[EventItem.UpdateMetaDataColl.Count - 1].ContentType;
            }
          }
          this._lblAvdFileName.Visibility = System.Windows.Visibility.Visible;
          this._k2TxtFileName.Visibility = System.Windows.Visibility.Visible;
          this._k2TxtFileName.IsEnabled = true;
          this._btnFileNameCB.IsEnabled = true;
          break;
        case ActionTypes.LoadMetaData:
          this._currentLoadMetaDataItem = this._documentWizardDefinition.CurrentItem as LoadMetaDataItem;
          if (this._currentLoadMetaDataItem != null)
          {
            this._k2TxtSharePointSiteUrl.K2Field = this._currentLoadMetaDataItem.SPSUrl;
            this._k2TxtLibraryName.K2Field = this._currentLoadMetaDataItem.DocumentLibrary;
            this._k2TxtLibraryFolder.K2Field = this._currentLoadMetaDataItem.DocLibFolder;
            this._k2TxtContentType.K2Field = this._currentLoadMetaDataItem.ContentType;
            this._k2TxtFileName.K2Field = this._currentLoadMetaDataItem.DocumentName;
          }

          if (this._k2TxtSharePointSiteUrl.IsEmpty)
          {
            if (!(EventItem.LoadMetaDataColl.Count.Equals(0)))
            {
              this._k2TxtSharePointSiteUrl.K2Field = EventItem.LoadMetaDataColl[EventItem.LoadMetaDataColl.Count - 1].SPSUrl;
              this._k2TxtLibraryName.K2Field = EventItem.LoadMetaDataColl[EventItem.LoadMetaDataColl.Count - 1].DocumentLibrary;
              this._k2TxtLibraryFolder.K2Field = EventItem.LoadMetaDataColl[EventItem.LoadMetaDataColl.Count - 1].DocLibFolder;
              this._k2TxtContentType.K2Field = EventItem.LoadMetaDataColl[EventItem.LoadMetaDataColl.Count - 1].ContentType;
            }
          }
          this._lblAvdFileName.Visibility = System.Windows.Visibility.Visible;
          this._k2TxtFileName.Visibility = System.Windows.Visibility.Visible;
          this._k2TxtFileName.IsEnabled = true;
          this._btnFileNameCB.IsEnabled = true;
          break;
        case ActionTypes.CheckIn:
          this._currentCheckInItem = this._documentWizardDefinition.CurrentItem as CheckInItem;
          if (this._currentCheckInItem != null)
          {
            this._k2TxtSharePointSiteUrl.K2Field = this._currentCheckInItem.SPSUrl;
            this._k2TxtLibraryName.K2Field = this._currentCheckInItem.DocumentLibrary;
            this._k2TxtLibraryFolder.K2Field = this._currentCheckInItem.DocLibFolder;
            this._k2TxtFileName.K2Field = this._currentCheckInItem.DocumentName;
          }

          if (this._k2TxtSharePointSiteUrl.IsEmpty)
          {
            if (!(EventItem.CheckInColl.Count.Equals(0)))
            {
              this._k2TxtSharePointSiteUrl.K2Field = EventItem.CheckInColl[EventItem.CheckInColl.Count - 1].SPSUrl;
              this._k2TxtLibraryName.K2Field = EventItem.CheckInColl[EventItem.CheckInColl.Count - 1].DocumentLibrary;
              this._k2TxtLibraryFolder.K2Field = EventItem.CheckInColl[EventItem.CheckInColl.Count - 1].DocLibFolder;
            }
          }
          this._lblAvdFileName.Visibility = System.Windows.Visibility.Visible;
          this._k2TxtFileName.Visibility = System.Windows.Visibility.Visible;
          this._k2TxtFileName.IsEnabled = true;
          this._btnFileNameCB.IsEnabled = true;
          break;
        case ActionTypes.CheckOut:
          this._currentCheckOutItem = this._documentWizardDefinition.CurrentItem as CheckOutItem;
          if (this._currentCheckOutItem != null)
          {
            this._k2TxtSharePointSiteUrl.K2Field = this._currentCheckOutItem.SPSUrl;
            this._k2TxtLibraryName.K2Field = this._currentCheckOutItem.DocumentLibrary;
            this._k2TxtLibraryFolder.K2Field = this._currentCheckOutItem.DocLibFolder;
            this._k2TxtFileName.K2Field = this._currentCheckOutItem.DocumentName;
          }

          if (this._k2TxtSharePointSiteUrl.IsEmpty)
          {
            if (!(EventItem.CheckOutColl.Count.Equals(0)))
            {
              this._k2TxtSharePointSiteUrl.K2Field = EventItem.CheckOutColl[EventItem.CheckOutColl.Count - 1].SPSUrl;
              this._k2TxtLibraryName.K2Field = EventItem.CheckOutColl[EventItem.CheckOutColl.Count - 1].DocumentLibrary;
              this._k2TxtLibraryFolder.K2Field = EventItem.CheckOutColl[EventItem.CheckOutColl.Count - 1].DocLibFolder;
            }
          }
          this._lblAvdFileName.Visibility = System.Windows.Visibility.Visible;
          this._k2TxtFileName.Visibility = System.Windows.Visibility.Visible;
          this._k2TxtFileName.IsEnabled = true;
          this._btnFileNameCB.IsEnabled = true;
          break;
        case ActionTypes.UndoCheckOut:
          this._currentUndoCheckOutItem = this._documentWizardDefinition.CurrentItem as UndoCheckOutItem;
          if (this._currentUndoCheckOutItem != null)
          {
            this._k2TxtSharePointSiteUrl.K2Field = this._currentUndoCheckOutItem.SPSUrl;
            this._k2TxtLibraryName.K2Field = this._currentUndoCheckOutItem.DocumentLibrary;
            this._k2TxtLibraryFolder.K2Field = this._currentUndoCheckOutItem.DocLibFolder;
            this._k2TxtFileName.K2Field = this._currentUndoCheckOutItem.DocumentName;
          }

          if (this._k2TxtSharePointSiteUrl.IsEmpty)
          {
            if (!(EventItem.UndoCheckOutColl.Count.Equals(0)))
            {
              this._k2TxtSharePointSiteUrl.K2Field = EventItem.UndoCheckOutColl[EventItem.UndoCheckOutColl.Count - 1].SPSUrl;
              this._k2TxtLibraryName.K2Field = EventItem.UndoCheckOutColl[EventItem.UndoCheckOutColl.Count - 1].DocumentLibrary;
              this._k2TxtLibraryFolder.K2Field = EventItem.UndoCheckOutColl[EventItem.UndoCheckOutColl.Count - 1].DocLibFolder;
            }
          }
          this._lblAvdFileName.Visibility = System.Windows.Visibility.Visible;
          this._k2TxtFileName.Visibility = System.Windows.Visibility.Visible;
          this._k2TxtFileName.IsEnabled = true;
          this._btnFileNameCB.IsEnabled = true;
          break;
        case ActionTypes.Delete:
          this._currentDeletionItem = this._documentWizardDefinition.CurrentItem as DeletionItem;
          if (this._currentDeletionItem != null)
          {
            this._k2TxtSharePointSiteUrl.K2Field = this._currentDeletionItem.SPSUrl;
            this._k2TxtLibraryName.K2Field = this._currentDeletionItem.DocumentLibrary;
            this._k2TxtLibraryFolder.K2Field = this._currentDeletionItem.DocLibFolder;
            this._k2TxtFileName.K2Field = this._currentDeletionItem.DocumentName;
          }

          if (this._k2TxtSharePointSiteUrl.IsEmpty)
          {
            if (!(EventItem.DeletionColl.Count.Equals(0)))
            {
              this._k2TxtSharePointSiteUrl.K2Field = EventItem.DeletionColl[EventItem.DeletionColl.Count - 1].SPSUrl;
              this._k2TxtLibraryName.K2Field = EventItem.DeletionColl[EventItem.DeletionColl.Count - 1].DocumentLibrary;
              this._k2TxtLibraryFolder.K2Field = EventItem.DeletionColl[EventItem.DeletionColl.Count - 1].DocLibFolder;
            }
          }
          this._lblAvdFileName.Visibility = System.Windows.Visibility.Visible;
          this._k2TxtFileName.Visibility = System.Windows.Visibility.Visible;
          this._k2TxtFileName.IsEnabled = true;
          this._btnFileNameCB.IsEnabled = true;
          break;
      }
    }

    internal bool IsValidSite(bool isRequired)
    {
      // Checks the site box against the stored design-time site URL; SharePointValidation may
      // change the working copy by ref, and it is stored back only when the result is Ok. Any
      // other result shows the validator's message on the site box and marks the site invalid.
      this._tmpDesignSiteURL = this.GetDesignTimeSiteUrl();

      string tmpSiteURL = StandardValidation.GetFormattedUri(this._k2TxtSharePointSiteUrl, out this._errorMessage);

      if (!SharePointValidation.EvaluateDesignTimeSharePointSite(this._k2TxtSharePointSiteUrl, ref this._tmpDesignSiteURL, isRequired).Equals(ModalWindowButtonTypes.Ok))
      {
        ShowK2Error(this._k2TxtSharePointSiteUrl, SharePointValidation.ErrorMessage);
        this._validSiteURL = false;
        return false;
      }

      this.SetDesignTimeSiteUrl(this._tmpDesignSiteURL);
      return true;
    }

    internal bool IsValidList(bool isRequired)
    {
      this._tmpDesignSiteURL = this.GetDesignTimeSiteUrl();
      this._tmpDesignDocLib = this.GetDesignTimeDocLib();

      // Resolves site and library together. A non-Ok result with errors shows each on the site or
      // library box by its type and returns false; a non-Ok result with an empty error list falls
      // through and is treated like Ok, storing the working copies.
      if (!(SharePointValidation.EvaluateDesignTimeSharePointList(this._k2TxtSharePointSiteUrl, ref this._tmpDesignSiteURL, this._k2TxtLibraryName, ref this._tmpDesignDocLib, isRequired, BrowserType.DocumentLibraries, out this._evalErrorArray).Equals(ModalWindowButtonTypes.Ok)))
      {
        if (!(this._evalErrorArray.Count.Equals(0)))
        {
          foreach (SharePointValidation.SharePointEvaluationError sharePointEvaluationError in this._evalErrorArray)
          {
            switch (sharePointEvaluationError.SharePointErrorType)
            {
              case SharePointValidation.eSharePointErrorType.SharePointSite:
                ShowK2Error(this._k2TxtSharePointSiteUrl, sharePointEvaluationError.ErrorMessage);
                this._validSiteURL = false;
                break;
              case SharePointValidation.eSharePointErrorType.SharePointList:
                ShowK2Error(this._k2TxtLibraryName, sharePointEvaluationError.ErrorMessage);
                this._validList = false;
                break;
            }
          }
          return false;
        }
      }
      this.SetDesignTimeSiteUrl(this._tmpDesignSiteURL);
      this.SetDesignTimeDocLib(this._tmpDesignDocLib);
      return true;
    }

    internal bool IsValidListFolder(bool isRequired)
    {
      this._tmpDesignSiteURL = this.GetDesignTimeSiteUrl();
      this._tmpDesignDocLib = this.GetDesignTimeDocLib();
      this._tmpDesignFolder = this._documentWizardDefinition.DesignTimeDocLibFolder;

      // Uses the same list evaluation as IsValidList but also routes folder errors to the folder
      // box; on success it stores site and library and writes DesignTimeDocLibFolder back from the
      // working copy taken at the start.
      if (!(SharePointValidation.EvaluateDesignTimeSharePointList(this._k2TxtSharePointSiteUrl, ref this._tmpDesignSiteURL, this._k2TxtLibraryName, ref this._tmpDesignDocLib, isRequired, BrowserType.DocumentLibraries, out this._evalErrorArray).Equals(ModalWindowButtonTypes.Ok)))
      {
        if (!(this._evalErrorArray.Count.Equals(0)))
        {
          foreach (SharePointValidation.SharePointEvaluationError sharePointEvaluationError in this._evalErrorArray)
          {
            switch (sharePointEvaluationError.SharePointErrorType)
            {
              case SharePointValidation.eSharePointErrorType.SharePointSite:
                ShowK2Error(this._k2TxtSharePointSiteUrl, sharePointEvaluationError.ErrorMessage);
                this._validSiteURL = false;
                break;
              case SharePointValidation.eSharePointErrorType.SharePointList:
                ShowK2Error(this._k2TxtLibraryName, sharePointEvaluationError.ErrorMessage);
                this._validList = false;
                break;
              case SharePointValidation.eSharePointErrorType.SharePointFolder:
                ShowK2Error(this._k2TxtLibraryFolder, sharePointEvaluationError.ErrorMessage);
                this._validListFolder = false;
                break;
            }
          }
          return false;
        }
      }
      this.SetDesignTimeSiteUrl(this._tmpDesignSiteURL);
      this.SetDesignTimeDocLib(this._tmpDesignDocLib);
      this._documentWizardDefinition.DesignTimeDocLibFolder = this._tmpDesignFolder;
      return true;
    }

    internal bool IsValidContentType(bool isRequired)
    {
      // Reads the non-destination design-time fields directly rather than through the Dest-aware
      // getters, and on success writes all four back to those same fields.
      this._tmpDesignSiteURL = this._documentWizardDefinition.DesignTimeSiteURL;
      this._tmpDesignDocLib = this._documentWizardDefinition.DesignTimeDocLib;
      this._tmpDesignFolder = this._documentWizardDefinition.DesignTimeDocLibFolder;
      this._tmpDesignCType = this._documentWizardDefinition.DesignTimeContentType;

      if (!(SharePointValidation.EvaluateDesignTimeSharePointContentType(this._k2TxtSharePointSiteUrl, ref this._tmpDesignSiteURL, this._k2TxtLibraryName, ref this._tmpDesignDocLib, this._k2TxtContentType, ref this._tmpDesignCType, isRequired, false, BrowserType.DocumentLibraries, out this._evalErrorArray).Equals(ModalWindowButtonTypes.Ok)))
      {
        if (!(this._evalErrorArray.Count.Equals(0)))
        {
          foreach (SharePointValidation.SharePointEvaluationError sharePointEvaluationError in this._evalErrorArray)
          {
            switch (sharePointEvaluationError.SharePointErrorType)
            {
              case SharePointValidation.eSharePointErrorType.SharePointSite:
                ShowK2Error(this._k2TxtSharePointSiteUrl, sharePointEvaluationError.ErrorMessage);
                this._validSiteURL = false;
                break;
              case SharePointValidation.eSharePointErrorType.SharePointList:
                ShowK2Error(this._k2TxtLibraryName, sharePointEvaluationError.ErrorMessage);
                this._validList = false;
                break;
              case SharePointValidation.eSharePointErrorType.SharePointContentType:
                ShowK2Error(this._k2TxtContentType, sharePointEvaluationError.ErrorMessage);
                this._validCType = false;
                break;
            }
          }
          return false;
        }
      }
      this._documentWizardDefinition.DesignTimeSiteURL = this._tmpDesignSiteURL;
      this._documentWizardDefinition.DesignTimeDocLib = this._tmpDesignDocLib;
      this._documentWizardDefinition.DesignTimeDocLibFolder = this._tmpDesignFolder;
      this._documentWizardDefinition.DesignTimeContentType = this._tmpDesignCType;
      return true;
    }

    internal bool IsValidFilename()
    {
      // Skipped when the box is disabled, as on copy and move destination pages and for derived
      // names. An empty box puts the label, without its colon, into errorEmptyField; a label "File
      // Name:" gives "File Name". Only a first part of literal text (ValueTypePart) goes through
      // EvaluateDesignTimeSharePointListItem; other part types pass.
      if (this._k2TxtFileName.IsEnabled)
      {
        if (this._k2TxtFileName.IsEmpty)
        {
          ShowK2Error(this._k2TxtFileName, SPSharedResources.errorEmptyField.Replace("{0}", Documents.Resources.Resource.lblFileName.Replace(":", "")));
          this._validFileName = false;
          return false;
        }
        else
        {
          if ((_k2TxtFileName.K2Field.Parts[0] is ValueTypePart))
          {
            if (!(SharePointValidation.EvaluateDesignTimeSharePointListItem(this._k2TxtFileName)))
            {
              ShowK2Error(this._k2TxtFileName, this._errorMessage);
              this._validFileName = false;
              return false;
            }
          }
        }
      }
      return true;
    }

    internal bool IsValidProcessField()
    {
      // Skipped when the box is disabled. Otherwise the first part, read as an XmlFieldPart, must
      // name a field that exists in the current process and whose structure matches the
      // DefaultField.xml schema; a missing field and a mismatching structure get separate
      // messages.
      if (this._k2TxtProcessField.IsEnabled)
      {
        if (this._k2TxtProcessField.IsEmpty)
        {
          ShowK2Error(this._k2TxtProcessField, SPSharedResources.errorEmptyField.Replace("{0}", Documents.Resources.Resource.lblProcessField.Replace(":", "")));
          this._validProcessField = false;
          return false;
        }
        else
        {
          XmlFieldPart xmlPart = this._k2TxtProcessField.K2Field.Parts[0] as XmlFieldPart;

          if (this._wizardData.CurrentProcess.XmlFields.Contains(xmlPart.XmlFieldName))
          {
            if (!(StandardValidation.EvaluateXmlFieldPartWithSchema(this._wizardData.CurrentProcess, xmlPart, "SourceCode.Workflow.Design.SharePoint.ProcessFields.DefaultField.xml")))
            {
              ShowK2Error(this._k2TxtProcessField, SPSharedResources.errorInvalidXMLStructure);
              this._validProcessField = false;
              return false;
            }
          }
          else
          {
            ShowK2Error(this._k2TxtProcessField, SPSharedResources.errorMissingXMLField);
            this._validProcessField = false;
            return false;
          }
        }
      }
      return true;
    }

    internal bool CheckDefaultContentType(SourceCode.SharePoint.WebServices.K2SPList selectedList, bool populateCT, bool checkCTEnabled, bool showMessage)
    {
      bool bReturn = false;
      // With no list passed in, the library is loaded from the resolved site and library names
      // using the shared credential cache, and the Lists helper is disposed by the using block.
      if ((selectedList == null))
      {
        using (SourceCode.Workflow.SharePoint.Common.Lists listsClass = new SourceCode.Workflow.SharePoint.Common.Lists(this.GetSiteUrl().DesignTimeValue))
        {
          selectedList = listsClass.GetList(this.GetDocLib().DesignTimeValue, false, true, false, _wizardData.GlobalCredentialCache);
        }
      }
      // When asked to check, a library without content types enabled shows a warning and returns
      // false before any content type is read.
      if (checkCTEnabled && !selectedList.ContentTypesEnabled)
      {
        K2WizardHost.ModalWindow.ShowMessage(this.PropertyWizard.Host.WindowHandle, SPSharedResources.warningHeading_ContentType, SPSharedResources.warningCTNotEnabledDocLib, new ModalWindowButtonTypes[] { ModalWindowButtonTypes.Ok });
        return false;
      }
      if (selectedList.HasContentTypes)
      {
        foreach (SourceCode.SharePoint.WebServices.K2SPContentType item in selectedList.ContentTypes)
        {
          // bReturn becomes true on the first content type, so only that one can fill the box, and
          // only when filling was requested, content types are shown and the box is empty; later
          // iterations change nothing.
          if (!(bReturn))
          {
            if (populateCT && this._showContentTypes && this._k2TxtContentType.IsEmpty)
            {
              this._tmpK2Field.Parts.Clear();
              this._tmpK2Field.Parts.Add(new ValueTypePart(item.Name));
              this._k2TxtContentType.K2Field = this._tmpK2Field.Clone<K2Field>();
            }
            bReturn = true;
          }
        }
      }
      // A library with no content types leaves the box cleared and optional so validation does not
      // demand one; the warning appears only when showMessage is set.
      if (!(bReturn))
      {
        this._k2TxtContentType.Clear();
        if (showMessage)
        {
          K2WizardHost.ModalWindow.ShowMessage(this.PropertyWizard.Host.WindowHandle, SPSharedResources.warningHeading_ContentType, SPSharedResources.warningCTNoAvailCTs, new ModalWindowButtonTypes[] { ModalWindowButtonTypes.Ok });
          this._k2TxtContentType.K2Field.Parts.Clear();
        }
        this._k2TxtContentType.IsRequired = false;
        this._k2TxtContentType.UpdateLayout();
        return false;
      }
      return true;
    }

    internal bool IsValidPage()
    {
      return (this._validSiteURL && this._validList && this._validListFolder && this._validCType && this._validFileName && this._validProcessField);
    }

    internal void InitScreenLayout()
    {
      // Removes and re-adds the site, library and folder boxes with their context buttons, because
      // WPF does not let an element be added to a panel it already belongs to and this runs on
      // each activation. The site box keeps the default row 0, the library goes to row 2 and the
      // folder to row 4.
      if (this.grdMain.Children.Contains(_k2TxtSharePointSiteUrl))
      {
        this.grdMain.Children.Remove(_k2TxtSharePointSiteUrl);
      }

      if (this.grdMain.Children.Contains(_btnSharePointSiteUrlCB))
      {
        this.grdMain.Children.Remove(_btnSharePointSiteUrlCB);
      }

      if (this.grdMain.Children.Contains(_k2TxtLibraryName))
      {
        this.grdMain.Children.Remove(_k2TxtLibraryName);
      }

      if (this.grdMain.Children.Contains(_btnLibraryNameCB))
      {
        this.grdMain.Children.Remove(_btnLibraryNameCB);
      }

      if (this.grdMain.Children.Contains(_k2TxtLibraryFolder))
      {
        this.grdMain.Children.Remove(_k2TxtLibraryFolder);
      }

      if (this.grdMain.Children.Contains(_btnLibraryFolderCB))
      {
        this.grdMain.Children.Remove(_btnLibraryFolderCB);
      }

      Grid.SetColumn(_k2TxtSharePointSiteUrl, 1);
      Grid.SetColumnSpan(_k2TxtSharePointSiteUrl, 2);
      this.grdMain.Children.Add(_k2TxtSharePointSiteUrl);

      Grid.SetColumn(_btnSharePointSiteUrlCB, 4);
      this.grdMain.Children.Add(_btnSharePointSiteUrlCB);

      Grid.SetColumn(_k2TxtLibraryName, 1);
      Grid.SetColumnSpan(_k2TxtLibraryName, 2);
      Grid.SetRow(_k2TxtLibraryName, 2);
      this.grdMain.Children.Add(_k2TxtLibraryName);

      Grid.SetColumn(_btnLibraryNameCB, 4);
      Grid.SetRow(_btnLibraryNameCB, 2);
      this.grdMain.Children.Add(_btnLibraryNameCB);

      Grid.SetColumn(_k2TxtLibraryFolder, 1);
      Grid.SetColumnSpan(_k2TxtLibraryFolder, 2);
      Grid.SetRow(_k2TxtLibraryFolder, 4);
      this.grdMain.Children.Add(_k2TxtLibraryFolder);

      Grid.SetColumn(_btnLibraryFolderCB, 4);
      Grid.SetRow(_btnLibraryFolderCB, 4);
      this.grdMain.Children.Add(_btnLibraryFolderCB);

      // Content type and file name rows start at zero height; ToggleContentTypes opens them once
      // the action's layout is known.
      rowCTSpace.Height = new System.Windows.GridLength(0);
      rowCT.Height = new System.Windows.GridLength(0);
      rowFileNameSpace.Height = new System.Windows.GridLength(0);
      rowFileName.Height = new System.Windows.GridLength(0);
    }

    internal void InitControls()
    {
      // Links the context buttons, runs InitScreenLayout again, and gives each text box a fresh
      // empty K2Field bound to the event item, so values from a previous activation are gone
      // before PopulatePage refills them.
      this._btnSharePointSiteUrlCB.Style = (Style)this.FindResource("K2ContextBrowserButtonStyle");
      this._k2TxtSharePointSiteUrl.ContextBrowserButton = _btnSharePointSiteUrlCB;

      this._btnLibraryNameCB.Style = (Style)this.FindResource("K2ContextBrowserButtonStyle");
      this._k2TxtLibraryName.ContextBrowserButton = _btnLibraryNameCB;

      this.InitScreenLayout();

      this._btnLibraryFolderCB.Style = (Style)this.FindResource("K2ContextBrowserButtonStyle");
      this._k2TxtLibraryFolder.ContextBrowserButton = _btnLibraryFolderCB;

      this._k2TxtSharePointSiteUrl.K2Field = new K2Field(EventItem);
      this._k2TxtLibraryName.K2Field = new K2Field(EventItem);
      this._k2TxtLibraryFolder.K2Field = new K2Field(EventItem);
      this._k2TxtFileName.K2Field = new K2Field(EventItem);

      this._k2TxtProcessField.K2Field = new K2Field(EventItem);
      // The process field box takes no typed input and holds a single field, filtered to content
      // fields, and starts enabled according to the part-of-process box.
      this._k2TxtProcessField.AllowUserInput = false;
      this._k2TxtProcessField.SingleField = true;

      this._lblAvdFileName.Content = Documents.Resources.Resource.lblAvdFileName;
      if (this._showContentTypes)
      {
        this._lblSharePointContentType.Content = Documents.Resources.Resource.lblSharePointContentType;
        // The content type box gets a fresh field only when content types are shown; otherwise it
        // keeps its earlier field.
        this._k2TxtContentType.K2Field = new K2Field(EventItem);
      }

      Common.Shared.SetK2TextboxProperties(this._k2TxtSharePointSiteUrl, true);
      Common.Shared.SetK2TextboxProperties(this._k2TxtLibraryName, true);
      Common.Shared.SetK2TextboxProperties(this._k2TxtFileName, this._k2TxtFileName.IsEnabled);
      Common.Shared.SetK2TextboxProperties(this._k2TxtProcessField, this._chkProcessPart.IsChecked.Value, FieldFilters.ContentField);

      this.lblSetupDesignTimeValues.Visibility = System.Windows.Visibility.Collapsed;
    }

    internal void InitScreen()
    {
      // Order matters: _state must be current before any layout step; InitControls empties the
      // boxes, so PopulatePage must follow it; ToggleContentTypes reads the file name visibility
      // PopulatePage set; the version-history and design-time link steps read the values just
      // loaded.
      if (!(this._state.Equals(this._documentWizardDefinition.SelectedAction)))
      {
        this._state = this._documentWizardDefinition.SelectedAction;
      }

      InitializeResources();
      SetControlsPluginContext();
      SetK2TextBoxHandles();

      InitScreenLayout();
      InitControls();
      InitCheckBoxControls();
      PopulatePage();
      ToggleContentTypes();
      ToggleIncludeVerionHistory();
      SetDesignTimeEditValue();

      SetBarDetails();
    }

    #endregion

    #region Helper Methods

    private void InitializeResources()
    {
      // Applies the localized strings from the resource manager to the page's controls.
      this.ResMngr.InitializeResources(this);
    }

    private void SetControlsPluginContext()
    {
      if (this.PropertyWizard != null)
      {
        // The site box is registered with the SharePointURL context type; the other boxes get the
        // default context service.
        Common.Shared.AddContextService(this._k2TxtSharePointSiteUrl, this.PropertyWizard, typeof(SharePointURL));
        Common.Shared.AddContextService(this._k2TxtLibraryName, this.PropertyWizard);
        Common.Shared.AddContextService(this._k2TxtLibraryFolder, this.PropertyWizard);
        Common.Shared.AddContextService(this._k2TxtContentType, this.PropertyWizard);
        Common.Shared.AddContextService(this._k2TxtFileName, this.PropertyWizard);
        Common.Shared.AddContextService(this._k2TxtProcessField, this.PropertyWizard);
      }
    }

    private void SetK2TextBoxHandles()
    {
      // Gives the text boxes a parent: the host's window handle when no ControlParentWindow is
      // set, or that WPF window when one is; with neither a ControlParentWindow nor a host,
      // nothing is assigned.
      if (this.ControlParentWindow == null)
      {
        if (this.PropertyWizard.Host != null)
        {
          IntPtr windowHandle = this.PropertyWizard.Host.WindowHandle;

          this._k2TxtSharePointSiteUrl.ParentWindowHandle = this.PropertyWizard.Host.WindowHandle;
          this._k2TxtLibraryName.ParentWindowHandle = this.PropertyWizard.Host.WindowHandle;
          this._k2TxtLibraryFolder.ParentWindowHandle = this.PropertyWizard.Host.WindowHandle;
          this._k2TxtContentType.ParentWindowHandle = this.PropertyWizard.Host.WindowHandle;
          this._k2TxtFileName.ParentWindowHandle = this.PropertyWizard.Host.WindowHandle;
          this._k2TxtProcessField.ParentWindowHandle = this.PropertyWizard.Host.WindowHandle;
        }
      }
      else
      {
        this._k2TxtSharePointSiteUrl.ParentWindow = this.ControlParentWindow;
        this._k2TxtLibraryName.ParentWindow = this.ControlParentWindow;
        this._k2TxtLibraryFolder.ParentWindow = this.ControlParentWindow;
        this._k2TxtContentType.ParentWindow = this.ControlParentWindow;
        this._k2TxtFileName.ParentWindow = this.ControlParentWindow;
        this._k2TxtProcessField.ParentWindow = this.ControlParentWindow;
      }
    }
    #endregion
  }
}
