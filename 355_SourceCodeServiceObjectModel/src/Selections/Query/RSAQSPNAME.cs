/*
 * Maps an external RSAQSPNAME structure with eleven fields, all kept as strings, to a class, and
 * provides a typed collection of such items. Each property is a plain get and set over a private
 * field, tied by its attribute to the external field name, so no value is converted, trimmed or
 * checked.
 */
using System;
using SourceCode.ServiceObjectModel.Server.Runtime.Attributes;
using SourceCode.ServiceObjectModel.Server.Runtime.Classes;


namespace SourceCode.ServiceObjectModel.Selections.Query
{
	[Serializable]
	[ServiceObjectModelObject("RSAQSPNAME")]
	public class RSAQSPNAME : ServiceObjectModelStructure
	{

		private string _Kind;
		private string _Spname;
		private string _Fname;
		private string _Ftext;
		private string _Stdsel;
		private string _Type;
		private string _Length;
		private string _CheRad;
		private string _Rgroup;
		private string _Nodisplay;
		private string _Obligatory;

		public RSAQSPNAME()
		{
		}
	

		[ServiceObjectModelProperty("KIND", ServiceObjectModelTypes.Flat)]
		public virtual System.String Kind
		{
			get {return _Kind;}
			set {_Kind = value;}
		}
		
		[ServiceObjectModelProperty("SPNAME", ServiceObjectModelTypes.Flat)]
		public virtual System.String Spname
		{
			get {return _Spname;}
			set {_Spname = value;}
		}
		
		[ServiceObjectModelProperty("FNAME", ServiceObjectModelTypes.Flat)]
		public virtual System.String Fname
		{
			get {return _Fname;}
			set {_Fname = value;}
		}
		
		[ServiceObjectModelProperty("FTEXT", ServiceObjectModelTypes.Flat)]
		public virtual System.String Ftext
		{
			get {return _Ftext;}
			set {_Ftext = value;}
		}
		
		[ServiceObjectModelProperty("STDSEL", ServiceObjectModelTypes.Flat)]
		public virtual System.String Stdsel
		{
			get {return _Stdsel;}
			set {_Stdsel = value;}
		}
		
		[ServiceObjectModelProperty("TYPE", ServiceObjectModelTypes.Flat)]
		public virtual System.String Type
		{
			get {return _Type;}
			set {_Type = value;}
		}
		
		/// <summary>
		/// Length is a string, not a number, so callers must parse it themselves. An unset instance
		/// returns null here.
		/// </summary>
		[ServiceObjectModelProperty("LENGTH", ServiceObjectModelTypes.Flat)]
		public virtual System.String Length
		{
			get {return _Length;}
			set {_Length = value;}
		}
		
		/// <summary>
		/// The property name CheRad differs from the external name CHE_RAD; the attribute, not the
		/// property name, gives the mapping.
		/// </summary>
		[ServiceObjectModelProperty("CHE_RAD", ServiceObjectModelTypes.Flat)]
		public virtual System.String CheRad
		{
			get {return _CheRad;}
			set {_CheRad = value;}
		}
		
		[ServiceObjectModelProperty("RGROUP", ServiceObjectModelTypes.Flat)]
		public virtual System.String Rgroup
		{
			get {return _Rgroup;}
			set {_Rgroup = value;}
		}
		
		[ServiceObjectModelProperty("NODISPLAY", ServiceObjectModelTypes.Flat)]
		public virtual System.String Nodisplay
		{
			get {return _Nodisplay;}
			set {_Nodisplay = value;}
		}
		
		/// <summary>
		/// Obligatory and Nodisplay are strings returned exactly as set, so any flag test is left
		/// to the caller.
		/// </summary>
		[ServiceObjectModelProperty("OBLIGATORY", ServiceObjectModelTypes.Flat)]
		public virtual System.String Obligatory
		{
			get {return _Obligatory;}
			set {_Obligatory = value;}
		}
	}

	/// <summary>
	/// XmlInclude lets XmlSerializer resolve RSAQSPNAME items stored in the untyped inner list.
	/// </summary>
	[ServiceObjectModelObject("RSAQSPNAME")]
	[System.Xml.Serialization.XmlInclude(typeof(RSAQSPNAME))]
	public class collectionRSAQSPNAME : ServiceObjectModelCollection
	{

		#region public collectionRSAQSPNAME()
		public collectionRSAQSPNAME()
		{
		}
		#endregion
			
		
		#region public RSAQSPNAME this [int index]
		public virtual RSAQSPNAME this[int index]
		{
			// The setter accepts only RSAQSPNAME, but the getter still casts because InnerList is
			// untyped.
			get{return (RSAQSPNAME) InnerList[index];}
			set{InnerList[index]=value;	}
		}
		#endregion
		
		
		#region public override Type GetElementType()
		/// <summary>
		/// Reports the same type that the indexer casts to.
		/// </summary>
		public override Type GetElementType()
		{
			return typeof(RSAQSPNAME);
		}
		#endregion
	}

}
