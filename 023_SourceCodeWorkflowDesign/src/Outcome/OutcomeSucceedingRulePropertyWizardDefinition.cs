/*
 * Property wizard definition for the outcome succeeding rule, marked with SucceedingRuleImage. It
 * adds no state or logic of its own; both constructors and Dispose defer to
 * PropertyWizardDefinition.
 */
using SourceCode.Framework;
using SourceCode.Framework.Events;
using SourceCode.Workflow.Design.Common;
using SourceCode.K2;
using SourceCode.Framework.Design;
using SourceCode.Configuration;
using SourceCode.Workflow.Authoring.Exceptions;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Authoring.Design;

namespace SourceCode.Workflow.Design.Outcome
{
	/// <summary>
	/// This is the description for a property wizard.
	/// </summary>
	[K2Image(typeof(SucceedingRuleImage))]
	public class OutcomeSucceedingRulePropertyWizardDefinition : PropertyWizardDefinition
	{
		#region constructors
		public OutcomeSucceedingRulePropertyWizardDefinition()
		{}
		/// <summary>
		/// The registered wizard element is passed through to the base without changes.
		/// </summary>
		public OutcomeSucceedingRulePropertyWizardDefinition(PropertyWizardElement registeredPropertyWizard):base(registeredPropertyWizard)
	{}
		#endregion

		#region Dispose methods
		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
		}
		#endregion
	}
}
