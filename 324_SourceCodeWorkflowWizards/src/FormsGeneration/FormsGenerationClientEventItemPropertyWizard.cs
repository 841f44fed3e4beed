/*
 * Supplies the property wizard for a forms-generation client event. The constructor sets a default
 * client definition. Initialize takes the parent event from the arguments and adds one settings
 * page bound to that event's item. On finish, WizardHelper checks the pages, and if one reports an
 * error the wizard returns to it and stays open. The wizard is offered only when the parent being
 * configured is an authoring Activity, and the remaining overrides pass straight to the base
 * class.
 */
using SourceCode.Configuration;
using SourceCode.Workflow.Design;
using SourceCode.Framework;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.WizardFramework;

namespace SourceCode.Workflow.Wizards.FormsGeneration
{
    [ConfigurationName("6538E73A-5B24-478c-8482-E0C228E4528A",
         LicensedComponentType.Design)]
    [DisplayName("SourceCode.Workflow.Wizards.DefaultClient.Resources.Resource",
         "FormsGenerationClientEventWizardDisplayName", typeof(Wizards.DefaultClient.ClientEventItemPropertyWizard))]
    [Description("SourceCode.Workflow.Wizards.DefaultClient.Resources.Resource",
         "FormsGenerationClientEventWizardDisplayName", typeof(Wizards.DefaultClient.ClientEventItemPropertyWizard))]
    public class FormsGenerationClientEventItemPropertyWizard : PropertyWizard
    {
        /// <summary>
        /// Cache reference to the event instance
        /// </summary>
        private FormsGenerationEvent _formsGenerationClientEvent = null;

        #region Constructors
        /// <summary>
        /// Instantiates a new FormsGenerationClientEventItemPropertyWizard.
        /// </summary>
        public FormsGenerationClientEventItemPropertyWizard()
        {
            // Setting the definition in the constructor means it is in place before any override,
            // including Initialize, can run.
            Definition = new DefaultClientPropertyWizardDefinition();
        }
        #endregion

        #region Overrides

        public override void Initialize(WizardInitializeArgs e)
        {
            base.Initialize(e);

            // Cache the event instance
            _formsGenerationClientEvent = e.Parent as FormsGenerationEvent;
            // The page is built from the cached event's EventItem, so settings edited on it apply
            // to that item, and the wizard itself is passed as the page's owner.
            Pages.Add(new SettingsPage(_formsGenerationClientEvent.EventItem, null, this));
        }
        public override bool Complete()
        {
            return base.Complete();
        }
        protected override bool OnFinish(IWizardHostService host)
        {
            // A null result means no page reported an error, so finishing is handed to the base
            // class.
            WizardPage errorPage = WizardHelper.GetErrorPage(Host, Pages);
            if (errorPage == null)
                return base.OnFinish(host);
            else
            {
                // Navigating with Direction.Previous shows the failing page, and returning false
                // keeps the wizard open so the user can correct it.
                OnNavigateToPage(errorPage, Direction.Previous);
                return false;
            }
        }
        protected override bool OnCancel(IWizardHostService host)
        {
            return base.OnCancel(host);
        }
        protected override bool OnCanConfigureInstance(object parent)
        {
            // Any other parent type, and null, yields false, so the wizard is not offered for
            // those parents.
            if (parent is SourceCode.Workflow.Authoring.Activity)
                return true;
            else
                return false;
        }
        protected override void OnSave(ISerializationInfo content)
        {
            base.OnSave(content);
        }
        protected override void OnLoad(ISerializationInfo content)
        {
            base.OnLoad(content);
        }
        protected override bool OnNavigateToPage(WizardPage destinationPage, Direction direction)
        {
            return base.OnNavigateToPage(destinationPage, direction);
        }
        protected override bool OnBack(IWizardHostService host)
        {
            return base.OnBack(host);
        }
        protected override bool OnNext(IWizardHostService host)
        {
            return base.OnNext(host);
        }
        #endregion
    }
}
