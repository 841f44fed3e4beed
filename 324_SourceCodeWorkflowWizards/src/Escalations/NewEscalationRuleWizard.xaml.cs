using System.Collections.Generic;
using System.Windows;
using System.Windows.Markup;

using SourceCode.Workflow.WizardFramework;

namespace SourceCode.Workflow.Wizards.Escalations
{
    /// <summary>
    /// Interaction logic for EscalationRuleWizard.xaml
    /// </summary>
    public partial class EscalationRuleWizard : PropertyWizard
    {
        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="EscalationRuleWizard"/> class.
        /// </summary>
        /// <param name="escItem">The esc item.</param>
        public EscalationRuleWizard(SourceCode.Workflow.Authoring.Escalation escItem)
            : base(escItem)
        {
            // The XAML is loaded before the page list is built so the base wizard's controls
            // exist.
            InitializeComponent();

            /* Set WizardResult to the business logic object, or null if instantiation is unsuccessful */
            WizardResult = DataObject;
            // Without a business object there is nothing to edit; the wizard keeps only its
            // existing pages and WizardResult stays null.
            if (WizardResult == null)
            {
                return;
            }

            /* Add any pages to the existing wizard pages */
            List<WizardPage> lstPages = new List<WizardPage>();
            // This wizard adds only the trigger page; it has no action page.
            lstPages.Add(new EscalationRuleOnPage(escItem));
            /* Add these section(s) to the standard lists. */
            this.AddToEndOfExistingWizardPageList(lstPages);
        }
        #endregion
    }
}
