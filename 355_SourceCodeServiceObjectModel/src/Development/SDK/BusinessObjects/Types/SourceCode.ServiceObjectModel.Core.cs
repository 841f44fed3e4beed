/*
 * Declares five flat record types, each paired with a typed collection, for holding rows under the
 * object names ATTRIBUTES, EVENTPARAMS, EVENTS, FORMATTED_DOCUMENTATION and INTERFACES. Each
 * record class is a set of public virtual get/set properties over private backing fields. Each
 * property carries a ServiceObjectModelProperty attribute whose string repeats the property name
 * and which is marked ServiceObjectModelTypes.Flat. Each collection derives from
 * ServiceObjectModelCollection, carries the same ServiceObjectModelObject name as its record
 * class, exposes a casting indexer over the inherited InnerList and reports its element type
 * through GetElementType. No property validates or converts its value, so unset string properties
 * read back as null and unset uint ones as zero.
 */
using System;
using System.Xml.Schema;
using System.Xml.Serialization;
using SourceCode.ServiceObjectModel;
using SourceCode.ServiceObjectModel.Editor;
using SourceCode.ServiceObjectModel.Development.SDK.BusinessObjects.Types;
using SourceCode.ServiceObjectModel.Development;
using SourceCode.ServiceObjectModel.Development.SDK;
using SourceCode.ServiceObjectModel.Server.Runtime;
using SourceCode.ServiceObjectModel.Server.Runtime.Classes;
using SourceCode.ServiceObjectModel.SDK;
using SourceCode.ServiceObjectModel.Server.Runtime.Attributes;
using SourceCode.ServiceObjectModel.Server.Runtime.Exceptions;
using SourceCode.ServiceObjectModel.Builder;
using SourceCode.ServiceObjectModel.Builder.Classes;


namespace SourceCode.ServiceObjectModel.Development.SDK.BusinessObjects.Types
{
	/// <summary>
	/// The name on this attribute is the same string used on collectionAttributes, so the record
	/// and its collection are tagged alike; keep the two in step when renaming either.
	/// </summary>
	[ServiceObjectModelObject("ATTRIBUTES")]
	public class Attributes
	{
		/// <summary>
		/// One backing field per tagged property below. None is initialised, so a fresh instance
		/// holds null in every string field.
		/// </summary>
		private string _OBJTYPE;
		private string _ATTRIBUTE;
		private string _OWNERTYPE;
		private string _LANGUAGE;
		private string _DESCRIPT;
		private string _SHORTTEXT;
		private string _FSTREL;
		private string _EDITELEM;
		private string _OBLIG;
		private string _TABELEM;
		private string _CLASSVERB;
		private string _ATTRTYPE;
		private string _REFTYPE;
		private string _REFSTRUCT;
		private string _REFFIELD;
		private string _ISTATOTYPE;
		private string _STATUS;
		private string _MCODE;
		/// <summary>
		/// _INTLENGTH is the only numeric field in this class; being uint it starts at 0 and cannot
		/// hold a negative value.
		/// </summary>
		private uint _INTLENGTH;
		private string _INTATYPE;
		private string _LOWERCASE;
		private string _REFOBJTYPE;
		private string _INVATTRIB;
		private string _GUISELECT;
        private string _MODELONLY;
        private string _OBSOLETE;

		/// <summary>
		/// The parameterless constructor leaves every field at its default, so callers fill the
		/// object through the property setters one by one.
		/// </summary>
		public Attributes()
		{
		}

		/// <summary>
		/// The attribute string repeats the C# property name exactly, so the tagged name and the
		/// member name stay identical; the setter stores the value as given, with no trimming,
		/// length check or null check.
		/// </summary>
		[ServiceObjectModelProperty("OBJTYPE", ServiceObjectModelTypes.Flat)]
		public virtual string OBJTYPE
		{
			get { return _OBJTYPE; }
			set { _OBJTYPE = value; }
		}
            
		[ServiceObjectModelProperty("ATTRIBUTE", ServiceObjectModelTypes.Flat)]
		public virtual string ATTRIBUTE
		{
			get { return _ATTRIBUTE; }
			set { _ATTRIBUTE = value; }
		}
            
		[ServiceObjectModelProperty("OWNERTYPE", ServiceObjectModelTypes.Flat)]
		public virtual string OWNERTYPE
		{
			get { return _OWNERTYPE; }
			set { _OWNERTYPE = value; }
		}
            
		[ServiceObjectModelProperty("LANGUAGE", ServiceObjectModelTypes.Flat)]
		public virtual string LANGUAGE
		{
			get { return _LANGUAGE; }
			set { _LANGUAGE = value; }
		}
            
		[ServiceObjectModelProperty("DESCRIPT", ServiceObjectModelTypes.Flat)]
		public virtual string DESCRIPT
		{
			get { return _DESCRIPT; }
			set { _DESCRIPT = value; }
		}
            
		[ServiceObjectModelProperty("SHORTTEXT", ServiceObjectModelTypes.Flat)]
		public virtual string SHORTTEXT
		{
			get { return _SHORTTEXT; }
			set { _SHORTTEXT = value; }
		}
            
		[ServiceObjectModelProperty("FSTREL", ServiceObjectModelTypes.Flat)]
		public virtual string FSTREL
		{
			get { return _FSTREL; }
			set { _FSTREL = value; }
		}
            
		[ServiceObjectModelProperty("EDITELEM", ServiceObjectModelTypes.Flat)]
		public virtual string EDITELEM
		{
			get { return _EDITELEM; }
			set { _EDITELEM = value; }
		}
            
		[ServiceObjectModelProperty("OBLIG", ServiceObjectModelTypes.Flat)]
		public virtual string OBLIG
		{
			get { return _OBLIG; }
			set { _OBLIG = value; }
		}
            
		[ServiceObjectModelProperty("TABELEM", ServiceObjectModelTypes.Flat)]
		public virtual string TABELEM
		{
			get { return _TABELEM; }
			set { _TABELEM = value; }
		}
            
		[ServiceObjectModelProperty("CLASSVERB", ServiceObjectModelTypes.Flat)]
		public virtual string CLASSVERB
		{
			get { return _CLASSVERB; }
			set { _CLASSVERB = value; }
		}
            
		[ServiceObjectModelProperty("ATTRTYPE", ServiceObjectModelTypes.Flat)]
		public virtual string ATTRTYPE
		{
			get { return _ATTRTYPE; }
			set { _ATTRTYPE = value; }
		}
            
		[ServiceObjectModelProperty("REFTYPE", ServiceObjectModelTypes.Flat)]
		public virtual string REFTYPE
		{
			get { return _REFTYPE; }
			set { _REFTYPE = value; }
		}
            
		[ServiceObjectModelProperty("REFSTRUCT", ServiceObjectModelTypes.Flat)]
		public virtual string REFSTRUCT
		{
			get { return _REFSTRUCT; }
			set { _REFSTRUCT = value; }
		}
            
		[ServiceObjectModelProperty("REFFIELD", ServiceObjectModelTypes.Flat)]
		public virtual string REFFIELD
		{
			get { return _REFFIELD; }
			set { _REFFIELD = value; }
		}
            
		[ServiceObjectModelProperty("ISTATOTYPE", ServiceObjectModelTypes.Flat)]
		public virtual string ISTATOTYPE
		{
			get { return _ISTATOTYPE; }
			set { _ISTATOTYPE = value; }
		}
            
		[ServiceObjectModelProperty("STATUS", ServiceObjectModelTypes.Flat)]
		public virtual string STATUS
		{
			get { return _STATUS; }
			set { _STATUS = value; }
		}
            
		[ServiceObjectModelProperty("MCODE", ServiceObjectModelTypes.Flat)]
		public virtual string MCODE
		{
			get { return _MCODE; }
			set { _MCODE = value; }
		}
            
		/// <summary>
		/// INTLENGTH is tagged Flat like the string properties even though it is a uint. An unset
		/// value reads back as 0 rather than null, so 0 and "never set" look the same to a reader.
		/// </summary>
		[ServiceObjectModelProperty("INTLENGTH", ServiceObjectModelTypes.Flat)]
		public virtual uint INTLENGTH
		{
			get { return _INTLENGTH; }
			set { _INTLENGTH = value; }
		}
            
		[ServiceObjectModelProperty("INTATYPE", ServiceObjectModelTypes.Flat)]
		public virtual string INTATYPE
		{
			get { return _INTATYPE; }
			set { _INTATYPE = value; }
		}
            
		[ServiceObjectModelProperty("LOWERCASE", ServiceObjectModelTypes.Flat)]
		public virtual string LOWERCASE
		{
			get { return _LOWERCASE; }
			set { _LOWERCASE = value; }
		}
            
		[ServiceObjectModelProperty("REFOBJTYPE", ServiceObjectModelTypes.Flat)]
		public virtual string REFOBJTYPE
		{
			get { return _REFOBJTYPE; }
			set { _REFOBJTYPE = value; }
		}
            
		[ServiceObjectModelProperty("INVATTRIB", ServiceObjectModelTypes.Flat)]
		public virtual string INVATTRIB
		{
			get { return _INVATTRIB; }
			set { _INVATTRIB = value; }
		}
            
		[ServiceObjectModelProperty("GUISELECT", ServiceObjectModelTypes.Flat)]
		public virtual string GUISELECT
		{
			get { return _GUISELECT; }
			set { _GUISELECT = value; }
		}
            
		[ServiceObjectModelProperty("MODELONLY", ServiceObjectModelTypes.Flat)]
		public virtual string MODELONLY
		{
			get { return _MODELONLY; }
			set { _MODELONLY = value; }
		}
            
		[ServiceObjectModelProperty("OBSOLETE", ServiceObjectModelTypes.Flat)]
		public virtual string OBSOLETE
		{
			get { return _OBSOLETE; }
			set { _OBSOLETE = value; }
		}
            
	}

	/// <summary>
	/// Carries the same ATTRIBUTES object name as the Attributes class and keeps its items in the
	/// InnerList inherited from ServiceObjectModelCollection.
	/// </summary>
	[ServiceObjectModelObject("ATTRIBUTES")]
	public class collectionAttributes : ServiceObjectModelCollection
	{
		public collectionAttributes()
		{
		}
	
		/// <summary>
		/// The getter casts the stored object to Attributes, so an item of any other type in
		/// InnerList raises InvalidCastException on read; an out-of-range index is handled however
		/// InnerList handles it.
		/// </summary>
		public virtual SourceCode.ServiceObjectModel.Development.SDK.BusinessObjects.Types.Attributes this[int index]
		{
			get { return (SourceCode.ServiceObjectModel.Development.SDK.BusinessObjects.Types.Attributes)InnerList[index]; }
			// The setter replaces the item at an existing position rather than appending, and at
			// compile time accepts only Attributes or a derived type.
			set { InnerList[index] = value; }
		}

		/// <summary>
		/// Overrides the base hook that reports what the collection holds; it returns Attributes so
		/// it agrees with the indexer's cast.
		/// </summary>
		public override Type GetElementType()
		{
			return typeof(Attributes);
		}
	}

	/// <summary>
	/// Record tagged EVENTPARAMS. It shares many property names with Attributes, but it adds EVENT,
	/// PARAMETER and EDITORDER and lacks others such as OBLIG, STATUS and GUISELECT, so the two
	/// types are not interchangeable.
	/// </summary>
	[ServiceObjectModelObject("EVENTPARAMS")]
	public class EventParameters
	{
		private string _OBJTYPE;
		private string _EVENT;
		private string _PARAMETER;
		private string _OWNERTYPE;
		private string _LANGUAGE;
		private string _DESCRIPT;
		private string _SHORTTEXT;
		private string _FSTREL;
		private string _EDITELEM;
		/// <summary>
		/// _EDITORDER and _INTLENGTH are the two uint fields in this class; both start at 0, while
		/// every string field starts as null.
		/// </summary>
		private uint _EDITORDER;
		private string _TABELEM;
		private string _REFTYPE;
		private string _REFSTRUCT;
		private string _REFFIELD;
		private string _MCODE;
		private string _INTATYPE;
		private string _LOWERCASE;
		private uint _INTLENGTH;
		private string _REFOBJTYPE;

		public EventParameters()
		{
		}

		[ServiceObjectModelProperty("OBJTYPE", ServiceObjectModelTypes.Flat)]
		public virtual string OBJTYPE
		{
			get { return _OBJTYPE; }
			set { _OBJTYPE = value; }
		}
            
		[ServiceObjectModelProperty("EVENT", ServiceObjectModelTypes.Flat)]
		public virtual string EVENT
		{
			get { return _EVENT; }
			set { _EVENT = value; }
		}
            
		[ServiceObjectModelProperty("PARAMETER", ServiceObjectModelTypes.Flat)]
		public virtual string PARAMETER
		{
			get { return _PARAMETER; }
			set { _PARAMETER = value; }
		}
            
		[ServiceObjectModelProperty("OWNERTYPE", ServiceObjectModelTypes.Flat)]
		public virtual string OWNERTYPE
		{
			get { return _OWNERTYPE; }
			set { _OWNERTYPE = value; }
		}
            
		[ServiceObjectModelProperty("LANGUAGE", ServiceObjectModelTypes.Flat)]
		public virtual string LANGUAGE
		{
			get { return _LANGUAGE; }
			set { _LANGUAGE = value; }
		}
            
		[ServiceObjectModelProperty("DESCRIPT", ServiceObjectModelTypes.Flat)]
		public virtual string DESCRIPT
		{
			get { return _DESCRIPT; }
			set { _DESCRIPT = value; }
		}
            
		[ServiceObjectModelProperty("SHORTTEXT", ServiceObjectModelTypes.Flat)]
		public virtual string SHORTTEXT
		{
			get { return _SHORTTEXT; }
			set { _SHORTTEXT = value; }
		}
            
		[ServiceObjectModelProperty("FSTREL", ServiceObjectModelTypes.Flat)]
		public virtual string FSTREL
		{
			get { return _FSTREL; }
			set { _FSTREL = value; }
		}
            
		[ServiceObjectModelProperty("EDITELEM", ServiceObjectModelTypes.Flat)]
		public virtual string EDITELEM
		{
			get { return _EDITELEM; }
			set { _EDITELEM = value; }
		}
            
		/// <summary>
		/// EDITORDER is a uint, so it holds 0 through 4294967295 and reads back 0 until a caller
		/// sets it.
		/// </summary>
		[ServiceObjectModelProperty("EDITORDER", ServiceObjectModelTypes.Flat)]
		public virtual uint EDITORDER
		{
			get { return _EDITORDER; }
			set { _EDITORDER = value; }
		}
            
		[ServiceObjectModelProperty("TABELEM", ServiceObjectModelTypes.Flat)]
		public virtual string TABELEM
		{
			get { return _TABELEM; }
			set { _TABELEM = value; }
		}
            
		[ServiceObjectModelProperty("REFTYPE", ServiceObjectModelTypes.Flat)]
		public virtual string REFTYPE
		{
			get { return _REFTYPE; }
			set { _REFTYPE = value; }
		}
            
		[ServiceObjectModelProperty("REFSTRUCT", ServiceObjectModelTypes.Flat)]
		public virtual string REFSTRUCT
		{
			get { return _REFSTRUCT; }
			set { _REFSTRUCT = value; }
		}
            
		[ServiceObjectModelProperty("REFFIELD", ServiceObjectModelTypes.Flat)]
		public virtual string REFFIELD
		{
			get { return _REFFIELD; }
			set { _REFFIELD = value; }
		}
            
		[ServiceObjectModelProperty("MCODE", ServiceObjectModelTypes.Flat)]
		public virtual string MCODE
		{
			get { return _MCODE; }
			set { _MCODE = value; }
		}
            
		[ServiceObjectModelProperty("INTATYPE", ServiceObjectModelTypes.Flat)]
		public virtual string INTATYPE
		{
			get { return _INTATYPE; }
			set { _INTATYPE = value; }
		}
            
		[ServiceObjectModelProperty("LOWERCASE", ServiceObjectModelTypes.Flat)]
		public virtual string LOWERCASE
		{
			get { return _LOWERCASE; }
			set { _LOWERCASE = value; }
		}
            
		/// <summary>
		/// INTLENGTH here is a uint just as in Attributes, so values copied between the two types
		/// need no conversion.
		/// </summary>
		[ServiceObjectModelProperty("INTLENGTH", ServiceObjectModelTypes.Flat)]
		public virtual uint INTLENGTH
		{
			get { return _INTLENGTH; }
			set { _INTLENGTH = value; }
		}
            
		[ServiceObjectModelProperty("REFOBJTYPE", ServiceObjectModelTypes.Flat)]
		public virtual string REFOBJTYPE
		{
			get { return _REFOBJTYPE; }
			set { _REFOBJTYPE = value; }
		}
            
	}

	/// <summary>
	/// Same shape as collectionAttributes, tagged EVENTPARAMS with EventParameters as its element
	/// type.
	/// </summary>
	[ServiceObjectModelObject("EVENTPARAMS")]
	public class collectionEventParameters : ServiceObjectModelCollection
	{
		public collectionEventParameters()
		{
		}
	
		/// <summary>
		/// Reading casts to EventParameters, so an item of another type in InnerList throws
		/// InvalidCastException.
		/// </summary>
		public virtual SourceCode.ServiceObjectModel.Development.SDK.BusinessObjects.Types.EventParameters this[int index]
		{
			get { return (SourceCode.ServiceObjectModel.Development.SDK.BusinessObjects.Types.EventParameters)InnerList[index]; }
			set { InnerList[index] = value; }
		}

		/// <summary>
		/// Returns EventParameters, the same type the indexer casts to; if the two ever differ, the
		/// reported type and the items read back would not agree.
		/// </summary>
		public override Type GetElementType()
		{
			return typeof(EventParameters);
		}
	}

	/// <summary>
	/// Record tagged EVENTS. COUNTPARAM is its only numeric property, and nothing in this class
	/// links that value to the EventParameters items that carry the same EVENT.
	/// </summary>
	[ServiceObjectModelObject("EVENTS")]
	public class Events
	{
		private string _OBJTYPE;
		private string _EVENT;
		private string _OWNERTYPE;
		private string _LANGUAGE;
		private string _DESCRIPT;
		private string _SHORTTEXT;
		private string _FSTREL;
		private string _EDITELEM;
		/// <summary>
		/// _COUNTPARAM starts at 0; every other field in this class is a string that starts as
		/// null.
		/// </summary>
		private uint _COUNTPARAM;
	    private string _MODELONLY;
	    private string _OBSOLETE;

		public Events()
		{
		}

		[ServiceObjectModelProperty("OBJTYPE", ServiceObjectModelTypes.Flat)]
		public virtual string OBJTYPE
		{
			get { return _OBJTYPE; }
			set { _OBJTYPE = value; }
		}
            
		[ServiceObjectModelProperty("EVENT", ServiceObjectModelTypes.Flat)]
		public virtual string EVENT
		{
			get { return _EVENT; }
			set { _EVENT = value; }
		}
            
		[ServiceObjectModelProperty("OWNERTYPE", ServiceObjectModelTypes.Flat)]
		public virtual string OWNERTYPE
		{
			get { return _OWNERTYPE; }
			set { _OWNERTYPE = value; }
		}
            
		[ServiceObjectModelProperty("LANGUAGE", ServiceObjectModelTypes.Flat)]
		public virtual string LANGUAGE
		{
			get { return _LANGUAGE; }
			set { _LANGUAGE = value; }
		}
            
		[ServiceObjectModelProperty("DESCRIPT", ServiceObjectModelTypes.Flat)]
		public virtual string DESCRIPT
		{
			get { return _DESCRIPT; }
			set { _DESCRIPT = value; }
		}
            
		[ServiceObjectModelProperty("SHORTTEXT", ServiceObjectModelTypes.Flat)]
		public virtual string SHORTTEXT
		{
			get { return _SHORTTEXT; }
			set { _SHORTTEXT = value; }
		}
            
		[ServiceObjectModelProperty("FSTREL", ServiceObjectModelTypes.Flat)]
		public virtual string FSTREL
		{
			get { return _FSTREL; }
			set { _FSTREL = value; }
		}
            
		[ServiceObjectModelProperty("EDITELEM", ServiceObjectModelTypes.Flat)]
		public virtual string EDITELEM
		{
			get { return _EDITELEM; }
			set { _EDITELEM = value; }
		}
            
		/// <summary>
		/// COUNTPARAM is stored exactly as given; no code here counts parameters, so keeping it
		/// consistent with the related EventParameters rows is up to whoever fills the record.
		/// </summary>
		[ServiceObjectModelProperty("COUNTPARAM", ServiceObjectModelTypes.Flat)]
		public virtual uint COUNTPARAM
		{
			get { return _COUNTPARAM; }
			set { _COUNTPARAM = value; }
		}
            
		[ServiceObjectModelProperty("MODELONLY", ServiceObjectModelTypes.Flat)]
		public virtual string MODELONLY
		{
			get { return _MODELONLY; }
			set { _MODELONLY = value; }
		}
            
		[ServiceObjectModelProperty("OBSOLETE", ServiceObjectModelTypes.Flat)]
		public virtual string OBSOLETE
		{
			get { return _OBSOLETE; }
			set { _OBSOLETE = value; }
		}
            
	}

	/// <summary>
	/// Same shape as the other collections, tagged EVENTS with Events as its element type.
	/// </summary>
	[ServiceObjectModelObject("EVENTS")]
	public class collectionEvents : ServiceObjectModelCollection
	{
		public collectionEvents()
		{
		}
	
		/// <summary>
		/// Reading casts to Events, so an item of another type in InnerList throws
		/// InvalidCastException on access.
		/// </summary>
		public virtual SourceCode.ServiceObjectModel.Development.SDK.BusinessObjects.Types.Events this[int index]
		{
			get { return (SourceCode.ServiceObjectModel.Development.SDK.BusinessObjects.Types.Events)InnerList[index]; }
			set { InnerList[index] = value; }
		}

		/// <summary>
		/// Returns Events, matching the cast in the indexer above.
		/// </summary>
		public override Type GetElementType()
		{
			return typeof(Events);
		}
	}

	/// <summary>
	/// Smallest record here: two string properties, KEY_ID and OBJLINE, both null until set; there
	/// is no ordering or grouping logic, so any order among items lives only in the collection's
	/// InnerList.
	/// </summary>
	[ServiceObjectModelObject("FORMATTED_DOCUMENTATION")]
	public class FormattedDocumentation
	{
		private string _KEY_ID;
		private string _OBJLINE;

		public FormattedDocumentation()
		{
		}

		[ServiceObjectModelProperty("KEY_ID", ServiceObjectModelTypes.Flat)]
		public virtual string KEY_ID
		{
			get { return _KEY_ID; }
			set { _KEY_ID = value; }
		}
            
		[ServiceObjectModelProperty("OBJLINE", ServiceObjectModelTypes.Flat)]
		public virtual string OBJLINE
		{
			get { return _OBJLINE; }
			set { _OBJLINE = value; }
		}
            
	}

	/// <summary>
	/// Tagged FORMATTED_DOCUMENTATION like its element class; items keep the order in which
	/// InnerList holds them.
	/// </summary>
	[ServiceObjectModelObject("FORMATTED_DOCUMENTATION")]
	public class collectionFormattedDocumentation : ServiceObjectModelCollection
	{
		public collectionFormattedDocumentation()
		{
		}
	
		/// <summary>
		/// Reading casts to FormattedDocumentation, so an item of another type in InnerList throws
		/// InvalidCastException.
		/// </summary>
		public virtual SourceCode.ServiceObjectModel.Development.SDK.BusinessObjects.Types.FormattedDocumentation this[int index]
		{
			get { return (SourceCode.ServiceObjectModel.Development.SDK.BusinessObjects.Types.FormattedDocumentation)InnerList[index]; }
			set { InnerList[index] = value; }
		}

		/// <summary>
		/// Returns FormattedDocumentation, matching the indexer's cast.
		/// </summary>
		public override Type GetElementType()
		{
			return typeof(FormattedDocumentation);
		}
	}

	/// <summary>
	/// Record tagged INTERFACES with seven string properties and no numeric ones, so every unset
	/// property reads back as null.
	/// </summary>
	[ServiceObjectModelObject("INTERFACES")]
	public class Interfaces
	{
		private string _OBJTYPE;
		private string _INTERFACE;
		private string _OWNERTYPE;
		private string _FSTREL;
		private string _LANGUAGE;
		private string _KEYWORD;
		private string _SHORTTEXT;

		public Interfaces()
		{
		}

		[ServiceObjectModelProperty("OBJTYPE", ServiceObjectModelTypes.Flat)]
		public virtual string OBJTYPE
		{
			get { return _OBJTYPE; }
			set { _OBJTYPE = value; }
		}
            
		[ServiceObjectModelProperty("INTERFACE", ServiceObjectModelTypes.Flat)]
		public virtual string INTERFACE
		{
			get { return _INTERFACE; }
			set { _INTERFACE = value; }
		}
            
		[ServiceObjectModelProperty("OWNERTYPE", ServiceObjectModelTypes.Flat)]
		public virtual string OWNERTYPE
		{
			get { return _OWNERTYPE; }
			set { _OWNERTYPE = value; }
		}
            
		[ServiceObjectModelProperty("FSTREL", ServiceObjectModelTypes.Flat)]
		public virtual string FSTREL
		{
			get { return _FSTREL; }
			set { _FSTREL = value; }
		}
            
		[ServiceObjectModelProperty("LANGUAGE", ServiceObjectModelTypes.Flat)]
		public virtual string LANGUAGE
		{
			get { return _LANGUAGE; }
			set { _LANGUAGE = value; }
		}
            
		[ServiceObjectModelProperty("KEYWORD", ServiceObjectModelTypes.Flat)]
		public virtual string KEYWORD
		{
			get { return _KEYWORD; }
			set { _KEYWORD = value; }
		}
            
		[ServiceObjectModelProperty("SHORTTEXT", ServiceObjectModelTypes.Flat)]
		public virtual string SHORTTEXT
		{
			get { return _SHORTTEXT; }
			set { _SHORTTEXT = value; }
		}
            
	}

	/// <summary>
	/// Same shape as the other collections, tagged INTERFACES with Interfaces as its element type.
	/// </summary>
	[ServiceObjectModelObject("INTERFACES")]
	public class collectionInterfaces : ServiceObjectModelCollection
	{
		public collectionInterfaces()
		{
		}
	
		/// <summary>
		/// Reading casts to Interfaces, so an item of another type in InnerList throws
		/// InvalidCastException; the setter only replaces an existing slot.
		/// </summary>
		public virtual SourceCode.ServiceObjectModel.Development.SDK.BusinessObjects.Types.Interfaces this[int index]
		{
			get { return (SourceCode.ServiceObjectModel.Development.SDK.BusinessObjects.Types.Interfaces)InnerList[index]; }
			set { InnerList[index] = value; }
		}

		/// <summary>
		/// Returns Interfaces, matching the indexer's cast so the reported element type and the
		/// items read back agree.
		/// </summary>
		public override Type GetElementType()
		{
			return typeof(Interfaces);
		}
	}
}
