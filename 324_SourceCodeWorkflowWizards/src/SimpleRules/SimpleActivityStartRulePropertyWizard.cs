/*
 * Builds the property wizard for an activity's simple start rule. Initialize finds the rule on the
 * parent activity, creating and attaching a new SimpleActivityStartRule when the activity has
 * none. It then adds a start rule page and a working hours page, and both edit that same rule
 * object. When the parent is not an Activity, or its start rule is of another type, no pages are
 * added.
 */
using SourceCode.Configuration;
using SourceCode.Framework;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Design.SimpleRules;
using SourceCode.Workflow.Management;
using SourceCode.Workflow.VisualDesigners;
using SourceCode.Workflow.WizardFramework;
using SourceCode.Workflow.Wizards.WorkingHours;
using System.Windows;

namespace SourceCode.Workflow.Wizards.SimpleRules
{
    using Activity = SourceCode.Workflow.Authoring.Activity;
    /// <summary>
    /// Property wizard for a simple activity start rule.
    /// </summary>
    [ConfigurationName("53BDF237-B878-4829-8A81-255E05CCBFA9")]
    public class SimpleActivityStartRulePropertyWizard : PropertyWizard
    {
        private SimpleActivityStartRule _rule = null;

        private StartRulePage _rulesPage;

        /// <summary>
        /// The definition is set in the constructor, so it exists even when Initialize adds no
        /// pages.
        /// </summary>
        public SimpleActivityStartRulePropertyWizard()
        {
            Definition = new SimpleActivityStartRulePropertyWizardDefinition();
        }

        public override void Initialize(WizardInitializeArgs e)
        {
            // Base initialization runs before the rule lookup.
            base.Initialize(e);

            if (e.Parent is Activity)
            {
                Activity activity = e.Parent as Activity;

                if (activity.StartRule == null)
                {
                    // A missing start rule is created here and stored on the activity at once,
                    // before any page is shown.
                    activity.StartRule = new SimpleActivityStartRule();
                    this._rule = activity.StartRule as SimpleActivityStartRule;
                }
                else if (activity.StartRule is SimpleActivityStartRule)
                {
                    this._rule = activity.StartRule as SimpleActivityStartRule;
                }
            }

            if (_rule != null)
            {
                // The rule page comes first, then working hours; both receive the same rule
                // instance.
                _rulesPage = new StartRulePage(_rule);
                Pages.Add(_rulesPage);

                Pages.Add(new WorkingHoursPage(_rule));
            }
        }
    }
}
