namespace SourceCode.Forms.Client
{
	/// <summary>
	/// Enumeration values that represent the various operating modes for a form.
	/// </summary>
	public enum FormLayout
	{
		/// <summary>
		/// The form is operating in normal mode.
		/// </summary>
		Normal = 0,

		/// <summary>
		/// The form is operating in multi-tabbedpanel mode.
		/// </summary>
		TabControl = 1,

		/// <summary>
		/// The form is operating in serial tabbedpanel mode.
		/// </summary>
		Wizard = 2,
	}
}
