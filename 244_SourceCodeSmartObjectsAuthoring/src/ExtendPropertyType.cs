using SourceCode.Framework;

namespace SourceCode.SmartObjects.Authoring
{
	/// <summary>
	/// How an extended property gets its value.
	/// </summary>
	public enum ExtendPropertyType
	{
		Defined,
		UniqueIdAuto,
		UniqueAuto,
		UniqueID,
		Default,

		Dynamic,
		// The two keys an association's extended object is built from.
		GetAlternativeKey,
		GetLookupAndAssociationForSelection
	}
}
