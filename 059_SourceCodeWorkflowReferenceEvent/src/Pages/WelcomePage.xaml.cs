using SourceCode.Workflow.WizardFramework;

namespace SourceCode.Workflow.ReferenceEvent.Pages
{
    /// <summary>
    /// Interaction logic for WelcomePage.xaml
    /// </summary>
    public partial class WelcomePage : WizardPage
    {

        /// <summary>
        /// Initializes a new instance of the <see cref="WelcomePage"/> class.
        /// </summary>
        /// <param name="theEvent">The event.</param>
        public WelcomePage(ReferenceEvent theEvent)
            : base(theEvent)
        {
            // This page has no settings; it always allows activation, leaving and validation.
            InitializeComponent();
        }

        protected override bool OnActivate()
        {
            return true;
        }

        protected override bool OnDeactivate()
        {
            return true;
        }

        protected override bool OnValidate()
        {
            return true;
        }
    }
}
