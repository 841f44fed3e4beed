using SourceCode.Workflow.Authoring.Design.Serialization;

namespace SourceCode.Workflow.Authoring
{
	/// <summary>
	/// Base class for rules that affect how activity is considered finished.
	/// </summary>
	/// <seealso cref="ProcessFinishRule"/>
	public abstract class ActivityFinishRule : ExecutableItem
	{
		/// <summary>
		/// Initializes an instance of the <see cref="ActivityFinishRule"/> class.
		/// </summary>
		public ActivityFinishRule()
		{
			// This code initialized the PropertyName and resets the modified
			// when the constructor is called.
			this.PropertyName = "FinishRule";
			// Setting PropertyName in the constructor marks the item modified, so the flag is
			// cleared afterwards and a freshly built rule starts unmodified.
			this.SetModified(false);
		}

		/// <summary>
		/// Creates the serialization helper for this type.
		/// </summary>
		internal override ExecutableItemCodeGenerator CreateGenerator()
		{
			// Each finish rule is serialized through this generator; subclasses inherit it unless
			// they override.
			return new ActivityFinishRuleCodeGenerator(this);
		}
	}
}
