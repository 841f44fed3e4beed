namespace SourceCode.Forms.Client
{
	/// <summary>
	/// Enumeration values that represent the various different layouts that can be used for controls.
	/// </summary>
	public enum LayoutType
	{
		/// <summary>
		/// Represents a flow-based layout of controls.
		/// </summary>
		Flow = 0,

		/// <summary>
		/// Represents a grid-based layout of controls.
		/// </summary>
		Grid = 1,

		/// <summary>
		/// Represents a section-based layout of controls.
		/// </summary>
		Section = 2,

		// The names the form list table (325) switches on.
		FlowLayout = Flow,
		GridLayout = Grid,
		SectionLayout = Section,
	}
}
