/*
 * Builds one fixed set of wizard pages for a publishing server event and then shows or hides them
 * according to the publishing action chosen on the event item and the current wizard mode.
 * Initialize takes the parent event, creates every page once with CreatePageCollection, and pushes
 * the host service into the pages. Pages are never removed from Pages. On a forward navigation or
 * a mode change, ResetPageCollection hides the optional pages and InitializePageCollection
 * re-enables the subset for the current action and picks the startup page. OnFinish looks for a
 * page reporting an error and either writes the chosen mode back to the event's wizard definition
 * or sends the user back to that page.
 */
using System;

using System.Net;

using SourceCode.Framework;
using PW = SourceCode.Workflow.WizardFramework;
using SourceCode.Workflow.WizardFramework;

using SourceCode.Workflow.Wizards.SharePoint.Common;

namespace SourceCode.Workflow.Wizards.SharePoint.Publishing
{
    /// <summary>
    /// The wizard's page list is fixed after CreatePageCollection, so flow between actions is
    /// controlled entirely by the Visible and Enabled flags of each page and by StartupPage, never
    /// by adding or removing pages.
    /// </summary>
    [SourceCode.Configuration.ConfigurationName("SharePoint Publishing Server Event Property Wizard")]
    [SourceCode.Framework.DisplayName("SourceCode.Workflow.Wizards.SharePoint.Publishing.Resources.Resource", "SharePointPublishingServerEventPropertyWizardDisplayName", typeof(PublishingServerEventItemPropertyWizard))]
    [SourceCode.Framework.Description("SourceCode.Workflow.Wizards.SharePoint.Publishing.Resources.Resource", "SharePointPublishingServerEventPropertyWizardDescription", typeof(PublishingServerEventItemPropertyWizard))]
    public class PublishingServerEventItemPropertyWizard : PW.PropertyWizard
    {
        //DEV NOTE: private reference for the given wizard host interface - WizardHost
        public IWizardHostService _IWizardHostService;

        #region Private variables
        //DEV NOTE: These are the pages we are going to add, so when the wizard is finished all these objects will be disposed regardless either by this object or the  Workspace object - when a page is deleted.
        private CMSServerFolderDC _CMSServerFolderDC;
        private CreatePageFeature.CMSCreatePage _CMSCreatePage;
        private PageFieldsFeature.CMSPublishingPageFields _CMSPublishingPageFields;
        private MovePageFeature.CMSPublishingPageMoveFrom _CMSPublishingPageMoveFrom;
        private MovePageFeature.CMSPublishingPageMoveTo _CMSPublishingPageMoveTo;
        private CopyPageFeature.CMSPublishingPageCopyFrom _CMSPublishingPageCopyFrom;
        private CopyPageFeature.CMSPublishingPageCopyTo _CMSPublishingPageCopyTo;
        private RemovePageFeature.CMSPublishingPageRemove _CMSPublishingPageRemove;
        private CopyPageContentFeature.CMSPageContentPage _CMSPageContentPage;
        private CopyPageContentFeature.CMSPageContentPageFields _CMSPageContentPageFields;
        private UpdatePageContentFeature.CMSUpdatePage _CMSUpdatePage;
        private CheckInFeature.CMSPublishingPage _CMSPublishingPage;
        private CheckInFeature.CMSCheckInPage _CMSCheckInPage;
        private CMSScheduleTime _CMSScheduleTime;

        //Converter 
        private CreatePageFromConverterFeature.SharePointConverterSource _SharePointConverterSource;
        private CreatePageFromConverterFeature.CMSConverterDestination _CMSConverterDestination;

        //Reusable Content
        private CreateReusableContentFeature.SharePointReusableContentConnection _SharePointReusableContentConnection;
        private PageFieldsFeature.SharePointReusableContent _SharePointReusableContent;
        #endregion

        //DEV NOTE: application wide information
        private SourceCode.Workflow.Design.SharePoint.Publishing.PublishingServerEvent MyPublishingServerEvent;
        /// <summary>
        /// The event item captured once in Initialize. The mode-change handler reads its
        /// PublishingAction, and OnFinish reaches the event's wizard definition through its Event
        /// property.
        /// </summary>
        private SourceCode.Workflow.Design.SharePoint.Publishing.PublishingServerEventItem MyPublishingServerEventItem;

        //DEV NOTE: All available wizard pages, because we dynamically create the wizard page collection this allows us to reuse wizard pages.
        private CMSServerStart MyCMSServerStart;
        private CMSServerActions MyCMSServerActions;
        /// <summary>
        /// The folder page is shared by the CreatePage, CopyPageContent and UpdatePage actions, and
        /// for each of them it is made the startup page.
        /// </summary>
        private CMSServerFolderDC MyCMSServerFolderDC;
        private CreatePageFeature.CMSCreatePage MyCMSCreatePage;
        /// <summary>
        /// Shown only in Simple mode, and only for the CreatePage and UpdatePage actions.
        /// </summary>
        private PageFieldsFeature.CMSPublishingPageFields MyCMSPublishingPageFields;
        private MovePageFeature.CMSPublishingPageMoveFrom MyCMSPublishingPageMoveFrom;
        private MovePageFeature.CMSPublishingPageMoveTo MyCMSPublishingPageMoveTo;
        private CopyPageFeature.CMSPublishingPageCopyFrom MyCMSPublishingPageCopyFrom;
        private CopyPageFeature.CMSPublishingPageCopyTo MyCMSPublishingPageCopyTo;
        private RemovePageFeature.CMSPublishingPageRemove MyCMSPublishingPageRemove;
        private CopyPageContentFeature.CMSPageContentPage MyCMSPageContentPage;
        private CopyPageContentFeature.CMSPageContentPageFields MyCMSPageContentPageFields;
        private UpdatePageContentFeature.CMSUpdatePage MyCMSUpdatePage;
        private CheckInFeature.CMSPublishingPage MyCMSPublishingPage;
        private CheckInFeature.CMSCheckInPage MyCMSCheckInPage;
        /// <summary>
        /// Shown only for CreatePage and UpdatePage, and only while the publishing page's schedule
        /// has SchedulePage set.
        /// </summary>
        private CMSScheduleTime MyCMSScheduleTime;

        //Converter 
        private CreatePageFromConverterFeature.SharePointConverterSource MySharePointConverterSource;
        private CreatePageFromConverterFeature.CMSConverterDestination MyCMSConverterDestination;

        //Reusable Content
        private CreateReusableContentFeature.SharePointReusableContentConnection MySharePointReusableContentConnection;
        private PageFieldsFeature.SharePointReusableContent MySharePointReusableContent;

        //DEV NOTE: Must be the last page in the collection else the infrastructure does not know when to SHOW the finish button.
        private CMSServerEnd MyCMSServerEnd;

        //DEV NOTE: supported objects used by different wizard pages
        public CredentialCache MyCredentialCache = new CredentialCache();
        /// <summary>
        /// Disposed and nulled outside the disposing branch of Dispose, so it is released by
        /// Dispose(false) as well as Dispose(true). The null check stops a second pass from
        /// disposing it again.
        /// </summary>
        public WizardData WizardData = new WizardData();

        /// <summary>
        /// The mode-change handler subscribed here uses the page fields, which exist only after
        /// Initialize has run CreatePageCollection. It is unsubscribed again in Dispose(true).
        /// </summary>
        public PublishingServerEventItemPropertyWizard()
        {
            // This is the property-wizard definition type. The casts elsewhere in this class go to
            // the event's own PublishingServerEventWizardDefinition, which is a separate object.
            base.Definition = new SourceCode.Workflow.Design.SharePoint.Publishing.PublishingServerEventPropertyWizardDefinition();
            base.WizardModeChanged += this.PublishingServerEventItemPropertyWizard_WizardModeChanged;
        }

        /// <summary>
        /// Wraps the public _IWizardHostService field, which Execute also assigns. Pages receive
        /// the value when created and again through UpdatePageCollection, which skips a null value.
        /// </summary>
        public IWizardHostService WizardHost
        {
            get { return this._IWizardHostService; }
            set { this._IWizardHostService = value; }
        }

        /// <summary>
        /// Order matters here. The event must be captured before CreatePageCollection, because
        /// every page constructor takes it and InitializePageCollection reads its action. The host
        /// is then pushed to the finished page set.
        /// </summary>
        public override void Initialize(SourceCode.Framework.WizardInitializeArgs e)
        {
            base.Initialize(e);

            // e.Parent must be a PublishingServerEvent. Otherwise the as-cast yields null and
            // reading EventItem on the next line throws a NullReferenceException.
            MyPublishingServerEvent = e.Parent as SourceCode.Workflow.Design.SharePoint.Publishing.PublishingServerEvent;
            MyPublishingServerEventItem = MyPublishingServerEvent.EventItem;

            // Creates all pages, then enables the subset for the action already stored on the
            // event, which is what makes reopening the wizard land on the right startup page.
            this.CreatePageCollection();

            //if not inside this method, infrastructure gets confused and does not iniitalize it every where it needs it
            this.UpdatePageCollection(this.WizardHost);
        }

        /// <summary>
        /// The wizard calls this method before it navigates to a new page. It will
        /// do things like update the collection of pages for the destination page.
        /// If this method returns false the wizard will not navigate to a new page.
        /// </summary>
        /// <param name="destinationPage">The page being navigated to.</param>
        /// <param name="direction">The direction of the navigation to the page.</param>
        /// <returns>True if allowed to navigate, otherwise false.</returns>
        protected override bool OnNavigateToPage(WizardPage destinationPage, Direction direction)
        {
            //if not inside this method, infrastructure gets confused and does not iniitalize it every where it needs it
            this.UpdatePageCollection(this.WizardHost);

            // Only forward moves recompute the page set. Going Back keeps the current Visible and
            // Enabled flags, so the pages the user passed through remain reachable.
            if (direction == Direction.Forward)
            {
                // CurrentPage is still the page being left here, because base.OnNavigateToPage has
                // not run yet. A reset therefore happens only when moving forward off the actions
                // page.
                if (this.CurrentPage is CMSServerActions)
                {
                    // The flag is read from the event's wizard definition. If that definition is
                    // not a PublishingServerEventWizardDefinition, the as-cast yields null and the
                    // property read throws.
                    if ((MyPublishingServerEvent.WizardDefinition as SourceCode.Workflow.Design.SharePoint.Publishing.PublishingServerEventWizardDefinition).IsWizardSelectionUpdated)
                    {
                        // Hides every optional page so that pages enabled for a previously
                        // selected action do not stay in the flow after the selection changes.
                        this.ResetPageCollection(this.MyPublishingServerEvent.EventItem.PublishingAction);
                    }
                }

                // Runs on every forward step, even without a reset. Because it only enables pages,
                // apart from the schedule page, a change to SchedulePage made on an earlier page
                // takes effect here. For example, with CreatePage and SchedulePage turned off, the
                // next forward move hides the schedule page.
                this.InitializePageCollection();
            }
            
            // The base result decides whether navigation actually happens. The page collection
            // changes above have already been applied even if it refuses.
            return base.OnNavigateToPage(destinationPage, direction);
        }

        /// <summary>
        /// The host is stored before base.Execute so that UpdatePageCollection, called during the
        /// navigation that base.Execute may trigger, finds a non-null host to hand to the pages.
        /// </summary>
        public override void Execute(IWizardHostService host)
        {
            this._IWizardHostService = host;
            
            base.Execute(host);
        }

        protected override void OnActivated()
        {
            base.OnActivated();
        }

        /// <summary>
        /// Finishing needs the base to accept and then no page in Pages to report an error. Only
        /// then is the wizard mode copied to the event's wizard definition.
        /// </summary>
        protected override bool OnFinish(IWizardHostService host)
        {
            // If the base refuses, return at once without checking pages or touching the event's
            // definition.
            bool Finished = base.OnFinish(host);
            if (!Finished)
            {
                return Finished;
            }

            // A null result from WizardHelper.GetErrorPage means no page in the whole collection
            // reported an error, hidden pages included.
            WizardPage ErrorPage = WizardHelper.GetErrorPage(host, base.Pages);
            if (ErrorPage == null)
            {
                // Only Simple is carried over as Simple. Any other mode value is written to the
                // definition as Advanced.
                if (base.WizardMode == WizardModes.Simple)
                {
                    (MyPublishingServerEventItem.Event.WizardDefinition as SourceCode.Workflow.Design.SharePoint.Publishing.PublishingServerEventWizardDefinition).WizardMode = WizardModes.Simple;
                }
                else
                {
                    (MyPublishingServerEventItem.Event.WizardDefinition as SourceCode.Workflow.Design.SharePoint.Publishing.PublishingServerEventWizardDefinition).WizardMode = WizardModes.Advanced;
                }
                Finished = true;
            }
            else
            {
                // Calls this class's own override with Direction.Back, so the page set is not
                // reset or re-initialized and only the host references are refreshed. The returned
                // value is not checked.
                this.OnNavigateToPage(ErrorPage, Direction.Back);
                // Reporting false tells the caller that finishing did not complete, leaving the
                // user on the error page.
                Finished = false;
            }
            return Finished;
        }

        #region Private methods
        /// <summary>
        /// A mode change can add or drop the page-fields page, so the pages are hidden and
        /// re-enabled for the same action. For example, with CreatePage, switching from Simple to
        /// Advanced hides everything. Re-initializing then enables the folder page, the create page
        /// and the schedule page (per SchedulePage), but skips the page-fields page because the
        /// mode is no longer Simple.
        /// </summary>
        private void PublishingServerEventItemPropertyWizard_WizardModeChanged(object sender, EventArgs e)
        {
            this.ResetPageCollection(this.MyPublishingServerEventItem.PublishingAction);
            this.InitializePageCollection();
        }

        /// <summary>
        /// With disposing true, it drops the host reference, disposes and nulls both groups of page
        /// fields, and unsubscribes the mode handler. In both cases it then releases WizardData,
        /// the credential cache and the event references before calling the base.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                //Releases the reference to the given wizard host interface
                if (_IWizardHostService != null)
                {
                    _IWizardHostService = null;
                }

                //Destroy ALL Wizard Pages
                this._CMSServerFolderDC.Dispose();
                this._CMSCreatePage.Dispose();
                this._CMSPublishingPageFields.Dispose();
                this._CMSPublishingPageMoveFrom.Dispose();
                this._CMSPublishingPageMoveTo.Dispose();
                this._CMSPublishingPageCopyFrom.Dispose();
                this._CMSPublishingPageCopyTo.Dispose();
                this._CMSPublishingPageRemove.Dispose();
                this._CMSPageContentPage.Dispose();
                this._CMSPageContentPageFields.Dispose();
                this._CMSUpdatePage.Dispose();
                this._CMSPublishingPage.Dispose();
                this._CMSCheckInPage.Dispose();
                this._CMSScheduleTime.Dispose();

                //Converter
                this._SharePointConverterSource.Dispose();
                this._CMSConverterDestination.Dispose();

                //Reusable Content
                this._SharePointReusableContentConnection.Dispose();
                this._SharePointReusableContent.Dispose();

                ////null the reference for the pages
                this._CMSServerFolderDC = null;
                this._CMSCreatePage = null;
                this._CMSPublishingPageFields = null;
                this._CMSPublishingPageMoveFrom = null;
                this._CMSPublishingPageMoveTo = null;
                this._CMSPublishingPageCopyFrom = null;
                this._CMSPublishingPageCopyTo = null;
                this._CMSPublishingPageRemove = null;
                this._CMSPageContentPage = null;
                this._CMSPageContentPageFields = null;
                this._CMSUpdatePage = null;
                this._CMSPublishingPage = null;
                this._CMSCheckInPage = null;
                this._CMSScheduleTime = null;

                //Converter
                this._SharePointConverterSource = null;
                this._CMSConverterDestination = null;

                //Reusable Content
                this._SharePointReusableContentConnection = null;
                this._SharePointReusableContent = null;


                //Clear out the page collection object
                this.MyCMSServerStart.Dispose();
                this.MyCMSServerActions.Dispose();
                this.MyCMSServerFolderDC.Dispose();
                this.MyCMSCreatePage.Dispose();
                this.MyCMSPublishingPageFields.Dispose();
                this.MyCMSPublishingPageMoveFrom.Dispose();
                this.MyCMSPublishingPageMoveTo.Dispose();
                this.MyCMSPublishingPageCopyFrom.Dispose();
                this.MyCMSPublishingPageCopyTo.Dispose();
                this.MyCMSPublishingPageRemove.Dispose();
                this.MyCMSPageContentPage.Dispose();
                this.MyCMSPageContentPageFields.Dispose();
                this.MyCMSUpdatePage.Dispose();
                this.MyCMSPublishingPage.Dispose();
                this.MyCMSCheckInPage.Dispose();
                this.MyCMSScheduleTime.Dispose();

                //Converter
                this.MySharePointConverterSource.Dispose();
                this.MyCMSConverterDestination.Dispose();

                //Reusable Content
                this.MySharePointReusableContentConnection.Dispose();
                this.MySharePointReusableContent.Dispose();

                // The end page is disposed after all optional pages, matching its position as the
                // last page added.
                this.MyCMSServerEnd.Dispose();

                //null the reference for the pages
                this.MyCMSServerStart = null;
                this.MyCMSServerActions = null;
                this.MyCMSServerFolderDC = null;
                this.MyCMSCreatePage = null;
                this.MyCMSPublishingPageFields = null;
                this.MyCMSPublishingPageMoveFrom = null;
                this.MyCMSPublishingPageMoveTo = null;
                this.MyCMSPublishingPageCopyFrom = null;
                this.MyCMSPublishingPageCopyTo = null;
                this.MyCMSPublishingPageRemove = null;
                this.MyCMSPageContentPage = null;
                this.MyCMSPageContentPageFields = null;
                this.MyCMSUpdatePage = null;
                this.MyCMSPublishingPage = null;
                this.MyCMSCheckInPage = null;
                this.MyCMSScheduleTime = null;

                //Converter
                this.MySharePointConverterSource = null;
                this.MyCMSConverterDestination = null;

                //Reusable Content
                this.MySharePointReusableContentConnection = null;
                this.MySharePointReusableContent = null;

                this.MyCMSServerEnd = null;

                // Unsubscribing stops a later mode change from calling into ResetPageCollection,
                // which would now dereference nulled page fields.
                base.WizardModeChanged -= this.PublishingServerEventItemPropertyWizard_WizardModeChanged;
            }

            //DEV NOTE: Must not be disposed in the false loop because the Pages can be created under different context/scope - Context 1 - DC than context 2 - DT
            if (this.WizardData != null)
            {
                this.WizardData.Dispose();
                this.WizardData = null;
            }

            // Nulled rather than disposed, since CredentialCache holds no disposable resources.
            this.MyCredentialCache = null;
            this.MyPublishingServerEvent = null;
            this.MyPublishingServerEventItem = null;

            // The base runs last, after this class has released everything it owns.
            base.Dispose(disposing);
        }

        /// <summary>
        /// For the Publishing event the process will eventually traverse ALL the pages, DONT USE THIS AT RUNTIME TO LOAD PAGES as its too heavy
        /// </summary>
        internal void CreatePageCollection()
        {
            //Create, populate then add it the PropertyWizard itself
            //DEV NOTE: Do not clear the pages because the first startup page won't be part the whole pages collection and will cause an error
            //When cancel is pressed. Page not found in the page collection.

            this.MyCMSServerStart = new CMSServerStart(this.MyPublishingServerEvent);
            // At Initialize time the host may still be null if Execute has not run.
            // UpdatePageCollection overwrites it once a non-null host is available.
            this.MyCMSServerStart.WizardHost = this.WizardHost;
            // Pages.Add order sets the page order. For CreatePage in Simple mode with scheduling,
            // the visible sequence is start, actions, folder, create, fields, schedule, end.
            base.Pages.Add(this.MyCMSServerStart);

            this.MyCMSServerActions = new CMSServerActions(this.MyPublishingServerEvent);
            this.MyCMSServerActions.WizardHost = this.WizardHost;
            // Start and actions are added without setting Visible or Enabled, so they keep the
            // page type's defaults and are never hidden by this class.
            base.Pages.Add(this.MyCMSServerActions);

            #region Server Folder DC
            this.MyCMSServerFolderDC = new CMSServerFolderDC(this.MyPublishingServerEvent);
            this.MyCMSServerFolderDC.WizardHost = this.WizardHost;
            // Optional pages are created hidden and disabled. The InitializePageCollection call at
            // the end of this method turns on the set for the current action.
            this.MyCMSServerFolderDC.Visible = false;
            this.MyCMSServerFolderDC.Enabled = false;
            base.Pages.Add(this.MyCMSServerFolderDC);
            #endregion

            #region Create Page
            this.MyCMSCreatePage = new CreatePageFeature.CMSCreatePage(this.MyPublishingServerEvent);
            this.MyCMSCreatePage.WizardHost = this.WizardHost;
            this.MyCMSCreatePage.Visible = false;
            this.MyCMSCreatePage.Enabled = false;
            base.Pages.Add(this.MyCMSCreatePage);

            // The update page sits between the create page and the page-fields page. For
            // UpdatePage in Simple mode, the flow is folder, update, fields.
            this.MyCMSUpdatePage = new UpdatePageContentFeature.CMSUpdatePage(this.MyPublishingServerEvent);
            this.MyCMSUpdatePage.WizardHost = this.WizardHost;
            this.MyCMSUpdatePage.Visible = false;
            this.MyCMSUpdatePage.Enabled = false;
            base.Pages.Add(this.MyCMSUpdatePage);

            // Added after both the create and update pages, so it follows whichever of the two is
            // enabled.
            this.MyCMSPublishingPageFields = new PageFieldsFeature.CMSPublishingPageFields(this.MyPublishingServerEvent);
            this.MyCMSPublishingPageFields.WizardHost = this.WizardHost;
            this.MyCMSPublishingPageFields.Visible = false;
            this.MyCMSPublishingPageFields.Enabled = false;
            base.Pages.Add(this.MyCMSPublishingPageFields);
            #endregion

            #region Move Page
            // The move pages are added as a from/to pair. MoveFrom becomes the startup page for
            // MovePage, and MoveTo follows it.
            this.MyCMSPublishingPageMoveFrom = new MovePageFeature.CMSPublishingPageMoveFrom(this.MyPublishingServerEvent);
            this.MyCMSPublishingPageMoveFrom.WizardHost = this.WizardHost;
            this.MyCMSPublishingPageMoveFrom.Visible = false;
            this.MyCMSPublishingPageMoveFrom.Enabled = false;
            base.Pages.Add(this.MyCMSPublishingPageMoveFrom);

            this.MyCMSPublishingPageMoveTo = new MovePageFeature.CMSPublishingPageMoveTo(this.MyPublishingServerEvent);
            this.MyCMSPublishingPageMoveTo.WizardHost = this.WizardHost;
            this.MyCMSPublishingPageMoveTo.Visible = false;
            this.MyCMSPublishingPageMoveTo.Enabled = false;
            base.Pages.Add(this.MyCMSPublishingPageMoveTo);
            #endregion

            #region Copy Page
            // The copy pages form the same kind of from/to pair for CopyPage, with CopyFrom as the
            // startup page.
            this.MyCMSPublishingPageCopyFrom = new CopyPageFeature.CMSPublishingPageCopyFrom(this.MyPublishingServerEvent);
            this.MyCMSPublishingPageCopyFrom.WizardHost = this.WizardHost;
            this.MyCMSPublishingPageCopyFrom.Visible = false;
            this.MyCMSPublishingPageCopyFrom.Enabled = false;
            base.Pages.Add(this.MyCMSPublishingPageCopyFrom);

            this.MyCMSPublishingPageCopyTo = new CopyPageFeature.CMSPublishingPageCopyTo(this.MyPublishingServerEvent);
            this.MyCMSPublishingPageCopyTo.WizardHost = this.WizardHost;
            this.MyCMSPublishingPageCopyTo.Visible = false;
            this.MyCMSPublishingPageCopyTo.Enabled = false;
            base.Pages.Add(this.MyCMSPublishingPageCopyTo);
            #endregion

            #region Remove Page
            this.MyCMSPublishingPageRemove = new RemovePageFeature.CMSPublishingPageRemove(this.MyPublishingServerEvent);
            this.MyCMSPublishingPageRemove.WizardHost = this.WizardHost;
            this.MyCMSPublishingPageRemove.Visible = false;
            this.MyCMSPublishingPageRemove.Enabled = false;
            base.Pages.Add(this.MyCMSPublishingPageRemove);
            #endregion

            #region Copy Page Content
            // The page-content pages follow the shared folder page when the action is
            // CopyPageContent.
            this.MyCMSPageContentPage = new CopyPageContentFeature.CMSPageContentPage(this.MyPublishingServerEvent);
            this.MyCMSPageContentPage.WizardHost = this.WizardHost;
            this.MyCMSPageContentPage.Visible = false;
            this.MyCMSPageContentPage.Enabled = false;
            base.Pages.Add(this.MyCMSPageContentPage);

            this.MyCMSPageContentPageFields = new CopyPageContentFeature.CMSPageContentPageFields(this.MyPublishingServerEvent);
            this.MyCMSPageContentPageFields.WizardHost = this.WizardHost;
            this.MyCMSPageContentPageFields.Visible = false;
            this.MyCMSPageContentPageFields.Enabled = false;
            base.Pages.Add(this.MyCMSPageContentPageFields);
            #endregion

            #region CheckIn Page
            // For CheckInPage, this page is the startup page and the check-in page follows it.
            this.MyCMSPublishingPage = new CheckInFeature.CMSPublishingPage(this.MyPublishingServerEvent);
            this.MyCMSPublishingPage.WizardHost = this.WizardHost;
            this.MyCMSPublishingPage.Visible = false;
            this.MyCMSPublishingPage.Enabled = false;
            base.Pages.Add(this.MyCMSPublishingPage);

            this.MyCMSCheckInPage = new CheckInFeature.CMSCheckInPage(this.MyPublishingServerEvent);
            this.MyCMSCheckInPage.WizardHost = this.WizardHost;
            this.MyCMSCheckInPage.Visible = false;
            this.MyCMSCheckInPage.Enabled = false;
            base.Pages.Add(this.MyCMSCheckInPage);
            #endregion

            //Schedule (Neutral Page, suitable for AllTransactions)
            this.MyCMSScheduleTime = new CMSScheduleTime(this.MyPublishingServerEvent);
            this.MyCMSScheduleTime.WizardHost = this.WizardHost;
            this.MyCMSScheduleTime.Visible = false;
            this.MyCMSScheduleTime.Enabled = false;
            this.Pages.Add(this.MyCMSScheduleTime);

            #region Converter
            // The converter pair is used only by the PublishingPageConvertToPublishingPage action,
            // with the source page as startup.
            this.MySharePointConverterSource = new CreatePageFromConverterFeature.SharePointConverterSource(this.MyPublishingServerEvent);
            this.MySharePointConverterSource.WizardHost = this.WizardHost;
            this.MySharePointConverterSource.Enabled = false;
            this.MySharePointConverterSource.Visible = false;
            base.Pages.Add(this.MySharePointConverterSource);

            this.MyCMSConverterDestination = new CreatePageFromConverterFeature.CMSConverterDestination(this.MyPublishingServerEvent);
            this.MyCMSConverterDestination.WizardHost = this.WizardHost;
            this.MyCMSConverterDestination.Enabled = false;
            this.MyCMSConverterDestination.Visible = false;
            base.Pages.Add(this.MyCMSConverterDestination);
            #endregion

            #region Reusable Content

            // The reusable-content pair serves both the create and update reusable-content
            // actions.
            this.MySharePointReusableContentConnection = new CreateReusableContentFeature.SharePointReusableContentConnection(this.MyPublishingServerEvent);
            this.MySharePointReusableContentConnection.WizardHost = this.WizardHost;
            this.MySharePointReusableContentConnection.Enabled = false;
            this.MySharePointReusableContentConnection.Visible = false;
            base.Pages.Add(this.MySharePointReusableContentConnection);

            this.MySharePointReusableContent = new PageFieldsFeature.SharePointReusableContent(this.MyPublishingServerEvent);
            this.MySharePointReusableContent.WizardHost = this.WizardHost;
            this.MySharePointReusableContent.Enabled = false;
            this.MySharePointReusableContent.Visible = false;
            base.Pages.Add(this.MySharePointReusableContent);

            #endregion

            // Added last so that it stays the final page of the collection. Its visibility is
            // never changed.
            this.MyCMSServerEnd = new CMSServerEnd(this.MyPublishingServerEvent);
            this.MyCMSServerEnd.WizardHost = this.WizardHost;
            base.Pages.Add(this.MyCMSServerEnd);

            //DEV NOTE: set the starting point of the wizard for the selected publishing action
            this.InitializePageCollection();
        }

        /// <summary>
        /// DEV NOTE: Resetting the entire page collection causes problems wih the inital page and the work assist check engine
        ///        code needs review to know when to construct pages and when not to - meaning clicking finish without knowing
        ///        the sequence ending is very expensive and the pages might not be acting well under certain combination
        ///        of the scenario. For now we need to jump between all pages and make sure all navigation and work assist functions
        ///        are working.
        /// </summary>
        /// <param name="Context"></param>
        private void ResetPageCollection(SourceCode.Workflow.Design.SharePoint.Publishing.PublishingServerEventItem.ePublishingAction Context)
        {
            //DEV NOTE: Default state
            this.MyCMSServerFolderDC.Visible = false;
            // Hides and disables every optional page. Start, actions and end are left alone, and
            // StartupPage is not cleared, so it keeps its last value until
            // InitializePageCollection assigns a new one.
            this.MyCMSServerFolderDC.Enabled = false;

            //Create Page 
            this.MyCMSCreatePage.Visible = false;
            this.MyCMSCreatePage.Enabled = false;
            this.MyCMSUpdatePage.Visible = false;
            this.MyCMSUpdatePage.Enabled = false;
            this.MyCMSPublishingPageFields.Visible = false;
            this.MyCMSPublishingPageFields.Enabled = false;

            //Move Page
            this.MyCMSPublishingPageMoveFrom.Visible = false;
            this.MyCMSPublishingPageMoveFrom.Enabled = false;
            this.MyCMSPublishingPageMoveTo.Visible = false;
            this.MyCMSPublishingPageMoveTo.Enabled = false;

            //Copy Page
            this.MyCMSPublishingPageCopyFrom.Visible = false;
            this.MyCMSPublishingPageCopyFrom.Enabled = false;
            this.MyCMSPublishingPageCopyTo.Visible = false;
            this.MyCMSPublishingPageCopyTo.Enabled = false;

            //Remove Page 
            this.MyCMSPublishingPageRemove.Visible = false;
            this.MyCMSPublishingPageRemove.Enabled = false;

            //Copy Page Content 
            this.MyCMSPageContentPage.Visible = false;
            this.MyCMSPageContentPage.Enabled = false;
            this.MyCMSPageContentPageFields.Visible = false;
            this.MyCMSPageContentPageFields.Enabled = false;

            //CheckIn Page 
            this.MyCMSPublishingPage.Visible = false;
            this.MyCMSPublishingPage.Enabled = false;
            this.MyCMSCheckInPage.Visible = false;
            this.MyCMSCheckInPage.Enabled = false;

            //Schedule (Nuetral Page, suitable for AllTransactions)
            this.MyCMSScheduleTime.Visible = false;
            // The schedule page is reset too, so a following InitializePageCollection decides its
            // state afresh from the SchedulePage flag.
            this.MyCMSScheduleTime.Enabled = false;

            //Converter
            this.MySharePointConverterSource.Enabled = false;
            this.MySharePointConverterSource.Visible = false;
            this.MyCMSConverterDestination.Enabled = false;
            this.MyCMSConverterDestination.Visible = false;

            //Reusable Content
            this.MySharePointReusableContentConnection.Enabled = false;
            this.MySharePointReusableContentConnection.Visible = false;
            this.MySharePointReusableContent.Enabled = false;
            this.MySharePointReusableContent.Visible = false;
        }

        /// <summary>
        /// used to update ALL the references for the WizardHost to all the VALID pages in the collection
        /// </summary>
        /// <param name="WizardHost"></param>
        private void UpdatePageCollection(IWizardHostService WizardHost)
        {
            // A null host is ignored, so the pages keep whatever host they already hold. This is
            // the case when Initialize runs before Execute has supplied one.
            if (WizardHost != null)
            {
                // Covers every page in the collection, including start, actions and end, so all
                // pages share one host reference.
                this.MyCMSServerStart.WizardHost = WizardHost;
                this.MyCMSServerActions.WizardHost = WizardHost;
                this.MyCMSServerFolderDC.WizardHost = WizardHost;
                this.MyCMSCreatePage.WizardHost = WizardHost;
                this.MyCMSUpdatePage.WizardHost = WizardHost;
                this.MyCMSPublishingPageFields.WizardHost = WizardHost;
                this.MyCMSPublishingPageMoveFrom.WizardHost = WizardHost;
                this.MyCMSPublishingPageMoveTo.WizardHost = WizardHost;
                this.MyCMSPublishingPageCopyFrom.WizardHost = WizardHost;
                this.MyCMSPublishingPageCopyTo.WizardHost = WizardHost;
                this.MyCMSPublishingPageRemove.WizardHost = WizardHost;
                this.MyCMSPageContentPage.WizardHost = WizardHost;
                this.MyCMSPageContentPageFields.WizardHost = WizardHost;
                this.MyCMSPublishingPage.WizardHost = WizardHost;
                this.MyCMSCheckInPage.WizardHost = WizardHost;
                this.MyCMSScheduleTime.WizardHost = WizardHost;
                this.MySharePointConverterSource.WizardHost = WizardHost;
                this.MyCMSConverterDestination.WizardHost = WizardHost;
                this.MySharePointReusableContentConnection.WizardHost = WizardHost;
                this.MySharePointReusableContent.WizardHost = WizardHost;
                this.MyCMSServerEnd.WizardHost = WizardHost;
            }
        }

        /// <summary>
        /// DEV NOTE: Called on initialization of the wizard, sets the inital context for the selected publishing action. 
        ///       Everything else will be done at RUNTIME IF its needed and the pages either Enabled/Disabled or Visible/InVisible
        ///       The entire Page Collection is not going to be removed from the Property Wizard collection and re added it
        ///       With only a few pages, it cause a few navigation problems which require HEAVY investigation if this becomes a priority
        /// </summary>
        private void InitializePageCollection()
        {
            // Each case enables its pages and sets StartupPage to the first page of that action.
            // Other pages are not disabled here, which relies on construction or a prior
            // ResetPageCollection having hidden them. An action matching no case enables nothing
            // and leaves StartupPage unchanged.
            switch (this.MyPublishingServerEvent.EventItem.PublishingAction)
            {
                case SourceCode.Workflow.Design.SharePoint.Publishing.PublishingServerEventItem.ePublishingAction.CreatePage:
                    #region Server Folder DC
                    this.MyCMSServerFolderDC.Enabled = true;
                    this.MyCMSServerFolderDC.Visible = true;
                    // The folder page becomes the point the wizard starts from for this action,
                    // ahead of the create page.
                    base.StartupPage = this.MyCMSServerFolderDC;
                    #endregion

                    #region Create Page
                    this.MyCMSCreatePage.Enabled = true;
                    this.MyCMSCreatePage.Visible = true;
                    // In Advanced mode the page-fields page stays in whatever state it already
                    // has, which is hidden after construction or a reset.
                    if (base.WizardMode == WizardModes.Simple)
                    {
                        this.MyCMSPublishingPageFields.Enabled = true;
                        this.MyCMSPublishingPageFields.Visible = true;
                    }
                    #endregion

                    //Schedule
                    if (this.MyPublishingServerEvent.EventItem.PublishingPage.PublishingSchedule.SchedulePage)
                    {
                        // The else branch explicitly hides the page, because this method can run
                        // on a forward step without a reset, and a page enabled earlier would
                        // otherwise stay visible.
                        this.MyCMSScheduleTime.Enabled = true;
                        this.MyCMSScheduleTime.Visible = true;
                    }
                    else
                    {
                        this.MyCMSScheduleTime.Enabled = false;
                        this.MyCMSScheduleTime.Visible = false;
                    }

                    break;
                // Both copy pages are enabled together, so the flow is CopyFrom then CopyTo, in
                // Pages order.
                case SourceCode.Workflow.Design.SharePoint.Publishing.PublishingServerEventItem.ePublishingAction.CopyPage:
              
                    #region Copy Page
                    this.MyCMSPublishingPageCopyFrom.Enabled = true;
                    this.MyCMSPublishingPageCopyFrom.Visible = true;
                    base.StartupPage = this.MyCMSPublishingPageCopyFrom;

                    this.MyCMSPublishingPageCopyTo.Enabled = true;
                    this.MyCMSPublishingPageCopyTo.Visible = true;
                    #endregion

                    break;
                // Reuses the folder page as the startup page, followed by the content page and its
                // fields page.
                case SourceCode.Workflow.Design.SharePoint.Publishing.PublishingServerEventItem.ePublishingAction.CopyPageContent:
              
                    #region Server Folder DC
                    this.MyCMSServerFolderDC.Enabled = true;
                    this.MyCMSServerFolderDC.Visible = true;
                    base.StartupPage = this.MyCMSServerFolderDC;
                    #endregion

                    #region Copy Page Content
                    this.MyCMSPageContentPage.Enabled = true;
                    this.MyCMSPageContentPage.Visible = true;

                    this.MyCMSPageContentPageFields.Enabled = true;
                    this.MyCMSPageContentPageFields.Visible = true;
                    #endregion

                    break;
                // Same pattern as CopyPage, with MoveFrom as startup and MoveTo following it.
                case SourceCode.Workflow.Design.SharePoint.Publishing.PublishingServerEventItem.ePublishingAction.MovePage:
              
                    #region Move Page
                    this.MyCMSPublishingPageMoveFrom.Enabled = true;
                    this.MyCMSPublishingPageMoveFrom.Visible = true;
                    base.StartupPage = this.MyCMSPublishingPageMoveFrom;

                    this.MyCMSPublishingPageMoveTo.Enabled = true;
                    this.MyCMSPublishingPageMoveTo.Visible = true;
                    #endregion

                    break;
                // A single page is enough for this action, and it is also the startup page.
                case SourceCode.Workflow.Design.SharePoint.Publishing.PublishingServerEventItem.ePublishingAction.RemovePage:
                    
                    #region Remove Page
                    this.MyCMSPublishingPageRemove.Enabled = true;
                    this.MyCMSPublishingPageRemove.Visible = true;
                    base.StartupPage = this.MyCMSPublishingPageRemove;
                    #endregion

                    break;
                // Mirrors CreatePage, but enables the update page instead of the create page. The
                // Simple-mode fields page and the SchedulePage-driven schedule page are handled
                // the same way.
                case SourceCode.Workflow.Design.SharePoint.Publishing.PublishingServerEventItem.ePublishingAction.UpdatePage:
                  
                    #region Server Folder DC
                    this.MyCMSServerFolderDC.Enabled = true;
                    this.MyCMSServerFolderDC.Visible = true;
                    base.StartupPage = this.MyCMSServerFolderDC;
                    #endregion

                    #region Update Page
                    this.MyCMSUpdatePage.Enabled = true;
                    this.MyCMSUpdatePage.Visible = true;

                    if (base.WizardMode == WizardModes.Simple)
                    {
                        this.MyCMSPublishingPageFields.Enabled = true;
                        this.MyCMSPublishingPageFields.Visible = true;
                    }
                    #endregion

                    //Schedule
                    if (this.MyPublishingServerEvent.EventItem.PublishingPage.PublishingSchedule.SchedulePage)
                    {
                        // As in CreatePage, the else branch below hides the schedule page when the
                        // flag is off, even without a preceding reset.
                        this.MyCMSScheduleTime.Enabled = true;
                        this.MyCMSScheduleTime.Visible = true;
                    }
                    else
                    {
                        this.MyCMSScheduleTime.Enabled = false;
                        this.MyCMSScheduleTime.Visible = false;
                    }

                    break;
                // The publishing page comes first and the check-in page after it, matching their
                // Pages order.
                case SourceCode.Workflow.Design.SharePoint.Publishing.PublishingServerEventItem.ePublishingAction.CheckInPage:
                 
                    #region CheckInPage
                    this.MyCMSPublishingPage.Enabled = true;
                    this.MyCMSPublishingPage.Visible = true;
                    base.StartupPage = this.MyCMSPublishingPage;

                    this.MyCMSCheckInPage.Enabled = true;
                    this.MyCMSCheckInPage.Visible = true;                    
                    #endregion

                    break;
                // The converter source page is the startup page and the destination page follows.
                case SourceCode.Workflow.Design.SharePoint.Publishing.PublishingServerEventItem.ePublishingAction.PublishingPageConvertToPublishingPage:          

                    #region Converter
                    this.MySharePointConverterSource.Enabled = true;
                    this.MySharePointConverterSource.Visible = true;
                    base.StartupPage = this.MySharePointConverterSource;

                    this.MyCMSConverterDestination.Enabled = true;
                    this.MyCMSConverterDestination.Visible = true;
                    #endregion

                    break;
                // Both reusable-content actions fall through to the same case and enable the same
                // connection and content pages.
                case SourceCode.Workflow.Design.SharePoint.Publishing.PublishingServerEventItem.ePublishingAction.PublishingPageCreateReusableContent:
                case SourceCode.Workflow.Design.SharePoint.Publishing.PublishingServerEventItem.ePublishingAction.PublishingPageUpdateReusableContent:
                   
                    #region Reusable Content
                    this.MySharePointReusableContentConnection.Enabled = true;
                    this.MySharePointReusableContentConnection.Visible = true;
                    base.StartupPage = this.MySharePointReusableContentConnection;

                    this.MySharePointReusableContent.Enabled = true;
                    this.MySharePointReusableContent.Visible = true;
                    #endregion

                    break;
            }
        }
        #endregion
    }
}
