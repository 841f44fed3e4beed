using System.Diagnostics;
using SourceCode.Workflow.Authoring.Design.Serialization;
using SourceCode.Framework.Serialization;
using SourceCode.Workflow.Design;
using SourceCode.Framework.Design;

namespace SourceCode.Workflow.Authoring
{
	/// <summary>
	///		A class that represents the base class for a SmartObject Preceding Rule. This class describes
	///		the behavioral characteristics of a <see cref="PrecedingRule"/> within a <see cref="Process"/>. 
	///		It provides a mechanism for controlling the selection of SmartObject methods and the passing of data 
	///		to SmartObject methods for specific SmartObject services.
	/// </summary>
	public abstract class PrecedingRule : ExecutableItem
	{

		/// <summary>
		/// Initializes a new instance of the <see cref="PrecedingRule"/> class.
		/// </summary>
		public PrecedingRule()
			: base()
		{
			// The modified flag is cleared after naming so that building a rule does not count as
			// an edit.
			PropertyName = "PrecedingRule";
			SetModified(false);
		}


		/// <summary>
		/// Creates the code generator based on the parent object for this instance.
		/// </summary>
		/// <returns></returns>
		internal override ExecutableItemCodeGenerator CreateGenerator()
		{
			// The activity-level generator is always used, whatever the container is.
			return new ActivityPrecedingRuleCodeGenerator(this);
		}
	}
}
