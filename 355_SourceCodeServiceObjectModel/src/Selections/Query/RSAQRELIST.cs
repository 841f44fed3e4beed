/*
 * Maps an external RSAQRQLIST structure to a class with string and unsigned fields, and provides a
 * typed collection of it. LINE, POS, SORT, OLENG and DECIMALS are UInt32, so an unset instance
 * reads 0 for them and null for its string fields, and negative values cannot be stored. The
 * collection keeps items in its base InnerList and reports RSAQRQLIST as its element type.
 */
using System;
using SourceCode.ServiceObjectModel.Server.Runtime.Attributes;
using SourceCode.ServiceObjectModel.Server.Runtime.Classes;


namespace SourceCode.ServiceObjectModel.Selections.Query
{
	[Serializable]
	[ServiceObjectModelObject("RSAQRQLIST")]
	public class RSAQRQLIST : ServiceObjectModelStructure
	{

		private string _Lid;
		/// <summary>
		/// These value-type fields default to 0 rather than null, so a 0 read back cannot be told
		/// apart from an unset value.
		/// </summary>
		private uint _Line;
		private uint _Pos;
		private uint _Sort;
		private string _Name;
		private string _Type;
		private uint _Oleng;
		private uint _Decimals;
		private string _Curry;
		private string _Descending;

		public RSAQRQLIST()
		{
		}
	

		/// <summary>
		/// Each property stores and returns its value unchanged, with no range or format check. The
		/// attribute names the external field it maps to.
		/// </summary>
		[ServiceObjectModelProperty("LID", ServiceObjectModelTypes.Flat)]
		public virtual System.String Lid
		{
			get {return _Lid;}
			set {_Lid = value;}
		}
		
		[ServiceObjectModelProperty("LINE", ServiceObjectModelTypes.Flat)]
		public virtual System.UInt32 Line
		{
			get {return _Line;}
			set {_Line = value;}
		}
		
		[ServiceObjectModelProperty("POS", ServiceObjectModelTypes.Flat)]
		public virtual System.UInt32 Pos
		{
			get {return _Pos;}
			set {_Pos = value;}
		}
		
		[ServiceObjectModelProperty("SORT", ServiceObjectModelTypes.Flat)]
		public virtual System.UInt32 Sort
		{
			get {return _Sort;}
			set {_Sort = value;}
		}
		
		[ServiceObjectModelProperty("NAME", ServiceObjectModelTypes.Flat)]
		public virtual System.String Name
		{
			get {return _Name;}
			set {_Name = value;}
		}
		
		[ServiceObjectModelProperty("TYPE", ServiceObjectModelTypes.Flat)]
		public virtual System.String Type
		{
			get {return _Type;}
			set {_Type = value;}
		}
		
		[ServiceObjectModelProperty("OLENG", ServiceObjectModelTypes.Flat)]
		public virtual System.UInt32 Oleng
		{
			get {return _Oleng;}
			set {_Oleng = value;}
		}
		
		[ServiceObjectModelProperty("DECIMALS", ServiceObjectModelTypes.Flat)]
		public virtual System.UInt32 Decimals
		{
			get {return _Decimals;}
			set {_Decimals = value;}
		}
		
		[ServiceObjectModelProperty("CURRY", ServiceObjectModelTypes.Flat)]
		public virtual System.String Curry
		{
			get {return _Curry;}
			set {_Curry = value;}
		}
		
		[ServiceObjectModelProperty("DESCENDING", ServiceObjectModelTypes.Flat)]
		public virtual System.String Descending
		{
			get {return _Descending;}
			set {_Descending = value;}
		}
	}

	/// <summary>
	/// XmlInclude makes RSAQRQLIST known to XmlSerializer for items held in the untyped list.
	/// </summary>
	[ServiceObjectModelObject("RSAQRQLIST")]
	[System.Xml.Serialization.XmlInclude(typeof(RSAQRQLIST))]
	public class collectionRSAQRQLIST : ServiceObjectModelCollection
	{

		#region public collectionRSAQRQLIST()
		public collectionRSAQRQLIST()
		{
		}
		#endregion
			
		
		#region public RSAQRQLIST this [int index]
		public virtual RSAQRQLIST this[int index]
		{
			// The cast throws InvalidCastException for an item of another type, and an index
			// outside 0 to Count-1 throws ArgumentOutOfRangeException.
			get{return (RSAQRQLIST) InnerList[index];}
			set{InnerList[index]=value;	}
		}
		#endregion
		
		
		#region public override Type GetElementType()
		public override Type GetElementType()
		{
			return typeof(RSAQRQLIST);
		}
		#endregion
	}

}
