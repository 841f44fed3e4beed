/*
 * Holds Usergroup items in an ArrayList. The typed Add returns the new index of the added group.
 */
using System;
using System.Collections;

namespace SourceCode.ServiceObjectModel.Selections.Query
{
	/// <summary>
	/// Klasa Usergroups
	/// </summary>
	[Serializable]
	public class Usergroups : ArrayList
	{
		public Usergroups()
		{
		}

		public int Add(Usergroup UserGroupItem)
		{
			return base.Add(UserGroupItem);
		}
	}
}
