namespace SourceCode.SmartObjects.Services.ServiceSDK.Types
{
	/// <summary>
	/// Values follow declaration order starting at zero.
	/// </summary>
	public enum ExtendRequestType
	{
		Create,
		Update,
		Delete,
		// The names the SmartBox broker gives these requests.
		CreateType = Create,
		UpdateType = Update,
		DeleteType = Delete
	}
}
