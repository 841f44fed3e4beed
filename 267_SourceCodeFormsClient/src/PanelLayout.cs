namespace SourceCode.Forms.Client
{
	/// <summary>
	/// The available orientations for a control that contains sub-controls.
	/// </summary>
	public enum PanelLayout
	{
		/// <summary>
		/// Indicates that each sub-control is presented vertically in its own row.
		/// </summary>
		Rows = 0,

		/// <summary>
		/// Indicates that each sub-control is presented horizontally within its own column.
		/// </summary>
		Columns = (int)LayoutType.Grid,
	}
}
