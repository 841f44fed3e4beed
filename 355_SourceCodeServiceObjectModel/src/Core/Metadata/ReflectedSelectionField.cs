/*
 * Extends a reflected parameter with three settings for selection fields: a help value identifier,
 * a radio button group name and a selection type. These properties carry no XML attributes, so
 * when serialized with XmlSerializer they are written as child elements named after the
 * properties, unlike the inherited attributes.
 */
using SourceCode.ServiceObjectModel.Core.Metadata;
using SourceCode.ServiceObjectModel.Selections.Query;
using System;

namespace SourceCode.ServiceObjectModel.Core.Metadata
{
	/// <summary>
	/// Holds information about Reflected SelectionFields. A Selectionfield will inherit Field attributes.
	/// </summary>
	[Serializable()]
	public class ReflectedSelectionField : ReflectedParameter
	{
		#region Variables
		private string _Helpvalueidentifier;
		private string _RadiobuttonGroup;
		private SelectionTypes _SelectionType;			
		#endregion
		
		#region Startup
		public ReflectedSelectionField()
		{
		}
		#endregion

		#region Fieldstuff...
		public string Helpvalueidentifier
		{
			get {return _Helpvalueidentifier;}
			set {_Helpvalueidentifier=value;}
		}

		public string RadiobuttonGroup
		{
			get {return _RadiobuttonGroup;}
			set {_RadiobuttonGroup=value;}
		}

		public SelectionTypes SelectionType
		{
			get {return _SelectionType;}
			set {_SelectionType = value;}
		}
		#endregion
	}
}
