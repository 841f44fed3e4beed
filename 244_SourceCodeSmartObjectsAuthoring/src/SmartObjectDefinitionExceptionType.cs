using System;
using SourceCode.Framework;

namespace SourceCode.SmartObjects.Authoring
{
	/// <summary>
	/// Specifies the type of an exception for a SmartObject defintion.
	/// </summary>
	[Serializable]
	public enum SmartObjectDefinitionExceptionType
	{
		/// <summary>
		/// A general error.
		/// </summary>
		Error,
		/// <summary>
		/// A logical error (E.g. A data setup error);
		/// </summary>
		Logic,
		/// <summary>
		/// A warning error.
		/// </summary>
		Warning
	}
}
