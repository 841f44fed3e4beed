/*
 * Exposes an Oracle database as SmartObject service objects. It reads the service configuration,
 * discovers tables, views, materialized views, packages, procedures and functions from the ALL_*
 * dictionary views, describes each as a service object, and runs that object's methods on request.
 * GetConfiguration has to run first, because it fills the connection string, owner list, name
 * lists and option flags that every discovery and execution step reads. DescribeSchema turns the
 * XML from DiscoverSchema and DiscoverObjects into objects and folders, and stores owner, object,
 * package and type in each object's service properties. Execute later reads those properties back
 * to choose between generated SQL for tables and views and a stored-program call.
 */
using System;
using System.Text;
using System.IO;
using System.Xml;
using System.Data;
using System.Data.Common;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using Oracle.DataAccess.Client;
using Oracle.DataAccess.Types;
using SourceCode.SmartObjects.Services.ServiceSDK;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;
using System.Transactions;
using SourceCode.SmartObjects.Services.Oracle.Interfaces;


namespace SourceCode.SmartObjects.Services.Oracle.Data
{
    /// <summary>
    /// One instance keeps the settings read by GetConfiguration in its fields. Describe and execute
    /// calls on the same instance depend on that call having already run.
    /// </summary>
    class OracleDataConnector : IDataConnector
    {
        const string DateFormat = "dd'-'MMM'-'yy";
        /// <summary>
        /// Joins key and filter predicates. Builders append it after every pair and
        /// TrimTrailingToken removes the last one, so two pairs give "A" = :A AND "B" = :B.
        /// </summary>
        const string LogicalOperation = " AND ";
        const string NullMarker = "NULL";
        /// <summary>
        /// Joins column, value and assignment lists. The builders trim it from the end in the same
        /// way as LogicalOperation.
        /// </summary>
        const string Separator = ", ";
        const string ObjectDelimeterLeft = "\"";
        const string ObjectDelimeterRight = "\"";
        const string TextDelimeterLeft = "'";
        const string TextDelimeterRight = "'";
        /// <summary>
        /// Prefix for bind placeholders in SQL text. Spaces in a display name become underscores
        /// after it, so Order Id is referenced as :Order_Id in generated statements.
        /// </summary>
        const string VariableMarker = ":";

        /// <summary>
        /// Keys of the service properties stored on every property and method parameter at describe
        /// time. BuildOracleParameter reads them back to choose the Oracle type and to set Size,
        /// Precision and Scale.
        /// </summary>
        const string CharMaxLength = "CharMaxLength";
        const string DataType = "DataType";
        const string TypeName = "TypeName";
        const string NumericPrecision = "NumericPrecision";
        const string NumericScale = "NumericScale";
        /// <summary>
        /// Name given to a function result whose ALL_ARGUMENTS row has no argument name.
        /// ExecuteOracleStatement and FlattenObject bind a property with this exact name as the
        /// return-value parameter.
        /// </summary>
        const string ReturnValue = "ReturnValue";

        /// <summary>
        /// Service broker passed to the constructor. Every DataAccess wrapper, and the service
        /// configuration and object collections used here, are reached through it.
        /// </summary>
        private ServiceAssemblyBase broker = null;
        private string connectionString { get; set; }
        /// <summary>
        /// Owner names split from the Owner List setting. BaseWhereClause trims and upper-cases
        /// each one when it builds the owner filter that every discovery query uses.
        /// </summary>
        private string[] owners { get; set; }
        /// <summary>
        /// Discovery switches read from configuration. getViews covers both ordinary views and
        /// materialized views.
        /// </summary>
        private bool getTables;
        private bool getViews;
        private bool getPackages;
        private bool getProcedures;
        private bool getFunctions;
        /// <summary>
        /// When true, a ref cursor output is returned as one XML string property. When false,
        /// DescribeObjects flattens the cursor into one property per cursor column and
        /// ExecuteOracleStatement returns one result row per cursor record.
        /// </summary>
        private bool ComplexAsXML;
        /// <summary>
        /// When false, the column query in DiscoverSchema adds HIDDEN_COLUMN='NO', so hidden
        /// columns get no properties.
        /// </summary>
        private bool includeHiddenColumns = false;
        /// <summary>
        /// Passed to OracleServerFilter together with caseSensitiveFiltering when the filter SQL
        /// for list methods is built.
        /// </summary>
        private bool trimTrailingSpaces = false;
        private bool caseSensitiveFiltering = false;

        /// <summary>
        /// Name lists from configuration. An empty list means no name filter, and discovery then
        /// returns every object of that kind that belongs to the configured owners.
        /// </summary>
        private List<string> listTables { get; set; }
        private List<string> listViews { get; set; }
        private List<string> listPackages { get; set; }
        private List<string> listProcedures { get; set; }
        private List<string> listFunctions { get; set; }
        /// <summary>
        /// Property names whose values have {n} placeholders replaced by the character with code n
        /// before a table or view method runs.
        /// </summary>
        private List<string> listAsciiFields { get; set; }

        private List<Package> Packages { get; set; }


        /// <summary>
        /// Object kinds. The member name is stored as the type service property and parsed back
        /// case-insensitively in Execute. DiscoverObjects upper-cases it to match
        /// ALL_OBJECTS.OBJECT_TYPE, so Procedure must stay spelled as PROCEDURE is in Oracle, and
        /// renaming a member changes both uses.
        /// </summary>
        private enum SMOTypes
        {
            Table,
            View,
            Package,
            Function,
            Procedure
        }

        private class Package
        {
            public string OWNER { get; set; }
            public string PACKAGE_NAME { get; set; }
            public string OBJECT_NAME { get; set; }
            public string ARGUMENT_NAME { get; set; }
            public string TYPE { get; set; }
            public string DATA_TYPE { get; set; }
            public string IN_OUT { get; set; }
        }
        private class PackageArgs
        {
            public string ARGUMENT_NAME { get; set; }
            public OracleDbType? DATA_TYPE { get; set; }
            public string VALUE { get; set; }
            public ParameterDirection DIRECTION { get; set; }
            public int POSITION { get; set; }
        }

        /// <summary>
        /// Distinct column descriptions gathered by DiscoverSchema, keyed by column name across all
        /// tables. The first table that has a given column name decides that entry, and an entry
        /// named empty is appended after all tables are read.
        /// </summary>
        private List<Properties> SMOProperties { get; set; }

        /// <summary>
        /// Describes one discovered column. The required, auto, key and valid fields hold the
        /// yes/no strings produced by the dictionary query, not booleans.
        /// </summary>
        private class Properties
        {
            public string name { get; set; }
            public string type { get; set; }
            public string charMaxLength { get; set; }
            public string numericPrecision { get; set; }
            public string numericScale { get; set; }
            public string required { get; set; }
            public string auto { get; set; }
            public string key { get; set; }
            public string direction { get; set; }
            public string valid { get; set; }
            public bool IsVirtual { get; set; }
        }

        #region Config

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="svcBase">Handle to the ServiceBroker</param>
        public OracleDataConnector(ServiceAssemblyBase svcBase)
        {
            broker = svcBase;
        }

        /// <summary>
        /// SQL predicate text together with the bind parameters it needs, so callers can append
        /// both to the same command.
        /// </summary>
        private class BaseWhere
        {
            public string WhereCondition { get; set; }
            public List<OracleParameter> Parameters { get; set; }
            public BaseWhere()
            {
                this.Parameters = new List<OracleParameter>();
                this.WhereCondition = "";
            }
        }

        /// <summary>
        /// Reads the service configuration into fields. The five Get settings use bool.Parse and
        /// throw on anything other than true or false. The three optional flags use TryParse and
        /// fall back to false. DecimalPrecision is only validated here and written back in its
        /// rebuilt form.
        /// </summary>
        public void GetConfiguration()
        {
            // The lists are recreated on every call, so entries from an earlier configuration do
            // not remain.
            listTables = new List<string>();
            listViews = new List<string>();
            listPackages = new List<string>();
            listProcedures = new List<string>();
            listFunctions = new List<string>();
            listAsciiFields = new List<string>();

            using (DataAccess dataAccess = new DataAccess(broker))
            {
                // Stored verbatim. BuildConnectionString returns this value to every connection
                // the connector opens.
                connectionString = dataAccess.ServiceBroker.Service.ServiceConfiguration["Connection String"].ToString();

                // A blank owner list leaves owners unassigned.
                if (dataAccess.ServiceBroker.Service.ServiceConfiguration["Owner List"].ToString().Trim().Length > 0)
                {
                    owners = dataAccess.ServiceBroker.Service.ServiceConfiguration["Owner List"].ToString().Split(',');
                }

                // bool.Parse ignores case and surrounding white space but throws on any other
                // text, so a typo in these settings stops configuration.
                getTables = bool.Parse(dataAccess.ServiceBroker.Service.ServiceConfiguration["Get Tables"].ToString());
                getViews = bool.Parse(dataAccess.ServiceBroker.Service.ServiceConfiguration["Get Views"].ToString());
                getPackages = bool.Parse(dataAccess.ServiceBroker.Service.ServiceConfiguration["Get Packages"].ToString());
                getProcedures = bool.Parse(dataAccess.ServiceBroker.Service.ServiceConfiguration["Get Procedures"].ToString());
                getFunctions = bool.Parse(dataAccess.ServiceBroker.Service.ServiceConfiguration["Get Functions"].ToString());

                // Each list setting is split on commas and each entry trimmed, so "EMP, DEPT"
                // yields EMP and DEPT. A missing or blank setting leaves the list empty, and an
                // empty list means no name filter.
                if (dataAccess.ServiceBroker.Service.ServiceConfiguration["Tables List"] != null && dataAccess.ServiceBroker.Service.ServiceConfiguration["Tables List"].ToString().Trim().Length > 0)
                { foreach (string table in dataAccess.ServiceBroker.Service.ServiceConfiguration["Tables List"].ToString().Split(',')) { listTables.Add(table.Trim()); } }

                if (dataAccess.ServiceBroker.Service.ServiceConfiguration["Views List"] != null && dataAccess.ServiceBroker.Service.ServiceConfiguration["Views List"].ToString().Trim().Length > 0)
                { foreach (string view in dataAccess.ServiceBroker.Service.ServiceConfiguration["Views List"].ToString().Split(',')) { listViews.Add(view.Trim()); } }

                if (dataAccess.ServiceBroker.Service.ServiceConfiguration["Packages List"] != null && dataAccess.ServiceBroker.Service.ServiceConfiguration["Packages List"].ToString().Trim().Length > 0)
                { foreach (string package in dataAccess.ServiceBroker.Service.ServiceConfiguration["Packages List"].ToString().Split(',')) { listPackages.Add(package.Trim()); } }

                if (dataAccess.ServiceBroker.Service.ServiceConfiguration["Procedures List"] != null && dataAccess.ServiceBroker.Service.ServiceConfiguration["Procedures List"].ToString().Trim().Length > 0)
                { foreach (string procedure in dataAccess.ServiceBroker.Service.ServiceConfiguration["Procedures List"].ToString().Split(',')) { listProcedures.Add(procedure.Trim()); } }

                if (dataAccess.ServiceBroker.Service.ServiceConfiguration["Functions List"] != null && dataAccess.ServiceBroker.Service.ServiceConfiguration["Functions List"].ToString().Trim().Length > 0)
                { foreach (string function in dataAccess.ServiceBroker.Service.ServiceConfiguration["Functions List"].ToString().Split(',')) { listFunctions.Add(function.Trim()); } }

                if (dataAccess.ServiceBroker.Service.ServiceConfiguration["Ascii Fields"] != null && dataAccess.ServiceBroker.Service.ServiceConfiguration["Ascii Fields"].ToString().Trim().Length > 0)
                { foreach (string asciiField in dataAccess.ServiceBroker.Service.ServiceConfiguration["Ascii Fields"].ToString().Split(',')) { listAsciiFields.Add(asciiField.Trim()); } }


                // A missing setting turns XML output on. A blank setting leaves the field
                // unchanged, which is false on a fresh instance. Any other value must parse as a
                // boolean.
                if (dataAccess.ServiceBroker.Service.ServiceConfiguration["Complex output as XML"] != null)
                { if (dataAccess.ServiceBroker.Service.ServiceConfiguration["Complex output as XML"].ToString().Trim().Length > 0) { ComplexAsXML = bool.Parse(dataAccess.ServiceBroker.Service.ServiceConfiguration["Complex output as XML"].ToString()); } }
                else { ComplexAsXML = true; }

                // The as-cast gives null for a missing or non-string value. TryParse then fails,
                // and the flag is set to false.
                if (!bool.TryParse(dataAccess.ServiceBroker.Service.ServiceConfiguration[Resource.IncludeHiddenColumns] as string, out includeHiddenColumns))
                { includeHiddenColumns = false; }

                if (!bool.TryParse(dataAccess.ServiceBroker.Service.ServiceConfiguration[Resource.TrimTrailingSpaces] as string, out trimTrailingSpaces))
                { trimTrailingSpaces = false; }

                if (!bool.TryParse(dataAccess.ServiceBroker.Service.ServiceConfiguration[Resource.CaseSensitiveFiltering] as string, out caseSensitiveFiltering))
                { caseSensitiveFiltering = false; }

                // DecimalPrecision is either one integer from 0 to 29, or two comma-separated
                // integers where the first is 0 to 29, the second is 1 to 29, and the second is
                // not greater than the first.
                if (dataAccess.ServiceBroker.Service.ServiceConfiguration.Contains(Resource.DecimalPrecision))
                {
                    string decimalPrecisionValue = dataAccess.ServiceBroker.Service.ServiceConfiguration[Resource.DecimalPrecision].ToString();
                    if (decimalPrecisionValue.Contains(","))
                    {
                        char[] separator = new char[] { ',' };
                        // Empty entries are dropped, so "10,,2" still yields two values and is
                        // written back as "10,2". Three or more values are rejected.
                        string[] decimalPrecisionArray = decimalPrecisionValue.Split(separator, StringSplitOptions.RemoveEmptyEntries);
                        if (decimalPrecisionArray.Length != 2)
                        { throw new Exception(string.Format(CultureInfo.InvariantCulture, Resource.InvalidDecimalInputError, Resource.invalidValue, Resource.DecimalPrecision, System.Environment.NewLine, decimalPrecisionValue)); }
                        string newFormState = string.Empty;
                        // Replaced by the first number on the first pass, before any comparison
                        // uses it.
                        int previousValue = 99;
                        for (int i = 0; i < decimalPrecisionArray.Length; i++)
                        {
                            int retVal;
                            if (!int.TryParse(decimalPrecisionArray[i], out retVal))
                            { throw new Exception(string.Format(CultureInfo.InvariantCulture, Resource.OutsideAllowedRangeError, Resource.invalidValue, Resource.DecimalPrecision, System.Environment.NewLine, decimalPrecisionValue, System.Environment.NewLine, decimalPrecisionArray[i])); }
                            // CheckValue takes the index as its lower bound, so the first value
                            // may be 0 but the second must be at least 1.
                            CheckValue(retVal, i);
                            if (i == 0)
                            {
                                newFormState = decimalPrecisionArray[i] + ",";
                                previousValue = retVal;
                            }
                            else { newFormState += decimalPrecisionArray[i]; }
                            // Trace of "10,2": the first pass builds "10," and sets previous to
                            // 10, and 10 < 10 is false. The second pass builds "10,2", and 10 < 2
                            // is false, so the value passes. "2,10" fails here because 2 < 10.
                            if (previousValue < retVal)
                            { throw new Exception(string.Format(CultureInfo.InvariantCulture, Resource.InvalidDecimalInputError, Resource.invalidValue, Resource.DecimalPrecision, System.Environment.NewLine, decimalPrecisionValue)); }
                            // Written back on every pass, so once the loop ends the setting holds
                            // the full rebuilt two-part value.
                            dataAccess.ServiceBroker.Service.ServiceConfiguration[Resource.DecimalPrecision] = newFormState;
                        }
                    }
                    else
                    {
                        int retVal;
                        // Single value: it must parse as an integer, and CheckValue with lower
                        // bound 0 limits it to 0 through 29.
                        if (!int.TryParse(decimalPrecisionValue, out retVal))
                        { throw new Exception(string.Format(CultureInfo.InvariantCulture, Resource.InvalidDecimalInputError, Resource.invalidValue, Resource.DecimalPrecision, System.Environment.NewLine, decimalPrecisionValue)); }
                        CheckValue(retVal, 0);
                    }

                }

            }
        }

        /// <summary>
        /// Registers every setting that GetConfiguration reads, with sample or default values. The
        /// names here must match the keys looked up there, including the Resource-based names.
        /// </summary>
        public void SetupConfiguration()
        {
            using (DataAccess dataAccess = new DataAccess(broker))
            {
                dataAccess.ServiceBroker.Service.ServiceConfiguration.Add("Connection String", true,
                    "User Id=user;Password=pass;Data Source=XE;", true);
                dataAccess.ServiceBroker.Service.ServiceConfiguration.Add("Owner List", true,
                    "owner1,owner2");

                dataAccess.ServiceBroker.Service.ServiceConfiguration.Add("Get Tables", true, "true");
                dataAccess.ServiceBroker.Service.ServiceConfiguration.Add("Tables List", false, string.Empty);

                dataAccess.ServiceBroker.Service.ServiceConfiguration.Add("Get Views", true, "false");
                dataAccess.ServiceBroker.Service.ServiceConfiguration.Add("Views List", false, string.Empty);

                dataAccess.ServiceBroker.Service.ServiceConfiguration.Add("Get Packages", true, "false");
                dataAccess.ServiceBroker.Service.ServiceConfiguration.Add("Get Procedures", true, "false");
                dataAccess.ServiceBroker.Service.ServiceConfiguration.Add("Get Functions", true, "false");

                dataAccess.ServiceBroker.Service.ServiceConfiguration.Add("Packages List", false, string.Empty);
                dataAccess.ServiceBroker.Service.ServiceConfiguration.Add("Procedures List", false, string.Empty);
                dataAccess.ServiceBroker.Service.ServiceConfiguration.Add("Functions List", false, string.Empty);

                dataAccess.ServiceBroker.Service.ServiceConfiguration.Add("Ascii Fields", false, string.Empty);

                dataAccess.ServiceBroker.Service.ServiceConfiguration.Add("Complex output as XML", true, "true");

                dataAccess.ServiceBroker.Service.ServiceConfiguration.Add(Resource.IncludeHiddenColumns, false, "false");
                dataAccess.ServiceBroker.Service.ServiceConfiguration.Add(Resource.DecimalPrecision, true, Resource.DefaultDecValue);
                dataAccess.ServiceBroker.Service.ServiceConfiguration.Add(Resource.TrimTrailingSpaces, false, "false");
                dataAccess.ServiceBroker.Service.ServiceConfiguration.Add(Resource.CaseSensitiveFiltering, false, "false");
            }
        }

        /// <summary>
        /// Trace of "User Id=u;Data Source = XE;": the first search lands just after Data Source,
        /// the next just past '=', and the substring up to ';' is trimmed to XE.
        /// </summary>
        public void SetupService()
        {
            // The value after "Data Source=" runs to the next ';', or to the end of the string
            // when there is none.
            int index = connectionString.IndexOf("Data Source") + 11;
            // Searching for '=' from the end of the key, rather than assuming it comes next,
            // allows spaces between the key and the equals sign.
            index = connectionString.IndexOf("=", index) + 1;
            int endIndex = connectionString.IndexOf(";", index);
            if (endIndex < 0) { endIndex = connectionString.Length; }
            string dataSource = connectionString.Substring(index, endIndex - index).Trim();

            using (DataAccess dataAccess = new DataAccess(broker))
            {
                dataAccess.ServiceBroker.Service.Name = "Oracle";
                dataAccess.ServiceBroker.Service.MetaData.DisplayName = "Oracle";
                dataAccess.ServiceBroker.Service.MetaData.Description = "Provides K2 belbera with the capabilities required to interface with Oracle.";
            }
        }

        #endregion

        #region DescribeSchema

        /// <summary>
        /// Matches a trimmed name against the configured list for tables, views or packages. An
        /// empty list matches everything, and procedures and functions never match. The list lookup
        /// is an exact, case-sensitive comparison.
        /// </summary>
        private bool Contains(string value, SMOTypes type)
        {
            switch (type)
            {
                case SMOTypes.Table:
                    if (listTables.Count == 0) { return true; }
                    else { return listTables.Contains(value.Trim()); }
                case SMOTypes.View:
                    if (listViews.Count == 0) { return true; }
                    else { return listViews.Contains(value.Trim()); }
                case SMOTypes.Package:
                    if (listPackages.Count == 0) { return true; }
                    else { return listPackages.Contains(value.Trim()); }
                default:
                    return false;
            }
        }

        /// <summary>
        /// Builds every service object and folder. GetTypeMappings runs first because
        /// DiscoverSchema, the SoType lookups below and GetSOType all read the TypeMapping
        /// configuration entry it stores. Tables and views come from DiscoverSchema. Packages,
        /// procedures and functions come from DiscoverObjects, and only when their switch is on.
        /// All five folders are registered at the end, including empty ones.
        /// </summary>
        public void DescribeSchema()
        {
            DataAccess sqlDataAccess = new DataAccess(broker);
            ServiceFolder rootFolderPack = new ServiceFolder("Packages", new MetaData("Packages", "Database Packages."));
            ServiceFolder rootFolderSP = new ServiceFolder("StoreProcedures", new MetaData("Stored Procedures", "Stored Procedures."));
            ServiceFolder rootFolderFunc = new ServiceFolder("Functions", new MetaData("Functions", "Functions."));

            ServiceFolder rootFolderTable = new ServiceFolder("Tables", new MetaData("Tables", "Database Tables."));
            ServiceFolder rootFolderViews = new ServiceFolder("Views", new MetaData("Views", "Database Views."));

            ServiceObject serviceObject = null;
            Property property = null;

            GetTypeMappings();
            TypeMappings typeMappings = (TypeMappings)sqlDataAccess.ServiceBroker.Service.ServiceConfiguration["TypeMapping"];

            // DiscoverSchema also fills SMOProperties, and it reads the switches and name lists
            // set by GetConfiguration.
            XmlDocument schemaXML = DiscoverSchema();

            // Create 'Tables' SOs
            XmlNodeList tables = (((XmlDocument)schemaXML).DocumentElement).SelectNodes("tables/table");
            XmlNodeList columns = null;
            foreach (XmlElement table in tables)
            {
                string tableTypeStr = table.Attributes["SMOTypes"].Value;
                // Only table entries marked invalid are skipped; views never are. DiscoverSchema
                // marks every entry valid, so with that source nothing is skipped.
                if ((tableTypeStr == SMOTypes.Table.ToString() && table.Attributes["valid"].Value == "no"))
                { }
                else
                {
                    serviceObject = new ServiceObject();
                    // The name joins owner and object with an underscore and the display name
                    // joins them with a dot, so HR and EMPLOYEES give HR_EMPLOYEES and
                    // HR.EMPLOYEES. The owner, object and type service properties are what
                    // ExecuteTableView reads back to build the quoted table name.
                    serviceObject.Name = table.Attributes["schema"].Value + "_" + table.Attributes["name"].Value;
                    serviceObject.MetaData.DisplayName = table.Attributes["schema"].Value + "." + table.Attributes["name"].Value;
                    serviceObject.MetaData.ServiceProperties.Add("owner", table.Attributes["schema"].Value);
                    serviceObject.MetaData.ServiceProperties.Add("object", table.Attributes["name"].Value);
                    serviceObject.MetaData.ServiceProperties.Add("package", "");
                    serviceObject.MetaData.ServiceProperties.Add("type", tableTypeStr);

                    serviceObject.Active = true;

                    columns = table.SelectNodes("column");

                    foreach (XmlElement column in columns)
                    {
                        property = new Property();
                        property.Name = column.Attributes["name"].Value;
                        property.MetaData.DisplayName = column.Attributes["name"].Value;
                        property.Type = ToSystemType(column.Attributes["type"].Value);
                        // Column types missing from the mapping become Memo. The Oracle type name
                        // is still kept in the DataType service property, because
                        // BuildOracleParameter binds parameters from that value.
                        property.SoType = (typeMappings.Contains(column.Attributes["type"].Value)) ? typeMappings[column.Attributes["type"].Value] : SoType.Memo;
                        property.MetaData.ServiceProperties.Add(DataType, column.Attributes["type"].Value);
                        property.MetaData.ServiceProperties.Add(CharMaxLength, column.Attributes["charMaxLength"].Value);
                        property.MetaData.ServiceProperties.Add(NumericPrecision, column.Attributes["numericPrecision"].Value);
                        property.MetaData.ServiceProperties.Add(NumericScale, column.Attributes["numericScale"].Value);

                        // A numeric auto column becomes Autonumber, which ExecuteTableView leaves
                        // out of INSERT column lists. DiscoverSchema always reports auto as no.
                        if (column.Attributes["auto"].Value == "yes")
                        {
                            if (property.SoType == SoType.Number || property.SoType == SoType.Decimal)
                            { property.SoType = SoType.Autonumber; }
                        }

                        if (column.Attributes["key"].Value == "yes")
                        {
                            // This description text doubles as the key marker. ExecuteTableView
                            // compares MetaData.Description with this exact string to decide which
                            // inputs form the key list, so changing it changes the read, update
                            // and delete SQL.
                            property.MetaData.Description = "Key Property";
                        }
                        // An exception from adding a property is swallowed, so the object is still
                        // created without that property.
                        try { serviceObject.Properties.Add(property); }
                        catch { }
                    }

                    // Only tables get Create, Read, Update and Delete. Views, including
                    // materialized views, get only the two list methods below.
                    if (tableTypeStr == SMOTypes.Table.ToString())
                    {
                        Method create = new Method();
                        create.Name = "Create";
                        create.MetaData.DisplayName = "Create";
                        create.MetaData.Description = "Create new record.";
                        create.Type = MethodType.Create;
                        foreach (XmlElement column in columns)
                        {
                            // Virtual columns are neither inputs nor returns of Create. Non-auto
                            // columns are inputs, required ones are validated, and every
                            // non-virtual column is returned.
                            if (!bool.Parse(column.Attributes["isVirtual"].Value))
                            {
                                if (column.Attributes["auto"].Value == "no")
                                {
                                    create.InputProperties.Add(column.Attributes["name"].Value);
                                    if (column.Attributes["required"].Value == "yes") { create.Validation.RequiredProperties.Add(column.Attributes["name"].Value); }
                                }
                                create.ReturnProperties.Add(column.Attributes["name"].Value);
                            }
                        }
                        serviceObject.Methods.Add(create);

                        Method read = new Method();
                        read.Name = "Read";
                        read.MetaData.DisplayName = "Read";
                        read.MetaData.Description = "Read a record.";
                        read.Type = MethodType.Read;
                        foreach (XmlElement column in columns)
                        {
                            // Primary-key columns are required inputs and every column is
                            // returned. A table without a primary key gets a Read with no inputs.
                            if (column.Attributes["key"].Value == "yes")
                            {
                                read.InputProperties.Add(column.Attributes["name"].Value);
                                read.Validation.RequiredProperties.Add(column.Attributes["name"].Value);
                            }
                            read.ReturnProperties.Add(column.Attributes["name"].Value);
                        }
                        serviceObject.Methods.Add(read);

                        Method update = new Method();
                        update.Name = "Update";
                        update.MetaData.DisplayName = "Update";
                        update.MetaData.Description = "Update a record.";
                        update.Type = MethodType.Update;
                        foreach (XmlElement column in columns)
                        {
                            // Every non-virtual column is both an input and a return. Key columns
                            // and non-nullable columns are required.
                            if (!bool.Parse(column.Attributes["isVirtual"].Value))
                            {
                                update.InputProperties.Add(column.Attributes["name"].Value);
                                if ((column.Attributes["required"].Value == "yes") || (column.Attributes["key"].Value == "yes")) { update.Validation.RequiredProperties.Add(column.Attributes["name"].Value); }
                                update.ReturnProperties.Add(column.Attributes["name"].Value);
                            }
                        }
                        serviceObject.Methods.Add(update);

                        Method delete = new Method();
                        delete.Name = "Delete";
                        delete.MetaData.DisplayName = "Delete";
                        delete.MetaData.Description = "Delete a record.";
                        delete.Type = MethodType.Delete;
                        foreach (XmlElement column in columns)
                        {
                            // Only primary-key columns are inputs, all of them required. Delete
                            // returns no properties.
                            if (column.Attributes["key"].Value == "yes")
                            {
                                delete.InputProperties.Add(column.Attributes["name"].Value);
                                delete.Validation.RequiredProperties.Add(column.Attributes["name"].Value);
                            }
                        }
                        serviceObject.Methods.Add(delete);
                    }

                    if ((tableTypeStr == SMOTypes.Table.ToString()) || (tableTypeStr == SMOTypes.View.ToString()))
                    {
                        Method list = new Method();
                        list.Name = "List";
                        list.MetaData.DisplayName = "List";
                        list.MetaData.Description = "List all records.";
                        list.Type = MethodType.List;
                        // Every column is an optional input, so any column given a value becomes
                        // an equality filter in ExecuteTableView.
                        foreach (XmlElement column in columns)
                        {
                            list.InputProperties.Add(column.Attributes["name"].Value);
                            list.ReturnProperties.Add(column.Attributes["name"].Value);
                        }
                        serviceObject.Methods.Add(list);

                        // Same inputs as List plus the StartRow and EndRow parameters.
                        // ExecuteTableView recognizes this method by the name PagingList and
                        // builds a rownum window instead of using broker paging.
                        Method pagingList = new Method();
                        pagingList.Name = "PagingList";
                        pagingList.MetaData.DisplayName = "List (Paging) Obsolete Method";
                        pagingList.MetaData.Description = "List subset of records.";
                        pagingList.Type = MethodType.List;
                        foreach (XmlElement column in columns)
                        {
                            pagingList.InputProperties.Add(column.Attributes["name"].Value);
                            pagingList.ReturnProperties.Add(column.Attributes["name"].Value);
                        }
                        MethodParameter pgStart = new MethodParameter();
                        pgStart.Name = "StartRow";
                        pgStart.MetaData.DisplayName = "Start Row";
                        pgStart.SoType = SoType.Number;
                        pagingList.MethodParameters.Create(pgStart);
                        MethodParameter pgEnd = new MethodParameter();
                        pgEnd.Name = "EndRow";
                        pgEnd.MetaData.DisplayName = "End Row";
                        pgEnd.SoType = SoType.Number;
                        pagingList.MethodParameters.Create(pgEnd);
                        serviceObject.Methods.Add(pagingList);
                    }

                    // The object is created on the service before it is added to a folder. Objects
                    // of other types would be created but left in no folder.
                    sqlDataAccess.ServiceBroker.Service.ServiceObjects.Create(serviceObject);

                    // A case-insensitive type match sends each object to the Tables or Views
                    // folder. Materialized views carry type View and so land in Views.
                    if (string.Compare(tableTypeStr, SMOTypes.Table.ToString(), true) == 0)
                    {
                        rootFolderTable.Add(serviceObject);
                    }

                    if (string.Compare(tableTypeStr, SMOTypes.View.ToString(), true) == 0)
                    {
                        rootFolderViews.Add(serviceObject);
                    }
                }
            }

            // Create 'Packages' SOs
            if (getPackages)
            {
                // DiscoverObjects returns a document rooted at Oracle, so this path selects every
                // operation element it produced.
                XmlNodeList items = DiscoverObjects(listPackages, SMOTypes.Package).SelectNodes("Oracle" + "/operations/operation");
                DescribeObjects(rootFolderPack, items, SMOTypes.Package);
            }

            // Create 'StoredProcedures' SOs
            if (getProcedures)
            {
                XmlNodeList items = DiscoverObjects(listProcedures, SMOTypes.Procedure).SelectNodes("Oracle" + "/operations/operation");
                DescribeObjects(rootFolderSP, items, SMOTypes.Procedure);
            }

            // Create 'Functions' SOs
            if (getFunctions)
            {
                XmlNodeList items = DiscoverObjects(listFunctions, SMOTypes.Function).SelectNodes("Oracle" + "/operations/operation");
                DescribeObjects(rootFolderFunc, items, SMOTypes.Function);
            }

            // The folders are registered after all objects exist, so each folder already holds its
            // objects when it is created.
            sqlDataAccess.ServiceBroker.Service.ServiceFolders.Create(rootFolderTable);
            sqlDataAccess.ServiceBroker.Service.ServiceFolders.Create(rootFolderViews);
            sqlDataAccess.ServiceBroker.Service.ServiceFolders.Create(rootFolderPack);
            sqlDataAccess.ServiceBroker.Service.ServiceFolders.Create(rootFolderSP);
            sqlDataAccess.ServiceBroker.Service.ServiceFolders.Create(rootFolderFunc);
        }

        /// <summary>
        /// Turns each discovered operation into a service object with one Execute method. IN
        /// arguments become method parameters, OUT and IN/OUT arguments become properties, and a
        /// collection OUT argument becomes properties taken from its element type. An argument that
        /// becomes a property turns the method into a List. Unsupported types, or a collection
        /// mixed with other outputs, mark the method (Unsupported), but the object is still
        /// created.
        /// </summary>
        private void DescribeObjects(ServiceFolder sfFolder, XmlNodeList items, SMOTypes smotype)
        {
            foreach (XmlElement item in items)
            {
                //Ignore invalid packages
                if (smotype == SMOTypes.Package && item.Attributes["valid"].Value == "no") continue;

                bool ignore = false;
                bool cursor = false;
                ServiceObject serviceObject = new ServiceObject();
                string itemTypeName = "";
                string itemDisplayName = "";
                switch (smotype)
                {
                    case SMOTypes.Table:
                        serviceObject.Type = "Table";
                        break;
                    case SMOTypes.View:
                        serviceObject.Type = "View";
                        break;
                    case SMOTypes.Package:
                        // Package items are named by owner, package and program, so HR, PKG and
                        // RUN give HR_PKG_RUN and HR.PKG.RUN. Procedures and functions below use
                        // only owner and object.
                        itemTypeName = string.Format("{0}_{1}_{2}",
                             item.Attributes["schema"].Value,
                             item.Attributes["packagename"].Value,
                             item.Attributes["objectname"].Value);
                        itemDisplayName = string.Format("{0}.{1}.{2}",
                             item.Attributes["schema"].Value,
                             item.Attributes["packagename"].Value,
                             item.Attributes["objectname"].Value);
                        serviceObject.Type = "Package";
                        break;
                    case SMOTypes.Function:
                        itemTypeName = string.Format("{0}_{1}",
                             item.Attributes["schema"].Value,
                             item.Attributes["objectname"].Value);
                        itemDisplayName = string.Format("{0}.{1}",
                             item.Attributes["schema"].Value,
                             item.Attributes["objectname"].Value);
                        serviceObject.Type = "Function";
                        break;
                    case SMOTypes.Procedure:
                        itemTypeName = string.Format("{0}_{1}",
                             item.Attributes["schema"].Value,
                             item.Attributes["objectname"].Value);
                        itemDisplayName = string.Format("{0}.{1}",
                             item.Attributes["schema"].Value,
                             item.Attributes["objectname"].Value);
                        serviceObject.Type = "StoredProc";
                        break;
                }

                serviceObject.Name = ServiceSDKHelper.GetUniqueName(broker.Service.ServiceObjects, itemTypeName);
                // Execute and the Execute* helpers read these back. Owner and object name the
                // program, package is empty for standalone programs because the DBNull
                // PACKAGE_NAME converts to an empty string, and type selects the execution path.
                serviceObject.MetaData.ServiceProperties.Add("owner", item.Attributes["schema"].Value);
                serviceObject.MetaData.ServiceProperties.Add("object", item.Attributes["objectname"].Value);
                serviceObject.MetaData.ServiceProperties.Add("package", item.Attributes["packagename"].Value);
                serviceObject.MetaData.ServiceProperties.Add("type", smotype.ToString());
                serviceObject.MetaData.DisplayName = itemDisplayName;

                serviceObject.Active = true;

                Method execute = new Method();
                execute.Name = "Execute";
                execute.MetaData.DisplayName = "Execute";
                execute.MetaData.Description = "Execute a record.";
                execute.Type = MethodType.Execute;

                // DiscoverObjects orders arguments by SEQUENCE, so parameters and properties are
                // created in declaration order.
                XmlNodeList arguments = item.SelectNodes("column");
                bool canExecute = true;
                bool returnsTable = false;
                bool hasOutputs = false;
                // Inside the switch, continue moves on to the next argument and skips the List
                // conversion at the bottom of the loop, while break falls through to it. Only
                // arguments that became properties, or a collection output, turn the method into a
                // List.
                foreach (XmlElement arg in arguments)
                {
                    string direction = arg.Attributes["direction"].Value;
                    switch (direction)
                    {
                        case "IN":
                            MethodParameter methodParam = new MethodParameter();
                            string parameterName = arg.Attributes["name"].Value;
                            // An unnamed argument gets a fallback name, which GetUniqueName checks
                            // against the parameters already on the method.
                            if (string.IsNullOrEmpty(parameterName))
                            {
                                parameterName = "Parameter";
                            }
                            methodParam.Name = ServiceSDKHelper.GetUniqueName(execute.MethodParameters, parameterName);
                            methodParam.MetaData.DisplayName = methodParam.Name;
                            methodParam.Type = ToSystemType(arg.Attributes["type"].Value);
                            methodParam.SoType = GetSOType(arg.Attributes["type"].Value);
                            // DEFAULTED = Y in ALL_ARGUMENTS marks an argument that has a default.
                            // The parameter is then optional, and ExecuteOracleStatement omits it
                            // from the call when no value is given.
                            methodParam.IsRequired = (arg.Attributes["defaulted"].Value == "Y" ? false : true);
                            // REF CURSOR and table-typed inputs cannot be passed, so the method is
                            // flagged but the parameter is still created.
                            if (NotSupportedIn(arg.Attributes["type"].Value))
                                canExecute = false;

                            methodParam.MetaData.ServiceProperties.Add(DataType, arg.Attributes["type"].Value);
                            methodParam.MetaData.ServiceProperties.Add(CharMaxLength, arg.Attributes["charMaxLength"].Value);
                            methodParam.MetaData.ServiceProperties.Add(NumericPrecision, arg.Attributes["numericPrecision"].Value);
                            methodParam.MetaData.ServiceProperties.Add(NumericScale, arg.Attributes["numericScale"].Value);
                            methodParam.MetaData.ServiceProperties.Add("direction", arg.Attributes["direction"].Value);
                            // TypeName is kept so that BuildOracleParameter can choose the Oracle
                            // type from it when DataType is UNDEFINED.
                            methodParam.MetaData.ServiceProperties.Add(TypeName, arg.Attributes["typeName"].Value);

                            execute.MethodParameters.Create(methodParam);

                            continue;
                        case "IN/OUT":
                        case "OUT":
                            string oracletype = arg.Attributes["type"].Value;
                            //table type is returned, like this "TABLE OF SOMETHING INDEX BY BINARY..."
                            if (string.Compare(direction, "OUT", true) == 0 &&
                                string.Compare(oracletype, "TABLE", true) == 0 && arg.Attributes["typeName"] != null)
                            {
                                returnsTable = true;
                                serviceObject.MetaData.ServiceProperties.Add("typeExecution", oracletype);
                                BuildReturnPropsForTable(execute, serviceObject, arg);
                                // A collection cannot be combined with other outputs. If an output
                                // property was seen before it, the method is unsupported; the
                                // returnsTable check just below covers outputs that come after the
                                // collection.
                                if (hasOutputs)
                                    canExecute = false;

                                break;
                            }

                            //we've gotten to the properties that would be returned!
                            hasOutputs = true;

                            //if we have outs as well as a table... don't process
                            if (returnsTable)
                                canExecute = false;

                            Property prop = new Property();
                            string argName = arg.Attributes["name"].Value;
                            if (string.IsNullOrEmpty(argName))
                            {
                                argName = "Argument";
                            }
                            // An unsupported output type flags the method and adds no property.
                            // continue also skips the List conversion for this argument.
                            if (NotSupportedOut(arg.Attributes["type"].Value))
                            {
                                canExecute = false;
                                continue;
                            }

                            prop.Name = ServiceSDKHelper.GetUniqueName(serviceObject.Properties, argName);
                            prop.MetaData.DisplayName = argName;
                            // An empty parent marks a top-level output, which
                            // ExecuteOracleStatement binds as a command parameter. Properties that
                            // have a parent come from a cursor or collection and are never bound.
                            prop.MetaData.ServiceProperties.Add("parent", "");
                            prop.Type = ToSystemType(arg.Attributes["type"].Value);
                            prop.SoType = GetSOType(arg.Attributes["type"].Value);
                            prop.MetaData.ServiceProperties.Add(DataType, arg.Attributes["type"].Value);
                            prop.MetaData.ServiceProperties.Add(CharMaxLength, arg.Attributes["charMaxLength"].Value);
                            prop.MetaData.ServiceProperties.Add(NumericPrecision, arg.Attributes["numericPrecision"].Value);
                            prop.MetaData.ServiceProperties.Add(NumericScale, arg.Attributes["numericScale"].Value);
                            prop.MetaData.ServiceProperties.Add("direction", arg.Attributes["direction"].Value);

                            // In XML mode the cursor is one property that receives the XML
                            // document at run time. Otherwise the property is created on the
                            // object but kept off the method, and FlattenObject later adds one
                            // returned property per cursor column.
                            if (string.Compare(oracletype, "REF CURSOR", true) == 0)
                            {
                                cursor = true;
                                //if we are outputting as xml, then we need to add the xml and the output for in/out params
                                if (ComplexAsXML)
                                {
                                    if (direction == "IN/OUT")
                                        execute.InputProperties.Add(prop);
                                    execute.ReturnProperties.Add(prop);
                                }

                                // We dont need to add any parameters here.  We add the REF CURSOR
                                // parameter back in make the execute call.  We also add the SO method
                                // properties on the fly by making a call to the database.
                            }
                            else
                            {
                                // IN/OUT arguments are both inputs and returns of the method,
                                // while OUT arguments are returns only.
                                if (direction == "IN/OUT")
                                    execute.InputProperties.Add(prop);
                                execute.ReturnProperties.Add(prop);
                            }

                            serviceObject.Properties.Create(prop);
                            break;
                        default:
                            continue;
                    }
                    // Reached only through break, after an argument became a property or a
                    // collection; the method is then renamed and retyped as a List.
                    execute.Name = "List";
                    execute.MetaData.DisplayName = "List";
                    execute.MetaData.Description = "Execute that returns one or more records.";
                    execute.Type = MethodType.List;

                }

                // The suffix is the only mark of an unsupported method. The object and method are
                // still created below.
                if (!canExecute)
                    execute.MetaData.DisplayName += " (Unsupported)";

                serviceObject.Methods.Create(execute);

                // Flattening runs after the method is added, because FlattenObject reads
                // Methods[0] to build its probe call. It runs only when no argument was
                // unsupported.
                if (cursor && canExecute && !ComplexAsXML)
                    serviceObject = FlattenObject(serviceObject);

                // Lets only add object if doesnt have an issue
                if (!ignore)
                {
                    // ignore starts false and nothing in this method sets it, so every item that
                    // passes the validity check is created and filed.
                    broker.Service.ServiceObjects.Create(serviceObject);
                    switch (smotype)
                    {
                        case SMOTypes.Package:
                            sfFolder.Add(serviceObject);
                            break;
                        case SMOTypes.Function:
                            sfFolder.Add(serviceObject);
                            break;
                        case SMOTypes.Procedure:
                            sfFolder.Add(serviceObject);
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Looks up the collection's element object type in ALL_COLL_TYPES and ALL_TYPE_ATTRS,
        /// ordered by attribute number, and adds each attribute as a returned property named after
        /// it. Each property records the collection type name as its parent, which keeps
        /// ExecuteOracleStatement from binding it, and the argument's direction, which
        /// SetupOracleCommand uses to pick the selected columns.
        /// </summary>
        private void BuildReturnPropsForTable(Method execute, ServiceObject obj, XmlElement column)
        {
            using (OracleConnection connection = new OracleConnection(BuildConnectionString()))
            {
                using (OracleCommand command = new OracleCommand())
                {
                    string tableName = column.GetAttribute("typeName");
                    string type_owner = column.GetAttribute("typeOwner");
                    StringBuilder sb = new StringBuilder();

                    sb.AppendLine("SELECT ATA.ATTR_NAME AS ATT_NAME, ATA.ATTR_TYPE_NAME AS ATT_TYPE, ATA.LENGTH AS ATT_LENGHT, ATA.PRECISION AS ATT_PRECISION, ATA.SCALE AS ATT_SCALE");
                    sb.AppendLine("FROM ALL_COLL_TYPES ACT");
                    sb.AppendLine("JOIN ALL_TYPE_ATTRS ATA");
                    sb.AppendLine("ON ATA.TYPE_NAME = ACT.ELEM_TYPE_NAME AND ATA.OWNER = ACT.OWNER");
                    sb.AppendLine("WHERE ACT.TYPE_NAME = :COLLECTION_NAME AND ACT.OWNER = :OWNER_NAME");
                    sb.AppendLine("ORDER BY ATA.ATTR_NO");

                    // BindByName is not set on this command, so ODP.NET binds by position; these
                    // are added in the order their placeholders appear in the text.
                    command.Parameters.Add("COLLECTION_NAME", tableName);
                    command.Parameters.Add("OWNER_NAME", type_owner);
                    command.CommandText = sb.ToString();
                    command.Connection = connection;

                    connection.Open();
                    OracleDataReader rdr = command.ExecuteReader();
                    while (rdr.Read())
                    {
                        Property prop = new Property();
                        prop.Name = rdr["ATT_NAME"].ToString();
                        prop.MetaData.DisplayName = rdr["ATT_NAME"].ToString();
                        prop.MetaData.ServiceProperties.Add("parent", tableName);
                        prop.Type = rdr["ATT_TYPE"].ToString();
                        prop.SoType = GetSOType(rdr["ATT_TYPE"].ToString());
                        prop.MetaData.ServiceProperties.Add(DataType, rdr["ATT_TYPE"].ToString());
                        prop.MetaData.ServiceProperties.Add(CharMaxLength, rdr["ATT_LENGHT"].ToString());
                        prop.MetaData.ServiceProperties.Add(NumericPrecision, rdr["ATT_PRECISION"].ToString());
                        prop.MetaData.ServiceProperties.Add(NumericScale, rdr["ATT_SCALE"].ToString());
                        prop.MetaData.ServiceProperties.Add("direction", column.Attributes["direction"].Value);

                        execute.ReturnProperties.Add(prop);
                        obj.Properties.Create(prop);
                    }

                    rdr.Close();
                }
            }
        }

        /// <summary>
        /// REF CURSOR, TABLE and PL/SQL TABLE cannot be supplied as inputs. The comparison ignores
        /// case.
        /// </summary>
        private bool NotSupportedIn(string oracletype)
        {
            bool ret = false;
            if (string.Compare(oracletype, "REF CURSOR", true) == 0)
                ret = true;

            if (string.Compare(oracletype, "TABLE", true) == 0)
                ret = true;

            if (string.Compare(oracletype, "PL/SQL TABLE", true) == 0)
                ret = true;

            return ret;
        }



        /// <summary>
        /// The output side refuses only the two table types, so REF CURSOR outputs are allowed.
        /// DescribeObjects handles a TABLE OUT that has a type name before it calls this check.
        /// </summary>
        private bool NotSupportedOut(string oracletype)
        {
            bool ret = false;

            if (string.Compare(oracletype, "TABLE", true) == 0)
                ret = true;

            if (string.Compare(oracletype, "PL/SQL TABLE", true) == 0)
                ret = true;

            return ret;
        }

        /// <summary>
        /// Example: owners "hr" and " sales" with identifier X give WHERE (T.OWNER = :XOwner0 OR
        /// T.OWNER = :XOwner1), with XOwner0 = HR and XOwner1 = SALES. The identifier keeps
        /// parameter names distinct when several clauses share one command.
        /// </summary>
        private BaseWhere BaseWhereClause(string identifier)
        {
            IEnumerable<NamedFilter<string, OracleParameter>> ownerDataTuple = owners.Select((p, index) => new NamedFilter<string, OracleParameter>(string.Format("T.OWNER = {1}{0}Owner{2}", identifier, VariableMarker, index), new OracleParameter(string.Format("{0}Owner{1}", identifier, index), p.Trim().ToUpper())));
            string subWhere = string.Join(" OR ",ownerDataTuple.Select(p => p.Comparrison).ToArray());
            string whereclause = string.Format("WHERE ({0})", subWhere);
            return new BaseWhere{WhereCondition = whereclause, Parameters = ownerDataTuple.Select(p => p.Parameter).ToList() };
        }

        /// <summary>
        /// Builds Oracle/tables/table/column XML from ALL_TABLES (minus materialized views),
        /// ALL_VIEWS and ALL_MVIEWS, each limited to the configured owners and optional name lists,
        /// then reads ALL_TAB_COLS for every table entry found. All queries share one connection,
        /// and each reader is closed before the next command runs. Column elements carry the type,
        /// size, required, key and virtual attributes that DescribeSchema reads.
        /// </summary>
        public XmlDocument DiscoverSchema()
        {
            Packages = new List<Package>();
            SMOProperties = new List<Properties>();
            DataAccess dataAccess = new DataAccess(broker);

            TypeMappings typeMappings = new TypeMappings();
            // This cast relies on GetTypeMappings having stored TypeMapping; DescribeSchema calls
            // it before this method. The mapping decides each column's valid flag in
            // SMOProperties.
            typeMappings = (TypeMappings)dataAccess.ServiceBroker.Service.ServiceConfiguration["TypeMapping"];
            XmlDocument schema = new XmlDocument();
            XmlElement element;
            XmlElement tablesElement;
            XmlNode root = schema.DocumentElement;
            string typeExecute = "";
            element = schema.CreateElement("Oracle");
            schema.AppendChild(element);
            root = schema.DocumentElement;
            // The tables element is attached to the root only after all three listing queries. It
            // must be attached before the column loop, which finds table entries by searching the
            // document.
            tablesElement = schema.CreateElement("tables");

            using (OracleConnection conn = new OracleConnection(BuildConnectionString()))
            {
                OracleDataReader rdr = null;

                OracleParameter tblSchema = new OracleParameter("tblSchema", OracleDbType.Varchar2, 255);
                OracleParameter tblName = new OracleParameter("tblName", OracleDbType.Varchar2, 255);
                OracleParameter tblObjectName = new OracleParameter("tblObjectName", OracleDbType.Varchar2, 255);

                conn.Open();

                if (getTables)
                {
                    List<OracleParameter> tableSpecificData = new List<OracleParameter>();
                    // Each owner clause gets its own identifier, so its parameter names stay
                    // distinct when several clauses are joined in one command.
                    BaseWhere baseWhere = BaseWhereClause("baseWhereOne");
                    typeExecute = baseWhere.WhereCondition;
                    tableSpecificData.AddRange(baseWhere.Parameters);

                    // With a table list, each name is cut to the part after the last dot and
                    // upper-cased, so hr.Employees matches EMPLOYEES under any configured owner.
                    if (listTables.Count > 0)
                    {
                        BaseWhere baseWhere2 = new BaseWhere();
                        baseWhere2 = BaseWhereClause("baseWhereTwo");
                        typeExecute += " AND T.TABLE_NAME NOT IN (";
                        typeExecute += " SELECT OBJECT_NAME FROM ALL_OBJECTS ";
                        typeExecute += baseWhere2.WhereCondition;
                        tableSpecificData.AddRange(baseWhere2.Parameters);
                        typeExecute += " AND OBJECT_TYPE = 'MATERIALIZED VIEW')";
                        IEnumerable<NamedFilter<string, OracleParameter>> tbDataTuple = listTables.Select((p, index) => new NamedFilter<string, OracleParameter>(string.Format("{0}TBName{1}", VariableMarker, index), new OracleParameter(string.Format("TBName{0}", index), p.Substring(p.LastIndexOf('.') + 1).ToUpper())));
                        string subTBList = string.Join(",", tbDataTuple.Select(p => p.Comparrison).ToArray());
                        typeExecute += string.Format(" AND T.TABLE_NAME IN ({0})", subTBList);
                        tableSpecificData.AddRange(tbDataTuple.Select(p => p.Parameter));
                    }

                    BaseWhere baseWhere3 = new BaseWhere();
                    baseWhere3 = BaseWhereClause("baseWhereThree");

                    // The materialized-view exclusion is always added here. With a table list it
                    // was also added above, under its own parameter names.
                    OracleCommand tablesCmd = new OracleCommand("SELECT DISTINCT T.OWNER, T.TABLE_NAME FROM ALL_TABLES T "
                                                                + typeExecute + " AND T.TABLE_NAME NOT IN ( SELECT OBJECT_NAME FROM ALL_OBJECTS " + baseWhere3.WhereCondition
                                                                + " AND OBJECT_TYPE = 'MATERIALIZED VIEW') order by Table_name", conn);

                    // The parameters are added in the order their placeholders appear in the text,
                    // because this command binds by position.
                    tablesCmd.Parameters.AddRange(tableSpecificData.ToArray());
                    tablesCmd.Parameters.AddRange(baseWhere3.Parameters.ToArray());

                    tablesCmd.CommandType = CommandType.Text;

                    rdr = tablesCmd.ExecuteReader();
                    while (rdr.Read())
                    {
                        element = schema.CreateElement("table");
                        element.SetAttribute("name", rdr["TABLE_NAME"].ToString());
                        element.SetAttribute("schema", rdr["OWNER"].ToString());
                        element.SetAttribute("valid", "yes");
                        element.SetAttribute("SMOTypes", SMOTypes.Table.ToString());
                        tablesElement.AppendChild(element);
                    }
                    rdr.Close();
                }

                if (getViews)
                {
                    List<OracleParameter> viewsData = new List<OracleParameter>();
                    BaseWhere baseWhere = BaseWhereClause("ViewBaseWhere");

                    typeExecute = baseWhere.WhereCondition;
                    viewsData.AddRange(baseWhere.Parameters);

                    if (listViews.Count > 0)
                    {
                        // View names are cut after the first dot rather than the last, so hr.v_emp
                        // gives V_EMP and a.b.c gives B.C.
                        IEnumerable<ParameterFilter<OracleParameter, string>> viewDataTuple = listViews.Select((p, index) => new ParameterFilter<OracleParameter, string>(new OracleParameter(string.Format("P{0}", index), p.Substring(p.IndexOf('.') + 1).ToUpper()), string.Format("T.VIEW_NAME = {1}P{0}", index, VariableMarker)));
                        string subTBList = string.Join(" OR ", viewDataTuple.Select(p => p.Comparrison).ToArray());
                        typeExecute += string.Format(" AND ({0})", subTBList);
                        viewsData.AddRange(viewDataTuple.Select(p => p.Parameter));
                    }

                    OracleCommand viewsCmd = new OracleCommand("SELECT DISTINCT T.OWNER, T.VIEW_NAME FROM ALL_VIEWS T " + typeExecute + " order by View_name", conn);
                    viewsCmd.Parameters.AddRange(viewsData.ToArray());
                    rdr = viewsCmd.ExecuteReader();
                    while (rdr.Read())
                    {
                        element = schema.CreateElement("table");
                        element.SetAttribute("name", rdr["VIEW_NAME"].ToString());
                        element.SetAttribute("schema", rdr["OWNER"].ToString());
                        element.SetAttribute("valid", "yes");
                        element.SetAttribute("SMOTypes", SMOTypes.View.ToString());
                        tablesElement.AppendChild(element);
                    }
                    rdr.Close();
                }

                // A second pass under the same switch lists ALL_MVIEWS and records each entry as a
                // View. Materialized views therefore get list methods but no write methods.
                if (getViews)
                {
                    List<OracleParameter> viewsData = new List<OracleParameter>();
                    BaseWhere baseWhere = BaseWhereClause("MViewBaseWhere");

                    typeExecute = baseWhere.WhereCondition;
                    viewsData.AddRange(baseWhere.Parameters);

                    if (listViews.Count > 0)
                    {
                        IEnumerable<ParameterFilter<OracleParameter, string>> viewDataTuple = listViews.Select((p, index) => new ParameterFilter<OracleParameter, string>(new OracleParameter(string.Format("P{0}", index), p.Substring(p.IndexOf('.') + 1).ToUpper()), string.Format(" T.MVIEW_NAME = {1}P{0}", index, VariableMarker)));
                        string subTBList = string.Join(" OR ", viewDataTuple.Select(p => p.Comparrison).ToArray());
                        typeExecute += string.Format(" AND ({0})", subTBList);
                        viewsData.AddRange(viewDataTuple.Select(p => p.Parameter).ToList());
                    }

                    OracleCommand viewsCmd = new OracleCommand("SELECT DISTINCT T.OWNER, T.MVIEW_NAME FROM ALL_MVIEWS T " + typeExecute + " order by MView_name", conn);
                    viewsCmd.Parameters.AddRange(viewsData.ToArray());

                    rdr = viewsCmd.ExecuteReader();
                    while (rdr.Read())
                    {
                        element = schema.CreateElement("table");
                        element.SetAttribute("name", rdr["MVIEW_NAME"].ToString());
                        element.SetAttribute("schema", rdr["OWNER"].ToString());
                        element.SetAttribute("valid", "yes");
                        element.SetAttribute("SMOTypes", SMOTypes.View.ToString());
                        tablesElement.AppendChild(element);
                    }
                    rdr.Close();
                }

                root.AppendChild(tablesElement);

                // One command is reused for every table, with only the values of the two bound
                // parameters changed on each pass.
                OracleCommand columnsCmd = new OracleCommand("", conn);
                columnsCmd.Parameters.Add(tblSchema);
                columnsCmd.Parameters.Add(tblName);

                foreach (XmlElement oTable in schema.GetElementsByTagName("table"))
                {
                    tblSchema.Value = oTable.GetAttribute("schema");
                    tblName.Value = oTable.GetAttribute("name");

                    // Columns of type LONG RAW, BLOB, RAW or BFILE are never described. IS_KEY is
                    // yes when the column belongs to a primary-key constraint, IS_REQUIRED is yes
                    // for non-nullable columns, and IS_IDENTITY is always no.
                    columnsCmd.CommandText = "SELECT DISTINCT "
                    + "COLUMN_NAME , "
                    + "DATA_TYPE, "
                    + "CHAR_LENGTH, "
                    + "DATA_PRECISION, "
                    + "DATA_SCALE, "
                    + "CASE NULLABLE WHEN 'Y' THEN 'no' ELSE 'yes' END AS IS_REQUIRED, "
                    + "'no' AS IS_IDENTITY, "
                    + "CASE WHEN EXISTS (SELECT 1 FROM ALL_CONS_COLUMNS A JOIN ALL_CONSTRAINTS C ON C.CONSTRAINT_NAME = A.CONSTRAINT_NAME WHERE C.CONSTRAINT_TYPE = 'P' AND A.OWNER = COL.OWNER AND A.TABLE_NAME = COL.TABLE_NAME AND A.COLUMN_NAME = COL.COLUMN_NAME) THEN 'yes' ELSE 'no' END AS IS_KEY, "
                    + "CASE VIRTUAL_COLUMN WHEN 'YES' THEN 'true' ELSE 'false' END AS IS_VIRTUAL "
                    + "FROM ALL_TAB_COLS COL "
                    + "WHERE COL.OWNER = :tblSchema AND COL.TABLE_NAME = :tblName AND COL.DATA_TYPE NOT IN ('LONG RAW','BLOB','RAW','BFILE')" +
                      (includeHiddenColumns ? string.Empty : " AND HIDDEN_COLUMN='NO'");

                    rdr = columnsCmd.ExecuteReader();
                    while (rdr.Read())
                    {
                        // Only the first column with a given name is kept, whichever table it came
                        // from.
                        if (SMOProperties.FindAll(p => p.name == rdr["COLUMN_NAME"].ToString()).Count == 0)
                        {
                            SMOProperties.Add(new Properties()
                            {
                                name = rdr["COLUMN_NAME"].ToString(),
                                type = rdr["DATA_TYPE"].ToString(),
                                charMaxLength = rdr["CHAR_LENGTH"].ToString(),
                                numericPrecision = rdr["DATA_PRECISION"].ToString(),
                                numericScale = rdr["DATA_SCALE"].ToString(),
                                required = rdr["IS_REQUIRED"].ToString().ToLower(),
                                auto = rdr["IS_IDENTITY"].ToString(),
                                key = (rdr["IS_KEY"].ToString()),
                                direction = string.Empty,
                                valid = ((typeMappings.Contains(rdr["DATA_TYPE"].ToString()) == false) ? "no" : "yes"),
                                IsVirtual = bool.Parse(rdr["IS_VIRTUAL"].ToString())
                            });
                        }

                        string dataType = rdr["DATA_TYPE"].ToString();
                        string precision = rdr["DATA_PRECISION"].ToString();
                        // FLOAT precision is in binary digits, and multiplying by 0.30103 converts
                        // it to decimal digits: FLOAT(126) gives 37.93, which rounds to 38, and
                        // FLOAT(63) gives 19.
                        if (string.Compare(dataType, "FLOAT", true) == 0)
                        { precision = Math.Round(int.Parse(rdr["DATA_PRECISION"].ToString(), CultureInfo.InvariantCulture) * .30103).ToString(); }
                        element = schema.CreateElement("column");
                        element.SetAttribute("name", rdr["COLUMN_NAME"].ToString());
                        element.SetAttribute("type", dataType);
                        element.SetAttribute("charMaxLength", rdr["CHAR_LENGTH"].ToString());
                        element.SetAttribute("numericPrecision", precision);
                        element.SetAttribute("numericScale", rdr["DATA_SCALE"].ToString());
                        element.SetAttribute("required", rdr["IS_REQUIRED"].ToString().ToLower());
                        element.SetAttribute("auto", rdr["IS_IDENTITY"].ToString());
                        element.SetAttribute("key", rdr["IS_KEY"].ToString());
                        element.SetAttribute("direction", "");
                        element.SetAttribute("isVirtual", rdr["IS_VIRTUAL"].ToString());
                        oTable.AppendChild(element);
                        oTable.Attributes["valid"].Value = "yes";
                    }
                    rdr.Close();
                }
            }

            // An extra VARCHAR2 entry named empty is always appended after the tables have been
            // read.
            SMOProperties.Add(new Properties()
            {
                name = "empty",
                type = "VARCHAR2",
                charMaxLength = "255",
                numericPrecision = "0",
                numericScale = "0",
                required = "false",
                auto = "false",
                key = "false",
                direction = string.Empty,
                valid = "yes"
            });

            return schema;
        }

        /// <summary>
        /// Builds Oracle/operations/operation/column XML. First it reads one operation per program
        /// from ALL_ARGUMENTS joined to VALID ALL_OBJECTS of the requested type, then reads each
        /// operation's argument rows ordered by SEQUENCE, skipping overloaded programs. For
        /// packages the name list filters package names and argument rows stop at data level 1;
        /// otherwise it filters object names. The finally block closes the connection even when a
        /// query fails.
        /// </summary>
        private XmlDocument DiscoverObjects(List<string> list, SMOTypes type)
        {
            XmlDocument schema = new XmlDocument();
            List<OracleParameter> QryTypeData = new List<OracleParameter>();
            BaseWhere baseWhere = BaseWhereClause("DiscBaseWhere");

            string typeExecute = baseWhere.WhereCondition;
            QryTypeData.AddRange(baseWhere.Parameters);
            if (list.Count > 0)
            {
                // Names are cut after the last dot and upper-cased, so hr.pkg_orders matches
                // PKG_ORDERS.
                IEnumerable<NamedFilter<string, OracleParameter>> qryTypeDataTuple = list.Select((p, index) => new NamedFilter<string, OracleParameter>(string.Format("{0}Pdo{1}", VariableMarker, index), 
                    new OracleParameter(string.Format("Pdo{0}", index), p.Substring(p.LastIndexOf('.') + 1).ToUpper())));
                string subTBList = string.Join(",", qryTypeDataTuple.Select(p => p.Comparrison).ToArray());
                if (type == SMOTypes.Package) { typeExecute += string.Format(" AND T.PACKAGE_NAME IN ({0})", subTBList); }
                else { typeExecute += string.Format(" AND T.OBJECT_NAME  IN ({0})", subTBList); }
                QryTypeData.AddRange(qryTypeDataTuple.Select(p => p.Parameter));
            }

            using (OracleConnection conn = new OracleConnection(BuildConnectionString()))
            {
                conn.Open();

                try
                {
                    StringBuilder cb = new StringBuilder();
                    cb.AppendLine("SELECT DISTINCT "
                    + "T.OWNER as OWNER, "
                    + "T.PACKAGE_NAME as PACKAGE_NAME, "
                    + "T.OBJECT_NAME as OBJECT_NAME , "
                    + "O.OBJECT_TYPE as OBJECT_TYPE, "
                    + "O.OBJECT_ID AS OBJECT_ID");


                    cb.AppendLine("FROM ALL_ARGUMENTS T JOIN ALL_OBJECTS O ON T.OBJECT_ID = O.OBJECT_ID");
                    cb.AppendLine(typeExecute);
                    cb.AppendLine("AND O.STATUS = 'VALID'");
                    cb.AppendLine("AND OBJECT_TYPE = :ObjectType");
                    cb.AppendLine("ORDER BY OBJECT_NAME");

                    // ObjectType is added last because its placeholder comes last in the text.
                    // Package gives PACKAGE, Procedure gives PROCEDURE and Function gives
                    // FUNCTION.
                    QryTypeData.Add(new OracleParameter("ObjectType", type.ToString().ToUpperInvariant()));

                    GetOperations(schema, cb.ToString(), conn, QryTypeData);


                    // Each operation gets its own argument query, with the same owner filter and
                    // with its package name, object name and object id.
                    foreach (XmlElement node in schema.GetElementsByTagName("operation"))
                    {
                        XmlElement element;
                        BaseWhere baseWhereCol = BaseWhereClause("PkgColumn");
                        typeExecute = baseWhereCol.WhereCondition;
                        StringBuilder ca = new StringBuilder();
                        ca.AppendLine("SELECT "
                        + "T.OWNER AS OWNER,"
                        + "T.PACKAGE_NAME as PACKAGE_NAME,"
                        + "T.OBJECT_NAME as OBJECT_NAME, "
                        + "T.ARGUMENT_NAME as ARGUMENT_NAME,"
                        + "T.DATA_TYPE as DATA_TYPE,"
                        + "T.IN_OUT as IN_OUT, "
                        + "T.DATA_LENGTH as DATA_LENGTH, "
                        + "T.DATA_PRECISION as DATA_PRECISION,");


                        ca.AppendLine("T.DATA_SCALE as DATA_SCALE, "
                        + "T.SEQUENCE as SEQUENCE, "
                        + "T.POSITION as POSITION, "
                        + "T.DATA_LEVEL as DATA_LEVEL, "
                        + "T.TYPE_SUBNAME as TYPE_SUBNAME, "
                        + "T.TYPE_OWNER as TYPE_OWNER, "
                        + "T.TYPE_NAME as TYPE_NAME, "
                        + "T.DEFAULTED as DEFAULTED");

                        ca.AppendLine("FROM ALL_ARGUMENTS T");
                        ca.AppendLine(typeExecute);

                        // DATA_LEVEL < 2 keeps top-level arguments (level 0) and their first-level
                        // attributes (level 1), which AppendOperationOrParent attaches under their
                        // parent.
                        if (type == SMOTypes.Package)
                            ca.AppendLine("AND PACKAGE_NAME = :tblPackageName AND T.OBJECT_NAME = :tblObjectName AND OBJECT_ID = :tblObjectId AND DATA_LEVEL < 2 AND OVERLOAD IS NULL ");
                        else
                            ca.AppendLine("AND T.OBJECT_NAME = :tblObjectName AND OVERLOAD IS NULL AND OBJECT_ID = :tblObjectId");

                        ca.AppendLine("ORDER BY SEQUENCE ASC");

                        OracleCommand columnsCmd = new OracleCommand(ca.ToString(), conn);

                        columnsCmd.Parameters.AddRange(baseWhereCol.Parameters.ToArray());

                        if (type == SMOTypes.Package)
                            columnsCmd.Parameters.Add("tblPackageName", node.GetAttribute("packagename"));

                        columnsCmd.Parameters.Add("tblObjectName", node.GetAttribute("objectname"));
                        columnsCmd.Parameters.Add("tblObjectId", node.GetAttribute("objectid"));

                        using (OracleDataReader rdr = columnsCmd.ExecuteReader())
                        {
                            while (rdr.Read())
                            {
                                // The helper returns either a new column element or a subtype
                                // element, and the attributes below are set on whichever one it
                                // returns.
                                AppendOperationOrParent(rdr, node, schema, out element);

                                string dataType = rdr["DATA_TYPE"].ToString();
                                string precision = rdr["DATA_PRECISION"].ToString();
                                // The empty-precision check keeps int.Parse from throwing on FLOAT
                                // arguments that have no declared precision.
                                if (string.Compare(dataType, "FLOAT", true) == 0 && !string.IsNullOrEmpty(precision))
                                { precision = Math.Round(int.Parse(rdr["DATA_PRECISION"].ToString(), CultureInfo.InvariantCulture) * .30103).ToString(); }
                                string maxLength = rdr["DATA_LENGTH"].ToString();
                                // VARCHAR2 arguments with no declared length get 4000, which
                                // BuildOracleParameter later uses as the parameter Size.
                                if (string.Compare(dataType, "VARCHAR2", true) == 0 && string.IsNullOrEmpty(maxLength))
                                    maxLength = "4000";

                                element.SetAttribute("type", dataType);
                                element.SetAttribute("charMaxLength", maxLength);
                                element.SetAttribute("numericPrecision", precision);
                                element.SetAttribute("numericScale", rdr["DATA_SCALE"].ToString());
                                element.SetAttribute("defaulted", rdr["DEFAULTED"].ToString());
                                element.SetAttribute("auto", "false");
                                element.SetAttribute("key", "false");
                                // The sequence attribute stored here is what
                                // AppendOperationOrParent searches on when it places level-1 rows
                                // that come later.
                                element.SetAttribute("position", rdr["POSITION"].ToString());
                                element.SetAttribute("sequence", rdr["SEQUENCE"].ToString());
                                element.SetAttribute("direction", rdr["IN_OUT"].ToString());
                                element.SetAttribute("typeOwner", rdr["TYPE_OWNER"].ToString());
                                element.SetAttribute("typeName", rdr["TYPE_NAME"].ToString());

                            }
                        }
                    }
                }
                finally
                {
                    conn.Close();
                }
            }

            return schema;
        }

        /// <summary>
        /// Places one ALL_ARGUMENTS row. Level-1 rows are attached under the column whose sequence
        /// equals the row's SEQUENCE minus its POSITION; other rows become column elements under
        /// the operation. This works because rows arrive ordered by SEQUENCE and the caller stores
        /// each column's sequence before the next row.
        /// </summary>
        internal static void AppendOperationOrParent(DbDataReader rdr, XmlElement operation, XmlDocument schema, out XmlElement element)
        {
            string parameterName = rdr["ARGUMENT_NAME"].ToString();

            // in the case of a function's output, ARGUMENT_NAME will be null
            if (string.IsNullOrEmpty(parameterName) && rdr["DATA_LEVEL"].ToString() == "0" && rdr["IN_OUT"].ToString() == "OUT")
            {
                parameterName = ReturnValue;
            }

            int position = 0;
            int sequence = 0;

            // if data level is probing into a second value, check whether
            // this is a subtype - denoted by PL/SQL RECORD
            if (rdr["DATA_LEVEL"].ToString() == "1")
            {
                // refcursor's will be identified with a SUBTYPE at data level 1
                element = schema.CreateElement("subtype");

                // POSITION is read into sequence and SEQUENCE into position, so newPosition is
                // SEQUENCE minus POSITION. A row with SEQUENCE 5 and POSITION 2 is attached under
                // the column whose sequence is 3.
                int.TryParse(rdr["POSITION"].ToString(), out sequence);
                int.TryParse(rdr["SEQUENCE"].ToString(), out position);
                int newPosition = position - sequence;

                XmlNode column = operation.SelectSingleNode("column[@sequence='" + newPosition + "']");

                // A level-1 row whose parent column is not found gets attributes but is never
                // added to the document.
                if (column != null)
                {
                    element.SetAttribute("name", rdr["TYPE_SUBNAME"].ToString());
                    element.SetAttribute("parentname", column.Attributes["name"].Value);

                    column.AppendChild(element);
                }
            }
            else
            {
                element = schema.CreateElement("column");
                element.SetAttribute("name", parameterName);

                operation.AppendChild(element);
            }
        }

        /// <summary>
        /// Creates the Oracle root and its operations element on an empty document, then adds one
        /// operation per row of the given query, each marked valid. It must be the first code to
        /// write to the document, because an XmlDocument accepts only one root element.
        /// </summary>
        private void GetOperations(XmlDocument schema, string command, OracleConnection conn, List<OracleParameter> parameters)
        {
            XmlElement element;
            XmlElement operationsElement;
            XmlNode root;

            element = schema.CreateElement("Oracle");
            schema.AppendChild(element);
            root = schema.DocumentElement;
            operationsElement = schema.CreateElement("operations");

            OracleDataReader rdr = null;

            OracleCommand pkgCmd = new OracleCommand(command, conn);
            pkgCmd.Parameters.AddRange(parameters.ToArray());

            rdr = pkgCmd.ExecuteReader();
            while (rdr.Read())
            {
                element = schema.CreateElement("operation");
                element.SetAttribute("packagename", rdr["PACKAGE_NAME"].ToString());
                element.SetAttribute("objectname", rdr["OBJECT_NAME"].ToString());
                element.SetAttribute("schema", rdr["OWNER"].ToString());
                element.SetAttribute("objectid", rdr["OBJECT_ID"].ToString());
                element.SetAttribute("valid", "yes");
                operationsElement.AppendChild(element);
            }
            rdr.Close();
            root.AppendChild(operationsElement);
        }

        /// <summary>
        /// Looks the Oracle type up in the stored mapping. Any exception from the lookup is
        /// swallowed and Memo is returned.
        /// </summary>
        private SoType GetSOType(string OracleType)
        {
            TypeMappings typeMappings = (TypeMappings)this.broker.Service.ServiceConfiguration["TypeMapping"];
            SoType soType = SoType.Memo;

            try
            {
                soType = typeMappings[OracleType];
            }
            catch { }

            return soType;
        }

        /// <summary>
        /// Stores the mapping from Oracle type name to SoType under TypeMapping in the service
        /// configuration. DescribeSchema calls this before anything reads the mapping. An empty
        /// type name maps to Text.
        /// </summary>
        public void GetTypeMappings()
        {
            using (DataAccess dataAccess = new DataAccess(broker))
            {
                TypeMappings typeMappings = new TypeMappings();
                typeMappings.Add("PL/SQL RECORD", SoType.Memo);
                typeMappings.Add("PL/SQL TABLE", SoType.Memo);
                typeMappings.Add("PL/SQL BOOLEAN", SoType.YesNo);
                typeMappings.Add("REF CURSOR", SoType.Memo);
                typeMappings.Add("VARCHAR2", SoType.Memo);
                typeMappings.Add("NVARCHAR2", SoType.Memo);
                typeMappings.Add("NUMBER", SoType.Decimal);
                typeMappings.Add("LONG", SoType.Memo);
                typeMappings.Add("", SoType.Text);
                typeMappings.Add("DATE", SoType.DateTime);
                typeMappings.Add("INTERVAL YEAR TO MONTH", SoType.Number);
                typeMappings.Add("BINARY_FLOAT", SoType.Decimal);
                typeMappings.Add("BINARY_DOUBLE", SoType.Decimal);
                typeMappings.Add("CHAR", SoType.Text);
                typeMappings.Add("NCHAR", SoType.Text);
                typeMappings.Add("CLOB", SoType.Memo);
                typeMappings.Add("NCLOB", SoType.Memo);
                typeMappings.Add("TIMESTAMP(6)", SoType.Text);
                typeMappings.Add("ROWID", SoType.Text);
                typeMappings.Add("RAW", SoType.Memo);
                typeMappings.Add("UNDEFINED", SoType.Memo);
                typeMappings.Add("FLOAT", SoType.Decimal);
                typeMappings.Add("XMLType", SoType.Memo);
                typeMappings.Add("UROWID", SoType.Text);
                typeMappings.Add("TIMESTAMP", SoType.DateTime);
                typeMappings.Add("TIMESTAMP WITH LOCAL TIME ZONE", SoType.DateTime);
                typeMappings.Add("TIMESTAMP WITH TIME ZONE", SoType.DateTime);

                dataAccess.ServiceBroker.Service.ServiceConfiguration.Add("TypeMapping", typeMappings);
            }
        }

        #endregion

        #region Execute

        /// <summary>
        /// Chooses the execution path from the type service property written at describe time.
        /// Enum.Parse ignores case here, and a value that names no SMOTypes member throws.
        /// </summary>
        public void Execute(Property[] inputs, RequiredProperties required,
        Property[] returns, MethodType methodType, ServiceObject serviceObject)
        {
            switch ((SMOTypes)Enum.Parse(typeof(SMOTypes), serviceObject.MetaData.ServiceProperties["type"].ToString(), true))
            {
                case SMOTypes.Table:
                case SMOTypes.View:
                    ExecuteTableView(inputs, returns, methodType, serviceObject);
                    break;
                case SMOTypes.Package:
                    ExecutePackage(serviceObject);
                    break;
                case SMOTypes.Function:
                    ExecuteFunction(serviceObject);
                    break;
                case SMOTypes.Procedure:
                    ExecuteProcedure(serviceObject);
                    break;
            }
        }

        /// <summary>
        /// Builds and runs one SQL statement for a table or view method on "OWNER"."OBJECT". Each
        /// input adds to several lists: bind parameters, INSERT columns and values, SET pairs, key
        /// pairs and WHERE pairs. The switch on the method type then assembles the statement. Read,
        /// Create and List results are loaded into the service package result table.
        /// </summary>
        private void ExecuteTableView(Property[] inputs, Property[] returns,
           MethodType methodType, ServiceObject serviceObject)
        {
            // For Insert...
            bool identity = false;
            int autoKeyCount = 0;
            string autoInsertedKey = string.Empty;
            // The ambient transaction is read before any work, and the service is enlisted in it
            // later, just before the statement runs.
            Transaction current = Transaction.Current;
            StringBuilder columnList = new StringBuilder();
            StringBuilder valueList = new StringBuilder();
            StringBuilder columnsReturn = new StringBuilder();
            StringBuilder assignmentList = new StringBuilder();
            StringBuilder keyList = new StringBuilder();
            StringBuilder whereList = new StringBuilder();
            StringBuilder commandBuilder = new StringBuilder();

            string type = serviceObject.MetaData.ServiceProperties["type"].ToString();
            string owner = serviceObject.MetaData.ServiceProperties["owner"].ToString();
            string obj = serviceObject.MetaData.ServiceProperties["object"].ToString();
            // Both parts are quoted, so Oracle matches them exactly as stored in the dictionary,
            // including case.
            string fullname = string.Format("{0}.{1}"
                , QuoteOracleName(owner)
                , QuoteOracleName(obj));

            // Replace any occurances that somone inputs '{65}' with chr(65)
            foreach (Property property in serviceObject.Properties)
            {
                if (listAsciiFields.Contains(property.Name))
                {

                    // Property value A{10}B becomes A, a line feed, then B. Placeholders {0}
                    // through {126} are replaced, and larger numbers stay as text.
                    if (property.Value != null && property.Value.ToString().Contains("{") && property.Value.ToString().Contains("}"))
                    {
                        for (int i = 0; i < 127; i++)
                        {
                            string asciiString = "{" + i + "}";
                            property.Value = property.Value.ToString().Replace(asciiString, ((char)i).ToString());
                        }
                    }
                }
            }

            // Check if theres and auto-increment component in the inputs -- Only feasible for Insert and Update
            foreach (Property property in serviceObject.Properties)
            {
                if (property.SoType == SoType.Autonumber && property.MetaData.Description == "Key Property")
                {
                    identity = true;
                    autoKeyCount++;
                    autoInsertedKey = property.Name;
                }
            }

            using (OracleConnection conn = new OracleConnection(BuildConnectionString()))
            {
                using (OracleCommand cmd = new OracleCommand("", conn))
                {
                    cmd.CommandType = CommandType.Text;
                    conn.Open();

                    // Which inputs get bind parameters depends on the method. Create, Read and
                    // Delete bind every input, and List binds only inputs that have a value.
                    // Update binds non-key inputs with a value or IsClear here and its keys in the
                    // loop after this one, so the parameter order follows SET before WHERE.
                    for (int i = 0; i < inputs.Length; i++)
                    {
                        // Build parameters
                        if ((!cmd.Parameters.Contains(inputs[i].MetaData.DisplayName) && methodType != MethodType.List) && (methodType != MethodType.Update))
                        {
                            cmd.Parameters.Add(BuildOracleParameter(inputs[i], ParameterDirection.Input, true));
                        }
                        else if ((!cmd.Parameters.Contains(inputs[i].MetaData.DisplayName) && methodType == MethodType.List) && (inputs[i].Value != null))
                        {
                            cmd.Parameters.Add(BuildOracleParameter(inputs[i], ParameterDirection.Input, true));
                        }
                        else if ((!cmd.Parameters.Contains(inputs[i].MetaData.DisplayName) && methodType != MethodType.List) && (methodType == MethodType.Update) && (inputs[i].MetaData.Description != "Key Property"))
                        {
                            if (inputs[i].Value != null || inputs[i].IsClear)
                                cmd.Parameters.Add(BuildOracleParameter(inputs[i], ParameterDirection.Input, true));
                        }

                        // Autonumber and AutoGuid inputs are left out of the INSERT column and
                        // value lists.
                        if (!(inputs[i].SoType == SoType.Autonumber || inputs[i].SoType == SoType.AutoGuid))
                        {
                            // Build base for columns query columns to insert
                            if (methodType == MethodType.Update)
                            {
                                // For Update only inputs with a value are listed; the other
                                // methods list every non-auto input.
                                if (inputs[i].Value != null)
                                {
                                    columnList.Append(GenerateObjectName(inputs[i]) + Separator);
                                    valueList.Append(VariableMarker + inputs[i].MetaData.DisplayName.Replace(' ', '_') + Separator);
                                }
                            }
                            else
                            {
                                columnList.Append(GenerateObjectName(inputs[i]) + Separator);
                                valueList.Append(VariableMarker + inputs[i].MetaData.DisplayName.Replace(' ', '_') + Separator);
                            }
                        }

                        // Build base for columns to update
                        if (inputs[i].MetaData.Description != "Key Property")
                        {
                            // For Update, a non-key column is assigned only when its
                            // ValueBehaviour is not Unchanged and it has a value or is being
                            // cleared. A cleared input with no value binds DBNull, which sets the
                            // column to NULL.
                            if (methodType == MethodType.Update)
                            {
                                if (inputs[i].ValueBehaviour != ValueBehaviour.Unchanged && (inputs[i].Value != null || inputs[i].IsClear))
                                {
                                    assignmentList.Append(GenerateAssignmentPair(inputs[i]) + Separator);
                                }
                            }
                            else
                            {
                                assignmentList.Append(GenerateAssignmentPair(inputs[i]) + Separator);
                            }
                        }
                        else if (inputs[i].MetaData.Description == "Key Property")
                        {
                            // Update puts every key into the key list. Read and Delete use only
                            // keys that have a value, so a key with no value drops out of their
                            // WHERE clause.
                            if (methodType == MethodType.Update)
                            {
                                keyList.Append(GenerateAssignmentPair(inputs[i]) + LogicalOperation);
                            }
                            else
                            {
                                if (inputs[i].Value != null)
                                    keyList.Append(GenerateAssignmentPair(inputs[i]) + LogicalOperation);
                            }
                        }

                        // Build base for columns to match as filter guide
                        if (inputs[i].Value != null)
                        {
                            // Every input with a value adds an equality predicate. Only List
                            // statements use this list.
                            whereList.Append(GenerateAssignmentPair(inputs[i]) + LogicalOperation);
                        }
                        else if (inputs[i].IsClear)
                        {
                            // A cleared input adds an IS NULL test and needs no bind parameter.
                            whereList.Append(GenerateIsNullPair(inputs[i]) + LogicalOperation);
                        }
                    }

                    // Key parameters are added after every SET parameter, which keeps them in the
                    // same order as the WHERE placeholders in the UPDATE text.
                    if (methodType == MethodType.Update)
                    {
                        // Add key list
                        for (int i = 0; i < inputs.Length; i++)
                        {
                            if (!cmd.Parameters.Contains(inputs[i].MetaData.DisplayName) && inputs[i].MetaData.Description == "Key Property")
                            {
                                cmd.Parameters.Add(BuildOracleParameter(inputs[i], ParameterDirection.Input, true));
                            }
                        }
                    }

                    // Resolve trailing commans on column lists
                    columnList.TrimTrailingToken(Separator);
                    valueList.TrimTrailingToken(Separator);
                    assignmentList.TrimTrailingToken(Separator);
                    keyList.TrimTrailingToken(LogicalOperation);

                    // Prepare where part of syntax
                    //existing filter functionality
                    OracleServerFilter filter = new OracleServerFilter(serviceObject.Methods[0].Filter, trimTrailingSpaces, caseSensitiveFiltering);
                    // The filter's own parameters are added after the input parameters, matching
                    // where its SQL follows the input predicates.
                    string filterWhereClause = filter.ToString();
                    if (filter.Parameters != null && filter.Parameters.Length > 0)
                        cmd.Parameters.AddRange(filter.Parameters);

                    // With a filter, the trailing AND is kept so the filter joins the input
                    // predicates, as in "A" = :A AND followed by the filter text. Without a
                    // filter, it is trimmed.
                    if (string.IsNullOrEmpty(filterWhereClause))
                        whereList.TrimTrailingToken(LogicalOperation);
                    else
                        whereList.Append(filterWhereClause);


                    // Prepare result part of syntax
                    for (int i = 0; i < returns.Length; i++)
                    {
                        // The return columns are quoted and comma-separated, and shared by the
                        // Read and List statements.
                        columnsReturn.Append(GenerateObjectName(returns[i]));
                        if (i < returns.Length - 1)
                        {
                            columnsReturn.Append(Separator);
                        }
                    }

                    switch (methodType)
                    {
                        case MethodType.Create:
                            // Example: INSERT INTO "HR"."EMP" ("ID", "NAME") VALUES (:ID, :NAME).
                            commandBuilder.Append("INSERT INTO ");
                            commandBuilder.Append(fullname);
                            commandBuilder.Append(" (");
                            commandBuilder.Append(columnList.ToString());
                            commandBuilder.Append(") VALUES (");
                            commandBuilder.Append(valueList.ToString());
                            commandBuilder.Append(")");

                            cmd.CommandText = commandBuilder.ToString();
                            break;
                        case MethodType.Delete:
                            // Oracle accepts DELETE without FROM. The WHERE clause uses only key
                            // pairs.
                            commandBuilder.Append("DELETE ");
                            commandBuilder.Append(fullname);
                            commandBuilder.Append(" WHERE ");
                            commandBuilder.Append(keyList.ToString());
                            cmd.CommandText = commandBuilder.ToString();
                            break;
                        case MethodType.List:
                            // StartRow and EndRow are inclusive row numbers. With 11 and 20, the
                            // middle query keeps rownum up to 20 and the outer query keeps rnum
                            // from 11, giving rows 11 to 20.
                            if (string.Compare(serviceObject.Methods[0].Name, "PagingList", true) == 0)
                            {
                                int startRowInput;
                                if (!int.TryParse(serviceObject.Methods[0].MethodParameters["StartRow"].Value.ToString(), out startRowInput))
                                { throw new Exception(string.Format(CultureInfo.InvariantCulture, Resource.ErrorInputFormat, serviceObject.Methods[0].MethodParameters["StartRow"].MetaData.DisplayName, serviceObject.Methods[0].MethodParameters["StartRow"].Value.ToString())); }
                                int endRowInput;
                                if (!int.TryParse(serviceObject.Methods[0].MethodParameters["EndRow"].Value.ToString(), out endRowInput))
                                { throw new Exception(string.Format(CultureInfo.InvariantCulture, Resource.ErrorInputFormat, serviceObject.Methods[0].MethodParameters["EndRow"].MetaData.DisplayName, serviceObject.Methods[0].MethodParameters["EndRow"].Value.ToString())); }
                                commandBuilder.AppendLine("SELECT ");
                                commandBuilder.AppendLine(columnsReturn.ToString());
                                commandBuilder.AppendLine(" FROM ");
                                commandBuilder.AppendLine(@"(SELECT rownum rnum, ");
                                commandBuilder.AppendLine(columnsReturn.ToString());
                                commandBuilder.AppendLine(" FROM (");
                                commandBuilder.AppendLine("SELECT ");
                                commandBuilder.AppendLine(columnsReturn.ToString());
                                commandBuilder.AppendLine(" FROM ");
                                commandBuilder.AppendLine(fullname);
                                if (whereList.Length > 0)
                                {
                                    commandBuilder.AppendLine(" WHERE ");
                                    commandBuilder.AppendLine(whereList.ToString());
                                }
                                commandBuilder.AppendLine(") WHERE rownum <= :ENDROW)");
                                commandBuilder.AppendLine(" WHERE rnum >= :STARTROW");
                                // ENDROW is added before STARTROW because it comes first in the
                                // text and this command binds by position.
                                cmd.Parameters.Add("ENDROW", endRowInput);
                                cmd.Parameters.Add("STARTROW", startRowInput);
                            }
                            else
                            {
                                // Broker paging applies only when both page number and page size
                                // are positive. Otherwise the list returns every matching row.
                                int pageNumber = broker.ServicePackage.PageNumber;
                                int pageSize = broker.ServicePackage.PageSize;

                                bool pagingEnabled = pageNumber > 0 && pageSize > 0;
                                var orderby = broker.ServicePackage.OrderBy;

                                var includeTotalRecordCount = broker.ServicePackage.IncludeTotalRecordCount;
                                // The count query gets its own builder and repeats the FROM, WHERE
                                // and ORDER BY parts so it counts the same rows.
                                var totalRecordCountBuilder = includeTotalRecordCount ? new StringBuilder() : null;

                                if (pagingEnabled)
                                {
                                    // Set HandledPaging flag to True, since we support paging in this service
                                    broker.HandledPaging = true;

                                    // The two wrappers opened here are closed after the ORDER BY,
                                    // so ROWNUM is assigned to rows that are already sorted.
                                    commandBuilder.AppendLine(string.Format("SELECT {0} FROM (", columnsReturn.ToString()));

                                    // ORDER BY clause must be specified before ROWNUM is added in order to return correct paging results
                                    commandBuilder.AppendLine(string.Format("SELECT {0}, ROWNUM page_rownum FROM (", columnsReturn.ToString()));
                                }

                                commandBuilder.AppendLine("SELECT");
                                commandBuilder.AppendLine(columnsReturn.ToString());
                                commandBuilder.AppendLine("FROM");
                                commandBuilder.AppendLine(fullname);

                                if (includeTotalRecordCount)
                                {
                                    totalRecordCountBuilder.AppendLine("SELECT");
                                    totalRecordCountBuilder.AppendLine("COUNT(*)");
                                    totalRecordCountBuilder.AppendLine("FROM");
                                    totalRecordCountBuilder.AppendLine("(SELECT * FROM");
                                    totalRecordCountBuilder.AppendLine(fullname);
                                }

                                if (whereList.Length > 0)
                                {
                                    commandBuilder.AppendLine("WHERE");
                                    commandBuilder.AppendLine(whereList.ToString());

                                    if (includeTotalRecordCount)
                                    {
                                        totalRecordCountBuilder.AppendLine("WHERE");
                                        totalRecordCountBuilder.AppendLine(whereList.ToString());
                                    }
                                }

                                // ORDER BY must be specified for paging to work properly.
                                if (orderby.Count > 0)
                                {
                                    commandBuilder.AppendLine("ORDER BY");

                                    if (includeTotalRecordCount)
                                    {
                                        totalRecordCountBuilder.AppendLine("ORDER BY");
                                    }

                                    var suffix = ",";
                                    var i = 1;
                                    foreach (var order in orderby)
                                    {
                                        if (i == orderby.Count)
                                        {
                                            suffix = string.Empty;
                                        }
                                        // The key is quoted with inner quotes doubled, so a"b
                                        // becomes "a""b". The order value is written as given, and
                                        // the last entry drops the comma.
                                        commandBuilder.AppendLine(string.Format(@"""{0}"" {1} {2}", order.Key.Replace("\"", "\"\""), order.Value, suffix));

                                        if (includeTotalRecordCount)
                                        {
                                            totalRecordCountBuilder.AppendLine(string.Format(@"""{0}"" {1} {2}", order.Key.Replace("\"", "\"\""), order.Value, suffix));
                                        }

                                        ++i;
                                    }
                                }

                                if (pagingEnabled)
                                {
                                    /*
                                     * ***************************************************************************************************
                                     *  IMPORTANT!! - We cannot use the newer and more efficient method using 
                                     * 
                                     * *************************
                                     *  OFFSET (pageSize * (pageNumber - 1)) ROWS FETCH NEXT pageSize ROWS ONLY
                                     * *************************
                                     * 
                                     *  to perform paging in the query. This is becuase to use the OFFSET - FETCH syntax would require
                                     *  one to use the following query design, which IS NOT compatible with Oracle 10:
                                     *  
                                     *  *************************
                                     *  SELECT ... FROM (
                                     *      SELECT *, ROWNUM page_rownum FROM (
                                     *          ** YOUR CONTENTS, SELECT, FROM, ETC **
                                     *      ) ORDER BY {0} --ORDER BY MUST be specified!
                                     *  ) OFFSET {1} ROWS FETCH NEXT {0} ROWS ONLY
                                     *  *************************.
                                     *  
                                     *  So unfortunately we should use the older and more universal method of paging, which is using
                                     *  the clause: 
                                     *  
                                     *  *************************
                                     *  WHERE page_rownum <= :ENDROW /*Actually we use literals because of paging bug in Oracle cmd.ExecuteReader()//
                                     *  WHERE page_rownum > :STARTROW /*Actually we use literals because of paging bug in Oracle cmd.ExecuteReader()//
                                     * *************************.
                                     * 
                                     * ***************************************************************************************************
                                     */

                                    // Closing brackets
                                    commandBuilder.AppendLine(string.Format(")"));
                                    // Page 3 of size 10 keeps page_rownum from 21 to 30. The
                                    // limits are computed numbers written into the text, not bound
                                    // parameters.
                                    commandBuilder.AppendLine(string.Format(") WHERE page_rownum <= {0} AND page_rownum > {1}", pageNumber * pageSize, (pageNumber - 1) * pageSize));
                                }

                                // The count runs first with the same parameters. Its CommandText
                                // is replaced by the list statement afterwards, so this order must
                                // stay.
                                if (includeTotalRecordCount)
                                {
                                    totalRecordCountBuilder.AppendLine(")");
                                    cmd.CommandText = totalRecordCountBuilder.ToString();
                                    var result = cmd.ExecuteScalar();
                                    int temp;

                                    if (result != null && int.TryParse(result.ToString(), out temp))
                                    {
                                        broker.TotalRecordCount = temp;
                                    }
                                }
                            }
                            // For PagingList and list without paging, this is the only text set on
                            // the command.
                            cmd.CommandText = commandBuilder.ToString();
                            break;
                        case MethodType.Read:
                            commandBuilder.Append("SELECT ");
                            commandBuilder.Append(columnsReturn.ToString());
                            commandBuilder.Append(" FROM ");
                            commandBuilder.Append(fullname);
                            commandBuilder.Append(" WHERE ");
                            commandBuilder.Append(keyList.ToString());
                            cmd.CommandText = commandBuilder.ToString();
                            break;
                        case MethodType.Update:
                            commandBuilder.Append("UPDATE ");
                            commandBuilder.Append(fullname);
                            commandBuilder.Append(" SET ");
                            if (string.IsNullOrEmpty(assignmentList.ToString()))
                            {
                                commandBuilder.Append(keyList.ToString());
                            }
                            else
                            {
                                commandBuilder.Append(assignmentList.ToString());
                            }
                            commandBuilder.Append(" WHERE ");
                            commandBuilder.Append(keyList.ToString());
                            cmd.CommandText = commandBuilder.ToString();
                            break;
                    }

                    // With an ambient transaction, the service's parent object is enlisted as a
                    // volatile participant before the statement runs.
                    if (current != null)
                    {
                        using (DataAccess dataAccess = new DataAccess(broker))
                        {
                            current.EnlistVolatile((IEnlistmentNotification)dataAccess.ServiceBroker.Service.Parent, EnlistmentOptions.None);
                        }
                    }

                    OracleDataReader reader = null;

                    try
                    {
                        // Update and Delete return no rows. Read, Create and List go through a
                        // reader so any rows reach the result table.
                        switch (methodType)
                        {
                            case MethodType.Update:
                            case MethodType.Delete:
                                cmd.ExecuteNonQuery();
                                break;
                            case MethodType.Read:
                            case MethodType.Create:
                                reader = cmd.ExecuteReader();
                                break;
                            case MethodType.List:
                                //since we are using the implict nature of the list method to return cursors as result sets, we need to execute a list that returns a reader not a default list that returns nothing.
                                reader = cmd.ExecuteReader();
                                break;
                        }
                    }
                    catch (Exception ex)
                    {
                        // The message carries the full SQL text, and the Oracle exception is kept
                        // as the inner exception.
                        var exceptionMessage = new StringBuilder();
                        exceptionMessage.AppendLine(string.Format("Oracle threw: \"{0}\" when executing query:", ex.Message));
                        exceptionMessage.AppendLine(cmd.CommandText);
                        throw new Exception(exceptionMessage.ToString(), ex);
                    }

                    // Clear out filter cause its causing issue with PagingList
                    serviceObject.Methods[0].Filter = null;

                    // Update and Delete leave reader null, so no result table is built for them.
                    if (reader != null)
                    {
                        serviceObject.Properties.InitResultTable();
                        serviceObject.Parent.Parent.Parent.ServicePackage.ResultTable.Load(reader);

                        reader.Close();
                    }
                }
            }
        }

        /// <summary>
        /// Names the program as "OWNER"."PACKAGE"."OBJECT", for example "HR"."PKG"."RUN". Without
        /// an owner, only package and object are used.
        /// </summary>
        private void ExecutePackage(ServiceObject so)
        {
            string objectname = so.MetaData.ServiceProperties["object"].ToString();
            string packagename = so.MetaData.ServiceProperties["package"].ToString();
            string owner = so.MetaData.ServiceProperties["owner"].ToString();
            if (string.IsNullOrEmpty(owner))
            {
                ExecuteOracleStatement(so, string.Format("{0}.{1}", QuoteOracleName(packagename), QuoteOracleName(objectname)));
            }
            else
            {
                ExecuteOracleStatement(so, string.Format("{0}.{1}.{2}", QuoteOracleName(owner), QuoteOracleName(packagename), QuoteOracleName(objectname)));
            }
        }

        /// <summary>
        /// Standalone procedures and functions are named "OWNER"."OBJECT", or just "OBJECT" without
        /// an owner.
        /// </summary>
        private void ExecuteProcedure(ServiceObject so)
        {
            string owner = so.MetaData.ServiceProperties["owner"].ToString();
            string objectname = so.MetaData.ServiceProperties["object"].ToString();
            if (string.IsNullOrEmpty(owner))
            {
                ExecuteOracleStatement(so, QuoteOracleName(objectname));
            }
            else
            {
                ExecuteOracleStatement(so, string.Format("{0}.{1}", QuoteOracleName(owner), QuoteOracleName(objectname)));
            }
        }

        private void ExecuteFunction(ServiceObject so)
        {
            string owner = so.MetaData.ServiceProperties["owner"].ToString();
            string objectname = so.MetaData.ServiceProperties["object"].ToString();
            if (string.IsNullOrEmpty(owner))
            {
                ExecuteOracleStatement(so, QuoteOracleName(objectname));
            }
            else
            {
                ExecuteOracleStatement(so, string.Format("{0}.{1}", QuoteOracleName(owner), QuoteOracleName(objectname)));
            }
        }

        /// <summary>
        /// Runs a described package, procedure or function. A collection-returning program is read
        /// with a SELECT from TABLE(...) and one result row per record. Any other program is called
        /// as a stored procedure with its method parameters as inputs and its top-level properties
        /// as outputs. Those outputs are then copied back into properties and bound to the result
        /// table.
        /// </summary>
        private void ExecuteOracleStatement(ServiceObject so, string name)
        {
            using (OracleConnection conn = new OracleConnection(BuildConnectionString()))
            {
                using (OracleCommand cmd = new OracleCommand())
                {
                    cmd.Connection = conn;
                    // Binding by name lets parameters be added in any order. Their names are the
                    // quoted display names built by BuildOracleParameter.
                    cmd.BindByName = true;
                    //if we have a query based execution of a procedure that returns a record type... do it differently
                    if (so.MetaData.ServiceProperties["typeExecution"] != null &&
                        so.MetaData.ServiceProperties["typeExecution"].ToString() == "TABLE")
                    {
                        // SetupOracleCommand writes the SELECT text and adds every method
                        // parameter, binding missing values as NULL.
                        SetupOracleCommand(cmd, so, name);
                        conn.Open();
                        using (OracleDataReader dataReader = cmd.ExecuteReader())
                        {
                            so.Properties.InitResultTable();
                            while (dataReader.Read())
                            {
                                foreach (Property prop in so.Properties)
                                {
                                    if (string.Compare(prop.MetaData.ServiceProperties["direction"].ToString(), "OUT", true) == 0)
                                    {
                                        // Each OUT property is read from the result column that
                                        // has the property's name.
                                        prop.Value = dataReader[prop.Name];
                                    }
                                }
                                so.Properties.BindPropertiesToResultTable();
                            }
                        }
                        return;
                    }
                    // Any other program is called by its quoted name as a stored procedure.
                    cmd.CommandText = name;
                    cmd.CommandType = CommandType.StoredProcedure;

                    foreach (MethodParameter param in so.Methods[0].MethodParameters)
                    {
                        // A missing optional value leaves the parameter out, so Oracle applies the
                        // argument's default. A missing required value is sent as NULL.
                        if (param.Value == null)
                        {
                            if (param.IsRequired)
                                param.Value = DBNull.Value;
                            else
                                continue;
                        }
                        else if (string.Compare(param.Value.ToString(), "scnull", true) == 0)
                        {
                            param.Value = DBNull.Value;
                        }

                        // The text scnull, in any case, also sends NULL.
                        OracleParameter paramOracle = BuildOracleParameter(param, ParameterDirection.Input, false);
                        cmd.Parameters.Add(paramOracle);
                    }

                    // Only properties with an empty or missing parent become command parameters.
                    // Cursor-column and collection-attribute properties are filled after the call.
                    foreach (Property prop in so.Properties)
                    {
                        if (string.IsNullOrEmpty(prop.MetaData.ServiceProperties["parent"] == null ? "" : prop.MetaData.ServiceProperties["parent"].ToString()))
                        {
                            OracleParameter paramOracle = new OracleParameter();

                            if (prop.Name == ReturnValue)
                            {
                                paramOracle = BuildOracleParameter(prop, ParameterDirection.ReturnValue, false);
                                cmd.Parameters.Add(paramOracle);
                            }
                            else
                            {
                                if (string.Compare(prop.MetaData.ServiceProperties["direction"].ToString(), "OUT", true) < 0)
                                {
                                    paramOracle = BuildOracleParameter(prop, ParameterDirection.InputOutput, false);
                                }
                                else
                                {
                                    paramOracle = BuildOracleParameter(prop, ParameterDirection.Output, false);
                                }

                                cmd.Parameters.Add(paramOracle);
                            }
                        }
                    }

                    conn.Open();
                    // The outputs are read while the connection is still open, because ref cursor
                    // values are read from the database after the call returns.
                    cmd.ExecuteNonQuery();
                    so.Properties.InitResultTable();

                    int index = 0;
                    List<OracleParameter> deferred = new List<OracleParameter>();
                    for (int i = 0; i < cmd.Parameters.Count; i++)
                    {
                        // Quotes are stripped so the parameter name, which comes from the
                        // property's display name, can find the property by name.
                        string paramname = cmd.Parameters[i].ParameterName.Replace("\"", string.Empty);
                        OracleParameter p = cmd.Parameters[i];
                        // Only output parameters and ref cursors
                        if (p.Direction != ParameterDirection.Input)
                        {
                            switch (p.OracleDbType)
                            {
                                case OracleDbType.RefCursor:
                                    // In XML mode a cursor fills one property and counts toward
                                    // the single output row. Otherwise the cursor is deferred
                                    // until the scalar outputs have been bound.
                                    if (ComplexAsXML)
                                    {
                                        AssignPropertyValueFromCursor(so, paramname, p, ComplexAsXML);
                                        ++index;
                                    }
                                    else deferred.Add(p);
                                    break;
                                // Object values are assigned but not counted, so an Object output
                                // alone binds no row.
                                case OracleDbType.Object:
                                    AssignPropertyValueFromObject(so, paramname, p);
                                    break;
                                case OracleDbType.Clob:
                                    AssignPropertyValueFromClob(so, paramname, p);
                                    ++index;
                                    break;
                                default:
                                    AssignPropertyValue(so, paramname, p);
                                    ++index;
                                    break;
                            }
                        }
                    }

                    // The scalar outputs form one result row, bound only if at least one value was
                    // assigned.
                    if (index > 0) { so.Properties.BindPropertiesToResultTable(); }

                    // Each flattened cursor clears every property and binds one row per record.
                    // The result table therefore holds the scalar row first, followed by the
                    // cursor rows.
                    foreach (var item in deferred)
                    {
                        string paramname = item.ParameterName.Replace("\"", string.Empty);
                        AssignPropertyValueFromCursor(so, paramname, item, ComplexAsXML);
                    }
                }
            }
        }

        /// <summary>
        /// In XML mode, every cursor record becomes one element named after the parameter, with one
        /// child per column, all under a root element. The whole document is stored in the property
        /// named after the parameter. Otherwise every property is cleared, and each record sets the
        /// properties named parameter_column and binds a row.
        /// </summary>
        private static void AssignPropertyValueFromCursor(ServiceObject so, string paramname, OracleParameter p, bool asXML)
        {
            if (asXML)
            {
                OracleDataReader rdr = ((OracleRefCursor)p.Value).GetDataReader();

                XmlDocument doc = new XmlDocument();
                XmlElement root = doc.CreateElement("root");
                doc.AppendChild(root);

                string rsString = null;
                while (rdr.Read())
                {
                    XmlElement element = doc.CreateElement(paramname);

                    for (int i = 0; i < rdr.FieldCount; i++)
                    {
                        XmlElement nene = doc.CreateElement(rdr.GetName(i));

                        // DBNull columns produce an empty element. Other values use ToString, so
                        // their text follows the current culture.
                        if (rdr.GetValue(i).GetType() != typeof(DBNull))
                            nene.InnerText = rdr[i].ToString();

                        element.AppendChild(nene);
                    }
                    root.AppendChild(element);
                }
                rsString = doc.OuterXml;
                doc = null;

                // Example: cursor P_CUR with rows (1, A) and (2, NULL) in columns ID and NAME
                // gives one root with two P_CUR elements, the second having an empty NAME.
                so.Properties[paramname].Value = rsString;
            }
            else
            {
                // Clearing first keeps scalar values and earlier cursor rows from being repeated
                // in this cursor's rows.
                for (int i = 0; i < so.Properties.Count; i++)
                    so.Properties[i].Value = null;

                OracleDataReader rdr = ((OracleRefCursor)p.Value).GetDataReader();

                while (rdr.Read())
                {
                    for (int i = 0; i < rdr.FieldCount; i++)
                    {
                        // Cursor P_CUR with column NAME fills the property P_CUR_NAME, the name
                        // CreateRefCursorProperty builds.
                        string name = string.Format("{0}_{1}", paramname, rdr.GetName(i));
                        if (rdr.GetValue(i).GetType() == typeof(DBNull))
                            so.Properties[name].Value = null;
                        else
                            so.Properties[name].Value = rdr[i].ToString();
                    }
                    so.Properties.BindPropertiesToResultTable();
                }
            }
        }

        /// <summary>
        /// The provider's value object is stored on the property unchanged.
        /// </summary>
        private static void AssignPropertyValueFromObject(ServiceObject so, string paramname, OracleParameter p)
        {
            object oClass = p.Value;
            so.Properties[paramname].Value = oClass;
        }

        /// <summary>
        /// The value is set only for returned properties whose value was not fetched as NULL.
        /// RemoveAsciiFromString removes control and other excluded characters from the text.
        /// </summary>
        private static void AssignPropertyValue(ServiceObject so, string paramname, OracleParameter p)
        {
            if (so.Methods[0].ReturnProperties.Contains(paramname) && p.Status != OracleParameterStatus.NullFetched)
                so.Properties[paramname].Value = RemoveAsciiFromString(p.Value.ToString());
        }

        /// <summary>
        /// The CLOB's text is read and filtered in the same way, and only when the value really is
        /// an OracleClob.
        /// </summary>
        private static void AssignPropertyValueFromClob(ServiceObject so, string paramname, OracleParameter p)
        {
            if (so.Methods[0].ReturnProperties.Contains(paramname) && p.Status != OracleParameterStatus.NullFetched && p.Value is OracleClob)
                so.Properties[paramname].Value = RemoveAsciiFromString(((OracleClob)p.Value).Value);
        }

        /// <summary>
        /// Runs the program with SchemaOnly to learn each ref cursor's columns, then adds one
        /// returned property per column, named parameter_column. All method parameters are bound,
        /// with missing values as NULL. Any failure marks the method (Invalid) rather than
        /// throwing, and the same object is returned.
        /// </summary>
        private ServiceObject FlattenObject(ServiceObject so)
        {
            using (OracleConnection conn = new OracleConnection(BuildConnectionString()))
            {
                using (OracleCommand cmd = new OracleCommand())
                {
                    cmd.Connection = conn;
                    cmd.BindByName = true;
                    // The display name, such as HR.PKG.RUN, is used unquoted as the program name.
                    cmd.CommandText = so.MetaData.DisplayName;
                    cmd.CommandType = CommandType.StoredProcedure;

                    foreach (MethodParameter param in so.Methods[0].MethodParameters)
                    {
                        OracleParameter paramOracle = BuildOracleParameter(param, ParameterDirection.Input, false);
                        cmd.Parameters.Add(paramOracle);
                    }

                    int numberOfParams = 0;
                    int numberofCusors = 0;
                    foreach (Property prop in so.Properties)
                    {
                        OracleParameter paramOracle = new OracleParameter();

                        if (prop.Name == ReturnValue)
                        {
                            paramOracle = BuildOracleParameter(prop, ParameterDirection.ReturnValue, false);
                            cmd.Parameters.Add(paramOracle);
                        }
                        else
                        {
                            if (string.Compare(prop.MetaData.ServiceProperties["direction"].ToString(), "OUT", true) < 0)
                            {
                                paramOracle = BuildOracleParameter(prop, ParameterDirection.InputOutput, false);
                            }
                            else
                            {
                                paramOracle = BuildOracleParameter(prop, ParameterDirection.Output, false);
                            }

                            cmd.Parameters.Add(paramOracle);

                            if (paramOracle.OracleDbType == OracleDbType.RefCursor)
                                numberofCusors++;
                        }

                        numberOfParams++;
                    }

                    conn.Open();
                    try
                    {
                        // SchemaOnly asks for result-set metadata rather than data. For each ref
                        // cursor output, taken in parameter order, the current result set's schema
                        // supplies the columns, and NextResult moves on to the next one.
                        OracleDataReader rdr = cmd.ExecuteReader(CommandBehavior.SchemaOnly);
                        for (int j = 0; j < cmd.Parameters.Count; j++)
                        {
                            OracleParameter p = cmd.Parameters[j];
                            // Only output parameters and ref cursors
                            if (p.Direction != ParameterDirection.Input && p.OracleDbType == OracleDbType.RefCursor)
                            {
                                // A cursor whose result set has no columns adds no properties.
                                if(rdr.FieldCount > 0)
                                {
                                    // Create properties
                                    string paramname = p.ParameterName.Replace("\"", string.Empty);
                                    DataTable schemaTable = rdr.GetSchemaTable();
                                    foreach (DataRow row in schemaTable.Rows)
                                    {
                                        string name = row["ColumnName"].ToString();
                                        Type type = (Type)row[DataType];
                                        Property prop = CreateRefCursorProperty(so, paramname, name, type);
                                        so.Properties.Add(prop);
                                        so.Methods[0].ReturnProperties.Add(prop);
                                    }
                                }
                                rdr.NextResult();
                            }
                        }
                    }
                    catch
                    {
                        // The object is still returned and registered. Only the display name shows
                        // that describing the cursor failed.
                        so.Methods[0].MetaData.DisplayName += " (Invalid)";
                    }
                }
            }

            return so;
        }

        /// <summary>
        /// Cursor P_CUR with column NAME gives the property P_CUR_NAME, displayed as P_CUR.NAME,
        /// with P_CUR as its parent so that ExecuteOracleStatement does not bind it.
        /// </summary>
        private Property CreateRefCursorProperty(ServiceObject so, string paramname, string name, Type type)
        {
            Property property = new Property();
            string name4 = string.Format("{0}_{1}", paramname, name);
            property.Name = ServiceSDKHelper.GetUniqueName(so.Properties, name4);
            property.MetaData.DisplayName = string.Format("{0}.{1}", paramname, name);
            property.Type = type.ToString();
            property.SoType = MapSystemTypeToSoType(type.FullName);
            property.MetaData.ServiceProperties.Add("parent", paramname);
            return property;
        }

        /// <summary>
        /// Maps a .NET type name from the cursor schema to an SoType. Integers map to Number,
        /// floating and decimal types map to Decimal, and any other unlisted type maps to Memo.
        /// </summary>
        private SoType MapSystemTypeToSoType(string systemType)
        {
            switch (systemType)
            {
                case "System.Boolean":
                    return SoType.YesNo;
                case "System.Byte":
                case "System.Byte[]":
                case "System.Object":
                    return SoType.Memo;
                case "System.DateTime":
                    return SoType.DateTime;
                case "System.Decimal":
                case "System.Double":
                case "System.Single":
                    return SoType.Decimal;
                case "System.Guid":
                    return SoType.Guid;
                case "System.Int16":
                case "System.Int32":
                case "System.Int64":
                    return SoType.Number;
                case "System.String":
                    return SoType.Text;
                default:
                    return SoType.Memo; // we dont know waht we dont know..
            }
        }

        /// <summary>
        /// Writes SELECT "A", "B" FROM TABLE(name(:X, :Y)) for OUT properties A and B and method
        /// parameters X and Y. Without OUT properties it selects *, and without parameters it calls
        /// name(). Placeholders use each parameter's Name, while bound names come from its display
        /// name; DescribeObjects gives both the same value.
        /// </summary>
        private void SetupOracleCommand(OracleCommand cmd, ServiceObject so, string executionName)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("SELECT ");

            string outArgs = string.Empty;
            foreach (Property prop in so.Properties)
            {
                if (string.Compare(prop.MetaData.ServiceProperties["direction"].ToString(), "OUT", true) == 0)
                {
                    outArgs += string.Format("\"{0}\", ", prop.Name);
                }
            }
            // The last ", " is cut from the list of OUT columns.
            if (outArgs != string.Empty)
                sb.AppendLine(outArgs.Substring(0, outArgs.Length - 2));
            else
                sb.AppendLine("*");


            string systemParams = string.Empty;
            foreach (MethodParameter param in so.Methods[0].MethodParameters)
            {
                // Unlike the procedure call, every parameter is passed here, with a missing value
                // or scnull sent as NULL.
                if (param.Value == null)
                    param.Value = DBNull.Value;
                else if (string.Compare(param.Value.ToString(), "scnull", true) == 0)
                    param.Value = DBNull.Value;

                OracleParameter paramOracle = BuildOracleParameter(param, ParameterDirection.Input, true);
                cmd.Parameters.Add(paramOracle);

                // The trailing ", " is cut from the placeholder list before the FROM clause is
                // written.
                systemParams += VariableMarker + param.Name + Separator;
            }
            if (systemParams != string.Empty)
                sb.AppendLine(string.Format("FROM TABLE({0}({1}))", executionName, systemParams.Substring(0, systemParams.Length - 2)));
            else
                sb.AppendLine(string.Format("FROM TABLE({0}())", executionName));

            cmd.CommandText = sb.ToString();
        }

        /// <summary>
        /// Keeps characters from 0x20 to 0x7E, 0xA1 to 0xD7FB and 0xF900 to 0xFDCF, plus 0x0A to
        /// 0x0D. Everything else is removed: tab, other control characters, 0x7F to 0xA0 and
        /// surrogate halves. So "a\tb" becomes "ab", and characters outside the Basic Multilingual
        /// Plane are removed.
        /// </summary>
        public static string RemoveAsciiFromString(string str)
        {
            StringBuilder sb = new StringBuilder(str.Length);

            for (int i = 0; i < str.Length; i++)
            {
                char ch = str[i];
                // Allow Alpha-Numeric, All Other Symbols, 
                // All Symbols Above European Languages Used In South Africa
                // Only ASCII Line Feed and Carriage Return Characters 
                if ((ch >= 0x20 && ch <= 0x7E) ||
                    (ch >= 0xA1 && ch <= 0xD7FB) ||
                    (ch >= 0xF900 && ch <= 0xFDCF) ||
                    (ch >= 0x0A && ch <= 0x0D))
                {
                    sb.Append(ch);
                }
            }
            return sb.ToString();
        }

        #endregion
        #region OracleMethods

        /// <summary>
        /// Returns the configured connection string unchanged, and every connection in the
        /// connector uses it.
        /// </summary>
        string BuildConnectionString()
        {
            return connectionString;
        }

        /// <summary>
        /// Builds a bound parameter from a property's stored metadata and current value. A null
        /// value binds DBNull. DATE and NUMBER or FLOAT values are parsed with the current culture
        /// and throw FormatException when they do not parse. Any other value is passed through as
        /// it is.
        /// </summary>
        private OracleParameter BuildOracleParameter(Property property, ParameterDirection direction, bool isTextQuery)
        {
            OracleDbType dbType;
            // UNDEFINED data types fall back to the stored TypeName, for example a user-defined
            // type whose name maps to an Oracle type.
            if (string.Compare(property.MetaData.ServiceProperties[DataType].ToString(), "UNDEFINED", true) == 0)
            {
                dbType = ToOracleDbType(property.MetaData.ServiceProperties[TypeName].ToString()).Value;
            }
            else
            {
                dbType = ToOracleDbType(property.MetaData.ServiceProperties[DataType].ToString()).Value;
            }
            // The name is the quoted display name, such as "Order Id". For SQL text queries spaces
            // become underscores, giving "Order_Id" to match the :Order_Id placeholder.
            OracleParameter result = new OracleParameter(string.Format("\"{0}\"", property.MetaData.DisplayName), dbType);
            if (isTextQuery)
            {
                result.ParameterName = string.Format("\"{0}\"", property.MetaData.DisplayName.Replace(' ', '_'));
            }

            // Missing or unparsable metadata leaves 0. Precision and scale must fit in a byte, so
            // a stored 300 gives 0.
            if (property.MetaData.ServiceProperties[CharMaxLength] != null)
            {
                int temp;
                int.TryParse(property.MetaData.ServiceProperties[CharMaxLength].ToString(), out temp);
                result.Size = temp;
            }
            if (property.MetaData.ServiceProperties[NumericPrecision] != null)
            {
                byte temp;
                byte.TryParse(property.MetaData.ServiceProperties[NumericPrecision].ToString(), out temp);
                result.Precision = temp;
            }
            if (property.MetaData.ServiceProperties[NumericScale] != null)
            {
                byte temp;
                byte.TryParse(property.MetaData.ServiceProperties[NumericScale].ToString(), out temp);
                result.Scale = temp;
            }

            // For DATE, "2024-01-31" parses under most cultures. A value the current culture
            // cannot read, such as "31/01/2024" under a month-first culture, throws here before
            // any SQL runs.
            if (property.Value == null)
            {
                result.Value = DBNull.Value;
            }
            else if (dbType == OracleDbType.Date)
            {

                DateTime dtValue;
                if (!DateTime.TryParse(property.Value.ToString(), out dtValue))
                {
                    throw new FormatException(string.Format(Resource.ErrorInputFormat, property.MetaData.DisplayName, property.Value));
                }
                result.Value = dtValue;
            }
            else if (dbType == OracleDbType.Decimal)
            {
                decimal decValue;
                if (!decimal.TryParse(property.Value.ToString(), out decValue))
                {
                    throw new FormatException(string.Format(Resource.ErrorInputFormat, property.MetaData.DisplayName, property.Value));
                }
                result.Value = decValue;
            }

            else
            {
                result.Value = property.Value;
            }

            result.Direction = direction;

            return result;
        }

        /// <summary>
        /// Same rules as the property overload, for method parameters. Here the space replacement
        /// runs after quoting, which gives the same name.
        /// </summary>
        private OracleParameter BuildOracleParameter(MethodParameter methodparameter, ParameterDirection direction, bool isTextQuery)
        {
            OracleDbType dbType;
            if (string.Compare(methodparameter.MetaData.ServiceProperties[DataType].ToString(), "UNDEFINED", true) == 0)
            {
                dbType = ToOracleDbType(methodparameter.MetaData.ServiceProperties[TypeName].ToString()).Value;
            }
            else
            {
                dbType = ToOracleDbType(methodparameter.MetaData.ServiceProperties[DataType].ToString()).Value;
            }

            OracleParameter result = new OracleParameter(string.Format("\"{0}\"", methodparameter.MetaData.DisplayName), dbType);
            if (isTextQuery)
            {
                // "Order Id" becomes "Order_Id", matching the :Order_Id placeholders that
                // SetupOracleCommand writes.
                result.ParameterName = string.Format("\"{0}\"", methodparameter.MetaData.DisplayName).Replace(' ', '_');
            }

            if (methodparameter.MetaData.ServiceProperties[CharMaxLength] != null)
            {
                int temp;
                int.TryParse(methodparameter.MetaData.ServiceProperties[CharMaxLength].ToString(), out temp);
                result.Size = temp;
            }
            if (methodparameter.MetaData.ServiceProperties[NumericPrecision] != null)
            {
                byte temp;
                byte.TryParse(methodparameter.MetaData.ServiceProperties[NumericPrecision].ToString(), out temp);
                result.Precision = temp;
            }
            if (methodparameter.MetaData.ServiceProperties[NumericScale] != null)
            {
                byte temp;
                byte.TryParse(methodparameter.MetaData.ServiceProperties[NumericScale].ToString(), out temp);
                result.Scale = temp;
            }

            if (methodparameter.Value == null)
            {
                result.Value = DBNull.Value;
            }
            else if (dbType == OracleDbType.Date)
            {
                DateTime temp;
                if (!DateTime.TryParse(methodparameter.Value.ToString(), out temp))
                {
                    throw new FormatException(string.Format(Resource.ErrorInputFormat, methodparameter.MetaData.DisplayName, methodparameter.Value));
                }
                result.Value = temp;
            }
            else if (dbType == OracleDbType.Decimal)
            {
                decimal temp;
                if (!decimal.TryParse(methodparameter.Value.ToString(), out temp))
                {
                    throw new FormatException(string.Format(Resource.ErrorInputFormat, methodparameter.MetaData.DisplayName, methodparameter.Value));
                }
                result.Value = temp;
            }
            else
            {
                result.Value = methodparameter.Value;
            }

            result.Direction = direction;

            return result;
        }

        /// <summary>
        /// Maps an Oracle type name to an OracleDbType. Named cases must match exactly, including
        /// case, and the prefix rules for INTERVAL and TIMESTAMP ignore case. It returns null when
        /// nothing matches.
        /// </summary>
        private OracleDbType? ToOracleDbType(string type)
        {
            switch (type)
            {
                // PL/SQL RECORD and REF CURSOR are both bound as ref cursors.
                case "PL/SQL RECORD":
                    return OracleDbType.RefCursor;

                case "TABLE":
                    return OracleDbType.Object;

                case "REF CURSOR":
                    return OracleDbType.RefCursor;

                case "VARCHAR2":
                    return OracleDbType.Varchar2;

                case "NVARCHAR2":
                    return OracleDbType.NVarchar2;

                case "NUMBER":
                    return OracleDbType.Decimal;

                case "LONG":
                    return OracleDbType.Long;

                case "DATE":
                    return OracleDbType.Date;

                case "BINARY_FLOAT":
                    return OracleDbType.Single;

                case "BINARY_DOUBLE":
                    return OracleDbType.Double;

                case "CHAR":
                    return OracleDbType.Char;

                case "NCHAR":
                    return OracleDbType.NChar;

                case "CLOB":
                    return OracleDbType.Clob;

                case "NCLOB":
                    return OracleDbType.NClob;

                case "FLOAT":
                    return OracleDbType.Decimal;

                case "XMLTYPE":
                    return OracleDbType.XmlType;

                case "UROWID":
                    return OracleDbType.Varchar2;

                default:
                    // LOCAL TIME ZONE is tested before TIME ZONE because it also ends with TIME
                    // ZONE. TIMESTAMP(6) WITH LOCAL TIME ZONE gives TimeStampLTZ, and TIMESTAMP(6)
                    // WITH TIME ZONE gives TimeStampTZ.
                    if (type.StartsWith("INTERVAL YEAR", true, CultureInfo.InvariantCulture))
                        return OracleDbType.IntervalYM;
                    else if (type.StartsWith("INTERVAL DAY", true, CultureInfo.InvariantCulture))
                        return OracleDbType.IntervalDS;
                    else if (type.StartsWith("TIMESTAMP", true, CultureInfo.InvariantCulture) && type.EndsWith("LOCAL TIME ZONE", true, CultureInfo.InvariantCulture))
                        return OracleDbType.TimeStampLTZ;
                    else if (type.StartsWith("TIMESTAMP", true, CultureInfo.InvariantCulture) && type.EndsWith("TIME ZONE", true, CultureInfo.InvariantCulture))
                        return OracleDbType.TimeStampTZ;
                    else if (type.StartsWith("TIMESTAMP", true, CultureInfo.InvariantCulture))
                        return OracleDbType.TimeStamp;
                    else
                        return null;
            }
        }

        /// <summary>
        /// Gives the .NET type name stored on a property, matching Oracle type names exactly,
        /// including case. Numeric and floating types map to decimal, except INTERVAL YEAR TO
        /// MONTH, which maps to long. Date and timestamp types map to DateTime, and everything else
        /// maps to string.
        /// </summary>
        private string ToSystemType(string type)
        {
            if (type == "PL/SQL RECORD")
                return typeof(string).ToString();

            if (type == "TABLE")
                return typeof(string).ToString();

            if (type == "REF CURSOR")
                return typeof(string).ToString();

            if (type == "VARCHAR2")
                return typeof(string).ToString();

            if (type == "NVARCHAR2")
                return typeof(string).ToString();

            if (type == "NUMBER")
                return typeof(decimal).ToString();

            if (type == "LONG")
                return typeof(string).ToString();

            if (type == "DATE")
                return typeof(DateTime).ToString();

            if (type == "INTERVAL YEAR TO MONTH")
                return typeof(long).ToString();

            if (type == "BINARY_FLOAT")
                return typeof(decimal).ToString();

            if (type == "BINARY_DOUBLE")
                return typeof(decimal).ToString();

            if (type == "CHAR")
                return typeof(string).ToString();

            if (type == "NCHAR")
                return typeof(string).ToString();

            if (type == "CLOB")
                return typeof(string).ToString();

            if (type == "NCLOB")
                return typeof(string).ToString();

            if (type == "TIMESTAMP(6)")
                return typeof(DateTime).ToString();

            if (type == "FLOAT")
                return typeof(decimal).ToString();

            if (type == "XMLType")
                return typeof(string).ToString();

            if (type == "UROWID")
                return typeof(string).ToString();

            if (type == "TIMESTAMP")
                return typeof(DateTime).ToString();

            if (type == "TIMESTAMP WITH LOCAL TIME ZONE")
                return typeof(DateTime).ToString();

            if (type == "TIMESTAMP WITH TIME ZONE")
                return typeof(DateTime).ToString();

            return typeof(string).ToString();
        }

        /// <summary>
        /// Display name Order Id gives "Order Id" = :Order_Id.
        /// </summary>
        private string GenerateAssignmentPair(Property property)
        {
            return GenerateObjectName(property) + " = " + VariableMarker + property.MetaData.DisplayName.Replace(' ', '_');
        }

        /// <summary>
        /// Gives "Order Id" IS NULL, which needs no bind parameter.
        /// </summary>
        private string GenerateIsNullPair(Property property)
        {
            return GenerateObjectName(property) + " IS NULL";
        }

        /// <summary>
        /// Column names come from display names, which DescribeSchema sets to the column name.
        /// </summary>
        private string GenerateObjectName(Property property)
        {
            return QuoteOracleName(property.MetaData.DisplayName);
        }

        /// <summary>
        /// Allows values from i to 29, so index 0 accepts 0 to 29 and index 1 accepts 1 to 29.
        /// </summary>
        private void CheckValue(int retVal, int i)
        {
            if ((retVal < i) || (retVal > 29))
            { throw new Exception(string.Format(CultureInfo.InvariantCulture, Resource.InvalidDecimalPrecisionMessage, Resource.DecimalPrecision, i, System.Environment.NewLine, retVal)); }
        }

        /// <summary>
        /// Doubles embedded quotes and wraps the result, so my"name becomes "my""name". Null or
        /// empty names throw ArgumentNullException.
        /// </summary>
        private static string QuoteOracleName(string name)
        {
            if (string.IsNullOrEmpty(name)) { throw new ArgumentNullException("name"); }
            return string.Format("\"{0}\"", name.Replace("\"", "\"\""));
        }

        #endregion
    }

}
