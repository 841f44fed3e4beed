/*
 * Describes a query by user group, workspace, name and variant, and holds a list of variants.
 * Queries and Variants are ArrayList-based containers for these. Each constructor fills only the
 * fields it takes and leaves the others null.
 */
using System;
using System.Collections;

namespace SourceCode.ServiceObjectModel.Selections.Query
{

	/// <summary>
	/// Summary description for Queries.
	/// </summary>
	public class Queries : ArrayList
	{
		public Queries()
		{
		}

	}

	/// <summary>
	/// Summary description for Query.
	/// </summary>
	[Serializable]
	public class Query
	{
		public string	Usergroup;
		public string	Workspace;
		public string	Name;
		public string	Variant;
		public string	Description;

		/// <summary>
		/// The initializer runs before every constructor body, so each Query starts with its own
		/// empty Variants list.
		/// </summary>
		public Variants variants = new Variants();

		/// <summary>
		/// Default ctor.
		/// </summary>
		public Query() 
		{
		}

		public Query (string Name, string Usergroup, string Workspace, string Variant)
		{
			this.Name = Name;
			this.Usergroup = Usergroup;
			this.Workspace = Workspace;
			this.Variant = Variant;
		}

		public Query (string Name, string Usergroup, string Variant)
		{
			this.Name = Name;
			this.Usergroup = Usergroup;
			this.Variant = Variant;
		}

		/// <summary>
		/// For example, new Query("Q1", "G1") leaves Workspace, Variant and Description null.
		/// </summary>
		public Query (string Name, string Usergroup)
		{
			this.Name = Name;
			this.Usergroup = Usergroup;
		}

	}

	/// <summary>
	/// Summary description for Variants.
	/// </summary>
	[Serializable]
	public class Variants : ArrayList
	{
		public Variants()
		{
		}

	}

}
