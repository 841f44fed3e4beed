using SourceCode.Workflow.Authoring.Design.Serialization;

namespace SourceCode.Workflow.Authoring
{
	/// <summary>
	/// Base class for rules that affect how process instances are considered finished.
	/// </summary>
	/// <seealso cref="ActivityFinishRule"/>
	public abstract class ProcessFinishRule : ExecutableItem
	{
		/// <summary>
		/// Initializes an instance of the <see cref="ProcessFinishRule"/> class.
		/// </summary>
		public ProcessFinishRule()
		{
			// This code initialized the PropertyName and resets the modified
			// when the constructor is called.
			this.PropertyName = "FinishRule";
			this.SetModified(false);
		}

		/// <summary>
		/// Creates the serialization helper for this type.
		/// </summary>
		internal override ExecutableItemCodeGenerator CreateGenerator()
		{
			return new ProcessFinishRuleCodeGenerator(this);
		}
	}
}
