/*
 * Declares two serializable record types and a typed collection for each, all registered with the
 * service object model runtime through attributes that give an object name. Each record property
 * is tagged with an uppercase external field name and marked Flat. Each collection keeps its items
 * in the base class's InnerList and casts them back to its record type on read. Both collections
 * report their record type through GetElementType. The collections carry the same object name as
 * their record type.
 */
using System;

namespace SourceCode.ServiceObjectModel.Development.SDK.BusinessObjects.Types  {

using SourceCode.ServiceObjectModel.Server.Runtime.Attributes;
using SourceCode.ServiceObjectModel.Server.Runtime.Classes;
using SourceCode.ServiceObjectModel.Server.Runtime;

	/// <summary>
	/// The collection further down carries this same object name, which pairs it with this record.
	/// </summary>
	[Serializable()]
	[ServiceObjectModelObject("RPYGSER")]
	public class RPYGSER : SourceCode.ServiceObjectModel.Server.Runtime.Classes.ServiceObjectModelStructure {
	
		public RPYGSER() {
			}

		/// <summary>
		/// Setters store values as given, with no checks, so any string, including null, is kept.
		/// </summary>
		private string _Objectid;

		[ServiceObjectModelProperty("OBJECTID", ServiceObjectModelTypes.Flat)]
		public virtual string Objectid
		{
			get { return  _Objectid;}
			set {_Objectid = value;}
		}

		private string _Objecttype;

		[ServiceObjectModelProperty("OBJECTTYPE", ServiceObjectModelTypes.Flat)]
		public virtual string Objecttype
		{
			get { return  _Objecttype;}
			set {_Objecttype = value;}
		}

		private string _Msgid;

		[ServiceObjectModelProperty("MSGID", ServiceObjectModelTypes.Flat)]
		public virtual string Msgid
		{
			get { return  _Msgid;}
			set {_Msgid = value;}
		}

		private string _Msgtype;

		[ServiceObjectModelProperty("MSGTYPE", ServiceObjectModelTypes.Flat)]
		public virtual string Msgtype
		{
			get { return  _Msgtype;}
			set {_Msgtype = value;}
		}

		/// <summary>
		/// The only non-string property; as a uint it holds values from 0 to 4294967295.
		/// </summary>
		private uint _Msgnumber;

		[ServiceObjectModelProperty("MSGNUMBER", ServiceObjectModelTypes.Flat)]
		public virtual uint Msgnumber
		{
			get { return  _Msgnumber;}
			set {_Msgnumber = value;}
		}

		private string _Msgvar1;

		[ServiceObjectModelProperty("MSGVAR1", ServiceObjectModelTypes.Flat)]
		public virtual string Msgvar1
		{
			get { return  _Msgvar1;}
			set {_Msgvar1 = value;}
		}

		private string _Msgvar2;

		[ServiceObjectModelProperty("MSGVAR2", ServiceObjectModelTypes.Flat)]
		public virtual string Msgvar2
		{
			get { return  _Msgvar2;}
			set {_Msgvar2 = value;}
		}

		private string _Msgvar3;

		[ServiceObjectModelProperty("MSGVAR3", ServiceObjectModelTypes.Flat)]
		public virtual string Msgvar3
		{
			get { return  _Msgvar3;}
			set {_Msgvar3 = value;}
		}

		private string _Msgvar4;

		[ServiceObjectModelProperty("MSGVAR4", ServiceObjectModelTypes.Flat)]
		public virtual string Msgvar4
		{
			get { return  _Msgvar4;}
			set {_Msgvar4 = value;}
		}

		private string _Errorclass;

		[ServiceObjectModelProperty("ERRORCLASS", ServiceObjectModelTypes.Flat)]
		public virtual string Errorclass
		{
			get { return  _Errorclass;}
			set {_Errorclass = value;}
		}
	}

	[Serializable()]
	[ServiceObjectModelObject("RPYGSER")]
	public class collectionRPYGSER : SourceCode.ServiceObjectModel.Server.Runtime.Classes.ServiceObjectModelCollection {
	
		public collectionRPYGSER() {
			}
		/// <summary>
		/// Typed indexer over InnerList; the getter's cast is where an element of another type
		/// would show up as an InvalidCastException.
		/// </summary>
		public virtual RPYGSER this[int index]
		{
			get 
			{
				return ((RPYGSER) InnerList[index]);
			}
			set
			{
				// No type check happens on write, so correctness relies on callers storing only
				// RPYGSER items.
				InnerList[index] = value;
			}
		}

		/// <summary>
		/// Lets base-class code learn the element type even when the collection is empty.
		/// </summary>
		public override Type GetElementType()
		{
			return typeof(RPYGSER);
		}
	}

	[Serializable()]
	[ServiceObjectModelObject("RPYLBBI")]
	public class RPYLBBI : SourceCode.ServiceObjectModel.Server.Runtime.Classes.ServiceObjectModelStructure {
	
		public RPYLBBI() {
			}

		/// <summary>
		/// Unlike RPYGSER, this record has a single string property.
		/// </summary>
		private string _ObjtypeId;

		[ServiceObjectModelProperty("OBJTYPE_ID", ServiceObjectModelTypes.Flat)]
		public virtual string ObjtypeId
		{
			get { return  _ObjtypeId;}
			set {_ObjtypeId = value;}
		}
	}

	[Serializable()]
	[ServiceObjectModelObject("RPYLBBI")]
	public class collectionRPYLBBI : SourceCode.ServiceObjectModel.Server.Runtime.Classes.ServiceObjectModelCollection {
	
		public collectionRPYLBBI() {
			}
		public virtual RPYLBBI this[int index]
		{
			get 
			{
				// Same cast pattern as collectionRPYGSER, applied to RPYLBBI.
				return ((RPYLBBI) InnerList[index]);
			}
			set
			{
				InnerList[index] = value;
			}
		}

		public override Type GetElementType()
		{
			return typeof(RPYLBBI);
		}
	}
	class NamespaceDoc
	{
		public NamespaceDoc()
		{
		}
	}
}
