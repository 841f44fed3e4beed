/*
 * Holds one flat record of named string and number values and a typed list of such records for the
 * service object model runtime. Methods keeps twenty-nine private fields, and each is exposed
 * through a virtual get/set property whose ServiceObjectModelProperty attribute carries an
 * upper-case name equal to the property name, all marked Flat. collectionMethods wraps the base
 * ServiceObjectModelCollection so callers read and write entries as Methods without casting
 * themselves, and GetElementType reports that element type to the base. No property validates or
 * converts anything, so values pass through unchanged in both directions.
 */
using System;
using SourceCode.ServiceObjectModel.Server.Runtime.Attributes;
using SourceCode.ServiceObjectModel.Server.Runtime.Classes;

namespace SourceCode.ServiceObjectModel.Development.SDK.BusinessObjects.Types
{
	/// <summary>
	/// The object name here is the same string as on collectionMethods below, which ties the record
	/// and its list to one name; change both together.
	/// </summary>
	[ServiceObjectModelObject("METHODS")]
	public class Methods
	{
		/// <summary>
		/// The parameterless constructor leaves every string property null and both uint properties
		/// at 0, so whoever builds a record must set each value it needs afterwards.
		/// </summary>
		public Methods()
		{}

		/// <summary>
		/// Each backing field is read and written only by its own property, and its name is the
		/// property name with a leading underscore.
		/// </summary>
		private string _OBJTYPE;
		private string _METHOD;
		private string _OWNERTYPE;
		private string _LANGUAGE;
		private string _DESCRIPT;
		private string _SHORTTEXT;
		private string _FSTREL;
		private string _EDITELEM;
		private string _DIALOG;
		private string _SYNCHRON;
		private string _RESULT;
		private string _CLASSVERB;
		/// <summary>
		/// Being uint, the count can never go below zero; an unset record reads 0, which looks the
		/// same as a real count of zero.
		/// </summary>
		private uint _COUNTPARAM;
		private string _REFTYPE;
		private string _REFSTRUCT;
		private string _REFFIELD;
		private string _MCODE;
		private string _REFOBJTYPE;
		private string _TABELEM;
		private string _INTATYPE;
		/// <summary>
		/// Like COUNTPARAM, an unset length reads 0 and cannot be negative.
		/// </summary>
		private uint _INTLENGTH;
		private string _LOWERCASE;
		private string _ABAPTYPE;
		private string _ABAPNAME;
		private string _ISAPI;
		private string _GUISELECT;
		private string _MODELONLY;
		private string _FROZEN;
		private string _OBSOLETE;


		/// <summary>
		/// Every property here follows this pattern; because the properties are virtual, a subclass
		/// can override a getter or setter to add checks or conversion without changing the
		/// attribute names.
		/// </summary>
		[ServiceObjectModelProperty("OBJTYPE", ServiceObjectModelTypes.Flat)]
		public virtual string OBJTYPE
		{
			get{ return _OBJTYPE;	}
            set { _OBJTYPE = value; }
		}
		[ServiceObjectModelProperty("METHOD", ServiceObjectModelTypes.Flat)]
		public virtual string METHOD
		{
			get{ return _METHOD;	}
            set { _METHOD = value; }
		}
		[ServiceObjectModelProperty("OWNERTYPE", ServiceObjectModelTypes.Flat)]
		public virtual string OWNERTYPE
		{
			get{ return _OWNERTYPE;	}
            set { _OWNERTYPE = value; }
		}
		[ServiceObjectModelProperty("LANGUAGE", ServiceObjectModelTypes.Flat)]
		public virtual string LANGUAGE
		{
			get{ return _LANGUAGE;	}
            set { _LANGUAGE = value; }
		}
		[ServiceObjectModelProperty("DESCRIPT", ServiceObjectModelTypes.Flat)]
		public virtual string DESCRIPT
		{
			get{ return _DESCRIPT;	}
            set { _DESCRIPT = value; }
		}
		[ServiceObjectModelProperty("SHORTTEXT", ServiceObjectModelTypes.Flat)]
		public virtual string SHORTTEXT
		{
			get{ return _SHORTTEXT;	}
            set { _SHORTTEXT = value; }
		}
		[ServiceObjectModelProperty("FSTREL", ServiceObjectModelTypes.Flat)]
		public virtual string FSTREL
		{
			get{ return _FSTREL;	}
            set { _FSTREL = value; }
		}
		[ServiceObjectModelProperty("EDITELEM", ServiceObjectModelTypes.Flat)]
		public virtual string EDITELEM
		{
			get{ return _EDITELEM;	}
            set { _EDITELEM = value; }
		}
		[ServiceObjectModelProperty("DIALOG", ServiceObjectModelTypes.Flat)]
		public virtual string DIALOG
		{
			get{ return _DIALOG;	}
            set { _DIALOG = value; }
		}
		[ServiceObjectModelProperty("SYNCHRON", ServiceObjectModelTypes.Flat)]
		public virtual string SYNCHRON
		{
			get{ return _SYNCHRON;	}
            set { _SYNCHRON = value; }
		}
		[ServiceObjectModelProperty("RESULT", ServiceObjectModelTypes.Flat)]
		public virtual string RESULT
		{
			get{ return _RESULT;	}
            set { _RESULT = value; }
		}
		[ServiceObjectModelProperty("CLASSVERB", ServiceObjectModelTypes.Flat)]
		public virtual string CLASSVERB
		{
			get{ return _CLASSVERB;	}
            set { _CLASSVERB = value; }
		}
		[ServiceObjectModelProperty("COUNTPARAM", ServiceObjectModelTypes.Flat)]
		public virtual uint COUNTPARAM
		{
			get{ return _COUNTPARAM;}
            set { _COUNTPARAM = value; }
		}
		[ServiceObjectModelProperty("REFTYPE", ServiceObjectModelTypes.Flat)]
		public virtual string REFTYPE
		{
			get{ return _REFTYPE;	}
            set { _REFTYPE = value; }
		}
		[ServiceObjectModelProperty("REFSTRUCT", ServiceObjectModelTypes.Flat)]
		public virtual string REFSTRUCT
		{
			get{ return _REFSTRUCT;	}
            set { _REFSTRUCT = value; }
		}
		[ServiceObjectModelProperty("REFFIELD", ServiceObjectModelTypes.Flat)]
		public virtual string REFFIELD
		{
			get{ return _REFFIELD;	}
            set { _REFFIELD = value; }
		}
		[ServiceObjectModelProperty("MCODE", ServiceObjectModelTypes.Flat)]
		public virtual string MCODE
		{
			get{ return _MCODE;	}
            set { _MCODE = value; }
		}
		[ServiceObjectModelProperty("REFOBJTYPE", ServiceObjectModelTypes.Flat)]
		public virtual string REFOBJTYPE
		{
			get{ return _REFOBJTYPE;	}
            set { _REFOBJTYPE = value; }
		}
		[ServiceObjectModelProperty("TABELEM", ServiceObjectModelTypes.Flat)]
		public virtual string TABELEM
		{
			get{ return _TABELEM;	}
            set { _TABELEM = value; }
		}
		[ServiceObjectModelProperty("INTATYPE", ServiceObjectModelTypes.Flat)]
		public virtual string INTATYPE
		{
			get{ return _INTATYPE;	}
            set { _INTATYPE = value; }
		}
		[ServiceObjectModelProperty("INTLENGTH", ServiceObjectModelTypes.Flat)]
		public virtual uint INTLENGTH
		{
			get{ return _INTLENGTH;	}
            set { _INTLENGTH = value; }
		}
		[ServiceObjectModelProperty("LOWERCASE", ServiceObjectModelTypes.Flat)]
		public virtual string LOWERCASE
		{
			get{ return _LOWERCASE;	}
            set { _LOWERCASE = value; }
		}
		[ServiceObjectModelProperty("ABAPTYPE", ServiceObjectModelTypes.Flat)]
		public virtual string ABAPTYPE
		{
			get{ return _ABAPTYPE;	}
            set { _ABAPTYPE = value; }
		}
		[ServiceObjectModelProperty("ABAPNAME", ServiceObjectModelTypes.Flat)]
		public virtual string ABAPNAME
		{
			get{ return _ABAPNAME;	}
            set { _ABAPNAME = value; }
		}
		[ServiceObjectModelProperty("ISAPI", ServiceObjectModelTypes.Flat)]
		public virtual string ISAPI
		{
			get{ return _ISAPI;	}
            set { _ISAPI = value; }
		}
		[ServiceObjectModelProperty("GUISELECT", ServiceObjectModelTypes.Flat)]
		public virtual string GUISELECT
		{
			get{ return _GUISELECT;	}
            set { _GUISELECT = value; }
		}
		[ServiceObjectModelProperty("MODELONLY", ServiceObjectModelTypes.Flat)]
		public virtual string MODELONLY
		{
			get{ return _MODELONLY;	}
            set { _MODELONLY = value; }
		}
		[ServiceObjectModelProperty("FROZEN", ServiceObjectModelTypes.Flat)]
		public virtual string FROZEN
		{
			get{ return _FROZEN;	}
            set { _FROZEN = value; }
		}
		[ServiceObjectModelProperty("OBSOLETE", ServiceObjectModelTypes.Flat)]
		public virtual string OBSOLETE
		{
			get{ return _OBSOLETE;	}
            set { _OBSOLETE = value; }
		}
	}

	/// <summary>
	/// InnerList and the rest of the list behaviour come from ServiceObjectModelCollection; this
	/// class adds only typed access and the element type.
	/// </summary>
	[ServiceObjectModelObject("METHODS")]
	public class collectionMethods : ServiceObjectModelCollection
	{
		public collectionMethods()
		{}

		public virtual Methods this[int index]
		{
			// The explicit cast returns null for a null entry and throws InvalidCastException if
			// the underlying list holds an object that is not a Methods.
			get{ return (Methods)InnerList[index];}
			// Because the indexer is typed, only a Methods or a subclass can be stored here, and
			// such an entry always passes the getter's cast.
			set{ InnerList[index] = value; }
		}

		/// <summary>
		/// Keep this type in step with the indexer's cast, since both must name Methods.
		/// </summary>
		public override System.Type GetElementType()
		{
			return typeof(Methods);
		}

	}
}
