/*
 * Declares RSAQRQCCAT, a flat structure with six string properties mapped as NUM, QUERY, VARIANT,
 * DIACT, QTEXT and VTEXT, and a typed collection of such rows. Every property is virtual, wraps
 * one private field and reads null until assigned. The attribute string, not the C# name, carries
 * each external name. The collection itself carries no Serializable attribute; only the structure
 * does.
 */
using System;
using System.Xml.Serialization;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.ServiceObjectModel.Server.Runtime.Attributes;
using SourceCode.ServiceObjectModel.Server.Runtime.Classes;


namespace SourceCode.ServiceObjectModel.Selections.Query
{
	[ServiceObjectModelObject("RSAQRQCCAT")]
	[Serializable()]
	public class RSAQRQCCAT : ServiceObjectModelStructure
	{
		private string _Num;
		private string _Query;
		private string _Variant;
		private string _Diact;
		private string _Qtext;
		private string _Vtext;
	
		public RSAQRQCCAT() 
		{
		}

		[ServiceObjectModelProperty("NUM", ServiceObjectModelTypes.Flat)]
		public virtual string Num
		{
			get 
			{
				return _Num; 
			}
			set 
			{
				_Num = value; 
			}
		}

		[ServiceObjectModelProperty("QUERY", ServiceObjectModelTypes.Flat)]
		public virtual string Query
		{
			get 
			{
				return _Query; 
			}
			set 
			{
				_Query = value; 
			}
		}

		[ServiceObjectModelProperty("VARIANT", ServiceObjectModelTypes.Flat)]
		public virtual string Variant
		{
			get 
			{
				return _Variant; 
			}
			set 
			{
				_Variant = value; 
			}
		}

		[ServiceObjectModelProperty("DIACT", ServiceObjectModelTypes.Flat)]
		public virtual string Diact
		{
			get 
			{
				return _Diact; 
			}
			set 
			{
				_Diact = value; 
			}
		}

		[ServiceObjectModelProperty("QTEXT", ServiceObjectModelTypes.Flat)]
		public virtual string Qtext
		{
			get 
			{
				return _Qtext; 
			}
			set 
			{
				_Qtext = value; 
			}
		}

		[ServiceObjectModelProperty("VTEXT", ServiceObjectModelTypes.Flat)]
		public virtual string Vtext
		{
			get 
			{
				return _Vtext; 
			}
			set 
			{
				_Vtext = value; 
			}
		}

	}

	[ServiceObjectModelObject("RSAQRQCCAT")]
	[XmlInclude(typeof(RSAQRQCCAT))]
	public class collectionRSAQRQCCAT : ServiceObjectModelCollection
	{
		public collectionRSAQRQCCAT()
		{
		}
	
		/// <summary>
		/// The getter casts each stored object to RSAQRQCCAT and throws InvalidCastException for
		/// any other type. The setter places the given row at that index unchecked.
		/// </summary>
		public virtual RSAQRQCCAT this[int index]
		{
			get
			{
				return (RSAQRQCCAT) InnerList[index];
			}
			set
			{
				InnerList[index] = value;
			}
		}
	
		public override Type GetElementType()
		{
			// Returns the same type the indexer casts to and the name in the
			// ServiceObjectModelObject attribute.
			return typeof(RSAQRQCCAT);
		}
	}
}
