/*
 * Declares RSAQLDESC, a flat service object model structure with twenty-eight properties, and
 * collectionRSAQLDESC, a list of such rows. Every property wraps one private field and carries a
 * ServiceObjectModelProperty attribute. That attribute gives the property name in upper case and
 * the Flat type. Eight properties are uint and the other twenty are string, so an unset numeric
 * column reads 0 while an unset text column reads null. The collection's indexer and
 * GetElementType both bind its rows to this type.
 */
using System;
using System.Xml.Serialization;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.ServiceObjectModel.Server.Runtime.Attributes;
using SourceCode.ServiceObjectModel.Server.Runtime.Classes;

namespace SourceCode.ServiceObjectModel.Selections.Query
{
	[ServiceObjectModelObject("RSAQLDESC")]
	[Serializable()]
	public class RSAQLDESC : ServiceObjectModelStructure
	{
		/// <summary>
		/// None of these backing fields has an initializer. An instance made by the empty
		/// constructor therefore has null for every string and 0 for every uint until the setters
		/// run.
		/// </summary>
		private string _Lid;
		/// <summary>
		/// Fpos, Fcont, Fcurpos, Flen, Fdec, Folen, Fsort and Flpos are unsigned. They cannot hold
		/// negative values, and assigning from a signed int needs an explicit cast. An unchecked
		/// cast of -1 wraps to 4294967295.
		/// </summary>
		private uint _Fpos;
		private uint _Fcont;
		private uint _Fcurpos;
		private string _Fgraf;
		private string _Ftyp;
		private uint _Flen;
		private uint _Fdec;
		private uint _Folen;
		private string _Fcur;
		private string _Fadd;
		private string _Fdesc;
		private string _Fname;
		private string _Fcol;
		private string _Fnamenew;
		private string _Fnameint;
		private string _Fkey;
		private string _Fgtyp;
		private string _Fnzero;
		private string _Fsum;
		private string _Fsonly;
		private uint _Fsort;
		private string _Fsods;
		private string _Fsubt;
		private uint _Flpos;
		private string _Fnumb;
		private string _Fnumbt;
		private string _Fnosum;
	
		public RSAQLDESC() 
		{
		}

		/// <summary>
		/// The external name lives in the attribute string, not in the property name. Renaming the
		/// C# property leaves "LID" unchanged, but editing the string changes the name the
		/// attribute reports.
		/// </summary>
		[ServiceObjectModelProperty("LID", ServiceObjectModelTypes.Flat)]
		public virtual string Lid
		{
			get 
			{
				return _Lid; 
			}
			set 
			{
				_Lid = value; 
			}
		}

		/// <summary>
		/// Each property is virtual, so a derived structure can override the getter or setter, for
		/// example to normalise a value, without changing the attribute mapping declared here.
		/// </summary>
		[ServiceObjectModelProperty("FPOS", ServiceObjectModelTypes.Flat)]
		public virtual uint Fpos
		{
			get 
			{
				return _Fpos; 
			}
			set 
			{
				_Fpos = value; 
			}
		}

		[ServiceObjectModelProperty("FCONT", ServiceObjectModelTypes.Flat)]
		public virtual uint Fcont
		{
			get 
			{
				return _Fcont; 
			}
			set 
			{
				_Fcont = value; 
			}
		}

		[ServiceObjectModelProperty("FCURPOS", ServiceObjectModelTypes.Flat)]
		public virtual uint Fcurpos
		{
			get 
			{
				return _Fcurpos; 
			}
			set 
			{
				_Fcurpos = value; 
			}
		}

		[ServiceObjectModelProperty("FGRAF", ServiceObjectModelTypes.Flat)]
		public virtual string Fgraf
		{
			get 
			{
				return _Fgraf; 
			}
			set 
			{
				_Fgraf = value; 
			}
		}

		[ServiceObjectModelProperty("FTYP", ServiceObjectModelTypes.Flat)]
		public virtual string Ftyp
		{
			get 
			{
				return _Ftyp; 
			}
			set 
			{
				_Ftyp = value; 
			}
		}

		[ServiceObjectModelProperty("FLEN", ServiceObjectModelTypes.Flat)]
		public virtual uint Flen
		{
			get 
			{
				return _Flen; 
			}
			set 
			{
				_Flen = value; 
			}
		}

		[ServiceObjectModelProperty("FDEC", ServiceObjectModelTypes.Flat)]
		public virtual uint Fdec
		{
			get 
			{
				return _Fdec; 
			}
			set 
			{
				_Fdec = value; 
			}
		}

		[ServiceObjectModelProperty("FOLEN", ServiceObjectModelTypes.Flat)]
		public virtual uint Folen
		{
			get 
			{
				return _Folen; 
			}
			set 
			{
				_Folen = value; 
			}
		}

		[ServiceObjectModelProperty("FCUR", ServiceObjectModelTypes.Flat)]
		public virtual string Fcur
		{
			get 
			{
				return _Fcur; 
			}
			set 
			{
				_Fcur = value; 
			}
		}

		[ServiceObjectModelProperty("FADD", ServiceObjectModelTypes.Flat)]
		public virtual string Fadd
		{
			get 
			{
				return _Fadd; 
			}
			set 
			{
				_Fadd = value; 
			}
		}

		[ServiceObjectModelProperty("FDESC", ServiceObjectModelTypes.Flat)]
		public virtual string Fdesc
		{
			get 
			{
				return _Fdesc; 
			}
			set 
			{
				_Fdesc = value; 
			}
		}

		[ServiceObjectModelProperty("FNAME", ServiceObjectModelTypes.Flat)]
		public virtual string Fname
		{
			get 
			{
				return _Fname; 
			}
			set 
			{
				_Fname = value; 
			}
		}

		[ServiceObjectModelProperty("FCOL", ServiceObjectModelTypes.Flat)]
		public virtual string Fcol
		{
			get 
			{
				return _Fcol; 
			}
			set 
			{
				_Fcol = value; 
			}
		}

		[ServiceObjectModelProperty("FNAMENEW", ServiceObjectModelTypes.Flat)]
		public virtual string Fnamenew
		{
			get 
			{
				return _Fnamenew; 
			}
			set 
			{
				_Fnamenew = value; 
			}
		}

		[ServiceObjectModelProperty("FNAMEINT", ServiceObjectModelTypes.Flat)]
		public virtual string Fnameint
		{
			get 
			{
				return _Fnameint; 
			}
			set 
			{
				_Fnameint = value; 
			}
		}

		[ServiceObjectModelProperty("FKEY", ServiceObjectModelTypes.Flat)]
		public virtual string Fkey
		{
			get 
			{
				return _Fkey; 
			}
			set 
			{
				_Fkey = value; 
			}
		}

		[ServiceObjectModelProperty("FGTYP", ServiceObjectModelTypes.Flat)]
		public virtual string Fgtyp
		{
			get 
			{
				return _Fgtyp; 
			}
			set 
			{
				_Fgtyp = value; 
			}
		}

		[ServiceObjectModelProperty("FNZERO", ServiceObjectModelTypes.Flat)]
		public virtual string Fnzero
		{
			get 
			{
				return _Fnzero; 
			}
			set 
			{
				_Fnzero = value; 
			}
		}

		[ServiceObjectModelProperty("FSUM", ServiceObjectModelTypes.Flat)]
		public virtual string Fsum
		{
			get 
			{
				return _Fsum; 
			}
			set 
			{
				_Fsum = value; 
			}
		}

		[ServiceObjectModelProperty("FSONLY", ServiceObjectModelTypes.Flat)]
		public virtual string Fsonly
		{
			get 
			{
				return _Fsonly; 
			}
			set 
			{
				_Fsonly = value; 
			}
		}

		[ServiceObjectModelProperty("FSORT", ServiceObjectModelTypes.Flat)]
		public virtual uint Fsort
		{
			get 
			{
				return _Fsort; 
			}
			set 
			{
				_Fsort = value; 
			}
		}

		[ServiceObjectModelProperty("FSODS", ServiceObjectModelTypes.Flat)]
		public virtual string Fsods
		{
			get 
			{
				return _Fsods; 
			}
			set 
			{
				_Fsods = value; 
			}
		}

		[ServiceObjectModelProperty("FSUBT", ServiceObjectModelTypes.Flat)]
		public virtual string Fsubt
		{
			get 
			{
				return _Fsubt; 
			}
			set 
			{
				_Fsubt = value; 
			}
		}

		[ServiceObjectModelProperty("FLPOS", ServiceObjectModelTypes.Flat)]
		public virtual uint Flpos
		{
			get 
			{
				return _Flpos; 
			}
			set 
			{
				_Flpos = value; 
			}
		}

		[ServiceObjectModelProperty("FNUMB", ServiceObjectModelTypes.Flat)]
		public virtual string Fnumb
		{
			get 
			{
				return _Fnumb; 
			}
			set 
			{
				_Fnumb = value; 
			}
		}

		[ServiceObjectModelProperty("FNUMBT", ServiceObjectModelTypes.Flat)]
		public virtual string Fnumbt
		{
			get 
			{
				return _Fnumbt; 
			}
			set 
			{
				_Fnumbt = value; 
			}
		}

		[ServiceObjectModelProperty("FNOSUM", ServiceObjectModelTypes.Flat)]
		public virtual string Fnosum
		{
			get 
			{
				return _Fnosum; 
			}
			set 
			{
				_Fnosum = value; 
			}
		}

	}

	/// <summary>
	/// The collection has no Serializable attribute, unlike RSAQLDESC itself. XmlInclude registers
	/// RSAQLDESC so that XmlSerializer can write items held as plain objects in the inner list with
	/// their real type.
	/// </summary>
	[ServiceObjectModelObject("RSAQLDESC")]
	[XmlInclude(typeof(RSAQLDESC))]
	public class collectionRSAQLDESC : ServiceObjectModelCollection
	{
		public collectionRSAQLDESC()
		{
		}
	
		/// <summary>
		/// The getter casts the stored object to RSAQLDESC, so any other element type throws
		/// InvalidCastException on read. The setter stores whatever RSAQLDESC reference it is
		/// given, including null, at that position.
		/// </summary>
		public virtual RSAQLDESC this[int index]
		{
			get
			{
				return (RSAQLDESC) InnerList[index];
			}
			set
			{
				InnerList[index] = value;
			}
		}
	
		/// <summary>
		/// Returns typeof(RSAQLDESC), matching the indexer's cast and the ServiceObjectModelObject
		/// name. Code that holds only the base collection type can therefore see the row type.
		/// </summary>
		public override Type GetElementType()
		{
			return typeof(RSAQLDESC);
		}
	}
}
