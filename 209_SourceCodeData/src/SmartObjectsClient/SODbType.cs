namespace SourceCode.Data.SmartObjectsClient
{
	/// <summary>
	/// SmartObject data type
	/// </summary>
	public enum SODbType
	{
		/// <summary>
		/// SmartObject unknown data type
		/// </summary>
		Unknown             =   -1,
		/// <summary>
		/// SmartObject string data type
		/// </summary>
		Text                 =   0,      
		/// <summary>
		/// SmartObject memo data type
		/// </summary>
		Memo                 =   1,      
		/// <summary>
		/// SmartObject number data type
		/// </summary>
		Number               =   2,      
		/// <summary>
		/// SmartObject decimal data type
		/// </summary>
		Decimal              =   3,    
		/// <summary>
		/// SmartObject auto number data type
		/// </summary>
		Autonumber           =   4,      
		/// <summary>
		/// SmartObject boolean data type
		/// </summary>
		YesNo                =   5,      
		/// <summary>
		/// SmartObject datetime data type
		/// </summary>
		DateTime             =   6,      
		/// <summary>
		/// SmartObject image data type
		/// </summary>
		Image                =   7,      
		/// <summary>
		/// SmartObject file data type
		/// </summary>
		File                 =   8,      
		/// <summary>
		/// SmartObject multi value data type
		/// </summary>
		MultiValue           =   9,      
		/// <summary>
		/// SmartObject xml data type
		/// </summary>
		Xml                  =   10,     
		/// <summary>
		/// SmartObject default data type
		/// </summary>
		Default              =   11,
		/// <summary>
		/// SmartObject hyperlink data type
		/// </summary>
		HyperLink            =   12,
		/// <summary>
		/// SmartObject guid data type
		/// </summary>
		Guid                 =   13,
		/// <summary>
		/// SmartObject autoguid data type
		/// </summary>
		AutoGuid             =   14,
		/// <summary>
		/// SmartObject date data type
		/// </summary>
		Date                 =   15,
		/// <summary>
		/// SmartObject time data type
		/// </summary>
		Time                 =   16
	}
}
