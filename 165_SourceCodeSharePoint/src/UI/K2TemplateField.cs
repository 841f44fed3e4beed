/*
 * Defines a GridView template column that carries per-column metadata: lookup and quick-search
 * flags, the bound data field, a search value, a filter expression and a database type. Setting
 * DBType also updates DataType, the matching CLR type, by passing the name from GetSystemType to
 * Type.GetType, so the two stay in step. The Is* properties sort the current DBType into numeric,
 * date/time, string and boolean groups for callers that treat columns differently by kind.
 */
using System;
using System.Data;
using System.Web.UI;
using System.Web.UI.WebControls;


namespace SourceCode.SharePoint.UI
{
	public class K2TemplateField : TemplateField
	{
		private bool _isLookupField;
		private string _lookupValueResolver;
		private bool _allowQuickSearch;
		private string _dataField;
		private string _searchExpression;
		private string _filterExpression;
		/// <summary>
		/// Both fields start as string, so DataType is valid even if DBType is never set.
		/// </summary>
		private DbType _dbType = DbType.String;
		private Type _dataType = typeof( string );

		public K2TemplateField()
		{
		}

		public bool IsLookupField
		{
			get
			{
				return _isLookupField;
			}
			set
			{
				_isLookupField = value;
			}
		}

        public virtual bool AllowCallBack { get; set; }

		public string LookUpValueResolver
		{
			get
			{
				return _lookupValueResolver;
			}
			set
			{
				_lookupValueResolver = value;
			}
		}

		public bool AllowQuickSearch
		{
			get
			{
				return _allowQuickSearch;
			}
			set
			{
				_allowQuickSearch = value;
			}
		}

		public virtual string DataField
		{
			get
			{
				return _dataField;
			}
			set
			{
				_dataField = value;
			}
		}

		/// <summary>
		/// Internal, so only code in this assembly can read or set the search value.
		/// </summary>
		internal virtual string SearchValue
		{
			get
			{
				return _searchExpression;
			}
			set
			{
				_searchExpression = value;
			}
		}

		public virtual string FilterExpression
		{
			get
			{
				return _filterExpression;
			}
			set
			{
				_filterExpression = value;
			}
		}

		public virtual DbType DBType
		{
			get
			{
				return _dbType;
			}
			set
			{
				_dbType = value;
				// Keeps DataType in step with DBType. For example, DbType.Currency maps to
				// "System.Decimal", which Type.GetType resolves to typeof(decimal). Every name
				// returned is a core library type, so no assembly qualification is needed.
				_dataType = Type.GetType( GetSystemType( value ) );
			}
		}

		/// <summary>
		/// Read-only; the only way to change it is through the DBType setter.
		/// </summary>
		public Type DataType
		{
			get
			{
				return _dataType;
			}
		}

		public bool IsNumeric
		{
			get
			{
				// Currency and VarNumeric count as numeric here, which matches their mapping to
				// System.Decimal.
				return ( DBType == DbType.Currency ||
				    DBType == DbType.Decimal ||
				    DBType == DbType.Double ||
				    DBType == DbType.Int16 ||
				    DBType == DbType.Int32 ||
				    DBType == DbType.Int64 ||
				    DBType == DbType.Single ||
				    DBType == DbType.UInt16 ||
				    DBType == DbType.UInt32 ||
				    DBType == DbType.UInt64 ||
				    DBType == DbType.VarNumeric );
			}
		}

		public bool IsDateTime
		{
			get
			{
				// Time counts as date/time here, although GetSystemType maps it to
				// System.TimeSpan.
				return ( DBType == DbType.DateTime ||
				    DBType == DbType.Time ||
					DBType == DbType.Date );
			}
		}

		public bool IsString
		{
			get
			{
				return ( DBType == DbType.AnsiString ||
				    DBType == DbType.AnsiStringFixedLength ||
				    DBType == DbType.String ||
				    DBType == DbType.StringFixedLength );
			}
		}

		public bool IsBoolean
		{
			get
			{
				// Byte is grouped with Boolean here, while GetSystemType maps it to System.Byte.
				return ( DBType == DbType.Boolean ||
				    DBType == DbType.Byte );
			}
		}

		/// <summary>
		/// Returns a namespace-qualified type name. Several DbTypes share one name: the four string
		/// kinds, Date and DateTime, and Currency, Decimal and VarNumeric.
		/// </summary>
		public static string GetSystemType( DbType dbType )
		{
			switch ( dbType )
			{
				case DbType.AnsiString:
					return "System.String";

				case DbType.AnsiStringFixedLength:
					return "System.String";

				case DbType.Binary:
					return "System.Byte[]";

				case DbType.Boolean:
					return "System.Boolean";

				case DbType.Byte:
					return "System.Byte";

				case DbType.Currency:
					return "System.Decimal";

				case DbType.Date:
					return "System.DateTime";

				case DbType.DateTime:
					return "System.DateTime";

				case DbType.Decimal:
					return "System.Decimal";

				case DbType.Double:
					return "System.Double";

				case DbType.Guid:
					return "System.Guid";

				case DbType.Int16:
					return "System.Int16";

				case DbType.Int32:
					return "System.Int32";

				case DbType.Int64:
					return "System.Int64";

				case DbType.Object:
					return "System.Object";

				case DbType.SByte:
					return "System.SByte";

				case DbType.Single:
					return "System.Single";

				case DbType.String:
					return "System.String";

				case DbType.StringFixedLength:
					return "System.String";

				case DbType.Time:
					return "System.TimeSpan";

				case DbType.UInt16:
					return "System.UInt16";

				case DbType.UInt32:
					return "System.UInt32";

				case DbType.UInt64:
					return "System.UInt64";

				case DbType.VarNumeric:
					return "System.Decimal";

				// Any DbType not listed above, such as Xml or DateTimeOffset, falls back to
				// string.
				default:
					return "System.String";
			}
		}

	}
} 
