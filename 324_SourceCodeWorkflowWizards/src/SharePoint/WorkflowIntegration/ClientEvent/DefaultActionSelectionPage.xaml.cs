/*
 * Wizard page that lets the user choose which of the event's actions becomes the default action of
 * a SharePoint client event. LoadData fills a list box with one row per action, showing the name
 * plus " - description" when a description exists, and preselects the action that matches the
 * stored DefaultAction. SaveData maps the selected row back to an action name and stores it as a
 * new single-part K2 field. Saving happens both when the page is left and when it is validated.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Globalization;
using System.Resources;
using SourceCode.Framework;
using SourceCode.Framework.Workflow.Routing;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Design.SharePoint.WorkflowIntegration.Client;
using SourceCode.Workflow.VisualDesigners;
using SourceCode.Workflow.WizardFramework;
using SourceCode.Workflow.WizardFramework.Controls;
using SourceCode.Workflow.WizardFramework.Localization;
using SourceCode.Workflow.Wizards.Validation;
using View = SourceCode.Framework.Design.View;
using Design = SourceCode.Workflow.Design;


namespace SourceCode.Workflow.Wizards.SharePoint.WorkflowIntegration.ClientEvent
{
    /// <summary>
    /// Interaction logic for DefaultActionSelectionPage.xaml
    /// </summary>
    public partial class DefaultActionSelectionPage : WizardPage
    {
       #region Fields

        /// <summary>
        /// Built on first access by ResMngr and reused afterwards.
        /// </summary>
        private ResManager _resMngr;
        #endregion       

        #region Constructor
        public DefaultActionSelectionPage(PersistableContainerObject obj) : base(obj)
        {
            InitializeComponent();
            PageHelpIndex = "18004";
        }
        #endregion

        #region Properties

        /// <summary>
        /// Represents the Object that the wizard edits
        /// </summary>
        private SharePointEventItem ClientItem
        {
            // Casts DataObject to SharePointEvent; any other data object makes the cast throw.
            get { return ((SharePointEvent)DataObject).EventItem; }
        }

        public ResManager ResMngr
        {
            get
            {
                if (_resMngr == null)
                    _resMngr = new ResManager("SourceCode.Workflow.Wizards.SharePoint.WorkflowIntegration.ClientEvent.Resource");

                return _resMngr;
            }
        }

        public CultureInfo CI
        {
            get
            {
                return CultureInfo.CurrentUICulture;
            }
        }

        /// <summary>
        /// Reads and writes the credential cache of whichever SharePoint integration wizard hosts
        /// the page; under any other host the getter returns null and the setter does nothing.
        /// </summary>
        private System.Net.CredentialCache CredCache
        {
            get
            {
                if (Wizard is SPIntegrationClientWizard)
                {
                    return (Wizard as SPIntegrationClientWizard).MyCredentialCache;
                }
                else if (Wizard is SPIntegrationClientPropertyWizard)
                {
                    return (Wizard as SPIntegrationClientPropertyWizard).MyCredentialCache;
                }

                return null;
            }
            set
            {
                if (Wizard is SPIntegrationClientWizard)
                {
                    (Wizard as SPIntegrationClientWizard).MyCredentialCache = value;
                }
                else if (Wizard is SPIntegrationClientPropertyWizard)
                {
                    (Wizard as SPIntegrationClientPropertyWizard).MyCredentialCache = value;
                }
            }
        }

        /// <summary>
        /// Returns the host wizard's data cast to the shared WizardData type, or null under any
        /// other host.
        /// </summary>
        private SourceCode.Workflow.Wizards.SharePoint.Common.WizardData WizardData
        {
            get
            {
                if (Wizard is SPIntegrationClientWizard)
                {
                    return (SourceCode.Workflow.Wizards.SharePoint.Common.WizardData)(Wizard as SPIntegrationClientWizard).WizardData;
                }

                else if (Wizard is SPIntegrationClientPropertyWizard)
                {
                    return (SourceCode.Workflow.Wizards.SharePoint.Common.WizardData)(Wizard as SPIntegrationClientPropertyWizard).WizardData;
                }

                return null;
            }
        }
        #endregion       

       #region Event Methods

        /// <summary>
        /// Resources are applied here, when the plugin context is set, rather than in
        /// OnInitialized.
        /// </summary>
        protected override void OnSetPluginContext()
        {
            this.InitializeResources();

            base.OnSetPluginContext();
        }

        protected override bool OnActivate()
        {
            this.LoadData();

            return true;
        }

        protected override bool OnDeactivate()
        {
            // Saving on deactivation keeps the selection even when the page is left without
            // validating.
            this.SaveData();            
            return true;
        }

        protected override bool OnValidate()
        {            
            SaveData();

            return true;
        }
        #endregion

        #region private methods

        /// <summary>
        /// Wraps a literal string in a new K2Field whose only part is a value part holding it.
        /// </summary>
        private K2Field GenK2Field(string value)
        {
            K2Field kf = new K2Field();

            kf.Parts.Add(new ValueTypePart(value));

            return kf;
        }

        /// <summary>
        /// Loads the stored data
        /// </summary>
        private void LoadData()
        {
            // With no actions the method returns before clearing the list, so any rows it already
            // held remain.
            if (ClientItem.Event.Actions.Count == 0)
            {
                return;
            }

            this.lstActions.Items.Clear();

            string ActionName = "";

            int ind = -1;

            // Rows are added in action order. The default-action match ignores case and
            // surrounding spaces, and when several actions match, the last one wins. Example:
            // actions Approve (description Yes) and Decline (no description) with stored default "
            // approve" give rows "Approve - Yes" and "Decline", and row 0 is selected.
            for (int i = 0; i <= ClientItem.Event.Actions.Count - 1; i++)
            {                
                ActionName = ClientItem.Event.Actions[i].Name;

                if (ClientItem.DefaultAction.DesignTimeValue != string.Empty)
                {
                    if (ClientItem.DefaultAction.DesignTimeValue.Trim().ToLower().Equals(ActionName.Trim().ToLower()))
                    {
                        ind = i;
                    }
                }

                if (ClientItem.Event.Actions[i].Description != string.Empty)
                {
                    ActionName = ActionName + " - " + ClientItem.Event.Actions[i].Description;
                }

                this.lstActions.Items.Add(ActionName);
            }

            // With no match, or no stored default, the first row is selected.
            if (ind == -1)
            {
                this.lstActions.SelectedIndex = 0;
            }
            else
            {
                this.lstActions.SelectedIndex = ind;
            }
            
        }
        
        /// <summary>
        /// Saves the controls data to the class             
        /// </summary>
        private void SaveData()
        {
            // Items are shown as "Name - Description", so the name is taken from the action at the
            // selected index, which keeps names that themselves contain '-'.
            if (this.lstActions.SelectedIndex >= 0)
            {
                string ActionName = this.lstActions.SelectedItem.ToString();

                // A selected row beyond the action list falls back to the text before the first
                // '-'; for example, "Approve - Yes" gives "Approve ", which is then trimmed.
                if (this.lstActions.SelectedIndex < this.ClientItem.Event.Actions.Count)
                {
                    ActionName = this.ClientItem.Event.Actions[this.lstActions.SelectedIndex].Name;
                }
                else if (ActionName.Contains("-"))
                {
                    ActionName = ActionName.Split('-')[0];
                }

                ActionName = ActionName.Trim();

                // Replaces DefaultAction with a new field object rather than editing the parts of
                // the existing one.
                this.ClientItem.DefaultAction = this.GenK2Field(ActionName);
            }
        }

        /// <summary>
        /// Initialize resources
        /// </summary>
        private void InitializeResources()
        {
            this.ResMngr.InitializeResources(this);
        }
        #endregion
    }
}
