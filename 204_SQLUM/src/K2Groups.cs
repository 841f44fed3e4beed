using System;
using System.Collections;
using SourceCode.K2UMI;

namespace SQLUM
{
	public class K2Groups : IK2Groups
	{
		ArrayList colGroups = new ArrayList();

		public IEnumerator GetEnumerator()
		{
			return colGroups.GetEnumerator();
		}

		/// <summary>
		/// Entries are added as found, so a group listed twice appears twice.
		/// </summary>
		internal void Add(IK2Group2 Item)
		{
			colGroups.Add(Item);
		}
	}
}
