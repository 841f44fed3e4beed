using System;
using System.Drawing;

using SourceCode.Configuration;
using SourceCode.Framework;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.WizardFramework;
using SourceCode.Workflow.Wizards.DefaultClient.Resources;
using SourceCode.Workflow.Wizards.Notification;

namespace SourceCode.Workflow.Wizards.DefaultClient
{
    /// <summary>
    /// The DefaultClientEventWizard class is the wizard portion that controls the Default Client Event.
    /// </summary>
    [ConfigurationNameAttribute("Default Client Event Wizard", LicensedComponentType.None)]
    [DisplayNameAttribute("SourceCode.Workflow.Wizards.DefaultClient.Resources.Resource", "DefaultClientEventWizardDisplayName", typeof(DefaultClientEventWizard))]
    [DescriptionAttribute("SourceCode.Workflow.Wizards.DefaultClient.Resources.Resource", "DefaultClientEventWizardDescription", typeof(DefaultClientEventWizard))]
    [ToolboxBitmap(typeof(DefaultClientEventWizard), "Resources.DefaultClientEvent.ico")]
    public class DefaultClientEventWizard : Wizard
    {
        #region Members

        /// <summary>
        /// Set by InitializeWizard and used by every page built there; stays null when a delayed or
        /// reconfigure run gets a parent that is not a ClientEvent, and the page constructors then
        /// dereference it.
        /// </summary>
        private ClientEvent _clientEvent;

        #endregion Members

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="DefaultClientEventWizard"/> class.
        /// </summary>
        public DefaultClientEventWizard()
        {
            // The definition is created once per wizard instance and later assigned to each new
            // ClientEvent, tying the event to this wizard type.
            this.Definition = new DefaultClientWizardDefinition();
        }

        #endregion Constructors

        #region Private Methods

        /// <summary>
        /// Initialize the Wizard according to the caller expectation.
        /// </summary>
        /// <param name="e">An initialized <see cref="WizardInitializeArgs"/> containing the data needed to initialized the wizard for specific execution.</param>
        private void InitializeWizard(WizardInitializeArgs e)
        {

            // Pages are built only after the status is known; the base initializer for each entry
            // point must run first so Status is set.
            switch (this.Status)
            {
                case (WizardStatus.New):

                    _clientEvent = new ClientEvent();
                    _clientEvent.WizardDefinition = this.Definition;
                    // The new event is inserted into the parent's event list at e.InsertIndex
                    // before the pages are built, so every page edits an event already attached to
                    // the activity.
                    WizardHelper.GetEventActivity(e.Parent).Events.Insert(e.InsertIndex, _clientEvent);
                    break;

                case (WizardStatus.NewDelayed):

                    _clientEvent = new ClientEvent();
                    _clientEvent.WizardDefinition = this.Definition;
                    WizardHelper.GetEventActivity(e.Parent).Events.Insert(e.InsertIndex, _clientEvent);
                    // Returns before any page is added, so a new delayed run inserts the event
                    // into the activity but leaves the wizard with no pages.
                    return;

                case (WizardStatus.Delayed):

                case (WizardStatus.Executed):

                    // Existing event being edited: the parent passed in is the event itself, not
                    // the activity that holds it.
                    if (e.Parent is ClientEvent)
                        _clientEvent = (ClientEvent)e.Parent;
                    break;
            }

            //WelcomePage
            this.Pages.Add(new SourceCode.Workflow.Wizards.DefaultClient.WelcomePage());

            //ClientEvent property page
            this.Pages.Add(new ClientEventItemPropertyPage(_clientEvent));

            //Header Page
            this.Pages.Add(new EventHeaderPage(_clientEvent.EventItem));

            //Notification page
            EventNotificationPage463 p = new EventNotificationPage463(_clientEvent, Resource.lblWizard_Heading);
            // The notification page is added but hidden, so it keeps its place in the page order
            // without being shown.
            p.Visible = false;
            this.Pages.Add(p);

            //Action property page
            this.Pages.Add(new Outcome.ActionPropertyPage(_clientEvent));

            //Outcome property page
            this.Pages.Add(new Outcome.OutcomePropertyPage(_clientEvent));

            //DestinationPage
            SourceCode.Workflow.Wizards.WizardHelper.AddDestinationPageInWizardIfNeeded(_clientEvent.Activity, this.Pages);

            //Finished page
            this.Pages.Add(new SourceCode.Workflow.Wizards.DefaultClient.FinishedPage());
        }

        #endregion Private Methods

        #region Public Methods

        /// <summary>
        /// Initializer the definition for a first official Execute.
        /// </summary>
        /// <param name="e">An initialized <see cref="WizardInitializeArgs"/> containing the data needed to initialized the wizard for specific execution.</param>
        public override void InitializeForNewExecution(WizardInitializeArgs e)
        {
            // Base initialization runs before InitializeWizard because the page build reads
            // this.Status.
            base.InitializeForNewExecution(e);
            InitializeWizard(e);
        }

        /// <summary>
        /// Initializer the definition for an Execute (only should be called when a new Definition is created).
        /// </summary>
        /// <param name="e">An initialized <see cref="WizardInitializeArgs"/> containing the data needed to initialized the wizard for specific execution.</param>
        public override void InitializeForNewDelayedExecution(WizardInitializeArgs e)
        {
            // Base initialization sets the NewDelayed status, which makes InitializeWizard insert
            // the event and return without pages.
            base.InitializeForNewDelayedExecution(e);
            InitializeWizard(e);
        }

        /// <summary>
        /// Initialize the definition for a delayed execution of the wizard.
        /// </summary>
        /// <param name="e">An initialized <see cref="WizardInitializeArgs"/> containing the data needed to initialized the wizard for specific execution.</param>
        public override void InitializeForDelayedExecution(WizardInitializeArgs e)
        {
            // Base initialization sets the Delayed status, so InitializeWizard reuses the parent
            // event instead of creating one.
            base.InitializeForDelayedExecution(e);
            InitializeWizard(e);
        }

        /// <summary>
        /// Initializer the definition for a re-Execute.
        /// </summary>
        /// <param name="e">An initialized <see cref="WizardInitializeArgs"/> containing the data needed to initialized the wizard for specific execution.</param>
        public override void InitializeForReExecution(WizardInitializeArgs e)
        {
            // Base initialization sets the Reconfigure status, so the existing event from the
            // parent is edited in place.
            base.InitializeForReExecution(e);
            InitializeWizard(e);
        }

        #endregion Public Methods

        #region Overridden Methods

        /// <summary>
        /// Completes the <see cref="Wizard"/>.
        /// </summary>
        /// <returns><see langword="True"/> if the wizard completed.</returns>
        public override bool Complete()
        {
            return base.Complete();
        }

        /// <summary>
        /// Occurs when the finish logic is executed. This is the commit step of the <see cref="Wizard"/>.
        /// </summary>
        /// <param name="host">Host of the wizard that the user currently works with.</param>
        /// <returns><see langword="True"/> if the wizard can properly commit its logic.</returns>
        protected override bool OnFinish(IWizardHostService host)
        {
            bool result = base.OnFinish(host);

            // Errors are gathered across all pages after the base finish has run, so a base
            // success can still be turned into a failure here.
            WizardPage errorPage = WizardHelper.GetErrorPage(this.Host, this.Pages);
            //If has errors, go to error page
            if (errorPage != null)
            {
                // Only moves the host when it is elsewhere, to avoid resetting the page the
                // designer is already on.
                if (host.CurrentWizard.CurrentPage != errorPage)
                    host.CurrentWizard.CurrentPage = errorPage;
                // Returning false keeps the wizard open on the page with errors instead of
                // committing.
                result = false;
            }

            return result;
        }

        /// <summary>
        /// Occurs when the cancel logic is executed. This is the cancel step of the <see cref="Wizard"/>.
        /// </summary>
        /// <param name="host">Host of the wizard that the user currently works with.</param>
        /// <returns><see langword="True"/> if the wizard can properly revert it's logic.</returns>
        protected override bool OnCancel(IWizardHostService host)
        {
            return base.OnCancel(host);
        }

        /// <summary>
        /// Occurs when the configure instance step of the <see cref="Wizard"/>.
        /// </summary>
        /// <param name="parent">Object to check if the wizard can configure.</param>
        /// <returns><see langword="True"/> if the wizard can properly configure the <paramref name="parent"/> object.</returns>
        protected override bool OnCanConfigureInstance(object parent)
        {
            // A process always accepts a new user task; an activity accepts one only when
            // WizardHelper allows a client event to be added to it.
            if (parent is Process)
                return true;
            else if (parent is Activity && WizardHelper.CanClientEventBeAddedToActivity((parent as Activity)))
                return true;

            return false;
        }

        /// <summary>
        /// Serialize the state of the <see cref="Wizard"/> into the saved <paramref name="content"/>.
        /// </summary>
        /// <param name="content">The content into which the <see cref="Wizard"/> can be serialized.</param>
        protected override void OnSave(ISerializationInfo content)
        {
            base.OnSave(content);
        }

        /// <summary>
        /// Restore the state of the <see cref="Wizard"/> from the loaded <paramref name="content"/>.
        /// </summary>
        /// <param name="content">The content from which the <see cref="Wizard"/> is to be loaded.</param>
        protected override void OnLoad(ISerializationInfo content)
        {
            base.OnLoad(content);
        }

        #endregion Overridden Methods
    }
}
