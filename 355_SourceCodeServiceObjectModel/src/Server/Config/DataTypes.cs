namespace SourceCode.ServiceObjectModel.Server.Config
{
	/// <summary>
	/// The type keys of ServiceObjectModelType.UniqueDataTypeId that need their own handling:
	/// text (130) and date (133), as Converter.ToServiceObjectModelType maps them.
	/// </summary>
	public enum DataTypes
	{
		SCText = 130,
		SCDateTime = 133
	}
}
