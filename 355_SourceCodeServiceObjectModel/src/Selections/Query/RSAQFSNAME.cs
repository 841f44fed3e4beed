/*
 * Maps an external structure with NAME and DESCENDING fields, both kept as strings, and provides a
 * typed collection of it. The property attributes give the external field names, and the
 * collection reports RSAQFSNAME as its element type.
 */
using System;
using SourceCode.ServiceObjectModel.Server.Runtime.Attributes;
using SourceCode.ServiceObjectModel.Server.Runtime.Classes;


namespace SourceCode.ServiceObjectModel.Selections.Query
{
	[ServiceObjectModelObject("RSAQFSNAME")]
	public class RSAQFSNAME : ServiceObjectModelStructure
	{

		private string _Name;
		private string _Descending;

		public RSAQFSNAME()
		{
		}
	

		[ServiceObjectModelProperty("NAME", ServiceObjectModelTypes.Flat)]
		public virtual System.String Name
		{
			get {return _Name;}
			set {_Name = value;}
		}
		
		/// <summary>
		/// Stored as a string, not a bool, with no conversion, so whatever value is set is returned
		/// as is.
		/// </summary>
		[ServiceObjectModelProperty("DESCENDING", ServiceObjectModelTypes.Flat)]
		public virtual System.String Descending
		{
			get {return _Descending;}
			set {_Descending = value;}
		}
	}

	/// <summary>
	/// XmlInclude lets XmlSerializer handle RSAQFSNAME items held in the untyped inner list.
	/// </summary>
	[ServiceObjectModelObject("RSAQFSNAME")]
	[System.Xml.Serialization.XmlInclude(typeof(RSAQFSNAME))]
	public class collectionRSAQFSNAME : ServiceObjectModelCollection
	{

		#region public collectionRSAQFSNAME()
		public collectionRSAQFSNAME()
		{
		}
		#endregion
			
		
		#region public RSAQFSNAME this [int index]
		public virtual RSAQFSNAME this[int index]
		{
			get{return (RSAQFSNAME) InnerList[index];}
			set{InnerList[index]=value;	}
		}
		#endregion
		
		
		#region public override Type GetElementType()
		public override Type GetElementType()
		{
			return typeof(RSAQFSNAME);
		}
		#endregion
	}

}
