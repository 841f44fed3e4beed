namespace SourceCode.Forms.Client
{
	/// <summary>
	/// Enumeration values that represent the different rendering templates for a control type.
	/// </summary>
	public enum ControlTemplateType
	{
		/// <summary>
		/// Enumeration value that represents no particular rendering.
		/// </summary>
		/// <remarks>
		/// This will return the Display template.
		/// </remarks>
		None = 0,

		/// <summary>
		/// Enumeration value that represents the rendering of the control.
		/// This will return the Display template if requested, but will not return Edit.
		/// </summary>
		Edit = 1,

		/// <summary>
		/// Enumeration value that represents the rendering of the control.
		/// This will return the Display and Edit templates if requested, but will not return Edit.
		/// </summary>
		Display = 2,

		/// <summary>
		/// Enumeration value that represents the rendering of the control.
		/// This will return the Display and Edit templates if requested, but will not return Edit.
		/// </summary>
		Header = 3,

		/// <summary>
		/// Enumeration value that represents the rendering of the control.
		/// This will return the Display and Edit templates if requested, but will not return Edit.
		/// </summary>
		Footer = 4,
	}
}
