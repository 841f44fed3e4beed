using SourceCode.Workflow.Design;
using SourceCode.Workflow.WizardFramework;

namespace SourceCode.Workflow.Wizards.LineRule
{
    using DefaultLine = SourceCode.Workflow.Design.DefaultLine;
    /// <summary>
    /// Interaction logic for LineRulePropertyPage.xaml
    /// </summary>
    public partial class LineRulePropertyPage : WizardPage
    {
        /// <summary>
        /// Initializes a new instance of the LineRulePropertyPage class.
        /// </summary>
        /// <param name="defaultLine">The line this page is associated to.</param>
        public LineRulePropertyPage(DefaultLine defaultLine)
            : base(defaultLine)
        {
            // Pages that do nothing yet still return true so navigation and validation never
            // block.
            InitializeComponent();
        }

        /// <summary>
        /// Called when [activate].
        /// </summary>
        /// <returns></returns>
        protected override bool OnActivate()
        {
            return true;
        }

        /// <summary>
        /// Called when [deactivate].
        /// </summary>
        /// <returns></returns>
        protected override bool OnDeactivate()
        {
            return true;
        }

        /// <summary>
        /// Called when [validate].
        /// </summary>
        /// <returns></returns>
        protected override bool OnValidate()
        {
            return true;
        }
    }
}
