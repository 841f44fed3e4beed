namespace SourceCode.Forms.Client
{
	/// <summary>
	/// The different types of item that can be contained in a flow layout.
	/// </summary>
	public enum FlowItemType
	{
		/// <summary>
		/// Represents a line break.
		/// </summary>
		Break = 0,

		/// <summary>
		/// Represents spacing between controls.
		/// </summary>
		Space = 1,

		/// <summary>
		/// Represents a control.
		/// </summary>
		Control = 2,
	}
}
