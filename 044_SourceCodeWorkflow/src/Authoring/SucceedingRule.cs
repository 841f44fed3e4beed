using SourceCode.Framework;
using SourceCode.Framework.Collections;
using System.Windows;
using System.Windows.Controls;
using SourceCode.Workflow.Authoring.Design.Serialization;

namespace SourceCode.Workflow.Authoring
{
	/// <summary>
	/// Base class for succeeding or parallel rule handlers.
	/// </summary>
	public abstract class SucceedingRule : ExecutableItem
	{

		/// <summary>
		/// Default constructor
		/// </summary>
		public SucceedingRule()
		{
			PropertyName = "SucceedingRule";
			// Construction is not a user edit, so the object starts out unmodified even though the
			// property name was just set.
			SetModified(false);
		}

		/// <summary>
		/// Creates a generator appropriate for serializing this type of parent sub-object
		/// </summary>
		/// <returns></returns>
		internal override ExecutableItemCodeGenerator CreateGenerator()
		{
			// Each succeeding rule is serialized through the succeeding-rule generator, whatever
			// its concrete subclass.
			return new ActivitySucceedingRuleCodeGenerator(this);
		}
	}
}
