/*
 * Drives a multi-page property wizard that configures SharePoint list-item actions on a list item
 * event: create, create folder, edit, copy, load metadata and delete. The owner calls
 * InitializePages to build and register ten pages. It then calls InitializePagesForDisplay to
 * enable only the pages that manage mode or the selected action needs, and InitPagesForDisplay to
 * fill those enabled pages. NavPages uses the registration order to move Next and Previous past
 * disabled pages. The static StoreItem copies the wizard definition's current item into the
 * matching collection of the event item, and disposing the instance disposes every page it built.
 */
using System;
using System.Linq;

using SourceCode.Workflow.Design.SharePoint.ListItems;
using SourceCode.Framework;
using SourceCode.Workflow.WizardFramework;
using SourceCode.Workflow.Authoring;
using SourceCode.Framework.Design;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.VisualDesigners;
using SourceCode.Framework.Design.UI.WPF;

using SourceCode.Workflow.Wizards.SharePoint.Common;

namespace SourceCode.Workflow.Wizards.SharePoint.ListItems
{
    /// <summary>
    /// Holds the page instances and shared references for one wizard session; it implements
    /// IDisposable so the disposable pages it creates can be released through it.
    /// </summary>
    public class ListItemsCommon : IDisposable
    {

        #region variables
        /// <summary>
        /// The event being configured and its EventItem, read once by the constructor;
        /// InitializePagesForDisplay checks the collections on _eventItem to decide between a new
        /// item and an existing one.
        /// </summary>
        private ListItemEvent _event;
        private ListItemEventItem _eventItem;

        /// <summary>
        /// _propertyWizard is the wizard whose Pages, WizardMode, StartupPage, CurrentPage and
        /// CurrentPageIndex drive the navigation and display logic below; _wizardData is handed to
        /// every page constructor except the finished page's.
        /// </summary>
        private ListItemPropertyWizardDefinition _propertyWizardDefintion;
        private PropertyWizard _propertyWizard;
        private WizardData _wizardData;

        /// <summary>
        /// One field per page; they stay null until InstantiatePages runs, so
        /// ToggleActionSelectionPageItems, InitializePagesForDisplay and InitPagesForDisplay throw
        /// a NullReferenceException if called before it, while Dispose(bool) checks each one for
        /// null.
        /// </summary>
        private WelcomePage _welcomePage;
        private ActionSelectionPage _actionSelectionPage;
        private ManagePage _managePage;
        private SettingsPage _useCTSettingsPage;
        private SettingsPage _nonCTSettingsPage;
        private SettingsPage _destSettingsPage;
        private CreateFolderPage _createFolderPage;
        private ProcessFieldPage _processFieldPage;
        private MetaDataPage _metaDataPage;
        private FinishedPage _finishedPage;

        /// <summary>
        /// Set by both Dispose() and the finalizer, so a second Dispose() call returns early
        /// instead of disposing the pages again.
        /// </summary>
        private bool _isDisposed;
        #endregion

        #region constructors

        /// <summary>
        /// Only stores references and builds no pages; evnt must be non-null because its EventItem
        /// is read immediately.
        /// </summary>
        public ListItemsCommon(ListItemEvent evnt, ListItemPropertyWizardDefinition propertyWizardDefinition, PropertyWizard wizard, WizardData wizardData)
        {
            this._event = evnt;
            this._eventItem = this._event.EventItem;

            this._propertyWizardDefintion = propertyWizardDefinition;
            this._propertyWizard = wizard;
            this._wizardData = wizardData;

        }

        /// <summary>
        /// Runs only if Dispose() was never called, since Dispose() suppresses finalization;
        /// passing false makes Dispose(bool) drop the page references without calling Dispose on
        /// them.
        /// </summary>
        ~ListItemsCommon()
        {
            Dispose(false);
            this._isDisposed = true;
        }

        #endregion

        #region methods

        #region StoreItem method
        /// <summary>
        /// Store the data in the screen to the correct action collection in the ListItemEventItem instance of the ListItemEvent
        /// </summary>
        public static void StoreItem(ListItemEvent liEvent, bool modalCanceled)
        {
            // The wizard definition carries the chosen action, the item being edited (CurrentItem)
            // and its position (SelectedItemID), where -1 means a new entry. A new entry is added
            // by passing the current item's properties to the collection's Add, while an existing
            // entry is replaced by the current item object at that index, and only when
            // modalCanceled is false. The cancel flag is consulted only on the replace path, and
            // an action not listed in the switch stores nothing.
            ListItemWizardDefinition lIWzDef = (liEvent as Event).WizardDefinition as ListItemWizardDefinition;
            switch (lIWzDef.SelectedAction)
            {
                case Common.SharePoint.ListItem.ActionTypes.Create:
                    // Example: with Create selected and SelectedItemID -1, CreateColl.Add receives
                    // the CreateItem's property values; with SelectedItemID 2 and no cancel, the
                    // CreateItem object itself is assigned to CreateColl[2].
                    if(lIWzDef.SelectedItemID.Equals(-1))
                    {
                        CreateItem CI = lIWzDef.CurrentItem as CreateItem;
                        liEvent.EventItem.CreateColl.Add(CI.ItemTitle, CI.SPSUrl, CI.ListName, CI.ListFolder, CI.ContentType, CI.ItemID, CI.IsPartOfProcess,
                            CI.ProcessField, CI.ProcessFieldName, CI.UseMDXmlField, CI.MetaDataDetail, CI.MetaDataXmlField, CI.MDXMLFieldName);
                    }
                    else
                    {
                        if(modalCanceled == false)
                            liEvent.EventItem.CreateColl[lIWzDef.SelectedItemID] = lIWzDef.CurrentItem as CreateItem;
                    }
                    break;
                case Common.SharePoint.ListItem.ActionTypes.CreateFolder:
                    if (lIWzDef.SelectedItemID.Equals(-1))
                    {
                        CreateFolderItem CFI = lIWzDef.CurrentItem as CreateFolderItem;
                        liEvent.EventItem.CreateFolderColl.Add(CFI.SPSUrl, CFI.ListName, CFI.ListFolder, CFI.FolderName); 
                    }
                    else
                    {
                        if (modalCanceled == false)
                            liEvent.EventItem.CreateFolderColl[lIWzDef.SelectedItemID] = lIWzDef.CurrentItem as CreateFolderItem;
                    }
                     break;
                case Common.SharePoint.ListItem.ActionTypes.Edit:
                    if (lIWzDef.SelectedItemID.Equals(-1))
                        {
                            UpdateItem UI = lIWzDef.CurrentItem as UpdateItem;
                            liEvent.EventItem.UpdateColl.Add(UI.SPSUrl, UI.ListName, UI.ListFolder, UI.ContentType, UI.ItemID, UI.UsePartOfProcessItems,
                                UI.ProcessField, UI.ProcessFieldName, UI.UseMDXmlField, UI.MetaDataDetail, UI.MetaDataXmlField, UI.MDXMLFieldName, UI.PreserveMetadata);
                        }
                        else
                        {
                            if (modalCanceled == false)
                                liEvent.EventItem.UpdateColl[lIWzDef.SelectedItemID] = lIWzDef.CurrentItem as UpdateItem;
                        }
                    break;
                case Common.SharePoint.ListItem.ActionTypes.Copy:
                        if (lIWzDef.SelectedItemID.Equals(-1))
                        {
                            CopyItem CI = lIWzDef.CurrentItem as CopyItem;
                            liEvent.EventItem.CopyColl.Add(CI.SPSUrl, CI.ListName, CI.ListFolder, CI.ItemID, CI.UsePartOfProcessItems, CI.ProcessField,
                                CI.ProcessFieldName, CI.TargetSiteURL, CI.TargetListName, CI.TargetListFolder, CI.PreserveMetadata, CI.IncludeVersionHistory,
                                CI.TargetIsPartOfProcess, CI.TargetProcessField, CI.TargetProcessFieldName);
                        }
                        else
                        {
                            if (modalCanceled == false)
                                liEvent.EventItem.CopyColl[lIWzDef.SelectedItemID] = lIWzDef.CurrentItem as CopyItem;
                        }
                    break;
                case Common.SharePoint.ListItem.ActionTypes.LoadMetaData:
                        if (lIWzDef.SelectedItemID.Equals(-1))
                        {
                            LoadMetaDataItem LMI = lIWzDef.CurrentItem as LoadMetaDataItem;
                            liEvent.EventItem.LoadMetaDataColl.Add(LMI.SPSUrl, LMI.ListName, LMI.ListFolder, LMI.ContentType, LMI.ItemID, LMI.UseMDXmlField,
                                LMI.MetaDataDetail, LMI.MetaDataXmlField, LMI.MDXMLFieldName);
                        }
                        else
                        {
                            if (modalCanceled == false)
                                liEvent.EventItem.LoadMetaDataColl[lIWzDef.SelectedItemID] = lIWzDef.CurrentItem as LoadMetaDataItem;
                        }
                    break;
                case Common.SharePoint.ListItem.ActionTypes.Delete:
                    if (lIWzDef.SelectedItemID.Equals(-1))
                    {
                        DeletionItem DI = lIWzDef.CurrentItem as DeletionItem;
                        liEvent.EventItem.DeletionColl.Add(DI.SPSUrl, DI.ListName, DI.ListFolder, DI.ItemID, DI.UsePartOfProcessItems, DI.ProcessField, DI.ProcessFieldName);
                    }
                    else
                    {
                        if (modalCanceled == false)
                            liEvent.EventItem.DeletionColl[lIWzDef.SelectedItemID] = lIWzDef.CurrentItem as DeletionItem;
                    }
                    break;
            }
        }
        #endregion

        #region InitializePages method
        /// <summary>
        /// When setStartupPage is false the wizard's StartupPage is left as it was. When it is
        /// true, manage mode opens on the manage page and every other mode opens on the action
        /// selection page. Because AddPagesToWizard only appends, each call adds another full set
        /// of pages to the wizard.
        /// </summary>
        public void InitializePages(bool setStartupPage)
        {
            this.InstantiatePages();
            this.AddPagesToWizard();

            if (setStartupPage)
            {
                // WizardMode is read at this moment, so changing it afterwards does not change the
                // startup page.
                if(this._propertyWizard.WizardMode == WizardModes.Manage)
                    this._propertyWizard.StartupPage = this._managePage;
                else
                    this._propertyWizard.StartupPage = this._actionSelectionPage;
            }
        }

        /// <summary>
        /// Creates a new instance of every page and stores it in its field; the action selection
        /// and welcome pages also receive a back reference to this object.
        /// </summary>
        public void InstantiatePages()
        {
            this._actionSelectionPage = new ActionSelectionPage(this._event, this._wizardData);
            this._actionSelectionPage.ListItemsCommon = this;
            this._managePage = new ManagePage(this._event, this._wizardData);
            // The three SettingsPage instances differ only in their two boolean flags: (true,
            // false) goes to _useCTSettingsPage, (false, false) to _nonCTSettingsPage and (false,
            // true) to _destSettingsPage, which InitializePagesForDisplay enables only for Copy.
            this._useCTSettingsPage = new SettingsPage(this._event, this._wizardData, true, false);
            this._nonCTSettingsPage = new SettingsPage(this._event, this._wizardData, false, false);
            this._createFolderPage = new CreateFolderPage(this._event, this._wizardData);
            this._processFieldPage = new ProcessFieldPage(this._event, this._wizardData);
            // The manage page must already exist at this point, because the metadata page is
            // constructed with a reference to it.
            this._metaDataPage = new MetaDataPage(this._event, this._wizardData, this._managePage);

            this._destSettingsPage = new SettingsPage(this._event, this._wizardData, false, true);
            this._finishedPage = new FinishedPage();
            this._welcomePage = new WelcomePage(this._event, this._wizardData);
            this._welcomePage.ListItemsCommon = this;
            
        }

        #region Add pages to wizard
        /// <summary>
        /// The order of these Add calls fixes each page's index: welcome 0, action selection 1,
        /// manage 2, _useCTSettingsPage 3, _nonCTSettingsPage 4, create folder 5, process field 6,
        /// metadata 7, _destSettingsPage 8, finished 9. NavPages scans by these indices and
        /// DisableAndHideAllPages skips indices 0 and 1, so reordering changes both which pages get
        /// skipped and which are never turned off.
        /// </summary>
        private void AddPagesToWizard()
        {
            this._propertyWizard.Pages.Add(this._welcomePage);
            this._propertyWizard.Pages.Add(this._actionSelectionPage);
            this._propertyWizard.Pages.Add(this._managePage);
            this._propertyWizard.Pages.Add(this._useCTSettingsPage);
            this._propertyWizard.Pages.Add(this._nonCTSettingsPage);
            this._propertyWizard.Pages.Add(this._createFolderPage);
            this._propertyWizard.Pages.Add(this._processFieldPage);
            this._propertyWizard.Pages.Add(this._metaDataPage);
            this._propertyWizard.Pages.Add(this._destSettingsPage);
            this._propertyWizard.Pages.Add(this._finishedPage);
        }
        #endregion

        #region Nav pages
        /// <summary>
        /// Returns the page the wizard should actually show when it tries to move to
        /// destinationPage. The skip-ahead scan applies only when destinationPage is the immediate
        /// neighbour in the given direction. A move to any other page is allowed only if that page
        /// is enabled, and otherwise the wizard stays on the current page. A direction other than
        /// Next or Previous returns destinationPage unchanged, and any exception falls back to the
        /// first page.
        /// </summary>
        public WizardPage NavPages(WizardPage destinationPage, Direction direction)
        {
            try
            {
                WizardPage navTo = destinationPage;
                if (direction == Direction.Next)
                {
                    // Example: current index 1, destination index 2 (manage) disabled, index 3
                    // disabled and index 4 enabled, so the loop starts at 2 and returns page 4. If
                    // no later page is enabled the loop finds nothing and the disabled destination
                    // is returned as is.
                    if (this._propertyWizard.CurrentPageIndex + 1 == this.GetPageIndex(destinationPage))
                    {
                        if (destinationPage.IsEnabled == false)
                        {
                            for (int i = (this._propertyWizard.CurrentPageIndex + 1); i < this._propertyWizard.Pages.Count; i++)
                            {
                                if (this._propertyWizard.Pages[i].IsEnabled == true)
                                {
                                    navTo = this._propertyWizard.Pages[i];
                                    break;
                                }
                            }
                        }
                        else
                        {
                            navTo = destinationPage;
                        }
                    }
                    else
                    {
                        // Reached when the target is not the next index, which includes a page
                        // missing from Pages, since GetPageIndex then gives -1.
                        if (destinationPage.IsEnabled == true)
                        {
                            navTo = destinationPage;
                        }
                        else
                        {
                            // Staying on CurrentPage turns the move into a no-op instead of
                            // landing on a disabled page.
                            navTo = this._propertyWizard.CurrentPage;
                        }
                    }


                }
                else
                {
                    if (direction == Direction.Previous)
                    {
                        // Mirror of the Next branch, scanning backwards from the previous index
                        // down to 0. An enabled adjacent destination needs no assignment because
                        // navTo already holds it, and if nothing earlier is enabled the disabled
                        // destination is returned.
                        if (this._propertyWizard.CurrentPageIndex - 1 == this.GetPageIndex(destinationPage))
                        {
                            if (destinationPage.IsEnabled == false)
                            {
                                for (int i = (this._propertyWizard.CurrentPageIndex - 1); i >= 0; i--)
                                {
                                    if (this._propertyWizard.Pages[i].IsEnabled == true)
                                    {
                                        navTo = this._propertyWizard.Pages[i];
                                        break;
                                    }
                                }
                            }
                        }
                        else
                        {
                            if (destinationPage.IsEnabled == true)
                            {
                                navTo = destinationPage;
                            }
                            else
                            {
                                navTo = this._propertyWizard.CurrentPage;
                            }
                        }
                    }
                }
                return navTo; //return only valid pages not disabled
            }
            catch (Exception)
            {
                // Any exception during the lookup sends the wizard to index 0, which is the
                // welcome page after AddPagesToWizard.
                return this._propertyWizard.Pages[0];
            }
        }

        /// <summary>
        /// Compares by reference, so only the exact registered instance matches, and returns -1
        /// when the page is not in Pages.
        /// </summary>
        private int GetPageIndex(WizardPage page)
        {
            for (int i = 0; i < this._propertyWizard.Pages.Count; i++)
            {
                if (object.ReferenceEquals(page, this._propertyWizard.Pages[i]))
                    return i;
            }
            return -1;
        }
        #endregion

        #region InitializePagesForDisplay method
        /// <summary>
        /// Disable and Hide all Common Property Pages
        /// </summary>
        private void DisableAndHideAllPages()
        {
            // Starting at 2 means the welcome and action selection pages are never disabled or
            // hidden here.
            for (int i = 2; i < this._propertyWizard.Pages.Count; i++)
            {
                this._propertyWizard.Pages[i].Enabled = false;
                this._propertyWizard.Pages[i].Visible = false;
            }
        }

        /// <summary>
        /// Must run after InitializePages, since it relies on the page fields and the registration
        /// order. Besides toggling pages, it prepares liWzDef.CurrentItem and SelectedItemID for
        /// the selected action; StoreItem later reads both.
        /// </summary>
        public void InitializePagesForDisplay()
        {
            //Get the action
            ListItemWizardDefinition liWzDef = (this._event as Event).WizardDefinition as ListItemWizardDefinition;

            //Disable / Hide Pages
            this.DisableAndHideAllPages();

            // Manage mode enables only the manage page, plus the finished page below, and leaves
            // CurrentItem and SelectedItemID untouched.
            if (this._propertyWizard.WizardMode == WizardModes.Manage)
            {
                //Enable and Show needed pages for Manage 
                this._managePage.Enabled = true;
                this._managePage.Visible = true;
            }
            else
            {
                switch (liWzDef.SelectedAction)
                {
                    case Common.SharePoint.ListItem.ActionTypes.Create:
                        // Every action case applies the same three-way rule to its own collection.
                        // An empty collection gives a new item with SelectedItemID -1. A non-empty
                        // collection with SelectedItemID -1 gives a new item. Otherwise the entry
                        // at index 0 is loaded, whatever SelectedItemID was; for example, with two
                        // items in CreateColl and SelectedItemID 1, CurrentItem becomes
                        // CreateColl[0].
                        if (this._eventItem.CreateColl.Count.Equals(0))
                        {
                            //Implies that it is an add. Set the CurrentItem to a new CreateItem
                            liWzDef.SelectedItemID = -1;
                            liWzDef.CurrentItem = new CreateItem(this._eventItem);
                        }
                        else
                        {
                            if (liWzDef.SelectedItemID == -1)
                            {
                                liWzDef.CurrentItem = new CreateItem(this._eventItem);
                            }
                            else
                            {//make the current item the first in the list item collection
                                liWzDef.CurrentItem = this._eventItem.CreateColl[0]; // load the first item from the collection into the currentitem
                            }
                            // Both non-empty branches leave SelectedItemID at 0, so only the
                            // empty-collection branch leaves -1 behind.
                            liWzDef.SelectedItemID = 0;
                        }

                        this._useCTSettingsPage.Enabled = true;
                        this._useCTSettingsPage.Visible = true;

                        this._metaDataPage.Enabled = true;
                        this._metaDataPage.Visible = true;

                        break;
                    case Common.SharePoint.ListItem.ActionTypes.CreateFolder:
                        if (this._eventItem.CreateFolderColl.Count.Equals(0))
                        {
                            //Implies that it is an add. Set the CurrentItem to a new CreateFolderItem
                            liWzDef.SelectedItemID = -1;
                            liWzDef.CurrentItem = new CreateFolderItem(this._eventItem);
                        }
                        else
                        {
                            if (liWzDef.SelectedItemID == -1)
                            {
                                liWzDef.CurrentItem = new CreateFolderItem(this._eventItem);
                            }
                            else
                            {
                                liWzDef.CurrentItem = this._eventItem.CreateFolderColl[0];
                            }
                            liWzDef.SelectedItemID = 0;
                        }

                        this._createFolderPage.Enabled = true;
                        this._createFolderPage.Visible = true;

                        break;
                    case Common.SharePoint.ListItem.ActionTypes.Edit:
                        if (this._eventItem.UpdateColl.Count.Equals(0))
                        {
                            //Implies that it is an add. Set the CurrentItem to a new UpdateItem
                            liWzDef.SelectedItemID = -1;
                            liWzDef.CurrentItem = new UpdateItem(this._eventItem);
                        }
                        else
                        {
                            if (liWzDef.SelectedItemID == -1)
                            {
                                liWzDef.CurrentItem = new UpdateItem(this._eventItem);
                            }
                            else
                            {
                                liWzDef.CurrentItem = this._eventItem.UpdateColl[0];
                            }
                            liWzDef.SelectedItemID = 0;
                        }

                        // For Edit, Copy and Delete, the sub-action chooses between the process
                        // field page and a settings page; only these three actions consult
                        // SubActionType.
                        if (liWzDef.SubActionType == Common.SubActionTypes.ProcessId)
                        {
                            this._processFieldPage.Enabled = true;
                            this._processFieldPage.Visible = true;
                        }
                        else
                        {
                            this._useCTSettingsPage.Enabled = true;
                            this._useCTSettingsPage.Visible = true;
                        }

                        this._metaDataPage.Enabled = true;
                        this._metaDataPage.Visible = true;

                        break;
                    case Common.SharePoint.ListItem.ActionTypes.Copy:
                        if (this._eventItem.CopyColl.Count.Equals(0))
                        {
                            //Implies that it is an add. Set the CurrentItem to a new CopyItem
                            liWzDef.SelectedItemID = -1;
                            liWzDef.CurrentItem = new CopyItem(this._eventItem);
                        }
                        else
                        {
                            if (liWzDef.SelectedItemID == -1)
                            {
                                liWzDef.CurrentItem = new CopyItem(this._eventItem);
                            }
                            else
                            {
                                liWzDef.CurrentItem = this._eventItem.CopyColl[0];
                            }
                            liWzDef.SelectedItemID = 0;
                        }

                        if (liWzDef.SubActionType == Common.SubActionTypes.ProcessId)
                        {
                            this._processFieldPage.Enabled = true;
                            this._processFieldPage.Visible = true;
                        }
                        else
                        {
                            this._nonCTSettingsPage.Enabled = true;
                            this._nonCTSettingsPage.Visible = true;
                        }

                        // Copy is the only action that enables the destination settings page, and
                        // it does so whatever the sub-action is.
                        this._destSettingsPage.Enabled = true;
                        this._destSettingsPage.Visible = true;

                        break;
                    case Common.SharePoint.ListItem.ActionTypes.LoadMetaData:
                        if (this._eventItem.LoadMetaDataColl.Count.Equals(0))
                        {
                            //Implies that it is an add. Set the CurrentItem to a new LoadMetaDataItem
                            liWzDef.SelectedItemID = -1;
                            liWzDef.CurrentItem = new LoadMetaDataItem(this._eventItem);
                        }
                        else
                        {
                            if (liWzDef.SelectedItemID == -1)
                            {
                                liWzDef.CurrentItem = new LoadMetaDataItem(this._eventItem);
                            }
                            else
                            {
                                liWzDef.CurrentItem = this._eventItem.LoadMetaDataColl[0];
                            }
                            liWzDef.SelectedItemID = 0;
                        }

                        this._useCTSettingsPage.Enabled = true;
                        this._useCTSettingsPage.Visible = true;
                        this._metaDataPage.Enabled = true;
                        this._metaDataPage.Visible = true;

                        break;
                    case Common.SharePoint.ListItem.ActionTypes.Delete:
                        if (this._eventItem.DeletionColl.Count.Equals(0))
                        {
                            //Implies that it is an add. Set the CurrentItem to a new DeletionItem
                            liWzDef.SelectedItemID = -1;
                            liWzDef.CurrentItem = new DeletionItem(this._eventItem);
                        }
                        else
                        {
                            if (liWzDef.SelectedItemID == -1)
                            {
                                liWzDef.CurrentItem = new DeletionItem(this._eventItem);
                            }
                            else
                            {
                                liWzDef.CurrentItem = this._eventItem.DeletionColl[0];
                            }
                            liWzDef.SelectedItemID = 0;
                        }
                        // Delete enables no metadata or destination page, so at most the process
                        // field or non-CT settings page sits between action selection and
                        // finished.
                        if (liWzDef.SubActionType == Common.SubActionTypes.ProcessId)
                        {
                            this._processFieldPage.Enabled = true;
                            this._processFieldPage.Visible = true;
                        }
                        else
                        {
                            this._nonCTSettingsPage.Enabled = true;
                            this._nonCTSettingsPage.Visible = true;
                        }
                        break;
                }
            }

            // Turned back on in every mode and for every action after DisableAndHideAllPages
            // switched it off with the others. An action outside the switch therefore leaves only
            // the welcome, action selection and finished pages enabled.
            this._finishedPage.Enabled = true;
            this._finishedPage.Visible = true;
       
        }
        #endregion //InitializePagesForDisplay

        #region ToggleActionSelectionPageItems
        /// <summary>
        /// Delegates to the action selection page, so InstantiatePages must have run first.
        /// </summary>
        public void ToggleActionSelectionPageItems()
        {
            this._actionSelectionPage.ToggleActionSelectorItems();
        }
        #endregion

        #region InitPagesForDisplay
        /// <summary>
        /// Relies on the Enabled flags set by InitializePagesForDisplay to fill only the pages the
        /// current mode and action need, so it must follow that method. The manage page is filled
        /// with InitializePageContent and the others with InitScreen, while the welcome, action
        /// selection and finished pages are not initialized here.
        /// </summary>
        public void InitPagesForDisplay()
        {
            if (this._managePage.Enabled)
            {
                this._managePage.InitializePageContent();
            }
            if (this._useCTSettingsPage.Enabled)
            {
                this._useCTSettingsPage.InitScreen();
            }
            if (this._nonCTSettingsPage.Enabled)
            {
                this._nonCTSettingsPage.InitScreen();
            }
            if (this._createFolderPage.Enabled)
            {
                this._createFolderPage.InitScreen();
            }
            if (this._destSettingsPage.Enabled)
            {
                this._destSettingsPage.InitScreen();
            }
            if (this._processFieldPage.Enabled)
            {
                this._processFieldPage.InitScreen();
            }
            if (this._metaDataPage.Enabled)
            {
                this._metaDataPage.InitScreen();
            }
        }
        #endregion

        #endregion

        #region IDisposable Members

        /// <summary>
        /// The flag check makes repeated calls return early, and GC.SuppressFinalize stops the
        /// finalizer from running Dispose(false) later.
        /// </summary>
        public void Dispose()
        {
            if (this._isDisposed == true)
                return;
            this.Dispose(true);
            GC.SuppressFinalize(this);
            this._isDisposed = true;
        }

        /// <summary>
        /// With disposing true, each non-null page is disposed; in both cases the fields are then
        /// set to null. Nothing here removes the pages from _propertyWizard.Pages.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (this._welcomePage != null) this._welcomePage.Dispose();
                if (this._actionSelectionPage != null) this._actionSelectionPage.Dispose();
                if (this._managePage != null) this._managePage.Dispose();

                if (this._useCTSettingsPage != null) this._useCTSettingsPage.Dispose();
                if (this._nonCTSettingsPage != null) this._nonCTSettingsPage.Dispose();
                if (this._createFolderPage != null) this._createFolderPage.Dispose();
                if (this._destSettingsPage != null) this._destSettingsPage.Dispose();
                if (this._processFieldPage != null) this._processFieldPage.Dispose();
                if (this._metaDataPage != null) this._metaDataPage.Dispose();
                if (this._finishedPage != null) this._finishedPage.Dispose();
            }
            this._welcomePage = null;
            this._actionSelectionPage = null;
            this._managePage = null;

            this._useCTSettingsPage = null;
            this._nonCTSettingsPage = null;
            this._createFolderPage = null;
            this._destSettingsPage = null;
            this._processFieldPage = null;
            this._metaDataPage = null;
            this._finishedPage = null;
        }

        /// <summary>
        /// True after Dispose() or finalization; the other methods of this class do not check it.
        /// </summary>
        public bool IsDisposed
        {
            get
            {
                return this._isDisposed;
            }
        }
        #endregion
    }
        

        #endregion
}
