/*
 * Describes and converts the data types and values used by service object models.
 * ServiceObjectModelType is a read-only record of a numeric type key, its .NET type and optional
 * length, decimals and numeric flag. Converter's static helpers turn type keys to and from type
 * names, RFC type and direction letters into keys and directions, declarer and direction text into
 * enum values, times into TimeSpans and back, and pass a DataTable between collection and
 * structure objects. The letter overload of ToServiceObjectModelType only picks a key and relies
 * on the int overload to build the type.
 */
using System;

namespace SourceCode.ServiceObjectModel.Core.Runtime
{
	/// <summary>
	/// Fields are set only by the constructors and exposed through getters, so an instance cannot
	/// change after construction; any value a constructor does not set stays 0 or false.
	/// </summary>
	public class ServiceObjectModelType
	{
		#region Variables
		private bool _numeric;
		private int _length;
		private int _decimals;
		private Type _type;
		private int _datakey;
		#endregion

		#region Public members
		public int UniqueDataTypeId {get{return _datakey;}}
		public bool Numeric {get{return _numeric;}}
		public int Length {get{return _length;}}
		public int Decimals {get{return _decimals;}}
		public Type Datatype {get{return _type;}}
		#endregion
		
		#region Constructors
		/// <summary>
		/// Only the third overload sets Numeric and only the fourth sets Decimals. For example new
		/// ServiceObjectModelType(21, typeof(decimal), 10, 2) has Length 10, Decimals 2 and Numeric
		/// false.
		/// </summary>
		public ServiceObjectModelType(int Key, Type Type) {_datakey=Key; _type=Type;}
		public ServiceObjectModelType(int Key, Type Type, int Length) {_datakey=Key; _type=Type; _length=Length;}
		public ServiceObjectModelType(int Key, Type Type, int Length, bool Numeric) {_datakey=Key; _type=Type; _length=Length; _numeric=Numeric;}
		public ServiceObjectModelType(int Key, Type Type, int Length, int Decimals) {_datakey=Key; _type=Type; _length=Length; _decimals=Decimals;}
		#endregion
	}


	/// <summary>
	/// Converting and formatting stuff
	/// </summary>
	public class Converter
	{
		#region Datatype
		/// <summary>
		/// Converts a DateTime to a TimeSpan
		/// </summary>
		public static TimeSpan FormatTimeSpan(string Time, string @FormatOfProvidedTime)
		{
			// Passing null uses the current culture. Only hours and minutes survive, because
			// seconds are dropped. For example "134559" with "HHmmss" becomes
			// 13:45:00.
			DateTime _Date = DateTime.ParseExact(Time, @FormatOfProvidedTime, null);
            return new TimeSpan(_Date.Hour, _Date.Minute, 0);
		}

		/// <summary>
		/// Converts a timespan to a string
		/// </summary>
		public static string FormatTimeSpan(TimeSpan Time, string Format)
		{
			// The TimeSpan's text is parsed as a time of day and then formatted, so 13:45:00 with
			// the format HHmm gives 1345; parsing and formatting use the current culture.
			return DateTime.Parse(Time.ToString()).ToString(Format);
		}

		/// <summary>
		/// Converts a string to a timespan
		/// </summary>
		public static TimeSpan FormatTimeSpan(string Time)
		{
			// TimeSpan.Parse turns "13:45" into 13 hours 45 minutes and throws a FormatException
			// for text it cannot read.
			return TimeSpan.Parse(Time);
		}
		#endregion

		/// <summary>
		/// Does nothing if either argument is null or if the source is neither a collection nor a
		/// structure object. Otherwise the source's GetDataTable result is handed to the
		/// destination's SetDataTable, whichever of the two kinds the destination is; a destination
		/// of any other type is left untouched.
		/// </summary>
		public static void ServiceObjectModelShallowCopy(object Source, object Destination)
		{
			if (Source == null || Destination == null)
				return;

			if (Source is  SourceCode.ServiceObjectModel.Server.Runtime.Classes.ServiceObjectModelCollection)
			{
				SourceCode.ServiceObjectModel.Server.Runtime.Classes.ServiceObjectModelCollection _Source = Source as SourceCode.ServiceObjectModel.Server.Runtime.Classes.ServiceObjectModelCollection;
				
				if ( Destination is SourceCode.ServiceObjectModel.Server.Runtime.Classes.ServiceObjectModelCollection)
					(Destination as SourceCode.ServiceObjectModel.Server.Runtime.Classes.ServiceObjectModelCollection).SetDataTable(_Source.GetDataTable());

				if ( Destination is SourceCode.ServiceObjectModel.Server.Runtime.Classes.ServiceObjectModelStructure)
					(Destination as SourceCode.ServiceObjectModel.Server.Runtime.Classes.ServiceObjectModelStructure).SetDataTable(_Source.GetDataTable());
				
			}
			
			if (Source is SourceCode.ServiceObjectModel.Server.Runtime.Classes.ServiceObjectModelStructure)
			{
				SourceCode.ServiceObjectModel.Server.Runtime.Classes.ServiceObjectModelStructure _Source = Source as SourceCode.ServiceObjectModel.Server.Runtime.Classes.ServiceObjectModelStructure;

				if ( Destination is SourceCode.ServiceObjectModel.Server.Runtime.Classes.ServiceObjectModelStructure)
					(Destination as SourceCode.ServiceObjectModel.Server.Runtime.Classes.ServiceObjectModelStructure).SetDataTable(_Source.GetDataTable());

				if ( Destination is SourceCode.ServiceObjectModel.Server.Runtime.Classes.ServiceObjectModelCollection)
					(Destination as SourceCode.ServiceObjectModel.Server.Runtime.Classes.ServiceObjectModelCollection).SetDataTable(_Source.GetDataTable());
			}
			
		}		

		/// <summary>
		/// Turns a type key into the name that StrToServiceObjectModelType reads back. Keys 14 and
		/// 21 both give Decimal, and a key without a case, such as 130 or 134, gives String.
		/// </summary>
		public static string ServiceObjectModelTypeToStr(int Datatype)
		{
			switch (Datatype)
			{
				case 2:				//	System.Data.OleDb.OleDbType.SmallInt:			//	VT_I2            int16		Int16
					return @"Int16";
				case 3:				//  System.Data.OleDb.OleDbType.Integer:			//	VT_I4            int		    Int32
					return @"Int32";
				case 5:				//	System.Data.OleDb.OleDbType.Double:				//	VT_R8            double		Double
					return @"Double";
				case 14:			//  System.Data.OleDb.OleDbType.Decimal:			//	VT_DECIMAL       decimal	decimal
					return @"Decimal";
				case 21:			//	VT_DECIMAL       decimal
					return @"Decimal";
				case 16:			//  System.Data.OleDb.OleDbType.TinyInt:			//	VT_I1            sbyte		SByte
					return @"SByte";
				case 17:			//  System.Data.OleDb.OleDbType.UnsignedTinyInt:	//	VT_UI1           byte		Byte
					return @"Byte";
				case 18:			//  System.Data.OleDb.OleDbType.UnsignedSmallInt:	//	VT_UI2           ushort		UInt16
					return @"UInt16";
				case 19:			//	VT_I8            long		    Int64
					return @"Int64";
				case 128:			//  System.Data.OleDb.OleDbType.Binary:				//	VT_ARRAY | VT_UI1    byte[]&	byte[]
					return @"Byte[]";
				case 133:			//  System.Data.OleDb.OleDbType.DBDate:				//	VT_CY            DateTime	DateTime
					return @"DateTime";
                case 1000:			//  For special use
					return @"QueryInformation";
				case 1001:			//  For special use
					return @"SelectionOptionsCollection";
				case 1002:			//  For special use
					return @"DataTable";
				default:			//  System.Data.OleDb.OleDbType.Empty								        VT_EMPTY         string
					return @"String";	
			}
		}
       
		/// <summary>
		/// Reverses ServiceObjectModelTypeToStr, but Decimal returns 21, so key 14 comes back as
		/// 21, and any unlisted name, including String and null, returns 130. Matching is exact and
		/// case-sensitive, so int16 also gives 130.
		/// </summary>
		public static int StrToServiceObjectModelType(string Datatype)
		{
			switch (Datatype)
			{
				case "Int16":				
					return 2;
				case "Int32":				
					return 3;
				case "Double":				
					return 5;
				case "Decimal":			
					return 21;
				case "SByte":			
					return 16;
				case "Byte":		
					return 17;
				case "UInt16":			
					return 18;
				case "Int64":				
					return 19;
				case "Byte[]":				
					return 128;
				case "DateTime":				
					return 133;
				case "QueryInformation":				
					return 1000;
				case "SelectionOptionsCollection":				
					return 1001;
				case "DataTable":				
					return 1002;
				default:									
					return 130;	
			}
		}

		/// <summary>
		/// Structure and TableStructure, named Collection, round-trip through
		/// StrToServiceObjectModelDeclarer; every other value gives Flat.
		/// </summary>
		public static string ServiceObjectModelDeclarerToStr(SourceCode.ServiceObjectModel.Core.Metadata.Types Declarer)
		{
			switch (Declarer)
			{
				case SourceCode.ServiceObjectModel.Core.Metadata.Types.TableStructure:	
					return "Collection";
                    
				case SourceCode.ServiceObjectModel.Core.Metadata.Types.Structure:	
					return "Structure";

				default:
					return "Flat";
			}
		}

		/// <summary>
		/// The text is lowered and trimmed first, so " Collection " gives TableStructure; unknown
		/// text gives Flat, and a null argument throws a NullReferenceException at ToLower.
		/// </summary>
		public static SourceCode.ServiceObjectModel.Core.Metadata.Types StrToServiceObjectModelDeclarer(string Type)
		{
			switch (Type.ToLower().Trim())
			{
				case "structure":				
					return SourceCode.ServiceObjectModel.Core.Metadata.Types.Structure;
				
				case "collection":				
					return SourceCode.ServiceObjectModel.Core.Metadata.Types.TableStructure;

				default:					
					return SourceCode.ServiceObjectModel.Core.Metadata.Types.Flat;
			}
		}

		/// <summary>
		/// Case and surrounding spaces are ignored as above; only out and inout change the result,
		/// and anything else, including in, gives In.
		/// </summary>
		public static SourceCode.ServiceObjectModel.Core.Metadata.Direction StrToServiceObjectModelDirection(string Direction)
		{
			switch (Direction.ToLower().Trim())
			{
				case "out":				
					return SourceCode.ServiceObjectModel.Core.Metadata.Direction.Out;
				
				case "inout":				
					return SourceCode.ServiceObjectModel.Core.Metadata.Direction.InOut;
				
				default:					
					return SourceCode.ServiceObjectModel.Core.Metadata.Direction.In;
			}
		}		

		/// <summary>
		/// Reads one-letter direction codes: i gives In, e gives Out, c and t give InOut, and any
		/// other text gives In. Case and spaces are ignored, and null throws.
		/// </summary>
		public static SourceCode.ServiceObjectModel.Core.Metadata.Direction ToServiceObjectModelDirection(string RfcDirection)
		{
			switch (RfcDirection.ToLower().Trim())
				{
				case "i":				
					return SourceCode.ServiceObjectModel.Core.Metadata.Direction.In;
				case "e":				
					return SourceCode.ServiceObjectModel.Core.Metadata.Direction.Out;
				case "c":	
				case "t":	
					return SourceCode.ServiceObjectModel.Core.Metadata.Direction.InOut;
				default:				
					return SourceCode.ServiceObjectModel.Core.Metadata.Direction.In;
			}
		}						

		/// <summary>
		/// Picks a type key for the upper-cased letter and builds the type through the int
		/// overload, so lower-case letters work too. For example P with length 10 and decimals 2
		/// gives key 14, typeof(decimal), Length 10 and Decimals 2, while C or N gives key 130 with
		/// the length kept. The key 134 chosen for T has no case in the int overload, so it ends as
		/// a String type with Length 0.
		/// </summary>
		public static ServiceObjectModelType ToServiceObjectModelType(string RfcType, int Length, int Decimals)
		{
			switch (RfcType.ToString().ToUpper())
			{
				case "C":		//	String
				case "G":		//	String
					return ToServiceObjectModelType(130, Length, Decimals); 
	            
				case "D":		//	Date																									 				   
					return ToServiceObjectModelType(133, Length, Decimals); 

				case "P":		//	Packed
					return ToServiceObjectModelType(14, Length, Decimals); 

				case "T":		//	Time
					return ToServiceObjectModelType(134, Length, Decimals); 

				// Y passes zeros instead of the given length and decimals, so its byte array type
				// has Length 0, unlike X.
				case "Y":		//	Binary fixed Length array
					return ToServiceObjectModelType(128, 0, 0); 

				case "X":		//	Hex 
					return ToServiceObjectModelType(128, Length, Decimals); 

				case "F":		//	Floating point
					return ToServiceObjectModelType(5, Length, Decimals); 

				case "N":		//	Extended NUM
					return ToServiceObjectModelType(130, Length, Decimals); 
				
				case "B":		//	INTEGER1
					return ToServiceObjectModelType(16, Length, Decimals);
				
				case "S":		//	INTEGER2	
					return ToServiceObjectModelType(2, Length, Decimals);
				
				case "I":		//	INTEGER4
					return ToServiceObjectModelType(3, Length, Decimals);
				
				default:	    //	String
					return ToServiceObjectModelType(0, Length, Decimals);
			}
		}

		/// <summary>
		/// Maps a key to its .NET type and keeps the key as UniqueDataTypeId, even for unknown
		/// keys. Only keys 14 and 21 keep decimals, and only those and 18, 19, 128 and 130 keep the
		/// length; every other case drops both.
		/// </summary>
		public static ServiceObjectModelType ToServiceObjectModelType(int RfcType, int Length, int Decimals)
		{
			switch (RfcType)
			{
				case 2:				//	VT_I2         int16		Int16
					return new ServiceObjectModelType(RfcType, typeof(Int16));
	            
				case 3:				//	VT_I4         int		Int32
					return new ServiceObjectModelType(RfcType, typeof(Int32));	        
				
				case 5:				//	VT_R8         double		Double
					return new ServiceObjectModelType(RfcType, typeof(double));

				case 14:			//	VT_DECIMAL    decimal	decimal
				case 21:			//	VT_DECIMAL    decimal	
					return new ServiceObjectModelType(RfcType, typeof(decimal), Length, Decimals);
	            
				case 16:			//	VT_I1         sbyte		SByte
					return new ServiceObjectModelType(RfcType, typeof(SByte));
	            
				case 17:			//	VT_UI1        byte		Byte
					return new ServiceObjectModelType(RfcType, typeof(byte));
	            
				case 18:			//	VT_UI2        ushort	UInt16
					return new ServiceObjectModelType(RfcType, typeof(UInt16), Length);
	            
				case 19:			//	VT_I8         long		Int64
					return new ServiceObjectModelType(RfcType, typeof(Int64), Length);                   

				case 128:			//	VT_ARRAY | VT_UI1    byte[]&	
					return new ServiceObjectModelType(RfcType, typeof(byte[]), Length);
	            
				case 130:			//	VT_EMPTY      string
					return new ServiceObjectModelType(RfcType, typeof(String), Length);
	            
				case 133:			//	VT_CY         DateTime
					return new ServiceObjectModelType(RfcType, typeof(DateTime));
				
				case 1000:			//  For special use
					return new ServiceObjectModelType(RfcType, typeof(SourceCode.ServiceObjectModel.Core.Metadata.QueryInformation));
				case 1001:			//  For special use
					return new ServiceObjectModelType(RfcType, typeof(SourceCode.ServiceObjectModel.Selections.Query.SelectionOptionsCollection));
				case 1002:			//  For special use
					return new ServiceObjectModelType(RfcType, typeof(System.Data.DataTable));
				
					default:
					return new ServiceObjectModelType(RfcType, typeof(String));
			}
		}

		/// <summary>
		/// Convert.ToInt32 turns "130" into a String type, null into key 0 and non-numeric text
		/// into a FormatException; length and decimals are always 0.
		/// </summary>
		public static ServiceObjectModelType ToServiceObjectModelType(string RfcType)
		{
			return ToServiceObjectModelType(Convert.ToInt32(RfcType), 0, 0);
		}

	}
}
