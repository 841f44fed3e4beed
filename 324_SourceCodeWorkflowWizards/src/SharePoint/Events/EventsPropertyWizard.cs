/*
 * Hosts the SharePoint events property wizard. Initialize builds the WizardData from the host
 * parent and prepares the definition's current item. It then gives the definition and data to an
 * EventsCommon helper, which builds the pages and sets the starting mode. Moving forward asks that
 * helper for the next page, and every move toggles its metadata view. On finish, valid pages lead
 * to copying either the single edited item (normal mode) or the selection page's temporary events
 * (advanced mode) into the definition, recording server settings and the workflow path, and
 * executing the definition. Navigation, finish and mode changes all use the EventsCommon instance
 * that Initialize creates, so Initialize must run first.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Media;
using SourceCode.Category;
using SourceCode.Framework;
using SourceCode.Framework.Design;
using SourceCode.Framework.Design.Licensing;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design.SharePoint.Events;
using SourceCode.Workflow.Design.EnvironmentSettings;
using SourceCode.Workflow.VisualDesigners.WizardHost;
using SourceCode.Workflow.WizardFramework;
using SourceCode.Workflow.WizardFramework.Localization;
using SourceCode.Workflow.Wizards.SharePoint.Common;
using resx = SourceCode.Workflow.Wizards.SharePoint.Events.EventsResources;
using Res = SourceCode.Workflow.Wizards.SharePoint.Events.Resources;
using SourceCode.Configuration;

namespace SourceCode.Workflow.Wizards.SharePoint.Events
{
    /// <summary>
    /// Defines a property wizard that processes consist of messages and other properties.
    /// </summary>
    [DisplayName( "SourceCode.Workflow.Wizards.SharePoint.Events.EventsResources", "labelProcessPropertyWizardDisplayName", typeof( EventsWizard ) )]
    [Description( "SourceCode.Workflow.Wizards.SharePoint.Events.EventsResources", "labelProcessWizardDescription", typeof( EventsWizard ) )]
    [ToolboxBitmap( typeof( EventsWizard ), "Resources.SharePointEventsWizard.ico" )]
    [ConfigurationName( "AB09F08F-0287-4318-887B-5F5C9AC6A19C" )]
    public class EventsPropertyWizard : PropertyWizard
    {
        #region Class Variables 
        /// <summary>
        /// Typed view of the base Definition, assigned in InitializePropertyWizardDefinition. The
        /// pages and EventsCommon edit this object, and OnFinish executes it.
        /// </summary>
        private EventsPropertyWizardDefinition _propertyWizardDefinition;
        private ResManager _resMngr;
        private WizardStatus _wizardStatus;
        /// <summary>
        /// Created in Initialize. Page building, next-page choice, metadata toggling and the
        /// advanced settings read on finish all go through it, and Dispose releases it.
        /// </summary>
        private EventsCommon _eventsCommon;
        public EventsPropertyWizardDefinition PropertyWizardDefinition
        {
            get { return _propertyWizardDefinition; }
        }

        /// <summary>
        /// Access Resourcemanager.
        /// </summary>
        public ResManager ResMngr
        {
            get
            {
                // Created on first access only, so Dispose releases it only when some caller has
                // used this property.
                if (_resMngr == null)
                {
                    _resMngr = new ResManager("SourceCode.Workflow.Wizards.SharePoint.Events.EventsResources");
                }
                return _resMngr;
            }
        }

        /// <summary>
        /// Get current culture.
        /// </summary>
        public System.Globalization.CultureInfo CI
        {
            get { return System.Globalization.CultureInfo.CurrentUICulture; }
        }

        /// <summary>
        /// InitWizardData replaces this instance with one built from the wizard's parent. Dispose
        /// releases whichever instance the field holds at that time.
        /// </summary>
        private WizardData _wizardData = new WizardData(); 
        #endregion Class Variables  


        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="EventsPropertyWizard"/> class.
        /// </summary>
        public EventsPropertyWizard()
        {
            // InitializePropertyWizardDefinition later reads Definition back with an as-cast.
            // Whatever object it holds then must be an EventsPropertyWizardDefinition, or the
            // typed field becomes null.
            this.Definition = new EventsPropertyWizardDefinition();
            // Subscribed before Initialize runs. The handler uses _eventsCommon, which exists only
            // after Initialize has created it.
            this.WizardModeChanged += new EventHandler(EventsPropertyWizard_WizardModeChanged);
        }

        #endregion

        #region IPropertyWizard Members
        /// <summary>
        /// From SmartBox Class : The Initialize method is called automatically when an App Builder Wizard script 
        /// is executed. This method exchanges key data objects between the Visual Designers and the Wizard 
        /// Framework.
        /// Override this method if you want a wizard to read the current properties of an object and initialize 
        /// the Wizard Framework.
        /// </summary>
        /// <param name="e">Provides the necessary information to initialize the wizard.</param>
        public override void Initialize( WizardInitializeArgs e )
        {
            try
            {
                // The steps depend on this order. The WizardData and typed definition must exist
                // before EventsCommon is built from them. Pages are built before
                // InitializeWizardMode uses the definition's RunAdvancedMode flag to pick the
                // starting mode.
                base.Initialize( e );
                InitWizardData( e.Parent );
                this.InitializePropertyWizardDefinition(e);
                this._eventsCommon = new EventsCommon(this.PropertyWizardDefinition, this._wizardData, this);
                this._eventsCommon.InitializePages(true);
                this._wizardData.InitializeWizardMode(this, WizardStatus.CanConfigure, this._propertyWizardDefinition.RunAdvancedMode);
            }
            catch (Exception ex)
            {
                // Any setup failure is shown in a message box and not rethrown. The box result is
                // not inspected.
                ModalWindowResult resultBox;
                resultBox =
                    ModalWindow.ShowMessage(ModalWindowIconTypes.Exclamation,
                        resx.errorWindowTitle,
                        ex.Message,
                        ModalWindowButtonTypes.OK);
            }
        }

        /// <summary>
        /// Executes the wizard through the given host.
        /// </summary>
        /// <param name="host">Reference to the wizard host service</param>
        public override void Execute( IWizardHostService host )
        {
            base.Execute( host );
        }

        #endregion

        #region override

		/// <summary>
		/// On a forward move, the destination is passed to EventsCommon.GetNextPage. For a move in
		/// either direction, the metadata view is toggled, and the base class then performs the
		/// move. OnFinish calls this with Backward to reach an error page, so that jump skips
		/// GetNextPage.
		/// </summary>
		protected override bool OnNavigateToPage( WizardPage destinationPage, Direction direction )
		{
            WizardPage nextPage = destinationPage;
            if (direction == Direction.Forward)
			{
                _eventsCommon.GetNextPage(destinationPage, nextPage);
            }
            _eventsCommon.ToggleMetadataView();
            return base.OnNavigateToPage(nextPage, direction);
        }

        /// <summary>
        /// Save
        /// </summary>
        protected override bool OnFinish( IWizardHostService host )
        {
            try
            {
                // Only a null result lets the definition be updated and executed. Any page
                // returned here is shown instead.
                WizardPage errorPage = WizardHelper.GetErrorPage(this.Host, this.Pages);
                if (errorPage == null)
                {
                    //////~ E X E C U T E ~//////
                    if (this.WizardMode == WizardModes.Normal)
                    {
                        // Normal mode edits one event: CurrentItem is cloned into slot 0, or added
                        // when the list is empty. For example, with three stored events only the
                        // first is replaced and the other two stay as they were.
                        if (this._propertyWizardDefinition.SharePointEvents.Count == 0)
                        {
                            this._propertyWizardDefinition.SharePointEvents.Add(this._propertyWizardDefinition.CurrentItem.Clone<SPEventItem>());
                        }
                        else
                        {
                            this._propertyWizardDefinition.SharePointEvents[0] = this._propertyWizardDefinition.CurrentItem.Clone<SPEventItem>();
                        }
                    }
                    else
                    {
                        // Advanced mode takes events from the first EventsSelectionSettings page.
                        // The stored list is replaced only when that page holds at least one
                        // temporary event, so an empty selection keeps the existing events. The
                        // loop stops at that page either way.
                        foreach (WizardPage pg in this.Pages)
                        {
                            if (pg is EventsSelectionSettings)
                            {
                                if (((EventsSelectionSettings)pg).TempEvents.Count > 0)
                                {
                                    this._propertyWizardDefinition.SharePointEvents.Clear();
                                    foreach (SPEventItem spi in ((EventsSelectionSettings)pg).TempEvents)
                                    {
                                        this._propertyWizardDefinition.SharePointEvents.Add(spi.Clone<SPEventItem>());
                                    }
                                }
                                break;
                            }
                        }
                    }
                    
                    //Use Clone<object>() and never use "new" & "=" combinations

                    this._propertyWizardDefinition.K2ServerName = this._eventsCommon.ManageAdvanceSettings.Page.RequiredSettings[typeof(SourceCode.Workflow.Design.EnvironmentSettings.WorkflowServerField)].Clone<K2Field>();
                    // Both server settings are read from the advanced settings page's
                    // RequiredSettings, keyed by field type, and stored as clones per the rule
                    // noted above.
                    this._propertyWizardDefinition.K2ManagementServerName = this._eventsCommon.ManageAdvanceSettings.Page.RequiredSettings[typeof(SourceCode.Workflow.Design.EnvironmentSettings.WorkflowManagementServerField)].Clone<K2Field>();
                    
                    // Example: a process in server folder Sales named Approval gives
                    // Sales\Approval.
                    this._propertyWizardDefinition.WorkflowFullName = this._wizardData.CurrentProcess.ServerFolderPath + "\\" + ((NamedObject)this._wizardData.CurrentProcess).Name;
                    // This flag is set before Execute runs. If Execute throws, the flag stays true
                    // while finish returns false.
                    this._propertyWizardDefinition.WizardHasExecuted = true;
                    // Execute receives the current process and the shared credential cache.
                    // Returning true reports a successful finish to the base class.
                    this._propertyWizardDefinition.Execute(this._wizardData.CurrentProcess, this._wizardData.GlobalCredentialCache);
                    return true;
                }
                else
                {
                    // A page needing attention is shown by navigating backward to it, and finish
                    // then returns false.
                    this.OnNavigateToPage(errorPage, Direction.Backward);
                }
                return false;
            }
            catch (Exception ex)
            {
                // Any exception, including one from Execute, is shown with a localized title and
                // message plus the exception text. Finish then returns false.
                string ttle = ResMngr.GetString("errorMessageBoxTitle", CI);
                string msg = ResMngr.GetString("errorCouldNotCompleteConfiguration",CI);
                msg += Environment.NewLine + ex.Message;
                ModalWindowResult resultBox;
                resultBox = ModalWindow.ShowMessage(((PropertyWizard)this.Wizard).Host.WindowHandle, ttle, msg, ModalWindowButtonTypes.OK);
                return false;
            }
        }
        #endregion override


        #region Methods
        private int GetActionSelected()
        {
            return -1;
        }

        /// <summary>
        /// Caches the typed definition. Only when a CurrentItem already exists is it replaced: with
        /// a clone of the first stored event, or with a clone of a new SPEventItem when none are
        /// stored. A null CurrentItem is left as it is.
        /// </summary>
        private void InitializePropertyWizardDefinition(WizardInitializeArgs e)
        {
            this._propertyWizardDefinition = this.Definition as EventsPropertyWizardDefinition;

            if (this._propertyWizardDefinition.CurrentItem != null)
            {
                if (this._propertyWizardDefinition.SharePointEvents.Count > 0)
                {
                    this._propertyWizardDefinition.CurrentItem = this._propertyWizardDefinition.SharePointEvents[0].Clone<SPEventItem>();
                }
                else
                {
                    this._propertyWizardDefinition.CurrentItem = ((SPEventItem)new SPEventItem(this)).Clone<SPEventItem>();
                }
            }
        }

        /// <summary>
        /// OnFinish later reads CurrentProcess and GlobalCredentialCache from the WizardData built
        /// here.
        /// </summary>
        private void InitWizardData(object parent)
        {
            this._wizardData = new WizardData(parent);
        }        

        /// <summary>
        /// Maps each server field type to the value stored in the definition. These are the same
        /// keys OnFinish reads from RequiredSettings.
        /// </summary>
        private Dictionary<Type, K2Field> GetAdvancedSettings()
        {
            Dictionary<Type, K2Field> AdvaedSettings = new Dictionary<Type, K2Field>();
            AdvaedSettings.Add(typeof(WorkflowServerField), this._propertyWizardDefinition.K2ServerName);
            AdvaedSettings.Add(typeof(WorkflowManagementServerField), this._propertyWizardDefinition.K2ManagementServerName);
            return AdvaedSettings;
        }

        /// <summary>
        /// Every mode change has EventsCommon prepare the pages for display again.
        /// </summary>
        private void EventsPropertyWizard_WizardModeChanged(object sender, EventArgs e)
        {
            this._eventsCommon.InitializePagesForDisplay();
        }
        #endregion Methods

        #region Methods

        #region IDisposable Members
        protected override void Dispose(bool disposing)
        {
            // Owned helpers are disposed only on explicit disposal. The references are cleared in
            // both cases, and the base class disposes last.
            if( disposing )
            {
                if( _resMngr != null )
                {
                    _resMngr.Dispose();
                }

                if( _wizardData != null )
                {
                    _wizardData.Dispose();
                }

                if( _eventsCommon != null )
                {
                    _eventsCommon.Dispose();
                }
            }
            _resMngr = null;
            _wizardData = null;
            _eventsCommon = null;
            base.Dispose( disposing );
        }

        #endregion
        #endregion Methods
    }
}
