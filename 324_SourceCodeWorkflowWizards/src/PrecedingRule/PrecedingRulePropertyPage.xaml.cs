using SourceCode.Framework;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.WizardFramework;

namespace SourceCode.Workflow.Wizards.PrecedingRule
{
    /// <summary>
    /// Interaction logic for PrecedingRulePropertyPage.xaml
    /// </summary>
    public partial class PrecedingRulePropertyPage : WizardPage
    {
        /// <summary>
        /// Initializes a new instance of the PrecedingRulePropertyPage class.
        /// </summary>
        /// <param name="activity">The activity</param>
        public PrecedingRulePropertyPage(Activity activity)
            : base(activity)
        {
            InitializeComponent();

            // A missing preceding rule is replaced with a default server-event rule as soon as the
            // page is built, so the activity always has one afterwards.
            if (activity.PrecedingRule == null)
            {
                activity.PrecedingRule = new DefaultPrecedingRule(ExtenderOutputType.Code);
            }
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

        /// <summary>
        /// Gets the preceding rule of the activity as a DefaultPrecedingRule, or null if it is not one.
        /// </summary>
        private DefaultPrecedingRule ActivityPrecedingRule
        {
            get
            {
                // Returns null when the rule is of another type; throws if DataObject is not an
                // Activity.
                return (this.DataObject as Activity).PrecedingRule as DefaultPrecedingRule;
            }
        }
    }
}
