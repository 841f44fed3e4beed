namespace SourceCode.Forms.Client
{
	/// <summary>
	/// Enumeration values that represents standard form types.
	/// </summary>
	public enum FormType
	{
		/// <summary>
		/// Represents a standard form.
		/// </summary>
		Normal = 0,

		/// <summary>
		/// Represents a form that has been associated with a workflow.
		/// </summary>
		Workflow = 1,
	}
}
