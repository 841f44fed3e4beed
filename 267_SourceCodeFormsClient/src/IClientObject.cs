namespace SourceCode.Forms.Client
{
	/// <summary>
	/// A forms object that can be looked up both by Guid and by name.
	/// </summary>
	internal interface IClientObject : IClientObjectWithGuid, IClientObjectWithName
	{
	}
}
