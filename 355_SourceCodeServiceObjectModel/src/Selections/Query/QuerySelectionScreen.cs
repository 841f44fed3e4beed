/*
 * Describes a query selection screen as a query name plus a FieldCollection. FieldCollection is an
 * untyped ArrayList that is filled with Field entries. Each Field records one input's names,
 * help-value key, checkbox and radiobutton flags, kind, length, radiobutton group and type,
 * normalised when it is constructed.
 */
using System;

namespace SourceCode.ServiceObjectModel.Selections.Query
{
	[Serializable]
	public class QuerySelectionScreen
	{
		private string _queryName;
		private FieldCollection _fields;

		public string queryName
		{
			get { return _queryName; }
			set { _queryName = value; }
		}

		public FieldCollection fields
		{
			get { return _fields; }
			set { _fields = value; }
		}

		public QuerySelectionScreen(string Queryname, FieldCollection Fields)
		{
			_queryName = Queryname;
			_fields = Fields;
		}
	}

	[Serializable]
	public class FieldCollection : System.Collections.ArrayList
	{
		public FieldCollection()
		{
		}
	}

	[Serializable]
	public class Field
	{
		public string OriginalName;
		public string FriendlyName;
		public string HelpvalueIdentifier;
		public string Description;
		public bool IsCheckbox;
		public bool IsRadiobutton;
		public string Kind;
		public int Length;
		public string RadiobuttonGroup;
		public string Type;

		public Field(  string Description,  string OriginalName,  string HelpvalueIdentifier,  bool IsCheckbox,  bool IsRadiobutton,  string Kind,  int Length,  string RadiobuttonGroup, string Type)
		{
			// Description, OriginalName and HelpvalueIdentifier are trimmed, and null becomes "".
			// Kind and RadiobuttonGroup only have null replaced with "", without trimming. Type is
			// stored as passed, so it can remain null.
			this.Description = (Description == null) ? "" : Description.Trim();
			this.OriginalName = (OriginalName == null) ? "" : OriginalName.Trim();
			// FriendlyName is copied from the already trimmed name, so "  NAME " gives "NAME" for
			// both fields. It is a public field and can be reassigned afterwards.
			this.FriendlyName = this.OriginalName;
			this.HelpvalueIdentifier = (HelpvalueIdentifier == null) ? "" : HelpvalueIdentifier.Trim();
			this.IsCheckbox = IsCheckbox;
			this.IsRadiobutton = IsRadiobutton;
			this.Kind = (Kind == null) ? "" : Kind;
			this.Length = Length;
			this.RadiobuttonGroup = (RadiobuttonGroup == null) ? "" : RadiobuttonGroup;
			this.Type = Type;
		}
	}
}
