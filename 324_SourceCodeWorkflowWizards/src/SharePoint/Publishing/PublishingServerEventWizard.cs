/*
 * Configures one publishing server event in a workflow process through a multi-page wizard whose
 * set of active pages depends on the publishing action chosen. Each Initialize method either takes
 * the event passed as parent or creates a new one and inserts it into the parent activity's
 * events, then CreatePageCollection builds every page once against that event and enables only the
 * pages the action needs. Execute and every navigation push the current host service onto all
 * pages. Moving forward, a changed action selection or a WizardModeChanged event reruns
 * ResetPageCollection and InitializePageCollection to work out again which pages are visible. The
 * start, actions and end pages are never hidden, and OnFinish records the wizard mode on the
 * event's definition unless some page reports an error.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Design;
using System.Net;
using SourceCode.Configuration;
using SourceCode.Framework;
using SourceCode.Framework.Collections;
using SourceCode.Framework.Design;
using SourceCode.HostClientAPI;
using SourceCode.SmartObjects.Authoring;
using SourceCode.SmartObjects.Client;
using SourceCode.SmartObjects.Management;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Design.SharePoint.Publishing;
using SourceCode.Workflow.Management;
using SourceCode.Workflow.VisualDesigners;
using SourceCode.Workflow.VisualDesigners.Framework;
using SourceCode.Workflow.WizardFramework;

namespace SourceCode.Workflow.Wizards.SharePoint.Publishing
{
    /// <summary>
    /// Display name, description and toolbox category are read from resource tables by key, and the
    /// toolbox icon comes from an embedded resource of this assembly.
    /// </summary>
    [ConfigurationNameAttribute("SharePoint Publishing Server Event Wizard")]
    [ DisplayNameAttribute("SourceCode.Workflow.Wizards.SharePoint.Publishing.Resources.Resources", "SharePointPublishingServerEventWizardDisplayName", typeof(PublishingServerEventWizard))]
    [ DescriptionAttribute("SourceCode.Workflow.Wizards.SharePoint.Publishing.Resources.Resources", "SharePointPublishingServerEventWizardDescription", typeof(PublishingServerEventWizard))]
    [CategoryAttribute("SourceCode.Workflow.Wizards.Properties.Resources", "ToolboxCategoryOffice", typeof(PublishingServerEventWizard))]
    [ToolboxBitmap(typeof(PublishingServerEventWizard), @"Resources.PublishingServerToolboxBitmap.ico")]
        
    public class PublishingServerEventWizard : Wizard
    {
        #region Variables And Properties

        /// <summary>
        /// The event being configured, either taken from the initialize arguments or created and
        /// inserted by a new-execution initializer; every page is constructed against it.
        /// </summary>
        private PublishingServerEvent MyPublishingServerEvent;

        /// <summary>
        /// The event's item, cached from MyPublishingServerEvent.EventItem at initialization; its
        /// PublishingAction chooses the page set in CreatePageCollection, ResetPageCollection and
        /// the mode-change handler.
        /// </summary>
        private PublishingServerEventItem MyPublishingServerEventItem;

        /// <summary>
        /// Set only by the two new-execution initializers, from the activity of the freshly
        /// inserted event; it is cleared on dispose.
        /// </summary>
        private Activity MyParent;

        /// <summary>
        /// Backing field for WizardHost; Execute also overwrites it with the host it receives, and
        /// UpdatePageCollection copies it onto every page.
        /// </summary>
        private IWizardHostService MyPublishingWizard;

        /// <summary>
        /// Static, so one credential cache is shared by every instance of this wizard in the
        /// process rather than held per wizard.
        /// </summary>
        public static CredentialCache _credentialCache = new CredentialCache();

        #region Pages

        /// <summary>
        /// Page fields are created in CreatePageCollection and disposed and nulled in Dispose; each
        /// one except start, actions and end starts hidden and disabled until the selected action
        /// turns it on.
        /// </summary>
        private CMSServerStart MyCMSServerStart;
        private CMSServerActions MyCMSServerActions;
        private CMSServerFolderDC MyCMSServerFolderDC;

        private SourceCode.Workflow.Wizards.SharePoint.Publishing.CreatePageFeature.CMSCreatePage MyCMSCreatePage;
        private SourceCode.Workflow.Wizards.SharePoint.Publishing.PageFieldsFeature.CMSPublishingPageFields MyCMSPublishingPageFields;

        private SourceCode.Workflow.Wizards.SharePoint.Publishing.MovePageFeature.CMSPublishingPageMoveFrom MyCMSPublishingPageMoveFrom;
        private SourceCode.Workflow.Wizards.SharePoint.Publishing.MovePageFeature.CMSPublishingPageMoveTo MyCMSPublishingPageMoveTo;

        private SourceCode.Workflow.Wizards.SharePoint.Publishing.CopyPageFeature.CMSPublishingPageCopyFrom MyCMSPublishingPageCopyFrom;
        private SourceCode.Workflow.Wizards.SharePoint.Publishing.CopyPageFeature.CMSPublishingPageCopyTo MyCMSPublishingPageCopyTo;

        private SourceCode.Workflow.Wizards.SharePoint.Publishing.RemovePageFeature.CMSPublishingPageRemove MyCMSPublishingPageRemove;

        private SourceCode.Workflow.Wizards.SharePoint.Publishing.CopyPageContentFeature.CMSPageContentPage MyCMSPageContentPage;
        private SourceCode.Workflow.Wizards.SharePoint.Publishing.CopyPageContentFeature.CMSPageContentPageFields MyCMSPageContentPageFields;

        private SourceCode.Workflow.Wizards.SharePoint.Publishing.UpdatePageContentFeature.CMSUpdatePage MyCMSUpdatePage;

        private SourceCode.Workflow.Wizards.SharePoint.Publishing.CheckInFeature.CMSPublishingPage MyCMSPublishingPage;
        private SourceCode.Workflow.Wizards.SharePoint.Publishing.CheckInFeature.CMSCheckInPage MyCMSCheckInPage;

        private CMSScheduleTime MyCMSScheduleTime;

        private SourceCode.Workflow.Wizards.SharePoint.Publishing.CreatePageFromConverterFeature.SharePointConverterSource MySharePointConverterSource;
        private SourceCode.Workflow.Wizards.SharePoint.Publishing.CreatePageFromConverterFeature.CMSConverterDestination MyCMSConverterDestination;

        private SourceCode.Workflow.Wizards.SharePoint.Publishing.CreateReusableContentFeature.SharePointReusableContentConnection MySharePointReusableContentConnection;
        private SourceCode.Workflow.Wizards.SharePoint.Publishing.PageFieldsFeature.SharePointReusableContent MySharePointReusableContent;

        private CMSServerEnd MyCMSServerEnd;

        #endregion Pages

        #endregion Variables And Properties

        #region Constructor

        /// <summary>
        /// Assigns a fresh definition, which the new-execution initializers later attach to the
        /// event they create, and subscribes to WizardModeChanged so that switching between Safe
        /// and Express recomputes the page set; Dispose removes that subscription.
        /// </summary>
        public PublishingServerEventWizard()
        {
            Definition = new PublishingServerEventWizardDefinition(); 
            WizardModeChanged += PublishingServerEventWizard_WizardModeChanged; 
        }

        #endregion Constructor

        #region Properties

        /// <summary>
        /// Holds the host the pages talk to; setting it here does not reach the pages until
        /// UpdatePageCollection runs, which happens in Execute and on every navigation.
        /// </summary>
        public IWizardHostService WizardHost
        {
            get { return MyPublishingWizard; }
            set { MyPublishingWizard = value; }
        }

        #endregion Properties

        #region Private Methods

        #region Validate

        /// <summary>
        /// Adds no checks of its own; validation errors come only from the base wizard.
        /// </summary>
        protected override ValidationErrorCollection Validate()
        {
            ValidationErrorCollection errors = base.Validate();

            return errors;
        }

        #endregion Validate

        #endregion Private Methods

        #region Initialization and Executing Methods

        /// <summary>
        /// Reuses an existing event: e.Parent must be a PublishingServerEvent, because the as-cast
        /// yields null for any other type and reading EventItem on the next line would then throw.
        /// </summary>
        public override void InitializeForDelayedExecution(WizardInitializeArgs e)
        {
            base.InitializeForDelayedExecution(e);

            MyPublishingServerEvent = e.Parent as PublishingServerEvent;
            MyPublishingServerEventItem = MyPublishingServerEvent.EventItem; 
            // Builds the pages after the event and item fields are set, since every page
            // constructor receives the event and the action switch reads the item.
            CreatePageCollection();
        }

        /// <summary>
        /// Creates a new event, attaches this wizard's definition and inserts it into the event
        /// list of the activity that WizardHelper resolves from e.Parent, at e.InsertIndex.
        /// </summary>
        public override void InitializeForNewDelayedExecution(WizardInitializeArgs e)
        {
            base.InitializeForNewDelayedExecution(e);

            MyPublishingServerEvent = new PublishingServerEvent();
            MyPublishingServerEvent.WizardDefinition = Definition; 

            WizardHelper.GetEventActivity(e.Parent).Events.Insert(e.InsertIndex, MyPublishingServerEvent);
            // Read only after the insert, so MyParent is taken from the event once it sits in the
            // activity's list.
            MyParent = MyPublishingServerEvent.Activity;

            MyPublishingServerEventItem = MyPublishingServerEvent.EventItem;

            CreatePageCollection();
        }

        /// <summary>
        /// Same steps as InitializeForNewDelayedExecution: new event, definition attached, inserted
        /// at e.InsertIndex, then item cached and pages built.
        /// </summary>
        public override void InitializeForNewExecution(WizardInitializeArgs e)
        {
            base.InitializeForNewExecution(e);

            MyPublishingServerEvent = new PublishingServerEvent();
            MyPublishingServerEvent.WizardDefinition = Definition; 

            WizardHelper.GetEventActivity(e.Parent).Events.Insert(e.InsertIndex, MyPublishingServerEvent);
            MyParent = MyPublishingServerEvent.Activity;

            MyPublishingServerEventItem = MyPublishingServerEvent.EventItem; 

            CreatePageCollection();
        }

        /// <summary>
        /// Like InitializeForDelayedExecution, this reuses the event given as e.Parent, which
        /// therefore has to be a PublishingServerEvent.
        /// </summary>
        public override void InitializeForReExecution(WizardInitializeArgs e)
        {
            base.InitializeForReExecution(e);

            MyPublishingServerEvent = e.Parent as PublishingServerEvent;
            MyPublishingServerEventItem = MyPublishingServerEvent.EventItem;

            CreatePageCollection();
        }

        /// <summary>
        /// Stores the host and pushes it onto every page before the base runs the wizard, so pages
        /// see the current host while they are shown; an Initialize method must have run first
        /// because UpdatePageCollection dereferences every page field.
        /// </summary>
        public override void Execute(IWizardHostService host)
        {
            MyPublishingWizard = host; 
            UpdatePageCollection(MyPublishingWizard); 
            base.Execute(host);

            // A null host is still pushed onto the pages above; only the final ShowWizards call is
            // skipped for it.
            if (host != null)
                host.ShowWizards();
        }

        /// <summary>
        /// Pass-through override; backward moves are handled in OnNavigateToPage, which does not
        /// recompute visibility when going back.
        /// </summary>
        protected override bool OnBack(IWizardHostService host)
        {
            return base.OnBack(host);
        }

        protected override bool OnCancel(IWizardHostService host)
        {
            return base.OnCancel(host);
        }

        /// <summary>
        /// Both conditions are required: the parent must be an Activity or a Process, and the base
        /// check is consulted only when that type test passes, because &amp;&amp; short-circuits.
        /// </summary>
        protected override bool OnCanConfigureInstance(object parent)
        {
            return (((parent is Activity) || (parent is Authoring.Process)) && (base.OnCanConfigureInstance(parent)));
        }

        /// <summary>
        /// The base finish runs first; if it refuses, the wizard mode is not written and false is
        /// returned at once.
        /// </summary>
        protected override bool OnFinish(IWizardHostService host)
        {
            bool result = base.OnFinish(host);

            if (!result)
                return result;

            // Looks for a page in this wizard's Pages that reports an error; null means every page
            // is acceptable and the finish may complete.
            WizardPage errorPage = WizardHelper.GetErrorPage(host, this.Pages); 

            if (errorPage == null)
            {
                // The mode is saved on the definition reached through the item's event, so Safe is
                // stored as Safe and any other mode is stored as Express.
                if (this.WizardMode == WizardModes.Safe)
                    (MyPublishingServerEventItem.Event.WizardDefinition as PublishingServerEventWizardDefinition).WizardMode = WizardModes.Safe;
                else
                    (MyPublishingServerEventItem.Event.WizardDefinition as PublishingServerEventWizardDefinition).WizardMode = WizardModes.Express;

                result = true;
            }
            else
            {
                // Goes back to the page in error and returns false, so the caller sees the finish
                // as failed; this call goes through the OnNavigateToPage override, which re-pushes
                // the host but, going back, leaves visibility alone.
                OnNavigateToPage(errorPage, Direction.Back);
                result = false;
            }

            return result;
        }

        /// <summary>
        /// Pass-through overrides; this class adds nothing to what the base loads or saves, or to
        /// forward moves beyond OnNavigateToPage.
        /// </summary>
        protected override void OnLoad(ISerializationInfo content)
        {
            base.OnLoad(content);
        }

        protected override bool OnNext(IWizardHostService host)
        {
            return base.OnNext(host);
        }

        protected override void OnSave(ISerializationInfo content)
        {
            base.OnSave(content);
        }

        #endregion Initialization and Executing Methods

        #region Events

        #region Internal Events

        /// <summary>
        /// The mode decides whether CreatePage and UpdatePageContent show the page-fields page, so
        /// a mode switch first hides every optional page and then turns back on the ones needed for
        /// the current action and the new mode. For example, Safe to Express on CreatePage leaves
        /// folder, create page and, if scheduled, schedule visible, but not page fields.
        /// </summary>
        private void PublishingServerEventWizard_WizardModeChanged(object sender, EventArgs e)
        {
            ResetPageCollection(MyPublishingServerEventItem.PublishingAction); 
            InitializePageCollection(); 
        }

        #endregion Internal Events

        /// <summary>
        /// Runs on every navigation, in either direction, to keep the pages' host current before
        /// the base performs the move.
        /// </summary>
        protected override bool OnNavigateToPage(WizardPage destinationPage, Direction direction)
        {
            UpdatePageCollection(WizardHost);

            // Visibility is recomputed only on forward moves; going back keeps whatever pages were
            // active.
            if (direction == Direction.Forward)
            {
                // A reset is needed only when leaving the actions page after the selection
                // changed, because InitializePageCollection never turns pages off. For example,
                // MovePage changed to RemovePage: the reset hides MoveFrom and MoveTo, then the
                // initialize below shows Remove; without it all three would stay visible.
                if ((this.CurrentPage is CMSServerActions) && ((MyPublishingServerEvent.WizardDefinition as PublishingServerEventWizardDefinition).IsWizardSelectionUpdated))
                    ResetPageCollection(MyPublishingServerEvent.EventItem.PublishingAction);
                
                // Reapplied on every forward move so that flags the pages change in between, such
                // as the schedule option, take effect before the next page is chosen.
                InitializePageCollection();
            }

            return base.OnNavigateToPage(destinationPage, direction);
        }

        #endregion Events

        #region Disposal

        /// <summary>
        /// Pages and the mode-change subscription are released only when disposing is true, while
        /// the event, item, parent and host references are cleared on both paths before the base
        /// dispose.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Every page field is dereferenced here, so this path expects CreatePageCollection
                // to have run.
                MyCMSServerStart.Dispose();
                MyCMSServerActions.Dispose();
                MyCMSServerFolderDC.Dispose();

                MyCMSCreatePage.Dispose(); 
                MyCMSPublishingPageFields.Dispose();

                MyCMSPublishingPageMoveFrom.Dispose();
                MyCMSPublishingPageMoveTo.Dispose();

                MyCMSPublishingPageCopyFrom.Dispose();
                MyCMSPublishingPageCopyTo.Dispose();

                MyCMSPublishingPageRemove.Dispose();

                MyCMSPageContentPage.Dispose();
                MyCMSPageContentPageFields.Dispose();
                
                MyCMSUpdatePage.Dispose(); 

                MyCMSPublishingPage.Dispose();
                MyCMSCheckInPage.Dispose();

                MyCMSScheduleTime.Dispose();

                MySharePointConverterSource.Dispose(); 
                MyCMSConverterDestination.Dispose();
                
                MySharePointReusableContentConnection.Dispose(); 
                MySharePointReusableContent.Dispose();
                
                MyCMSServerEnd.Dispose();

                MyCMSServerStart = null;
                MyCMSServerActions = null;
                MyCMSServerFolderDC = null;

                MyCMSCreatePage = null; 
                MyCMSPublishingPageFields = null;

                MyCMSPublishingPageMoveFrom = null;
                MyCMSPublishingPageMoveTo = null;

                MyCMSPublishingPageCopyFrom = null;
                MyCMSPublishingPageCopyTo = null;

                MyCMSPublishingPageRemove = null;

                MyCMSPageContentPage = null;
                MyCMSPageContentPageFields = null;
                
                MyCMSUpdatePage = null; 

                MyCMSPublishingPage = null;
                MyCMSCheckInPage = null;

                MyCMSScheduleTime = null;

                MySharePointConverterSource = null; 
                MyCMSConverterDestination = null;
                
                MySharePointReusableContentConnection = null; 
                MySharePointReusableContent = null;
                
                MyCMSServerEnd = null; 

                // Unsubscribes the handler added in the constructor, so a mode change raised after
                // disposal does not reach ResetPageCollection with the page fields set to null.
                WizardModeChanged -= PublishingServerEventWizard_WizardModeChanged; 
            }

            MyParent = null;

            MyPublishingServerEvent = null;
            MyPublishingServerEventItem = null; 
            
            MyPublishingWizard = null;
            
            base.Dispose(disposing);
        }

        #endregion Disposal

        #region Internal Methods

        /// <summary>
        /// Adds the two process data fields this event relies on, each only when no field of that
        /// name exists yet, so calling it again for the same process adds nothing.
        /// </summary>
        internal void CreateFieldCollection(Activity EventParent)
        {
            bool FieldExist = false; 
            FieldExist = EventParent.Process.DataFields.Contains("PublishingPageGuid"); 
            
            // The page GUID field is a visible String field built by CreateStringDataField.
            if (!(FieldExist))
                EventParent.Process.DataFields.Add(CreateStringDataField("PublishingPageGuid", SourceCode.Workflow.Authoring.DataTypes.String, "PublishingPageGuid", "PublishingPageGuid"));

            FieldExist = false;
            FieldExist = EventParent.Process.DataFields.Contains("PublishingSingleInstanceExecution");

            // The single-instance flag is a Boolean field that CreateBooleanDataField marks
            // hidden.
            if (!(FieldExist))
                EventParent.Process.DataFields.Add(CreateBooleanDataField("PublishingSingleInstanceExecution", SourceCode.Workflow.Authoring.DataTypes.Boolean, "PublishingSingleInstanceExecution", "PublishingSingleInstanceExecution")); 
        }

        /// <summary>
        /// Builds every page once, in a fixed order, against the current event and host, then
        /// enables the subset that matches the item's stored action. The Add order fixes each
        /// page's index in Pages, which ReturnPageID searches.
        /// </summary>
        internal void CreatePageCollection()
        {
            // Start and actions pages are added without touching Visible or Enabled, and no later
            // reset or switch changes them, so they stay part of every run.
            MyCMSServerStart = new CMSServerStart(MyPublishingServerEvent);
            MyCMSServerStart.WizardHost = WizardHost; 
            Pages.Add(MyCMSServerStart);

            MyCMSServerActions = new CMSServerActions(MyPublishingServerEvent);
            MyCMSServerActions.WizardHost = WizardHost; 
            Pages.Add(MyCMSServerActions);

            MyCMSServerFolderDC = new CMSServerFolderDC(MyPublishingServerEvent);
            MyCMSServerFolderDC.WizardHost = WizardHost;
            // Every optional page is added hidden and disabled; only the switch at the end, or
            // InitializePageCollection later, turns pages on.
            MyCMSServerFolderDC.Visible = false;
            MyCMSServerFolderDC.Enabled = false; 
            Pages.Add(MyCMSServerFolderDC);

            MyCMSCreatePage = new SourceCode.Workflow.Wizards.SharePoint.Publishing.CreatePageFeature.CMSCreatePage(MyPublishingServerEvent);
            MyCMSCreatePage.WizardHost = WizardHost; 
            MyCMSCreatePage.Visible = false;
            MyCMSCreatePage.Enabled = false; 
            Pages.Add(MyCMSCreatePage);

            MyCMSUpdatePage = new SourceCode.Workflow.Wizards.SharePoint.Publishing.UpdatePageContentFeature.CMSUpdatePage(MyPublishingServerEvent);
            MyCMSUpdatePage.WizardHost = WizardHost; 
            MyCMSUpdatePage.Visible = false;
            MyCMSUpdatePage.Enabled = false;
            Pages.Add(MyCMSUpdatePage);

            MyCMSPublishingPageFields = new SourceCode.Workflow.Wizards.SharePoint.Publishing.PageFieldsFeature.CMSPublishingPageFields(MyPublishingServerEvent);
            MyCMSPublishingPageFields.WizardHost = WizardHost; 
            MyCMSPublishingPageFields.Visible = false;
            MyCMSPublishingPageFields.Enabled = false; 
            Pages.Add(MyCMSPublishingPageFields);  

            MyCMSPublishingPageMoveFrom = new SourceCode.Workflow.Wizards.SharePoint.Publishing.MovePageFeature.CMSPublishingPageMoveFrom(MyPublishingServerEvent);
            MyCMSPublishingPageMoveFrom.WizardHost = WizardHost; 
            MyCMSPublishingPageMoveFrom.Visible = false;
            MyCMSPublishingPageMoveFrom.Enabled = false; 
            Pages.Add(MyCMSPublishingPageMoveFrom);

            MyCMSPublishingPageMoveTo = new SourceCode.Workflow.Wizards.SharePoint.Publishing.MovePageFeature.CMSPublishingPageMoveTo(MyPublishingServerEvent);
            MyCMSPublishingPageMoveTo.WizardHost = WizardHost; 
            MyCMSPublishingPageMoveTo.Visible = false;
            MyCMSPublishingPageMoveTo.Enabled = false; 
            Pages.Add(MyCMSPublishingPageMoveTo);

            MyCMSPublishingPageCopyFrom = new SourceCode.Workflow.Wizards.SharePoint.Publishing.CopyPageFeature.CMSPublishingPageCopyFrom(MyPublishingServerEvent);
            MyCMSPublishingPageCopyFrom.WizardHost = WizardHost;
            MyCMSPublishingPageCopyFrom.Visible = false;
            MyCMSPublishingPageCopyFrom.Enabled = false;
            Pages.Add(MyCMSPublishingPageCopyFrom);

            MyCMSPublishingPageCopyTo = new SourceCode.Workflow.Wizards.SharePoint.Publishing.CopyPageFeature.CMSPublishingPageCopyTo(MyPublishingServerEvent);
            MyCMSPublishingPageCopyTo.WizardHost = WizardHost;
            MyCMSPublishingPageCopyTo.Visible = false;
            MyCMSPublishingPageCopyTo.Enabled = false;
            Pages.Add(MyCMSPublishingPageCopyTo);

            MyCMSPublishingPageRemove = new SourceCode.Workflow.Wizards.SharePoint.Publishing.RemovePageFeature.CMSPublishingPageRemove(MyPublishingServerEvent);
            MyCMSPublishingPageRemove.WizardHost = WizardHost; 
            MyCMSPublishingPageRemove.Visible = false;
            MyCMSPublishingPageRemove.Enabled = false; 
            Pages.Add(MyCMSPublishingPageRemove);

            MyCMSPageContentPage = new SourceCode.Workflow.Wizards.SharePoint.Publishing.CopyPageContentFeature.CMSPageContentPage(MyPublishingServerEvent);
            MyCMSPageContentPage.WizardHost = WizardHost;
            MyCMSPageContentPage.Visible = false;
            MyCMSPageContentPage.Enabled = false;
            Pages.Add(MyCMSPageContentPage);

            MyCMSPageContentPageFields = new SourceCode.Workflow.Wizards.SharePoint.Publishing.CopyPageContentFeature.CMSPageContentPageFields(MyPublishingServerEvent);
            MyCMSPageContentPageFields.WizardHost = WizardHost;
            MyCMSPageContentPageFields.Visible = false;
            MyCMSPageContentPageFields.Enabled = false;
            Pages.Add(MyCMSPageContentPageFields);

            MyCMSPublishingPage = new SourceCode.Workflow.Wizards.SharePoint.Publishing.CheckInFeature.CMSPublishingPage(MyPublishingServerEvent);
            MyCMSPublishingPage.WizardHost = WizardHost; 
            MyCMSPublishingPage.Visible = false;
            MyCMSPublishingPage.Enabled = false; 
            Pages.Add(MyCMSPublishingPage);

            MyCMSCheckInPage = new SourceCode.Workflow.Wizards.SharePoint.Publishing.CheckInFeature.CMSCheckInPage(MyPublishingServerEvent);
            MyCMSCheckInPage.WizardHost = WizardHost; 
            MyCMSCheckInPage.Visible = false;
            MyCMSCheckInPage.Enabled = false; 
            Pages.Add(MyCMSCheckInPage);

            MyCMSScheduleTime = new CMSScheduleTime(MyPublishingServerEvent);
            MyCMSScheduleTime.WizardHost = WizardHost; 
            MyCMSScheduleTime.Visible = false;
            MyCMSScheduleTime.Enabled = false; 
            Pages.Add(MyCMSScheduleTime);

            MySharePointConverterSource = new Wizards.SharePoint.Publishing.CreatePageFromConverterFeature.SharePointConverterSource(MyPublishingServerEvent);
            MySharePointConverterSource.WizardHost = WizardHost;
            MySharePointConverterSource.Enabled = false; 
            MySharePointConverterSource.Visible = false; 
            Pages.Add(MySharePointConverterSource);

            MyCMSConverterDestination = new Wizards.SharePoint.Publishing.CreatePageFromConverterFeature.CMSConverterDestination(MyPublishingServerEvent);
            MyCMSConverterDestination.WizardHost = WizardHost;
            MyCMSConverterDestination.Enabled = false;
            MyCMSConverterDestination.Visible = false; 
            Pages.Add(MyCMSConverterDestination);

            MySharePointReusableContentConnection = new Wizards.SharePoint.Publishing.CreateReusableContentFeature.SharePointReusableContentConnection(MyPublishingServerEvent);
            MySharePointReusableContentConnection.WizardHost = WizardHost;
            MySharePointReusableContentConnection.Enabled = false;
            MySharePointReusableContentConnection.Visible = false; 
            Pages.Add(MySharePointReusableContentConnection);

            MySharePointReusableContent = new Wizards.SharePoint.Publishing.PageFieldsFeature.SharePointReusableContent(MyPublishingServerEvent);
            MySharePointReusableContent.WizardHost = WizardHost;
            MySharePointReusableContent.Enabled = false;
            MySharePointReusableContent.Visible = false; 
            Pages.Add(MySharePointReusableContent);

            // The end page, like start and actions, is never hidden by this class.
            MyCMSServerEnd = new CMSServerEnd(MyPublishingServerEvent);
            MyCMSServerEnd.WizardHost = WizardHost; 
            Pages.Add(MyCMSServerEnd);

            // Same mapping as InitializePageCollection, applied here to the cached item; any
            // action without a case below leaves only start, actions and end active.
            switch (MyPublishingServerEventItem.PublishingAction)
            {
                // Creating a page needs the folder page and the create page; the page-fields page
                // is added only in Safe mode, and the schedule page follows the page's
                // SchedulePage flag.
                case PublishingServerEventItem.ePublishingAction.CreatePage:

                    MyCMSServerFolderDC.Enabled = true; 
                    MyCMSServerFolderDC.Visible = true;

                    MyCMSCreatePage.Enabled = true;
                    MyCMSCreatePage.Visible = true;

                    if (this.WizardMode == WizardModes.Safe)
                    {
                        MyCMSPublishingPageFields.Enabled = true;
                        MyCMSPublishingPageFields.Visible = true;
                    }

                    // The schedule page is set explicitly both ways because this flag can change
                    // between navigations, unlike the action-driven pages.
                    if (MyPublishingServerEvent.EventItem.PublishingPage.PublishingSchedule.SchedulePage)
                    {
                        MyCMSScheduleTime.Enabled = true;
                        MyCMSScheduleTime.Visible = true;
                    }
                    else
                    {
                        MyCMSScheduleTime.Enabled = false;
                        MyCMSScheduleTime.Visible = false;
                    }

                    break;

                // Copying uses a source page and a target page and no folder page.
                case PublishingServerEventItem.ePublishingAction.CopyPage:

                    MyCMSPublishingPageCopyFrom.Enabled = true;
                    MyCMSPublishingPageCopyFrom.Visible = true;

                    MyCMSPublishingPageCopyTo.Enabled = true;
                    MyCMSPublishingPageCopyTo.Visible = true; 

                    break;

                // Copying content uses the folder page plus both content pages, with no dependence
                // on mode or schedule.
                case PublishingServerEventItem.ePublishingAction.CopyPageContent:

                    MyCMSServerFolderDC.Enabled = true;
                    MyCMSServerFolderDC.Visible = true;
                            
                    MyCMSPageContentPage.Enabled = true; 
                    MyCMSPageContentPage.Visible = true;

                    MyCMSPageContentPageFields.Enabled = true; 
                    MyCMSPageContentPageFields.Visible = true;

                    break;

                // Moving uses a from page and a to page, just as copying does.
                case PublishingServerEventItem.ePublishingAction.MovePage:

                    MyCMSPublishingPageMoveFrom.Enabled = true;
                    MyCMSPublishingPageMoveFrom.Visible = true;
                    
                    MyCMSPublishingPageMoveTo.Enabled = true;
                    MyCMSPublishingPageMoveTo.Visible = true; 

                    break;

                case PublishingServerEventItem.ePublishingAction.RemovePage:

                    MyCMSPublishingPageRemove.Enabled = true;
                    MyCMSPublishingPageRemove.Visible = true;

                    break;

                // Updating content follows the same rules as CreatePage, with the update page in
                // place of the create page.
                case PublishingServerEventItem.ePublishingAction.UpdatePageContent:

                    MyCMSServerFolderDC.Enabled = true;
                    MyCMSServerFolderDC.Visible = true;

                    MyCMSUpdatePage.Enabled = true;
                    MyCMSUpdatePage.Visible = true;

                    if (this.WizardMode == WizardModes.Safe)
                    {
                        MyCMSPublishingPageFields.Enabled = true;
                        MyCMSPublishingPageFields.Visible = true;
                    }

                    if (MyPublishingServerEvent.EventItem.PublishingPage.PublishingSchedule.SchedulePage)
                    {
                        MyCMSScheduleTime.Enabled = true;
                        MyCMSScheduleTime.Visible = true;
                    }
                    else
                    {
                        MyCMSScheduleTime.Enabled = false;
                        MyCMSScheduleTime.Visible = false;
                    }

                    break;

                // Check-in uses the publishing page and the check-in page.
                case PublishingServerEventItem.ePublishingAction.CheckPage:

                    MyCMSPublishingPage.Enabled = true;
                    MyCMSPublishingPage.Visible = true;
                    
                    MyCMSCheckInPage.Enabled = true;
                    MyCMSCheckInPage.Visible = true; 

                    break;

                // Importing uses the converter source page and the converter destination page.
                case PublishingServerEventItem.ePublishingAction.ImportPageContent:

                    MySharePointConverterSource.Enabled = true;
                    MySharePointConverterSource.Visible = true;

                    MyCMSConverterDestination.Enabled = true;
                    MyCMSConverterDestination.Visible = true;

                    break;

                // Both actions share the reusable-content connection page and the reusable-content
                // page.
                case PublishingServerEventItem.ePublishingAction.CreateWCM:
                case PublishingServerEventItem.ePublishingAction.CreatePageContent:

                    MySharePointReusableContentConnection.Enabled = true;
                    MySharePointReusableContentConnection.Visible = true;

                    MySharePointReusableContent.Enabled = true;
                    MySharePointReusableContent.Visible = true;

                    break;

            }
        }

        /// <summary>
        /// Builds a String data field with the given name and description that is not audited, not
        /// hidden and not on demand.
        /// </summary>
        internal DataField CreateStringDataField(string Name, DataTypes Type, string Description, string FullName)
        {
            DataField stringField = new DataField(Name, DataTypes.String);

            stringField.Audit = false;
            stringField.Description = Description;
            stringField.Hidden = false;
            stringField.OnDemand = false;

            return stringField; 
        }

        /// <summary>
        /// Same as CreateStringDataField but Boolean and hidden, so the field is kept out of view.
        /// </summary>
        internal DataField CreateBooleanDataField(string Name, DataTypes Type, string Description, string FullName)
        {
            DataField boolField = new DataField(Name, DataTypes.Boolean);

            boolField.Audit = false;
            boolField.Description = Description;
            boolField.Hidden = true;
            boolField.OnDemand = false;

            return boolField; 
        }

        /// <summary>
        /// Builds an XML field carrying the given metadata, schema URI and XSL document, not
        /// audited, not hidden and not on demand.
        /// </summary>
        internal XmlField CreateXmlField(string Name, string Description, string FullName, string XmlMetaData, string XmlSchema, string XSL)
        {
            XmlField xmlField = new XmlField(Name);

            xmlField.Name = Name;

            xmlField.Audit = false;
            xmlField.MetaData = XmlMetaData;
            xmlField.SchemaURI = XmlSchema;
            xmlField.XslDocument = XSL;
            xmlField.Description = Description;
            xmlField.Hidden = false;
            xmlField.OnDemand = false;

            return xmlField;
        }

        #region Helper Methods

        /// <summary>
        /// Hides and disables every optional page so that InitializePageCollection, which only
        /// turns pages on, starts from a clean set; start, actions and end are left as they are.
        /// </summary>
        private void ResetPageCollection(PublishingServerEventItem.ePublishingAction Context)
        {
            MyCMSServerFolderDC.Visible = false;
            MyCMSServerFolderDC.Enabled = false; 

            MyCMSCreatePage.Visible = false;
            MyCMSCreatePage.Enabled = false;

            MyCMSUpdatePage.Visible = false;
            MyCMSUpdatePage.Enabled = false; 

            MyCMSPublishingPageFields.Visible = false;
            MyCMSPublishingPageFields.Enabled = false;

            MyCMSPublishingPageMoveFrom.Visible = false;
            MyCMSPublishingPageMoveFrom.Enabled = false; 

            MyCMSPublishingPageMoveTo.Visible = false;
            MyCMSPublishingPageMoveTo.Enabled = false; 

            MyCMSPublishingPageCopyFrom.Visible = false;
            MyCMSPublishingPageCopyFrom.Enabled = false; 

            MyCMSPublishingPageCopyTo.Visible = false;
            MyCMSPublishingPageCopyTo.Enabled = false; 

            MyCMSPublishingPageRemove.Visible = false;
            MyCMSPublishingPageRemove.Enabled = false;

            MyCMSPageContentPage.Visible = false;
            MyCMSPageContentPage.Enabled = false;

            MyCMSPageContentPageFields.Visible = false;
            MyCMSPageContentPageFields.Enabled = false;

            MyCMSPublishingPage.Visible = false;
            MyCMSPublishingPage.Enabled = false; 

            MyCMSCheckInPage.Visible = false;
            MyCMSCheckInPage.Enabled = false; 

            MyCMSScheduleTime.Visible = false;
            MyCMSScheduleTime.Enabled = false;

            MySharePointConverterSource.Enabled = false;
            MySharePointConverterSource.Visible = false;

            MyCMSConverterDestination.Enabled = false;
            MyCMSConverterDestination.Visible = false;

            MySharePointReusableContentConnection.Enabled = false;
            MySharePointReusableContentConnection.Visible = false;

            MySharePointReusableContent.Enabled = false;
            MySharePointReusableContent.Visible = false;
        }

        /// <summary>
        /// Copies the given host onto every page, the start and end pages included; a null host is
        /// copied as well.
        /// </summary>
        private void UpdatePageCollection(IWizardHostService WizardHost)
        {
            MyCMSServerStart.WizardHost = WizardHost;

            MyCMSServerActions.WizardHost = WizardHost; 

            MyCMSServerFolderDC.WizardHost = WizardHost;

            MyCMSCreatePage.WizardHost = WizardHost;

            MyCMSUpdatePage.WizardHost = WizardHost;

            MyCMSPublishingPageFields.WizardHost = WizardHost;

            MyCMSPublishingPageMoveFrom.WizardHost = WizardHost;

            MyCMSPublishingPageMoveTo.WizardHost = WizardHost;

            MyCMSPublishingPageCopyFrom.WizardHost = WizardHost;

            MyCMSPublishingPageCopyTo.WizardHost = WizardHost;

            MyCMSPublishingPageRemove.WizardHost = WizardHost;

            MyCMSPageContentPage.WizardHost = WizardHost;

            MyCMSPageContentPageFields.WizardHost = WizardHost;

            MyCMSPublishingPage.WizardHost = WizardHost;

            MyCMSCheckInPage.WizardHost = WizardHost;

            MyCMSScheduleTime.WizardHost = WizardHost;

            MySharePointConverterSource.WizardHost = WizardHost; 
            MyCMSConverterDestination.WizardHost = WizardHost; 

            MySharePointReusableContentConnection.WizardHost = WizardHost; 
            MySharePointReusableContent.WizardHost = WizardHost;

            MyCMSServerEnd.WizardHost = WizardHost;
        }

        /// <summary>
        /// Turns on the pages for the event's current action and mode, and turns off nothing except
        /// the schedule page, so callers run ResetPageCollection first whenever a different action
        /// or mode might leave earlier pages active.
        /// </summary>
        private void InitializePageCollection()
        {
            switch (MyPublishingServerEvent.EventItem.PublishingAction)
            {
                case PublishingServerEventItem.ePublishingAction.CreatePage:

                    MyCMSServerFolderDC.Enabled = true;
                    MyCMSServerFolderDC.Visible = true;

                    MyCMSCreatePage.Enabled = true;
                    MyCMSCreatePage.Visible = true;

                    if (this.WizardMode == WizardModes.Safe)
                    {
                        MyCMSPublishingPageFields.Enabled = true;
                        MyCMSPublishingPageFields.Visible = true;
                    }

                    // Evaluated on every call, so ticking or clearing the schedule option on the
                    // current page takes effect on the next forward move.
                    if (MyPublishingServerEvent.EventItem.PublishingPage.PublishingSchedule.SchedulePage)
                    {
                        MyCMSScheduleTime.Enabled = true;
                        MyCMSScheduleTime.Visible = true;
                    }
                    else
                    {
                        MyCMSScheduleTime.Enabled = false;
                        MyCMSScheduleTime.Visible = false;
                    }

                    break;

                case PublishingServerEventItem.ePublishingAction.CopyPage:

                    MyCMSPublishingPageCopyFrom.Enabled = true;
                    MyCMSPublishingPageCopyFrom.Visible = true;

                    MyCMSPublishingPageCopyTo.Enabled = true;
                    MyCMSPublishingPageCopyTo.Visible = true; 

                    break;

                case PublishingServerEventItem.ePublishingAction.CopyPageContent:

                    MyCMSServerFolderDC.Enabled = true;
                    MyCMSServerFolderDC.Visible = true;
                            
                    MyCMSPageContentPage.Enabled = true; 
                    MyCMSPageContentPage.Visible = true;

                    MyCMSPageContentPageFields.Enabled = true; 
                    MyCMSPageContentPageFields.Visible = true;

                    break;

                case PublishingServerEventItem.ePublishingAction.MovePage:

                    MyCMSPublishingPageMoveFrom.Enabled = true;
                    MyCMSPublishingPageMoveFrom.Visible = true;
                    
                    MyCMSPublishingPageMoveTo.Enabled = true;
                    MyCMSPublishingPageMoveTo.Visible = true; 

                    break;

                case PublishingServerEventItem.ePublishingAction.RemovePage:

                    MyCMSPublishingPageRemove.Enabled = true;
                    MyCMSPublishingPageRemove.Visible = true;

                    break;

                case PublishingServerEventItem.ePublishingAction.UpdatePageContent:

                    MyCMSServerFolderDC.Enabled = true;
                    MyCMSServerFolderDC.Visible = true;

                    MyCMSUpdatePage.Enabled = true;
                    MyCMSUpdatePage.Visible = true;

                    if (this.WizardMode == WizardModes.Safe)
                    {
                        MyCMSPublishingPageFields.Enabled = true;
                        MyCMSPublishingPageFields.Visible = true;
                    }

                    if (MyPublishingServerEvent.EventItem.PublishingPage.PublishingSchedule.SchedulePage)
                    {
                        MyCMSScheduleTime.Enabled = true;
                        MyCMSScheduleTime.Visible = true;
                    }
                    else
                    {
                        MyCMSScheduleTime.Enabled = false;
                        MyCMSScheduleTime.Visible = false;
                    }

                    break;

                case PublishingServerEventItem.ePublishingAction.CheckPage:

                    MyCMSPublishingPage.Enabled = true;
                    MyCMSPublishingPage.Visible = true;
                    
                    MyCMSCheckInPage.Enabled = true;
                    MyCMSCheckInPage.Visible = true; 

                    break;

                case PublishingServerEventItem.ePublishingAction.ImportPageContent:

                    MySharePointConverterSource.Enabled = true;
                    MySharePointConverterSource.Visible = true;

                    MyCMSConverterDestination.Enabled = true;
                    MyCMSConverterDestination.Visible = true;

                    break;

                case PublishingServerEventItem.ePublishingAction.CreateWCM:
                case PublishingServerEventItem.ePublishingAction.CreatePageContent:
                    
                    MySharePointReusableContentConnection.Enabled = true;
                    MySharePointReusableContentConnection.Visible = true;

                    MySharePointReusableContent.Enabled = true;
                    MySharePointReusableContent.Visible = true;  

                    break;
            }
        }

        /// <summary>
        /// Finds the index in Pages of the first page whose ToString text matches MyPage, ignoring
        /// letter case by upper-casing both sides. No match also returns 0, which is the index of
        /// the start page, so a caller cannot tell a missing page from the first one.
        /// </summary>
        private int ReturnPageID(string MyPage)
        {
            int MyReturnPage = 0;

            for (int i = 0; i < this.Pages.Count; i++)
            {
                // Each comparison upper-cases both strings again, so the search costs one pass
                // over Pages with two string conversions per page until the first match ends the
                // loop.
                if (this.Pages[i].ToString().ToUpper() == MyPage.ToUpper())
                {
                    MyReturnPage = i;

                    break;
                }
            }

            return MyReturnPage;
        }

        #endregion Helper Methods

        #endregion Internal Methods
    }
}
