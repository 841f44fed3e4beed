/*
 * Reads and writes SmartObject broker data. Most methods open their own Dac on SmartBrokerDB, call
 * one [SmartBroker] stored procedure and map the rows to service, SmartObject, method or property
 * objects. Find methods turn caller wildcard patterns into SQL LIKE patterns and stream results
 * lazily; single-item lookups read only the first row or a scalar. Row counts and list data
 * instead run as SQL through SmartObjectClientServer under the service account, with the caller's
 * session cookie. The only shared state is the provider fixed at construction.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using SourceCode.Clients;
using SourceCode.Data.DacClient;
using SourceCode.SmartObjects.Runtime;
using SourceCode.Data;
using SourceCode.Data.Sql;
using SourceCode.HostClientAPI;
using SourceCode.Runtime.Services.Extensibility;
using SourceCode.ComponentModel.Diagnostics;
using SourceCode.ComponentModel.Composition;
using SourceCode.SmartObjects.Objects;
using SourceCode.Text.RegularExpressions;

namespace SourceCode.Runtime.Services.SmartObjects
{
    /// <summary>
    /// Database access layer for SmartObjects. Simple wrapper to enable mocking during testing.
    /// </summary>
    public class SmartObjectsDataAccessLayer : ISmartObjectDataService
    {
        /// <summary>
        /// Database name passed to every Dac that CreateDac builds.
        /// </summary>
        private const string _smartBrokerDB = "SmartBrokerDB";

        private IDataAccessProvider _provider;

        /// <summary>
        /// Falls back to SqlDataAccessProvider.Default; the other constructor accepts any provider
        /// except null.
        /// </summary>
        public SmartObjectsDataAccessLayer() : this(SqlDataAccessProvider.Default) { }

        public SmartObjectsDataAccessLayer(IDataAccessProvider provider)
        {
            if (provider == null)
            {
                throw new ArgumentNullException("provider");
            }
            _provider = provider;
        }

        /// <summary>
        /// Each call builds a new Dac, and every caller wraps it in using, so it is disposed when
        /// that caller's work or enumeration ends.
        /// </summary>
        private Dac CreateDac()
        {
            return new Dac(_provider, _smartBrokerDB);
        }

        public IServiceInstance FindServiceInstance(Guid guid)
        {
            using (var dac = CreateDac())
            using (var reader = dac.ExecuteReader("[SmartBroker].[FindServiceInstance]", "ServiceInstanceGuid", guid))
            {
                // Only the first row is used, read as ServiceName, Name, DisplayName; with no rows
                // the method returns null.
                while (reader.Read())
                {
                    return new ServiceInstance
                    {
                        ServiceName = reader.GetString(0),
                        Name = reader.GetString(1),
                        DisplayName = reader.GetString(2)
                    };
                }
            }
            return null;
        }

        /// <summary>
        /// As an iterator, this neither opens the Dac nor runs the procedure until enumeration
        /// starts. The reader stays open until enumeration finishes or the enumerator is disposed,
        /// as in the other yielding Find methods. Columns arrive as ServiceName, DisplayName, Name,
        /// an order unlike FindServiceInstance's.
        /// </summary>
        public IEnumerable<IServiceInstance> FindServiceInstances(string serviceName, string serviceInstanceName)
        {
            using (var dac = CreateDac())
            using (var reader = dac.ExecuteReader("[SmartBroker].[FindServiceInstances]", "ServiceName", serviceName.WildcardToSqlLike(WildcardOptions.DefaultOptions), "ServiceInstanceName", serviceInstanceName.WildcardToSqlLike(WildcardOptions.DefaultOptions)))
            {
                while (reader.Read())
                {
                    yield return new ServiceInstance
                    {
                        ServiceName = reader.GetString(0),
                        DisplayName = reader.GetString(1),
                        Name = reader.GetString(2)
                    };
                }
            }
        }

        /// <summary>
        /// Columns map in order to instance name, display name and object name.
        /// </summary>
        public IEnumerable<IServiceObject> FindServiceObjects(string serviceObjectName, string serviceInstanceName)
        {
            using (var dac = CreateDac())
            using (var reader = dac.ExecuteReader("[SmartBroker].[FindServiceObjects]", "ServiceObjectName", serviceObjectName.WildcardToSqlLike(WildcardOptions.DefaultOptions), "ServiceInstanceName", serviceInstanceName.WildcardToSqlLike(WildcardOptions.DefaultOptions)))
            {
                while (reader.Read())
                {
                    yield return new ServiceObject
                    {
                        ServiceInstanceName = reader.GetString(0),
                        DisplayName = reader.GetString(1),
                        Name = reader.GetString(2)
                    };
                }
            }
        }

        /// <summary>
        /// Finds all SmartObjects based assigned to the specified ServiceInstanceName
        /// </summary>
        /// <param name="smartObjectName">SmartObject name</param>
        /// <param name="serviceInstanceName">The name of the ServiceInstance</param>
        /// <returns>All matching the specified parameters</returns>
        public IEnumerable<Tuple<string, string, bool>> FindServiceInstanceSmartObjects(string smartObjectName, string serviceInstanceName)
        {
            using (var dac = CreateDac())
            using (var reader = dac.ExecuteReader("[SmartBroker].[FindServiceInstanceSmartObjects]", "SmartObjectName", smartObjectName.WildcardToSqlLike(WildcardOptions.DefaultOptions), "ServiceInstanceName", serviceInstanceName.WildcardToSqlLike(WildcardOptions.DefaultOptions)))
            {
                // Ordinals are looked up by column name once, before the loop, so the mapping does
                // not depend on the procedure's column order.
                var smartObjectNameOrdinal = reader.GetOrdinal("SmartObjectName");
                var displayNameOrdinal = reader.GetOrdinal("DisplayName");
                var isSystemOrdinal = reader.GetOrdinal("IsSystem");

                while (reader.Read())
                {
                    yield return Tuple.Create(
                        reader.GetString(smartObjectNameOrdinal),
                        reader.GetString(displayNameOrdinal),
                        reader.GetBoolean(isSystemOrdinal)
                    );
                }
            }
        }

        /// <summary>
        /// Finds all SmartMethods based on the specified parameters.
        /// </summary>
        /// <param name="smartObjectName">SmartObject name</param>
        /// <param name="methodName">Method name</param>
        /// <param name="methodReturnTypeName">Method return type name</param>
        /// <returns>All matching the specified parameters</returns>
        public IEnumerable<ISmartMethodDefinition> FindSmartObjectMethods(string smartObjectName, string methodName, string methodReturnTypeName)
        {
            using (var dac = CreateDac())
            using (var reader = dac.ExecuteReader("[SmartBroker].[FindSmartObjectMethods]", "SmartObjectName", smartObjectName.WildcardToSqlLike(WildcardOptions.DefaultOptions), "MethodName", methodName.WildcardToSqlLike(WildcardOptions.DefaultOptions), "ReturnType", methodReturnTypeName.WildcardToSqlLike(WildcardOptions.DefaultOptions)))
            {
                while (reader.Read())
                {
                    // An empty or unparsable type name in column 2 ends the whole enumeration with
                    // yield break, so later rows are never returned, not just this one. Parsing
                    // ignores case.
                    var typeName = reader.GetString(2);
                    if (string.IsNullOrEmpty(typeName))
                        yield break;

                    MethodDefinitionType type;
                    if (!Enum.TryParse(typeName, true, out type))
                        yield break;

                    yield return new SmartMethodDefinition
                    {
                        Name = reader.GetString(1),
                        Type = type,
                        SmartObjectName = reader.GetString(0),
                    };
                }
            }
        }

        /// <summary>
        /// Finds all SmartProperties based on the specified parameters
        /// </summary>
        /// <param name="smartObjectName">The name of the SmartObject</param>
        /// <param name="propertyName">The name of the SmartProperty</param>
        /// <returns>All matching the specified parameters</returns>
        public IEnumerable<ISmartPropertyDefinition> FindSmartObjectProperties(string smartObjectName, string propertyName)
        {
            using (var dac = CreateDac())
            using (var reader = dac.ExecuteReader("[SmartBroker].[FindSmartObjectProperties]", "SmartObjectName", smartObjectName.WildcardToSqlLike(WildcardOptions.DefaultOptions), "PropertyName", propertyName.WildcardToSqlLike(WildcardOptions.DefaultOptions)))
            {
                while (reader.Read())
                {
                    // The rules match FindSmartObjectMethods: column 2 must parse
                    // case-insensitively as a PropertyDefinitionType or enumeration stops. Columns
                    // 3 and 4 supply IsSystem and DisplayName.
                    var typeName = reader.GetString(2);
                    if (string.IsNullOrEmpty(typeName))
                        yield break;

                    PropertyDefinitionType type;
                    if (!Enum.TryParse(typeName, true, out type))
                        yield break;

                    yield return new SmartPropertyDefinition
                    {
                        Name = reader.GetString(1),
                        Type = type,
                        SmartObjectName = reader.GetString(0),
                        IsSystem = reader.GetBoolean(3),
                        DisplayName = reader.GetString(4)
                    };
                }
            }
        }

        public string GetAssociationSmartObjectName(string associationName)
        {
            // Unlike GetServiceObjectVersion, no null result is replaced with an empty string
            // here.
            using (Dac dac = CreateDac())
                return dac.ExecuteScalar<string>("[SmartBroker].[GetAssociationSmartObjectName]",
                    "AssociationName", associationName
                );
        }

        private IDataReader ExecuteListReader(string sqlQuery, string sessionCookie)
        {
            // The query runs through SmartObjectClientServer rather than a Dac, wrapped in
            // InvokeAsServiceAccount, with the session cookie passed through. The returned reader
            // belongs to the caller.
            return ClientExtensions.InvokeAsServiceAccount<IDataReader>(
                () => SourceCode.SmartObjects.Runtime.SmartObjectClientServer.ExecuteSQLQueryReader(sqlQuery, null, false, sessionCookie));
        }

        /// <summary>
        /// Executes the list method on the smart object and returns the data as a datatable.
        /// </summary>
        /// <param name="smartObject">The smart object from which to retrieve the data</param>
        /// <returns>A datatable with the result set from executing the list method</returns>
        public DataTable GetAllData(ISmartObject smartObject, string sessionCookie)
        {
            var dataTable = new DataTable();
            using (CreateDac())
            {
                // The cast requires a ClientSmartObject; any other ISmartObject throws
                // InvalidCastException. Both names pass through CleanName and are bracketed into
                // SELECT * FROM [object].[list method] AS DATAGET.
                var listMethod = SmartMethodDefinition.CleanName(((ClientSmartObject)smartObject).SmartObject.GetListMethod());
                var cleanName = SmartMethodDefinition.CleanName(smartObject.Name);
                var query = $"SELECT * FROM [{cleanName}].[{listMethod}] AS DATAGET";

                // Load builds the columns from the reader's schema, so the table's shape follows
                // the list method's output.
                dataTable.Load(ExecuteListReader(query, sessionCookie));
            }
            return dataTable;
        }

        public int GetDataRowCount(string smartObjectName, string listMethod, string sessionCookie)
        {
            int count = 0;
            using (Dac dac = CreateDac())
            {
                // The query runs inside ExecuteInTransaction with
                // AmbientTransactionOption.Suppress. Its result leaves the lambda only through the
                // captured count variable.
                dac.ExecuteInTransaction(AmbientTransactionOption.Suppress,
                    tx =>
                {
                    var query = $"SELECT COUNT(*) FROM [{SmartMethodDefinition.CleanName(smartObjectName)}].[{SmartMethodDefinition.CleanName(listMethod)}] AS DATACOUNT";

                    using (var reader = ExecuteListReader(query, sessionCookie))
                        if (reader.Read())
                            count = (int)reader[0];
                });
            }
            return count;
        }

        public string GetDirectSmartObjects()
        {
            var work = new StringBuilder();
            // Auto conformance and no declaration let the writer emit a bare element string, and
            // no indenting keeps it compact.
            var settings = new XmlWriterSettings
            {
                ConformanceLevel = ConformanceLevel.Auto,
                Indent = false,
                OmitXmlDeclaration = true,
            };

            using (var xmlWriter = XmlWriter.Create(work, settings))
            using (var dac = CreateDac())
            using (var reader = dac.ExecuteReader("[SmartBroker].[GetDirectSmartObjects]"))
            {
                // Column 0 of each row is read as a TextReader, and its XML is copied under a
                // single smartobjectdefinitions root. With no rows, the result is just the empty
                // root element.
                xmlWriter.WriteStartElement("smartobjectdefinitions");
                while (reader.Read())
                {
                    using (var xmlReader = XmlReader.Create(reader.Get<TextReader>(0)))
                        xmlWriter.WriteNode(xmlReader, false);
                }
                xmlWriter.WriteEndElement();
            }
            // The builder is read only after the using block disposes the XmlWriter, which flushes
            // buffered output into it first.
            return work.ToString();
        }

        public IServiceInstance GetServiceInstanceConfigAndExtend(string serviceInstanceName)
        {
            using (var dac = CreateDac())
            using (var reader = dac.ExecuteReader("[SmartBroker].[GetServiceInstanceConfigAndExtend]", "ServiceInstanceName", serviceInstanceName))
            {
                // Only the first row counts. No row, a null TextReader or empty config text all
                // yield null; otherwise ServiceInstance.Create parses the text.
                if (reader.Read())
                {
                    TextReader dataReader = reader.Get<TextReader>(0);
                    if (dataReader == null)
                        return null;
                    string serviceInstanceConfig = dataReader.ReadToEnd();
                    if (!string.IsNullOrEmpty(serviceInstanceConfig))
                        return ServiceInstance.Create(serviceInstanceConfig);
                }
            }
            return null;
        }

        public string GetServiceObject(string serviceObjectName, string serviceInstanceName)
        {
            using (var dac = CreateDac())
            using (var reader = dac.ExecuteReader("[SmartBroker].[GetServiceObject]", "ServiceObjectName", serviceObjectName, "ServiceInstanceName", serviceInstanceName))
            {
                // Column 1 of the first row is returned; no row or DBNull gives an empty string,
                // not null.
                if (reader.Read() && !reader.IsDBNull(1))
                    return reader.GetString(1);
            }
            return string.Empty;
        }

        public string GetServiceObjectVersion(string serviceObjectName, Guid serviceInstanceGuid)
        {
            // A null scalar becomes String.Empty, so callers never receive null.
            using (var dac = CreateDac())
                return dac.ExecuteScalar<string>("[SmartBroker].[GetServiceObjectVersion]", "ServiceObjectName", serviceObjectName, "ServiceInstanceGuid", serviceInstanceGuid) ?? String.Empty;
        }

        public void DeployServiceObject(Guid serviceInstanceGuid, string serviceObjectXml, string serviceObjectName, string version)
        {
            // Calls PublishServiceObject with serviceObjectName sent as SystemName and Active
            // always true.
            using (var dac = CreateDac())
                dac.ExecuteNonQuery("[SmartBroker].[PublishServiceObject]",
                    "ServiceInstanceGUID", serviceInstanceGuid,
                    "ServiceObjectXML", serviceObjectXml,
                    "SystemName", serviceObjectName,
                    "Version", version,
                    "Active", true
                );
        }

        public IService GetServiceType(string serviceTypeName)
        {
            using (var dac = CreateDac())
            using (var reader = dac.ExecuteReader("[SmartBroker].[GetServiceType]", "Name", serviceTypeName))
            {
                // Column 0 holds the service type's config XML. No row or empty text returns null
                // instead of calling Service.Create.
                if (reader.Read())
                {
                    var configXml = reader.GetString(0);
                    if (!string.IsNullOrEmpty(configXml))
                        return Service.Create(configXml);
                }
            }
            return null;
        }
    }
}
