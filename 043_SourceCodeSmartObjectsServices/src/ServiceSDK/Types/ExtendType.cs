namespace SourceCode.SmartObjects.Services.ServiceSDK.Types
{
	/// <summary>
	/// Values follow declaration order starting at zero; reordering them changes stored numbers.
	/// </summary>
	public enum ExtendType
	{
		UniqueIdAuto,
		UniqueId,
		UniqueAuto,
		Defined,
		Default
	}
}
