/*
 * Names a user group and keeps its queries in an untyped ArrayList. The list starts empty, but the
 * setter can replace it with null.
 */
using System;
using System.Collections;

namespace SourceCode.ServiceObjectModel.Selections.Query
{
	/// <summary>
	/// Summary description for Usergroup.
	/// </summary>
	[Serializable]
	public class Usergroup
	{
		private string _Name;
		private ArrayList _Queries = new ArrayList();

		public string Name
		{
			get { return _Name; }
			set { _Name = value; }
		}

		public ArrayList Queries
		{
			get { return _Queries; }
			set { _Queries = value; }
		}
	}
}
