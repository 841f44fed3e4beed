namespace SourceCode.Forms.Client
{
	/// <summary>
	/// Enumeration values that represent different types of record methods.
	/// </summary>
	public enum MethodReturnType
	{
		/// <summary>
		/// Method does not have a return type.
		/// </summary>
		None = -1,

		/// <summary>
		/// Method returns a string.
		/// </summary>
		Text = 0,

		/// <summary>
		/// Method returns a true or false.
		/// </summary>
		Boolean = 1,

		/// <summary>
		/// Method returns a date/time.
		/// </summary>
		DateTime = 2,

		/// <summary>
		/// Method returns a number.
		/// </summary>
		Number = 3
	}
}
