using SourceCode.Framework;
using SourceCode.Workflow.WizardFramework;

namespace SourceCode.Workflow.Wizards.SmartFunctions.StartRule
{
    /// <summary>
    /// Interaction logic for RulePage.xaml
    /// </summary>
    public partial class RulePage : WizardPage
    {
        /// <summary>
        /// Initializes a new instance of the RulePage class.
        /// </summary>
        public RulePage()
        {
            // The parameterless constructor leaves the page without a data object.
            InitializeComponent();
        }

        /// <summary>
        /// Initializes a new instance of the RulePage class.
        /// </summary>
        /// <param name="dataObject">The workflow class that this page is associated to.</param>
        public RulePage(PersistableContainerObject dataObject)
            : base(dataObject)
        {
            InitializeComponent();
        }
    }
}
