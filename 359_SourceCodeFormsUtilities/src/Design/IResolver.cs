using System.Collections.Generic;

namespace SourceCode.Forms.Utilities.Design
{
	/// <summary>
	/// Finds what a reference of the types it supports points at, and describes it as an item.
	/// </summary>
	public interface IResolver
	{
		void Initialize(Analyzer analyzer);

		void Reset();

		/// <summary>
		/// Returns null when what the reference points at cannot be found.
		/// </summary>
		Item Resolve(Reference reference);

		IEnumerable<ReferenceTypeBase> GetSupportedTypes();
	}
}
