using SourceCode.Workflow.Authoring.Design.Serialization;

namespace SourceCode.Workflow.Authoring
{
	/// <summary>
	/// Base class for rules that affect how process instances are started.
	/// </summary>
	/// <remarks>When the <see cref="Process.OneTimeStart"/> property is set to true, the rule
	/// is only executeed once when the process is first started. If false, the rule is executed
	/// when the process is first started and when it is restarted.</remarks>
	public abstract class ProcessStartRule : ExecutableItem
	{
		/// <summary>
		/// Initializes an instance of the <see cref="ProcessStartRule"/> class.
		/// </summary>
		public ProcessStartRule()
		{
			// This code initialized the PropertyName and resets the modified
			// when the constructor is called.
			this.PropertyName = "StartRule";
			this.SetModified(false);
		}

		/// <summary>
		/// Creates the serialization helper for this type.
		/// </summary>
		internal override ExecutableItemCodeGenerator CreateGenerator()
		{
			return new ProcessStartRuleCodeGenerator(this);
		}
	}
}
