using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using SourceCode.Framework;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Wizards.SimpleRules;
using SourceCode.Workflow.Wizards.Escalations;
using SourceCode.Workflow.WizardFramework;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Design.SimpleRules;
using SourceCode.Workflow.WizardFramework.Controls;
using SourceCode.Workflow.WizardFramework.Validation;
using sccCollections = System.Collections.Generic;
using SourceCode.Workflow.WizardFramework.Localization;
using SourceCode.Workflow.VisualDesigners.WizardHost;

namespace SourceCode.Workflow.Wizards.Escalations
{
    public partial class EscalationActionRedirectPage : SourceCode.Workflow.WizardFramework.WizardPage
    {
        #region Instance Variables
        /// <summary>
        /// The underlying Destination Set - used to store who will be doing the delegations and the time constraints..
        /// </summary>
        private DestinationSet _destSet;

        /// <summary>
        /// The visual element
        /// </summary>
        private SourceCode.Workflow.Wizards.SimpleRules.DestSetUsersControl _destSetUsersControl;

        #endregion

        #region Constructors
        public EscalationActionRedirectPage(SourceCode.Workflow.Authoring.Escalation escalation)
            : base(escalation)
        {
            this.InitializeComponent();
            this.InitializeResources();

            //page help index
            this.PageHelpIndex = "38005";
        }
        #endregion

        #region Methods
        protected override bool OnActivate()
        {
            // Unlike the action page, this page calls the base handlers and returns their results.
            bool activate = base.OnActivate();
            //Initi wih the right values
            if (this.EscItem.Action is SourceCode.Workflow.Design.Escalations.Action.RedirectEscalationAction)
            {
                // This cast throws if the escalation's parent is not an Activity, and the action
                // page shows Redirect only for an Activity parent.
                SourceCode.Workflow.Authoring.Activity parentActivity = (SourceCode.Workflow.Authoring.Activity)this.EscItem.Parent;

                //check to see that we  have a destination set
                // if none, add one
                if ((this.EscItem.Action as SourceCode.Workflow.Design.Escalations.Action.RedirectEscalationAction).DestinationSets.Count == 0)
                {
                    (this.EscItem.Action as SourceCode.Workflow.Design.Escalations.Action.RedirectEscalationAction).DestinationSets.Add(new DestinationSet("Redirect Escalation"));
                }
                // Only the first destination set is edited, and the check above ensures there is
                // always at least one.
                _destSet = (this.EscItem.Action as SourceCode.Workflow.Design.Escalations.Action.RedirectEscalationAction).DestinationSets[0];

                //Constuct the local user controls for setting the destination set
                // clear only the accepted user types that we will support
                if (_destSetUsersControl != null)
                    this.gridMain.Children.Remove(_destSetUsersControl);
                _destSetUsersControl = new DestSetUsersControl(parentActivity, _destSet, new List<UserFieldPart.UserPartTypes>() { UserFieldPart.UserPartTypes.DynamicUser, UserFieldPart.UserPartTypes.User }); ;
                // A new control is added each time the page activates with a redirect action, and
                // the earlier control is removed from the grid first.
                this.gridMain.Children.Add(_destSetUsersControl);
            }
            return activate;
        }

        protected override bool OnDeactivate()
        {
            bool deactivate = base.OnDeactivate();
            // The model is updated only for a redirect action, the same condition under which
            // OnActivate creates the control.
            if (this.EscItem.Action is SourceCode.Workflow.Design.Escalations.Action.RedirectEscalationAction)
            {
                //Update trhe dest set from the UIelements
                _destSetUsersControl.UpdateModel();
            }
            return deactivate;
        }

        protected override bool OnValidate()
        {
            bool validationPassed = base.OnValidate();
            // This overwrites the base result, so only the control's own validation decides the
            // outcome.
            validationPassed = _destSetUsersControl.Validate(this);
            return validationPassed;
        }

        /// <summary>
        /// The destination set belongs to the escalation's action and is not disposed here, and
        /// the user control is only dropped, not disposed.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if ( disposing )
            {
                if (  this._destSetUsersControl != null )
                {
                    _destSetUsersControl = null;
                }
            }
            _destSet = null;
            base.Dispose(disposing);
        }
        #endregion

        #region Helper Methods
        private void InitializeResources()
        {
            // Localization of titles/labels
            try
            {
                using (ResManager resmgr = new ResManager("SourceCode.Workflow.Wizards.Escalations.Resources.Resource"))
                {
                    resmgr.InitializeResources(this);
                }
            }
            catch (System.Exception ex)
            {
                SourceCode.Workflow.VisualDesigners.WizardHost.ModalWindow.ShowMessage(this.Wizard.Host.WindowHandle, SourceCode.Workflow.Wizards.Resources.MessageBoxTitle_General, ex.Message.ToString(), ModalWindowButtonTypes.OK);
            }
        }
        #endregion

        #region Properties
        private SourceCode.Workflow.Authoring.Escalation EscItem
        {
            get { return this.DataObject as SourceCode.Workflow.Authoring.Escalation; }
        }

        /// <summary>
        /// Ties the wizard to the parent window wizard
        /// </summary>
        public SourceCode.Workflow.WizardFramework.PropertyWizard baseWizard
        {
            set
            {
                this.Wizard = value;
            }
        }
        #endregion
    }
}
