/*
 * Configures a SharePoint records-management workflow event through a property wizard whose
 * visible pages depend on the event's action and on Standard versus Advanced mode. Initialize
 * reads the event's property bag, sets the mode from the event's RunAdvancedMode flag, builds the
 * full page list once in AddCorrectPage, and then shows the relevant subset through
 * ToggleCorrectPages. Later mode changes write the flag back to the event and rerun that toggle.
 * Before any page binds to index 0 of an action's collection, ReInitPropBag pads empty collections
 * so that entry exists. OnFinish stays open while a page reports an error, and otherwise stores
 * the bag back on the event.
 */
using System;
using System.Windows.Forms;
using SourceCode.Configuration;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Design.SharePoint.RecordsManagement;
using SourceCode.Workflow.VisualDesigners;
using SourceCode.Workflow.VisualDesigners.SharePoint.RecordsManagement;
using SourceCode.Workflow.WizardFramework;
using SourceCode.Framework;
using System.Net;

namespace SourceCode.Workflow.Wizards.SharePoint.RecordsManagement
{
  #region Configuration and Framework Attributes

  // The display name and description are looked up by key in the named resource type, resolved
  // through the wizard's own type.
  [ConfigurationName("4199681D-EEDC-418b-B858-82EFF79D28A7")]
  [DisplayName("SourceCode.Workflow.Wizards.SharePoint.RecordsManagement.Resources.Resource", "RecordsManagementDisplayName", typeof(RecordsManagementPropertyWizard))]
  [Description("SourceCode.Workflow.Wizards.SharePoint.RecordsManagement.Resources.Resource", "RecordsManagementDescription", typeof(RecordsManagementPropertyWizard))]

  #endregion Configuration and Framework Attributes

  public class RecordsManagementPropertyWizard : PropertyWizard
  {
    #region WizardEvents
    /// <summary>
    /// The mode-change handler is attached at construction, before Initialize sets any mode, so it
    /// is in place for every mode change the base class reports.
    /// </summary>
    public RecordsManagementPropertyWizard()
    {
      Definition = new RecordsManagementPropertyWizardDefinition();
      WizardModeChanged += new EventHandler(Wizard_WizardModeChanged);
    }


    public override void Execute(SourceCode.Framework.IWizardHostService host)
    {
      base.Execute(host);
    }

    /// <summary>
    /// Order matters here: base initialization runs first, then the bag is read from the event and
    /// the mode is set from the stored flag. After that the pages are built, single-item pages are
    /// bound, and visibility is applied last.
    /// </summary>
    public override void Initialize(SourceCode.Framework.WizardInitializeArgs e)
    {
      base.Initialize(e);
      #region Process KPRX files

      // Get the associated Activity and Process objects.
      GetEventContext(e.Parent);

      // The statements after this block read _RecordsManagementEvent with no null check, so
      // Initialize needs a RecordsManagementEvent as its parent.
      if (e.Parent is RecordsManagementEvent)
      {

        _RecordsManagementEvent = e.Parent as RecordsManagementEvent;

      }
      // The bag read here is what every page and method of the wizard works on. OnFinish assigns
      // it back to the same event item.
      EventProperties = _RecordsManagementEvent.EventItem.Properties;

      #endregion

      #region Pre-Initialize
      // The mode persists with the event: Wizard_WizardModeChanged stores it in RunAdvancedMode,
      // so reopening the wizard restores the last mode used.
      if (_RecordsManagementEvent.EventItem.RunAdvancedMode)
      {
        SetWizardMode(WizardModes.Advanced);
      }
      else
      {
        SetWizardMode(WizardModes.Standard);
      }

      // Pages must exist before the welcome page is configured and before the switch below binds
      // to them. For the hold actions, AddCorrectPage has already called ReInitPropBag when
      // needed, which makes the [0] indexes below valid.
      AddCorrectPage();

      _WelcomePage.ConfigurePageView(_RecordsManagementEvent.EventItem.RunAdvancedMode);

      // For the record and document actions, this replaces the IsProcessField value that
      // AddCorrectPage derived from the field's part count. The replacement is the first item's
      // PartOfProcess flag, and the Count checks guard the index.
      switch (EventProperties.Action)
      {
        case ActionTypes.CreateHold:
          {
            if (WizardMode == WizardModes.Standard)
            {
              // In Standard mode the wizard edits a single hold, namely the first hold of the
              // first file in the action's collection.
              _RecordsConnectionPage.OfficialHold = EventProperties.HoldsToBeCreated[0].Holds[0];
            }
            break;
          }
        case ActionTypes.ReleaseHold:
          {
            if (WizardMode == WizardModes.Standard)
            {
              _RecordsConnectionPage.OfficialHold = EventProperties.HoldsToBeReleased[0].Holds[0];
            }
            break;
          }
        case ActionTypes.SendtoRecords:
          {
            if (EventProperties.DocumentsToSendFromSharePoint.Count > 0)
            {
              IsProcessField = EventProperties.DocumentsToSendFromSharePoint[0].Document.PartOfProcess;
            }
            break;
          }
        case ActionTypes.DeleteRecord:
          {
            if (EventProperties.RecordsToDelete.Count > 0)
            {
              IsProcessField = EventProperties.RecordsToDelete[0].Record.PartOfProcess;
            }
            break;
          }
        case ActionTypes.MakeRecordOfficial:
          {
            if (EventProperties.RecordsToPlaceOnHold.Count > 0)
            {
              IsProcessField = EventProperties.RecordsToPlaceOnHold[0].Record.PartOfProcess;
            }
            break;
          }
        case ActionTypes.RemoveRecordFromHold:
          {
            if (EventProperties.RecordsToRemoveFromHold.Count > 0)
            {
              IsProcessField = EventProperties.RecordsToRemoveFromHold[0].Record.PartOfProcess;
            }
            break;
          }
        default: break;
      }
      // Visibility is applied only after the pages have been bound, so the pages shown for the
      // current action and mode already carry their data.
      ToggleCorrectPages();
      #endregion
    }

    /// <summary>
    /// Only Activity parents, including any type derived from Activity, can be configured. Any
    /// other parent, including null, gives false.
    /// </summary>
    protected override bool OnCanConfigureInstance(Object parent)
    {
      if (parent is Activity)
      {
        return true;
      }
      return false;
    }

    protected override bool OnFinish(SourceCode.Framework.IWizardHostService host)
    {
      // A non-null result means some page is in error. The wizard moves back to that page, and
      // returning false keeps it open without saving the bag.
      WizardPage errorPage = WizardHelper.GetErrorPage(Host, Pages);

      if (errorPage != null)
      {
        OnNavigateToPage(errorPage, Direction.Previous);
        return false;
      }

      // The edited bag is stored on the event item only after every page has passed the error
      // check.
      _RecordsManagementEvent.EventItem.Properties = EventProperties;
      return true;

    }

    #endregion

    /// <summary>
    /// The page fields hold the pages built by the most recent AddCorrectPage call. Each one that
    /// was created is disposed before the base class releases its own resources.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        if (_WelcomePage != null) _WelcomePage.Dispose();
        if (_DocumentConnectionPage != null) _DocumentConnectionPage.Dispose();
        if (_RecordsConnectionPage != null) _RecordsConnectionPage.Dispose();
        if (_MultipleDocumentsPage != null) _MultipleDocumentsPage.Dispose();
        if (_MultipleRecordsPage != null) _MultipleRecordsPage.Dispose();
        if (_MultipleHoldsPage != null) _MultipleHoldsPage.Dispose();
        if (_HoldMetaDataPage != null) _HoldMetaDataPage.Dispose();
        if (_SummaryPage != null) _SummaryPage.Dispose();
      }
      base.Dispose(disposing);
    }

    /// <summary>
    /// Storing the mode on the event item means the next Initialize reopens the wizard in the same
    /// mode.
    /// </summary>
    private void Wizard_WizardModeChanged(object sender, EventArgs e)
    {
      _RecordsManagementEvent.EventItem.RunAdvancedMode = WizardMode == WizardModes.Advanced;

      // Initialize sets the mode before AddCorrectPage builds the pages. This count check keeps
      // the toggle from running while the page list is still empty.
      if (Pages.Count > 0)
      {
        ToggleCorrectPages();
      }
    }

    #region Public Functions

    /// <summary>
    /// Maps the current action to the collection of official files that the action works on.
    /// Actions not listed return null. DeleteHolds is mapped here but is not handled by the
    /// page-building switches.
    /// </summary>
    public SPOfficialFilesCollection GetCollectionToUse()
    {
      switch (EventProperties.Action)
      {
        case ActionTypes.SendtoRecords:
          {
            return EventProperties.DocumentsToSendFromSharePoint;
          }
        case ActionTypes.CreateHold:
          {
            return EventProperties.HoldsToBeCreated;
          }
        case ActionTypes.ReleaseHold:
          {
            return EventProperties.HoldsToBeReleased;
          }
        case ActionTypes.DeleteHolds:
          {
            return EventProperties.HoldsToBeDeleted;
          }
        case ActionTypes.MakeRecordOfficial:
          {
            return EventProperties.RecordsToPlaceOnHold;
          }
        case ActionTypes.RemoveRecordFromHold:
          {
            return EventProperties.RecordsToRemoveFromHold;
          }
        case ActionTypes.DeleteRecord:
          {
            return EventProperties.RecordsToDelete;
          }
        default: break;
      }
      return null;
    }
    #endregion

    #region Private Functions

    /// <summary>
    /// Builds every page the action can use in either mode; ToggleCorrectPages later decides which
    /// ones are visible. The welcome page is always added first and the summary page last, and
    /// HideAllPages relies on that order.
    /// </summary>
    private void AddCorrectPage()
    {
      _WelcomePage = new WelcomePage(this);
      Pages.Add(_WelcomePage);

      switch (EventProperties.Action)
      {
        case ActionTypes.CreateHold:
          {
            // Hold pages are bound to the first file of the action's collection. That file and its
            // first hold are created here when missing.
            if (EventProperties.HoldsToBeCreated.Count == 0 || EventProperties.HoldsToBeCreated[0].Holds.Count == 0)
            {
              ReInitPropBag();
            }
            _MultipleHoldsPage = new MultipleHoldsPage(this, EventProperties.HoldsToBeCreated[0]);
            Pages.Add(_MultipleHoldsPage);
            _MultipleHoldsPage.ConfigurePageView();

            _RecordsConnectionPage = new RecordsConnectionPage(this, EventProperties.HoldsToBeCreated[0]);
            Pages.Add(_RecordsConnectionPage);
            _RecordsConnectionPage.ConfigurePageView();

            _HoldMetaDataPage = new HoldMetaDataPage(this);
            Pages.Add(_HoldMetaDataPage);
            _HoldMetaDataPage.ConfigurePageView();
            break;
          }
        case ActionTypes.ReleaseHold:
          {
            if (EventProperties.HoldsToBeReleased.Count == 0 || EventProperties.HoldsToBeReleased[0].Holds.Count == 0)
            {
              ReInitPropBag();
            }
            _MultipleHoldsPage = new MultipleHoldsPage(this, EventProperties.HoldsToBeReleased[0]);
            Pages.Add(_MultipleHoldsPage);
            _MultipleHoldsPage.ConfigurePageView();

            _RecordsConnectionPage = new RecordsConnectionPage(this, EventProperties.HoldsToBeReleased[0]);
            Pages.Add(_RecordsConnectionPage);
            _RecordsConnectionPage.ConfigurePageView();
            break;
          }
        case ActionTypes.SendtoRecords:
          {
            // The multiple-documents page takes only the wizard, so it can be created before
            // ReInitPropBag guarantees an entry at index 0.
            _MultipleDocumentsPage = new MultipleDocumentsPage(this);
            Pages.Add(_MultipleDocumentsPage);
            _MultipleDocumentsPage.ConfigurePageView();

            if (EventProperties.DocumentsToSendFromSharePoint.Count == 0)
            {
              ReInitPropBag();
            }
            _DocumentConnectionPage = new DocumentConnectionPage(this, EventProperties.DocumentsToSendFromSharePoint[0]);
            Pages.Add(_DocumentConnectionPage);
            _DocumentConnectionPage.ConfigurePageView();

            _RecordsConnectionPage = new RecordsConnectionPage(this, EventProperties.DocumentsToSendFromSharePoint[0]);
            Pages.Add(_RecordsConnectionPage);
            _RecordsConnectionPage.ConfigurePageView();

            // IsProcessField is true when the first document's process field has at least one
            // part. Initialize may then replace this value with the document's PartOfProcess flag.
            IsProcessField = (EventProperties.DocumentsToSendFromSharePoint[0].Document.PartOfProcessField.Parts.Count != 0);
            break;
          }
        case ActionTypes.DeleteRecord:
          {
            _MultipleRecordsPage = new MultipleRecordsPage(this);
            Pages.Add(_MultipleRecordsPage);
            _MultipleRecordsPage.ConfigurePageView();

            if (EventProperties.RecordsToDelete.Count == 0)
            {
              ReInitPropBag();
            }
            _RecordsConnectionPage = new RecordsConnectionPage(this, EventProperties.RecordsToDelete[0]);
            Pages.Add(_RecordsConnectionPage);
            _RecordsConnectionPage.ConfigurePageView();

            IsProcessField = (EventProperties.RecordsToDelete[0].Record.PartOfProcessField.Parts.Count != 0);
            break;
          }
        case ActionTypes.MakeRecordOfficial:
          {
            _MultipleRecordsPage = new MultipleRecordsPage(this);
            Pages.Add(_MultipleRecordsPage);
            _MultipleRecordsPage.ConfigurePageView();

            // An empty list in either collection triggers ReInitPropBag, which fills every empty
            // collection. Index 0 is then valid for both collections used below.
            if (EventProperties.RecordsToPlaceOnHold.Count == 0 || EventProperties.RecordsToRemoveFromHold.Count == 0)
            {
              ReInitPropBag();
            }
            _RecordsConnectionPage = new RecordsConnectionPage(this, EventProperties.RecordsToRemoveFromHold[0]);
            Pages.Add(_RecordsConnectionPage);
            _RecordsConnectionPage.ConfigurePageView();

            _MultipleHoldsPage = new MultipleHoldsPage(this, EventProperties.RecordsToRemoveFromHold[0]);
            Pages.Add(_MultipleHoldsPage);
            _MultipleHoldsPage.ConfigurePageView();

            IsProcessField = (EventProperties.RecordsToPlaceOnHold[0].Record.PartOfProcessField.Parts.Count != 0);
            break;
          }
        case ActionTypes.RemoveRecordFromHold:
          {
            _MultipleRecordsPage = new MultipleRecordsPage(this);
            Pages.Add(_MultipleRecordsPage);
            _MultipleRecordsPage.ConfigurePageView();

            if (EventProperties.RecordsToRemoveFromHold.Count == 0)
            {
              ReInitPropBag();
            }
            _RecordsConnectionPage = new RecordsConnectionPage(this, EventProperties.RecordsToRemoveFromHold[0]);
            Pages.Add(_RecordsConnectionPage);
            _RecordsConnectionPage.ConfigurePageView();

            _MultipleHoldsPage = new MultipleHoldsPage(this, EventProperties.RecordsToRemoveFromHold[0]);
            Pages.Add(_MultipleHoldsPage);
            _MultipleHoldsPage.ConfigurePageView();

            IsProcessField = (EventProperties.RecordsToRemoveFromHold[0].Record.PartOfProcessField.Parts.Count != 0);
            break;
          }
        default:
          break;
      }
      _SummaryPage = new SummaryPage(this);
      Pages.Add(_SummaryPage);
    }


    /// <summary>
    /// Mode switching is refused once the data cannot fit the single-item Standard pages. For
    /// example, CreateHold with two holds in its first file gives false, and SendtoRecords with one
    /// document gives true.
    /// </summary>
    public bool CanWizardChangeModes()
    {
      try
      {
        SPOfficialFilesCollection collection = GetCollectionToUse();
        if (EventProperties.Action == ActionTypes.ReleaseHold || EventProperties.Action == ActionTypes.CreateHold)
        {
          // For the hold actions the count that matters is the holds inside the first file; for
          // every other action it is the number of files in the collection.
          if (collection[0].Holds.Count >= 2)
          {
            return false;
          }
        }
        else
        {
          if (collection.Count >= 2)
          {
            return false;
          }
        }
      }
      catch
      {
        // Any exception lets the mode change go ahead. Examples are the null collection returned
        // for an unmapped action, or a hold collection with no first file.
        return true;
      }

      return true;
    }

    /// <summary>
    /// This overload passes false for isActionPage.
    /// </summary>
    public void ToggleCorrectPages()
    {
      ToggleCorrectPages(false);
    }
    /// <summary>
    /// Resets visibility to the welcome and summary pages plus the pages for the current action and
    /// mode. It also rebinds the shown single-item pages to the first entry of the action's
    /// collection, padding empty collections first.
    /// </summary>
    public void ToggleCorrectPages(bool isActionPage)
    {
      // The mode is read once, so every branch below works from the same value.
      WizardModes currentMode = WizardMode;

      HideAllPages();
      _WelcomePage.Visible = true;
      switch (EventProperties.Action)
      {
        case ActionTypes.CreateHold:
          {
            // Padding happens before indexing, so HoldsToBeCreated[0].Holds[0] exists in the
            // Standard branch.
            if (EventProperties.HoldsToBeCreated.Count == 0 || EventProperties.HoldsToBeCreated[0].Holds.Count == 0)
            {
              ReInitPropBag();
            }

            switch (currentMode)
            {
              case WizardModes.Standard:
                _RecordsConnectionPage.Visible = true;
                
                // In Standard mode both the connection page and the metadata page edit the first
                // file and its first hold.
                _RecordsConnectionPage.OfficialFile = this.EventProperties.HoldsToBeCreated[0];
                _RecordsConnectionPage.OfficialHold = EventProperties.HoldsToBeCreated[0].Holds[0];
                _RecordsConnectionPage.ConfigurePageView();

                _HoldMetaDataPage.Visible = true;
                _HoldMetaDataPage.CredCache = CredentialCache;
                _HoldMetaDataPage.OfficialFile = EventProperties.HoldsToBeCreated[0];
                _HoldMetaDataPage.CurrentProcess = this.CurrentProcess;
                _HoldMetaDataPage.OfficialHold = EventProperties.HoldsToBeCreated[0].Holds[0];
                // The metadata page is given a clone of a field made of a single value part,
                // "Holds", as its List.
                K2Field f = new K2Field();
                f.Parts.Add(new ValueTypePart("Holds"));
                _HoldMetaDataPage.List = f.Clone<K2Field>();
                _HoldMetaDataPage.ConfigurePageView();
                break;
              // In Advanced mode the multiple-holds page works on the whole first file, so every
              // hold in it can be edited.
              case WizardModes.Advanced:
                _MultipleHoldsPage.Visible = true;
                _MultipleHoldsPage.OfficialFile = EventProperties.HoldsToBeCreated[0];
                break;
              default: break;
            }
            break;
          }
        case ActionTypes.ReleaseHold:
          {
            if (EventProperties.HoldsToBeReleased.Count == 0 || EventProperties.HoldsToBeReleased[0].Holds.Count == 0)
            {
              ReInitPropBag();
            }

            switch (currentMode)
            {
              case WizardModes.Standard:
                _RecordsConnectionPage.Visible = true;
                _RecordsConnectionPage.OfficialFile = EventProperties.HoldsToBeReleased[0];
                _RecordsConnectionPage.OfficialHold = EventProperties.HoldsToBeReleased[0].Holds[0];
                _RecordsConnectionPage.ConfigurePageView();

                break;
              case WizardModes.Advanced:
                _MultipleHoldsPage.Visible = true;
                _MultipleHoldsPage.OfficialFile = EventProperties.HoldsToBeReleased[0];
                break;
              default: break;
            }
            break;
          }

        case ActionTypes.SendtoRecords:
          {
            if (EventProperties.DocumentsToSendFromSharePoint.Count == 0)
            {
              ReInitPropBag();
            }

            switch (currentMode)
            {
              case WizardModes.Standard:
                // For Standard sends, the document page and the records page are bound to the same
                // first document entry.
                _DocumentConnectionPage.Visible = true;
                _DocumentConnectionPage.OfficialFile = EventProperties.DocumentsToSendFromSharePoint[0];
                _DocumentConnectionPage.ConfigurePageView();

                _RecordsConnectionPage.Visible = true;
                _RecordsConnectionPage.OfficialFile = EventProperties.DocumentsToSendFromSharePoint[0];
                _RecordsConnectionPage.ConfigurePageView();
                break;
              case WizardModes.Advanced:
                // In Advanced mode only the list page is shown and reconfigured; the single-item
                // pages stay hidden.
                _MultipleDocumentsPage.Visible = true;
                _MultipleDocumentsPage.ConfigurePageView();
                break;
              default: break;
            }
            break;
          }
        case ActionTypes.DeleteRecord:
          {
            if (EventProperties.RecordsToDelete.Count == 0)
            {
              ReInitPropBag();
            }

            switch (currentMode)
            {
              case WizardModes.Standard:
                _RecordsConnectionPage.Visible = true;
                _RecordsConnectionPage.OfficialFile = EventProperties.RecordsToDelete[0];
                _RecordsConnectionPage.ConfigurePageView();
                break;
              case WizardModes.Advanced:
                _MultipleRecordsPage.Visible = true;
                break;
              default: break;
            }
            break;
          }
        case ActionTypes.MakeRecordOfficial:
          {
            if (EventProperties.RecordsToPlaceOnHold.Count == 0)
            {
              ReInitPropBag();
            }

            switch (currentMode)
            {
              // For Standard record-official actions, the connection page and the multiple-holds
              // page both work on the first entry of RecordsToPlaceOnHold.
              case WizardModes.Standard:
                _RecordsConnectionPage.Visible = true;
                _RecordsConnectionPage.OfficialFile = EventProperties.RecordsToPlaceOnHold[0];
                _RecordsConnectionPage.ConfigurePageView();

                _MultipleHoldsPage.Visible = true;
                _MultipleHoldsPage.OfficialFile = EventProperties.RecordsToPlaceOnHold[0];
                _MultipleHoldsPage.ConfigurePageView();
                break;
              case WizardModes.Advanced:
                _MultipleRecordsPage.Visible = true;
                break;
              default: break;
            }
            break;
          }
        case ActionTypes.RemoveRecordFromHold:
          {
            if (EventProperties.RecordsToRemoveFromHold.Count == 0)
            {
              ReInitPropBag();
            }

            switch (currentMode)
            {
              case WizardModes.Standard:
                _RecordsConnectionPage.Visible = true;
                _RecordsConnectionPage.OfficialFile = EventProperties.RecordsToRemoveFromHold[0];
                _RecordsConnectionPage.ConfigurePageView();

                // Here the multiple-holds page gets the first entry of RecordsToRemoveFromHold
                // but, unlike the other branches, is not reconfigured.
                _MultipleHoldsPage.Visible = true;
                _MultipleHoldsPage.OfficialFile = EventProperties.RecordsToRemoveFromHold[0];
                break;
              case WizardModes.Advanced:
                _MultipleRecordsPage.Visible = true;
                break;
              default: break;
            }
            break;
          }

        default:
          break;
      }

      // The summary page is shown in every mode and for every action.
      _SummaryPage.Visible = true;
    }

    /// <summary>
    /// Gives every collection in the bag at least one file, and gives the first file of both hold
    /// collections at least one hold. Existing entries are never removed or replaced; only empty
    /// collections grow.
    /// </summary>
    private void ReInitPropBag()
    {
      // A fresh SPOfficialFiles is the template for this call. Most collections receive a clone of
      // it, so no two collections share the same entry object.
      _OfficialFile = new SPOfficialFiles();
      if (EventProperties.DocumentsToSendFromSharePoint.Count == 0)
      {
        EventProperties.DocumentsToSendFromSharePoint.Add(_OfficialFile.Clone<SPOfficialFiles>());
      }
      if (EventProperties.RecordsToDelete.Count == 0)
      {
        EventProperties.RecordsToDelete.Add(_OfficialFile.Clone<SPOfficialFiles>());
      }
      if (EventProperties.RecordsToPlaceOnHold.Count == 0)
      {
        EventProperties.RecordsToPlaceOnHold.Add(new SPOfficialFiles());
      }
      if (EventProperties.RecordsToRemoveFromHold.Count == 0)
      {
        EventProperties.RecordsToRemoveFromHold.Add(_OfficialFile.Clone<SPOfficialFiles>());
      }
      if (EventProperties.HoldsToBeCreated.Count == 0)
      {
        EventProperties.HoldsToBeCreated.Add(_OfficialFile.Clone<SPOfficialFiles>());
      }
      // Index 0 is valid here because the check just above has ensured HoldsToBeCreated has an
      // entry.
      if (EventProperties.HoldsToBeCreated[0].Holds.Count == 0)
      {
        EventProperties.HoldsToBeCreated[0].Holds.Add(new SPRecordHold());
      }
      if (EventProperties.HoldsToBeReleased.Count == 0)
      {
        EventProperties.HoldsToBeReleased.Add(_OfficialFile.Clone<SPOfficialFiles>());
      }
      if (EventProperties.HoldsToBeReleased[0].Holds.Count == 0)
      {
        EventProperties.HoldsToBeReleased[0].Holds.Add(new SPRecordHold());
      }
    }
    /// <summary>
    /// Leaves the first page (the welcome page) and the last page (the summary page) untouched.
    /// </summary>
    private void HideAllPages()
    {
      
      // With five pages, such as welcome, multiple holds, records connection, hold metadata and
      // summary, indexes 1 to 3 are hidden.
      for (int i = 1; i < Pages.Count - 1; i++)
      {
         Pages[i].Visible = false;
      }

    }

    #endregion

    #region Local Function
    /// <summary>
    /// Sets the current activity and process from an event, an activity or a process. The checks
    /// are separate ifs rather than else-ifs, so a parent matching more than one type gets the
    /// later assignment.
    /// </summary>
    internal void GetEventContext(object parent)
    {
      if (parent is Event)
      {
        // For an event, both values come through the event's activity.
        this.CurrentActivity = (parent as Event).Activity;
        this.CurrentProcess = (parent as Event).Activity.Process;
      }
      if (parent is Activity)
      {
        this.CurrentActivity = (parent as Activity);
        this.CurrentProcess = (parent as Activity).Process;
      }

      if (parent is Process)
      {
        this.CurrentProcess = (parent as Process);
      }
    }

    #endregion

    #region Variables

    /// <summary>
    /// These fields are static, so the pages, the template file, the property bag and the current
    /// activity are shared by every instance of the wizard. Each Initialize replaces them.
    /// </summary>
    static WelcomePage _WelcomePage = null;
    static DocumentConnectionPage _DocumentConnectionPage = null;
    static RecordsConnectionPage _RecordsConnectionPage = null;
    static MultipleDocumentsPage _MultipleDocumentsPage = null;
    static MultipleRecordsPage _MultipleRecordsPage = null;
    static MultipleHoldsPage _MultipleHoldsPage = null;
    static HoldMetaDataPage _HoldMetaDataPage = null;
    static SummaryPage _SummaryPage = null;

    static SPOfficialFiles _OfficialFile = new SPOfficialFiles();
    static Activity _currentActivity = null;
    /// <summary>
    /// The process is stored per instance, unlike the static activity field above.
    /// </summary>
    private Process _currentProcess = null;
    static SourceCode.Workflow.Design.SharePoint.RecordsManagement.PropertyBag _eventproperties = null;
    /// <summary>
    /// Records whether the first item of the action's collection is tied to a process field.
    /// AddCorrectPage sets it, and Initialize may replace it.
    /// </summary>
    private bool _IsProcessField = false;
    RecordsManagementEvent _RecordsManagementEvent = null;
    /// <summary>
    /// Each wizard instance gets its own credential cache, which is handed to the hold metadata
    /// page in Standard CreateHold mode.
    /// </summary>
    CredentialCache _CredentialCache = new CredentialCache();
    #endregion

    #region Public Properties
    public Activity CurrentActivity
    {
      get { return _currentActivity; }
      set { _currentActivity = value; }
    }
    public Process CurrentProcess
    {
      get { return _currentProcess; }
      set { _currentProcess = value; }
    }
    public PropertyBag EventProperties
    {
      get { return _eventproperties; }
      set { _eventproperties = value; }
    }
    public bool IsProcessField
    {
      get { return _IsProcessField; }
      set { _IsProcessField = value; }
    }

    public RecordsManagementEvent RecordsManagementEvent
    {
      get { return _RecordsManagementEvent; }
      set { _RecordsManagementEvent = value; }
    }
    public CredentialCache CredentialCache
    {
      get { return _CredentialCache; }
      set { _CredentialCache = value; }
    }
    #endregion
  }
}
