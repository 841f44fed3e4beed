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
	///		the behavioral characteristics of a <see cref="StartRule"/> within a <see cref="Process"/>. 
	///		It provides a mechanism for controlling the selection of SmartObject methods and the passing of data 
	///		to SmartObject methods for specific SmartObject services.
	/// </summary>
	public abstract class StartRule : ExecutableItem
	{

		/// <summary>
		/// Initializes a new instance of the <see cref="StartRule"/> class.
		/// </summary>
		public StartRule()
			: base()
		{
			// The modified flag is cleared so that a new start rule is not treated as an unsaved
			// change.
			this.PropertyName = "StartRule";
			this.SetModified( false );
		}


		/// <summary>
		/// Creates the code generator based on the parent object for this instance.
		/// </summary>
		/// <returns></returns>
		internal override ExecutableItemCodeGenerator CreateGenerator()
		{
			// A start rule always gets the activity-level generator, whatever it is contained in.
			return new ActivityStartRuleCodeGenerator(this);
		}
	}

}
