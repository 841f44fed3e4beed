using System;
using System.Collections.Generic;

namespace SourceCode.Forms.Utilities.Design
{
	/// <summary>
	/// Marks the definitions it supports where their references are not resolved, and tidies the
	/// references once they are all found.
	/// </summary>
	public interface IAnalyzer
	{
		IEnumerable<Type> GetSupportedTypes();

		/// <summary>
		/// Marks the item that holds the reference with the reference's status.
		/// </summary>
		void Annotate(Reference reference, ReferenceItem item);

		void FinalizeReferences(ReferenceCollection references);
	}
}
