namespace SourceCode.Sync.Abstractions.Enums
{
	/// <summary>
	/// The operation a SCIM request asks for. Create, Replace and Update name the same writes as
	/// Post, Put and Patch.
	/// </summary>
	public enum ResourceMethod
	{
		None = 0,
		Post = 1,
		Put = 2,
		Patch = 3,
		Delete = 4,
		Get = 5,
		Query = 6,
		Create = Post,
		Replace = Put,
		Update = Patch
	}
}
