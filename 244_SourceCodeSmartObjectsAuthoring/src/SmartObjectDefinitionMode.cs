using SourceCode.Framework;

namespace SourceCode.SmartObjects.Authoring
{
	/// <summary>
	/// Represents the smart object definition mode
	/// </summary>
	public enum SmartObjectDefinitionMode
	{
		/// <summary>
		/// Represents the original single service wizard
		/// </summary>
		Simple,

		/// <summary>
		/// Represents the join wizard
		/// </summary>
		Advanced,

		/// <summary>
		/// A definition made from a service object to be created on the server
		/// </summary>
		Create,

		Publish
	}
}
