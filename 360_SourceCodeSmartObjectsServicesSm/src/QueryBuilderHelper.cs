using System;
using System.Collections.Generic;
using System.Data;
using System.Xml;
using System.Xml.XPath;
using SourceCode.Data;
using SourceCode.Data.DacClient;
using SourceCode.SmartObjects.Services.ServiceSDK;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;
using System.Data.SqlClient;
using SourceCode.Caching;
using SourceCode.SmartObjects.Services.ServiceSDK.Config;
using SourceCode.SmartObjects.Services.ServiceSDK.Exceptions;
using System.Security.Cryptography;
using SourceCode.SmartObjects.Interfaces;
using System.Linq;


namespace SourceCode.SmartObjects.Services.SmartBox
	{
	/// <summary>
	/// Summary description for QueryBuilderHelper.
	/// </summary>
	abstract class QueryBuilderHelper
		{
		#region Fields
		// Cache the name of the table that a SmartBox object stores its data in...
		// Entries expire after a short sliding period to make sure the system remains somewhat up-to-date (inter-server synchronisation and table rename)
		const int CacheDurationSeconds = 120; // We need a short-ish cache to be reasonably up-to-date.
		private SBMappings _typeDoc;
		private List<string> logicalFilter;
		private bool _differentSQLServer;
		private static Cache<string, string> _tableNameCache;
		static QueryBuilderHelper()
			{
			_tableNameCache = new Cache<string, string>(new CacheSettings
				{
				SlidingDuration = TimeSpan.FromSeconds(CacheDurationSeconds)
				});
			}
		#endregion
		#region Constructors
		/// <summary>
		/// SmartBoxObject
		/// </summary>
		//Added a new constructor as we don't really have _typeDoc here and hence don't
		//want to create a whole new SQLMappings as its no longer 1 to 1.
		internal QueryBuilderHelper(bool differentSQLServer)
			{
			// With no mappings, members that index TypeDoc, such as CanCreateKey without maxsize,
			// cannot be used.
			_typeDoc = null;
			_differentSQLServer = differentSQLServer;
			// The LIKE node list must exist before any filter is traversed, so both constructors
			// build it.
			BuildExpressionLists();
			}
		/// <summary> creates a new SQLMappings for each configured service.</summary>
		/// <param name="typeDoc">SQLMappings as read from smartboxes.config</param>
		/// <param name="differentSQLServer">if this is true then insertentry should return the ID of the new entry created so that we can pass it onto the sql server</param>
		internal QueryBuilderHelper(SBMappings typeDoc, bool differentSQLServer)
			{
			_typeDoc = typeDoc;
			_differentSQLServer = differentSQLServer;
			BuildExpressionLists();
			}
		#endregion
		#region Properties
		/// <summary>
		/// TypeDoc
		/// </summary>
		internal SBMappings TypeDoc
			{
			get { return _typeDoc; }
			}
		internal Cache<string, string> TableNameCache
			{
			get { return _tableNameCache; }
			}
		internal List<string> LogicalFilter
			{
			get { return logicalFilter; }
			}
		protected int _position = 0;
		internal int Position
			{
			get { return _position; }
			set { _position = value; }
			}
		internal bool DifferentSQLServer
			{
			get { return _differentSQLServer; }
			}
		#endregion
		#region Functions


		//Get the name of the table that a SmartBox object retrieves its data from
		internal string GetObjectTableName(string objectName, DacSettings dacSettings)
			{
			if (string.IsNullOrEmpty(objectName)) throw new ArgumentNullException("objectName");
			if (dacSettings == null) throw new ArgumentNullException("dacSettings");

			string tableName = null; // A value of null specifies nothing was found.

			// The table name is looked up in the database only on a cache miss. Only non-empty
			// results are cached, so an object with no stored table name is queried again on every
			// call.
			if (!_tableNameCache.TryGetValue(objectName, out tableName))
				{
				using (var cmd = dacSettings.CreateCommand())
					{
					this.GetSmartBoxObjectTableName(objectName, cmd);
					tableName = cmd.ExecuteScalar<string>();
					if (!string.IsNullOrEmpty(tableName))
						{
						// Remove the outer brackets around the table name
						tableName = tableName.Replace("]]", "]");
						// The cache is static and shared by all helper instances, keyed by object
						// name, with a sliding expiry of CacheDurationSeconds.
						_tableNameCache.SetValue(objectName, tableName);
						}
					}
				}

			// When no table name is stored, the object name itself, passed through
			// Formatter.EnsureValidSqlNamedObject, is used as the table name.
			return tableName ?? Formatter.EnsureValidSqlNamedObject(objectName);
			}
		//remove a table entry from our cache
		internal void RemoveObjectFromCache(string objectName)
			{
			if (string.IsNullOrEmpty(objectName)) throw new ArgumentNullException("objectName");

			string tableName = null; // A value of null specifies nothing was found.

			// Removing only forces the next GetObjectTableName call to re-read the name from the
			// database, for example after a table rename.
			if (_tableNameCache.TryGetValue(objectName, out tableName)) _tableNameCache.Remove(objectName);
			}

		/// <summary>
		/// These are the filter node names that render as a single LIKE comparison; inorderTraverse
		/// checks this list to avoid descending into them.
		/// </summary>
		internal void BuildExpressionLists()
			{
			logicalFilter = new List<string>(3);
			logicalFilter.Add("startswith");
			logicalFilter.Add("endswith");
			logicalFilter.Add("contains");
			}
		protected string CreateSqlComparison(string variable, string comparisonOperator, string prefix, string suffix, XPathNavigator valueElem)
			{
			// The operator name is matched case-insensitively. An unrecognised operator returns an
			// empty string rather than throwing.
			switch (comparisonOperator.ToLowerInvariant())
				{
				case "equal":
					return "=" + variable;
				case "greaterthan":
					return ">" + variable;
				case "lessthan":
					return "<" + variable;
				case "greaterthanorequal":
					return ">=" + variable;
				case "lessthanorequal":
					return "<=" + variable;
				case "like":
					// For "like", the wildcard is written into the value element's XML itself,
					// mutating the caller's document, and only the operator and variable are
					// returned. Only the three prefix/suffix combinations below are handled; any
					// other pairing returns an empty string.
					if (string.IsNullOrEmpty(prefix) && suffix.Equals("%"))
						{
						valueElem.InnerXml = valueElem.InnerXml + "%";
						return "like " + variable;
						}
					else if (prefix.Equals("%") && string.IsNullOrEmpty(suffix))
						{
						valueElem.InnerXml = "%" + valueElem.InnerXml;
						return "like " + variable;
						}
					else if (prefix.Equals("%") && suffix.Equals("%"))
						{
						valueElem.InnerXml = "%" + valueElem.InnerXml + "%";
						return "like " + variable ?? "";
						}
					return "";
				case "notequal":
					return "!=" + variable;
				default:
					return "";
				}
			}

		/// <summary>
		/// Exact same method as the one in smartobjectcommand but necessary for odata filters to work
		/// </summary>
		/// <param name="filterXml"></param>
		/// <param name="command"></param>
		/// <returns></returns>
		protected string WhereFilterClause(XPathNavigator filterXml, DacCommand command)
			{
			if (filterXml.HasChildren)
				{
				// The navigator is moved onto the root expression element; this changes the
				// caller's filterXml position as a side effect.
				filterXml.MoveToChild(XPathNodeType.Element);
				return "WHERE " + inorderTraverse(filterXml, command);
				}
			// No children means no filter, so an empty string is returned and the caller adds no
			// WHERE keyword.
			return "";
			}
		protected string inorderTraverse(XPathNavigator filterElement, DacCommand command)
			{
			XPathNavigator left = filterElement.SelectSingleNode("left");
			XPathNavigator right = filterElement.SelectSingleNode("right");
			string filterString = "";
			// Function-style nodes (startswith, endswith, contains) are skipped here because
			// printValue renders the whole comparison from their descendants. Walking their
			// children as well would emit the column and value twice.
			if (left != null && !logicalFilter.Contains(filterElement.LocalName))
				{
				// SelectSingleNode returns a navigator positioned on the <left> wrapper element;
				// moving to its first child makes the recursion start on the actual expression
				// node.
				left.MoveToFirstChild();
				// An "or" node wraps its own output in parentheses so that, when it sits under an
				// "and", SQL precedence does not bind the "and" to only one side of the "or".
				if (filterElement.LocalName == "or") filterString += "(";
				filterString += inorderTraverse(left, command);
				}
			// The operator or leaf value is emitted between the two sides, producing infix SQL
			// such as "[A] = @propvalue0 and [B] > @propvalue1".
			filterString += printValue(filterElement, command);
			if (right != null && !logicalFilter.Contains(filterElement.LocalName))
				{
				right.MoveToFirstChild();
				filterString += inorderTraverse(right, command);
				if (filterElement.LocalName == "or") filterString += ")";
				}

			return filterString;
			}
		protected string printValue(XPathNavigator filter, DacCommand command)
			{
			String paramName;

			switch (filter.LocalName)
				{
				case "propertyexp":
					return QuoteColumnName(filter.GetAttribute("name", ""));
				//startswith, contains and endswith all generate LIKE '' addition
				case "valueexp":
					// Parameter names come from the shared _position counter, so every value in
					// one command gets a unique name (@propvalue0, @propvalue1, ...). The counter
					// is only incremented, never reset here; callers that reuse a helper across
					// commands keep counting upward.
					paramName = "@propvalue" + _position;
					_position++;
					command.Parameters.AddWithValue(paramName, filter.Value);
					return paramName;
				case "lessthan":
					return " < ";
				case "greaterthan":
					return " > ";
				case "equals":
					return " = ";
				case "startswith":
					// The wildcard is added to the parameter value, not to the SQL text, so the
					// user's text stays parameterised. For a value "abc" the parameter holds
					// "abc%" and the clause reads "[Col] like @propvalueN".
					paramName = "@propvalue" + _position;
					_position++;
					// Only the first propertyexp and valueexp found anywhere beneath this node are
					// used. Its left and right branches are not walked by inorderTraverse, because
					// the node name is in logicalFilter.
					string startsmetric = QuoteColumnName(filter.SelectSingleNode(".//propertyexp").GetAttribute("name", ""));
					string startleft = filter.SelectSingleNode(".//valueexp").Value + "%";
					command.Parameters.AddWithValue(paramName, startleft);
					return startsmetric + " like " + paramName;
				case "endswith":
					paramName = "@propvalue" + _position;
					_position++;
					string endsmetric = QuoteColumnName(filter.SelectSingleNode(".//propertyexp").GetAttribute("name", ""));
					string endleft = "%" + filter.SelectSingleNode(".//valueexp").Value;
					command.Parameters.AddWithValue(paramName, endleft);
					return endsmetric + " like " + paramName;
				case "contains":
					paramName = "@propvalue" + _position;
					_position++;
					string containsmetric = QuoteColumnName(filter.SelectSingleNode(".//propertyexp").GetAttribute("name", ""));
					string containsleft = "%" + filter.SelectSingleNode(".//valueexp").Value + "%";
					command.Parameters.AddWithValue(paramName, containsleft);
					return containsmetric + " like " + paramName;

				//further essential possibilities for the filter
				case "and":
					return " and ";
				case "or":
					return " or ";
				case "not":
					return " not ";
				}
			// Any node name not listed above is rendered as this marker text inside the SQL, so
			// the statement will fail when it is run rather than silently dropping a condition.
			return "*error*";
			}
		private static string QuoteColumnName(string name)
			{
			// Wraps the name in brackets and doubles any closing bracket inside it, so a property
			// named "a]b" becomes "[a]]b]" and cannot end the identifier early. A null name yields
			// "[]".
			return "[" + (name ?? string.Empty).Replace("]", "]]") + "]";
			}
		#region Security mappings
		//To be overriden by SQLHelper & MySQLHelper
		protected abstract string BuildSecurityWhereClause(IDataReader reader, DacCommand command);
		#endregion

		#region Generic
		//Helper function to check if index length exceeds 900 bytes
		internal bool CanCreateKey(List<string> collection, SourceCode.SmartObjects.Services.ServiceSDK.Objects.Properties propertiesList)
			{
			int lengthCount = 0;
			for (int i = 0; i < collection.Count; i++)
				{
				// Each entry in collection must name a property present in propertiesList. When a
				// property has no "maxsize" service property, its SoType must have a mapping in
				// _typeDoc, or the SBMappings indexer throws. This path needs the constructor that
				// supplies typeDoc.
				Property currentProp = propertiesList[collection[i]];
				if (currentProp.MetaData.ServiceProperties["maxsize"] != null)
					{
					//SQL MaxSize property contains the number of characters not bytes.
					int maxsize = int.Parse(currentProp.MetaData.ServiceProperties["maxsize"].ToString());
					//Unicode chars are 2 byte...
					lengthCount += (maxsize * 2);
					}
				else
					{
					//Mapped SBType property size in SQL already comes in bytes
					lengthCount += _typeDoc[currentProp.SoType].SqlSize;
					}
				}

			//900 bytes is the max size for primary key
			if (lengthCount > 900) return false;

			return true;
			}
		protected abstract string WhereClause(List<Property> properties, DacCommand command, bool makeBrackets, ref bool requiresDecryption);

		protected abstract string ConvertToType(SoType propertyType, bool constantSize, int maxSize, int decimalPlaces, int timePrecision, bool takeEncryptionType);

		#region GetSmartBoxObjectXml
		internal abstract void GetSmartBoxObjectTableName(string name, DacCommand command);
		internal abstract void GetSmartBoxObjectXml(string name, DacCommand command);
		internal abstract void GetSmartBoxObjectXml(Guid objectGuid, DacCommand command);
		internal abstract void IsObjectLatestVersion(Guid objectGuid, DacCommand command);
		internal abstract void CreateSmartBoxXmlRow(Guid guid, XmlDocument objectXml, DateTime dateTime, string username, string tableName, DacCommand commandInsertRow);
		internal abstract void UpdateSmartBoxXmlRow(DacCommand command1, Guid svcObjectGuid, string objectXml, string username);
		internal abstract void SetOlderVersionSmartBoxXmlRow(Guid oldObjectGuid, string username, DacCommand command);
		internal abstract void DeleteSmartBoxObjectXml(string objectName, string username, DacCommand command);
		#endregion

		#region UpdateSmartbox

		internal abstract string CreateTable(ServiceObject svcObj, string tableName);
		/// <summary>
		/// CreateTable method with the startnumber and increment variables to set the auto increment of the Mysql table.
		/// </summary>
		/// <param name="svcObj">ServiceObject</param>
		/// <param name="tableName">Name of table to be created</param>
		/// <param name="startnumber">The autoincrement start number of the MYSQL instance data table. The start number should be: (server number*1000)+50.</param>
		/// <param name="increment">The autoincrement incrementvalue of the MYSQL instance data table. The incrementvalue will always be 50.</param>
		/// <returns>the Create table sql string</returns>
		internal abstract string CreateTable(ServiceObject svcObj, string tableName, int startnumber, int increment);
		internal abstract string UpdateTable(UpdateInfo updateInfo);

		internal abstract string DropTable(string tableName);
		internal abstract void InstanceDataExists(String tableName, DacCommand command);
		internal abstract void GetSecurityUserMappings(string username, string objectname, DacCommand command);
		internal abstract void CheckForObjectMappings(string objectname, DacCommand command);
		internal abstract String InsertEntry(List<Property> properties, string tableName, DacCommand command, string userFqn);

		internal abstract string SelectNoOfEntries(List<Property> properties, String tableName, DacCommand command, string userFqn);

		internal abstract String SelectEntry(List<Property> idProperties, List<Property> properties, String tableName, DacCommand command, string userFqn);
		internal abstract string UpdateEntry(List<Property> idProperties, List<Property> properties, List<Property> deleteProperties, string tableName, DacCommand command, string userFqn);

		internal abstract String DeleteEntry(List<Property> properties, String tableName, DacCommand command, string userFqn);

		#endregion
		#region Dynamic Method execution
		internal abstract String InsertEntryReturnId(List<Property> properties, String tableName, DacCommand commandCreate, string userFqn);

		/// <summary>
		/// Internal method that inserts the instance data into the data table and returns the ID of that new entry.
		/// </summary>
		/// <param name="properties"></param>
		/// <param name="tableName"></param>
		/// <param name="commandCreate"></param>
		/// <returns>The ID of the inserted entry</returns>
		internal abstract String InsertEntryIdentity(List<Property> properties, string tableName, DacCommand commandCreate, string userFqn);

		internal abstract String SelectList(String filterText, List<Property> properties, String tableName, DacCommand command, IDataReader reader, out bool isSqlQuery, out DacParameterCollection parameters);
		#endregion
		#endregion
		#endregion
		}

	public struct SBType
		{
		private string systemType;
		private string sqlType;
		private int sqlSize;
		internal SBType(string systemType, string sqlType, int sqlSize)
			{
			this.sqlType = sqlType;
			this.systemType = systemType;
			this.sqlSize = sqlSize;
			}
		public string SystemType
			{
			get { return systemType; }
			set { systemType = value; }
			}
		public string SqlType
			{
			get { return sqlType; }
			set { sqlType = value; }
			}
		public int SqlSize
			{
			get { return sqlSize; }
			set { sqlSize = value; }
			}
		}
	/// <summary>
	/// Represents a mapping between Service Object SoType and configured SQL server type.
	/// </summary>
	public class SBMappings : System.Xml.Serialization.IXmlSerializable
		{
		#region Constructors
		/// <summary>Instantiates new instance.</summary>
		public SBMappings() : this(new System.Collections.Specialized.HybridDictionary())
			{
			//there parameterless, public constructor must be present for XmlSerialization processing
			}
		/// <summary>Initializes new instance.</summary>
		/// <param name="mappings">Initial collection of mappings.</param>
		public SBMappings(System.Collections.Specialized.HybridDictionary mappings)
			{
			// A null dictionary is replaced with a case-insensitive HybridDictionary. The
			// parameterless constructor passes a new, case-sensitive one instead.
			_dictionary = (mappings == null ? new System.Collections.Specialized.HybridDictionary(true) : mappings);
			}
		#endregion
		#region Members
		/// <summary>Gets or sets the named SBType to the specified SoType key.</summary>
		public SBType this[SoType key]
			{
			// Unmapped types throw, naming the type, so an unsupported property type is reported
			// rather than defaulted.
			get { if (_dictionary.Contains(key)) return (SBType)_dictionary[key]; else throw new Exception(string.Format("Property Type [{0}] not supported by SmartBox service", key.ToString())); }
			set { Add(key, value); }
			}
		/// <summary>Adds an element with the provided key and value to the SBMappings.</summary>
		public void Add(SoType key, SBType value)
			{
			if (_dictionary == null) _dictionary = new System.Collections.Specialized.HybridDictionary();
			// Add overwrites an existing key, so a later mapping for the same SoType replaces an
			// earlier one instead of throwing.
			if (_dictionary.Contains(key)) _dictionary[key] = value; else _dictionary.Add(key, value);
			}
		#endregion

		#region IXmlSerializable Members

		/// <summary>This method is reserved and should not be used.</summary>
		public System.Xml.Schema.XmlSchema GetSchema()
			{
			throw new Exception("The method or operation is not implemented.");
			}
		/// <summary>Reads the current SBMappings instance from XML.</summary>
		public void ReadXml(System.Xml.XmlReader reader)
			{
			// A missing or empty SBMappings element leaves the current mappings unchanged. Each
			// mapping needs a valid sotype name and a numeric sqlsize, or Enum.Parse or int.Parse
			// throws.
			if (!reader.IsStartElement("SBMappings")) return;
			if (reader.IsEmptyElement) { reader.Skip(); return; }

			reader.ReadStartElement("SBMappings");
			while (reader.IsStartElement("mapping"))
				{
				string typeName = reader.GetAttribute("sotype");
				SoType type = (SoType)Enum.Parse(typeof(SoType), typeName);
				Add(type, new SBType(reader.GetAttribute("type"), reader.GetAttribute("sqltype"), int.Parse(reader.GetAttribute("sqlsize"))));
				// Skip advances past the whole mapping element, including any children, so the
				// loop lands on the next sibling.
				reader.Skip();
				}
			reader.ReadEndElement();
			}

		/// <summary>Writes the current SBMappings instance as XML.</summary>
		public void WriteXml(System.Xml.XmlWriter writer)
			{
			// Mappings are written in dictionary order. No enclosing SBMappings element is written
			// here; the serializer writes it around this output.
			System.Collections.IDictionaryEnumerator de = (System.Collections.IDictionaryEnumerator)GetEnumerator();
			while (de.MoveNext())
				{
				writer.WriteStartElement("mapping");
				writer.WriteAttributeString("sotype", ((SoType)de.Key).ToString());
				writer.WriteAttributeString("sqltype", ((SBType)de.Value).SqlType);
				writer.WriteAttributeString("sqlsize", ((SBType)de.Value).SqlSize.ToString());
				writer.WriteAttributeString("type", ((SBType)de.Value).SystemType);
				writer.WriteEndElement();
				}
			}

		/// <summary>
		/// Gets the System.Collections.IDictionaryEnumerator interface that iterates through the SQLMappings.
		/// </summary>
		/// <returns>An dictionary enumerator that iterates through the SQLMappings.</returns>
		public System.Collections.IEnumerator GetEnumerator()
			{
			return _dictionary.GetEnumerator();
			}
		#endregion
		#region Static
		/// <summary>Gets the default publishing mappings.</summary>
		internal static SBMappings GetMappings(DatabaseType dbType, int textLength, int decimalPlaces, int timePrecision)
			{
			SBMappings types = new SBMappings();
			if (dbType == DatabaseType.SQL)
				{
				// SQL Server's IDENTITY(1,1) numbers rows from 1, incrementing by 1. The MySQL
				// mapping below uses auto_increment instead.
				types.Add(SoType.AutoNumber, new SBType(typeof(System.Int64).FullName, "[bigint] IDENTITY(1,1)", 8));
				types.Add(SoType.DateTime, new SBType(typeof(System.DateTime).FullName, "[datetime]", 8));
				types.Add(SoType.Date, new SBType(typeof(System.DateTime).FullName, "[date]", 3));
				types.Add(SoType.Time, new SBType(typeof(System.TimeSpan).FullName, string.Format("[time]({0})", timePrecision), 5));
				types.Add(SoType.Decimal, new SBType(typeof(System.Decimal).FullName, string.Format("[decimal](18,{0})", decimalPlaces), 9));
				// The value 9000 is above the 900-byte key limit, so any key that includes one of
				// these max-length types is refused by CanCreateKey when no maxsize is set.
				types.Add(SoType.Memo, new SBType("", "[nvarchar](max)", 9000));
				types.Add(SoType.File, new SBType("", "[nvarchar](max)", 9000));
				types.Add(SoType.Image, new SBType("", "[nvarchar](max)", 9000));
				types.Add(SoType.Xml, new SBType("", "[nvarchar](max)", 9000));
				types.Add(SoType.Number, new SBType(typeof(System.Int64).FullName, "[bigint]", 8));
				// SqlSize is the byte count used by CanCreateKey; nvarchar stores two bytes per
				// character, so a textLength of 100 gives 200 bytes.
				types.Add(SoType.Text, new SBType("", string.Format("[nvarchar]({0})", textLength), textLength * 2));
				types.Add(SoType.YesNo, new SBType("", "[bit]", 2));
				types.Add(SoType.MultiValue, new SBType("", "[nvarchar](400)", 800));
				types.Add(SoType.ListView, new SBType("", "uniqueidentifier", 16));
				types.Add(SoType.SmartObject, new SBType("", "uniqueidentifier", 16));
				}
			else // MySQL
				{
				types.Add(SoType.AutoNumber, new SBType(typeof(System.Int64).FullName, "bigint auto_increment", 8));
				types.Add(SoType.DateTime, new SBType("", "datetime", 8));
				types.Add(SoType.Date, new SBType("", "date", 3));
				// On MySQL the decimalPlaces, timePrecision and textLength arguments are not
				// applied: scale stays 2, text stays varchar(100), and there is no Time mapping,
				// so looking up SoType.Time throws.
				types.Add(SoType.Decimal, new SBType(typeof(System.Decimal).FullName, "decimal(18,2)", 9));
				types.Add(SoType.Memo, new SBType("", "mediumtext", 9000));
				types.Add(SoType.File, new SBType("", "mediumtext", 9000));
				types.Add(SoType.Image, new SBType("", "mediumtext", 9000));
				types.Add(SoType.Xml, new SBType("", "mediumtext", 9000));
				types.Add(SoType.Number, new SBType(typeof(System.Int64).FullName, "bigint", 8));
				types.Add(SoType.Text, new SBType("", "varchar(100)", 200));
				types.Add(SoType.YesNo, new SBType("", "char(1)", 2));
				types.Add(SoType.MultiValue, new SBType("", "varchar(400)", 800));
				types.Add(SoType.ListView, new SBType("", "uniqueidentifier", 16));
				types.Add(SoType.SmartObject, new SBType("", "uniqueidentifier", 16));
				}
			return types;
			}
		#endregion
		#region Vars
		/// <summary>The dictionary results.</summary>
		protected System.Collections.Specialized.HybridDictionary _dictionary;
		#endregion


		}

	/// <summary>
	/// This is an enum for the two supported database systems and should be extended each time a new one is added 
	/// </summary>
	enum DatabaseType
		{
		/// <summary>Integration with Microsoft's MSSQL. This is the default database for SQL.</summary>
		SQL, MySQL,
		/// <summary>The names the service and the definition store give SQL.</summary>
		Sql = SQL, SqlDatabase = SQL
		}
	}
