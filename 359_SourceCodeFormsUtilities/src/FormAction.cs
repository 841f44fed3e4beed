namespace SourceCode.Forms.Utilities
{
	/// <summary>
	/// Enumerates the form action.
	/// </summary>
	public enum FormAction
	{
		/// <summary>
		/// No form action.
		/// </summary>
		None = 0,

		/// <summary>
		/// The form is used for editing.
		/// </summary>
		Edit = 1,

		/// <summary>
		/// The form is used for viewing.
		/// </summary>
		View = 2
	}
}
