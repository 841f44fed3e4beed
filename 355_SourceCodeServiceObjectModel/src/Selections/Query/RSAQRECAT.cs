/*
 * Maps an external structure with NUM, QUERY, QTEXT and CLAS fields to the RSAQRQCAT class, and
 * provides a typed collection of it. All four values are strings, and each attribute names the
 * external field its property maps to. Query is the only property whose read differs from what was
 * set.
 */
using System;
using SourceCode.ServiceObjectModel.Server.Runtime.Attributes;
using SourceCode.ServiceObjectModel.Server.Runtime.Classes;


namespace SourceCode.ServiceObjectModel.Selections.Query
{
	[Serializable]
	[ServiceObjectModelObject("RSAQRQCAT")]
	public class RSAQRQCAT : ServiceObjectModelStructure
	{

		private string _Num;
		private string _Query;
		private string _Qtext;
		private string _Clas;

		public RSAQRQCAT()
		{
		}
	

		[ServiceObjectModelProperty("NUM", ServiceObjectModelTypes.Flat)]
		public virtual System.String Num
		{
			get {return _Num;}
			set {_Num = value;}
		}
		
		/// <summary>
		/// For example, setting "ZQ1   " stores those spaces and reads back as "ZQ1".
		/// </summary>
		[ServiceObjectModelProperty("QUERY", ServiceObjectModelTypes.Flat)]
		public virtual System.String Query
		{
			// Trims on read only; the stored value keeps any padding. Reading it when nothing was
			// set returns null, like the other getters here.
			get {return _Query == null ? null : _Query.Trim();}
			set {_Query = value;}
		}
		
		[ServiceObjectModelProperty("QTEXT", ServiceObjectModelTypes.Flat)]
		public virtual System.String Qtext
		{
			get {return _Qtext;}
			set {_Qtext = value;}
		}
		
		[ServiceObjectModelProperty("CLAS", ServiceObjectModelTypes.Flat)]
		public virtual System.String Clas
		{
			get {return _Clas;}
			set {_Clas = value;}
		}
	}

	[ServiceObjectModelObject("RSAQRQCAT")]
	[System.Xml.Serialization.XmlInclude(typeof(RSAQRQCAT))]
	public class collectionRSAQRQCAT : ServiceObjectModelCollection
	{

		#region public collectionRSAQRQCAT()
		public collectionRSAQRQCAT()
		{
		}
		#endregion
			
		
		#region public RSAQRQCAT this [int index]
		public virtual RSAQRQCAT this[int index]
		{
			// An index outside 0 to Count-1 throws ArgumentOutOfRangeException, and an item of
			// another type throws InvalidCastException.
			get{return (RSAQRQCAT) InnerList[index];}
			set{InnerList[index]=value;	}
		}
		#endregion
		
		
		#region public override Type GetElementType()
		/// <summary>
		/// Reports the same type that the indexer casts to.
		/// </summary>
		public override Type GetElementType()
		{
			return typeof(RSAQRQCAT);
		}
		#endregion
	}

}
