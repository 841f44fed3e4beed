/*
 * Declares RSPARAMS, a flat structure with six string properties mapped as SELNAME, KIND, SIGN,
 * OPTION, LOW and HIGH, and a typed collection of such rows. Every value, including the bounds, is
 * held as text, and each reads null until assigned. The properties are virtual and each wraps one
 * private field. As with the other row collections, the indexer casts items back to this type.
 */
using System;
using System.Xml.Serialization;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.ServiceObjectModel.Server.Runtime.Attributes;
using SourceCode.ServiceObjectModel.Server.Runtime.Classes;

namespace SourceCode.ServiceObjectModel.Selections.Query
{
	[ServiceObjectModelObject("RSPARAMS")]
	[Serializable()]
	public class RSPARAMS : ServiceObjectModelStructure
	{
		private string _Selname;
		private string _Kind;
		private string _Sign;
		private string _Option;
		private string _Low;
		private string _High;
	
		public RSPARAMS() 
		{
		}

		[ServiceObjectModelProperty("SELNAME", ServiceObjectModelTypes.Flat)]
		public virtual string Selname
		{
			get 
			{
				return _Selname; 
			}
			set 
			{
				_Selname = value; 
			}
		}

		[ServiceObjectModelProperty("KIND", ServiceObjectModelTypes.Flat)]
		public virtual string Kind
		{
			get 
			{
				return _Kind; 
			}
			set 
			{
				_Kind = value; 
			}
		}

		[ServiceObjectModelProperty("SIGN", ServiceObjectModelTypes.Flat)]
		public virtual string Sign
		{
			get 
			{
				return _Sign; 
			}
			set 
			{
				_Sign = value; 
			}
		}

		[ServiceObjectModelProperty("OPTION", ServiceObjectModelTypes.Flat)]
		public virtual string Option
		{
			get 
			{
				return _Option; 
			}
			set 
			{
				_Option = value; 
			}
		}

		[ServiceObjectModelProperty("LOW", ServiceObjectModelTypes.Flat)]
		public virtual string Low
		{
			get 
			{
				return _Low; 
			}
			set 
			{
				_Low = value; 
			}
		}

		[ServiceObjectModelProperty("HIGH", ServiceObjectModelTypes.Flat)]
		public virtual string High
		{
			get 
			{
				return _High; 
			}
			set 
			{
				_High = value; 
			}
		}

	}

	[ServiceObjectModelObject("RSPARAMS")]
	[XmlInclude(typeof(RSPARAMS))]
	public class collectionRSPARAMS : ServiceObjectModelCollection
	{
		public collectionRSPARAMS()
		{
		}
	
		/// <summary>
		/// The getter casts the stored object to RSPARAMS, so any other element type throws
		/// InvalidCastException. The setter overwrites that position without a check.
		/// </summary>
		public virtual RSPARAMS this[int index]
		{
			get
			{
				return (RSPARAMS) InnerList[index];
			}
			set
			{
				InnerList[index] = value;
			}
		}
	
		public override Type GetElementType()
		{
			// Returns RSPARAMS, consistent with the indexer's cast and the
			// ServiceObjectModelObject name on both classes.
			return typeof(RSPARAMS);
		}
	}
}
