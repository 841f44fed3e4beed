namespace SourceCode.KO
{
	/// <summary>
	/// Type of a data field; stored as a byte, with the numbers of the client's DataType.
	/// </summary>
	public enum DataType
	{
		TypeBoolean = 1,
		TypeDateTime = 2,
		TypeDecimal = 3,
		TypeDouble = 4,
		TypeInt = 5,
		TypeLong = 6,
		TypeString = 7,
		TypeBinary = 8,
		// The name the shapes bind text values under.
		Text = TypeString,
		// The name the resolvers give a binary field that holds a file.
		File = TypeBinary
	}
}
