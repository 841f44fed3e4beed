/*
 * Declares RSAQLDATA, a flat structure whose only property, Line, is mapped to LINE, and a
 * collection of such rows. Line is null until set. The collection's indexer casts each stored item
 * back to RSAQLDATA.
 */
using System;
using System.Xml.Serialization;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.ServiceObjectModel.Server.Runtime.Attributes;
using SourceCode.ServiceObjectModel.Server.Runtime.Classes;

namespace SourceCode.ServiceObjectModel.Selections.Query
{
	[ServiceObjectModelObject("RSAQLDATA")]
	[Serializable()]
	public class RSAQLDATA : ServiceObjectModelStructure
	{
		private string _Line;
	
		public RSAQLDATA() 
		{
		}

		[ServiceObjectModelProperty("LINE", ServiceObjectModelTypes.Flat)]
		public virtual string Line
		{
			get 
			{
				return _Line; 
			}
			set 
			{
				_Line = value; 
			}
		}

	}

	[ServiceObjectModelObject("RSAQLDATA")]
	[Serializable()]  
	[XmlInclude(typeof(RSAQLDATA))]
	public class collectionRSAQLDATA : ServiceObjectModelCollection
	{
		public collectionRSAQLDATA()
		{
		}
	
		public virtual RSAQLDATA this[int index]
		{
			get
			{
				// An element of any other type makes this cast throw InvalidCastException. The
				// setter accepts any RSAQLDATA, including null.
				return (RSAQLDATA) InnerList[index];
			}
			set
			{
				InnerList[index] = value;
			}
		}
	
		public override Type GetElementType()
		{
			return typeof(RSAQLDATA);
		}
	}
}
