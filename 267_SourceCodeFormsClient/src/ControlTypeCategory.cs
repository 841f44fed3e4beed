namespace SourceCode.Forms.Client
{
	/// <summary>
	/// Enumeration values that represent different categories of control types and what they are used for.
	/// </summary>
	public enum ControlTypeCategory
	{
		/// <summary>
		/// Represents a control to be used for input of data.
		/// </summary>
		Input = 0,

		/// <summary>
		/// Represents a control to be used for displaying a list of data.
		/// </summary>
		Listing = 1,

		/// <summary>
		/// Represents a control to be used for displaying a single piece of information.
		/// </summary>
		Display = 2,

		/// <summary>
		/// Represents a control to be used to initiate an event.
		/// </summary>
		Action = 3,

		/// <summary>
		/// Represents an element that is used to layout a form.
		/// </summary>
		Layout = 4,

		/// <summary>
		/// Represents a control that renders a group of fields into a single control.
		/// </summary>
		Renderer = 5,

		/// <summary>
		/// Represents a control that renders a set of controls with their own layout and independent of the parent form.
		/// </summary>
		Canvas = 6,

		/// <summary>
		/// Represents a control that carries out some action against the user state.
		/// </summary>
		Execution = 7,
		EditableTable = 8,
		// The forms site's runtime controllers read these (a Windows or web form control); each has its own value.
		Windows = 9,
		Web = 10,
	}
}
