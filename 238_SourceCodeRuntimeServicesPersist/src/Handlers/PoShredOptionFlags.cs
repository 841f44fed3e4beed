using SourceCode.ComponentModel;

namespace SourceCode.Runtime.Services.Handlers.PersistableObjects
{
	/// <summary>
	/// The requests a caller adds to <see cref="GetItemOptions.IncludeFlags"/> when it has a
	/// persisted object document shredded.
	/// </summary>
	public static class PoShredOptionFlags
	{
		/// <summary>
		/// Links the model items that the document names, such as the processes it starts.
		/// </summary>
		public const GetOptionFlags ModelItems = (GetOptionFlags)0x40000000;
	}
}
