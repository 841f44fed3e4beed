/*
 * Builds a property wizard for an activity whose succeeding rule is an outcome rule. It adds one
 * OutcomePropertyPage for each outcome-type event of that activity.
 */
using SourceCode.Framework;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design.Outcome;
using SourceCode.Workflow.Design.Outcome.Base;
using SourceCode.Workflow.WizardFramework;

namespace SourceCode.Workflow.Wizards.Outcome
{
	#region OutcomeSucceedingRulePropertyWizard

	[SourceCode.Configuration.ConfigurationName("C76701EE-F9D5-40f8-AD2B-0E954A21DF3D", SourceCode.Configuration.LicensedComponentType.Run)]
	[SourceCode.Framework.DisplayName("SourceCode.Workflow.Wizards.Outcome.Resources.Resource", "OutcomeSucceedingPropertyWizardDisplayName", typeof(OutcomeSucceedingRulePropertyWizard))]
	[SourceCode.Framework.Description("SourceCode.Workflow.Wizards.Outcome.Resources.Resource", "OutcomeSucceedingPropertyWizardDescription", typeof(OutcomeSucceedingRulePropertyWizard))]
	public class OutcomeSucceedingRulePropertyWizard: PropertyWizard
	{
		public OutcomeSucceedingRulePropertyWizard()
		{
			// The definition object is set before Initialize runs, so it is in place from
			// construction.
			this.Definition = new OutcomeSucceedingRulePropertyWizardDefinition();
		}

		/// <summary>
		/// Pages are added only when the parent is an Activity that has an OutcomeSucceedingRule.
		/// Example: an activity with two outcome events and one other event gets two pages; any
		/// other parent gets none from here.
		/// </summary>
		public override void Initialize(WizardInitializeArgs e)
		{
			base.Initialize(e);

			if (e.Parent is Activity)
			{
				Activity activity = e.Parent as Activity;

				if (activity.SucceedingRule != null && activity.SucceedingRule is OutcomeSucceedingRule)
				{
					foreach (Event evt in activity.Events)
					{
						if (evt.Type == EventTypes.Outcome)
						{
							this.Pages.Add(new OutcomePropertyPage(evt));
						}
					}
				}
			}
		}

	} // End: Class
	
	#endregion OutcomeSucceedingRulePropertyWizard
} // End: Namespace
