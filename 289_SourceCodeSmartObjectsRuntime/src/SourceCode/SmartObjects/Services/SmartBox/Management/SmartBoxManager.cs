/*
 * Reads and writes SmartBox data-security mappings by running stored procedures, and each method
 * opens its own command from the one DacSettings object the constructor keeps. A mapping ties a
 * user or a role to an object, a property and a list of security ids. The readers turn each row
 * into a DataSecurityMapping and pass the XML in its fourth column to GetSecurityIDS.
 * CreateDataSecurityMapping writes ids in that same <ids><id> form, so the two formats must change
 * together. Every mapping reader returns null, not an empty result, when no rows come back, while
 * GetActions and GetSystemActions return fixed dictionaries without touching the database.
 */
using SourceCode.Data.DacClient;
using SourceCode.SmartObjects.Authoring;
using SourceCode.SmartObjects.Services.SmartBox.Management;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;

namespace SourceCode.SmartObjects.Services.SmartBox.Management
{
    public class SmartBoxManager
    {
        #region Public Methods
        /// <summary>
        /// Constructor
        /// </summary>
        public SmartBoxManager(string connectionString) : this(new Data.DacSettings() { ConnectionString = connectionString }) { }

        /// <summary>
        /// Constructor
        /// </summary>
        public SmartBoxManager(Data.DacSettings dacSettings)
        {
            // Rejecting null here lets every other method use _dacSettings without a check; the
            // string constructor wraps its connection string in new settings, so it always passes
            // this test.
            if (dacSettings == null)
                throw new ArgumentNullException(nameof(dacSettings));

            _dacSettings = dacSettings;
        }

        /// <summary>
        /// Get the Smart Objects with their display name
        /// </summary>
        public Dictionary<string, string> GetObjects()
        {

            Dictionary<string, string> result = new Dictionary<string, string>();
            // Any exception from creating the command, running it or reading rows is caught and
            // dropped. The caller then gets whatever entries were added before the failure,
            // possibly an empty dictionary, and never sees an error.
            try
            {
                // The using blocks dispose the reader and then the command, even when the empty
                // catch below absorbs an exception.
                using (var cmd = _dacSettings.CreateCommand("[Smartbox].[GetSmartboxObjectList]", CommandType.StoredProcedure))
                {
                    using (var rdr = cmd.ExecuteReader())
                    {
                        while (rdr.Read())
                        {
                            // Column 1 becomes the key and column 2 the display name; a repeated
                            // key makes Add throw, and the empty catch then ends the read, so rows
                            // after the first duplicate are lost.
                            result.Add(rdr.GetString(1).ToString(), rdr.GetString(2));
                        }
                    }
                }
            }
            catch { }

            return result;
        }

        /// <summary>
        /// Get the actions associated with the object
        /// </summary>
        public Dictionary<string, string> GetActions(string uid)
        {
            // The uid argument is never read, so every object gets the same six actions; a new
            // dictionary is built on each call, so a caller's changes do not reach later calls.
            Dictionary<string, string> result = new Dictionary<string, string>
            {
                { "Create", "Create" },
                { "Save",   "Save"   },
                { "Delete", "Delete" },
                { "Load",   "Load" },
                { "GetList", "Get List" },
                {"modify", "Modify Object" }
            };
            return result;
        }

        public Dictionary<string, string> GetSystemActions()
        {
            // These keys are lower-case, and like GetActions a fresh dictionary is returned on
            // every call.
            Dictionary<string, string> result = new Dictionary<string, string>
            {
                { "create", "Create Object" },
                { "update",   "Update Object"   },
                { "delete", "Delete Object" }               
            };
            return result;
        }

        /// <summary>
        /// Get a Data Security mapping
        /// </summary>
        /// <param name="userName">The user to get the mapping for</param>
        /// <param name="systemObjectName">The system name of the object to get the mapping for</param>
        /// <param name="propertyName">The system name of the property to get the mapping for</param>
        public DataSecurityMapping GetUserDataSecurityMapping(string userName, string systemObjectName, string propertyName)
        {
            // Only this one mapping object is filled, however many rows match.
            DataSecurityMapping result = new DataSecurityMapping();
            using (DacCommand cmd = _dacSettings.CreateCommand("[Smartbox].[SelectUserDataSecurityMapping]", CommandType.StoredProcedure))
            {
                cmd.Parameters.AddWithValue("@UserName", userName);
                cmd.Parameters.AddWithValue("@ObjectSystemName", systemObjectName);
                cmd.Parameters.AddWithValue("@PropertyName", propertyName);

                using (var rdr = cmd.ExecuteReader())
                {
                    bool hasRecords = false;
                    while (rdr.Read())
                    {
                        hasRecords = true;
                        result.User = rdr.GetString(0);
                        // User mappings carry an empty Role and role mappings an empty User, which
                        // matches how CreateDataSecurityMapping treats a non-empty User as a user
                        // mapping.
                        result.Role = string.Empty;
                        result.SystemObjectName = rdr.GetString(1);
                        result.PropertyName = rdr.GetString(2);
                        // The scalar fields are overwritten on each row while GetSecurityIDS
                        // appends. So if row one holds id a and row two holds id b, the result has
                        // row two's names and both ids, a then b.
                        GetSecurityIDS(result, rdr.GetString(3));
                    }
                    // Returning from inside the using blocks still disposes the reader and the
                    // command.
                    if (!hasRecords)
                        return null; // no matching records
                }
            }

            return result;
        }

        /// <summary>
        /// Get all user mappings for a smartbox object's property
        /// </summary>
        /// <param name="systemObjectName">The system object name associated with the object and property</param>
        /// <param name="propertyName">The system name of the property</param>
        public DataSecurityMapping[] GetUserObjectPropertySecurityMappings(string systemObjectName, string propertyName)
        {
            List<DataSecurityMapping> result = new List<DataSecurityMapping>();
            using (DacCommand cmd = _dacSettings.CreateCommand("[Smartbox].[SelectUserObjectPropertyMappings]", CommandType.StoredProcedure))
            {
                // The two user-object readers send @SystemObjectName, while the single-user reader
                // and every role reader send @ObjectSystemName.
                cmd.Parameters.AddWithValue("@SystemObjectName", systemObjectName);
                cmd.Parameters.AddWithValue("@PropertyName", propertyName);

                using (var rdr = cmd.ExecuteReader())
                {
                    bool hasRecords = false;
                    while (rdr.Read())
                    {
                        hasRecords = true;

                        // Unlike GetUserDataSecurityMapping, each row gets its own mapping, so ids
                        // from different rows never mix.
                        DataSecurityMapping dataSecurityMapping = new DataSecurityMapping();
                        dataSecurityMapping.User = rdr.GetString(0);
                        dataSecurityMapping.Role = string.Empty;
                        dataSecurityMapping.SystemObjectName = rdr.GetString(1);
                        dataSecurityMapping.PropertyName = rdr.GetString(2);
                        GetSecurityIDS(dataSecurityMapping, rdr.GetString(3));
                        result.Add(dataSecurityMapping);
                    }
                    // No rows gives null rather than an empty array, so callers must test for null
                    // before iterating; the same holds for the three array readers below.
                    if (!hasRecords)
                        return null; // no matching records
                }
            }

            return result.ToArray();
        }

        /// <summary>
        /// Get all user mappings for a smartbox object
        /// </summary>
        /// <param name="systemObjectName">The system name associated with the object</param>
        public DataSecurityMapping[] GetUserObjectSecurityMappings(string systemObjectName)
        {
            List<DataSecurityMapping> result = new List<DataSecurityMapping>();
            using (DacCommand cmd = _dacSettings.CreateCommand("[Smartbox].[SelectUserObjectMappings]", CommandType.StoredProcedure))
            {
                // Only the object name is sent, yet PropertyName is still read per row from column
                // 2.
                cmd.Parameters.AddWithValue("@SystemObjectName", systemObjectName);

                using (var rdr = cmd.ExecuteReader())
                {
                    bool hasRecords = false;
                    while (rdr.Read())
                    {
                        hasRecords = true;
                        DataSecurityMapping dataSecurityMapping = new DataSecurityMapping();
                        dataSecurityMapping.User = rdr.GetString(0);
                        dataSecurityMapping.Role = string.Empty;
                        dataSecurityMapping.SystemObjectName = rdr.GetString(1);
                        dataSecurityMapping.PropertyName = rdr.GetString(2);
                        GetSecurityIDS(dataSecurityMapping, rdr.GetString(3));
                        result.Add(dataSecurityMapping);
                    }
                    if (!hasRecords)
                        return null; // no matching records
                }
            }

            return result.ToArray();
        }


        /// <summary>
        ///  Get role mappings for a smartbox object's property
        /// </summary>
        /// <param name="systemObjectName">The system object name associated with the object and prioperty</param>
        /// <param name="propertyName">The system name of the property</param>
        public DataSecurityMapping[] GetRoleObjectPropertySecurityMappings(string systemObjectName, string propertyName)
        {
            List<DataSecurityMapping> result = new List<DataSecurityMapping>();
            using (DacCommand cmd = _dacSettings.CreateCommand("[Smartbox].[SelectRoleObjectPropertyMappings]", CommandType.StoredProcedure))
            {
                cmd.Parameters.AddWithValue("@ObjectSystemName", systemObjectName);
                cmd.Parameters.AddWithValue("@PropertyName", propertyName);

                using (var rdr = cmd.ExecuteReader())
                {
                    bool hasRecords = false;
                    while (rdr.Read())
                    {
                        hasRecords = true;
                        DataSecurityMapping dataSecurityMapping = new DataSecurityMapping();
                        // Role readers put column 0 into Role and blank User, the reverse of the
                        // user readers.
                        dataSecurityMapping.User = string.Empty;
                        dataSecurityMapping.Role = rdr.GetString(0);
                        dataSecurityMapping.SystemObjectName = rdr.GetString(1);
                        dataSecurityMapping.PropertyName = rdr.GetString(2);
                        GetSecurityIDS(dataSecurityMapping, rdr.GetString(3));
                        result.Add(dataSecurityMapping);
                    }
                    if (!hasRecords)
                        return null; // no matching records
                }
            }

            return result.ToArray();
        }

        /// <summary>
        ///  Get role mappings for a smartbox object
        /// </summary>
        /// <param name="systemObjectName">The system name associated with the object</param>
        public DataSecurityMapping[] GetRoleObjectSecurityMappings(string systemObjectName)
        {
            List<DataSecurityMapping> result = new List<DataSecurityMapping>();
            using (DacCommand cmd = _dacSettings.CreateCommand("[Smartbox].[SelectRoleObjectMappings]", CommandType.StoredProcedure))
            {
                cmd.Parameters.AddWithValue("@ObjectSystemName", systemObjectName);

                using (var rdr = cmd.ExecuteReader())
                {
                    bool hasRecords = false;
                    while (rdr.Read())
                    {
                        hasRecords = true;
                        DataSecurityMapping dataSecurityMapping = new DataSecurityMapping();
                        dataSecurityMapping.User = string.Empty;
                        dataSecurityMapping.Role = rdr.GetString(0);
                        dataSecurityMapping.SystemObjectName = rdr.GetString(1);
                        dataSecurityMapping.PropertyName = rdr.GetString(2);
                        GetSecurityIDS(dataSecurityMapping, rdr.GetString(3));
                        result.Add(dataSecurityMapping);
                    }
                    if (!hasRecords)
                        return null; // no matching records
                }
            }

            return result.ToArray();
        }

        /// <summary>
        /// Get a Role Data Security mapping
        /// </summary>
        /// <param name="roleName">The name of the role</param>
        /// <param name="systemObjectName">The system name of the object to get the mapping for</param>
        /// <param name="propertyName">The system name of the property to get the mapping for</param>
        public DataSecurityMapping GetRoleDataSecurityMapping(string roleName, string systemObjectName, string propertyName)
        {
            using (DacCommand cmd = _dacSettings.CreateCommand("[Smartbox].[SelectRoleDataSecurityMapping]", CommandType.StoredProcedure))
            {
                cmd.Parameters.AddWithValue("@RoleName", roleName);
                cmd.Parameters.AddWithValue("@ObjectSystemName", systemObjectName);
                cmd.Parameters.AddWithValue("@PropertyName", propertyName);

                using (var rdr = cmd.ExecuteReader())
                {
                    bool hasRecords = false;
                    while (rdr.Read())
                    {
                        hasRecords = true;
                        DataSecurityMapping dataSecurityMapping = new DataSecurityMapping();
                        dataSecurityMapping.User = string.Empty;
                        dataSecurityMapping.Role = rdr.GetString(0);
                        dataSecurityMapping.SystemObjectName = rdr.GetString(1);
                        dataSecurityMapping.PropertyName = rdr.GetString(2);
                        GetSecurityIDS(dataSecurityMapping, rdr.GetString(3));
                        // Returns on the first row, so any further rows are ignored and, unlike
                        // GetUserDataSecurityMapping, their ids are not merged in.
                        return dataSecurityMapping;
                    }
                    if (!hasRecords)
                        return null; // no matching records
                }
            }

            return null;
        }

        /// <summary>
        /// Publishes a DataSecurityMapping to the database
        /// </summary>
        /// <param name="dataSecurityMapping">The DataSecurityMapping to create</param>
        public void CreateDataSecurityMapping(DataSecurityMapping dataSecurityMapping)
        {
            using (DacCommand cmd = _dacSettings.CreateCommand("[Smartbox].[PublishSecurityMapping]", CommandType.StoredProcedure))
            {
                // add parameters
                if (!string.IsNullOrEmpty(dataSecurityMapping.User))
                {
                    // A non-empty User decides the kind of mapping. User "u" sends @UserName u and
                    // a null Role, while an empty or null User with Role "r" sends a null
                    // @UserName and r; Role is ignored whenever User is set.
                    cmd.Parameters.AddWithValue("@UserName", dataSecurityMapping.User);
                    cmd.Parameters.AddWithValue("Role", System.DBNull.Value);
                }
                else
                {
                    cmd.Parameters.AddWithValue("@UserName", System.DBNull.Value);
                    cmd.Parameters.AddWithValue("Role", dataSecurityMapping.Role);
                }

                cmd.Parameters.AddWithValue("@ObjectSystemName", dataSecurityMapping.SystemObjectName);
                cmd.Parameters.AddWithValue("@PropertyName", dataSecurityMapping.PropertyName);

                // Builds the form GetSecurityIDS reads back. For example, ids "a" and "b" become
                // <ids><id>a</id><id>b</id></ids>. Ids are appended with XML escaping, and an empty
                // list gives <ids></ids>.
                StringBuilder xml = new StringBuilder();
                xml.Append("<ids>");
                // SecurityIds must not be null, because a foreach over null throws
                // NullReferenceException; ids are written in list order.
                foreach (string id in dataSecurityMapping.SecurityIds)
                {
                    xml.Append("<id>");
                    xml.Append(System.Security.SecurityElement.Escape(id));
                    xml.Append("</id>");
                }
                xml.Append("</ids>");
                cmd.Parameters.AddWithValue("@SecurityIds", xml.ToString());

                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Removes a DataSecurityMapping from the database
        /// </summary>
        /// <param name="dataSecurityMapping">The DataSecurityMapping to remove</param>
        public void RemoveDataSecurityMapping(DataSecurityMapping dataSecurityMapping)
        {
            using (DacCommand cmd = _dacSettings.CreateCommand("[Smartbox].[RemoveDataSecurityMapping]", CommandType.StoredProcedure))
            {
                // add parameters
                if (!string.IsNullOrEmpty(dataSecurityMapping.User))
                {
                    // This uses the same user-or-role choice as CreateDataSecurityMapping, but
                    // sends no ids. The mapping is matched by user or role, object and property
                    // alone, and its SecurityIds are ignored.
                    cmd.Parameters.AddWithValue("@UserName", dataSecurityMapping.User);
                    cmd.Parameters.AddWithValue("Role", System.DBNull.Value);
                }
                else
                {
                    cmd.Parameters.AddWithValue("@UserName", System.DBNull.Value);
                    cmd.Parameters.AddWithValue("Role", dataSecurityMapping.Role);
                }

                cmd.Parameters.AddWithValue("@ObjectSystemName", dataSecurityMapping.SystemObjectName);
                cmd.Parameters.AddWithValue("@PropertyName", dataSecurityMapping.PropertyName);

                cmd.ExecuteNonQuery();
            }
        }

        #endregion Public Methods

        internal Guid GetSmartboxObjectGuid(Guid smartObjectGuid)
        {
            using (var cmd = _dacSettings.CreateCommand("[Smartbox].[GetSmartboxObjectGuid]", CommandType.StoredProcedure))
            {
                cmd.Parameters.AddWithValue("@SmartObjectGuid", smartObjectGuid);

                using (var rdr = cmd.ExecuteReader())
                {
                    // Only the first row is read. No row, or a null or DBNull first column, falls
                    // through to Guid.Empty, so callers test against Guid.Empty instead of
                    // catching.
                    if (rdr.Read())
                    {
                        object value = rdr.GetValue(0);
                        if (value != null && !(value is DBNull))
                        {
                            // The unboxing cast throws InvalidCastException if the column holds
                            // anything but a Guid, such as the string form of one.
                            return (Guid)value;
                        }
                    }
                }
            }

            return Guid.Empty;
        }

        internal int GetUserObjectCount()
        {
            var result = 0;
            // This procedure is in the SmartBroker schema, unlike the Smartbox procedures used
            // elsewhere here.
            using (var cmd = _dacSettings.CreateCommand("[SmartBroker].[GetObjectCounts]", CommandType.StoredProcedure))
            {
                using (var rdr = cmd.ExecuteReader())
                {
                    while (rdr.Read())
                    {
                        // Column 0 of every row is summed, so rows of 3 and 5 give 8 and no rows
                        // give 0. Convert.ToInt32 accepts any numeric column type but throws on a
                        // DBNull value.
                        result += Convert.ToInt32(rdr[0]);
                    }
                }
            }

            return result;
        }

        #region Private Methods
        /// <summary>
        /// Appends rather than replaces, so calling this repeatedly on one mapping accumulates ids.
        /// Each id is the unescaped text of its &lt;id&gt; element.
        /// </summary>
        private void GetSecurityIDS(DataSecurityMapping dataSecurityMapping, string xml)
        {
            // Malformed XML throws XmlException here, and none of the readers that call this catch
            // it. The exception reaches their callers after the reader and command are disposed.
            System.Xml.XPath.XPathDocument xpath = new System.Xml.XPath.XPathDocument(System.Xml.XmlReader.Create(new System.IO.StringReader(xml)));
            System.Xml.XPath.XPathNavigator xpNavigatior = xpath.CreateNavigator();
            // The path is relative to the root, so only id elements directly under a top-level ids
            // element are taken; a document with another root name adds nothing and raises no
            // error.
            System.Xml.XPath.XPathNodeIterator xNodes = xpNavigatior.Select("ids/id");
            foreach (System.Xml.XPath.XPathNavigator node in xNodes)
            {
                dataSecurityMapping.SecurityIds.Add(node.Value);
            }
        }
        #endregion //Private Methods

        #region Private Fields
        /// <summary>
        /// Assigned only in the constructor, which rejects null, so every method can use it
        /// directly.
        /// </summary>
        SourceCode.Data.DacSettings _dacSettings;
        #endregion //Private Fields
    } // end class SmartBoxManager
} // end namespace SourceCode.SmartObjects.Services.SmartBox.Management
