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
		Default,
		// A property a template lists but that takes no value, as a workflow broker's start
		// inputs and returns.
		ReadOnly,
		// The kinds of property that the SmartBox broker's extend methods take, return and require.
		Text,
		Number,
		Guid,
		Image,
		AutoNumber,
		UniqueIdentifier
	}
}
