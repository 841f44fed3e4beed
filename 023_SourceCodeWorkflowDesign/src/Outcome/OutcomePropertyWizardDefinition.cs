/*
 * Property wizard definition for outcomes, marked with the OutcomePropertyWizardDefinitionImage.
 * It adds no behaviour: both constructors and Dispose pass straight to the base.
 */
using SourceCode.Framework;
using SourceCode.Framework.Events;
using SourceCode.Workflow.Design.Common;
using SourceCode.K2;
using SourceCode.Framework.Design;
using SourceCode.Configuration;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Authoring.Design;

namespace SourceCode.Workflow.Design.Outcome
{
	/// <summary>
	/// This is the description for a property wizard.
	/// </summary>
	[K2Image(typeof(OutcomePropertyWizardDefinitionImage))]
	public class OutcomePropertyWizardDefinition : PropertyWizardDefinition
	{
		#region constructors
		public OutcomePropertyWizardDefinition()
		{}
		/// <summary>
		/// The wizard element is handed to the base constructor unchanged.
		/// </summary>
		public OutcomePropertyWizardDefinition(PropertyWizardElement propertyWizardElement):base(propertyWizardElement)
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
