/*
 * Answers the data explorer's object enumeration for a SmartObjects connection. It maps each
 * requested type name to a table or reader. Some types become system commands on the server
 * (GETALLOBJECTS, GETALLMETHODS, GETALLPROPERTIES and others). Foreign keys, procedure columns and
 * views are built as local DataTables. Every call takes the locked provider connection, reopens
 * it, and unlocks it in the finally block. A METHODS lookup with an object name stores that
 * object, or object and method, in _cachedObjectName. A later GETALLPROPERTIES call then uses it
 * to qualify bare property names, so results depend on the order of calls.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.Text.RegularExpressions;
using Microsoft.VisualStudio.Data;
using Microsoft.VisualStudio.Data.AdoDotNet;
using SourceCode.Data.Common;
using SourceCode.Data.SmartObjectsClient;
using SourceCode.SmartObjects.VisualStudio.DataSourceProvider.Properties;

namespace SourceCode.SmartObjects.VisualStudio.DataSourceProvider
{
    /// <summary>
    /// Enumerator for smart objects data objects.
    /// </summary>
    /// <devremarks>
    /// Inherits from AdoDotNetObjectEnumerator, which derives from DataObjectEnumerator.
    /// AdoDotNetObjectEnumerator is a sample implementation provided by the VS team that
    /// supports enumeration of .NET data provider objects.  It also supports Microsoft Providers
    /// in general, overriding methods in DataObjectEnumerator as necessary.
    /// </devremarks>
    internal class SODataObjectEnumerator : AdoDotNetObjectEnumerator
    {
        /// <summary>
        /// Smart Object or Property name cache.
        /// </summary>
        private string _cachedObjectName;


        #region Constructor


        /// <summary>
        /// Initializes a new instance of the <see cref="SODataObjectEnumerator"/> class.
        /// </summary>
        public SODataObjectEnumerator()
        {
        }


        #endregion


        #region Methods


        /// <summary>
        /// Gets the objects.
        /// </summary>
        /// <param name="typeName">Name of the type.</param>
        /// <param name="items">The items.</param>
        /// <param name="restrictions">The restrictions.</param>
        /// <param name="sort">The sort.</param>
        /// <param name="parameters">The parameters.</param>
        /// <returns>An object that contains the requested data.</returns>
        /// <exception cref="System.ArgumentNullException"><paramref name="typeName"/> is a <strong>null</strong>.</exception>
        /// <exception cref="System.InvalidOperationException">No valid connection for the object.</exception>
        /// <devremarks>
        /// EnumerateObjects returns filtered objects based on information about the
        /// location of the object in a tree/hierarchy.
        /// </devremarks>
        public override DataReader EnumerateObjects(string typeName, object[] items, object[] restrictions, string sort, object[] parameters)
        {
            if (typeName == null)
            {
                throw new ArgumentNullException("typeName");
            }

            // Get the data provider object from base class and ensure connection is open.
            SOConnection connection = this.Connection.GetLockedProviderObject() as SOConnection;

            // The locked provider object must be an SOConnection; any other provider object, or
            // none, is rejected here, before the try block is entered.
            if (connection == null)
            {
                throw new InvalidOperationException(Resources.SODataObjectEnumerator_ConnectionNull);
            }

            try
            {
                // Close an open connection so that it is reopened below.
                if (connection.State == ConnectionState.Open)
                {
                    connection.Close();
                }

                // Open the connection if it's not already open.
                if (connection.State != ConnectionState.Open)
                {
                    // A Broken connection is closed first so that Open is called on a closed
                    // connection rather than a broken one.
                    if (connection.State == ConnectionState.Broken)
                    {
                        connection.Close();
                    }

                    connection.Open();
                }

                // Null was rejected above, so only the empty string reaches here; the identifier
                // resolver also maps "" to zero identifier parts.
                if (string.IsNullOrEmpty(typeName))
                {
                    // Get root node.
                    return GetRoot(connection.Server, connection.Port);
                }

                if (typeName.Equals("Catalog", StringComparison.OrdinalIgnoreCase))
                {
                    // parameters[0] names the system method, and no input parts are passed, so
                    // input stays empty in InvokeSystemMethod; GETALLOBJECTS then falls back to
                    // connection.SmartObjects.
                    return this.InvokeSystemMethod(connection, (string)parameters[0]);
                }

                if (typeName.Equals("Table", StringComparison.OrdinalIgnoreCase))
                {
                    // restrictions[2] carries the object name; the "as string" cast turns a
                    // non-string restriction into null instead of throwing.
                    return this.InvokeSystemMethod(connection, (string)parameters[0], restrictions[2] as string);
                }

                // Columns and unique keys go through the same call as Table, so whatever system
                // method parameters[0] names decides which rows come back.
                if (typeName.Equals("TableColumn", StringComparison.OrdinalIgnoreCase) || typeName.Equals("TableUniqueKey", StringComparison.OrdinalIgnoreCase))
                {
                    return this.InvokeSystemMethod(connection, (string)parameters[0], restrictions[2] as string);
                }

                if (typeName.Equals("ForeignKey", StringComparison.OrdinalIgnoreCase))
                {
                    // object[] restrictions = "0: catalog; 1: owner; 2: table/SO Name;
                    var foreignKeyParts = Regex.Split(StrUtils.RemoveQuotes((string)restrictions[2]), "\\.");

                    // For a restriction of "Customer.GetList", the split gives soName "Customer"
                    // and methodName "GetList".
                    string soName = foreignKeyParts[0];
                    string methodName = string.Empty;

                    if (foreignKeyParts.Length == 2)
                    {
                        methodName = foreignKeyParts[1];
                    }
                    else
                    {
                        // With one part, or more than two, no method part is taken, and the
                        // object's default list method supplies the name; soName is always the
                        // first part.
                        methodName = SOUtils.GetDefaultListMethod(connection, soName).Name;
                    }

                    // The foreign key table is created empty and filled by SOUtils from the object
                    // and method, then handed back as a reader.
                    System.Data.DataTable foreignKeys = SOUtils.CreateForeignKeysTable();
                    SOUtils.AddForeignKeys(connection, foreignKeys, soName, methodName);
                    return new AdoDotNetDataTableReader(foreignKeys);
                }

                // This parses restrictions[2] exactly as the ForeignKey branch does, but fills the
                // same table shape with foreign key columns.
                if (typeName.Equals("ForeignKeyColumn", StringComparison.OrdinalIgnoreCase))
                {
                    // object[] restrictions = "0: catalog; 1: owner; 2: table/SO Name;
                    var foreignKeyParts = Regex.Split(StrUtils.RemoveQuotes((string)restrictions[2]), "\\.");

                    string soName = foreignKeyParts[0];
                    string methodName = string.Empty;

                    if (foreignKeyParts.Length == 2)
                    {
                        methodName = foreignKeyParts[1];
                    }
                    else
                    {
                        methodName = SOUtils.GetDefaultListMethod(connection, soName).Name;
                    }

                    System.Data.DataTable foreignKeys = SOUtils.CreateForeignKeysTable();
                    SOUtils.AddForeignColumns(connection, foreignKeys, soName, methodName);
                    return new AdoDotNetDataTableReader(foreignKeys);
                }

                if (typeName.Equals("StoredProcedure", StringComparison.OrdinalIgnoreCase))
                {
                    // Input parts are traced into InvokeSystemMethod as follows: restrictions[1]
                    // becomes the quote-stripped input, restrictions[2] the method name, and
                    // restrictions[3] the function type. The METHODS case relies on all three.
                    return this.InvokeSystemMethod(connection, (string)parameters[0], (string)restrictions[1], (string)restrictions[2], (string)restrictions[3]);
                }

                if (typeName.Equals("StoredProcedureParameter", StringComparison.OrdinalIgnoreCase))
                {
                    // The property name in restrictions[2] is qualified with _cachedObjectName
                    // when it contains no dot, so this depends on an earlier METHODS enumeration.
                    return this.InvokeSystemMethod(connection, "GETALLPROPERTIES", (string)restrictions[2]);
                }

                if (typeName.Equals("StoredProcedureColumn", StringComparison.OrdinalIgnoreCase))
                {
                    var sp = (string)restrictions[2];

                    var cmd = (SOCommand)connection.CreateCommand();
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.CommandText = sp;

                    // Parameters are derived onto the command before it runs; the reader below is
                    // opened with CommandBehavior.SchemaOnly, so only column metadata is read.
                    SOUtils.DeriveParameters(cmd);

                    System.Data.DataTable dt = null;

                    using (var reader = cmd.ExecuteReader(CommandBehavior.SchemaOnly))
                    {
                        dt = reader.GetSchemaTable();
                    }

                    // The result table's ten columns fix the order of values in each Rows.Add call
                    // below; changing one means changing both.
                    var ret = new System.Data.DataTable();
                    ret.Locale = CultureInfo.CurrentCulture;
                    ret.ExtendedProperties.Add("IsSmartObject", false);

                    ret.Columns.Add("Catalog", typeof(string));
                    ret.Columns.Add("ObjectName", typeof(string));
                    ret.Columns.Add("MethodName", typeof(string));
                    ret.Columns.Add("PropertyName", typeof(string));
                    ret.Columns.Add("Ordinal", typeof(int));
                    ret.Columns.Add("ProviderType", typeof(string));
                    ret.Columns.Add("Length", typeof(int));
                    ret.Columns.Add("Precision", typeof(int));
                    ret.Columns.Add("Scale", typeof(int));
                    ret.Columns.Add("Nullable", typeof(bool));

                    // A null schema table leaves the result with its columns but no rows.
                    if (dt != null)
                    {
                        foreach (System.Data.DataRow row in dt.Rows)
                        {
                            // A schema row for column "Name" at ordinal 0 becomes ("so", null, sp,
                            // "Name", 0, type name, size, precision, scale, nullable).
                            // ProviderType is cast to SODbType and written as the enum member's
                            // name.
                            ret.Rows.Add("so", null, sp, row["ColumnName"], row["ColumnOrdinal"], ((SODbType)row["ProviderType"]).ToString(), row["ColumnSize"], row["NumericPrecision"], row["NumericScale"], row["AllowDBNull"]);
                        }
                    }

                    return new AdoDotNetDataTableReader(ret);
                }

                // Views always come back as an empty three-column table; the data source
                // information also reports ViewSupported as false.
                if (typeName.Equals("View", StringComparison.OrdinalIgnoreCase))
                {
                    var ret = new System.Data.DataTable();
                    ret.Locale = CultureInfo.CurrentCulture;
                    ret.ExtendedProperties.Add("IsSmartObject", false);

                    ret.Columns.Add("Catalog", typeof(string));
                    ret.Columns.Add("Schema", typeof(string));
                    ret.Columns.Add("Name", typeof(string));

                    return new AdoDotNetDataTableReader(ret);
                }
                else
                {
                    // Every other type name is left to AdoDotNetObjectEnumerator.
                    return base.EnumerateObjects(typeName, items, restrictions, sort, parameters);
                }
            }
            finally
            {
                // We unlock the provider object that we acquired in the enumeration since we're done
                // with it now. We don't want to leave it locked in case another enumeration need to occur.
                this.Connection.UnlockProviderObject();
            }
        }

        // Gets the root.
        private static DataReader GetRoot(string serverName, int portNumber)
        {
            // Returns server and port information as root.
            System.Data.DataTable dt = new System.Data.DataTable("Root");
            dt.Locale = CultureInfo.CurrentCulture;
            // The same "IsSmartObject" = false extended property is set on every table built in
            // this class.
            dt.ExtendedProperties.Add("IsSmartObject", false);

            dt.Columns.Add("Server", typeof(string));
            dt.Columns.Add("Port", typeof(int));

            // The root is a single row holding the connection's server and port.
            var row = dt.NewRow();
            row["Server"] = serverName;
            row["Port"] = portNumber;
            dt.Rows.Add(row);

            return new AdoDotNetDataTableReader(dt);
        }

        /// <summary>
        /// Invoke a system method built in to the server.
        /// </summary>
        /// <param name="connection">The server connection instance.</param>
        /// <param name="systemMethod">The system method name.</param>
        /// <param name="inputParts">An array of input strings.</param>
        /// <returns>An object representing the resultset from the given system method.</returns>
        private DataReader InvokeSystemMethod(SOConnection connection, string systemMethod, params string[] inputParts)
        {
            SOCommand cmd = (SOCommand)connection.CreateCommand();
            cmd.CommandType = CommandType.StoredProcedure;

            string input = string.Empty;

            // Only the first input part is quote-stripped; parts 1 and 2 are read raw in the
            // METHODS case. With no parts, params gives an empty array, so input stays empty.
            if (inputParts != null && inputParts.Length > 0)
            {
                input = StrUtils.RemoveQuotes(inputParts[0]);
            }

            switch (systemMethod)
            {
                case "GETALLCATEGORIES":
                    cmd.CommandText = "GETALLCATEGORIES";
                    break;
                case "GETALLOBJECTS":
                    // With no input but a SmartObjects list on the connection, that list becomes
                    // the Objects parameter and the rest of this case is skipped.
                    if (string.IsNullOrEmpty(input) && !string.IsNullOrEmpty(connection.SmartObjects))
                    {
                        cmd.CommandText = "GETALLOBJECTS";
                        cmd.Parameters.Add(new SOParameter("Objects", connection.SmartObjects));
                        break;
                    }

                    cmd.CommandText = "GETALLOBJECTS";

                    // No input and no connection list means GETALLOBJECTS runs with no parameters.
                    if (string.IsNullOrEmpty(input))
                    {
                        break;
                    }

                    // Input "Customer.GetList" gives Objects "Customer" and Filter "*.GetList".
                    // Input "Customer", or a three-part name such as "a.b.c", is passed whole as
                    // Objects.
                    var objectParts = Regex.Split(input, "\\.");

                    if (objectParts.Length == 2)
                    {
                        cmd.Parameters.Add(new SOParameter("Objects", objectParts[0]));
                        cmd.Parameters.Add(new SOParameter("Filter", "*." + objectParts[1]));
                    }
                    else
                    {
                        cmd.Parameters.Add(new SOParameter("Objects", input));
                    }

                    break;
                case "GETMETHODOUTPUTS":
                    cmd.CommandText = "GETMETHODOUTPUTS";
                    // "Customer.GetList" splits into two parts, so it is sent as the method with
                    // Direction OBJECT. A bare "Customer" is completed with its default list
                    // method and sent with Direction NONE.
                    if (Regex.Split(input, "\\.").Length == 2)
                    {
                        cmd.Parameters.Add(new SOParameter("Method", input));
                        cmd.Parameters.Add(new SOParameter("Direction", "OBJECT"));
                    }
                    else
                    {
                        // No method name supplied. Determine default list method and use that.
                        var so = SOUtils.GetSmartObject(cmd.Connection, input);
                        var method = SOUtils.GetDefaultListMethod(so);
                        string defaultMethodName = method.Name;
                        cmd.Parameters.Add(new SOParameter("Method", input + "." + defaultMethodName));
                        cmd.Parameters.Add(new SOParameter("Direction", "NONE"));
                    }

                    break;
                case "METHODS":
                    // These indexes are read without a length check; only the StoredProcedure
                    // branch passes three input parts.
                    var methodName = inputParts[1];

                    var functionType = inputParts[2];

                    // The function type is matched case-sensitively, so "scalar" falls through to
                    // the later branches.
                    if ("SCALAR".Equals(functionType))
                    {
                        cmd.CommandText = "GETSCALARMETHODS";
                        cmd.Parameters.Add(new SOParameter("Object", input));
                    }
                    else if ("LIST".Equals(functionType))
                    {
                        cmd.CommandText = "GETLISTMETHODS";
                        cmd.Parameters.Add(new SOParameter("Object", input));
                    }
                    else if (!string.IsNullOrEmpty(input))
                    {
                        // The cache is overwritten on each METHODS call that has an object name,
                        // and is never cleared, so a later GETALLPROPERTIES sees the most recent
                        // one.
                        this._cachedObjectName = input;

                        if (!string.IsNullOrEmpty(methodName))
                        {
                            this._cachedObjectName = input + "." + methodName;
                            cmd.CommandText = "GETMETHODTYPE";
                            cmd.Parameters.Add(new SOParameter("Method", input + "." + methodName));
                        }
                        else
                        {
                            cmd.CommandText = "GETALLMETHODS";
                            cmd.Parameters.Add(new SOParameter("Object", input));
                        }
                    }
                    else
                    {
                        // With no object name, GETALLMETHODS is still sent, with an empty Object
                        // parameter.
                        cmd.CommandText = "GETALLMETHODS";
                        cmd.Parameters.Add(new SOParameter("Object", string.Empty));
                    }

                    break;
                case "GETALLPROPERTIES":
                    cmd.CommandText = "GETALLPROPERTIES";

                    var prop = input;

                    // With the cache set to "Customer.Load", a property "Name" is sent as
                    // "Customer.Load.Name". A dotted property such as "Customer.Name" is passed
                    // unchanged, as is anything when the cache is empty.
                    if (!string.IsNullOrEmpty(this._cachedObjectName) && !prop.Contains("."))
                    {
                        cmd.Parameters.Add(new SOParameter("Method", this._cachedObjectName + "." + prop));
                        break;
                    }
                    else
                    {
                        cmd.Parameters.Add(new SOParameter("Method", prop));
                    }

                    break;
                default:
                    // Unknown system method names throw; the finally block in EnumerateObjects
                    // still unlocks the provider object.
                    throw new NotSupportedException();
            }

            // The command runs with the parameters built above, and its reader is wrapped for the
            // data explorer.
            return new AdoDotNetDataReader(cmd.ExecuteReader());
        }

        #endregion
    }
}
