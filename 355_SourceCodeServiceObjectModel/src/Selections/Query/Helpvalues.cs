/*
 * Holds Helpvalue items in an ArrayList. The typed Add returns the new index, and ArrayList's own
 * Add(object) remains callable.
 */
using System;
using System.Collections;

namespace SourceCode.ServiceObjectModel.Selections.Query
{
	/// <summary>
	/// Klasa Helpvalues
	/// </summary>
	[Serializable]
	public class Helpvalues : ArrayList
	{
		public Helpvalues()
		{
		}

		public int Add(Helpvalue HelpValueItem)
		{
			return base.Add(HelpValueItem);
		}
	}
}
