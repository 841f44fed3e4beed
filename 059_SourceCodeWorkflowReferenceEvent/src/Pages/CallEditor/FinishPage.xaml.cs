using SourceCode.Framework;
using SourceCode.Workflow.WizardFramework;

namespace SourceCode.Workflow.ReferenceEvent.Pages.CallEditor
{
    /// <summary>
    /// Interaction logic for FinishPage.xaml
    /// </summary>
    public partial class FinishPage : WizardPage, IHasResultStep, IPageAwareWizardPage
    {
        #region IHasResultStep Members

        /// <summary>
        /// Gets or sets the result step.
        /// </summary>
        /// <value>The result step.</value>
        public ReferenceEventStep ResultStep { get; private set; }
        #endregion

        #region IPageAwareWizardPage Members

        /// <summary>
        /// Gets or sets the property containing a collection of all pages in the wizard.
        /// </summary>
        public IWizardPage[] WizardPages { get; set; }

        /// <summary>
        /// Gets or sets the wizard host.
        /// </summary>
        /// <value>The wizard host.</value>
        public IWizardHostService WizardHost { get; set; }
        #endregion

        #region IWizardPage Members
        public int Index { get; set; }
        #endregion
               
        public FinishPage(ReferenceEvent referenceEvent) : base(referenceEvent)
        {
            InitializeComponent();
        }

        protected override bool OnActivate()
        {
            // The finish page only picks up the step built by the earlier pages; the caller reads
            // it from ResultStep once the wizard returns OK.
            ResultStep = this.GetLastPageResultStep<FinishPage>();
            return base.OnActivate();
        }

        public void OnWizardClosed()
        {
            
        }
    }
}
