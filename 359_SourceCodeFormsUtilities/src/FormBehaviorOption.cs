namespace SourceCode.Forms.Utilities
{
	using System;

	/// <summary>
	/// Enumerates the form behavior options.
	/// </summary>
	[Flags]
	public enum FormBehaviorOption
	{
		/// <summary>
		/// No options.
		/// </summary>
		None = 0,

		/// <summary>
		/// The form is launched from an item in a SmartObject list form
		/// </summary>
		LoadFormListClick = 1 << 0,

		/// <summary>
		/// Refresh the parent list form on a form submit
		/// </summary>
		RefreshListFormSubmit = 1 << 1,

		/// <summary>
		/// Refresh the parent list form on a form load
		/// </summary>
		RefreshListFormLoad = 1 << 2
	}
}
