using System;

namespace SourceCode.Runtime.Services.Extensibility
{
	/// <summary>
	/// The jobs a handler takes on for the types it declares with <see cref="HandlesTypeAttribute"/>.
	/// </summary>
	[Flags]
	public enum HandlesTypeFlags
	{
		None = 0,

		/// <summary>
		/// Alters the persisted form of the type's objects when the model is saved.
		/// </summary>
		Alter = 0x1,

		/// <summary>
		/// The jobs of a declaration that names no flags.
		/// </summary>
		Default = Alter
	}
}
