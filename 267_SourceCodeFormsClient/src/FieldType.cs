namespace SourceCode.Forms.Client
{
	/// <summary>
	/// Enumeration values that represent various runtime assemblies and fields available to
	/// be filled from a fault message.
	/// </summary>
	public enum FieldType
	{
		/// <summary>
		/// Represents an object and its properties.
		/// </summary>
		ObjectProperty = 0,

		/// <summary>
		/// Represents a workflow and its properties.
		/// </summary>
		WorkflowProcessProperty = 2,

		/// <summary>
		/// Represents a workflow datafield.
		/// </summary>
		WorkflowProcessDataField,

		/// <summary>
		/// Represents a workflow xml fragment.
		/// </summary>
		WorkflowProcessXmlField,

		/// <summary>
		/// Represents a workflow activity and its properties.
		/// </summary>
		WorkflowActivityProperty,

		/// <summary>
		/// Represents a workflow activity datafield.
		/// </summary>
		WorkflowActivityDataField,

		/// <summary>
		/// Represents a workflow activity xml fragment.
		/// </summary>
		WorkflowActivityXmlField,

		/// <summary>
		/// Represents a workflow event.
		/// </summary>
		WorkflowEventProperty,
	}
}
