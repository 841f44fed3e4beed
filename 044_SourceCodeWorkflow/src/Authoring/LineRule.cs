using System.Diagnostics;
using SourceCode.Workflow.Authoring.Design.Serialization;
using SourceCode.Framework.Serialization;
using SourceCode.Workflow.Design;
using SourceCode.Framework.Design;
using System.Windows.Forms.Design;

namespace SourceCode.Workflow.Authoring
{
	/// <summary>
	///		A class that represents the base class for a SmartObject Step Rule. This class describes
	///		the behavioral characteristics of a <see cref="LineRule"/> within a <see cref="Process"/>. 
	///		It provides a mechanism for controlling the selection of SmartObject methods and the passing of data 
	///		to SmartObject methods for specific SmartObject services.
	/// </summary>
	public abstract class LineRule : ExecutableItem
	{

		/// <summary>
		/// Initializes a new instance of the <see cref="LineRule"/> class.
		/// </summary>
		public LineRule()
			: base()
		{
			// The flag is reset after setting PropertyName, so that building a rule does not leave
			// it marked as modified.
			PropertyName = "LineRule";
			SetModified(false);
		}


		/// <summary>
		/// Creates the code generator based on the parent object for this instance.
		/// </summary>
		/// <returns></returns>
		internal override ExecutableItemCodeGenerator CreateGenerator()
		{
			// Unlike the escalation types, the generator does not depend on the container and is
			// always created, even without a parent.
			return new LineRuleCodeGenerator(this);
		}
	}

}
