/*
 * Stores a serializable pair of value and description strings. The two-argument constructor
 * assigns through the properties, and the empty constructor leaves both null.
 */
using System;

namespace SourceCode.ServiceObjectModel.Selections.Query
{
	/// <summary>
	/// Klasa Helpvalue
	/// </summary>
	[Serializable]
	public class Helpvalue
	{
		private string _value;
		private string _description;

		public string Value
		{
			get{return _value;}
			set{_value = value;}
		}

		public string Description
		{
			get{return _description;}
			set{_description = value;}
		}

		public Helpvalue()
		{
		}

		public Helpvalue(string Value, string Description)
		{
			this.Value = Value;
			this.Description = Description;
		}
	}
}
