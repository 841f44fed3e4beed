/*
 * Holds SelectionOptions in an ArrayList and finds entries by friendly name, original field name
 * or help-value key.
 */
using System;
using System.Collections;

namespace SourceCode.ServiceObjectModel.Selections.Query
{
	/// <summary>
	/// Klasa SelectionOptionsCollection
	/// </summary>
	[Serializable]
	public class SelectionOptionsCollection : ArrayList
	{
		public SelectionOptionsCollection()
		{
		}

		/// <summary>
		/// Adds the array's items in order and keeps duplicates. A null array throws
		/// NullReferenceException in the foreach.
		/// </summary>
		public SelectionOptionsCollection(SelectionOptions[] Options)
		{
			foreach(SelectionOptions o in Options)
			{
				this.Add(o);
			}
		}

		public int Add(SelectionOptions SelectionOption)
		{
			return base.Add(SelectionOption);
		}

		public SelectionOptions this[string Friendlyname]
		{
			get{return this.GetByFriendlyName(Friendlyname);}
		}

		/// <summary>
		/// Returns the first entry whose FriendlyName equals the argument by ordinal string ==, or
		/// null if none matches. A null argument matches an entry whose name is null. The two
		/// lookups below follow the same rule.
		/// </summary>
		public SelectionOptions GetByFriendlyName(string FriendlyName)
		{
			foreach(SelectionOptions fn in this)
			{
				if(fn.FriendlyName == FriendlyName)
					return fn;
			}
			return null;
		}

		public SelectionOptions GetByOriginalFieldname(string FieldName)
		{
			foreach(SelectionOptions fn in this)
			{
				if(fn.OriginalFieldname == FieldName)
					return fn;
			}
			return null;
		}

		public SelectionOptions GetByHelpvalueIdentifier(string Identifier)
		{
			foreach(SelectionOptions fn in this)
			{
				if(fn.HelpvalueIdentifier == Identifier)
					return fn;
			}
			return null;
		}


	}
}
