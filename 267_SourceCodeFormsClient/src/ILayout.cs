namespace SourceCode.Forms.Client
{
	/// <summary>
	/// Internal extension that gives layout code access to the owning container.
	/// </summary>
	internal interface ILayoutInternal : ILayout
	{
		IControlContainer Container { get; }
	}

	/// <summary>
	/// Represents the layout of a control, which can be defining the layout of sub-controls.
	/// </summary>
	public interface ILayout
	{
		/// <summary>
		/// Gets the layout type (flow, grid, etc) for the current control.
		/// </summary>
		LayoutType LayoutType { get; }

		/// <summary>
		/// Gets the type of control being laid out.
		/// </summary>
		ControlType Type { get; }
	}
}
