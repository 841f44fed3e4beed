/*
 * Maps an external structure that has a single NAME field to a class, and provides a typed
 * collection of them. The attributes tie each class and property to its external name. The
 * collection stores items in its base InnerList and reports RSAQFNAME as its element type.
 */
using System;
using SourceCode.ServiceObjectModel.Server.Runtime.Attributes;
using SourceCode.ServiceObjectModel.Server.Runtime.Classes;


namespace SourceCode.ServiceObjectModel.Selections.Query
{
	[ServiceObjectModelObject("RSAQFNAME")]
	public class RSAQFNAME : ServiceObjectModelStructure
	{

		private string _Name;

		public RSAQFNAME()
		{
		}
	

		[ServiceObjectModelProperty("NAME", ServiceObjectModelTypes.Flat)]
		public virtual System.String Name
		{
			get {return _Name;}
			set {_Name = value;}
		}
	}

	[Serializable]
	[ServiceObjectModelObject("RSAQFNAME")]
	[System.Xml.Serialization.XmlInclude(typeof(RSAQFNAME))]
	public class collectionRSAQFNAME : ServiceObjectModelCollection
	{

		#region public collectionRSAQFNAME()
		public collectionRSAQFNAME()
		{
		}
		#endregion
			
		
		#region public RSAQFNAME this [int index]
		public virtual RSAQFNAME this[int index]
		{
			// Throws InvalidCastException if InnerList holds an item of another type.
			get{return (RSAQFNAME) InnerList[index];}
			set{InnerList[index]=value;	}
		}
		#endregion
		
		
		#region public override Type GetElementType()
		public override Type GetElementType()
		{
			return typeof(RSAQFNAME);
		}
		#endregion
	}

}
