/*
 * Declares the flat structure RSAQFPAIRS, with two uint properties mapped as INDEX_A and INDEX_U
 * and a string mapped as TYPE, and its row collection. The ServiceObjectModelProperty attribute
 * carries each external name. The collection's indexer and GetElementType both tie its rows to
 * RSAQFPAIRS.
 */
using System;
using System.Xml.Serialization;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.ServiceObjectModel.Server.Runtime.Attributes;
using SourceCode.ServiceObjectModel.Server.Runtime.Classes;

namespace SourceCode.ServiceObjectModel.Selections.Query
{
	[ServiceObjectModelObject("RSAQFPAIRS")]
	[Serializable()]
	public class RSAQFPAIRS : ServiceObjectModelStructure
	{
		private uint _IndexA;
		private uint _IndexU;
		private string _Type;
	
		public RSAQFPAIRS() 
		{
		}

		[ServiceObjectModelProperty("INDEX_A", ServiceObjectModelTypes.Flat)]
		public virtual uint IndexA
		{
			get 
			{
				return _IndexA; 
			}
			set 
			{
				_IndexA = value; 
			}
		}

		[ServiceObjectModelProperty("INDEX_U", ServiceObjectModelTypes.Flat)]
		public virtual uint IndexU
		{
			get 
			{
				return _IndexU; 
			}
			set 
			{
				_IndexU = value; 
			}
		}

		[ServiceObjectModelProperty("TYPE", ServiceObjectModelTypes.Flat)]
		public virtual string Type
		{
			get 
			{
				return _Type; 
			}
			set 
			{
				_Type = value; 
			}
		}

	}

	[ServiceObjectModelObject("RSAQFPAIRS")]
	[Serializable()]  
	[XmlInclude(typeof(RSAQFPAIRS))]
	public class collectionRSAQFPAIRS : ServiceObjectModelCollection
	{
		public collectionRSAQFPAIRS()
		{
		}
	
		/// <summary>
		/// The getter casts each stored object to RSAQFPAIRS, so any other element type throws
		/// InvalidCastException. The setter stores its value without a type check.
		/// </summary>
		public virtual RSAQFPAIRS this[int index]
		{
			get
			{
				return (RSAQFPAIRS) InnerList[index];
			}
			set
			{
				InnerList[index] = value;
			}
		}
	
		/// <summary>
		/// Returns RSAQFPAIRS, the same type the indexer casts to and the name used in both
		/// ServiceObjectModelObject attributes.
		/// </summary>
		public override Type GetElementType()
		{
			return typeof(RSAQFPAIRS);
		}
	}
}
