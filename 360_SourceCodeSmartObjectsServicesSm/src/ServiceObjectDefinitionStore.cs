/*
 * Stores service object definitions as XML rows in a SQL database and keeps one data table per
 * object in step with them. Each public method opens a Dac from the stored settings, runs its work
 * inside a transaction callback, and gets its SQL from the query builder chosen at construction.
 * Create, update and delete each change both the XML row and the object's table within one new
 * transaction. Reads join the first column of every returned row into text. The update and delete
 * paths first look up the object's current table name by its object name.
 */
using System;
using System.Linq;
using System.Text;
using System.Xml;
using System.IO;
using System.Data;
using SourceCode.Data;
using SourceCode.Data.DacClient;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;
using SourceCode.SmartObjects.Interfaces;
using SourceCode.SmartObjects.Services.SmartBox.Properties;

namespace SourceCode.SmartObjects.Services.SmartBox
{
    /// <summary>
    /// Used to manipulate data in the SQL Server service object store SmartObject. 
    /// </summary>
    internal class ServiceObjectDefinitionStore : IServiceObjectDefinitionStore
    {
        /// <summary>
        /// Connection settings used to open a fresh Dac for every call; nothing else keeps a
        /// connection open between calls.
        /// </summary>
        private DacSettings _dacSettings;
        /// <summary>
        /// Supplies SQL text and command setup for every query; it is only assigned when the
        /// database type is SqlDatabase, so all methods that use it require that type.
        /// </summary>
        private QueryBuilderHelper _queryBuilder;
        /// <summary>
        /// Only checked by WriteToLog; the constructors that take no logging flag leave it false.
        /// </summary>
        bool shouldLog;
        #region Internal Methods

        /// <summary>
        /// Receives error messages and the success flag when CreateObject fails, since that method
        /// reports errors here instead of throwing.
        /// </summary>
        internal ServicePackage ServicePackage;
        private DatabaseType _dbType;
        /// <summary>
        /// Wraps a bare connection string in DacSettings and passes the type mappings on to the
        /// query builder.
        /// </summary>
        internal ServiceObjectDefinitionStore(string sqlConnection, SBMappings typeDoc, bool shouldLog, ServicePackage ServicePackage, DatabaseType dbType, bool differentSQLServer)
            : this(new DacSettings { ConnectionString = sqlConnection }, typeDoc, shouldLog, ServicePackage, dbType, differentSQLServer)
        {

        }

        /// <summary>
        /// Sets the shared state in place; the query builder is given the mappings document, and
        /// TypeDoc later reads it back from there.
        /// </summary>
        internal ServiceObjectDefinitionStore(DacSettings dacSettings, SBMappings typeDoc, bool shouldLog, ServicePackage servicePackage, DatabaseType dbType, bool differentSQLServer)
        {
            this._dacSettings = dacSettings;
            this.shouldLog = shouldLog;
            this.ServicePackage = servicePackage;
            this._dbType = dbType;
            // For any other database type _queryBuilder stays null, so TypeDoc and the methods
            // that build SQL would throw NullReferenceException.
            if (this._dbType == DatabaseType.SqlDatabase)
            {
                _queryBuilder = new SqlQueryBuilderHelper(typeDoc, differentSQLServer);
            }
        }

        /// <summary>
        /// Connection-string form of the overload without type mappings or a logging flag.
        /// </summary>
        internal ServiceObjectDefinitionStore(string sqlConnection, ServicePackage ServicePackage, DatabaseType dbType, bool differentSQLServer)
            : this(new DacSettings { ConnectionString = sqlConnection }, ServicePackage, dbType, differentSQLServer)
        {

        }

        /// <summary>
        /// Leaves shouldLog at its default of false and builds the query builder without a mappings
        /// document.
        /// </summary>
        internal ServiceObjectDefinitionStore(DacSettings dacSettings, ServicePackage servicePackage, DatabaseType dbType, bool differentSQLServer)
        {
            this._dacSettings = dacSettings;
            this.ServicePackage = servicePackage;
            this._dbType = dbType;
            if (this._dbType == DatabaseType.SqlDatabase)
            {
                _queryBuilder = new SqlQueryBuilderHelper(differentSQLServer);
            }
        }

        /// <summary>
        /// Gets the type document.
        /// </summary>
        /// <value>The type document.</value>
        internal SBMappings TypeDoc
        {
            // Forwards to the query builder, so it needs a SqlDatabase store and returns whatever
            // mappings that builder was given.
            get
            {
                return this._queryBuilder.TypeDoc;
            }
        }

        #endregion

        #region IServiceObjectDefinitionStore Members

        /// <summary>
        /// Returns all the SmartBox service object definitions in <objects></objects> XML. 
        /// </summary>
        /// <returns></returns>
        public string GetObjects()
        {
            // Rows are added between an opening and closing tag, so the result is an <objects>
            // element with no rows inside when the procedure returns nothing.
            StringBuilder result = new StringBuilder();
            result.AppendLine("<objects>");
            using (Dac dac = _dacSettings.Create())
            {
                // Joins an existing ambient transaction if there is one; otherwise it creates one
                // that this read commits.
                dac.ExecuteInTransaction(AmbientTransactionOption.CreateOrparticipate, x =>
                    {
                        using (DacCommand command = dac.CreateCommand("[Smartbox].[GetSmartboxObjectsXml]", CommandType.StoredProcedure))
                        {
                            using (IDataReader reader = command.ExecuteReader())
                            {
                                while (reader.Read())
                                {
                                    // Each row's first column is expected to hold one object's XML
                                    // fragment; fragments are stacked one per line.
                                    result.AppendLine(reader.GetValue(0).ToString());
                                }
                            }
                        }
                        x.Commit();
                    });
            }
            // The closing tag is added after the Dac is disposed, so it is written only if the
            // read completed without throwing.
            result.AppendLine("</objects>");

            return result.ToString();
        }

        /// <summary>
        /// Returns a SmartBox service object definition which matches the name provided in <objects></objects> XML.
        /// </summary>
        /// <returns></returns>
        public string GetObject(string name)
        {
            StringBuilder result = new StringBuilder();

            using (Dac dac = _dacSettings.Create())
            {
                dac.ExecuteInTransaction(AmbientTransactionOption.CreateOrparticipate, x =>
                    {
                        using (DacCommand command = dac.CreateCommand())
                        {
                            // The opening tag is written inside the callback, so the wrapper is
                            // only built when a command could be created.
                            result.AppendLine("<objects>");
                            // The builder fills in the command text and the name parameter; the
                            // command comes back ready to execute.
                            this._queryBuilder.GetSmartBoxObjectXml(name, command);

                            using (IDataReader reader = command.ExecuteReader())
                            {
                                while (reader.Read())
                                {
                                    result.AppendLine(reader.GetValue(0).ToString());
                                }
                                // Written while the reader is still open; if no row matches the
                                // name, the result is an empty <objects> element.
                                result.AppendLine("</objects>");
                            }
                        }
                        x.Commit();
                    });
            }

            return result.ToString();
        }

        /// <summary>
        /// Returns an XmlReader of the SmartBox service object containing the provided GUID.
        /// </summary>
        /// <returns></returns>
        public XmlReader GetObject(Guid objectGuid)
        {
            // Filled inside the transaction callback and read after the Dac is disposed, so the
            // document outlives the connection.
            XmlDocument xdoc = new XmlDocument();
            using (Dac dac = this._dacSettings.Create())
            {
                dac.ExecuteInTransaction(AmbientTransactionOption.CreateOrparticipate, x =>
                    {
                        using (DacCommand command = dac.CreateCommand())
                        {
                            // Configures the command to fetch the XML of the object that has this
                            // GUID.
                            this._queryBuilder.GetSmartBoxObjectXml(objectGuid, command);

                            // All returned rows are joined with line breaks, so together they must
                            // form one well-formed document with a single root.
                            StringBuilder sb = new StringBuilder();
                            using (IDataReader reader = command.ExecuteReader())
                            {
                                while (reader.Read())
                                {
                                    sb.AppendLine(reader.GetValue(0).ToString());
                                }
                                // With no matching row the text is empty and LoadXml throws an
                                // XmlException, so an unknown GUID surfaces as an exception rather
                                // than null.
                                xdoc.LoadXml(sb.ToString());
                            }
                        }
                        x.Commit();
                    });
            }
            // The returned reader walks an in-memory copy, so the caller can use it after the
            // database work has finished.
            return xdoc.CreateNavigator().ReadSubtree();
        }

        /// <summary>
        /// Executes the create SQL table command.
        /// </summary>
        /// <param name="svcObj"></param>
        /// <param name="objectXml"></param>
        public void CreateObject(ServiceObject svcObj, XmlDocument objectXml, int startnumber, int increment, bool hasAutoNumber, String username)
        {
            // Checked before any connection is opened; all other failures are recorded in
            // ServicePackage instead of thrown.
            if (svcObj == null)
            {
                throw new ArgumentNullException("svcObj");            
            }

            // Runs in its own new transaction, so the definition row and the new table are
            // committed together or not at all.
            using (Dac dac = this._dacSettings.Create())
            {
                dac.ExecuteInTransaction(AmbientTransactionOption.CreateNew, x =>
                    {
                        using (DacCommand command = dac.CreateCommand())
                        using (DacCommand tableCommand = dac.CreateCommand())
                        {
                            try
                            {
                                // The object name is turned into a valid SQL object name once, and
                                // that same value is used for the XML row and the table name.
                                string name = Formatter.EnsureValidSqlNamedObject(svcObj.Name);
                                // The GUID is read from the service properties and cast directly,
                                // so a missing or non-Guid "guid" entry fails here and ends up in
                                // the catch block.
                                this._queryBuilder.CreateSmartBoxXmlRow((Guid)svcObj.MetaData.ServiceProperties["guid"], objectXml, DateTime.Now, username, name, command);
                                //Execute insert command
                                command.ExecuteNonQuery();

                                //Create sql table for SmartObject
                                if (hasAutoNumber)
                                {
                                    // The auto-number form passes the seed and step through to the
                                    // builder, for example start 1 and increment 1 for a counter
                                    // that counts 1, 2, 3.
                                    tableCommand.CommandText = this._queryBuilder.CreateTable(svcObj, name, startnumber, increment);
                                }
                                else
                                {
                                    tableCommand.CommandText = this._queryBuilder.CreateTable(svcObj, name);
                                }
                                // Runs after the row insert in the same transaction, so if the
                                // table already exists the insert is not committed either.
                                tableCommand.ExecuteNonQuery();

                                // Reached only if both commands succeed; any exception skips the
                                // commit.
                                x.Commit();
                            }
                            catch (Exception ex)
                            {
                                
                                // The duplicate-object case is recognised by the start of the
                                // database message, so a differently worded message takes the
                                // generic branch.
                                if (ex.Message.StartsWith("There is already an object"))
                                {
                                    // Builds the text from the ErrorCreateObject and
                                    // ErrorObjectExists resources, with the display name filling
                                    // the first placeholder.
                                    this.ServicePackage.ServiceMessages.Add(this.GetErrorMessage("CreateObject", "ObjectExists", new String[] { svcObj.MetaData.DisplayName }), MessageSeverity.Error);
                                    this.ServicePackage.IsSuccessful = false;
                                }
                                else
                                {
                                    // Other errors pass on the raw database message; in both
                                    // branches the method returns normally with IsSuccessful set
                                    // to false.
                                    this.ServicePackage.ServiceMessages.Add(ex.Message, MessageSeverity.Error);
                                    this.ServicePackage.IsSuccessful = false;
                                }
                            }
                        }
                    });
            }

            
           
        }


        /// <summary>
        /// This is the method that updates the Sql server service object store by executing the update row SQL command.
        /// </summary>
        /// <param name="svcObjectName">SmartObject name. This parameter is used to lookup the SQL table name for the SmartObject store.</param>
        /// <param name="svcObjectGuid">SmartObject GUID</param>
        /// <param name="svcObj">The SmartObject definition.</param>
        /// <param name="svcDoc">The SmartObject definition in XML format.</param>
        /// <param name="startnumber">Start number for auto number fields</param>
        /// <param name="increment">Increment for auto number fields</param>
        /// <param name="hasAutoNumber">Does this SmartObject have an auto number field?</param>
        public void UpdateObject(string svcObjectName, Guid svcObjectGuid, ServiceObject svcObj, XmlDocument svcDoc, int startnumber, int increment, bool hasAutoNumber, String username)
        {
            
            // Looked up by name before the transaction and outside the try block, so a lookup
            // failure is neither wrapped nor caught here.
            String tableName = this._queryBuilder.GetObjectTableName(svcObjectName, this._dacSettings);

            try
            {
                using (Dac dac = this._dacSettings.Create())
                {

                    // The row update, drop and re-create share one new transaction, so a failed
                    // CREATE leaves both the old table and the old XML in place.
                    dac.ExecuteInTransaction(AmbientTransactionOption.CreateNew, x =>
                        {

                            using (DacCommand command = dac.CreateCommand())
                            using (DacCommand dropCommand = dac.CreateCommand())
                            using (DacCommand createCommand = dac.CreateCommand())
                            {
                                // The XML row is keyed by GUID, while the table is addressed by
                                // the name that was looked up from svcObjectName.
                                this._queryBuilder.UpdateSmartBoxXmlRow(command, svcObjectGuid, svcDoc.OuterXml, username);
                                command.ExecuteNonQuery();
                                //Drop table with old name
                                dropCommand.CommandText = this._queryBuilder.DropTable(tableName);
                                // Dropping and then re-creating the table under the same name
                                // removes any rows it held, so this path does not keep existing
                                // instance data.
                                dropCommand.ExecuteNonQuery();

                                //Create table with new name.
                                if (hasAutoNumber)
                                {
                                    // Same auto-number choice as CreateObject, but the table name
                                    // is the one looked up rather than one derived from
                                    // svcObj.Name.
                                    createCommand.CommandText = this._queryBuilder.CreateTable(svcObj, tableName, startnumber, increment);
                                }
                                else
                                {
                                    createCommand.CommandText = this._queryBuilder.CreateTable(svcObj, tableName);
                                }
        
                                createCommand.ExecuteNonQuery();
                                
                                x.Commit();
                            }

                        });
                }
            }
            catch (Exception ex)
            {
                // The check ignores case, so any failure message that mentions RLSPOLICY is
                // rethrown as the policy resource message with the table name and the original
                // exception inside.
                if (ex.Message.ToUpper().Contains("RLSPOLICY"))
                {
                    throw new Exception(string.Format(SmartBoxResources.ErrorObjectPartOfPolicy, tableName), ex);
                }
                else
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// This is the method that updates the Sql server service object store by executing the update row SQL command.
        /// </summary>
        /// <param name="objectGuid">The object GUID.</param>
        /// <param name="objectXml">The object XML. This parameter contains the updated SmartObject definition XML document.</param>
        /// <returns>Returns the alter table script that was executed, or null if the table was not altered.</returns>
        public String UpdateObject(Guid objectGuid, XmlDocument objectXml, Int32 timeout, string username, UpdateInfo updateInfo)
        {
            // Update needs to look up the table name that the object is currently using
            // so that we can execute the right alter query.

            if (String.IsNullOrEmpty(updateInfo.TableName))
            {
                // Looked up only when the caller did not already supply a table name, and written
                // back into updateInfo so the builder's ALTER script targets it.
                String tableName = this._queryBuilder.GetObjectTableName(updateInfo.ObjectName, this._dacSettings);
                updateInfo.TableName = tableName;
            }

            // Stays null when ShouldUpdate is false, which tells the caller that only the XML row
            // changed.
            string scriptResult = null;

            using (Dac dac = this._dacSettings.Create())
            {

                // Runs in a new transaction, so the row update and the ALTER are committed
                // together.
                dac.ExecuteInTransaction(AmbientTransactionOption.CreateNew, x =>
                    {

                        using (DacCommand command = dac.CreateCommand())
                        using (DacCommand alterCommand = dac.CreateCommand())
                        {
                            this._queryBuilder.UpdateSmartBoxXmlRow(command, objectGuid, objectXml.OuterXml, username);
                            command.ExecuteNonQuery();

                            //Execute alter table 
                            if (updateInfo.ShouldUpdate)
                            {
                                // The generated script is both executed and returned, so the
                                // caller gets exactly what ran.
                                scriptResult = this._queryBuilder.UpdateTable(updateInfo);
                                
                                alterCommand.CommandText = scriptResult;
                                alterCommand.ExecuteNonQuery();
                            }

                            x.Commit();
                        }

                    });
            }
           

            // Set inside the callback; this value reflects the last assignment made before the
            // transaction finished.
            return scriptResult;
        }

        /// <summary>
        /// This is the method that deletes a SmartObject definition store into the Sql server object store.
        /// </summary>
        /// <param name="objectName">The SmartObject's name.</param>
        /// <param name="username">Username.</param>
        public void DeleteObject(String objectName, string username)
        {
            // Resolved before the transaction, because the drop statement needs the table name
            // while the row that records it is being deleted.
            String tableName = this._queryBuilder.GetObjectTableName(objectName, this._dacSettings);

            try
            {
                using (Dac dac = this._dacSettings.Create())
                {

                    dac.ExecuteInTransaction(AmbientTransactionOption.CreateNew, x =>
                        {

                            using (DacCommand deleteCommand = dac.CreateCommand())
                            using (DacCommand dropCommand = dac.CreateCommand())
                            {
                                // The definition row is removed before the table is dropped; if
                                // the drop fails, neither change is committed.
                                this._queryBuilder.DeleteSmartBoxObjectXml(objectName, username, deleteCommand);
                                deleteCommand.ExecuteNonQuery();
                                //Drop table 
                                dropCommand.CommandText = this._queryBuilder.DropTable(tableName);
                                // Executes the DROP statement that the builder generated for the
                                // looked-up table name.
                                dropCommand.ExecuteNonQuery();

                                x.Commit();
                            }
                        });
                                
                }
                // The cached entry is removed only after the transaction callback returns without
                // an exception, so a failed delete leaves the cache unchanged.
                this._queryBuilder.RemoveObjectFromCache(objectName);
            }
            catch (Exception ex)
            {
                // Matches a different marker text than UpdateObject, but wraps the error in the
                // same ErrorObjectPartOfPolicy resource message.
                if (ex.Message.ToUpper().Contains("ERROROBJECTPARTOFPOLICY"))
                {
                    throw new Exception(string.Format(SmartBoxResources.ErrorObjectPartOfPolicy, tableName), ex);
                }
                else
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// This is the method that determines if the version of the object in the DB is
        /// the latest version or not.
        /// </summary>
        /// <param name="objectGuid">The object GUID.</param>
        /// <returns>Returns true if the supplied object has the latest version or not.</returns>
        public Boolean IsObjectNewestVersion(Guid objectGuid)
        {
            // Defaults to false, so both a missing row and any value other than "Y" report the
            // object as not the newest.
            Boolean isLatestVersion = false;


            using (Dac dac = this._dacSettings.Create())
            {

                dac.ExecuteInTransaction(AmbientTransactionOption.CreateOrparticipate, x =>
                    {

                        using (DacCommand command = dac.CreateCommand())
                        {
                            this._queryBuilder.IsObjectLatestVersion(objectGuid, command);

                            // The builder's query is expected to return a single flag value, read
                            // here as an untyped scalar.
                            object result = command.ExecuteScalar<object>();
                            // A null result returns from the callback early, before the commit
                            // below.
                            if (result == null)
                            {
                                isLatestVersion = false;
                                return;
                            }
                            else
                            {
                                // The comparison is exact and case-sensitive, so "y" or "Yes"
                                // count as false.
                                if (result.ToString().Equals("Y"))
                                {
                                    isLatestVersion = true;
                                }
                                else
                                {
                                    isLatestVersion = false;
                                }
                            }
                        }


                        x.Commit();
                    });
            }

            return (isLatestVersion);
        }

        /// <summary>
        /// Determines if a SmartBox object is part of a policy
        /// </summary>
        /// <param name="objectName"></param>
        /// <returns></returns>
        public Boolean IsPartOfPolicy(string objectName)
        {
            Boolean result = false;
            using (Dac dac = this._dacSettings.Create())
            {

                dac.ExecuteInTransaction(AmbientTransactionOption.CreateOrparticipate, x =>
                {
                    using (DacCommand getGuidCommand = dac.CreateCommand())
                    using (DacCommand policyExistsCommand = dac.CreateCommand())
                    {
                        //get the guid from the name
                        getGuidCommand.CommandType = CommandType.StoredProcedure;
                        // The object's GUID is looked up by its system name through a stored
                        // procedure before the policy check.
                        getGuidCommand.CommandText = "[SmartBroker].[GetSmartObjectGuid]";
                        getGuidCommand.Parameters.AddWithValue("@SystemName", objectName);

                        // Guid.Empty stands for "not found", so an unknown name skips the policy
                        // query and returns false.
                        Guid objectGuid = Guid.Empty;

                        using (IDataReader reader = getGuidCommand.ExecuteReader())
                        {

                            // Only the first row is read, so if the name matches several rows the
                            // first GUID wins.
                            if (reader.Read())
                            {
                                objectGuid = reader.GetGuid(reader.GetOrdinal("SmartObjectGUID"));
                            }
                        }
                        // The policy query only runs once a real GUID has been found.
                        if (objectGuid != Guid.Empty)
                        {

                            policyExistsCommand.CommandType = CommandType.StoredProcedure;
                            policyExistsCommand.CommandText = "[Smartbox].[PolicyExistsOnSmartObject]";
                            policyExistsCommand.Parameters.AddWithValue("@SmartObjectGuid", objectGuid);

                            // The stored procedure's single value is read directly as a Boolean
                            // and becomes the method's result.
                            result = policyExistsCommand.ExecuteScalar<Boolean>();
                            
                        }
                    }
                });
            }
            return result;
        }

        /// <summary>
        /// Determines if a SmartBox object has any instance data
        /// </summary>
        /// <param name="objectName"></param>
        /// <returns></returns>
        public Boolean HasInstanceData(string objectName)
        {
            Boolean result = false;
            // The table name is resolved before the transaction, so the builder checks the
            // object's table rather than its name.
            String tableName = this._queryBuilder.GetObjectTableName(objectName, this._dacSettings);
            using (Dac dac = this._dacSettings.Create())
            {
                dac.ExecuteInTransaction(AmbientTransactionOption.CreateOrparticipate, x =>
                {
                    using (DacCommand command = dac.CreateCommand())
                    {
                        // The builder fills in a query that returns a "rows" column with a row
                        // count for the table.
                        this._queryBuilder.InstanceDataExists(tableName, command);

                        using (IDataReader reader = command.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                // Only the first row is examined; both branches below break out of
                                // the loop after it.
                                Object countTest = reader.GetValue(reader.GetOrdinal("rows"));
                                // Null, DBNull and counts of zero or less all mean no data.
                                // Unboxing requires the column to come back as a 64-bit integer,
                                // because a value of another numeric type fails the cast.
                                if (countTest == null || countTest is DBNull || (Int64)countTest <= 0)
                                {
                                    break;
                                }
                                // For example, a first row with rows = 5 sets the result to true;
                                // rows = 0 leaves it false.
                                result = true;
                                break;
                            }
                        }
                    }
                    x.Commit();
                });
            }
            return result;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Gets the error message.
        /// </summary>
        /// <param name="errorName">Name of the error.</param>
        private String GetErrorMessage(String methodName, String errorName, String[] parameters)
        {
            String result = "";

            // Resource keys are "Error" followed by the method name, for example
            // "ErrorCreateObject", and a missing key yields null, which concatenates as empty.
            result = SmartBoxResources.ResourceManager.GetString("Error" + methodName);

            if (parameters != null)
            {
                // The error resource is a format string; for "ObjectExists" its placeholders are
                // filled from parameters, so with one display name the value replaces {0}.
                result += String.Format(SmartBoxResources.ResourceManager.GetString("Error" + errorName), parameters);
            }
            else
            {
                result += SmartBoxResources.ResourceManager.GetString("Error" + errorName);
            }

            return result;
        }

        /// <summary>
        /// Writes nothing unless shouldLog was set by the constructor that takes it.
        /// </summary>
        private void WriteToLog(String Message)
        {
            if (this.shouldLog)
            {
                // AppendText creates the file if needed and adds to its end; every entry is a
                // separator line followed by a time-stamped message.
                using (StreamWriter objStreamWriter = File.AppendText("C:\\ServiceBroker\\SmatBox.log"))
                {
                    objStreamWriter.WriteLine("----------");
                    objStreamWriter.WriteLine(DateTime.Now + " : " + Message);
                }
            }
        }

        #endregion
    }
}
