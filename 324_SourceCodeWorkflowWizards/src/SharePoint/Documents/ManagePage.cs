/*
 * Lets the user build and edit the list of document items of a SharePoint document event, for
 * whichever action the wizard definition has selected, such as upload, download, copy, move,
 * metadata, check-in or delete. The event item keeps one collection per action, or three for
 * upload and download. The page turns these collections into rows of a generic list view, and
 * hidden columns keep each row's index into its source collection and its sub-action type. Ribbon
 * buttons open modal mini-wizards built from sequences of pages: an add puts a new item into the
 * definition's CurrentItem, an edit puts a clone of the stored item there, and when the modal
 * closes with OK or Continue the item is stored and the rows are rebuilt. _state records the
 * action the page was built for, _tmpK2Field is a scratch field shared by every row builder, and
 * ToggleRibbonOptions depends on the button order that InitRibbon creates.
 */
namespace SourceCode.Workflow.Wizards.SharePoint.Documents
{
  using System;
  using System.Collections.Generic;
  using System.Data;
  using System.Globalization;
  using System.Linq;
  using System.Windows;
  using System.Windows.Controls;
  using System.Windows.Data;
  using System.Windows.Input;
  using SourceCode.Framework;
  using SourceCode.Framework.Interfaces;
  using SourceCode.Framework.Serialization;
  using SourceCode.Workflow.Authoring;
  using SourceCode.Workflow.Common;
  using SourceCode.Workflow.Common.SharePoint.Document;
  using SourceCode.Workflow.Design;
  using SourceCode.Workflow.Design.SharePoint.Documents;
  using SourceCode.Workflow.Design.SharePoint.Documents.Params;
  using SourceCode.Workflow.VisualDesigners.WizardHost;
  using SourceCode.Workflow.WizardFramework;
  using SourceCode.Workflow.WizardFramework.Controls;
  using SourceCode.Workflow.WizardFramework.Localization;
  using SourceCode.Workflow.Wizards.Controls;
  using SourceCode.Workflow.Wizards.SharePoint.Common;

  /// <summary>
  /// Interaction logic for ManagePage.xaml
  /// </summary>
  public partial class ManagePage : WizardPage
  {
    #region Private Fields

    /// <summary>
    /// Cached wizard returned by the PropertyWizard property. The getter overwrites it with the
    /// base Wizard whenever that is available, so a value given through the setter only matters
    /// while Wizard is null.
    /// </summary>
    private PropertyWizard _propertyWizard;
    private ResManager _resMngr;
    /// <summary>
    /// Action the page content was last built for. It starts as Initial. OnActivate compares it
    /// with the event item's selected action and rebuilds the page when they differ. Every ribbon,
    /// remove and edit handler switches on this value rather than on the definition, so it must be
    /// set before any of them run.
    /// </summary>
    private ActionTypes _state = ActionTypes.Initial;
    private WizardData _wizardData;
    /// <summary>
    /// Shared definition read from the parent DocumentEvent. Before opening a modal, the add and
    /// edit handlers write SelectedItemID, SubActionType and CurrentItem into it, which is how the
    /// modal pages receive the item they work on.
    /// </summary>
    private DocumentWizardDefinition _documentWizardDefinition;
    /// <summary>
    /// Created together with the page, so the constructor can hook its events before any layout
    /// exists. InitPageLayout places it in row 2 of grdMain.
    /// </summary>
    private GenericListView _lstDocumentsView = new GenericListView();
    /// <summary>
    /// Ribbon built by InitRibbon. ToggleRibbonOptions finds its buttons by position, so the order
    /// in which items are added must not change.
    /// </summary>
    private K2Ribbon _listRibbon;
    /// <summary>
    /// Modal that is open now, or was opened last. Each add or edit replaces it with a new window,
    /// and Dispose releases only the one held here.
    /// </summary>
    private IModalWindow _modal;
    /// <summary>
    /// Set back to false whenever a modal is opened and set to true by modal_CancelClicked. Its
    /// value is passed to DocumentsCommon.StoreItem when the modal closes with OK or Continue.
    /// </summary>
    private bool _modalCanceled;
    /// <summary>
    /// Element factories and data templates for the FieldPartRenderer cells. SetListViewHeadings
    /// creates new ones on every rebuild, and OnDeactivate and Dispose drop them.
    /// </summary>
    private FrameworkElementFactory _feSource;
    private FrameworkElementFactory _feDest;
    private FrameworkElementFactory _feDocName;
    private DataTemplate _dtSource;
    private DataTemplate _dtDest;
    private DataTemplate _dtDocName;
    /// <summary>
    /// Scratch field reused by every row builder and by GetK2FieldFullURL. Callers clone it before
    /// putting it into a row, because the next builder clears its parts.
    /// </summary>
    private K2Field _tmpK2Field;
    /// <summary>
    /// Row that was last selected on its own. lstDocumentsView_SelectionChanged updates it only
    /// when exactly one row is selected. While several rows are selected, it still holds the
    /// earlier single selection.
    /// </summary>
    private DataRowView _selectedRow;
    /// <summary>
    /// Copies of the stored item being edited, one field per item type. EditListViewItem clones the
    /// collection entry, points the clone's ParentContainer at EventItem and hands the clone to the
    /// modal as CurrentItem, so the modal pages work on the copy and not on the entry in the
    /// collection.
    /// </summary>
    private UploadFileSystemItem _clonedUploadFileSystemItem;
    private UploadK2FieldItem _clonedUploadK2FieldItem;
    private UploadXmlAttItem _clonedUploadXmlAttItem;
    private DownloadFileSystemItem _clonedDownloadFileSystemItem;
    private DownloadK2FieldItem _clonedDownloadK2FieldItem;
    private DownloadXmlAttItem _clonedDownloadXmlAttItem;
    private CopyItem _clonedCopyItem;
    private MoveItem _clonedMoveItem;
    private UpdateMetaDataItem _clonedUpdateMetaDataItem;
    private LoadMetaDataItem _clonedLoadMetaDataItem;
    private CheckInItem _clonedCheckInItem;
    private CheckOutItem _clonedCheckOutItem;
    private UndoCheckOutItem _clonedUndoCheckOutItem;
    private DeletionItem _clonedDeletionItem;
    private CreateFolderItem _clonedCreateFolderItem;
    private CreateDocSetItem _clonedCreateDocSetItem;

    #endregion Private Fields

    /// <summary>
    /// Initializes a new instance of the <see cref="ManagePage"/> class.
    /// </summary>
    /// <param name="obj">The obj.</param>
    /// <param name="wizardData">The wizard data.</param>
    public ManagePage(PersistableContainerObject obj, WizardData wizardData)
      : base(obj)
    {
      // Loads the XAML content, which creates grdMain for InitRibbon and InitPageLayout to add
      // children to later.
      this.InitializeComponent();

      // Use retrieved ManageDocument Definition
      this._documentWizardDefinition = (this.EventItem.Parent as DocumentEvent).WizardDefinition as DocumentWizardDefinition;
      this._wizardData = wizardData;
      // Scratch field created for this event item. Its parts are replaced for every label and URL
      // the row builders produce.
      this._tmpK2Field = new K2Field(EventItem);

      // Picks a help topic for the action selected when the page is built. CreateFolder and
      // CreateDocSet have no case here, so PageHelpIndex stays unchanged for them until
      // OnActivate, whose switch does include them.
      switch (this._documentWizardDefinition.SelectedAction)
      {
        case ActionTypes.Upload:
          this.PageHelpIndex = "06019";
          break;
        case ActionTypes.Download:
          this.PageHelpIndex = "06020";
          break;
        case ActionTypes.Copy:
          this.PageHelpIndex = "06021";
          break;
        case ActionTypes.Move:
          this.PageHelpIndex = "06035";
          break;
        case ActionTypes.UpdateMetaData:
          this.PageHelpIndex = "06042";
          break;
        case ActionTypes.LoadMetaData:
          this.PageHelpIndex = "06043";
          break;
        case ActionTypes.CheckIn:
          this.PageHelpIndex = "06044";
          break;
        case ActionTypes.CheckOut:
          this.PageHelpIndex = "06045";
          break;
        case ActionTypes.UndoCheckOut:
          this.PageHelpIndex = "06046";
          break;
        case ActionTypes.Delete:
          this.PageHelpIndex = "06047";
          break;
      }

      // Selection changes keep the ribbon in step and update _selectedRow, and a double-click
      // opens the editor. Dispose removes these same handlers.
      this._lstDocumentsView.SelectionChanged += new SelectionChangedEventHandler(this.lstDocumentsView_SelectionChanged);
      this._lstDocumentsView.MouseDoubleClick += new MouseButtonEventHandler(this.lstDocumentsView_MouseDoubleClick);
      // Loaded moves the keyboard focus to the list. Dispose removes this handler.
      this.Loaded += new RoutedEventHandler(this.DocumentMaintainPage_Loaded);
    }

    #region Public Properties

    /// <summary>
    /// Gets or sets the property wizard.
    /// </summary>
    /// <value>The property wizard.</value>
    public PropertyWizard PropertyWizard
    {
      // Throws only when neither a cached wizard nor the base Wizard exists. Otherwise the base
      // Wizard is preferred and cached. Example: the setter is given W1 while Wizard is null, so
      // the getter returns W1; once Wizard becomes W2, the getter returns W2 and replaces W1.
      // Every modal builder reads this property, so opening a modal throws when no wizard is
      // available.
      get
      {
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
    /// Gets the event.
    /// </summary>
    /// <value>The event.</value>
    public DocumentEvent Event
    {
      // The as cast gives null when DataObject is not a DocumentEvent.
      get { return this.DataObject as DocumentEvent; }
    }

    /// <summary>
    /// Gets the event item.
    /// </summary>
    /// <value>The event item.</value>
    public DocumentEventItem EventItem
    {
      // Dereferences the cast result directly, so this throws a NullReferenceException when
      // DataObject is not a DocumentEvent. The constructor, row builders and handlers all reach
      // the collections through this property.
      get { return (this.DataObject as DocumentEvent).EventItem; }
    }

    /// <summary>
    /// Gets the res MNGR.
    /// </summary>
    /// <value>The res MNGR.</value>
    public ResManager ResMngr
    {
      // Creates the resource manager for the page's own resource set on first use and returns the
      // same instance afterwards. Dispose disposes it and then clears the field.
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
    /// Gets the CI.
    /// </summary>
    /// <value>The CI.</value>
    public CultureInfo CI
    {
      // Read again on every access, so it follows any change to the current thread's UI culture.
      get { return CultureInfo.CurrentUICulture; }
    }

    /// <summary>
    /// Gets or sets the wizard data.
    /// </summary>
    /// <value>The wizard data.</value>
    public WizardData WizardData
    {
      get { return this._wizardData; }
      set { this._wizardData = value; }
    }

    /// <summary>
    /// Gets the mini wizard host.
    /// </summary>
    /// <value>The mini wizard host.</value>
    public IModalWindow MiniWizardHost
    {
      // Null before the first add or edit, and again after Dispose.
      get { return this._modal; }
    }

    #endregion Public Properties

    #region Wizard Events

    /// <summary>
    /// Hooks up the plugin context.
    /// </summary>
    protected override void OnSetPluginContext()
    {
      // Applies the localized resources once the base class has set up the plugin context.
      base.OnSetPluginContext();
      this.InitializeResources();
    }

    /// <summary>
    /// Call when a wizard page is made Active
    /// </summary>
    /// <returns>
    /// boolean true if OK.
    /// </returns>
    protected override bool OnActivate()
    {
      // Compares the action the page was built for with the design-time value of the event item's
      // selected action. Only when they differ does it take the action from the definition, pick
      // the help topic and rebuild the page. When the user returns to this page without changing
      // the action, the existing rows and ribbon are kept.
      if (!this._state.Equals(((K2FieldPart)this.EventItem.SelectedAction).DesignTimeValue))
      {
        // _state now matches the definition. Every later switch in the handlers reads this value.
        this._state = this._documentWizardDefinition.SelectedAction;

        // Unlike the constructor's switch, this one also has help topics for CreateFolder and
        // CreateDocSet.
        switch (this._documentWizardDefinition.SelectedAction)
        {
          case ActionTypes.Upload:
            this.PageHelpIndex = "06019";
            break;
          case ActionTypes.Download:
            this.PageHelpIndex = "06020";
            break;
          case ActionTypes.Copy:
            this.PageHelpIndex = "06021";
            break;
          case ActionTypes.CreateFolder:
            this.PageHelpIndex = "16043";
            break;
          case ActionTypes.CreateDocSet:
            this.PageHelpIndex = "16044";
            break;
          case ActionTypes.Move:
            this.PageHelpIndex = "06035";
            break;
          case ActionTypes.UpdateMetaData:
            this.PageHelpIndex = "06042";
            break;
          case ActionTypes.LoadMetaData:
            this.PageHelpIndex = "06043";
            break;
          case ActionTypes.CheckIn:
            this.PageHelpIndex = "06044";
            break;
          case ActionTypes.CheckOut:
            this.PageHelpIndex = "06045";
            break;
          case ActionTypes.UndoCheckOut:
            this.PageHelpIndex = "06046";
            break;
          case ActionTypes.Delete:
            this.PageHelpIndex = "06047";
            break;
        }

        // Rebuilds the ribbon, columns, title and info bars, layout and rows for the new action.
        this.InitializePageContent();
      }

      // Activation always succeeds; the check above only decides whether the content is rebuilt.
      return true;
    }

    /// <summary>
    /// Call when the wizard moves away from a page
    /// </summary>
    /// <returns>
    /// boolean true if OK.
    /// </returns>
    protected override bool OnDeactivate()
    {
      // Drops the cell factories and templates. SetListViewHeadings creates new ones whenever the
      // headings are rebuilt.
      this._feSource = null;
      this._feDest = null;
      this._feDocName = null;
      this._dtSource = null;
      this._dtDest = null;
      this._dtDocName = null;

      // Leaving the page never fails; the row check happens in OnValidate instead.
      return true;
    }

    /// <summary>
    /// overridable validation
    /// </summary>
    /// <returns>
    /// boolean true if OK.
    /// </returns>
    protected override bool OnValidate()
    {
      // At least one row is required. The count comes from the list, which PopulateListViewItems
      // builds from the event item collections of the current action.
      var valid = true;

      if (this._lstDocumentsView.Items.Count == 0)
      {
        // Attaches the required-value error to the list view itself and blocks the wizard from
        // moving on.
        this.ShowK2Error(this._lstDocumentsView, SPSharedResources.errorRequireOneValue);
        valid = false;
      }
      else
      {
        // Clears an earlier error once rows exist.
        this.HideK2Error(this._lstDocumentsView);
      }

      return valid;
    }

    /// <summary>
    /// Releases unmanaged and - optionally - managed resources that are contained in this instance.
    /// </summary>
    /// <param name="disposing">true to release both managed and unmanaged resources; otherwise, false.</param>
    protected override void Dispose(bool disposing)
    {
      // Only an explicit dispose detaches the list, modal and Loaded handlers and disposes the
      // modal, the resource manager and the scratch field. The handlers are removed before the
      // modal is disposed.
      if (disposing)
      {
        if (this._lstDocumentsView != null)
        {
          this._lstDocumentsView.SelectionChanged -= new SelectionChangedEventHandler(this.lstDocumentsView_SelectionChanged);
          this._lstDocumentsView.MouseDoubleClick -= new MouseButtonEventHandler(this.lstDocumentsView_MouseDoubleClick);
        }

        if (this._modal != null)
        {
          // Only the current modal's handlers are removed here, because each add or edit
          // subscribed the modal it created.
          this._modal.CancelClicked -= new EventHandler<ModalWindowButtonClickEventArgs>(this.modal_CancelClicked);
          this._modal.WindowClosed -= new EventHandler(this.modal_WindowClosed);
        }

        this.Loaded -= new RoutedEventHandler(this.DocumentMaintainPage_Loaded);

        if (this._modal != null)
        {
          this._modal.Dispose();
          this._modal = null;
        }

        if (this._resMngr != null)
        {
          this._resMngr.Dispose();
        }

        if (this._tmpK2Field != null)
        {
          this._tmpK2Field.Dispose();
        }
      }

      // These fields are cleared whether or not disposing is true. Afterwards the list view and
      // the scratch field are gone, so no row, heading or ribbon method may run on this page.
      this._resMngr = null;
      this._tmpK2Field = null;
      this._lstDocumentsView = null;
      this._feSource = null;
      this._feDest = null;
      this._feDocName = null;
      this._dtSource = null;
      this._dtDest = null;
      this._dtDocName = null;
      this._selectedRow = null;

      // Base disposal runs last, after the page's own references are released.
      base.Dispose(disposing);
    }

    #endregion Wizard Events

    #region Ribbon Button Events

    /// <summary>
    /// Opens a modal for a new file-system item. Setting SelectedItemID to -1 marks the item as
    /// new, whereas EditListViewItem puts the row's ItemIndex there. Only Upload and Download have
    /// cases, and InitRibbon wires this handler only for those two actions.
    /// </summary>
    private void addFileSystem_Click(object sender, RoutedEventArgs e)
    {
      this._modalCanceled = false;
      this._documentWizardDefinition.SelectedItemID = -1;
      this._documentWizardDefinition.SubActionType = SubActionTypes.FileSystem;

      switch (this._state)
      {
        case ActionTypes.Upload:
          // Upload: a new item goes into CurrentItem, and the modal shows the file-system,
          // settings and metadata pages in that order.
          this._documentWizardDefinition.CurrentItem = new UploadFileSystemItem(this.EventItem);
          this._modal = this.GetUploadFileSystemAndSettingsAndMetaDataModal();
          this._modal.SetTitle(SourceCode.Workflow.Wizards.SharePoint.Documents.Resources.Resource.DocumentEventWizardDisplayName);
          break;
        case ActionTypes.Download:
          // Download shows the settings page before the download file-system page.
          this._documentWizardDefinition.CurrentItem = new DownloadFileSystemItem(this.EventItem);
          this._modal = this.GetSettingsAndDownloadFileSystemModal();
          this._modal.SetTitle(SourceCode.Workflow.Wizards.SharePoint.Documents.Resources.Resource.DocumentEventWizardDisplayName);
          break;
      }

      // The Cancel button is shown before the handlers are attached. A Cancel click only sets
      // _modalCanceled; WindowClosed later decides whether anything is stored.
      this._modal.ShowButton(ModalWindowButtonTypes.Cancel);
      // The handlers are attached to this new modal. Closing it with OK or Continue stores the
      // item and rebuilds the rows.
      this._modal.CancelClicked += new EventHandler<ModalWindowButtonClickEventArgs>(this.modal_CancelClicked);
      this._modal.WindowClosed += new EventHandler(this.modal_WindowClosed);
      this._modal.Show();
    }

    /// <summary>
    /// Same flow as the file-system add, but with SubActionType set to K2Field. Upload shows the
    /// upload K2 field, settings and metadata pages; Download shows settings and then the download
    /// K2 field page.
    /// </summary>
    private void addK2netField_Click(object sender, RoutedEventArgs e)
    {
      this._modalCanceled = false;
      this._documentWizardDefinition.SelectedItemID = -1;
      this._documentWizardDefinition.SubActionType = SubActionTypes.K2Field;

      switch (this._state)
      {
        case ActionTypes.Upload:
          this._documentWizardDefinition.CurrentItem = new UploadK2FieldItem(this.EventItem);
          this._modal = this.GetUploadK2FieldAndSettingAndMetadataModal();
          this._modal.SetTitle(SourceCode.Workflow.Wizards.SharePoint.Documents.Resources.Resource.DocumentEventWizardDisplayName);
          break;
        case ActionTypes.Download:
          this._documentWizardDefinition.CurrentItem = new DownloadK2FieldItem(this.EventItem);
          this._modal = this.GetSettingsAndDownloadK2FieldModal();
          this._modal.SetTitle(SourceCode.Workflow.Wizards.SharePoint.Documents.Resources.Resource.DocumentEventWizardDisplayName);
          break;
      }

      this._modal.CancelClicked += new EventHandler<ModalWindowButtonClickEventArgs>(this.modal_CancelClicked);
      this._modal.WindowClosed += new EventHandler(this.modal_WindowClosed);
      this._modal.Show();
    }

    /// <summary>
    /// Default add for every action except Upload and Download. SubActionType is not set here, so
    /// it keeps whatever the previous add or edit left in the definition. The item type follows
    /// _state. Copy and Move get two settings pages, UpdateMetaData and LoadMetaData get settings
    /// plus metadata, CheckIn gets settings plus check-in detail, and the remaining actions get a
    /// single settings page.
    /// </summary>
    private void addDoc_Click(object sender, RoutedEventArgs e)
    {
      this._modalCanceled = false;
      this._documentWizardDefinition.SelectedItemID = -1;

      switch (this._state)
      {
        case ActionTypes.CreateFolder:
          this._documentWizardDefinition.CurrentItem = new CreateFolderItem(this.EventItem);
          this._modal = this.GetCreateFolderModal();
          this._modal.SetTitle(SourceCode.Workflow.Wizards.SharePoint.Documents.Resources.Resource.DocumentEventWizardDisplayName);
          break;
        case ActionTypes.CreateDocSet:
          this._documentWizardDefinition.CurrentItem = new CreateDocSetItem(this.EventItem);
          // A document set reuses the create-folder page, followed by the metadata page.
          this._modal = this.GetCreateFolderAndMetaDataModal();
          this._modal.SetTitle(SourceCode.Workflow.Wizards.SharePoint.Documents.Resources.Resource.DocumentEventWizardDisplayName);
          break;
        case ActionTypes.Copy:
          this._documentWizardDefinition.CurrentItem = new CopyItem(this.EventItem);
          // Copy and Move share the two-settings-page modal; only the item placed in CurrentItem
          // differs.
          this._modal = this.GetSettingsAndSettingsModal();
          this._modal.SetTitle(SourceCode.Workflow.Wizards.SharePoint.Documents.Resources.Resource.DocumentEventWizardDisplayName);
          break;
        case ActionTypes.Move:
          this._documentWizardDefinition.CurrentItem = new MoveItem(this.EventItem);
          this._modal = this.GetSettingsAndSettingsModal();
          this._modal.SetTitle(SourceCode.Workflow.Wizards.SharePoint.Documents.Resources.Resource.DocumentEventWizardDisplayName);
          break;
        case ActionTypes.UpdateMetaData:
          this._documentWizardDefinition.CurrentItem = new UpdateMetaDataItem(this.EventItem);
          this._modal = this.GetSettingsAndMetaDataModal();
          this._modal.SetTitle(SourceCode.Workflow.Wizards.SharePoint.Documents.Resources.Resource.DocumentEventWizardDisplayName);
          break;
        case ActionTypes.LoadMetaData:
          this._documentWizardDefinition.CurrentItem = new LoadMetaDataItem(this.EventItem);
          this._modal = this.GetSettingsAndMetaDataModal();
          this._modal.SetTitle(SourceCode.Workflow.Wizards.SharePoint.Documents.Resources.Resource.DocumentEventWizardDisplayName);
          break;
        case ActionTypes.CheckIn:
          this._documentWizardDefinition.CurrentItem = new CheckInItem(this.EventItem);
          this._modal = this.GetSettingsAndCheckInDetailModal();
          this._modal.SetTitle(SourceCode.Workflow.Wizards.SharePoint.Documents.Resources.Resource.DocumentEventWizardDisplayName);
          break;
        case ActionTypes.CheckOut:
          this._documentWizardDefinition.CurrentItem = new CheckOutItem(this.EventItem);
          this._modal = this.GetSettingsModal();
          this._modal.SetTitle(SourceCode.Workflow.Wizards.SharePoint.Documents.Resources.Resource.DocumentEventWizardDisplayName);
          break;
        case ActionTypes.UndoCheckOut:
          this._documentWizardDefinition.CurrentItem = new UndoCheckOutItem(this.EventItem);
          this._modal = this.GetSettingsModal();
          this._modal.SetTitle(SourceCode.Workflow.Wizards.SharePoint.Documents.Resources.Resource.DocumentEventWizardDisplayName);
          break;
        case ActionTypes.Delete:
          this._documentWizardDefinition.CurrentItem = new DeletionItem(this.EventItem);
          this._modal = this.GetSettingsModal();
          this._modal.SetTitle(SourceCode.Workflow.Wizards.SharePoint.Documents.Resources.Resource.DocumentEventWizardDisplayName);
          break;
      }

      this._modal.CancelClicked += new EventHandler<ModalWindowButtonClickEventArgs>(this.modal_CancelClicked);
      this._modal.WindowClosed += new EventHandler(this.modal_WindowClosed);
      this._modal.Show();
    }

    /// <summary>
    /// Process-field version of the add. It uses the same item types as addDoc_Click, but every
    /// modal starts with the process-field page. LoadMetaData, CreateFolder and CreateDocSet have
    /// no case, and InitRibbon gives those actions no process-field menu entry.
    /// </summary>
    private void addProcessField_Click(object sender, RoutedEventArgs e)
    {
      this._modalCanceled = false;
      this._documentWizardDefinition.SelectedItemID = -1;
      this._documentWizardDefinition.SubActionType = SubActionTypes.ProcessField;

      switch (this._state)
      {
        case ActionTypes.Copy:
          this._documentWizardDefinition.CurrentItem = new CopyItem(this.EventItem);
          this._modal = this.GetProcessFieldAndSettingsModal();
          this._modal.SetTitle(SourceCode.Workflow.Wizards.SharePoint.Documents.Resources.Resource.DocumentEventWizardDisplayName);
          break;
        case ActionTypes.Move:
          this._documentWizardDefinition.CurrentItem = new MoveItem(this.EventItem);
          this._modal = this.GetProcessFieldAndSettingsModal();
          this._modal.SetTitle(SourceCode.Workflow.Wizards.SharePoint.Documents.Resources.Resource.DocumentEventWizardDisplayName);
          break;
        case ActionTypes.UpdateMetaData:
          this._documentWizardDefinition.CurrentItem = new UpdateMetaDataItem(this.EventItem);
          this._modal = this.GetProcessFieldAndMetaDataModal();
          this._modal.SetTitle(SourceCode.Workflow.Wizards.SharePoint.Documents.Resources.Resource.DocumentEventWizardDisplayName);
          break;
        case ActionTypes.CheckIn:
          this._documentWizardDefinition.CurrentItem = new CheckInItem(this.EventItem);
          this._modal = this.GetProcessFieldAndCheckInDetailsModal();
          this._modal.SetTitle(SourceCode.Workflow.Wizards.SharePoint.Documents.Resources.Resource.DocumentEventWizardDisplayName);
          break;
        case ActionTypes.CheckOut:
          this._documentWizardDefinition.CurrentItem = new CheckOutItem(this.EventItem);
          this._modal = this.GetProcessFieldModal();
          this._modal.SetTitle(SourceCode.Workflow.Wizards.SharePoint.Documents.Resources.Resource.DocumentEventWizardDisplayName);
          break;
        case ActionTypes.UndoCheckOut:
          this._documentWizardDefinition.CurrentItem = new UndoCheckOutItem(this.EventItem);
          this._modal = this.GetProcessFieldModal();
          this._modal.SetTitle(SourceCode.Workflow.Wizards.SharePoint.Documents.Resources.Resource.DocumentEventWizardDisplayName);
          break;
        case ActionTypes.Delete:
          this._documentWizardDefinition.CurrentItem = new DeletionItem(this.EventItem);
          this._modal = this.GetProcessFieldModal();
          this._modal.SetTitle(SourceCode.Workflow.Wizards.SharePoint.Documents.Resources.Resource.DocumentEventWizardDisplayName);
          break;
      }

      this._modal.CancelClicked += new EventHandler<ModalWindowButtonClickEventArgs>(this.modal_CancelClicked);
      this._modal.WindowClosed += new EventHandler(this.modal_WindowClosed);
      this._modal.Show();
    }

    /// <summary>
    /// Edit uses the same path as a double-click on a row.
    /// </summary>
    private void editDoc_Click(object sender, RoutedEventArgs e)
    {
      this.EditListViewItem();
    }

    /// <summary>
    /// With one row selected, it removes _selectedRow. With several, it removes every selected row.
    /// Afterwards all rows are rebuilt from the collections, because the ItemIndex of each
    /// remaining row may now point at a shifted position.
    /// </summary>
    private void removeSingle_Click(object sender, RoutedEventArgs e)
    {
      // Does nothing when no row is selected.
      if (!this._lstDocumentsView.SelectedIndex.Equals(-1))
      {
        if (this._lstDocumentsView.SelectedItems.Count.Equals(1))
        {
          this.RemoveSelectedItem(this._selectedRow);
        }
        else
        {
          // remove from the highest index down so the remaining indexes stay valid
          foreach (DataRowView drv in this._lstDocumentsView.SelectedItems.Cast<DataRowView>().OrderByDescending(r => int.Parse(r[0].ToString())).ToList())
          {
            // Example: rows with ItemIndex 1 and 3 from the same collection are removed as 3 and
            // then 1; removing 1 first would move the item at 3 down to 2. For Upload and
            // Download, rows from different sub-collections can share index values, and
            // RemoveSelectedItem picks the collection from the sub-action column.
            this.RemoveSelectedItem(drv);
          }
        }

        // The rows are rebuilt so that their ItemIndex values match the shortened collections;
        // then the ribbon state is refreshed.
        this.PopulateListViewItems();
        this.ToggleRibbonOptions();
      }
    }

    /// <summary>
    /// Empties every collection of the current action. Upload and Download clear all three of their
    /// sub-collections: file system, K2 field and XML attachment. Each loop removes the item at
    /// index 0 until Count reaches zero.
    /// </summary>
    private void removeAll_Click(object sender, RoutedEventArgs e)
    {
      switch (this._state)
      {
        // Upload
        case ActionTypes.Upload:
          // Removing the first item on each pass keeps index 0 valid until the collection is
          // empty. Example: with three items, the loop runs three times.
          while (!EventItem.UploadFileSystemColl.Count.Equals(0))
          {
            EventItem.UploadFileSystemColl.Remove(EventItem.UploadFileSystemColl[0]);
          }

          while (!EventItem.UploadK2FieldColl.Count.Equals(0))
          {
            EventItem.UploadK2FieldColl.Remove(EventItem.UploadK2FieldColl[0]);
          }

          while (!EventItem.UploadXmlAttColl.Count.Equals(0))
          {
            EventItem.UploadXmlAttColl.Remove(EventItem.UploadXmlAttColl[0]);
          }

          break;

        // Download
        case ActionTypes.Download:
          while (!EventItem.DownloadFileSystemColl.Count.Equals(0))
          {
            EventItem.DownloadFileSystemColl.Remove(EventItem.DownloadFileSystemColl[0]);
          }

          while (!EventItem.DownloadK2FieldColl.Count.Equals(0))
          {
            EventItem.DownloadK2FieldColl.Remove(EventItem.DownloadK2FieldColl[0]);
          }

          while (!EventItem.DownloadXmlAttColl.Count.Equals(0))
          {
            EventItem.DownloadXmlAttColl.Remove(EventItem.DownloadXmlAttColl[0]);
          }

          break;

        // CreateFolder
        case ActionTypes.CreateFolder:
          while (!EventItem.CreateFolderColl.Count.Equals(0))
          {
            EventItem.CreateFolderColl.Remove(EventItem.CreateFolderColl[0]);
          }
          break;

        // CreateDocSet
        case ActionTypes.CreateDocSet:
          while (!EventItem.CreateDocSetColl.Count.Equals(0))
          {
            EventItem.CreateDocSetColl.Remove(EventItem.CreateDocSetColl[0]);
          }
          break;

        // Move
        case ActionTypes.Move:
          while (!EventItem.MoveColl.Count.Equals(0))
          {
            EventItem.MoveColl.Remove(EventItem.MoveColl[0]);
          }

          break;

        // Copy
        case ActionTypes.Copy:
          while (!EventItem.CopyColl.Count.Equals(0))
          {
            EventItem.CopyColl.Remove(EventItem.CopyColl[0]);
          }

          break;

        // UpdateMetaData
        case ActionTypes.UpdateMetaData:
          while (!EventItem.UpdateMetaDataColl.Count.Equals(0))
          {
            EventItem.UpdateMetaDataColl.Remove(EventItem.UpdateMetaDataColl[0]);
          }

          break;

        // LoadMetaData
        case ActionTypes.LoadMetaData:
          while (!EventItem.LoadMetaDataColl.Count.Equals(0))
          {
            EventItem.LoadMetaDataColl.Remove(EventItem.LoadMetaDataColl[0]);
          }

          break;

        // CheckIn
        case ActionTypes.CheckIn:
          while (!EventItem.CheckInColl.Count.Equals(0))
          {
            EventItem.CheckInColl.Remove(EventItem.CheckInColl[0]);
          }

          break;

        // CheckOut
        case ActionTypes.CheckOut:
          while (!EventItem.CheckOutColl.Count.Equals(0))
          {
            EventItem.CheckOutColl.Remove(EventItem.CheckOutColl[0]);
          }

          break;

        // UndoCheckOut
        case ActionTypes.UndoCheckOut:
          while (!EventItem.UndoCheckOutColl.Count.Equals(0))
          {
            EventItem.UndoCheckOutColl.Remove(EventItem.UndoCheckOutColl[0]);
          }

          break;

        // Delete
        case ActionTypes.Delete:
          while (!EventItem.DeletionColl.Count.Equals(0))
          {
            EventItem.DeletionColl.Remove(EventItem.DeletionColl[0]);
          }

          break;
      }

      // The rows are cleared directly instead of rebuilt, because the collections are now empty;
      // the Edit and Remove buttons then become disabled.
      this._lstDocumentsView.RemoveAllRows();
      this.ToggleRibbonOptions();

      // With no items left, the definition's design-time site URL, document library and content
      // type are reset to new empty fields.
      this._documentWizardDefinition.DesignTimeSiteURL = new K2Field();
      this._documentWizardDefinition.DesignTimeDocLib = new K2Field();
      this._documentWizardDefinition.DesignTimeContentType = new K2Field();
    }

    #endregion Ribbon Button Events

    #region ListView Events

    /// <summary>
    /// Only records the cancel. Whether anything is stored is decided in modal_WindowClosed, which
    /// passes this flag to StoreItem.
    /// </summary>
    private void modal_CancelClicked(object sender, ModalWindowButtonClickEventArgs e)
    {
      this._modalCanceled = true;
    }

    /// <summary>
    /// Opens the editor only when Shared.IsListViewItemSelected accepts the click's event
    /// arguments, and it edits _selectedRow.
    /// </summary>
    private void lstDocumentsView_MouseDoubleClick(object sender, MouseButtonEventArgs e)
    {
      if (Shared.IsListViewItemSelected(e))
      {
        this.EditListViewItem();
      }
    }

    /// <summary>
    /// Acts only when the last button clicked was OK or Continue; any other way of closing leaves
    /// the collections and rows as they were. It passes the event and the cancel flag to
    /// DocumentsCommon.StoreItem, then rebuilds every row and the ribbon state from the
    /// collections.
    /// </summary>
    private void modal_WindowClosed(object sender, EventArgs e)
    {
      if (this._modal.MostRecentButtonClicked.Equals(ModalWindowButtonTypes.OK) || this._modal.MostRecentButtonClicked.Equals(ModalWindowButtonTypes.Continue))
      {
        DocumentsCommon.StoreItem(this.Event, this._modalCanceled);

        this.PopulateListViewItems();
        this.ToggleRibbonOptions();
      }
    }

    /// <summary>
    /// Gives the list the keyboard focus when the page loads and puts it first in tab order.
    /// </summary>
    private void DocumentMaintainPage_Loaded(object sender, RoutedEventArgs e)
    {
      this._lstDocumentsView.Focus();
      this._lstDocumentsView.TabIndex = 0;
    }

    /// <summary>
    /// _selectedRow changes only on a single selection. The ribbon is refreshed on every change,
    /// including when the selection is cleared.
    /// </summary>
    private void lstDocumentsView_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      if (this._lstDocumentsView.SelectedItems.Count.Equals(1))
      {
        this._selectedRow = (DataRowView)this._lstDocumentsView.SelectedItem;
      }

      this.ToggleRibbonOptions();
    }

    #endregion ListView Events

    #region Methods

    /// <summary>
    /// Order matters here. The ribbon must exist before ToggleRibbonOptions indexes it, the columns
    /// must exist before PopulateListViewItems adds rows, and the rows must exist before
    /// ToggleRibbonOptions counts them.
    /// </summary>
    internal void InitializePageContent()
    {
      this.InitializeResources();
      this.InitRibbon();
      this.SetListViewHeadings();
      this.SetBarDetails();
      this.InitPageLayout();
      this.PopulateListViewItems();
      this.ToggleRibbonOptions();
    }

    /// <summary>
    /// Applies localized resources to this page through ResMngr, which creates the manager on first
    /// use.
    /// </summary>
    internal void InitializeResources()
    {
      ResMngr.InitializeResources(this);
    }

    /// <summary>
    /// Builds a new ribbon at grid row 0, column 0. The items are always added in this order: Add,
    /// separator, Edit, separator, Remove Single, separator, Remove All. Their indexes are
    /// therefore 0, 2, 4 and 6, which ToggleRibbonOptions relies on. The shape of the Add button
    /// depends on the selected action.
    /// </summary>
    internal void InitRibbon()
    {
      this._listRibbon = new K2Ribbon();
      Grid.SetColumn(this._listRibbon, 0);
      Grid.SetRow(this._listRibbon, 0);
      this.grdMain.Children.Add(this._listRibbon);

      var addMenus = new K2ContextMenu();

      // Add
      var addRibbon = new K2RibbonItem();
      // Upload and Download: clicking Add itself adds a file-system item, and its context menu
      // offers either a file-system or a K2 field item.
      if (this._documentWizardDefinition.SelectedAction == ActionTypes.Upload || this._documentWizardDefinition.SelectedAction == ActionTypes.Download)
      {
        var addFileSytemMenu = new K2MenuItem();
        addFileSytemMenu.Header = SourceCode.Workflow.Wizards.SharePoint.Documents.Resources.Resource.ribbonAddFileSytem;
        addFileSytemMenu.Click += new RoutedEventHandler(this.addFileSystem_Click);
        addMenus.Items.Add(addFileSytemMenu);

        var addK2FieldMenu = new K2MenuItem();
        addK2FieldMenu.Header = SourceCode.Workflow.Wizards.SharePoint.Documents.Resources.Resource.ribbonK2netField;
        addK2FieldMenu.Click += new RoutedEventHandler(this.addK2netField_Click);
        addMenus.Items.Add(addK2FieldMenu);

        addRibbon.SetContent(SPSharedResources.ribbonAdd, Shared.GetImage(SPSharedResources.Add));
        addRibbon.Click += new RoutedEventHandler(this.addFileSystem_Click);
        addRibbon.ContextMenu = addMenus;
        this._listRibbon.Items.Add(addRibbon);
      }
      else if (this._documentWizardDefinition.SelectedAction == ActionTypes.LoadMetaData || this._documentWizardDefinition.SelectedAction == ActionTypes.CreateFolder || this._documentWizardDefinition.SelectedAction == ActionTypes.CreateDocSet)
      {
        // LoadMetaData, CreateFolder and CreateDocSet get a plain Add button wired to
        // addDoc_Click, with no menu. It starts disabled, but ToggleRibbonOptions enables Items[0]
        // every time it runs.
        addRibbon.SetContent(SPSharedResources.ribbonAdd, Shared.GetImage(SPSharedResources.Add));
        addRibbon.IsEnabled = false;   // disable the Add Button
        addRibbon.Click += new RoutedEventHandler(this.addDoc_Click);
        this._listRibbon.Items.Add(addRibbon);
      }
      else
      {
        // All other actions: clicking Add adds a document item, and the menu also offers the
        // process-field alternative.
        var addDoc = new K2MenuItem();
        addDoc.Header = SourceCode.Workflow.Wizards.SharePoint.Documents.Resources.Resource.ribbonAddDocument;
        addDoc.Click += new RoutedEventHandler(this.addDoc_Click);
        addMenus.Items.Add(addDoc);

        var addProcessField = new K2MenuItem();
        addProcessField.Header = SourceCode.Workflow.Wizards.SharePoint.Documents.Resources.Resource.ribbonAddPrcessField;
        addProcessField.Click += new RoutedEventHandler(this.addProcessField_Click);
        addMenus.Items.Add(addProcessField);

        addRibbon.SetContent(SPSharedResources.ribbonAdd, Shared.GetImage(SPSharedResources.Add));
        addRibbon.Click += new RoutedEventHandler(this.addDoc_Click);
        addRibbon.ContextMenu = addMenus;
        this._listRibbon.Items.Add(addRibbon);
      }

      // The separators take the odd indexes 1, 3 and 5 between the buttons.
      this._listRibbon.Items.Add(new K2RibbonSeperator());

      // Edit
      var editRibbon = new K2RibbonItem();
      editRibbon.SetContent(SPSharedResources.ribbonEdit, Shared.GetImage(SPSharedResources.Edit));
      editRibbon.IsEnabled = false;   // disable the Edit Button
      editRibbon.Click += new RoutedEventHandler(this.editDoc_Click);
      this._listRibbon.Items.Add(editRibbon);

      this._listRibbon.Items.Add(new K2RibbonSeperator());

      // Remove Single
      var removeSingleRibbon = new K2RibbonItem();
      removeSingleRibbon.SetContent(SPSharedResources.ribbonRemoveSingle, Shared.GetImage(SPSharedResources.Delete));
      removeSingleRibbon.IsEnabled = false;  // disable the Remove Single button
      removeSingleRibbon.Click += new RoutedEventHandler(this.removeSingle_Click);
      this._listRibbon.Items.Add(removeSingleRibbon);

      this._listRibbon.Items.Add(new K2RibbonSeperator());

      // Remove All
      var removeAllRibbon = new K2RibbonItem();
      removeAllRibbon.SetContent(SPSharedResources.ribbonRemoveAll, Shared.GetImage(SPSharedResources.DeleteAll));
      removeAllRibbon.IsEnabled = false;   // disable the Remove All button
      removeAllRibbon.Click += new RoutedEventHandler(this.removeAll_Click);
      this._listRibbon.Items.Add(removeAllRibbon);
    }

    /// <summary>
    /// Sets the ListView headings.
    /// </summary>
    internal void SetListViewHeadings()
    {
      // Clears the columns and detaches DataContext while the columns change. It then creates new
      // renderer factories and templates, because the old ones may have been dropped by
      // OnDeactivate.
      this._lstDocumentsView.RemoveAllColumns();
      (this._lstDocumentsView.View as GridView).Columns.Clear();

      this._lstDocumentsView.DataContext = null;
      this._feSource = new FrameworkElementFactory(typeof(FieldPartRenderer));
      this._feDest = new FrameworkElementFactory(typeof(FieldPartRenderer));
      this._feDocName = new FrameworkElementFactory(typeof(FieldPartRenderer));
      this._dtSource = new DataTemplate(typeof(FieldPartRenderer));
      this._dtDest = new DataTemplate(typeof(FieldPartRenderer));
      this._dtDocName = new DataTemplate(typeof(FieldPartRenderer));

      // These table-only columns take positions 0 to 2 of every row: ItemIndex is the index into
      // the item's own collection, ItemType is the action, and ItemSubType tells which
      // sub-collection or mode the row comes from. RemoveSelectedItem and EditListViewItem read
      // positions 0 and 2, and the visible columns follow them.
      this._lstDocumentsView.AddColumnToTable("ItemIndex", typeof(int));
      this._lstDocumentsView.AddColumnToTable("ItemType", typeof(ActionTypes));
      this._lstDocumentsView.AddColumnToTable("ItemSubType", typeof(SubActionTypes));

      switch (this._documentWizardDefinition.SelectedAction)
      {
        case ActionTypes.Upload:
          // Upload: the visible Source, Destination and DocumentName columns sit at grid positions
          // 0 to 2. Each cell is a FieldPartRenderer bound to the data column named by the same
          // resource string, so the binding path must match the column name passed to AddColumn.
          this.SetBindingListViewHeadings_Upload_Download();

          this._feSource.SetValue(FieldPartRenderer.K2FieldProperty, new Binding(SourceCode.Workflow.Wizards.SharePoint.Documents.Resources.Resource.listView_Source));
          this._dtSource.VisualTree = this._feSource;
          (this._lstDocumentsView.View as GridView).Columns[0].CellTemplate = this._dtSource;

          this._feDest.SetValue(FieldPartRenderer.K2FieldProperty, new Binding(SourceCode.Workflow.Wizards.SharePoint.Documents.Resources.Resource.listView_Destination));
          this._dtDest.VisualTree = this._feDest;
          (this._lstDocumentsView.View as GridView).Columns[1].CellTemplate = this._dtDest;

          this._feDocName.SetValue(FieldPartRenderer.K2FieldProperty, new Binding(SourceCode.Workflow.Wizards.SharePoint.Documents.Resources.Resource.listView_DocumentName));
          this._dtDocName.VisualTree = this._feDocName;
          (this._lstDocumentsView.View as GridView).Columns[2].CellTemplate = this._dtDocName;

          break;

        case ActionTypes.Download:
          // Download uses the same three columns. Only the row content differs: the source holds
          // the URL and the destination holds a label.
          this.SetBindingListViewHeadings_Upload_Download();

          this._feSource.SetValue(FieldPartRenderer.K2FieldProperty, new Binding(SourceCode.Workflow.Wizards.SharePoint.Documents.Resources.Resource.listView_Source));
          this._dtSource.VisualTree = this._feSource;
          (this._lstDocumentsView.View as GridView).Columns[0].CellTemplate = this._dtSource;

          this._feDest.SetValue(FieldPartRenderer.K2FieldProperty, new Binding(SourceCode.Workflow.Wizards.SharePoint.Documents.Resources.Resource.listView_Destination));
          this._dtDest.VisualTree = this._feDest;
          (this._lstDocumentsView.View as GridView).Columns[1].CellTemplate = this._dtDest;

          this._feDocName.SetValue(FieldPartRenderer.K2FieldProperty, new Binding(SourceCode.Workflow.Wizards.SharePoint.Documents.Resources.Resource.listView_DocumentName));
          this._dtDocName.VisualTree = this._feDocName;
          (this._lstDocumentsView.View as GridView).Columns[2].CellTemplate = this._dtDocName;

          break;

        case ActionTypes.CreateFolder:
          // CreateFolder has a single folder name column that is 508 wide, the same as 180 + 180 +
          // 148 in the three-column layout.
          this._lstDocumentsView.AddColumn(SourceCode.Workflow.Wizards.SharePoint.Documents.Resources.Resource.listView_FolderName, 508, typeof(K2Field), false);

          this._feDocName.SetValue(FieldPartRenderer.K2FieldProperty, new Binding(SourceCode.Workflow.Wizards.SharePoint.Documents.Resources.Resource.listView_FolderName));
          this._dtDocName.VisualTree = this._feDocName;
          (this._lstDocumentsView.View as GridView).Columns[0].CellTemplate = this._dtDocName;

          break;
        case ActionTypes.CreateDocSet:
          // CreateDocSet has a single document set name column, bound in the same way as the
          // folder column.
          this._lstDocumentsView.AddColumn(SourceCode.Workflow.Wizards.SharePoint.Documents.Resources.Resource.listView_DocSetName, 508, typeof(K2Field), false);

          this._feDocName.SetValue(FieldPartRenderer.K2FieldProperty, new Binding(SourceCode.Workflow.Wizards.SharePoint.Documents.Resources.Resource.listView_DocSetName));
          this._dtDocName.VisualTree = this._feDocName;
          (this._lstDocumentsView.View as GridView).Columns[0].CellTemplate = this._dtDocName;

          break;
        default:
          // Copy, Move, the metadata actions, check-in, check-out, undo check-out and delete all
          // show one document name column.
          this._lstDocumentsView.AddColumn(SourceCode.Workflow.Wizards.SharePoint.Documents.Resources.Resource.listView_DocumentName, 508, typeof(K2Field), false);

          this._feDocName.SetValue(FieldPartRenderer.K2FieldProperty, new Binding(SourceCode.Workflow.Wizards.SharePoint.Documents.Resources.Resource.listView_DocumentName));
          this._dtDocName.VisualTree = this._feDocName;
          (this._lstDocumentsView.View as GridView).Columns[0].CellTemplate = this._dtDocName;

          break;
      }

      // The data context is set again only after every column and template is in place.
      this._lstDocumentsView.DataContext = this._lstDocumentsView.Data;
    }

    /// <summary>
    /// Adds the three visible columns shared by Upload and Download, with widths 180, 180 and 148,
    /// which add up to 508.
    /// </summary>
    internal void SetBindingListViewHeadings_Upload_Download()
    {
      this._lstDocumentsView.AddColumn(SourceCode.Workflow.Wizards.SharePoint.Documents.Resources.Resource.listView_Source, 180, typeof(K2Field), false);
      this._lstDocumentsView.AddColumn(SourceCode.Workflow.Wizards.SharePoint.Documents.Resources.Resource.listView_Destination, 180, typeof(K2Field), false);
      this._lstDocumentsView.AddColumn(SourceCode.Workflow.Wizards.SharePoint.Documents.Resources.Resource.listView_DocumentName, 148, typeof(K2Field), false);
    }

    /// <summary>
    /// Sets the title bar, info bar and help index.
    /// </summary>
    internal void SetBarDetails()
    {
      // Sets the title and info bar text for the selected action. An action with no case here
      // leaves both unchanged.
      switch (this._documentWizardDefinition.SelectedAction)
      {
        case ActionTypes.Upload:
          this.TitleBarContent = SourceCode.Workflow.Wizards.SharePoint.Documents.Resources.Resource.TitleBar_MaintainDoc_Upload;
          this.InfoBarContent = SourceCode.Workflow.Wizards.SharePoint.Documents.Resources.Resource.InfoBarDesc_MaintainDoc_Upload;
          break;
        case ActionTypes.Download:
          this.TitleBarContent = SourceCode.Workflow.Wizards.SharePoint.Documents.Resources.Resource.TitleBar_MaintainDoc_Download;
          this.InfoBarContent = SourceCode.Workflow.Wizards.SharePoint.Documents.Resources.Resource.InfoBarDesc_MaintainDoc_Download;
          break;
        case ActionTypes.CreateFolder:
          this.TitleBarContent = SourceCode.Workflow.Wizards.SharePoint.Documents.Resources.Resource.TitleBar_MaintainDoc_CreateFolder;
          this.InfoBarContent = SourceCode.Workflow.Wizards.SharePoint.Documents.Resources.Resource.InfoBarDesc_MaintainDoc_CreateFolder;
          break;
        case ActionTypes.CreateDocSet:
          this.TitleBarContent = SourceCode.Workflow.Wizards.SharePoint.Documents.Resources.Resource.TitleBar_MaintainDoc_CreateDocSet;
          this.InfoBarContent = SourceCode.Workflow.Wizards.SharePoint.Documents.Resources.Resource.InfoBarDesc_MaintainDoc_CreateDocSet;
          break;
        case ActionTypes.Copy:
          this.TitleBarContent = SourceCode.Workflow.Wizards.SharePoint.Documents.Resources.Resource.TitleBar_MaintainDoc_Copy;
          this.InfoBarContent = SourceCode.Workflow.Wizards.SharePoint.Documents.Resources.Resource.InfoBarDesc_MaintainDoc_Copy;
          break;
        case ActionTypes.Move:
          this.TitleBarContent = SourceCode.Workflow.Wizards.SharePoint.Documents.Resources.Resource.TitleBar_MaintainDoc_Move;
          this.InfoBarContent = SourceCode.Workflow.Wizards.SharePoint.Documents.Resources.Resource.InfoBarDesc_MaintainDoc_Move;
          break;
        case ActionTypes.UpdateMetaData:
          this.TitleBarContent = SourceCode.Workflow.Wizards.SharePoint.Documents.Resources.Resource.TitleBar_MaintainDoc_UpdateMetaData;
          this.InfoBarContent = SourceCode.Workflow.Wizards.SharePoint.Documents.Resources.Resource.InfoBarDesc_MaintainDoc_UpdateMetaData;
          break;
        case ActionTypes.LoadMetaData:
          this.TitleBarContent = SourceCode.Workflow.Wizards.SharePoint.Documents.Resources.Resource.TitleBar_MaintainDoc_LoadMetaData;
          this.InfoBarContent = SourceCode.Workflow.Wizards.SharePoint.Documents.Resources.Resource.InfoBarDesc_MaintainDoc_LoadMetaData;
          break;
        case ActionTypes.CheckIn:
          this.TitleBarContent = SourceCode.Workflow.Wizards.SharePoint.Documents.Resources.Resource.TitleBar_MaintainDoc_CheckIn;
          this.InfoBarContent = SourceCode.Workflow.Wizards.SharePoint.Documents.Resources.Resource.InfoBarDesc_MaintainDoc_CheckIn;
          break;
        case ActionTypes.CheckOut:
          this.TitleBarContent = SourceCode.Workflow.Wizards.SharePoint.Documents.Resources.Resource.TitleBar_MaintainDoc_CheckOut;
          this.InfoBarContent = SourceCode.Workflow.Wizards.SharePoint.Documents.Resources.Resource.InfoBarDesc_MaintainDoc_CheckOut;
          break;
        case ActionTypes.UndoCheckOut:
          this.TitleBarContent = SourceCode.Workflow.Wizards.SharePoint.Documents.Resources.Resource.TitleBar_MaintainDoc_UndoCheckOut;
          this.InfoBarContent = SourceCode.Workflow.Wizards.SharePoint.Documents.Resources.Resource.InfoBarDesc_MaintainDoc_CheckOut;
          break;
        case ActionTypes.Delete:
          this.TitleBarContent = SourceCode.Workflow.Wizards.SharePoint.Documents.Resources.Resource.TitleBar_MaintainDoc_Delete;
          this.InfoBarContent = SourceCode.Workflow.Wizards.SharePoint.Documents.Resources.Resource.InfoBarDesc_MaintainDoc_Delete;
          break;
      }
    }

    /// <summary>
    /// Populates the ListView items.
    /// </summary>
    internal void PopulateListViewItems()
    {
      // Clears the rows, then adds one row for each entry of the current action's collections,
      // using the loop counter as ItemIndex. Upload and Download add file-system rows first, then
      // K2 field rows, then XML attachment rows, and each sub-collection counts from 0. Example:
      // two file-system items and one K2 field item give rows (0, FileSystem), (1, FileSystem) and
      // (0, K2Field).
      this._lstDocumentsView.RemoveAllRows();

      switch (this._documentWizardDefinition.SelectedAction)
      {
        case ActionTypes.Upload:
          if (EventItem.UploadFileSystemColl.Count > 0)
          {
            for (int i = 0; i < EventItem.UploadFileSystemColl.Count; i++)
            {
              this.AddUploadFileSystemItem(i);
            }
          }

          if (EventItem.UploadK2FieldColl.Count > 0)
          {
            for (int i = 0; i < EventItem.UploadK2FieldColl.Count; i++)
            {
              this.AddUploadFieldsItem(i);
            }
          }

          if (EventItem.UploadXmlAttColl.Count > 0)
          {
            for (int i = 0; i < EventItem.UploadXmlAttColl.Count; i++)
            {
              this.AddUploadXmlAttachment(i);
            }
          }

          break;

        case ActionTypes.Download:
          if (EventItem.DownloadFileSystemColl.Count > 0)
          {
            for (int i = 0; i < EventItem.DownloadFileSystemColl.Count; i++)
            {
              this.AddDownloadFileSystemItem(i);
            }
          }

          if (EventItem.DownloadK2FieldColl.Count > 0)
          {
            for (int i = 0; i < EventItem.DownloadK2FieldColl.Count; i++)
            {
              this.AddDownloadFieldsItem(i);
            }
          }

          if (EventItem.DownloadXmlAttColl.Count > 0)
          {
            for (int i = 0; i < EventItem.DownloadXmlAttColl.Count; i++)
            {
              this.AddDownloadXmlAttachment(i);
            }
          }

          break;

        case ActionTypes.CreateFolder:
          if (EventItem.CreateFolderColl.Count > 0)
          {
            for (int i = 0; i < EventItem.CreateFolderColl.Count; i++)
            {
              this.AddCreateFolder(i);
            }
          }
          break;

        case ActionTypes.CreateDocSet:
          if (EventItem.CreateDocSetColl.Count > 0)
          {
            for (int i = 0; i < EventItem.CreateDocSetColl.Count; i++)
            {
              this.AddCreateDocSet(i);
            }
          }
          break;

        case ActionTypes.Move:
          if (EventItem.MoveColl.Count > 0)
          {
            for (int i = 0; i < EventItem.MoveColl.Count; i++)
            {
              this.AddDocMove(i);
            }
          }

          break;

        case ActionTypes.Copy:
          if (EventItem.CopyColl.Count > 0)
          {
            for (int i = 0; i < EventItem.CopyColl.Count; i++)
            {
              this.AddDocCopy(i);
            }
          }

          break;

        case ActionTypes.UpdateMetaData:
          if (EventItem.UpdateMetaDataColl.Count > 0)
          {
            for (int i = 0; i < EventItem.UpdateMetaDataColl.Count; i++)
            {
              this.AddUpdateDocMetaDataItem(i);
            }
          }

          break;

        case ActionTypes.LoadMetaData:
          if (EventItem.LoadMetaDataColl.Count > 0)
          {
            for (int i = 0; i < EventItem.LoadMetaDataColl.Count; i++)
            {
              this.AddLoadDocMetaDataItem(i);
            }
          }

          break;

        case ActionTypes.CheckIn:
          if (EventItem.CheckInColl.Count > 0)
          {
            for (int i = 0; i < EventItem.CheckInColl.Count; i++)
            {
              this.AddDocCheckInItem(i);
            }
          }

          break;

        case ActionTypes.CheckOut:
          if (EventItem.CheckOutColl.Count > 0)
          {
            for (int i = 0; i < EventItem.CheckOutColl.Count; i++)
            {
              this.AddDocCheckOutItem(i);
            }
          }

          break;

        case ActionTypes.UndoCheckOut:
          if (EventItem.UndoCheckOutColl.Count > 0)
          {
            for (int i = 0; i < EventItem.UndoCheckOutColl.Count; i++)
            {
              this.AddUndoDocCheckOutItem(i);
            }
          }

          break;

        case ActionTypes.Delete:
          if (EventItem.DeletionColl.Count > 0)
          {
            for (int i = 0; i < EventItem.DeletionColl.Count; i++)
            {
              this.AddDocDeletionItem(i);
            }
          }

          break;
      }

      // When rows exist, clears the selection and any earlier required-value error. When there are
      // none, an earlier validation error stays visible.
      if (!this._lstDocumentsView.Items.Count.Equals(0))
      {
        this._lstDocumentsView.SelectedItems.Clear();
        this.HideK2Error(this._lstDocumentsView);
      }
    }

    /// <summary>
    /// Uses the button indexes from InitRibbon: Add is 0, Edit 2, Remove Single 4 and Remove All 6.
    /// Add is always enabled, Remove All needs at least one row, and Edit and Remove Single need a
    /// selection. Example: with three rows and no selection, Add and Remove All are enabled and
    /// Edit and Remove Single are disabled.
    /// </summary>
    internal void ToggleRibbonOptions()
    {
      // enable or disable the Ribbon Buttons
      (this._listRibbon.Items[0] as K2RibbonItem).IsEnabled = true;   // Add

      if (this._lstDocumentsView.Items.Count > 0)
      {
        (this._listRibbon.Items[2] as K2RibbonItem).IsEnabled = true;  // Edit
        (this._listRibbon.Items[4] as K2RibbonItem).IsEnabled = true;  // Remove Single
        (this._listRibbon.Items[6] as K2RibbonItem).IsEnabled = true;  // Remove All
      }
      else
      {
        (this._listRibbon.Items[2] as K2RibbonItem).IsEnabled = false;
        (this._listRibbon.Items[4] as K2RibbonItem).IsEnabled = false;
        (this._listRibbon.Items[6] as K2RibbonItem).IsEnabled = false;
      }

      // A selection enables Edit and Remove Single, and the return skips the disabling below.
      if (!this._lstDocumentsView.SelectedIndex.Equals(-1))
      {
        (this._listRibbon.Items[2] as K2RibbonItem).IsEnabled = true;  // Edit
        (this._listRibbon.Items[4] as K2RibbonItem).IsEnabled = true;  // Remove
        return;
      }

      (this._listRibbon.Items[2] as K2RibbonItem).IsEnabled = false;  // Edit
      (this._listRibbon.Items[4] as K2RibbonItem).IsEnabled = false;  // Remove
    }

    /// <summary>
    /// Builds a six-value row: the hidden index, action and sub-type, then a "from file system"
    /// source label, the full destination URL and the document name. The label must be cloned into
    /// row[3] before GetK2FieldFullURL runs, because that call clears _tmpK2Field and leaves the
    /// URL parts in it.
    /// </summary>
    internal void AddUploadFileSystemItem(int itemIndex)
    {
      object[] row = new object[6];

      this._tmpK2Field.Parts.Clear();
      this._tmpK2Field.Parts.Add(new ValueTypePart(SourceCode.Workflow.Wizards.SharePoint.Documents.Resources.Resource.lvItemFromFileSystem));

      row[0] = itemIndex;
      row[1] = ActionTypes.Upload;
      row[2] = SubActionTypes.FileSystem;
      row[3] = this._tmpK2Field.Clone<K2Field>();
      row[4] = this.GetK2FieldFullURL(EventItem.UploadFileSystemColl[itemIndex].SPSUrl, EventItem.UploadFileSystemColl[itemIndex].DocumentLibrary);
      row[5] = EventItem.UploadFileSystemColl[itemIndex].DocumentName;

      this._lstDocumentsView.AddRow(row);
    }

    /// <summary>
    /// Same layout as the file-system row, but with the K2 field source label. The label is again
    /// cloned before the URL call reuses the scratch field.
    /// </summary>
    internal void AddUploadFieldsItem(int itemIndex)
    {
      object[] row = new object[6];

      this._tmpK2Field.Parts.Clear();
      this._tmpK2Field.Parts.Add(new ValueTypePart(SourceCode.Workflow.Wizards.SharePoint.Documents.Resources.Resource.lvItemFromK2Field));

      row[0] = itemIndex;
      row[1] = ActionTypes.Upload;
      row[2] = SubActionTypes.K2Field;
      row[3] = this._tmpK2Field.Clone<K2Field>();
      row[4] = this.GetK2FieldFullURL(EventItem.UploadK2FieldColl[itemIndex].SPSUrl, EventItem.UploadK2FieldColl[itemIndex].DocumentLibrary);
      row[5] = EventItem.UploadK2FieldColl[itemIndex].DocumentName;

      this._lstDocumentsView.AddRow(row);
    }

    /// <summary>
    /// Same layout, with an XML attachment source label. The document name column shows either the
    /// document name or a generated-names label followed by the attachment field's parts.
    /// </summary>
    internal void AddUploadXmlAttachment(int itemIndex)
    {
      object[] row = new object[6];

      this._tmpK2Field.Parts.Clear();
      this._tmpK2Field.Parts.Add(new ValueTypePart(SourceCode.Workflow.Wizards.SharePoint.Documents.Resources.Resource.lvItemFromXMLAttachment));

      row[0] = itemIndex;
      row[1] = ActionTypes.Upload;
      row[2] = SubActionTypes.XmlAttachment;
      row[3] = this._tmpK2Field.Clone<K2Field>();
      row[4] = this.GetK2FieldFullURL(EventItem.UploadXmlAttColl[itemIndex].SPSUrl, EventItem.UploadXmlAttColl[itemIndex].DocumentLibrary);

      // A NameListField that is null or has parts leads to the generated-names label; only an
      // existing but empty NameListField shows DocumentName. Example: null gives the label, zero
      // parts gives DocumentName, and one part gives the label.
      if (EventItem.UploadXmlAttColl[itemIndex].NameListField == null || EventItem.UploadXmlAttColl[itemIndex].NameListField.Parts.Count > 0)
      {
        // _tmpK2Field still holds the URL parts from GetK2FieldFullURL, so it is cleared before
        // the label is added.
        this._tmpK2Field.Parts.Clear();
        this._tmpK2Field.Parts.Add(new ValueTypePart(SourceCode.Workflow.Wizards.SharePoint.Documents.Resources.Resource.lvItremGenNames));
        // The label is cloned first and then extended, so AddRange changes the row's copy and not
        // the scratch field.
        row[5] = this._tmpK2Field.Clone<K2Field>();
        (row[5] as K2Field).Parts.AddRange(EventItem.UploadXmlAttColl[itemIndex].UploadAttachmentField.Parts.ToArray());
      }
      else
      {
        row[5] = EventItem.UploadXmlAttColl[itemIndex].DocumentName;
      }

      this._lstDocumentsView.AddRow(row);
    }

    /// <summary>
    /// Four-value row: the three hidden values plus the folder name. The sub-type is always
    /// Settings.
    /// </summary>
    internal void AddCreateFolder(int itemIndex)
    {
      object[] row = new object[4];
      row[0] = itemIndex;
      row[1] = ActionTypes.CreateFolder;
      row[2] = SubActionTypes.Settings;
      row[3] = EventItem.CreateFolderColl[itemIndex].FolderName;

      this._lstDocumentsView.AddRow(row);
    }

    /// <summary>
    /// Four-value row holding the document set name, with the sub-type always Settings.
    /// </summary>
    internal void AddCreateDocSet(int itemIndex)
    {
      object[] row = new object[4];
      row[0] = itemIndex;
      row[1] = ActionTypes.CreateDocSet;
      row[2] = SubActionTypes.Settings;
      row[3] = EventItem.CreateDocSetColl[itemIndex].DocSetName;

      this._lstDocumentsView.AddRow(row);
    }

    /// <summary>
    /// For downloads the URL is the source, so it is computed first and returned as a clone. The
    /// scratch field can then be cleared and reused for the "to file system" destination label.
    /// </summary>
    internal void AddDownloadFileSystemItem(int itemIndex)
    {
      object[] row = new object[6];

      row[0] = itemIndex;
      row[1] = ActionTypes.Download;
      row[2] = SubActionTypes.FileSystem;
      row[3] = this.GetK2FieldFullURL(EventItem.DownloadFileSystemColl[itemIndex].SPSUrl, EventItem.DownloadFileSystemColl[itemIndex].DocumentLibrary);
      this._tmpK2Field.Parts.Clear();
      this._tmpK2Field.Parts.Add(new ValueTypePart(SourceCode.Workflow.Wizards.SharePoint.Documents.Resources.Resource.lvItemToFileSystem));
      row[4] = this._tmpK2Field.Clone<K2Field>();
      row[5] = EventItem.DownloadFileSystemColl[itemIndex].DocumentName;

      this._lstDocumentsView.AddRow(row);
    }

    /// <summary>
    /// Same order as the file-system download row, with the "to K2 field" destination label.
    /// </summary>
    internal void AddDownloadFieldsItem(int itemIndex)
    {
      object[] row = new object[6];

      row[0] = itemIndex;
      row[1] = ActionTypes.Download;
      row[2] = SubActionTypes.K2Field;
      row[3] = this.GetK2FieldFullURL(EventItem.DownloadK2FieldColl[itemIndex].SPSUrl, EventItem.DownloadK2FieldColl[itemIndex].DocumentLibrary);
      this._tmpK2Field.Parts.Clear();
      this._tmpK2Field.Parts.Add(new ValueTypePart(SourceCode.Workflow.Wizards.SharePoint.Documents.Resources.Resource.lvItemToK2Field));
      row[4] = this._tmpK2Field.Clone<K2Field>();
      row[5] = EventItem.DownloadK2FieldColl[itemIndex].DocumentName;

      this._lstDocumentsView.AddRow(row);
    }

    /// <summary>
    /// Same order again, with the "to XML attachment" destination label.
    /// </summary>
    internal void AddDownloadXmlAttachment(int itemIndex)
    {
      object[] row = new object[6];

      row[0] = itemIndex;
      row[1] = ActionTypes.Download;
      row[2] = SubActionTypes.XmlAttachment;
      row[3] = this.GetK2FieldFullURL(EventItem.DownloadXmlAttColl[itemIndex].SPSUrl, EventItem.DownloadXmlAttColl[itemIndex].DocumentLibrary);
      this._tmpK2Field.Parts.Clear();
      this._tmpK2Field.Parts.Add(new ValueTypePart(SourceCode.Workflow.Wizards.SharePoint.Documents.Resources.Resource.lvItemToXMLAttachment));
      row[4] = this._tmpK2Field.Clone<K2Field>();
      row[5] = EventItem.DownloadXmlAttColl[itemIndex].DocumentName;

      this._lstDocumentsView.AddRow(row);
    }

    /// <summary>
    /// UsePartOfProcessItems decides what the row shows. When it is set, the sub-type is
    /// ProcessField and the row shows the process field; otherwise the sub-type is Settings and the
    /// row shows the document name. EditListViewItem uses the same flag to choose the modal.
    /// </summary>
    internal void AddDocCopy(int itemIndex)
    {
      object[] row = new object[4];
      row[0] = itemIndex;
      row[1] = ActionTypes.Copy;

      if (EventItem.CopyColl[itemIndex].UsePartOfProcessItems)
      {
        row[2] = SubActionTypes.ProcessField;
        row[3] = EventItem.CopyColl[itemIndex].ProcessField;
      }
      else
      {
        row[2] = SubActionTypes.Settings;
        row[3] = EventItem.CopyColl[itemIndex].DocumentName;
      }

      this._lstDocumentsView.AddRow(row);
    }

    /// <summary>
    /// Same choice as the copy row, applied to the move collection.
    /// </summary>
    internal void AddDocMove(int itemIndex)
    {
      object[] row = new object[4];
      row[0] = itemIndex;
      row[1] = ActionTypes.Move;

      if (EventItem.MoveColl[itemIndex].UsePartOfProcessItems)
      {
        row[2] = SubActionTypes.ProcessField;
        row[3] = EventItem.MoveColl[itemIndex].ProcessField;
      }
      else
      {
        row[2] = SubActionTypes.Settings;
        row[3] = EventItem.MoveColl[itemIndex].DocumentName;
      }

      this._lstDocumentsView.AddRow(row);
    }

    /// <summary>
    /// Same choice, applied to the update-metadata collection.
    /// </summary>
    internal void AddUpdateDocMetaDataItem(int itemIndex)
    {
      object[] row = new object[4];
      row[0] = itemIndex;
      row[1] = ActionTypes.UpdateMetaData;

      if (EventItem.UpdateMetaDataColl[itemIndex].UsePartOfProcessItems)
      {
        row[2] = SubActionTypes.ProcessField;
        row[3] = EventItem.UpdateMetaDataColl[itemIndex].ProcessField;
      }
      else
      {
        row[2] = SubActionTypes.Settings;
        row[3] = EventItem.UpdateMetaDataColl[itemIndex].DocumentName;
      }

      this._lstDocumentsView.AddRow(row);
    }

    /// <summary>
    /// Load-metadata rows are always Settings and show the document name; there is no process-field
    /// variant.
    /// </summary>
    internal void AddLoadDocMetaDataItem(int itemIndex)
    {
      object[] row = new object[4];
      row[0] = itemIndex;
      row[1] = ActionTypes.LoadMetaData;
      row[2] = SubActionTypes.Settings;
      row[3] = EventItem.LoadMetaDataColl[itemIndex].DocumentName;

      this._lstDocumentsView.AddRow(row);
    }

    /// <summary>
    /// Same process-field or settings choice, applied to the check-in collection.
    /// </summary>
    internal void AddDocCheckInItem(int itemIndex)
    {
      object[] row = new object[4];
      row[0] = itemIndex;
      row[1] = ActionTypes.CheckIn;

      if (EventItem.CheckInColl[itemIndex].UsePartOfProcessItems)
      {
        row[2] = SubActionTypes.ProcessField;
        row[3] = EventItem.CheckInColl[itemIndex].ProcessField;
      }
      else
      {
        row[2] = SubActionTypes.Settings;
        row[3] = EventItem.CheckInColl[itemIndex].DocumentName;
      }

      this._lstDocumentsView.AddRow(row);
    }

    /// <summary>
    /// Same choice, applied to the check-out collection.
    /// </summary>
    internal void AddDocCheckOutItem(int itemIndex)
    {
      object[] row = new object[4];
      row[0] = itemIndex;
      row[1] = ActionTypes.CheckOut;

      if (EventItem.CheckOutColl[itemIndex].UsePartOfProcessItems)
      {
        row[2] = SubActionTypes.ProcessField;
        row[3] = EventItem.CheckOutColl[itemIndex].ProcessField;
      }
      else
      {
        row[2] = SubActionTypes.Settings;
        row[3] = EventItem.CheckOutColl[itemIndex].DocumentName;
      }

      this._lstDocumentsView.AddRow(row);
    }

    /// <summary>
    /// Same choice, applied to the undo-check-out collection.
    /// </summary>
    internal void AddUndoDocCheckOutItem(int itemIndex)
    {
      object[] row = new object[4];
      row[0] = itemIndex;
      row[1] = ActionTypes.UndoCheckOut;

      if (EventItem.UndoCheckOutColl[itemIndex].UsePartOfProcessItems)
      {
        row[2] = SubActionTypes.ProcessField;
        row[3] = EventItem.UndoCheckOutColl[itemIndex].ProcessField;
      }
      else
      {
        row[2] = SubActionTypes.Settings;
        row[3] = EventItem.UndoCheckOutColl[itemIndex].DocumentName;
      }

      this._lstDocumentsView.AddRow(row);
    }

    /// <summary>
    /// Same choice, applied to the deletion collection.
    /// </summary>
    internal void AddDocDeletionItem(int itemIndex)
    {
      object[] row = new object[4];
      row[0] = itemIndex;
      row[1] = ActionTypes.Delete;

      if (EventItem.DeletionColl[itemIndex].UsePartOfProcessItems)
      {
        row[2] = SubActionTypes.ProcessField;
        row[3] = EventItem.DeletionColl[itemIndex].ProcessField;
      }
      else
      {
        row[2] = SubActionTypes.Settings;
        row[3] = EventItem.DeletionColl[itemIndex].DocumentName;
      }

      this._lstDocumentsView.AddRow(row);
    }

    /// <summary>
    /// Removes the collection entry behind one row, without touching the rows; callers rebuild them
    /// afterwards. Upload and Download read the sub-type to choose among their three
    /// sub-collections, and other actions have a single collection. Example: the row (0, Upload,
    /// K2Field) removes UploadK2FieldColl[0] and leaves UploadFileSystemColl[0] in place.
    /// </summary>
    internal void RemoveSelectedItem(DataRowView selectedItem)
    {
      SubActionTypes subActionType = SubActionTypes.Settings;
      // The cell holds the int that the row builders stored; ToString and Parse turn it back into
      // a collection index.
      int selectedIndex = int.Parse(selectedItem[0].ToString());

      switch (this._state)
      {
        case ActionTypes.Upload:
          // The stored enum's name, for example "FileSystem", parses back to the same
          // SubActionTypes value.
          subActionType = (SubActionTypes)Enum.Parse(typeof(SubActionTypes), selectedItem[2].ToString());

          switch (subActionType)
          {
            case SubActionTypes.FileSystem:
              EventItem.UploadFileSystemColl.Remove(EventItem.UploadFileSystemColl[selectedIndex]);
              break;
            case SubActionTypes.K2Field:
              EventItem.UploadK2FieldColl.Remove(EventItem.UploadK2FieldColl[selectedIndex]);
              break;
            case SubActionTypes.XmlAttachment:
              EventItem.UploadXmlAttColl.Remove(EventItem.UploadXmlAttColl[selectedIndex]);
              break;
          }

          break;

        case ActionTypes.Download:
          subActionType = (SubActionTypes)Enum.Parse(typeof(SubActionTypes), selectedItem[2].ToString());

          switch (subActionType)
          {
            case SubActionTypes.FileSystem:
              EventItem.DownloadFileSystemColl.Remove(EventItem.DownloadFileSystemColl[selectedIndex]);
              break;
            case SubActionTypes.K2Field:
              EventItem.DownloadK2FieldColl.Remove(EventItem.DownloadK2FieldColl[selectedIndex]);
              break;
            case SubActionTypes.XmlAttachment:
              EventItem.DownloadXmlAttColl.Remove(EventItem.DownloadXmlAttColl[selectedIndex]);
              break;
          }

          break;

        case ActionTypes.CreateFolder:
          EventItem.CreateFolderColl.Remove(EventItem.CreateFolderColl[selectedIndex]);
          break;

        case ActionTypes.CreateDocSet:
          EventItem.CreateDocSetColl.Remove(EventItem.CreateDocSetColl[selectedIndex]);
          break;

        case ActionTypes.Move:
          EventItem.MoveColl.Remove(EventItem.MoveColl[selectedIndex]);
          break;

        case ActionTypes.Copy:
          EventItem.CopyColl.Remove(EventItem.CopyColl[selectedIndex]);
          break;

        case ActionTypes.UpdateMetaData:
          EventItem.UpdateMetaDataColl.Remove(EventItem.UpdateMetaDataColl[selectedIndex]);
          break;

        case ActionTypes.LoadMetaData:
          EventItem.LoadMetaDataColl.Remove(EventItem.LoadMetaDataColl[selectedIndex]);
          break;

        case ActionTypes.CheckIn:
          EventItem.CheckInColl.Remove(EventItem.CheckInColl[selectedIndex]);
          break;

        case ActionTypes.CheckOut:
          EventItem.CheckOutColl.Remove(EventItem.CheckOutColl[selectedIndex]);
          break;

        case ActionTypes.UndoCheckOut:
          EventItem.UndoCheckOutColl.Remove(EventItem.UndoCheckOutColl[selectedIndex]);
          break;

        case ActionTypes.Delete:
          EventItem.DeletionColl.Remove(EventItem.DeletionColl[selectedIndex]);
          break;
      }
    }

    /// <summary>
    /// Runs only when a row is selected. The ItemIndex of _selectedRow becomes SelectedItemID,
    /// which marks the modal as an edit (adds use -1). The stored entry at that index is cloned,
    /// and the modal is chosen by action and sub-type, or by the process-field flag. Then the
    /// modal's handlers are attached and it is shown.
    /// </summary>
    internal void EditListViewItem()
    {
      if (!this._lstDocumentsView.SelectedIndex.Equals(-1))
      {
        SubActionTypes subActionType = SubActionTypes.Settings;
        this._modalCanceled = false;
        // Reads from _selectedRow, not from the current SelectedItem, so it relies on the last
        // single selection.
        this._documentWizardDefinition.SelectedItemID = int.Parse(this._selectedRow[0].ToString());

        switch (this._state)
        {
          case ActionTypes.Upload:
            subActionType = (SubActionTypes)Enum.Parse(typeof(SubActionTypes), this._selectedRow[2].ToString());

            switch (subActionType)
            {
              case SubActionTypes.FileSystem:
                this._documentWizardDefinition.SubActionType = SubActionTypes.FileSystem;
                // The clone gets EventItem as its ParentContainer and becomes CurrentItem, so the
                // modal edits the copy and not the collection entry.
                this._clonedUploadFileSystemItem = EventItem.UploadFileSystemColl[this._documentWizardDefinition.SelectedItemID].Clone<UploadFileSystemItem>();
                this._clonedUploadFileSystemItem.ParentContainer = EventItem;
                this._documentWizardDefinition.CurrentItem = this._clonedUploadFileSystemItem;
                this._modal = this.GetUploadFileSystemAndSettingsAndMetaDataModal();
                this._modal.SetTitle(SourceCode.Workflow.Wizards.SharePoint.Documents.Resources.Resource.DocumentEventWizardDisplayName);
                break;
              case SubActionTypes.K2Field:
                this._documentWizardDefinition.SubActionType = SubActionTypes.K2Field;
                this._clonedUploadK2FieldItem = EventItem.UploadK2FieldColl[this._documentWizardDefinition.SelectedItemID].Clone<UploadK2FieldItem>();
                this._clonedUploadK2FieldItem.ParentContainer = EventItem;
                this._documentWizardDefinition.CurrentItem = this._clonedUploadK2FieldItem;
                this._modal = this.GetUploadK2FieldAndSettingAndMetadataModal();
                this._modal.SetTitle(SourceCode.Workflow.Wizards.SharePoint.Documents.Resources.Resource.DocumentEventWizardDisplayName);
                break;
              case SubActionTypes.XmlAttachment:
                this._documentWizardDefinition.SubActionType = SubActionTypes.XmlAttachment;
                this._clonedUploadXmlAttItem = EventItem.UploadXmlAttColl[this._documentWizardDefinition.SelectedItemID].Clone<UploadXmlAttItem>();
                this._clonedUploadXmlAttItem.ParentContainer = EventItem;
                this._documentWizardDefinition.CurrentItem = this._clonedUploadXmlAttItem;
                // XML attachment upload items reuse the K2 field upload modal.
                this._modal = this.GetUploadK2FieldAndSettingAndMetadataModal();
                this._modal.SetTitle(SourceCode.Workflow.Wizards.SharePoint.Documents.Resources.Resource.DocumentEventWizardDisplayName);
                break;
            }

            break;

          case ActionTypes.Download:
            subActionType = (SubActionTypes)Enum.Parse(typeof(SubActionTypes), this._selectedRow[2].ToString());

            switch (subActionType)
            {
              case SubActionTypes.FileSystem:
                this._documentWizardDefinition.SubActionType = SubActionTypes.FileSystem;
                this._clonedDownloadFileSystemItem = EventItem.DownloadFileSystemColl[this._documentWizardDefinition.SelectedItemID].Clone<DownloadFileSystemItem>();
                this._clonedDownloadFileSystemItem.ParentContainer = EventItem;
                this._documentWizardDefinition.CurrentItem = this._clonedDownloadFileSystemItem;
                this._modal = this.GetSettingsAndDownloadFileSystemModal();
                this._modal.SetTitle(SourceCode.Workflow.Wizards.SharePoint.Documents.Resources.Resource.DocumentEventWizardDisplayName);
                break;
              case SubActionTypes.K2Field:
                this._documentWizardDefinition.SubActionType = SubActionTypes.K2Field;
                this._clonedDownloadK2FieldItem = EventItem.DownloadK2FieldColl[this._documentWizardDefinition.SelectedItemID].Clone<DownloadK2FieldItem>();
                this._clonedDownloadK2FieldItem.ParentContainer = EventItem;
                this._documentWizardDefinition.CurrentItem = this._clonedDownloadK2FieldItem;
                this._modal = this.GetSettingsAndDownloadK2FieldModal();
                this._modal.SetTitle(SourceCode.Workflow.Wizards.SharePoint.Documents.Resources.Resource.DocumentEventWizardDisplayName);
                break;
              case SubActionTypes.XmlAttachment:
                this._documentWizardDefinition.SubActionType = SubActionTypes.XmlAttachment;
                this._clonedDownloadXmlAttItem = EventItem.DownloadXmlAttColl[this._documentWizardDefinition.SelectedItemID].Clone<DownloadXmlAttItem>();
                this._clonedDownloadXmlAttItem.ParentContainer = EventItem;
                this._documentWizardDefinition.CurrentItem = this._clonedDownloadXmlAttItem;
                // XML attachment download items reuse the K2 field download modal.
                this._modal = this.GetSettingsAndDownloadK2FieldModal();
                this._modal.SetTitle(SourceCode.Workflow.Wizards.SharePoint.Documents.Resources.Resource.DocumentEventWizardDisplayName);
                break;
            }

            break;

          case ActionTypes.CreateFolder:
            this._clonedCreateFolderItem = EventItem.CreateFolderColl[this._documentWizardDefinition.SelectedItemID].Clone<CreateFolderItem>();
            this._clonedCreateFolderItem.ParentContainer = EventItem;
            this._documentWizardDefinition.CurrentItem = this._clonedCreateFolderItem;
            this._documentWizardDefinition.SubActionType = SubActionTypes.Settings;
            this._modal = this.GetCreateFolderModal();
            this._modal.SetTitle(SourceCode.Workflow.Wizards.SharePoint.Documents.Resources.Resource.DocumentEventWizardDisplayName);
            break;

          case ActionTypes.CreateDocSet:
            this._clonedCreateDocSetItem = EventItem.CreateDocSetColl[this._documentWizardDefinition.SelectedItemID].Clone<CreateDocSetItem>();
            this._clonedCreateDocSetItem.ParentContainer = EventItem;
            this._documentWizardDefinition.CurrentItem = this._clonedCreateDocSetItem;
            this._documentWizardDefinition.SubActionType = SubActionTypes.Settings;
            this._modal = this.GetCreateFolderAndMetaDataModal();
            this._modal.SetTitle(SourceCode.Workflow.Wizards.SharePoint.Documents.Resources.Resource.DocumentEventWizardDisplayName);
            break;

          case ActionTypes.Copy:
            this._clonedCopyItem = EventItem.CopyColl[this._documentWizardDefinition.SelectedItemID].Clone<CopyItem>();
            this._clonedCopyItem.ParentContainer = EventItem;
            this._documentWizardDefinition.CurrentItem = this._clonedCopyItem;

            // The flag is read from the stored entry. Process-field items open the process-field
            // and settings pages; the rest open the two settings pages. SubActionType is set to
            // match.
            if (EventItem.CopyColl[this._documentWizardDefinition.SelectedItemID].UsePartOfProcessItems)
            {
              this._documentWizardDefinition.SubActionType = SubActionTypes.ProcessField;
              this._modal = this.GetProcessFieldAndSettingsModal();
            }
            else
            {
              this._documentWizardDefinition.SubActionType = SubActionTypes.Settings;
              this._modal = this.GetSettingsAndSettingsModal();
            }

            this._modal.SetTitle(SourceCode.Workflow.Wizards.SharePoint.Documents.Resources.Resource.DocumentEventWizardDisplayName);
            break;

          case ActionTypes.Move:
            this._clonedMoveItem = EventItem.MoveColl[this._documentWizardDefinition.SelectedItemID].Clone<MoveItem>();
            this._clonedMoveItem.ParentContainer = EventItem;
            this._documentWizardDefinition.CurrentItem = this._clonedMoveItem;

            if (EventItem.MoveColl[this._documentWizardDefinition.SelectedItemID].UsePartOfProcessItems)
            {
              this._documentWizardDefinition.SubActionType = SubActionTypes.ProcessField;
              this._modal = this.GetProcessFieldAndSettingsModal();
            }
            else
            {
              this._documentWizardDefinition.SubActionType = SubActionTypes.Settings;
              this._modal = this.GetSettingsAndSettingsModal();
            }

            this._modal.SetTitle(SourceCode.Workflow.Wizards.SharePoint.Documents.Resources.Resource.DocumentEventWizardDisplayName);
            break;

          case ActionTypes.UpdateMetaData:
            this._clonedUpdateMetaDataItem = EventItem.UpdateMetaDataColl[this._documentWizardDefinition.SelectedItemID].Clone<UpdateMetaDataItem>();
            this._clonedUpdateMetaDataItem.ParentContainer = EventItem;
            this._documentWizardDefinition.CurrentItem = this._clonedUpdateMetaDataItem;

            if (EventItem.UpdateMetaDataColl[this._documentWizardDefinition.SelectedItemID].UsePartOfProcessItems)
            {
              this._documentWizardDefinition.SubActionType = SubActionTypes.ProcessField;
              this._modal = this.GetProcessFieldAndMetaDataModal();
            }
            else
            {
              this._documentWizardDefinition.SubActionType = SubActionTypes.Settings;
              this._modal = this.GetSettingsAndMetaDataModal();
            }

            this._modal.SetTitle(SourceCode.Workflow.Wizards.SharePoint.Documents.Resources.Resource.DocumentEventWizardDisplayName);
            break;

          case ActionTypes.LoadMetaData:
            this._clonedLoadMetaDataItem = EventItem.LoadMetaDataColl[this._documentWizardDefinition.SelectedItemID].Clone<LoadMetaDataItem>();
            this._clonedLoadMetaDataItem.ParentContainer = EventItem;
            this._documentWizardDefinition.CurrentItem = this._clonedLoadMetaDataItem;
            // LoadMetaData always opens the settings and metadata pages, and SubActionType is not
            // set for it here.
            this._modal = this.GetSettingsAndMetaDataModal();
            this._modal.SetTitle(SourceCode.Workflow.Wizards.SharePoint.Documents.Resources.Resource.DocumentEventWizardDisplayName);
            break;

          case ActionTypes.CheckIn:
            this._clonedCheckInItem = EventItem.CheckInColl[this._documentWizardDefinition.SelectedItemID].Clone<CheckInItem>();
            this._clonedCheckInItem.ParentContainer = EventItem;
            this._documentWizardDefinition.CurrentItem = this._clonedCheckInItem;

            if (EventItem.CheckInColl[this._documentWizardDefinition.SelectedItemID].UsePartOfProcessItems)
            {
              this._documentWizardDefinition.SubActionType = SubActionTypes.ProcessField;
              this._modal = this.GetProcessFieldAndCheckInDetailsModal();
            }
            else
            {
              this._documentWizardDefinition.SubActionType = SubActionTypes.Settings;
              this._modal = this.GetSettingsAndCheckInDetailModal();
            }

            this._modal.SetTitle(SourceCode.Workflow.Wizards.SharePoint.Documents.Resources.Resource.DocumentEventWizardDisplayName);
            break;

          case ActionTypes.CheckOut:
            this._clonedCheckOutItem = EventItem.CheckOutColl[this._documentWizardDefinition.SelectedItemID].Clone<CheckOutItem>();
            this._clonedCheckOutItem.ParentContainer = EventItem;
            this._documentWizardDefinition.CurrentItem = this._clonedCheckOutItem;

            if (EventItem.CheckOutColl[this._documentWizardDefinition.SelectedItemID].UsePartOfProcessItems)
            {
              this._documentWizardDefinition.SubActionType = SubActionTypes.ProcessField;
              this._modal = this.GetProcessFieldModal();
            }
            else
            {
              this._documentWizardDefinition.SubActionType = SubActionTypes.Settings;
              this._modal = this.GetSettingsModal();
            }

            this._modal.SetTitle(SourceCode.Workflow.Wizards.SharePoint.Documents.Resources.Resource.DocumentEventWizardDisplayName);
            break;

          case ActionTypes.UndoCheckOut:
            this._clonedUndoCheckOutItem = EventItem.UndoCheckOutColl[this._documentWizardDefinition.SelectedItemID].Clone<UndoCheckOutItem>();
            this._clonedUndoCheckOutItem.ParentContainer = EventItem;
            this._documentWizardDefinition.CurrentItem = this._clonedUndoCheckOutItem;

            if (EventItem.UndoCheckOutColl[this._documentWizardDefinition.SelectedItemID].UsePartOfProcessItems)
            {
              this._documentWizardDefinition.SubActionType = SubActionTypes.ProcessField;
              this._modal = this.GetProcessFieldModal();
            }
            else
            {
              this._documentWizardDefinition.SubActionType = SubActionTypes.Settings;
              this._modal = this.GetSettingsModal();
            }

            this._modal.SetTitle(SourceCode.Workflow.Wizards.SharePoint.Documents.Resources.Resource.DocumentEventWizardDisplayName);
            break;

          case ActionTypes.Delete:
            this._clonedDeletionItem = EventItem.DeletionColl[this._documentWizardDefinition.SelectedItemID].Clone<DeletionItem>();
            this._clonedDeletionItem.ParentContainer = EventItem;
            this._documentWizardDefinition.CurrentItem = this._clonedDeletionItem;

            if (EventItem.DeletionColl[this._documentWizardDefinition.SelectedItemID].UsePartOfProcessItems)
            {
              this._documentWizardDefinition.SubActionType = SubActionTypes.ProcessField;
              this._modal = this.GetProcessFieldModal();
            }
            else
            {
              this._documentWizardDefinition.SubActionType = SubActionTypes.Settings;
              this._modal = this.GetSettingsModal();
            }

            this._modal.SetTitle(SourceCode.Workflow.Wizards.SharePoint.Documents.Resources.Resource.DocumentEventWizardDisplayName);
            break;
        }

        // The handlers are attached to the newly created modal before it is shown, as on the add
        // paths.
        this._modal.CancelClicked += new EventHandler<ModalWindowButtonClickEventArgs>(this.modal_CancelClicked);
        this._modal.WindowClosed += new EventHandler(this.modal_WindowClosed);
        this._modal.Show();
      }
    }

    /// <summary>
    /// Joins a site URL field and a list field into one field, adding a "/" between them only when
    /// the URL's design-time value does not already end with one. Example: url "abc" and list
    /// "Docs" give "abc/Docs", and url "abc/" gives the same result. It returns a clone because
    /// _tmpK2Field is reused by the next call.
    /// </summary>
    internal K2Field GetK2FieldFullURL(K2Field url, K2Field list)
    {
      // list can be either document library/doc set/existed folder
      this._tmpK2Field.Parts.Clear();

      // URLs and Doc Lib/Folders/Doc Set should be in the correct format (ie: ending in a / when this happens)
      this._tmpK2Field.Parts.AddRange(url.Parts.ToArray());

      // The check uses the design-time value of the URL parts only, before the list parts are
      // added.
      if (!this._tmpK2Field.DesignTimeValue.EndsWith(@"/"))
      {
        this._tmpK2Field.Parts.Add(new ValueTypePart(@"/"));
      }

      this._tmpK2Field.Parts.AddRange(list.Parts.ToArray());

      return this._tmpK2Field.Clone<K2Field>();
    }

    /// <summary>
    /// Removes the list from grdMain before adding it again, because WPF does not allow an element
    /// that already has a parent to be added a second time. Repeated rebuilds therefore leave one
    /// list in row 2.
    /// </summary>
    internal void InitPageLayout()
    {
      if (this.grdMain.Children.Contains(this._lstDocumentsView))
      {
        this.grdMain.Children.Remove(this._lstDocumentsView);
      }

      Grid.SetRow(this._lstDocumentsView, 2);
      this.grdMain.Children.Add(this._lstDocumentsView);
    }

    #region Loading of Modals

    /// <summary>
    /// Each modal builder creates pages over the same Event and WizardData and gives them
    /// PropertyWizard. It opens them through ModalWindow.ShowModalWindow with the host window
    /// handle, the pages in array order, a fixed 560 by 380 size and the host's help service. This
    /// one shows upload file system, settings and metadata.
    /// </summary>
    private IModalWindow GetUploadFileSystemAndSettingsAndMetaDataModal()
    {
      IModalWindow modalWindow = null;

      UploadFileSystemPage uploadFileSystemPage = new UploadFileSystemPage(this.Event, this.WizardData);
      SettingsPage settingsPage = new SettingsPage(this.Event, this.WizardData, true, false);
      // The metadata page receives this page as its third argument.
      MetaDataPage metaDataPage = new MetaDataPage((this.Event), this.WizardData, this);

      uploadFileSystemPage.PropertyWizard = this.PropertyWizard;
      settingsPage.PropertyWizard = this.PropertyWizard;
      metaDataPage.PropertyWizard = this.PropertyWizard;

      modalWindow = ModalWindow.ShowModalWindow(this.PropertyWizard.Host.WindowHandle, new IWizardPage[] { uploadFileSystemPage, settingsPage, metaDataPage }, new Size(560, 380), false, WizardHelper.GetHelpService(this.PropertyWizard.Host.ServiceProvider));
      // ControlParentWindow can only be set once the window exists, since it comes from the
      // returned modal's window object.
      uploadFileSystemPage.ControlParentWindow = (Window)modalWindow.AvalonWindowObject;
      settingsPage.ControlParentWindow = (Window)modalWindow.AvalonWindowObject;
      return modalWindow;
    }

    /// <summary>
    /// Upload K2 field, settings and metadata pages. Also used for editing XML attachment upload
    /// items.
    /// </summary>
    private IModalWindow GetUploadK2FieldAndSettingAndMetadataModal()
    {
      IModalWindow modalWindow = null;

      UploadK2FieldPage uploadK2FieldPage = new UploadK2FieldPage((this.Event), this.WizardData);
      SettingsPage settingsPage = new SettingsPage(this.Event, this.WizardData, true, false);
      MetaDataPage metaDataPage = new MetaDataPage((this.Event), this.WizardData, this);

      uploadK2FieldPage.PropertyWizard = this.PropertyWizard;
      settingsPage.PropertyWizard = this.PropertyWizard;
      metaDataPage.PropertyWizard = this.PropertyWizard;

      modalWindow = ModalWindow.ShowModalWindow(this.PropertyWizard.Host.WindowHandle, new IWizardPage[] { uploadK2FieldPage, settingsPage, metaDataPage }, new Size(560, 380), false, WizardHelper.GetHelpService(this.PropertyWizard.Host.ServiceProvider));
      uploadK2FieldPage.ControlParentWindow = (Window)modalWindow.AvalonWindowObject;
      settingsPage.ControlParentWindow = (Window)modalWindow.AvalonWindowObject;
      return modalWindow;
    }

    /// <summary>
    /// Settings page first, then the download file-system page.
    /// </summary>
    private IModalWindow GetSettingsAndDownloadFileSystemModal()
    {
      IModalWindow modalWindow = null;

      SettingsPage settingsPage = new SettingsPage(this.Event, WizardData, false, false);
      DownloadFileSystemPage downloadFileSystemPage = new DownloadFileSystemPage((this.Event), this.WizardData);

      settingsPage.PropertyWizard = this.PropertyWizard;
      downloadFileSystemPage.PropertyWizard = this.PropertyWizard;

      modalWindow = ModalWindow.ShowModalWindow(this.PropertyWizard.Host.WindowHandle, new IWizardPage[] { settingsPage, downloadFileSystemPage }, new Size(560, 380), false, WizardHelper.GetHelpService(this.PropertyWizard.Host.ServiceProvider));
      settingsPage.ControlParentWindow = (Window)modalWindow.AvalonWindowObject;
      downloadFileSystemPage.ControlParentWindow = (Window)modalWindow.AvalonWindowObject;
      return modalWindow;
    }

    /// <summary>
    /// Settings page first, then the download K2 field page. Also used for editing XML attachment
    /// download items.
    /// </summary>
    private IModalWindow GetSettingsAndDownloadK2FieldModal()
    {
      IModalWindow modalWindow = null;

      SettingsPage settingsPage = new SettingsPage((this.Event), WizardData, false, false);
      DownloadK2FieldPage downloadK2FieldPage = new DownloadK2FieldPage((this.Event), this.WizardData);

      settingsPage.PropertyWizard = this.PropertyWizard;
      downloadK2FieldPage.PropertyWizard = this.PropertyWizard;

      modalWindow = ModalWindow.ShowModalWindow(this.PropertyWizard.Host.WindowHandle, new IWizardPage[] { settingsPage, downloadK2FieldPage }, new Size(560, 380), false, WizardHelper.GetHelpService(this.PropertyWizard.Host.ServiceProvider));
      settingsPage.ControlParentWindow = (Window)modalWindow.AvalonWindowObject;
      downloadK2FieldPage.ControlParentWindow = (Window)modalWindow.AvalonWindowObject;
      return modalWindow;
    }

    /// <summary>
    /// A single create-folder page, used for CreateFolder items.
    /// </summary>
    private IModalWindow GetCreateFolderModal()
    {
      IModalWindow modalWindow = null;

      CreateFolderPage createFolderPage = new CreateFolderPage((this.Event), WizardData);
      createFolderPage.PropertyWizard = this.PropertyWizard;

      modalWindow = ModalWindow.ShowModalWindow(this.PropertyWizard.Host.WindowHandle, new IWizardPage[] { createFolderPage }, new Size(560, 380), false, WizardHelper.GetHelpService(this.PropertyWizard.Host.ServiceProvider));
      createFolderPage.ControlParentWindow = (Window)modalWindow.AvalonWindowObject;
      return modalWindow;
    }

    /// <summary>
    /// Create-folder page followed by the metadata page, used for document set items.
    /// </summary>
    private IModalWindow GetCreateFolderAndMetaDataModal()
    {
      IModalWindow modalWindow = null;

      CreateFolderPage createFolderPage = new CreateFolderPage((this.Event), WizardData);
      MetaDataPage metaDataPage = new MetaDataPage((this.Event), WizardData, this);

      createFolderPage.PropertyWizard = this.PropertyWizard;
      metaDataPage.PropertyWizard = this.PropertyWizard;

      modalWindow = ModalWindow.ShowModalWindow(this.PropertyWizard.Host.WindowHandle, new IWizardPage[] { createFolderPage, metaDataPage }, new Size(560, 380), false, WizardHelper.GetHelpService(this.PropertyWizard.Host.ServiceProvider));
      createFolderPage.ControlParentWindow = (Window)modalWindow.AvalonWindowObject;

      return modalWindow;
    }

    /// <summary>
    /// Settings and metadata pages, used by UpdateMetaData and LoadMetaData document items.
    /// </summary>
    private IModalWindow GetSettingsAndMetaDataModal()
    {
      IModalWindow modalWindow = null;

      SettingsPage settingsPage = new SettingsPage((this.Event), this.WizardData, true, false);
      MetaDataPage metaDataPage = new MetaDataPage((this.Event), this.WizardData, this);

      settingsPage.PropertyWizard = this.PropertyWizard;
      metaDataPage.PropertyWizard = this.PropertyWizard;

      modalWindow = ModalWindow.ShowModalWindow(this.PropertyWizard.Host.WindowHandle, new IWizardPage[] { settingsPage, metaDataPage }, new Size(560, 380), false, WizardHelper.GetHelpService(this.PropertyWizard.Host.ServiceProvider));
      settingsPage.ControlParentWindow = (Window)modalWindow.AvalonWindowObject;

      return modalWindow;
    }

    /// <summary>
    /// Process-field and metadata pages, used by UpdateMetaData items based on a process field.
    /// </summary>
    private IModalWindow GetProcessFieldAndMetaDataModal()
    {
      IModalWindow modalWindow = null;

      ProcessFieldPage processFieldPage = new ProcessFieldPage((this.Event), this.WizardData);
      MetaDataPage metaDataPage = new MetaDataPage((this.Event), this.WizardData, this);

      processFieldPage.PropertyWizard = this.PropertyWizard;
      metaDataPage.PropertyWizard = this.PropertyWizard;

      modalWindow = ModalWindow.ShowModalWindow(this.PropertyWizard.Host.WindowHandle, new IWizardPage[] { processFieldPage, metaDataPage }, new Size(560, 380), false, WizardHelper.GetHelpService(this.PropertyWizard.Host.ServiceProvider));
      processFieldPage.ControlParentWindow = (Window)modalWindow.AvalonWindowObject;

      return modalWindow;
    }

    /// <summary>
    /// Process-field page, then a settings page built with arguments (false, true). Used by Copy
    /// and Move items based on a process field.
    /// </summary>
    private IModalWindow GetProcessFieldAndSettingsModal()
    {
      IModalWindow modalWindow = null;

      ProcessFieldPage processFieldPage = new ProcessFieldPage((this.Event), this.WizardData);
      SettingsPage settingsPage = new SettingsPage((this.Event), this.WizardData, false, true);

      processFieldPage.PropertyWizard = this.PropertyWizard;
      settingsPage.PropertyWizard = this.PropertyWizard;

      modalWindow = ModalWindow.ShowModalWindow(this.PropertyWizard.Host.WindowHandle, new IWizardPage[] { processFieldPage, settingsPage }, new Size(560, 380), false, WizardHelper.GetHelpService(this.PropertyWizard.Host.ServiceProvider));
      processFieldPage.ControlParentWindow = (Window)modalWindow.AvalonWindowObject;
      settingsPage.ControlParentWindow = (Window)modalWindow.AvalonWindowObject;

      return modalWindow;
    }

    /// <summary>
    /// Process-field and check-in detail pages, used by CheckIn items based on a process field.
    /// </summary>
    private IModalWindow GetProcessFieldAndCheckInDetailsModal()
    {
      IModalWindow modalWindow = null;

      ProcessFieldPage processFieldPage = new ProcessFieldPage((this.Event), this.WizardData);
      CheckInDetailPage checkInDetailsPage = new CheckInDetailPage((this.Event), this.WizardData);

      processFieldPage.PropertyWizard = this.PropertyWizard;
      checkInDetailsPage.PropertyWizard = this.PropertyWizard;

      modalWindow = ModalWindow.ShowModalWindow(this.PropertyWizard.Host.WindowHandle, new IWizardPage[] { processFieldPage, checkInDetailsPage }, new Size(560, 380), false, WizardHelper.GetHelpService(this.PropertyWizard.Host.ServiceProvider));
      processFieldPage.ControlParentWindow = (Window)modalWindow.AvalonWindowObject;
      checkInDetailsPage.ControlParentWindow = (Window)modalWindow.AvalonWindowObject;

      return modalWindow;
    }

    /// <summary>
    /// Two SettingsPage instances that differ only in their last constructor argument. Used by Copy
    /// and Move document items. The second page has the same arguments as the settings page in the
    /// process-field variant.
    /// </summary>
    private IModalWindow GetSettingsAndSettingsModal()
    {
      IModalWindow modalWindow = null;

      SettingsPage settingsPage1 = new SettingsPage((this.Event), this.WizardData, false, false);
      SettingsPage settingsPage2 = new SettingsPage((this.Event), this.WizardData, false, true);

      settingsPage1.PropertyWizard = this.PropertyWizard;
      settingsPage2.PropertyWizard = this.PropertyWizard;

      modalWindow = ModalWindow.ShowModalWindow(this.PropertyWizard.Host.WindowHandle, new IWizardPage[] { settingsPage1, settingsPage2 }, new Size(560, 380), false, WizardHelper.GetHelpService(this.PropertyWizard.Host.ServiceProvider));
      settingsPage1.ControlParentWindow = (Window)modalWindow.AvalonWindowObject;
      settingsPage2.ControlParentWindow = (Window)modalWindow.AvalonWindowObject;

      return modalWindow;
    }

    /// <summary>
    /// A single process-field page, used by CheckOut, UndoCheckOut and Delete items based on a
    /// process field.
    /// </summary>
    private IModalWindow GetProcessFieldModal()
    {
      IModalWindow modalWindow = null;

      ProcessFieldPage processFieldPage = new ProcessFieldPage((this.Event), this.WizardData);

      processFieldPage.PropertyWizard = this.PropertyWizard;
      modalWindow = ModalWindow.ShowModalWindow(this.PropertyWizard.Host.WindowHandle, new IWizardPage[] { processFieldPage }, new Size(560, 380), false, WizardHelper.GetHelpService(this.PropertyWizard.Host.ServiceProvider));
      processFieldPage.ControlParentWindow = (Window)modalWindow.AvalonWindowObject;

      return modalWindow;
    }

    /// <summary>
    /// A single settings page, used by CheckOut, UndoCheckOut and Delete document items.
    /// </summary>
    private IModalWindow GetSettingsModal()
    {
      IModalWindow modalWindow = null;

      SettingsPage settingsPage = new SettingsPage((this.Event), this.WizardData, false, false);
      settingsPage.PropertyWizard = this.PropertyWizard;

      modalWindow = ModalWindow.ShowModalWindow(this.PropertyWizard.Host.WindowHandle, new IWizardPage[] { settingsPage }, new Size(560, 380), false, WizardHelper.GetHelpService(this.PropertyWizard.Host.ServiceProvider));
      settingsPage.ControlParentWindow = (Window)modalWindow.AvalonWindowObject;

      return modalWindow;
    }

    /// <summary>
    /// Settings and check-in detail pages, used by CheckIn document items.
    /// </summary>
    private IModalWindow GetSettingsAndCheckInDetailModal()
    {
      IModalWindow modalWindow = null;

      SettingsPage settingsPage = new SettingsPage((this.Event), this.WizardData, false, false);
      CheckInDetailPage checkInDetailPage = new CheckInDetailPage((this.Event), this.WizardData);

      settingsPage.PropertyWizard = this.PropertyWizard;
      checkInDetailPage.PropertyWizard = this.PropertyWizard;

      modalWindow = ModalWindow.ShowModalWindow(this.PropertyWizard.Host.WindowHandle, new IWizardPage[] { settingsPage, checkInDetailPage }, new Size(560, 380), false, WizardHelper.GetHelpService(this.PropertyWizard.Host.ServiceProvider));
      settingsPage.ControlParentWindow = (Window)modalWindow.AvalonWindowObject;
      checkInDetailPage.ControlParentWindow = (Window)modalWindow.AvalonWindowObject;

      return modalWindow;
    }

    #endregion

    #endregion Methods
  }
}
