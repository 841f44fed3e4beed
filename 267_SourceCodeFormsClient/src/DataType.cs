namespace SourceCode.Forms.Client
{
	/// <summary>
	/// Enumeration values that represent the various types of data that can be represented within a form control.
	/// </summary>
	public enum DataType
	{
		/// <summary>
		/// Represents a control that will contain a text string (defined by the associated DataSize property).
		/// </summary>
		Text = 0,

		/// <summary>
		/// Represents a control that will contain the largest amount of text allowable for the platform.
		/// </summary>
		Memo = 1,

		/// <summary>
		/// Represents a control that will contain a number.
		/// </summary>
		Number = 2,

		/// <summary>
		/// Represents a control that will contain a decimal number.
		/// </summary>
		Decimal = 3,

		/// <summary>
		/// Represents a control that will contain an auto-incrementing number.
		/// </summary>
		AutoNumber = 4,

		/// <summary>
		/// Represents a control that will contain a boolean value.
		/// </summary>
		YesNo = 5,

		/// <summary>
		/// Represents a control that will contain a date and/or time.
		/// </summary>
		DateTime = 6,

		/// <summary>
		/// Represents a control that will contain an image.
		/// </summary>
		Image = 7,

		/// <summary>
		/// Represents a control that will contain a file.
		/// </summary>
		File = 8,

		/// <summary>
		/// Represents a control that will contain a hyperlink to another resource.
		/// </summary>
		Hyperlink = 9,

		/// <summary>
		/// Represents a control that will contain multiple text values.
		/// </summary>
		MultiValue = 10,

		/// <summary>
		/// Represents a control that will contain arbitrary XML.
		/// </summary>
		Xml = 11,

		/// <summary>
		/// Represents a control that will contain a GUID value.
		/// </summary>
		Guid = 12,

		/// <summary>
		/// Represents a control that will contain a auto-created GUID value.
		/// </summary>
		AutoGuid = 13,

		/// <summary>
		/// Represents a control that will contain only the date portion of a date/time value.
		/// </summary>
		Date = 14,

		/// <summary>
		/// Represents a control that will contain only the time portion of a date/time value.
		/// </summary>
		Time = 15,
	}
}
