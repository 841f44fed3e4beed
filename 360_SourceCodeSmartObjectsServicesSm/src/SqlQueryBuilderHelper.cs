/*
 * Builds the T-SQL text and stored-procedure calls that keep object definitions and the rows of
 * their backing tables in SQL Server, either by filling a caller-supplied DacCommand or by
 * returning script text. The definition-store methods only set a procedure name and parameters on
 * the command. The table methods turn each property's metadata (uniqueid, unique, indexed,
 * maxsize, encrypted and so on) into column types, keys and indexes through ConvertToType and
 * QuoteName. The row methods put a session header first, add one command parameter per value and
 * route encrypted columns through CheckEncryption and CheckDecryption, wrapping the statement in
 * OPEN SYMMETRIC KEY and CLOSE SYMMETRIC KEY whenever either is used. Parameters from values,
 * WHERE clauses, filters and security rows all accumulate on the one command passed in while a
 * statement is built.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using System.Xml;
using System.Xml.XPath;
using System.Data.SqlClient;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;
using SourceCode.SmartObjects.Services.SmartBox.Properties;
using SourceCode.Data.DacClient;
using TA = SourceCode.SmartObjects.Services.ServiceSDK.Types;
using SourceCode.SmartObjects.Interfaces;

namespace SourceCode.SmartObjects.Services.SmartBox
{
    internal class SqlQueryBuilderHelper : QueryBuilderHelper
    {
        private const string DataAdminsFqn = "Data Administrators";

        private const bool AddRowSecurityHeader = true;

        /// <summary>
        /// Schema that QuoteName prepends when asked to and the name has none; CreateTable and the
        /// index builders rely on it, and CreateSmartBoxXmlRow records it with each definition.
        /// </summary>
        internal const string SmartBoxSchema = "SmartBoxData";

        /// <summary>
        /// Names of the database symmetric key and certificate used to open and close the key
        /// around any statement that encrypts or decrypts. SelectList spells the same names in its
        /// own literal, so both places must change together.
        /// </summary>
        const string key = "SCSSOKey";
        const string certificate = "SCHostServerCert";

        internal SqlQueryBuilderHelper(bool differentSQLServer)
            : base(differentSQLServer)
        { }

        internal SqlQueryBuilderHelper(SBMappings typeDoc, bool differentSQLServer)
            : base(typeDoc, differentSQLServer)
        { }

        /// <summary>
        /// Each definition-store method below only configures the caller's command with a procedure
        /// name and parameters; executing it and reading the result are left to the caller.
        /// </summary>
        internal override void GetSmartBoxObjectTableName(string name, DacCommand command)
        {
            command.CommandText = "[Smartbox].[GetSmartboxObjectTableName]";
            command.Parameters.AddWithValue("@ObjectName", name);
            command.CommandType = CommandType.StoredProcedure;
        }

        internal override void GetSmartBoxObjectXml(string name, DacCommand command)
        {
            command.CommandText = "[Smartbox].[GetSmartboxObjectXml]";
            command.Parameters.AddWithValue("@ObjectName", name);
            command.CommandType = CommandType.StoredProcedure;
        }

        /// <summary>
        /// Same lookup as the name-based overload, keyed by the definition's GUID instead.
        /// </summary>
        internal override void GetSmartBoxObjectXml(Guid guid, DacCommand command)
        {
            command.CommandText = "[Smartbox].[GetSmartboxObjectXmlByGuid]";
            command.Parameters.AddWithValue("@SmartBoxObjectGUID", guid);
            command.CommandType = CommandType.StoredProcedure;
        }

        internal override void IsObjectLatestVersion(Guid objectGuid, DacCommand command)
        {
            command.CommandText = "[Smartbox].[IsLatestSmartboxObjectVersion]";
            command.Parameters.AddWithValue("@SmartBoxObjectGUID", objectGuid);
            command.CommandType = CommandType.StoredProcedure;
        }

        /// <summary>
        /// Stores the definition's full XML text (OuterXml) with its creation stamp, the backing
        /// table name, the fixed schema and the fixed owner. objectXml must not be null because
        /// OuterXml is read straight away.
        /// </summary>
        internal override void CreateSmartBoxXmlRow(Guid guid, XmlDocument objectXml, DateTime dateTime, string username, string tableName, DacCommand commandInsertRow)
        {
            commandInsertRow.CommandText = "[Smartbox].[CreateSmartBoxXmlRow]";
            commandInsertRow.Parameters.AddWithValue("@SmartBoxObjectGUID", guid);
            commandInsertRow.Parameters.AddWithValue("@SmartBoxObjectXML", objectXml.OuterXml);
            commandInsertRow.Parameters.AddWithValue("@CreatedDate", dateTime);
            commandInsertRow.Parameters.AddWithValue("@CreatedBy", username);
            commandInsertRow.Parameters.AddWithValue("@TableName", tableName);
            commandInsertRow.Parameters.AddWithValue("@SchemaName", SmartBoxSchema);
            commandInsertRow.Parameters.AddWithValue("@OwnerFqn", DataAdminsFqn);
            commandInsertRow.CommandType = CommandType.StoredProcedure;
        }

        internal override void UpdateSmartBoxXmlRow(DacCommand updateCommand, Guid svcObjectGuid, string objectXml, string username)
        {
            // The modification time is taken from the local DateTime.Now when the command is
            // built, not when it runs.
            updateCommand.Parameters.AddWithValue("@SmartBoxObjectGUID", svcObjectGuid);
            updateCommand.Parameters.AddWithValue("@SmartBoxObjectXML", objectXml);
            updateCommand.Parameters.AddWithValue("@ModifiedDate", DateTime.Now);
            updateCommand.Parameters.AddWithValue("@ModifiedBy", username);
            updateCommand.Parameters.AddWithValue("@OwnerFqn", DataAdminsFqn);
            updateCommand.CommandText = "[Smartbox].[UpdateSmartBoxXmlRow]";
            updateCommand.CommandType = CommandType.StoredProcedure;
        }

        internal override void SetOlderVersionSmartBoxXmlRow(Guid oldObjectGuid, string username, DacCommand command)
        {
            // Marks an earlier definition row as not the latest by passing "N" for @latestVersion,
            // with the local time and user as the modification stamp.
            command.Parameters.AddWithValue("@smartBoxObjectGUID", oldObjectGuid);
            command.Parameters.AddWithValue("@latestVersion", "N");
            command.Parameters.AddWithValue("@ModifiedDate", DateTime.Now);
            command.Parameters.AddWithValue("@ModifiedBy", username);
            command.CommandText = "[Smartbox].[SetOlderVersionSmartBoxXmlRow]";
            command.CommandType = CommandType.StoredProcedure;
        }

        internal override void DeleteSmartBoxObjectXml(string objectName, string username, DacCommand command)
        {
            command.CommandText = "[Smartbox].[DeleteSmartBoxXml]";
            command.Parameters.AddWithValue("@ObjectName", objectName);
            command.Parameters.AddWithValue("@UserFqn", username);
            command.CommandType = CommandType.StoredProcedure;
        }

        /// <summary>
        /// Delegates with a start number and increment of zero.
        /// </summary>
        internal override string CreateTable(SourceCode.SmartObjects.Services.ServiceSDK.Objects.ServiceObject svcObj, string tableName)
        {
            return CreateTable(svcObj, tableName, 0, 0);
        }

        /// <summary>
        /// Builds the script in one pass over the properties: each column line is written at once
        /// while key, unique and index names are collected, then the key clause, closing bracket
        /// and index statements follow. For Id (Guid, uniqueid) and Code (Text, unique, indexed)
        /// the result has two NOT NULL columns, a primary key on [Id], one UNIQUE index on Code and
        /// no plain index on Code, because the unique one already covers it.
        /// </summary>
        internal override string CreateTable(SourceCode.SmartObjects.Services.ServiceSDK.Objects.ServiceObject svcObj, string tableName, int startNumber, int increment)
        {
            StringBuilder scriptBuilder = new StringBuilder();
            string serviceObject = svcObj.Name;
            // Without an explicit schema the table goes into SmartBoxData, so "Orders" becomes
            // "[SmartBoxData].[Orders]".
            string tableNameQuoted = QuoteName(tableName, true);
            SourceCode.SmartObjects.Services.ServiceSDK.Objects.Properties properties = svcObj.Properties;

            scriptBuilder.AppendLine("CREATE TABLE " + tableNameQuoted + " (");

            List<string> uniqueidarr = new List<string>();
            List<string> uniquearr = new List<string>();
            List<string> indexedarr = new List<string>();

            foreach (Property property in properties)
            {
                // Columns are written in property order, and the key columns keep that order too.
                scriptBuilder.Append(QuoteName(property.Name, false) + " ");

                #region create unique and indexes properties

                // A missing "unique" entry leaves the property out of the unique list; a present
                // one must parse as a Boolean or bool.Parse throws.
                if (property.MetaData.ServiceProperties["unique"] != null)
                {
                    //handle unique
                    if (bool.Parse(property.MetaData.ServiceProperties["unique"].ToString()).Equals(true))
                    {
                        uniquearr.Add(property.Name);
                    }
                }

                if (property.MetaData.ServiceProperties["indexed"] != null)
                {
                    //handle index
                    if (bool.Parse(property.MetaData.ServiceProperties["indexed"].ToString()).Equals(true))
                    {
                        indexedarr.Add(property.Name);
                    }
                }

                // Unlike unique and indexed, uniqueid is read with no presence check, so every
                // property must carry a uniqueid entry that parses as a Boolean; the names
                // gathered here become the primary key columns.
                if (bool.Parse(property.MetaData.ServiceProperties["uniqueid"].ToString()).Equals(true))
                {
                    //handle UniqueID
                    uniqueidarr.Add(property.Name);
                }

                #endregion

                // Size settings start at -1, which ConvertToType treats as keeping the size from
                // the type mapping; constantSize false keeps the variable-length type.
                bool uniqueid = false;
                bool constantSize = false;
                int maxSize = -1;
                int decimalPlaces = -1;
                int timePrecision = -1;

                if (property.MetaData.ServiceProperties["constantsize"] != null)
                {
                    constantSize = bool.Parse(property.MetaData.ServiceProperties["constantsize"].ToString());
                }

                if (property.MetaData.ServiceProperties["maxsize"] != null)
                {
                    maxSize = int.Parse(property.MetaData.ServiceProperties["maxsize"].ToString());
                }

                if (property.MetaData.ServiceProperties["decimalplaces"] != null)
                {
                    decimalPlaces = int.Parse(property.MetaData.ServiceProperties["decimalplaces"].ToString());
                }

                if (property.MetaData.ServiceProperties["timeprecision"] != null)
                {
                    timePrecision = int.Parse(property.MetaData.ServiceProperties["timeprecision"].ToString());
                }

                // Encrypted columns take the storage type chosen for encryption, so an encrypted
                // Number becomes varbinary(max) instead of its mapped numeric type.
                if (property.MetaData.ServiceProperties["encrypted"] != null
                    && bool.Parse(property.MetaData.ServiceProperties["encrypted"].ToString()).Equals(true))
                {
                    scriptBuilder.Append(ConvertToType(property.SoType, constantSize, maxSize, decimalPlaces, timePrecision, true) + " ");
                }
                else
                {
                    scriptBuilder.Append(ConvertToType(property.SoType, constantSize, maxSize, decimalPlaces, timePrecision) + " ");
                }

                if (property.MetaData.ServiceProperties["uniqueid"] != null)
                {
                    uniqueid = bool.Parse(property.MetaData.ServiceProperties["uniqueid"].ToString());
                }

                //If property type is guid setting this to NOT NULL
                if (property.SoType == TA.SoType.Guid)
                {
                    uniqueid = true;
                }

                // Unique columns are made NOT NULL as well, so a column is NOT NULL when it is a
                // uniqueid, a Guid or unique, and NULL otherwise.
                if (property.MetaData.ServiceProperties["unique"] != null)
                {
                    if (bool.Parse(property.MetaData.ServiceProperties["unique"].ToString()).Equals(true))
                    {
                        uniqueid = true;
                    }
                }

                if (uniqueid || property.SoType.Equals(TA.SoType.Guid))
                {
                    scriptBuilder.Append("NOT NULL");
                }
                else
                {
                    scriptBuilder.Append("NULL");
                }

                // Every column line ends with a comma, the last one included, because the
                // CONSTRAINT clause always follows it.
                scriptBuilder.AppendLine(",");
            }

            // Stops before any key text is written when CanCreateKey rejects the collected key
            // columns, raising the localized ErrorToBigKey message.
            if (!CanCreateKey(uniqueidarr, properties))
            {
                throw new Exception(SmartBoxResources.ResourceManager.GetString("ErrorToBigKey"));
            }
            // The constraint is named from the object name, not the table name: object "Order"
            // gives "PK_Order" before the formatter adjusts it.
            string constraintName = Formatter.EnsureValidSqlNamedObject("PK_" + serviceObject);
            scriptBuilder.AppendLine("CONSTRAINT " + QuoteName(constraintName, false) + " PRIMARY KEY CLUSTERED (");

            // The separating comma goes at the start of the next key column's line, so two keys
            // give "[A] ASC", a newline, then ",[B] ASC"; the last column gets none.
            for (int i = 0; i < uniqueidarr.Count; i++)
            {
                scriptBuilder.AppendLine(QuoteName(uniqueidarr[i], false) + " ASC");

                if (i != uniqueidarr.Count - 1)
                {
                    scriptBuilder.Append(",");
                }
            }

            // The first ")" closes the key column list, and the final ");" closes CREATE TABLE.
            scriptBuilder.AppendLine(") WITH (IGNORE_DUP_KEY = OFF)");
            scriptBuilder.Append(");");


            //just remove the uniqueid to create a index if uniqueid count is one and contains is same 
            //since we already created a pk ( Primary Key with uniqueness ) for it
            if (uniqueidarr.Count == 1 && uniquearr.Count > 0 && uniquearr.Contains(uniqueidarr[0]))
            {
                uniquearr.Remove(uniqueidarr[0]);
            }

            //Verify if the properties in the indexed arr is included in the unique arr and if so then don't create the same index.
            //Remove the arr from the indexed arr since we already create the index for it.
            //It seems that SCF does not verify and correct such duplication.
            for (int i = 0; i < indexedarr.Count; i++)
            {
                string prop = indexedarr[i];
                if (uniquearr.Contains(prop))
                {
                    // Removing at i and stepping i back rechecks the element that shifted into
                    // slot i; without the decrement that element would be skipped.
                    indexedarr.RemoveAt(i);
                    --i;
                }
            }

            // The index statements follow CREATE TABLE in the same script with no existence guard,
            // because the table is new; unique indexes come first, then plain ones.
            for (int i = 0; i < uniquearr.Count; i++)
            {
                string uniqueName = uniquearr[i];
                AppendCreateIndexSql(scriptBuilder, tableName, uniqueName, true, createTable: true);
            }

            for (int i = 0; i < indexedarr.Count; i++)
            {
                string indexName = indexedarr[i];
                AppendCreateIndexSql(scriptBuilder, tableName, indexName, false, createTable: true);
            }

            return scriptBuilder.ToString();
        }

        // For creating indexes
        private void AppendCreateIndexSql(StringBuilder scriptBuilder, string tableName, string propertyName, bool unique, bool createTable)
        {
            // Index names come from the schema-qualified table: "Orders" quotes to
            // "[SmartBoxData].[Orders]", the brackets are dropped and the dot becomes an
            // underscore, so property Status gives "IX_SmartBoxData_Orders_Status" before
            // formatting.
            tableName = QuoteName(tableName, true);
            string trimmedTableName = tableName.Replace("]", string.Empty).Replace("[", string.Empty).Replace(".", "_");

            string indexName = Formatter.EnsureValidSqlNamedObject("IX_" + trimmedTableName + "_" + propertyName);

            scriptBuilder.AppendLine();

            // When altering an existing table the index may already be there, so the statement is
            // guarded by a name lookup in sys.indexes. The name sits inside an N'' literal, so its
            // single quotes are doubled.
            if (!createTable)
            {
                scriptBuilder.AppendFormat("IF NOT EXISTS (SELECT name FROM sys.indexes WHERE name = N'{0}')", indexName.Replace("'", "''"));
                scriptBuilder.AppendLine();
            }

            scriptBuilder.Append("CREATE ");

            if (unique)
            {
                scriptBuilder.Append("UNIQUE ");
            }
            // Every index built here is nonclustered and covers exactly one column; the clustered
            // index is the primary key that CreateTable declares.
            scriptBuilder.Append("NONCLUSTERED INDEX ");
            scriptBuilder.Append(QuoteName(indexName, false));
            scriptBuilder.AppendLine();
            scriptBuilder.Append("ON ").Append(tableName).Append(" (").Append(QuoteName(propertyName, false)).Append(");");
        }

        /// <summary>
        /// Produces an alteration script in a fixed order: add or retype new columns, retype
        /// changed columns, drop indexes for properties that lost uniqueness or indexing, then
        /// create newly requested indexes. IndexedToRemove and IndexedToAdd are enumerated with no
        /// null check, so they must be lists, while NewProperties, ChangedProperties and
        /// UniqueToRemove may be null.
        /// </summary>
        internal override string UpdateTable(UpdateInfo updateInfo)
        {
            StringBuilder scriptBuilder = new StringBuilder();
            // The ALTER statements use the schema-qualified name, while the index helpers get the
            // raw TableName and quote it themselves.
            string tableName = QuoteName(updateInfo.TableName, true);
            string objectName = updateInfo.ObjectName;
            SourceCode.SmartObjects.Services.ServiceSDK.Objects.Properties addToProperties = updateInfo.NewProperties;
            SourceCode.SmartObjects.Services.ServiceSDK.Objects.Properties editProperties = updateInfo.ChangedProperties;
            List<string> uniqueToRemove = updateInfo.UniqueToRemove;
            List<string> indexedToRemove = updateInfo.IndexedToRemove;
            List<string> indexedToAdd = updateInfo.IndexedToAdd;

            if (addToProperties != null)
            {
                foreach (Property property in addToProperties)
                {
                    string section = GetTableColumnSectionForProperty(property);

                    // The add is guarded by COLUMNPROPERTY, so a column that already exists, for
                    // example on a rerun, is changed to the new type with ALTER COLUMN instead of
                    // failing as a duplicate. New columns are always added as NULL because
                    // existing rows have no value for them.
                    scriptBuilder.AppendLine("IF COLUMNPROPERTY(OBJECT_ID('" + tableName + "'),'" + property.Name.Replace("'", "''") + "','ColumnId') IS NULL");
                    scriptBuilder.AppendLine("BEGIN");
                    scriptBuilder.Append("\t");
                    scriptBuilder.Append("ALTER TABLE " + tableName);
                    scriptBuilder.Append(" ADD ");
                    scriptBuilder.Append(section);
                    scriptBuilder.Append(" NULL");
                    scriptBuilder.AppendLine(";");
                    scriptBuilder.AppendLine("END");
                    scriptBuilder.AppendLine("ELSE");
                    scriptBuilder.AppendLine("BEGIN");
                    scriptBuilder.Append("\t");
                    scriptBuilder.Append("ALTER TABLE " + tableName);
                    scriptBuilder.Append(" ALTER COLUMN ");
                    scriptBuilder.Append(section);
                    scriptBuilder.AppendLine(";");
                    scriptBuilder.AppendLine("END");
                }
            }

            if (editProperties != null)
            {
                // Changed columns are retyped with the same column section; unlike the new-column
                // branch there is no NULL suffix and no existence guard, so each of these columns
                // must already exist.
                foreach (Property property in editProperties)
                {
                    scriptBuilder.Append("ALTER TABLE " + tableName);
                    scriptBuilder.Append(" ALTER COLUMN ");
                    scriptBuilder.Append(GetTableColumnSectionForProperty(property));
                    scriptBuilder.Append(";");
                }
            }

            if (uniqueToRemove != null)
            {
                // Both name forms are dropped for a property losing uniqueness,
                // "Index_<object>_<property>" and "IX_<table>_<property>"; each drop is guarded by
                // IF EXISTS, so a missing index is skipped.
                foreach (string propertyName in uniqueToRemove)
                {
                    AppendDropIndexSql(scriptBuilder, updateInfo.TableName, propertyName, objectName);
                    AppendDropIndexSql(scriptBuilder, updateInfo.TableName, propertyName);
                }
            }

            foreach (string propertyName in indexedToRemove)
            {
                AppendDropIndexSql(scriptBuilder, updateInfo.TableName, propertyName);
            }

            foreach (string propertyName in indexedToAdd)
            {
                AppendCreateIndexSql(scriptBuilder, updateInfo.TableName, propertyName, false, createTable: false);
            }

            return scriptBuilder.ToString();
        }

        // For dropping indexes
        private void AppendDropIndexSql(StringBuilder scriptBuilder, string tableName, string propertyName, string objectName = null)
        {
            // The index name comes from tableName exactly as passed, without adding a schema
            // first: "Orders" yields "IX_Orders_Status", while "[SmartBoxData].[Orders]" yields
            // "IX_SmartBoxData_Orders_Status".
            string trimmedTableName = tableName.Replace("]", string.Empty).Replace("[", string.Empty).Replace(".", "_");

            string indexName = null;
            if (string.IsNullOrEmpty(objectName))
            {
                indexName = Formatter.EnsureValidSqlNamedObject("IX_" + trimmedTableName + "_" + propertyName);
            }
            else
            {
                indexName = Formatter.EnsureValidSqlNamedObject("Index_" + objectName + "_" + propertyName);
            }

            scriptBuilder.AppendLine();
            scriptBuilder.AppendFormat("IF EXISTS (SELECT name FROM sys.indexes WHERE name = N'{0}')", indexName.Replace("'", "''"));
            scriptBuilder.AppendLine();
            // The DROP INDEX targets the table quoted with the default schema added when the name
            // has none.
            scriptBuilder.Append("DROP INDEX " + QuoteName(indexName, false) + " ON " + QuoteName(tableName, true) + ";");
        }

        /// <summary>
        /// Returns the quoted column name and its SQL type with a trailing space and no
        /// nullability, so UpdateTable decides whether NULL follows. The size and encryption
        /// handling matches the column text that CreateTable writes.
        /// </summary>
        private string GetTableColumnSectionForProperty(Property property)
        {
            StringBuilder scriptBuilder = new StringBuilder();
            scriptBuilder.Append(QuoteName(property.Name, false) + " ");

            bool constantSize = false;
            int maxSize = -1;
            int decimalPlaces = -1;
            int timePrecision = -1;

            if (property.MetaData.ServiceProperties["constantsize"] != null)
            {
                constantSize = bool.Parse(property.MetaData.ServiceProperties["constantsize"].ToString());
            }

            if (property.MetaData.ServiceProperties["maxsize"] != null)
            {
                maxSize = int.Parse(property.MetaData.ServiceProperties["maxsize"].ToString());
            }

            if (property.MetaData.ServiceProperties["decimalplaces"] != null)
            {
                decimalPlaces = int.Parse(property.MetaData.ServiceProperties["decimalplaces"].ToString());
            }

            if (property.MetaData.ServiceProperties["timeprecision"] != null)
            {
                timePrecision = int.Parse(property.MetaData.ServiceProperties["timeprecision"].ToString());
            }

            if (property.MetaData.ServiceProperties["encrypted"] != null
                && bool.Parse(property.MetaData.ServiceProperties["encrypted"].ToString()).Equals(true))
            {
                scriptBuilder.Append(ConvertToType(property.SoType, constantSize, maxSize, decimalPlaces, timePrecision, true) + " ");
            }
            else
            {
                scriptBuilder.Append(ConvertToType(property.SoType, constantSize, maxSize, decimalPlaces, timePrecision) + " ");
            }

            return scriptBuilder.ToString();
        }

        internal override string DropTable(string unQuotedTableName)
        {
            // Quotes without adding a schema, so a bare name resolves in the connection's default
            // schema, while a name already in "[schema].[table]" form keeps its schema.
            return "DROP TABLE " + QuoteName(unQuotedTableName, false);
        }

        internal override void InstanceDataExists(string tableName, DacCommand command)
        {
            // The row-count procedure receives the name already bracketed and schema-qualified,
            // for example "[SmartBoxData].[Orders]".
            tableName = QuoteName(tableName, true);
            command.CommandType = CommandType.StoredProcedure;
            command.CommandText = "[Utility].[GetRowCount]";
            command.Parameters.AddWithValue("@TableName", tableName);
        }

        internal override void GetSecurityUserMappings(string username, string objectname, DacCommand command)
        {
            command.Parameters.AddWithValue("@UserName", username);
            command.Parameters.AddWithValue("@ObjectSystemName", objectname);
            command.CommandText = "[Smartbox].[SelectUserDataSecurityMappingPerObject]";
            command.CommandType = CommandType.StoredProcedure;
        }

        /// <summary>
        /// Brackets a name for T-SQL, keeps a leading "[schema]." part and doubles any "]" inside
        /// the name. For example, "Orders" gives "[Orders]", or "[SmartBoxData].[Orders]" when
        /// addSmartBoxSchema is true; "[dbo].[Orders]" stays as it is; "a]b" becomes "[a]]b]".
        /// Null, empty or whitespace input comes back unchanged and unbracketed.
        /// </summary>
        public static string QuoteName(string identifier, bool addSmartBoxSchema = false)
        {
            if (String.IsNullOrWhiteSpace(identifier))
                return identifier;

            identifier = identifier.Trim();

            // If we have a fully qualified name with schema, make sure the schema 
            // is the first part of the name before the identifier and identifier is quoted.

            int tableIndex = identifier.IndexOf(']');
            int schemaTerminatorIndex = identifier.IndexOf("].");

            string schema = string.Empty;

            // Check if there is a schema name in our name
            if (identifier.StartsWith("[") && tableIndex > 0 && tableIndex == schemaTerminatorIndex)
            {
                schema = identifier.Substring(0, schemaTerminatorIndex + 2);
                identifier = identifier.Substring(schemaTerminatorIndex + 2);
            }

            if (addSmartBoxSchema && string.IsNullOrEmpty(schema))
            {
                schema = "[" + SqlQueryBuilderHelper.SmartBoxSchema + "].";
            }

            // An already bracketed name is unwrapped first so that it is not bracketed twice:
            // "[T]" becomes "T" and then "[T]" again.
            if (identifier.StartsWith("[") && identifier.EndsWith("]"))
            { 
                identifier = identifier.Substring(1, identifier.Length - 2);
            }

            return $"{schema}[{identifier.Replace("]", "]]")}]";
        }

        internal override void CheckForObjectMappings(String objectname, DacCommand command)
        {
            command.Parameters.AddWithValue("@SystemObjectName", objectname);
            command.CommandText = "[Smartbox].[CheckIfObjectHasMappings]";
            command.CommandType = CommandType.StoredProcedure;
        }

        /// <summary>
        /// Builds one INSERT after the session header, with one parameter per property that ends up
        /// with a non-null value, named "@" plus the property name. ValueBehaviour is applied to
        /// the property itself, so NULL and Empty overwrite Value on the caller's objects. When no
        /// property has a value, the row is created from defaults instead.
        /// </summary>
        internal override string InsertEntry(List<Property> properties, string tableName, DacCommand command, string userFqn)
        {
            tableName = QuoteName(tableName, false);

            StringBuilder columnBuilder = new StringBuilder();
            StringBuilder valueBuilder = new StringBuilder();
            int counter = 0;
            bool useDefault = true;
            bool requiresEncryption = false;
            string defaultElementName = String.Empty;
            StringBuilder queryString = new StringBuilder();

            if (String.IsNullOrEmpty(userFqn))
            {
                throw new ArgumentException(SmartBoxResources.ErrorUsernameNullOrEmpty, "userFqn");
            }

            ServiceObjectInstanceStore.PrependSessionHeader(queryString, command, userFqn);

            foreach (Property property in properties)
            {
                counter++;

                // When several properties have ExtendType "Default" the last one wins, and it is
                // used only when no property has a value.
                if (property.ExtendType == "Default")
                {
                    defaultElementName = property.Name;
                }

                switch (property.ValueBehaviour)
                {
                    case ValueBehaviour.Default:
                        break;
                    // Clearing Value leaves the column out of the INSERT, so the database default
                    // or NULL applies to it.
                    case ValueBehaviour.NULL:
                        property.Value = null;
                        break;
                    case ValueBehaviour.Ignore:
                        break;
                    case ValueBehaviour.Empty:
                        property.Value = string.Empty;
                        break;
                    default:
                        break;
                }

                if (property.Value != null)
                {
                    useDefault = false;

                    string propertyName = property.Name;

                    columnBuilder.AppendFormat(QuoteName(propertyName, false));
                    // The parameter value is converted to the mapped system type where possible
                    // and otherwise passed unchanged; CheckEncryption may wrap the parameter
                    // reference in ENCRYPTBYKEY.
                    command.Parameters.AddWithValue("@" + propertyName, GetValueAsMappingSystemType(property));
                    valueBuilder.Append(CheckEncryption("@" + propertyName, property, ref requiresEncryption));

                    // The separator depends on position, not on whether later properties have
                    // values, so a trailing ", " can remain; the trimming below removes it.
                    if (properties.Count > counter)
                    {
                        columnBuilder.Append(", ");
                        valueBuilder.Append(", ");
                    }
                }
            }

            if (!useDefault)
            {
                // Trims a trailing separator: for A with a value and B without, the columns read
                // "[A], ", the last "]" is at 2, ", " is found at 3, and removing Length - 3 - 1 =
                // 1 character leaves "[A] ". The values are trimmed the same way, searching from
                // their last "@".
                int charIndex = columnBuilder.IndexOf(", ", columnBuilder.LastIndexOf(']'));

                if (charIndex > -1)
                {
                    columnBuilder.Remove(charIndex, (columnBuilder.Length - charIndex) - 1);
                }

                charIndex = valueBuilder.IndexOf(", ", valueBuilder.LastIndexOf('@'));

                if (charIndex > -1)
                {
                    valueBuilder.Remove(charIndex, (valueBuilder.Length - charIndex) - 1);
                }

                queryString.AppendFormat("INSERT INTO {0} ({1}) VALUES ({2})", tableName, columnBuilder, valueBuilder);

                // The key statements wrap the whole query, so the returned text starts with OPEN
                // SYMMETRIC KEY and the session header comes right after it.
                if (requiresEncryption)
                {
                    return String.Format("OPEN SYMMETRIC KEY {0} DECRYPTION BY CERTIFICATE {1}; {2}; CLOSE SYMMETRIC KEY {0};", key, certificate, queryString.ToString());
                }

                return queryString.ToString();
            }

            // With nothing to insert, the row uses DEFAULT VALUES when no property is marked
            // Default; otherwise NULL goes into that one column, for example "INSERT INTO [Orders]
            // ([Note]) VALUES (NULL)".
            if (String.IsNullOrEmpty(defaultElementName))
            {
                queryString.Append(String.Format("INSERT INTO {0} DEFAULT VALUES", tableName));
            }
            else
            {
                queryString.AppendFormat("INSERT INTO {0} ({1}) VALUES (NULL)", tableName, QuoteName(defaultElementName, false));
            }

            return queryString.ToString();
        }

        private string CheckListDecryption(string filter, ref bool requiresDecryption, List<Property> properties)
        {
            for (int startIndex = filter.IndexOf("["); startIndex > -1; startIndex = filter.IndexOf("[", startIndex + 1))
            {
                int endIndex = filter.IndexOf("]", startIndex);
                string name = filter.Substring(startIndex + 1, endIndex - startIndex - 1);
                string oldFilter = filter.Substring(startIndex, endIndex - startIndex + 1);

                Property property = null;
                for (int index = 0; index < properties.Count; index++)
                {
                    if (properties[index].Name == name)
                    {
                        property = properties[index];
                        break;
                    }
                }

                if (property != null)
                {
                    string newFilter = CheckDecryption(property, ref requiresDecryption, false);
                    // Advancing by the replacement's length before the next search moves the scan
                    // past the inserted expression, so the "[Salary]" inside the CAST is not
                    // matched again.
                    startIndex = startIndex + newFilter.Length;

                    if (newFilter != oldFilter)
                    {
                        filter = filter.Replace(oldFilter, newFilter);
                    }
                }
            }

            return filter;
        }

        private string CheckEncryption(string parameterName, Property property, ref bool requiresEncryption)
        {
            if (property.MetaData.ServiceProperties["encrypted"] != null && String.Compare(property.MetaData.ServiceProperties["encrypted"].ToString(), "true", true) == 0)
            {
                requiresEncryption = true;

                string typeString = "varbinary";

                if (property.SoType == TA.SoType.Text)
                {
                    bool constantSize = false;
                    int maxSize = -1;
                    if (property.MetaData.ServiceProperties["constantsize"] != null)
                    {
                        constantSize = bool.Parse(property.MetaData.ServiceProperties["constantsize"].ToString());
                    }

                    if (property.MetaData.ServiceProperties["maxsize"] != null)
                    {
                        maxSize = int.Parse(property.MetaData.ServiceProperties["maxsize"].ToString());
                    }

                    typeString = "nvarchar";

                    if (maxSize != -1)
                    {
                        typeString += "(" + maxSize + ")";
                    }

                    if (constantSize)
                    {
                        typeString = typeString.Replace("nvarchar", "nchar");
                    }
                }

                return string.Format("ENCRYPTBYKEY(KEY_GUID(N'{0}'), CONVERT({1}, {2}))", key, typeString, parameterName);
            }

            return parameterName;
        }

        /// <summary>
        /// For encrypted properties returns "CAST(DECRYPTBYKEY([Name]) as &lt;type&gt;)", with the
        /// type from the non-encryption mapping and the column's size settings, and sets
        /// requiresDecryption. withAs appends " as [Name]" so a SELECT list keeps the column's
        /// name. Unencrypted properties come back as the plain quoted name and leave the flag as it
        /// was.
        /// </summary>
        private string CheckDecryption(Property property, ref bool requiresDecryption, bool withAs)
        {
            if (property.MetaData.ServiceProperties["encrypted"] != null && String.Compare(property.MetaData.ServiceProperties["encrypted"].ToString(), "true", true) == 0)
            {
                requiresDecryption = true;
                bool constantSize = false;
                int maxSize = -1;
                int decimalPlaces = -1;
                int timePrecision = -1;
                if (property.MetaData.ServiceProperties["constantsize"] != null)
                {
                    constantSize = bool.Parse(property.MetaData.ServiceProperties["constantsize"].ToString());
                }

                if (property.MetaData.ServiceProperties["maxsize"] != null)
                {
                    maxSize = int.Parse(property.MetaData.ServiceProperties["maxsize"].ToString());
                }

                if (property.MetaData.ServiceProperties["decimalplaces"] != null)
                {
                    decimalPlaces = int.Parse(property.MetaData.ServiceProperties["decimalplaces"].ToString());
                }

                if (property.MetaData.ServiceProperties["timeprecision"] != null)
                {
                    timePrecision = int.Parse(property.MetaData.ServiceProperties["timeprecision"].ToString());
                }

                string newValue = "CAST(DECRYPTBYKEY(" + QuoteName(property.Name, false) + ") as " + ConvertToType(property.SoType, constantSize, maxSize, decimalPlaces, timePrecision) + ")";

                if (withAs)
                {
                    newValue = newValue + " as " + QuoteName(property.Name, false);
                }

                return newValue;

            }
            return QuoteName(property.Name, false);
        }

        /// <summary>
        /// Counts the rows that match the property values through WhereClause; with no values the
        /// WHERE part is empty and the whole table is counted.
        /// </summary>
        internal override string SelectNoOfEntries(List<Property> properties, string tableName, DacCommand command, string userFqn)
        {
            tableName = QuoteName(tableName, false);
            StringBuilder queryString = new StringBuilder();
            bool requiresDecryption = false;

            if (String.IsNullOrEmpty(userFqn))
            {
                throw new ArgumentException(SmartBoxResources.ErrorUsernameNullOrEmpty, "userFqn");
            }

            ServiceObjectInstanceStore.PrependSessionHeader(queryString, command, userFqn);
            queryString.Append("SELECT COUNT(1) FROM ");
            queryString.Append(tableName);
            queryString.Append(" ");
            queryString.Append(WhereClause(properties, command, false, ref requiresDecryption));

            if (requiresDecryption)
            {
                return "OPEN SYMMETRIC KEY " + SqlQueryBuilderHelper.key + " DECRYPTION BY CERTIFICATE " + SqlQueryBuilderHelper.certificate + ";" + queryString.ToString() + "; CLOSE SYMMETRIC KEY " + SqlQueryBuilderHelper.key + ";";
            }

            return queryString.ToString();
        }

        /// <summary>
        /// Selects the requested columns, decrypted and aliased where encrypted, or "*" when none
        /// are given, filtered by the values on idProperties. A "*" selection returns encrypted
        /// columns as stored, because no decryption expression is written for them.
        /// </summary>
        internal override string SelectEntry(List<Property> idProperties, List<Property> properties, string tableName, DacCommand command, string userFqn)
        {
            int counter = 0;
            bool requiresDecryption = false;
            tableName = QuoteName(tableName, false);
            StringBuilder queryString = new StringBuilder();

            if (string.IsNullOrEmpty(userFqn))
            {
                throw new ArgumentException(userFqn);
            }

            ServiceObjectInstanceStore.PrependSessionHeader(queryString, command, userFqn);

            queryString.Append("SELECT ");

            if (properties != null && properties.Count > 0)
            {
                foreach (Property property in properties)
                {
                    counter++;
                    queryString.Append(CheckDecryption(property, ref requiresDecryption, true));

                    if (properties.Count > counter)
                    {
                        queryString.Append(", ");
                    }
                }
            }
            else
            {
                queryString.Append("*");
            }

            queryString.Append(" FROM ");
            queryString.Append(tableName);
            queryString.Append(" ");
            queryString.Append(WhereClause(idProperties, command, false, ref requiresDecryption));

            if (requiresDecryption)
            {
                return String.Format("OPEN SYMMETRIC KEY {0} DECRYPTION BY CERTIFICATE {1}; {2}; CLOSE SYMMETRIC KEY {0};", key, certificate, queryString.ToString());
            }

            return queryString.ToString();
        }

        /// <summary>
        /// Appends SCOPE_IDENTITY so the batch also returns the identity value this insert
        /// generated in the same scope; when the insert is wrapped for encryption, the select runs
        /// after the key is closed.
        /// </summary>
        internal override string InsertEntryReturnId(List<Property> properties, string tableName, DacCommand commandCreate, string userFqn)
        {
            return InsertEntry(properties, tableName, commandCreate, userFqn) + "; SELECT Scope_Identity()";
        }

        /// <summary>
        /// Wraps the insert in IDENTITY_INSERT ON and OFF so that explicit values can be written to
        /// the identity column. Although userFqn defaults to null here, InsertEntry throws
        /// ArgumentException for a null or empty value, so callers must pass it.
        /// </summary>
        internal override string InsertEntryIdentity(List<Property> properties, string tableName, DacCommand commandCreate, string userFqn = null)
        {
            string quotedTableName = QuoteName(tableName, false);
            return "SET IDENTITY_INSERT " + quotedTableName + " ON; " +
                InsertEntry(properties, tableName, commandCreate, userFqn) +
                "; SET IDENTITY_INSERT " + quotedTableName + " OFF;";
        }

        /// <summary>
        /// Builds a SELECT of the given properties from three conditions: the filter text parsed by
        /// SmartBoxFilter, equality or LIKE tests for properties that carry values, and an optional
        /// row-security clause from the reader. With decryption the query comes back wrapped in the
        /// key statements, with isSqlExecute false and parameters null; otherwise isSqlExecute is
        /// true and parameters holds a copy of the command's parameters.
        /// </summary>
        internal override string SelectList(string filterText, List<Property> properties, string tableName, DacCommand command, IDataReader reader, out bool isSqlExecute, out DacParameterCollection parameters)
        {
            StringBuilder selectFieldsBuilder = new StringBuilder();
            int counter = 0;
            StringBuilder search = new StringBuilder();
            bool requiresDecryption = false;

            foreach (Property property in properties)
            {
                counter++;

                // A fresh 32-digit hex suffix per property keeps the "@value" parameter names
                // apart from each other and from any parameters the filter adds to the same
                // command.
                string suffix = Guid.NewGuid().ToString("N");

                selectFieldsBuilder.Append(CheckDecryption(property, ref requiresDecryption, true));

                if (properties.Count > counter)
                {
                    selectFieldsBuilder.Append(", ");
                }

                // A property takes part in the search when it has a non-empty value or its
                // behaviour is NULL; an empty value alone is never searched for.
                if ((property.Value != null && !string.IsNullOrEmpty(property.Value.ToString())) || property.ValueBehaviour == ValueBehaviour.NULL)
                {
                    string suppliedValue;
                    switch (property.ValueBehaviour)
                    {
                        case ValueBehaviour.NULL:
                            suppliedValue = null;
                            break;
                        case ValueBehaviour.Empty:
                            suppliedValue = string.Empty;
                            break;
                        default:
                            suppliedValue = property.Value.ToString();
                            break;
                    }

                    string likeValue = null;
                    switch (property.SoType)
                    {
                        // File, hyperlink and image values are searched as text holding tagged
                        // parts: a file named a.txt gives the pattern "%<name>a.txt</name>%". A
                        // part that is empty or the literal "scnull" adds nothing to the pattern.
                        case TA.SoType.File:
                            FileProperty fp = new FileProperty();
                            fp.Value = suppliedValue;

                            StringBuilder fileSb = new StringBuilder();

                            if (!String.IsNullOrEmpty(fp.FileName) && fp.FileName != "scnull")
                            {
                                fileSb.AppendFormat("%<name>{0}</name>%", fp.FileName);
                            }

                            if (!String.IsNullOrEmpty(fp.Content) && fp.Content != "scnull")
                            {
                                fileSb.AppendFormat("%<content>{0}</content>%", fp.Content);
                            }

                            likeValue = fileSb.ToString();
                            break;
                        case TA.SoType.Hyperlink:
                            HyperlinkProperty hp = new HyperlinkProperty();
                            hp.Value = suppliedValue;

                            StringBuilder sb = new StringBuilder();

                            if (!String.IsNullOrEmpty(hp.Link) && hp.Link != "scnull")
                            {
                                sb.AppendFormat("%<link>{0}</link>%", hp.Link);
                            }

                            if (!String.IsNullOrEmpty(hp.Display) && hp.Display != "scnull")
                            {
                                sb.AppendFormat("%<display>{0}</display>%", hp.Display);
                            }

                            likeValue = sb.ToString();
                            break;
                        case TA.SoType.Image:
                            ImageProperty ip = new ImageProperty();
                            ip.Value = suppliedValue;

                            StringBuilder isb = new StringBuilder();

                            if (!String.IsNullOrEmpty(ip.FileName) && ip.FileName != "scnull")
                            {
                                isb.AppendFormat("%<name>{0}</name>%", ip.FileName);
                            }

                            if (!String.IsNullOrEmpty(ip.Content) && ip.Content != "scnull")
                            {
                                isb.AppendFormat("%<content>{0}</content>%", ip.Content);
                            }

                            likeValue = isb.ToString();
                            break;
                        default:
                            likeValue = null;
                            break;
                    }

                    if (search.Length != 0)
                    {
                        search.Append(" and ");
                    }

                    // A LIKE pattern is used when one was built. Otherwise the test is equality
                    // against the column, decrypted where needed, or "is null" for NULL behaviour.
                    // A file, hyperlink or image whose parts are all empty or "scnull" falls
                    // through to equality on the raw value.
                    if (!String.IsNullOrEmpty(likeValue))
                    {
                        search.Append(String.Format("{0} Like @value{1}", QuoteName(property.Name, false), suffix));
                        command.Parameters.AddWithValue("@value" + suffix, likeValue);
                    }
                    else if (suppliedValue != null)
                    {
                        search.Append(String.Format("{0} = @value{1}", CheckDecryption(property, ref requiresDecryption, false), suffix));
                        command.Parameters.AddWithValue("@value" + suffix, suppliedValue);
                    }
                    else
                    {
                        search.Append(String.Format("{0} is null", QuoteName(property.Name, false), suffix));
                    }
                }
            }

            string whereClause = String.Empty;
            string securityWhereClause = String.Empty;

            // When a reader is given but yields no rows, the security clause is empty and no query
            // is built at all; the empty string is returned with isSqlExecute false.
            if (reader != null)
            {
                securityWhereClause = BuildSecurityWhereClause(reader, command);

                if (String.IsNullOrEmpty(securityWhereClause))
                {
                    isSqlExecute = false;
                    parameters = null;
                    return String.Empty;
                }
            }

            // Filter and search are joined with "and", and the security clause is ANDed around
            // them in brackets: "where (<filter> and <search>) and (<security>)". Without filter
            // text the security clause comes first and the search follows it.
            if (!String.IsNullOrEmpty(filterText))
            {
                SmartBoxFilter filter = new SmartBoxFilter(filterText);
                filter.Command = command;
                string filterString = filter.ToString();

                if (!string.IsNullOrEmpty(filterString) && search.Length > 0)
                {
                    filterString += " and ";
                }
                // Decryption runs on the filter text only, because the property search already
                // carries its decryption expressions.
                filterText = CheckListDecryption(filterString, ref requiresDecryption, properties) + " " + search.ToString();

                if (!String.IsNullOrEmpty(securityWhereClause))
                {
                    whereClause = "where (" + filterText + ") and (" + securityWhereClause + ")";
                }
                else
                {
                    whereClause = "where " + filterText;
                }
            }
            else if (!String.IsNullOrEmpty(securityWhereClause))
            {
                whereClause = "where " + securityWhereClause;
                if (!string.IsNullOrEmpty(search.ToString()))
                {
                    whereClause = whereClause + " and " + search.ToString();
                }
            }
            else if (!string.IsNullOrEmpty(search.ToString()))
            {
                whereClause = "where " + search.ToString();
            }

            // The table is qualified with the database from InitialCatalog, and with the server
            // from DataSource when DifferentSQLServer is set. A schema-qualified name then gives
            // "[srv].[Db].[SmartBoxData].[Orders]".
            SqlConnectionStringBuilder src = new SqlConnectionStringBuilder(command.Dac.ConnectionString);

            string serverName = string.Empty;

            if (DifferentSQLServer)
            {
                serverName = string.Format("[{0}].", src.DataSource);
            }

            string initial_catalog = src.InitialCatalog;

            string queryString = string.Format("SELECT {0}\r\nFROM {1}{2}.{3}\r\n{4}\r\n", selectFieldsBuilder.ToString(),
                                    serverName, QuoteName(initial_catalog, false), QuoteName(tableName, false), whereClause);

            if (requiresDecryption)
            {
                // This literal repeats the key and certificate that the class constants name; the
                // local variable called key hides the constant inside this block.
                string key = "OPEN SYMMETRIC KEY SCSSOKey DECRYPTION BY CERTIFICATE SCHostServerCert;\r\n";
                string keyClose = "CLOSE SYMMETRIC KEY SCSSOKey;";
                isSqlExecute = false;
                parameters = null;
                return key + queryString + keyClose;
            }

            // The parameters are copied into a new collection so the caller gets them with the
            // text, including those added by the filter, the search and the security clause.
            parameters = new DacParameterCollection();

            foreach (DacParameter parameter in command.Parameters)
            {
                parameters.Add(parameter);
            }

            isSqlExecute = true;
            return queryString;
        }

        protected override string BuildSecurityWhereClause(IDataReader reader, DacCommand command)
        {
            StringBuilder whereClause = new StringBuilder();

            // Each reader row supplies a column name (field 0) and an XML list of allowed ids
            // (field 1), shaped as <ids><id>..</id></ids>. The ids within one row are ORed
            // together, and the rows are ANDed together. For example, two rows give "([Dept] =
            // @secdata0 or [Dept] = @secdata1) and ([Region] = @secdata2)".
            int parameterIndex = 0;
            while (reader.Read())
            {
                string column = reader.GetString(0);

                if (whereClause.Length != 0)
                {
                    whereClause.Append(") and (");
                }
                else
                {
                    whereClause.Append("(");
                }

                // Field 1 is read with GetValue and ToString, so any column type that holds the
                // XML text works; text that is not well-formed XML makes LoadXml throw.
                string idString = reader.GetValue(1).ToString();

                XmlDocument document = new XmlDocument();
                // With XmlResolver cleared, LoadXml does not fetch any external DTD or entity that
                // the id list names.
                document.XmlResolver = null;
                document.LoadXml(idString);
                XPathNavigator root = document.CreateNavigator();

                int counter = 0;
                foreach (XPathNavigator element in root.Select("/ids/id"))
                {
                    if (counter != 0)
                    {
                        whereClause.Append(" or ");
                    }

                    whereClause.Append(QuoteName(column, false));
                    // Parameter numbering continues across reader rows.
                    whereClause.AppendLine(" = @secdata" + parameterIndex);
                    command.Parameters.AddWithValue("@secdata" + parameterIndex, element.Value);
                    parameterIndex++;
                    counter++;
                }
            }

            // Closes the bracket opened for the last row; with no rows the result stays empty, and
            // SelectList then returns an empty query.
            if (whereClause.Length != 0)
            {
                whereClause.AppendLine(")");
            }

            return whereClause.ToString();
        }

        /// <summary>
        /// Turns each property with a non-null value into "&lt;column&gt; = @&lt;name&gt;",
        /// decrypting the column where it is encrypted, and adds the value's string form as a
        /// parameter. Conditions are joined with AND. The result is an empty string when no
        /// property has a value, so callers append it after the table name unconditionally.
        /// </summary>
        protected override string WhereClause(List<Property> properties, DacCommand command, bool makeBrackets, ref bool requiresDecryption)
        {
            StringBuilder sb = new StringBuilder();

            int counter = 0;

            foreach (Property property in properties)
            {
                counter++;

                if ((property.Value != null))
                {
                    string propertyName = property.Name;

                    sb.Append(CheckDecryption(property, ref requiresDecryption, false) + " = @" + propertyName);
                    command.Parameters.AddWithValue("@" + propertyName, property.Value.ToString());

                    if (properties.Count > counter)
                    {
                        sb.Append(" AND ");
                    }
                }
            }

            string whereClause = string.Empty;

            if (sb.Length != 0)
            {
                if (makeBrackets)
                {
                    whereClause = "WHERE (" + sb.ToString() + ")";
                }
                else
                {
                    whereClause = "WHERE " + sb.ToString();
                }
            }

            return whereClause;
        }

        internal override string UpdateEntry(List<Property> idProperties, List<Property> properties, List<Property> deleteProperties, string tableName, DacCommand command, string userFqn)
        {
            tableName = QuoteName(tableName, false);
            StringBuilder queryString = new StringBuilder();

            if (string.IsNullOrEmpty(userFqn))
            {
                throw new ArgumentException(SmartBoxResources.ErrorUsernameNullOrEmpty, "userFqn");
            }

            ServiceObjectInstanceStore.PrependSessionHeader(queryString, command, userFqn);

            StringBuilder sets = new StringBuilder();
            int counter = 0;
            bool requiresEncryption = false;

            foreach (Property property in properties)
            {
                switch (property.ValueBehaviour)
                {
                    case ValueBehaviour.Default:
                        break;
                    case ValueBehaviour.NULL:
                        // The Contains check keeps a property from being listed twice when the
                        // caller already put it in deleteProperties.
                        if (!deleteProperties.Contains(property))
                        {
                            deleteProperties.Add(property);
                        }
                        continue;
                    case ValueBehaviour.Ignore:
                        continue;
                    case ValueBehaviour.Empty:
                        property.Value = string.Empty;
                        break;
                    default:
                        continue;
                }

                if (property.Value != null)
                {
                    string propertyName = property.Name;
                    // The value is converted to the mapped system type as in InsertEntry, and
                    // CheckEncryption may wrap the parameter reference for encrypted columns.
                    command.Parameters.AddWithValue("@" + propertyName, GetValueAsMappingSystemType(property));

                    if (sets.Length > 0)
                    {
                        sets.Append(", ");
                    }

                    sets.AppendFormat(
                        "{0} = {1}", QuoteName(propertyName, false),
                        CheckEncryption("@" + propertyName, property, ref requiresEncryption));
                }
            }

            // Joins the value assignments to the null assignments. It is checked against the text
            // actually built, so a separator is added only after a written assignment.
            if (sets.Length > 0 && deleteProperties.Count > 0) // Need to set different fields differently.
                sets.Append(", ");

            // counter counts only the null assignments, so commas fall between them and none
            // follows the last one.
            foreach (Property property in deleteProperties)
            {
                counter++;
                string propertyName = property.Name;

                sets.Append(QuoteName(propertyName, false));
                sets.Append(" = null");

                if (deleteProperties.Count > counter)
                {
                    sets.Append(", ");
                }
            }

            queryString.Append("UPDATE ");
            queryString.Append(tableName);
            queryString.Append(" SET ");
            queryString.Append(sets);
            queryString.Append(" ");
            // The same flag also takes decryption needs from the WHERE clause, so an encrypted id
            // column causes the key to be opened too.
            queryString.Append(WhereClause(idProperties, command, false, ref requiresEncryption));

            if (requiresEncryption)
            {
                return String.Format("OPEN SYMMETRIC KEY {0} DECRYPTION BY CERTIFICATE {1};{2}; CLOSE SYMMETRIC KEY {0};", key, certificate, queryString, key);
            }

            return queryString.ToString();
        }

        /// <summary>
        /// Deletes the rows that match the values on the given properties. With no values,
        /// WhereClause returns an empty string and every row of the table is deleted.
        /// </summary>
        internal override string DeleteEntry(List<Property> properties, string tableName, DacCommand command, string userFqn)
        {
            StringBuilder queryString = new StringBuilder();

            tableName = QuoteName(tableName, false);

            if (string.IsNullOrEmpty(userFqn))
            {
                throw new ArgumentException(SmartBoxResources.ErrorUsernameNullOrEmpty, "userFqn");
            }

            ServiceObjectInstanceStore.PrependSessionHeader(queryString, command, userFqn);

            bool requiresDecryption = false;
            queryString.Append("DELETE FROM ");
            queryString.Append(tableName);
            queryString.Append(" ");
            queryString.Append(WhereClause(properties, command, false, ref requiresDecryption));

            if (requiresDecryption)
            {
                return String.Format("OPEN SYMMETRIC KEY {0} DECRYPTION BY CERTIFICATE {1};{2}; CLOSE SYMMETRIC KEY {0};", key, certificate, queryString);
            }

            return queryString.ToString();
        }

        /// <summary>
        /// Maps a property type to SQL type text. With takeEncryptionType, Number and Decimal
        /// become varbinary(max) and Text becomes nvarchar(max); other types fall through to the
        /// mapping. The SqlType from TypeDoc is then adjusted by at most one size setting, chosen
        /// by type in else-if order, and an empty mapping falls back to "[nvarchar](max)".
        /// </summary>
        protected override string ConvertToType(SoType propertyType, bool constantSize, int maxSize, int decimalPlaces, int timePrecision, bool takeEncryptionType)
        {
            if (takeEncryptionType)
            {
                if (propertyType == TA.SoType.Number || propertyType == TA.SoType.Decimal)
                {
                    return "varbinary(max)";
                }
                else if (propertyType == TA.SoType.Text)
                {
                    return "nvarchar(max)";
                }
            }
            SBType sbTypeInfo = this.TypeDoc[propertyType];

            if (!string.IsNullOrEmpty(sbTypeInfo.SqlType))
            {
                string returnValue = sbTypeInfo.SqlType;
                // Do check for constantsize
                // Done to avoid changing the mapping file for smartbox and causing problems. 
                if (constantSize && propertyType.Equals(SoType.Text))
                {
                    returnValue = returnValue.Replace("[nvarchar]", "[nchar]");
                }

                // The size text is found in the mapped type, not in the already adjusted one: a
                // mapped "[nvarchar](255)" with maxsize 100 and constantsize gives "[nchar](100)".
                // The mapping must contain both parentheses for this to work.
                if (maxSize > -1 && propertyType.Equals(SoType.Text))
                {
                    int indexStart = sbTypeInfo.SqlType.IndexOf('(');
                    int length = sbTypeInfo.SqlType.IndexOf(')') - indexStart + 1;

                    returnValue = returnValue.Replace(sbTypeInfo.SqlType.Substring(indexStart, length), "(" + maxSize + ")");
                }
                else if (maxSize > -1 && propertyType.Equals(SoType.Memo))
                {
                    int indexStart = sbTypeInfo.SqlType.IndexOf('(');
                    int length = sbTypeInfo.SqlType.IndexOf(')') - indexStart + 1;

                    // Memo sizes above 4000 switch to (max): maxsize 8000 gives "(max)", while
                    // 2000 gives "(2000)".
                    if (maxSize <= 4000)
                    {
                        returnValue = returnValue.Replace(sbTypeInfo.SqlType.Substring(indexStart, length), "(" + maxSize + ")");
                    }
                    else
                    {
                        returnValue = returnValue.Replace(sbTypeInfo.SqlType.Substring(indexStart, length), "(max)");
                    }
                }
                else if (maxSize > -1 && propertyType.Equals(SoType.Hyperlink))
                {
                    int indexStart = sbTypeInfo.SqlType.IndexOf('(');
                    int length = sbTypeInfo.SqlType.IndexOf(')') - indexStart + 1;

                    returnValue = returnValue.Replace(sbTypeInfo.SqlType.Substring(indexStart, length), "(" + maxSize + ")");
                }
                else if (decimalPlaces > -1 && propertyType.Equals(SoType.Decimal))
                {
                    // The scale is rebuilt from the mapped text up to the comma: "[decimal](18,2)"
                    // with decimalplaces 4 gives "[decimal](18" + ",4)", which is
                    // "[decimal](18,4)".
                    int indexStart = sbTypeInfo.SqlType.IndexOf(',') + 1;

                    returnValue = sbTypeInfo.SqlType.Substring(0, indexStart - 1) + "," + decimalPlaces + ")";
                }
                else if (timePrecision > -1 && propertyType.Equals(SoType.DateTime))
                {
                    // The precision in brackets is replaced, so a mapped "[datetime2](7)" with
                    // timeprecision 3 gives "[datetime2](3)".
                    int indexStart = sbTypeInfo.SqlType.IndexOf('(');
                    int length = sbTypeInfo.SqlType.IndexOf(')') - indexStart + 1;

                    returnValue = returnValue.Replace(sbTypeInfo.SqlType.Substring(indexStart, length), "(" + timePrecision + ")");
                }

                return returnValue;
            }

            return "[nvarchar](max)";
        }

        /// <summary>
        /// Column definitions for unencrypted properties and decryption casts use this overload,
        /// which never substitutes the encryption storage type.
        /// </summary>
        private string ConvertToType(SoType soType, bool constantSize, int maxSize, int decimalPlaces, int timePrecision)
        {
            return this.ConvertToType(soType, constantSize, maxSize, decimalPlaces, timePrecision, false);
        }

        /// <summary>
        /// Converts the value to the CLR type named by the mapping's SystemType. Any failure is
        /// swallowed and the raw value returned, including a name that Type.GetType cannot resolve
        /// (it returns null, and ChangeType then throws). The raw value is also returned when no
        /// SystemType is mapped.
        /// </summary>
        private object GetValueAsMappingSystemType(Property property)
        {
            try
            {
                SBType sbtype = TypeDoc[property.SoType];

                if (!string.IsNullOrEmpty(sbtype.SystemType))
                {
                    Type toType = Type.GetType(sbtype.SystemType);
                    return Convert.ChangeType(property.Value, toType);
                }
            }
            catch { }

            return property.Value;
        }
    }
}
