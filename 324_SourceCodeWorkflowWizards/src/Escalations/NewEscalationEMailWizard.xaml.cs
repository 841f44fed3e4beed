using System.Collections.Generic;
using System.Windows;
using System.Windows.Markup;

using SourceCode.Workflow.WizardFramework;

namespace SourceCode.Workflow.Wizards.Escalations
{
    /// <summary>
    /// Interaction logic for EscalationEmailWizard.xaml
    /// </summary>
    public partial class EscalationEmailWizard : PropertyWizard
    {
        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="EscalationEmailWizard"/> class.
        /// </summary>
        /// <param name="escItem">The esc item.</param>
        public EscalationEmailWizard(SourceCode.Workflow.Authoring.Escalation escItem) :  base(escItem)
        {
            // The XAML must be loaded before any page is built, since the pages' constructors
            // touch named controls.
            InitializeComponent();

            /* Set WizardResult to the business logic object, or null if instantiation is unsuccessful */
            WizardResult = DataObject;
            // A null DataObject means no business object could be created, so no pages are added
            // and WizardResult stays null.
            if (WizardResult == null)
            {
                return;
            }

            /* Add any pages to the existing wizard pages */
            List<WizardPage> lstPages = new List<WizardPage>();
            // Pages are appended in this order, so the trigger page is shown before the e-mail
            // details page.
            lstPages.Add(new EscalationEmailOnPage(escItem));
            lstPages.Add(new EscalationEmailPage(escItem));
            /* Add these section(s) to the standard lists. */
            this.AddToEndOfExistingWizardPageList(lstPages);
        }
        #endregion
    }
}
