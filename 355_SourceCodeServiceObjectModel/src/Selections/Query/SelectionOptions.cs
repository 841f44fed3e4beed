/*
 * Describes one selectable field: its names, raw type code, length, scale, help-value key,
 * description, selection kind and radio group. Each instance gets its own empty selection list and
 * help-value list.
 */
using System;
using SourceCode.ServiceObjectModel.Core.Runtime;

namespace SourceCode.ServiceObjectModel.Selections.Query
{
	/// <summary>
	/// Klasa SelectionOptions
	/// </summary>
	[Serializable]
	public class SelectionOptions
	{
		public string FriendlyName				= null;
		public string OriginalFieldname			= null;
		public int OriginalDatatype				= 0;
		public int Length						= 0;
		public int NumericScale					= 0;
		public string HelpvalueIdentifier		= null;
		public string Description				= null;
		public SelectionTypes SelectionType;
		public Type Datatype					= null;
		public string RadioGroupName			= null;	
		/// <summary>
		/// These lists are created for each instance, so Add works at once without a null check.
		/// They are public fields, though, and can be replaced with null.
		/// </summary>
		public SelectionCollection Selections	= new SelectionCollection();
		public Helpvalues Helpvalues			= new Helpvalues();

		public SelectionOptions()
		{
		}

		public SelectionOptions(string FriendlyName, string OriginalFieldname, 
			int OriginalDatatype, int Length, int NumericScale,
			string HelpvalueIdentifier, string Description, SelectionTypes SelectionType, string RadioGroupName)
		{
			this.FriendlyName = FriendlyName;
			this.OriginalFieldname = OriginalFieldname;
			this.OriginalDatatype = OriginalDatatype;
			this.Length = Length;
			this.NumericScale = NumericScale;
			this.HelpvalueIdentifier = HelpvalueIdentifier;
			this.Description = Description;
			this.SelectionType = SelectionType;
			this.RadioGroupName = RadioGroupName;
            // Datatype is derived last, from the stored type code, length and scale, by calling
            // Converter.ToServiceObjectModelType and taking its Datatype. The empty constructor
            // skips this step, so Datatype stays null there.
            this.Datatype = Converter.ToServiceObjectModelType(this.OriginalDatatype, this.Length, this.NumericScale).Datatype;
		}
	}
}
