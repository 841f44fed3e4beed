/*
 * Holds SelectionOption entries in an ArrayList. The typed Add returns the new index, while
 * ArrayList's Add(object) still accepts any object.
 */
using System;
using System.Collections;

namespace SourceCode.ServiceObjectModel.Selections.Query
{
	/// <summary>
	/// Klasa SelectionCollection
	/// </summary>
	[Serializable]
	public class SelectionCollection : ArrayList
	{
		public SelectionCollection()
		{
		}

		public int Add(SelectionOption sOpt)
		{
			return base.Add(sOpt);
		}
	}
}
