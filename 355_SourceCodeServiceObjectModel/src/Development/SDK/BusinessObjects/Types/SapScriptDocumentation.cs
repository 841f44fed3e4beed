/*
 * Holds one documentation line as two string properties, TDFORMAT and TDLINE, plus a typed list of
 * such lines. Both classes carry the same object name, and the list casts its entries to
 * SapScriptDocumentation when they are read.
 */
using System;
using SourceCode.ServiceObjectModel.Server.Runtime.Attributes;
using SourceCode.ServiceObjectModel.Server.Runtime.Classes;

namespace SourceCode.ServiceObjectModel.Development.SDK.BusinessObjects.Types
{
	[ServiceObjectModelObject("SAPSCRIPT_DOCUMENTATION")]
	public class SapScriptDocumentation
	{
		/// <summary>
		/// Both properties start null until they are set.
		/// </summary>
		public SapScriptDocumentation()
		{}

		private string _TDFORMAT;
		private string _TDLINE;


		[ServiceObjectModelProperty("TDFORMAT", ServiceObjectModelTypes.Flat)]
		public virtual string TDFORMAT
		{
			get{ return _TDFORMAT;	}
            set { _TDFORMAT = value; }
		}
		[ServiceObjectModelProperty("TDLINE", ServiceObjectModelTypes.Flat)]
		public virtual string TDLINE
		{
			get{ return _TDLINE;	}
            set { _TDLINE = value; }
		}
	}

	[ServiceObjectModelObject("SAPSCRIPT_DOCUMENTATION")]
	public class collectionSapScriptDocumentation : ServiceObjectModelCollection
	{
		public collectionSapScriptDocumentation()
		{}

		public virtual SapScriptDocumentation this[int index]
		{
			// A null entry comes back as null, and an entry of any other type throws
			// InvalidCastException.
			get{ return (SapScriptDocumentation)InnerList[index];}
			set{ InnerList[index] = value; }
		}

		public override System.Type GetElementType()
		{
			// Keep this type in step with the indexer's cast.
			return typeof(SapScriptDocumentation);
		}

	}
}
