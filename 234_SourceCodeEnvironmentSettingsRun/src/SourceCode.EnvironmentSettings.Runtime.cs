/*
 * Hosts the environment-settings service for the server. Each public byte[] method decodes an
 * ArchiveX request in a fixed field order, calls the shared EnvironmentSettingsDataLayer, and
 * encodes a reply whose first value is a success flag. Init must run first: it binds the logger,
 * security manager, license manager and marshaling context, and it loads the connection string
 * into static state shared by every instance. RegisterSession then supplies the cookie used for
 * every impersonation switch. Under integrated security, each database call runs under the service
 * identity, and the session user is restored in a finally block. Authorization, role/user mappings
 * and auto-discover data go through the security manager and server marshaling.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Security.Principal;
using Newtonsoft.Json;
using SourceCode.EnvironmentLibrary.Management;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.Logging;
using SourceCode.Serialization;

namespace SourceCode.EnvironmentSettings.Runtime
{
    /// <summary>
    /// Implements IHostableServer, so the host drives the lifecycle through Init, RegisterSession
    /// and Unload, and every other public member is a service method. Instance fields hold
    /// per-session context. Connection details, the data layer and the install type are static, so
    /// all instances in the process share them.
    /// </summary>
    [SuppressMessage("Microsoft.Naming", "CA1724:TypeNamesShouldNotMatchNamespaces", Justification = "The scope is limited enough.")]
    public class EnvironmentSettingsHostableServer : IHostableServer
    {
        /// <summary>
        /// Created on first access from whatever _connectionString holds at that moment, then
        /// cached in a static field for every instance. A later change to _connectionString does
        /// not rebuild it. The integrated-security flag is recomputed from the same string, so
        /// IsIntegrated matches the connection the data layer actually uses.
        /// </summary>
        private static EnvironmentSettingsDataLayer DataLayer
        {
            get
            {
                if (_dataLayer == null)
                {
                    _dataLayer = new EnvironmentSettingsDataLayer(_connectionString);
                    var connectionStringBuilder = new SqlConnectionStringBuilder(_connectionString);
                    _isIntegrated = connectionStringBuilder.IntegratedSecurity;
                }
                return _dataLayer;
            }
        }

        private string SessionId { get => _sessionId; set => _sessionId = value; }

        /// <summary>
        /// Every data method checks this to decide whether to drop the session user's impersonation
        /// around the database call. GetConnectionString sets it during Init, and it is set again
        /// when DataLayer is first built; before either happens it is false.
        /// </summary>
        private static bool IsIntegrated { get => _isIntegrated; set => _isIntegrated = value; }

        /// <summary>
        /// Fetched through the security manager's host server configuration under the key
        /// [INSTALLTYPE], so m_SecurityManager must already be set by Init. The result is cached in
        /// a static field. A null result is not cached, so the lookup repeats on the next read.
        /// </summary>
        private string InstallType
        {
            get
            {
                if (_installType == null)
                {
                    _installType = m_SecurityManager.GetHostServerConfigurationValue("[INSTALLTYPE]");
                }
                return _installType;
            }
        }

        #region Private Members

        /// <summary>
        /// Starts empty and is replaced by RegisterSession. Every revert/impersonate pair and every
        /// marshaled call passes it. GetEnvironmentData and IsAuthorised override the
        /// client-supplied user name only when it is non-empty.
        /// </summary>
        private string m_SessionCookie = "";

        /// <summary>
        /// Indicates if the connection string was dangging.
        /// </summary>
        private static bool _hasConnectionWarning;

        /// <summary>
        /// Logger
        /// </summary>
        private Logger m_Logger;

        /// <summary>
        /// SecurityManager
        /// </summary>
        private ISecurityManager m_SecurityManager = null;

        /// <summary>
        /// Bound in Init from the server marshaling context; GetProductLicenses queries it.
        /// </summary>
        private ILicenseManager m_licenseManager = null;

        /// <summary>
        /// consts for Server Typecode
        /// </summary>
        public const string APPLICATION_NAME = "EnvironmentLibrary";
        /// <summary>
        /// Passed as the action category to the Authorize call in IsAuthorised, alongside
        /// APPLICATION_NAME as the application.
        /// </summary>
        public const string OBJECT_ACTION = "ObjectAction";
        public const string SYSTEM_ACTION = "SystemAction";
        internal const String PROVIDER_NAME = "SourceCode.Security.Providers.K2UMProvider.K2UMProvider";

        /// <summary>
        /// Permission Type for the User Operations
        /// </summary>
        public enum ObjectPermissionTypes
        {
            /// <summary>
            /// Permission Type for the Read Only Operations
            /// </summary>
            ObjectAction_ReadOnly,

            /// <summary>
            /// Permission Type for the Modify Operations
            /// </summary>
            ObjectAction_Modify
        }

        /// <summary>
        /// Holds, for one environment row, the three permission results computed for the current
        /// user plus the row itself. GetEnvironmentData uses it to filter rows first and then
        /// serialize only the kept ones, with an exact count ahead of them.
        /// </summary>
        internal struct EnvironmentAuthContainer
        {
            internal string EnvironmentId;
            internal string TemplateId;
            /// <summary>
            /// Result of the ObjectAction_ReadOnly check on EnvironmentId. A row is kept when this
            /// or IsEnvironmentModify is true.
            /// </summary>
            internal bool IsEnvironmentReadOnly;
            /// <summary>
            /// Written to the reply inverted, as the environment's read-only flag.
            /// </summary>
            internal bool IsEnvironmentModify;
            /// <summary>
            /// Checked against TemplateId rather than EnvironmentId. It is written inverted as the
            /// template's read-only flag and plays no part in whether the row is kept.
            /// </summary>
            internal bool IsTemplateModify;
            /// <summary>
            /// Assigned only for rows that pass the permission filter; rows that fail are never
            /// added to the list.
            /// </summary>
            internal DataRow Row;
        }

        #endregion

        /// <summary>
        /// Set in Init. Supplies the security and license manager contexts, carries the
        /// SessionMarshal calls of the mapping methods, and is queried for product versions during
        /// auto-discover.
        /// </summary>
        private IServerMarshaling m_ServerMarshaling;

        /// <summary>
        /// Connection String to the Environment Database
        /// </summary>
        private static string _connectionString = string.Empty;

        /// <summary>
        /// Static cache behind InstallType; stays null until a lookup returns a value.
        /// </summary>
        private static string _installType = null;

        /// <summary>
        /// Static cache behind DataLayer, shared by all instances.
        /// </summary>
        private static EnvironmentSettingsDataLayer _dataLayer;

        private string _sessionId;

        /// <summary>
        /// Mirrors the IntegratedSecurity setting parsed from the EnvironmentDB connection string.
        /// </summary>
        private static bool _isIntegrated;

        /// <summary>
        /// Read through Environment.UserDomainName on every access. It is passed as the domain
        /// argument to Authorize and to every marshaled mapping call.
        /// </summary>
        private string CurrentDomain => System.Environment.UserDomainName;

        /// <summary>
        /// Logs an environment message.
        /// </summary>
        /// <param name="methodName">Name of the method.</param>
        /// <param name="messageCode">The message code.</param>
        /// <param name="message">The message.</param>
        private void LogEnvironmentMessage(string methodName, long messageCode, string message)
        {
            // Prefixes the method name with the runtime type name, so a subclass logs under its
            // own type. The message is written only when Init obtained a logger.
            try
            {
                if (null != m_Logger)
                {
                    m_Logger.LogMessage(GetType().ToString() + "." + methodName, messageCode, methodName, message);
                }
            }
            catch
            {
                // An exception from LogMessage is replaced by an error entry under message code
                // 4990 naming the original message code, so that exception does not reach the
                // caller.
                m_Logger.LogErrorMessage(
                                 GetType().ToString() + ".LogEnvironmentMessage",
                                 "Environment Settings",
                                 "Environment Library: Error generating message#" + messageCode.ToString(),
                                 "Error",
                                 4990);
            }
        }

        /// <summary>
        /// Try/catch to get the connection string
        /// </summary>
        private void GetConnectionString()
        {
            // Reads the EnvironmentDB entry from the application configuration. The first time the
            // entry is found missing, the warning flag is set and the static connection string is
            // left as it was, so DataLayer would be built from whatever it still holds.
            var shouldSetConnectionString = false;

            // Init clears _hasConnectionWarning before calling this method, so this test runs
            // again on each Init that finds _connectionString still empty.
            if (!_hasConnectionWarning && ConfigurationManager.ConnectionStrings["EnvironmentDB"] == null)
            {
                _hasConnectionWarning = true;
                shouldSetConnectionString = true;
            }

            if (shouldSetConnectionString is false)
            {
                // Otherwise, the entry's text becomes the shared connection string for every
                // instance.
                _connectionString = ConfigurationManager.ConnectionStrings["EnvironmentDB"].ConnectionString;
                // SqlConnectionStringBuilder parses the string. Integrated Security set to true or
                // SSPI makes IntegratedSecurity true, which sends every data method down the
                // revert-and-reimpersonate path.
                var connectionStringBuilder = new SqlConnectionStringBuilder(_connectionString);
                _isIntegrated = connectionStringBuilder.IntegratedSecurity;

                // An entry that exists but is empty still raises the warning flag; the empty
                // string is kept as the connection string.
                if (!_hasConnectionWarning && string.IsNullOrEmpty(_connectionString))
                {
                    _hasConnectionWarning = true;
                }
            }
        }

        /// <summary>
        /// Looks up any named connection string from configuration. It returns an empty string
        /// rather than null when the name is absent.
        /// </summary>
        internal static string GetConnectionStringBySchema(string dbSchema)
        {
            var connStr = string.Empty;

            if (ConfigurationManager.ConnectionStrings[dbSchema] != null)
            {
                connStr = ConfigurationManager.ConnectionStrings[dbSchema].ConnectionString;
            }

            return connStr;
        }

        #region Service methods

        /// <summary>
        /// Adds the field.
        /// </summary>
        /// <param name="bytes">The bytes.</param>
        /// <returns></returns>
        public byte[] AddField(byte[] bytes)
        {
            // Wraps the request buffer for sequential reading. The same instance is later reset
            // and reused to build the reply.
            var archive = new ArchiveX(bytes);
            try
            {
                // The ten values must arrive in exactly this order and with these types, ending
                // with a DateTime. A reordered or shorter request yields shifted values or a read
                // error, which ends in the failure reply.
                var environmentId = archive.GetString();
                var templateId = archive.GetString();
                var fieldName = archive.GetString();
                var fieldDescription = archive.GetString();
                var active = archive.GetBool();
                var value = archive.GetString();
                var typeId = archive.GetString();
                var userName = archive.GetString();
                var fieldId = archive.GetString();
                var createDateTime = archive.GetDateTime();

                // With integrated security, the SQL connection authenticates as the thread's
                // Windows identity. The session user's impersonation is therefore dropped for the
                // call, and the service account is used instead.
                if (IsIntegrated)
                {
                    m_SecurityManager.RevertSessionUserToSelf(m_SessionCookie);
                    try
                    {
                        DataLayer.AddField(
                                environmentId,
                                templateId,
                                fieldName,
                                fieldDescription,
                                active,
                                value,
                                typeId,
                                userName,
                                fieldId,
                                createDateTime);
                    }
                    finally
                    {
                        // Runs even when the insert throws, so the thread returns to the session
                        // user before the exception reaches the catch below.
                        m_SecurityManager.ImpersonateSessionUser(m_SessionCookie);
                    }
                }
                else
                {
                    // With SQL authentication the credentials come from the connection string, so
                    // the thread identity does not matter and no switch is made.
                    DataLayer.AddField(
                            environmentId,
                            templateId,
                            fieldName,
                            fieldDescription,
                            active,
                            value,
                            typeId,
                            userName,
                            fieldId,
                            createDateTime);
                }

                // Reset discards the request contents; a successful reply is the single value
                // true.
                archive.Reset();
                archive.AddBool(true);
                return archive.Buffer;
            }
            catch (Exception ex)
            {
                // Any failure, including a malformed request, is logged under code 4200 with only
                // the exception message. The caller gets false followed by an Int32 zero instead
                // of an exception.
                LogEnvironmentMessage(
                    "AddField", 4200, ex.Message);
                archive.Reset();
                archive.AddBool(false);
                archive.AddInt32(0);
                // Error
                return archive.Buffer;
            }
        }

        /// <summary>
        /// Adds the field type.
        /// </summary>
        /// <param name="bytes">The bytes.</param>
        /// <returns></returns>
        public byte[] AddFieldType(byte[] bytes)
        {
            var archive = new ArchiveX(bytes);
            try
            {
                // Seven values in order: fieldTypeId, pluginId, friendly name, type name,
                // assembly, description, then the added-by-default flag. UpdateFieldType reads the
                // identical layout.
                var fieldTypeId = archive.GetString();
                var pluginId = archive.GetString();
                var typeFriendlyName = archive.GetString();
                var fieldTypeName = archive.GetString();
                var fieldTypeAssembly = archive.GetString();
                var typeDescription = archive.GetString();
                var isAddedByDefault = archive.GetBool();

                // Same identity switch as AddField: revert for integrated security and restore in
                // finally, even on error.
                if (IsIntegrated)
                {
                    m_SecurityManager.RevertSessionUserToSelf(m_SessionCookie);
                    try
                    {
                        DataLayer.AddFieldType(
                                fieldTypeId,
                                pluginId,
                                typeFriendlyName,
                                fieldTypeName,
                                fieldTypeAssembly,
                                typeDescription,
                                isAddedByDefault);
                    }
                    finally
                    {
                        m_SecurityManager.ImpersonateSessionUser(m_SessionCookie);
                    }
                }
                else
                {
                    DataLayer.AddFieldType(
                            fieldTypeId,
                            pluginId,
                            typeFriendlyName,
                            fieldTypeName,
                            fieldTypeAssembly,
                            typeDescription,
                            isAddedByDefault);
                }

                // The success reply is just true; a failure returns false and 0, like every other
                // write method here.
                archive.Reset();
                archive.AddBool(true);
                return archive.Buffer;
            }
            catch (Exception ex)
            {
                LogEnvironmentMessage(
                    "AddFieldType", 4200, ex.Message);
                archive.Reset();
                archive.AddBool(false);
                archive.AddInt32(0);
                // Error
                return archive.Buffer;
            }
        }

        /// <summary>
        /// Adds the plugin type.
        /// </summary>
        /// <param name="bytes">The bytes.</param>
        /// <returns></returns>
        public byte[] AddPluginType(byte[] bytes)
        {
            var archive = new ArchiveX(bytes);
            try
            {
                // Five strings: id, friendly name, assembly, type name and description. The
                // assembly comes before the type name here, while AddFieldType sends the type name
                // first.
                var pluginTypeId = archive.GetString();
                var typeFriendlyName = archive.GetString();
                var pluginTypeAssembly = archive.GetString();
                var pluginTypeName = archive.GetString();
                var pluginDescription = archive.GetString();

                // The plugin type insert follows the same identity rule as the other writes.
                if (IsIntegrated)
                {
                    m_SecurityManager.RevertSessionUserToSelf(m_SessionCookie);
                    try
                    {
                        DataLayer.AddPluginType(
                            pluginTypeId,
                            typeFriendlyName,
                            pluginTypeAssembly,
                            pluginTypeName,
                            pluginDescription);
                    }
                    finally
                    {
                        m_SecurityManager.ImpersonateSessionUser(m_SessionCookie);
                    }
                }
                else
                {
                    DataLayer.AddPluginType(
                                pluginTypeId,
                                typeFriendlyName,
                                pluginTypeAssembly,
                                pluginTypeName,
                                pluginDescription);
                }

                // A single true signals success; the caller learns nothing else about the insert.
                archive.Reset();
                archive.AddBool(true);
                return archive.Buffer;
            }
            catch (Exception ex)
            {
                LogEnvironmentMessage(
                    "AddPluginType", 4200, ex.Message);
                archive.Reset();
                archive.AddBool(false);
                archive.AddInt32(0);
                // Error
                return archive.Buffer;
            }
        }

        /// <summary>
        /// Adds the environment.
        /// </summary>
        /// <param name="bytes">The bytes.</param>
        /// <returns></returns>
        public byte[] AddEnvironment(byte[] bytes)
        {
            var archive = new ArchiveX(bytes);
            try
            {
                // The name is read before the id, unlike the field methods, which start with ids.
                // The final value is a DateTime, not a string.
                var environmentName = archive.GetString();
                var environmentId = archive.GetString();
                var environmentDescription = archive.GetString();
                var owner = archive.GetString();
                var isDefault = archive.GetBool();
                var createdBy = archive.GetString();
                var createTime = archive.GetDateTime();

                // Integrated security means the insert runs under the service identity, with the
                // session user restored afterwards.
                if (IsIntegrated)
                {
                    m_SecurityManager.RevertSessionUserToSelf(m_SessionCookie);
                    try
                    {
                        DataLayer.AddEnvironment(
                            environmentName,
                            environmentId,
                            environmentDescription,
                            owner,
                            isDefault,
                            createdBy,
                            createTime);
                    }
                    finally
                    {
                        m_SecurityManager.ImpersonateSessionUser(m_SessionCookie);
                    }
                }
                else
                {
                    DataLayer.AddEnvironment(
                                environmentName,
                                environmentId,
                                environmentDescription,
                                owner,
                                isDefault,
                                createdBy,
                                createTime);
                }

                // Success is reported as the single value true.
                archive.Reset();
                archive.AddBool(true);
                return archive.Buffer;
            }
            catch (Exception ex)
            {
                LogEnvironmentMessage(
                    "AddEnvironment", 4200, ex.Message);
                archive.Reset();
                archive.AddBool(false);
                archive.AddInt32(0);
                // Error
                return archive.Buffer;
            }
        }

        /// <summary>
        /// Adds the template.
        /// </summary>
        /// <param name="bytes">The bytes.</param>
        /// <returns></returns>
        public byte[] AddTemplate(byte[] bytes)
        {
            var archive = new ArchiveX(bytes);
            try
            {
                // Same shape as AddEnvironment without the owner: name, id, description, default
                // flag, creator and a creation DateTime.
                var templateName = archive.GetString();
                var templateId = archive.GetString();
                var templateDescription = archive.GetString();
                var isDefault = archive.GetBool();
                var createdBy = archive.GetString();
                var createTime = archive.GetDateTime();

                // Same revert-then-restore wrapper around the data layer call.
                if (IsIntegrated)
                {
                    m_SecurityManager.RevertSessionUserToSelf(m_SessionCookie);
                    try
                    {
                        DataLayer.AddTemplate(
                            templateName,
                            templateId,
                            templateDescription,
                            isDefault,
                            createdBy,
                            createTime);
                    }
                    finally
                    {
                        m_SecurityManager.ImpersonateSessionUser(m_SessionCookie);
                    }
                }
                else
                {
                    DataLayer.AddTemplate(
                                templateName,
                                templateId,
                                templateDescription,
                                isDefault,
                                createdBy,
                                createTime);
                }

                // Reply on success is true alone.
                archive.Reset();
                archive.AddBool(true);
                return archive.Buffer;
            }
            catch (Exception ex)
            {
                LogEnvironmentMessage(
                    "AddTemplate", 4200, ex.Message);
                archive.Reset();
                archive.AddBool(false);
                archive.AddInt32(0);
                // Error
                return archive.Buffer;
            }
        }

        /// <summary>
        /// Gets the environment data.
        /// </summary>
        /// <param name="bytes">The bytes.</param>
        /// <returns></returns>
        public byte[] GetEnvironmentData(byte[] bytes)
        {
            var archive = new ArchiveX(bytes);
            try
            {
                // The client-supplied user name is only a fallback. When a session is registered,
                // it is replaced by the session's primary credential in FQN form before any
                // permission check.
                var currentUserName = archive.GetString();

                if (!string.IsNullOrEmpty(m_SessionCookie))
                {
                    currentUserName = m_SecurityManager.GetSessionPrimaryCredentials(m_SessionCookie).FullyQualifiedName.FQN;
                }

                DataSet dsEnvironmentData;

                // Only the query runs under the service identity. The permission checks below
                // switch identity again on their own inside IsAuthorised.
                if (IsIntegrated)
                {
                    m_SecurityManager.RevertSessionUserToSelf(m_SessionCookie);
                    try
                    {
                        dsEnvironmentData = DataLayer.GetEnvironmentData();
                    }
                    finally
                    {
                        m_SecurityManager.ImpersonateSessionUser(m_SessionCookie);
                    }
                }
                else
                {
                    dsEnvironmentData = DataLayer.GetEnvironmentData();
                }

                // The success flag is written before the loop. An exception while building records
                // is still caught, and the partly built buffer is reset to false and 0.
                archive.Reset();
                archive.AddBool(true);
                // Rows are filtered first and counted afterwards, because the count in the reply
                // must equal the number of records that follow it.
                var AuthContainers = new List<EnvironmentAuthContainer>();
                if (dsEnvironmentData != null && dsEnvironmentData.Tables.Count > 0)
                {
                    foreach (DataRow row in dsEnvironmentData.Tables[0].Rows)
                    {
                        var temp = default(EnvironmentAuthContainer);
                        temp.EnvironmentId = row["EnvironmentId"].ToString();
                        temp.TemplateId = row["TemplateId"].ToString();
                        // Each row costs three Authorize calls, each with its own revert and
                        // re-impersonate, so a table of n rows makes 3n calls.
                        temp.IsEnvironmentReadOnly = IsAuthorised(ObjectPermissionTypes.ObjectAction_ReadOnly.ToString(), temp.EnvironmentId, currentUserName);
                        temp.IsEnvironmentModify = IsAuthorised(ObjectPermissionTypes.ObjectAction_Modify.ToString(), temp.EnvironmentId, currentUserName);
                        temp.IsTemplateModify = IsAuthorised(ObjectPermissionTypes.ObjectAction_Modify.ToString(), temp.TemplateId, currentUserName);
                        // Example: with rows A and B, where the user holds ReadOnly on A and
                        // nothing on B, only A is kept and the count written is 1.
                        if (temp.IsEnvironmentReadOnly || temp.IsEnvironmentModify)
                        {
                            temp.Row = row;
                            AuthContainers.Add(temp);
                        }
                    }

                    archive.AddInt32(AuthContainers.Count);
                    foreach (var container in AuthContainers)
                    {
                        var row = container.Row;
                        // Each record is twenty values: ten for the environment, then ten for the
                        // template in the same shape. Each group starts with an inverted modify
                        // permission as its read-only flag, and the reader must consume them in
                        // this order.
                        archive.AddBool(!container.IsEnvironmentModify);
                        archive.AddString(row["EnvironmentId"].ToString());
                        archive.AddString(row["EnvironmentName"].ToString());
                        archive.AddString(row["EnvironmentDescription"].ToString());
                        // Empty text, which is what a DBNull renders as, becomes false. Any other
                        // text must parse as True or False, or bool.Parse throws and the whole
                        // reply becomes the failure reply.
                        var isDefault = row["IsEnvironmentDefault"].ToString();
                        if (!string.IsNullOrEmpty(isDefault))
                        {
                            archive.AddBool(bool.Parse(isDefault));
                        }
                        else
                        {
                            archive.AddBool(false);
                        }

                        // A missing timestamp is replaced by the server's current local time
                        // rather than omitted, so every record keeps the same length.
                        // DateTime.Parse reads the column's string form using the server culture.
                        var createTime = row["EnvironmentCreateTime"].ToString();
                        if (!string.IsNullOrEmpty(createTime))
                        {
                            archive.AddDateTime(DateTime.Parse(createTime));
                        }
                        else
                        {
                            archive.AddDateTime(DateTime.Now);
                        }

                        // The modification time follows the same rule; the DateTime.Now fallback
                        // makes it indistinguishable from a real recent edit.
                        var modifyTime = row["EnvironmentModifyTime"].ToString();
                        if (!string.IsNullOrEmpty(modifyTime))
                        {
                            archive.AddDateTime(DateTime.Parse(modifyTime));
                        }
                        else
                        {
                            archive.AddDateTime(DateTime.Now);
                        }

                        archive.AddString(row["EnvironmentOwner"].ToString());
                        archive.AddString(row["EnvironmentCreatedBy"].ToString());
                        archive.AddString(row["EnvironmentModifiedBy"].ToString());

                        // The template section mirrors the environment section field for field,
                        // with the template's own modify permission inverted.
                        archive.AddBool(!container.IsTemplateModify);
                        archive.AddString(row["TemplateId"].ToString());
                        archive.AddString(row["TemplateName"].ToString());
                        archive.AddString(row["TemplateDescription"].ToString());
                        // Same empty-means-false rule as the environment default flag.
                        var isTemplateDefault = row["IsTemplateDefault"].ToString();
                        if (!string.IsNullOrEmpty(isTemplateDefault))
                        {
                            archive.AddBool(bool.Parse(isTemplateDefault));
                        }
                        else
                        {
                            archive.AddBool(false);
                        }

                        // Template timestamps also fall back to the current time when empty.
                        var templateCreateTime = row["TemplateCreateTime"].ToString();
                        if (!string.IsNullOrEmpty(templateCreateTime))
                        {
                            archive.AddDateTime(DateTime.Parse(templateCreateTime));
                        }
                        else
                        {
                            archive.AddDateTime(DateTime.Now);
                        }

                        var templateModifyTime = row["TemplateModifyTime"].ToString();
                        if (!string.IsNullOrEmpty(templateModifyTime))
                        {
                            archive.AddDateTime(DateTime.Parse(templateModifyTime));
                        }
                        else
                        {
                            archive.AddDateTime(DateTime.Now);
                        }

                        archive.AddString(row["TemplateOwner"].ToString());
                        archive.AddString(row["TemplateCreatedBy"].ToString());
                        archive.AddString(row["TemplateModifiedBy"].ToString());
                    }
                }
                else
                {
                    // With no table, the reply is the success flag followed by a zero count. An
                    // empty result differs from the failure reply only in its first value.
                    archive.AddInt32(0);
                    // There is no environment data available.
                }

                return archive.Buffer;
            }
            catch (Exception ex)
            {
                LogEnvironmentMessage(
                "GetEnvironmentData", 4200, ex.Message);
                archive.Reset();
                archive.AddBool(false);
                archive.AddInt32(0);
                // Error
                return archive.Buffer;
            }
        }

        /// <summary>
        /// Unlike the byte[] service methods, this returns the value directly and rethrows after
        /// logging. WindowsIdentity.Impersonate(IntPtr.Zero) reverts the thread to the process
        /// identity for the using block, whatever the integrated-security setting. The environment
        /// argument is passed as null.
        /// </summary>
        public string GetDefaultEnvironmentFieldByName(string fieldName)
        {
            try
            {
                using (WindowsIdentity.Impersonate(IntPtr.Zero))
                {
                    // The DataSet is disposed once the single value has been extracted.
                    using (var dsEnvironmentFieldData = DataLayer.GetEnvironmentFieldByName(null, fieldName))
                    {
                        return GetValueFromDataSet(dsEnvironmentFieldData);
                    }
                }
            }
            catch (Exception ex)
            {
                LogEnvironmentMessage(
                    "GetDefaultEnvironmentFieldDataByName", 4200, ex.Message);
                // A bare throw keeps the original stack trace after the message is logged.
                throw;
            }
        }

        /// <summary>
        /// Same flow as GetDefaultEnvironmentFieldByName, but selects by field type id instead of
        /// field name.
        /// </summary>
        public string GetDefaultEnvironmentFieldData(string fieldTypeId)
        {
            try
            {
                using (WindowsIdentity.Impersonate(IntPtr.Zero))
                {
                    using (var dsEnvironmentFieldData = DataLayer.GetEnvironmentFieldData(null, fieldTypeId))
                    {
                        return GetValueFromDataSet(dsEnvironmentFieldData);
                    }
                }
            }
            catch (Exception ex)
            {
                LogEnvironmentMessage(
                    "GetDefaultEnvironmentFieldData", 4200, ex.Message);
                throw;
            }
        }
        /// <summary>
        /// Picks one string from the first table: the first row flagged IsDefault with a non-empty
        /// FieldValue, otherwise the first row with any non-empty FieldValue. Example: rows (false,
        /// "a"), (true, ""), (true, "b") give "b"; without the third row they give "a". Returns
        /// null for a null DataSet, no tables or no rows.
        /// </summary>
        private string GetValueFromDataSet(DataSet ds)
        {
            if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
            {
                try
                {
                    // Field<bool> throws when IsDefault is DBNull, and the fallback chain throws
                    // when no row has a value. Either exception sends control to the catch.
                    var drv = ds.Tables[0].AsEnumerable().Where(x => x.Field<bool>("IsDefault") && !string.IsNullOrEmpty(x.Field<string>("FieldValue"))).FirstOrDefault();
                    return drv != null ? drv.Field<string>("FieldValue") : ds.Tables[0].AsEnumerable().Where(x => !string.IsNullOrEmpty(x.Field<string>("FieldValue"))).FirstOrDefault().Field<string>("FieldValue");
                }
                catch
                {
                    // The catch ignores IsDefault and returns the first non-empty FieldValue in
                    // row order. If there is none, control falls through to return null.
                    foreach (DataRow row in ds.Tables[0].Rows)
                    {
                        if (!string.IsNullOrEmpty(row["FieldValue"].ToString()))
                        {
                            return row["FieldValue"].ToString();
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Gets the environment fields.
        /// </summary>
        /// <param name="bytes">The bytes.</param>
        /// <returns></returns>
        public byte[] GetEnvironmentFields(byte[] bytes)
        {
            var archive = new ArchiveX(bytes);
            try
            {
                // Reads environmentId then fieldTypeId. Both go straight to
                // GetEnvironmentFieldData, the same query the default-value lookup calls with a
                // null environment.
                var environmentId = archive.GetString();
                var fieldTypeId = archive.GetString();
                DataSet dsEnvironmentFieldData;

                // The query runs under the service identity when the connection uses integrated
                // security.
                if (IsIntegrated)
                {
                    m_SecurityManager.RevertSessionUserToSelf(m_SessionCookie);
                    try
                    {
                        dsEnvironmentFieldData = DataLayer.GetEnvironmentFieldData(environmentId, fieldTypeId);
                    }
                    finally
                    {
                        m_SecurityManager.ImpersonateSessionUser(m_SessionCookie);
                    }
                }
                else
                {
                    dsEnvironmentFieldData = DataLayer.GetEnvironmentFieldData(environmentId, fieldTypeId);
                }

                archive.Reset();
                archive.AddBool(true);

                if (dsEnvironmentFieldData != null && dsEnvironmentFieldData.Tables.Count > 0)
                {
                    // The count is the raw row count, since nothing is filtered here. Each record
                    // is thirteen values: seven strings, two dates, three strings, then the
                    // default flag.
                    archive.AddInt32(dsEnvironmentFieldData.Tables[0].Rows.Count);
                    foreach (DataRow row in dsEnvironmentFieldData.Tables[0].Rows)
                    {
                        archive.AddString(row["FieldId"].ToString());
                        archive.AddString(row["FieldName"].ToString());
                        archive.AddString(row["FieldDescription"].ToString());
                        archive.AddString(row["FieldValue"].ToString());
                        archive.AddString(row["EnvironmentId"].ToString());
                        archive.AddString(row["TemplateId"].ToString());
                        archive.AddString(row["TypeId"].ToString());
                        // A missing date falls back to DateTime.Now, as in GetEnvironmentData,
                        // keeping the record length fixed.
                        var createTime = row["CreateTime"].ToString();
                        if (!string.IsNullOrEmpty(createTime))
                        {
                            archive.AddDateTime(DateTime.Parse(createTime));
                        }
                        else
                        {
                            archive.AddDateTime(DateTime.Now);
                        }

                        var modifyTime = row["ModifyTime"].ToString();
                        if (!string.IsNullOrEmpty(modifyTime))
                        {
                            archive.AddDateTime(DateTime.Parse(modifyTime));
                        }
                        else
                        {
                            archive.AddDateTime(DateTime.Now);
                        }

                        archive.AddString(row["OwnerFullName"].ToString());
                        archive.AddString(row["CreatedBy"].ToString());
                        archive.AddString(row["ModifiedBy"].ToString());
                        // IsDefault follows the empty-means-false rule. Text that is not a boolean
                        // makes bool.Parse throw and turns the reply into the failure reply.
                        var isDefault = row["IsDefault"].ToString();
                        if (!string.IsNullOrEmpty(isDefault))
                        {
                            archive.AddBool(bool.Parse(isDefault));
                        }
                        else
                        {
                            archive.AddBool(false);
                        }
                    }
                }
                else
                {
                    // No table yields true and a zero count.
                    archive.AddInt32(0);
                    // There is no environment data available.
                }

                return archive.Buffer;
            }
            catch (Exception ex)
            {
                LogEnvironmentMessage(
                    "GetEnvironmentFields", 4200, ex.Message);
                archive.Reset();
                archive.AddBool(false);
                archive.AddInt32(0);
                // Error
                return archive.Buffer;
            }
        }

        /// <summary>
        /// Gets the template fields.
        /// </summary>
        /// <param name="bytes">The bytes.</param>
        /// <returns></returns>
        public byte[] GetTemplateFields(byte[] bytes)
        {
            var archive = new ArchiveX(bytes);
            try
            {
                // Reads templateId then fieldTypeId and passes both to the template field query.
                var templateId = archive.GetString();
                var fieldTypeId = archive.GetString();
                DataSet dsTemplateFieldData;

                // Same identity handling as the environment field query.
                if (IsIntegrated)
                {
                    m_SecurityManager.RevertSessionUserToSelf(m_SessionCookie);
                    try
                    {
                        dsTemplateFieldData = DataLayer.GetTemplateFields(templateId, fieldTypeId);
                    }
                    finally
                    {
                        m_SecurityManager.ImpersonateSessionUser(m_SessionCookie);
                    }
                }
                else
                {
                    dsTemplateFieldData = DataLayer.GetTemplateFields(templateId, fieldTypeId);
                }

                archive.Reset();
                archive.AddBool(true);

                if (dsTemplateFieldData != null && dsTemplateFieldData.Tables.Count > 0)
                {
                    // Eleven values per record: the GetEnvironmentFields layout without FieldValue
                    // and EnvironmentId.
                    archive.AddInt32(dsTemplateFieldData.Tables[0].Rows.Count);
                    foreach (DataRow row in dsTemplateFieldData.Tables[0].Rows)
                    {
                        archive.AddString(row["FieldId"].ToString());
                        archive.AddString(row["FieldName"].ToString());
                        archive.AddString(row["FieldDescription"].ToString());
                        archive.AddString(row["TemplateId"].ToString());
                        archive.AddString(row["TypeId"].ToString());
                        // The empty-date fallback to the current time applies here as well.
                        var createTime = row["CreateTime"].ToString();
                        if (!string.IsNullOrEmpty(createTime))
                        {
                            archive.AddDateTime(DateTime.Parse(createTime));
                        }
                        else
                        {
                            archive.AddDateTime(DateTime.Now);
                        }

                        var modifyTime = row["ModifyTime"].ToString();
                        if (!string.IsNullOrEmpty(modifyTime))
                        {
                            archive.AddDateTime(DateTime.Parse(modifyTime));
                        }
                        else
                        {
                            archive.AddDateTime(DateTime.Now);
                        }

                        archive.AddString(row["OwnerFullName"].ToString());
                        archive.AddString(row["CreatedBy"].ToString());
                        archive.AddString(row["ModifiedBy"].ToString());
                        // The default flag is parsed the same way; empty means false.
                        var isDefault = row["IsDefault"].ToString();
                        if (!string.IsNullOrEmpty(isDefault))
                        {
                            archive.AddBool(bool.Parse(isDefault));
                        }
                        else
                        {
                            archive.AddBool(false);
                        }
                    }
                }
                else
                {
                    archive.AddInt32(0);
                    // There is no environment data available.
                }

                return archive.Buffer;
            }
            catch (Exception ex)
            {
                LogEnvironmentMessage(
                    "GetTemplateFields", 4200, ex.Message);
                archive.Reset();
                archive.AddBool(false);
                archive.AddInt32(0);
                // Error
                return archive.Buffer;
            }
        }

        /// <summary>
        /// Gets the environment field types.
        /// </summary>
        /// <returns></returns>
        public byte[] GetEnvironmentFieldTypes()
        {
            // No request is read, so the archive is created empty and used only for the reply.
            var archive = new ArchiveX();
            try
            {
                DataSet dsEnvironmentFieldTypeData;

                // Field type listing also drops impersonation under integrated security.
                if (IsIntegrated)
                {
                    m_SecurityManager.RevertSessionUserToSelf(m_SessionCookie);
                    try
                    {
                        dsEnvironmentFieldTypeData = DataLayer.GetEnvironmentFieldTypes();
                    }
                    finally
                    {
                        m_SecurityManager.ImpersonateSessionUser(m_SessionCookie);
                    }
                }
                else
                {
                    dsEnvironmentFieldTypeData = DataLayer.GetEnvironmentFieldTypes();
                }

                archive.Reset();
                archive.AddBool(true);

                if (dsEnvironmentFieldTypeData != null && dsEnvironmentFieldTypeData.Tables.Count > 0)
                {
                    // Seven values per field type, in the same order that AddFieldType and
                    // UpdateFieldType read them.
                    archive.AddInt32(dsEnvironmentFieldTypeData.Tables[0].Rows.Count);
                    foreach (DataRow row in dsEnvironmentFieldTypeData.Tables[0].Rows)
                    {
                        archive.AddString(row["FieldTypeId"].ToString());
                        archive.AddString(row["PluginId"].ToString());
                        archive.AddString(row["TypeFriendlyName"].ToString());
                        archive.AddString(row["FieldTypeName"].ToString());
                        archive.AddString(row["FieldTypeAssembly"].ToString());
                        archive.AddString(row["TypeDescription"].ToString());
                        // An empty IsAddedByDefault is sent as false; any other text must parse as
                        // a boolean.
                        var isAddedByDefault = row["IsAddedByDefault"].ToString();
                        if (!string.IsNullOrEmpty(isAddedByDefault))
                        {
                            archive.AddBool(bool.Parse(isAddedByDefault));
                        }
                        else
                        {
                            archive.AddBool(false);
                        }
                    }
                }
                else
                {
                    archive.AddInt32(0);
                    // There is no environment data available.
                }

                return archive.Buffer;
            }
            catch (Exception ex)
            {
                LogEnvironmentMessage(
                    "GetEnvironmentFieldTypes", 4200, ex.Message);
                archive.Reset();
                archive.AddBool(false);
                archive.AddInt32(0);
                // Error
                return archive.Buffer;
            }
        }

        /// <summary>
        /// Gets the environment plugin types.
        /// </summary>
        /// <returns></returns>
        public byte[] GetEnvironmentPluginTypes()
        {
            // No request is read; the archive only carries the reply.
            var archive = new ArchiveX();
            try
            {
                DataSet dsEnvironmentPluginTypeData;

                // Plugin type listing uses the same identity rule as the other queries.
                if (IsIntegrated)
                {
                    m_SecurityManager.RevertSessionUserToSelf(m_SessionCookie);
                    try
                    {
                        dsEnvironmentPluginTypeData = DataLayer.GetEnvironmentPluginTypes();
                    }
                    finally
                    {
                        m_SecurityManager.ImpersonateSessionUser(m_SessionCookie);
                    }
                }
                else
                {
                    dsEnvironmentPluginTypeData = DataLayer.GetEnvironmentPluginTypes();
                }

                archive.Reset();
                archive.AddBool(true);

                if (dsEnvironmentPluginTypeData != null && dsEnvironmentPluginTypeData.Tables.Count > 0)
                {
                    // Five strings per plugin type, in the same order that AddPluginType reads
                    // them, with no flags or dates.
                    archive.AddInt32(dsEnvironmentPluginTypeData.Tables[0].Rows.Count);
                    foreach (DataRow row in dsEnvironmentPluginTypeData.Tables[0].Rows)
                    {
                        archive.AddString(row["PluginTypeId"].ToString());
                        archive.AddString(row["TypeFriendlyName"].ToString());
                        archive.AddString(row["PluginTypeAssembly"].ToString());
                        archive.AddString(row["PluginTypeName"].ToString());
                        archive.AddString(row["PluginDescription"].ToString());
                    }
                }
                else
                {
                    archive.AddInt32(0);
                    // There is no environment data available.
                }

                return archive.Buffer;
            }
            catch (Exception ex)
            {
                LogEnvironmentMessage(
                    "GetEnvironmentPluginTypes", 4200, ex.Message);
                archive.Reset();
                archive.AddBool(false);
                archive.AddInt32(0);
                // Error
                return archive.Buffer;
            }
        }

        /// <summary>
        /// Updates the plugin type.
        /// </summary>
        /// <param name="bytes">The bytes.</param>
        /// <returns></returns>
        public byte[] UpdatePluginType(byte[] bytes)
        {
            var archive = new ArchiveX(bytes);
            try
            {
                // Reads id, assembly, type name, a modification time and the modifier. The
                // friendly name and description are not part of this request.
                var pluginTypeId = archive.GetString();
                var pluginTypeAssembly = archive.GetString();
                var pluginTypeName = archive.GetString();
                // Unlike the other update methods, the modification time travels as a string
                // rather than a DateTime.
                var modifyTime = archive.GetString();
                var modifiedBy = archive.GetString();

                if (IsIntegrated)
                {
                    m_SecurityManager.RevertSessionUserToSelf(m_SessionCookie);
                    try
                    {
                        // The data layer takes modifiedBy before modifyTime, the reverse of the
                        // order they are read in.
                        DataLayer.UpdatePluginType(pluginTypeId, pluginTypeAssembly, pluginTypeName, modifiedBy, modifyTime);
                    }
                    finally
                    {
                        m_SecurityManager.ImpersonateSessionUser(m_SessionCookie);
                    }
                }
                else
                {
                    DataLayer.UpdatePluginType(pluginTypeId, pluginTypeAssembly, pluginTypeName, modifiedBy, modifyTime);
                }

                // A plain true reports success; the data layer's own result is not inspected.
                archive.Reset();
                archive.AddBool(true);
                return archive.Buffer;
            }
            catch (Exception ex)
            {
                LogEnvironmentMessage(
                    "UpdatePluginType", 4200, ex.Message);
                archive.Reset();
                archive.AddBool(false);
                archive.AddInt32(0);
                // Error
                return archive.Buffer;
            }
        }

        /// <summary>
        /// Updates the field type.
        /// </summary>
        /// <param name="bytes">The bytes.</param>
        /// <returns></returns>
        public byte[] UpdateFieldType(byte[] bytes)
        {
            var archive = new ArchiveX(bytes);
            try
            {
                // Identical layout to AddFieldType, seven values ending with the added-by-default
                // flag.
                var fieldTypeId = archive.GetString();
                var pluginId = archive.GetString();
                var typeFriendlyName = archive.GetString();
                var fieldTypeName = archive.GetString();
                var fieldTypeAssembly = archive.GetString();
                var typeDescription = archive.GetString();
                var isAddedByDefault = archive.GetBool();

                // The update runs under the service identity when integrated security is on.
                if (IsIntegrated)
                {
                    m_SecurityManager.RevertSessionUserToSelf(m_SessionCookie);
                    try
                    {
                        DataLayer.UpdateFieldType(
                                fieldTypeId,
                                pluginId,
                                typeFriendlyName,
                                fieldTypeName,
                                fieldTypeAssembly,
                                typeDescription,
                                isAddedByDefault);
                    }
                    finally
                    {
                        m_SecurityManager.ImpersonateSessionUser(m_SessionCookie);
                    }
                }
                else
                {
                    DataLayer.UpdateFieldType(
                            fieldTypeId,
                            pluginId,
                            typeFriendlyName,
                            fieldTypeName,
                            fieldTypeAssembly,
                            typeDescription,
                            isAddedByDefault);
                }

                // Success reply is the single value true.
                archive.Reset();
                archive.AddBool(true);
                return archive.Buffer;
            }
            catch (Exception ex)
            {
                LogEnvironmentMessage(
                    "UpdateFieldType", 4200, ex.Message);
                archive.Reset();
                archive.AddBool(false);
                archive.AddInt32(0);
                // Error
                return archive.Buffer;
            }
        }

        /// <summary>
        /// Updates the field.
        /// </summary>
        /// <param name="bytes">The bytes.</param>
        /// <returns></returns>
        public byte[] UpdateField(byte[] bytes)
        {
            var archive = new ArchiveX(bytes);
            try
            {
                // Ten values: environmentId, templateId, fieldId, fieldTypeId, the default flag,
                // name, description, value, modifiedBy and a DateTime. The flag sits in fifth
                // place, whereas AddField reads its active flag after the description.
                var environmentId = archive.GetString();
                var templateId = archive.GetString();
                var fieldId = archive.GetString();
                var fieldTypeId = archive.GetString();
                var isDefault = archive.GetBool();
                var fieldName = archive.GetString();
                var fieldDescription = archive.GetString();
                var value = archive.GetString();
                var modifiedBy = archive.GetString();
                var modifyTime = archive.GetDateTime();

                // Revert, update, then restore the session user in finally.
                if (IsIntegrated)
                {
                    m_SecurityManager.RevertSessionUserToSelf(m_SessionCookie);
                    try
                    {
                        DataLayer.UpdateField(
                                environmentId,
                                templateId,
                                fieldId,
                                fieldTypeId,
                                isDefault,
                                fieldName,
                                fieldDescription,
                                value,
                                modifiedBy,
                                modifyTime);
                    }
                    finally
                    {
                        m_SecurityManager.ImpersonateSessionUser(m_SessionCookie);
                    }
                }
                else
                {
                    DataLayer.UpdateField(
                            environmentId,
                            templateId,
                            fieldId,
                            fieldTypeId,
                            isDefault,
                            fieldName,
                            fieldDescription,
                            value,
                            modifiedBy,
                            modifyTime);
                }

                // Only true is returned on success.
                archive.Reset();
                archive.AddBool(true);
                return archive.Buffer;
            }
            catch (Exception ex)
            {
                LogEnvironmentMessage(
                    "UpdateField", 4200, ex.Message);
                archive.Reset();
                archive.AddBool(false);
                archive.AddInt32(0);
                // Error
                return archive.Buffer;
            }
        }

        /// <summary>
        /// Updates the environment.
        /// </summary>
        /// <param name="bytes">The bytes.</param>
        /// <returns></returns>
        public byte[] UpdateEnvironment(byte[] bytes)
        {
            var archive = new ArchiveX(bytes);
            try
            {
                // Same layout as AddEnvironment, with modifiedBy and a modification DateTime in
                // place of the creator and creation time.
                var environmentName = archive.GetString();
                var environmentId = archive.GetString();
                var environmentDescription = archive.GetString();
                var owner = archive.GetString();
                var isDefault = archive.GetBool();
                var modifiedBy = archive.GetString();
                var modifyTime = archive.GetDateTime();

                // Identity switch as in every other data call.
                if (IsIntegrated)
                {
                    m_SecurityManager.RevertSessionUserToSelf(m_SessionCookie);
                    try
                    {
                        DataLayer.UpdateEnvironment(
                                environmentName,
                                environmentId,
                                environmentDescription,
                                owner,
                                isDefault,
                                modifiedBy,
                                modifyTime);
                    }
                    finally
                    {
                        m_SecurityManager.ImpersonateSessionUser(m_SessionCookie);
                    }
                }
                else
                {
                    DataLayer.UpdateEnvironment(
                       environmentName,
                       environmentId,
                       environmentDescription,
                       owner,
                       isDefault,
                       modifiedBy,
                       modifyTime);
                }

                // Success is the single value true.
                archive.Reset();
                archive.AddBool(true);
                return archive.Buffer;
            }
            catch (Exception ex)
            {
                LogEnvironmentMessage(
                    "UpdateEnvironment", 4200, ex.Message);
                archive.Reset();
                archive.AddBool(false);
                archive.AddInt32(0);
                // Error
                return archive.Buffer;
            }
        }

        /// <summary>
        /// Updates the template.
        /// </summary>
        /// <param name="bytes">The bytes.</param>
        /// <returns></returns>
        public byte[] UpdateTemplate(byte[] bytes)
        {
            var archive = new ArchiveX(bytes);
            try
            {
                // Same layout as AddTemplate, with the modifier and modification time in place of
                // the creator and creation time.
                var templateName = archive.GetString();
                var templateId = archive.GetString();
                var templateDescription = archive.GetString();
                var isDefault = archive.GetBool();
                var modifiedBy = archive.GetString();
                var modifyTime = archive.GetDateTime();

                // The template update follows the integrated-security identity rule.
                if (IsIntegrated)
                {
                    m_SecurityManager.RevertSessionUserToSelf(m_SessionCookie);
                    try
                    {
                        DataLayer.UpdateTemplate(templateName, templateId, templateDescription, isDefault, modifiedBy, modifyTime);
                    }
                    finally
                    {
                        m_SecurityManager.ImpersonateSessionUser(m_SessionCookie);
                    }
                }
                else
                {
                    DataLayer.UpdateTemplate(templateName, templateId, templateDescription, isDefault, modifiedBy, modifyTime);
                }

                // A true-only reply signals the update completed without an exception.
                archive.Reset();
                archive.AddBool(true);
                return archive.Buffer;
            }
            catch (Exception ex)
            {
                LogEnvironmentMessage(
                    "UpdateTemplate", 4200, ex.Message);
                archive.Reset();
                archive.AddBool(false);
                archive.AddInt32(0);
                // Error
                return archive.Buffer;
            }
        }

        /// <summary>
        /// Decodes environmentId, templateId, fieldId, fieldTypeId, modifiedBy and a DateTime, and
        /// hands them to the data layer's MarkFieldAsDefault. It uses the usual identity switch and
        /// replies true, or false followed by zero.
        /// </summary>
        public byte[] MarkFieldAsDefault(byte[] bytes)
        {
            var archive = new ArchiveX(bytes);
            try
            {
                var environmentId = archive.GetString();
                var templateId = archive.GetString();
                var fieldId = archive.GetString();
                var fieldTypeId = archive.GetString();
                var modifiedBy = archive.GetString();
                var modifyTime = archive.GetDateTime();

                // The identity is switched only for the duration of the data layer call.
                if (IsIntegrated)
                {
                    m_SecurityManager.RevertSessionUserToSelf(m_SessionCookie);
                    try
                    {
                        DataLayer.MarkFieldAsDefault(environmentId, templateId, fieldId, fieldTypeId, modifiedBy, modifyTime);
                    }
                    finally
                    {
                        m_SecurityManager.ImpersonateSessionUser(m_SessionCookie);
                    }
                }
                else
                {
                    DataLayer.MarkFieldAsDefault(environmentId, templateId, fieldId, fieldTypeId, modifiedBy, modifyTime);
                }

                // Success reply is true alone.
                archive.Reset();
                archive.AddBool(true);
                return archive.Buffer;
            }
            catch (Exception ex)
            {
                LogEnvironmentMessage(
                    "MarkFieldAsDefault", 4200, ex.Message);
                archive.Reset();
                archive.AddBool(false);
                archive.AddInt32(0);
                // Error
                return archive.Buffer;
            }
        }

        /// <summary>
        /// Removes the field type.
        /// </summary>
        /// <param name="bytes">The bytes.</param>
        /// <returns></returns>
        public byte[] RemoveFieldType(byte[] bytes)
        {
            var archive = new ArchiveX(bytes);
            try
            {
                // A single id string. The reply is true whenever the data layer returns without
                // throwing, whatever the delete affected.
                var fieldTypeId = archive.GetString();

                // The delete runs under the service identity with integrated security.
                if (IsIntegrated)
                {
                    m_SecurityManager.RevertSessionUserToSelf(m_SessionCookie);
                    try
                    {
                        DataLayer.RemoveFieldType(fieldTypeId);
                    }
                    finally
                    {
                        m_SecurityManager.ImpersonateSessionUser(m_SessionCookie);
                    }
                }
                else
                {
                    DataLayer.RemoveFieldType(fieldTypeId);
                }

                archive.Reset();
                archive.AddBool(true);
                return archive.Buffer;
            }
            catch (Exception ex)
            {
                LogEnvironmentMessage(
                    "RemoveFieldType", 4200, ex.Message);
                archive.Reset();
                archive.AddBool(false);
                archive.AddInt32(0);
                // Error
                return archive.Buffer;
            }
        }

        /// <summary>
        /// Removes the plugin type.
        /// </summary>
        /// <param name="bytes">The bytes.</param>
        /// <returns></returns>
        public byte[] RemovePluginType(byte[] bytes)
        {
            var archive = new ArchiveX(bytes);
            try
            {
                // One id string identifies the plugin type handed to the data layer.
                var pluginTypeId = archive.GetString();

                // Same revert/restore wrapper as the other deletes.
                if (IsIntegrated)
                {
                    m_SecurityManager.RevertSessionUserToSelf(m_SessionCookie);
                    try
                    {
                        DataLayer.RemovePluginType(pluginTypeId);
                    }
                    finally
                    {
                        m_SecurityManager.ImpersonateSessionUser(m_SessionCookie);
                    }
                }
                else
                {
                    DataLayer.RemovePluginType(pluginTypeId);
                }

                archive.Reset();
                archive.AddBool(true);
                return archive.Buffer;
            }
            catch (Exception ex)
            {
                LogEnvironmentMessage(
                    "RemovePluginType", 4200, ex.Message);
                archive.Reset();
                archive.AddBool(false);
                archive.AddInt32(0);
                // Error
                return archive.Buffer;
            }
        }

        /// <summary>
        /// Removes the field.
        /// </summary>
        /// <param name="bytes">The bytes.</param>
        /// <returns></returns>
        public byte[] RemoveField(byte[] bytes)
        {
            var archive = new ArchiveX(bytes);
            try
            {
                // Only the field id is read; no environment or template id is sent with it.
                var fieldId = archive.GetString();

                // Identity switch for integrated security, restored in finally.
                if (IsIntegrated)
                {
                    m_SecurityManager.RevertSessionUserToSelf(m_SessionCookie);
                    try
                    {
                        DataLayer.RemoveField(fieldId);
                    }
                    finally
                    {
                        m_SecurityManager.ImpersonateSessionUser(m_SessionCookie);
                    }
                }
                else
                {
                    DataLayer.RemoveField(fieldId);
                }

                archive.Reset();
                archive.AddBool(true);
                return archive.Buffer;
            }
            catch (Exception ex)
            {
                LogEnvironmentMessage(
                    "RemoveField", 4200, ex.Message);
                archive.Reset();
                archive.AddBool(false);
                archive.AddInt32(0);
                // Error
                return archive.Buffer;
            }
        }

        /// <summary>
        /// Removes the environment.
        /// </summary>
        /// <param name="bytes">The bytes.</param>
        /// <returns></returns>
        public byte[] RemoveEnvironment(byte[] bytes)
        {
            var archive = new ArchiveX(bytes);
            try
            {
                // A single environment id is the whole request.
                var environmentId = archive.GetString();

                // The removal runs under the service identity when integrated security is on.
                if (IsIntegrated)
                {
                    m_SecurityManager.RevertSessionUserToSelf(m_SessionCookie);
                    try
                    {
                        DataLayer.RemoveEnvironment(environmentId);
                    }
                    finally
                    {
                        m_SecurityManager.ImpersonateSessionUser(m_SessionCookie);
                    }
                }
                else
                {
                    DataLayer.RemoveEnvironment(environmentId);
                }

                archive.Reset();
                archive.AddBool(true);
                return archive.Buffer;
            }
            catch (Exception ex)
            {
                LogEnvironmentMessage(
                    "RemoveEnvironment", 4200, ex.Message);
                archive.Reset();
                archive.AddBool(false);
                archive.AddInt32(0);
                // Error
                return archive.Buffer;
            }
        }

        /// <summary>
        /// Removes the template.
        /// </summary>
        /// <param name="bytes">The bytes.</param>
        /// <returns></returns>
        public byte[] RemoveTemplate(byte[] bytes)
        {
            var archive = new ArchiveX(bytes);
            try
            {
                // A single template id is the whole request.
                var templateId = archive.GetString();

                // Same identity handling as RemoveEnvironment.
                if (IsIntegrated)
                {
                    m_SecurityManager.RevertSessionUserToSelf(m_SessionCookie);
                    try
                    {
                        DataLayer.RemoveTemplate(templateId);
                    }
                    finally
                    {
                        m_SecurityManager.ImpersonateSessionUser(m_SessionCookie);
                    }
                }
                else
                {
                    DataLayer.RemoveTemplate(templateId);
                }

                archive.Reset();
                archive.AddBool(true);
                return archive.Buffer;
            }
            catch (Exception ex)
            {
                LogEnvironmentMessage(
                    "RemoveTemplate", 4200, ex.Message);
                archive.Reset();
                archive.AddBool(false);
                archive.AddInt32(0);
                // Error
                return archive.Buffer;
            }
        }

        /// <summary>
        /// Determines whether [is authorised] [the specified bytes].
        /// </summary>
        /// <param name="bytes">The bytes.</param>
        /// <returns></returns>
        public byte[] IsAuthorised(byte[] bytes)
        {
            var archive = new ArchiveX(bytes);
            try
            {
                // Three strings: a permission type (the name of an ObjectPermissionTypes member),
                // an object id and a user name.
                var permissionType = archive.GetString();
                var objectId = archive.GetString();
                var currentUserName = archive.GetString();

                if (!string.IsNullOrEmpty(m_SessionCookie))
                {
                    // Replaces the client-supplied name with the session's FullName, whereas
                    // GetEnvironmentData uses the FQN form. IsAuthorised then adds the default
                    // label only when the parsed name has none.
                    currentUserName = m_SecurityManager.GetSessionPrimaryCredentials(m_SessionCookie).FullyQualifiedName.FullName;
                }

                archive.Reset();
                // The reply is the single authorization result. On error it is false followed by
                // 0, so a caller that reads one bool sees false either way.
                archive.AddBool(IsAuthorised(permissionType, objectId, currentUserName));
                return archive.Buffer;
            }
            catch (Exception ex)
            {
                LogEnvironmentMessage(
                    "IsAuthorised", 4200, ex.Message);
                archive.Reset();
                archive.AddBool(false);
                archive.AddInt32(0);
                // Error
                return archive.Buffer;
            }
        }

        #region Private Methods

        /// <summary>
        /// Determines whether the specified permission type is authorised.
        /// </summary>
        /// <param name="permissionType">Type of the permission.</param>
        /// <param name="objectId">The object id.</param>
        /// <param name="currentUserName">Name of the user.</param>
        /// <returns>
        ///   <c>true</c> if the specified permission type is authorised; otherwise, <c>false</c>.
        /// </returns>
        internal bool IsAuthorised(string permissionType, string objectId, string currentUserName)
        {
            try
            {
                // Reverts to the service identity for the whole check, covering the label lookup,
                // FQName parsing and Authorize. The finally below restores the session user.
                m_SecurityManager.RevertSessionUserToSelf(m_SessionCookie);
                // The default label fills in names that arrive without one, and it is also passed
                // to Authorize as the label to check against.
                var securityLabel = m_SecurityManager.GetDefaultSecurityLabel();
                var userFqName = new FQName(currentUserName);
                // Example: a name whose parsed Label is empty gets the default label, and the
                // rebuilt FQN is what Authorize receives. A name that already carries a label is
                // sent unchanged.
                if (string.IsNullOrEmpty(userFqName.Label))
                {
                    userFqName.Label = securityLabel;
                    currentUserName = userFqName.FQN;
                }

                // The check is scoped by object id, the permission name, the APPLICATION_NAME
                // application, the current domain and the OBJECT_ACTION category.
                var hasPermission = m_SecurityManager.Authorize(
                                                        currentUserName,
                                                        objectId,
                                                        permissionType,
                                                        APPLICATION_NAME,
                                                        CurrentDomain,
                                                        OBJECT_ACTION,
                                                        true,
                                                        securityLabel);
                return hasPermission;
            }
            catch (Exception permissionError)
            {
                // The exception propagates to the caller; the finally block restores the session
                // user first.
                throw permissionError;
            }
            finally
            {
                m_SecurityManager.ImpersonateSessionUser(m_SessionCookie);
            }
        }

        /// <summary>
        /// Determines whether the specified permission type is authorised.
        /// </summary>
        /// <param name="objectId">The object id.</param>
        /// <param name="currentUserName">Name of the user.</param>
        /// <returns>
        ///   <c>true</c> if the specified permission type is authorised; otherwise, <c>false</c>.
        /// </returns>
        private bool IsAuthorised(string objectId, string currentUserName)
        {
            try
            {
                // Both checks always run, because each result is computed before the OR. Each one
                // performs its own revert and re-impersonate.
                var IsReadOnlyAuthorised = IsAuthorised(ObjectPermissionTypes.ObjectAction_ReadOnly.ToString(), objectId, currentUserName);
                var IsModifyAuthorised = IsAuthorised(ObjectPermissionTypes.ObjectAction_Modify.ToString(), objectId, currentUserName);

                // True when the user holds either ReadOnly or Modify on the object.
                return IsReadOnlyAuthorised || IsModifyAuthorised;
            }
            catch (Exception permissionError)
            {
                throw permissionError;
            }
        }

        #region Generalized User/Role Mapping Methods

        /// <summary>
        /// Gets the object user mappings that are saved in the Security Database.
        /// </summary>
        /// <param name="dtActions">The data table containing Actions for the business object.</param>
        /// <param name="objectId">The Object ID.</param>
        /// <returns></returns>
        public DataTable GetObjectUserMappings(DataTable dtActions, string objectId)
        {
            try
            {
                // The reverted identity covers only the marshaled call; the sort below runs after
                // the session user is restored.
                m_SecurityManager.RevertSessionUserToSelf(m_SessionCookie);
                DataTable dtObjectUserMappings;
                try
                {
                    // Invokes GetObjectUserMappings on the SecurityManagement hosted server by
                    // name through SessionMarshal, passing the actions table, object id,
                    // application name and domain along with the session cookie. The object result
                    // is cast to DataTable.
                    dtObjectUserMappings =
                        (DataTable)(object)m_ServerMarshaling.SessionMarshal(
                            "SourceCode.Hosting.Servers.SecurityManagement",
                            "GetObjectUserMappings",
                            new object[]
                            {
                                dtActions,
                                objectId,
                                APPLICATION_NAME,
                                CurrentDomain
                            }, m_SessionCookie);
                }
                finally
                {
                    m_SecurityManager.ImpersonateSessionUser(m_SessionCookie);
                }
                // Select with a null filter returns every row, sorted ascending by the first
                // column, whatever its name. The brackets allow column names containing spaces.
                var dataRows = dtObjectUserMappings.Select(
                    null,
                    "[" + dtObjectUserMappings.Columns[0].ColumnName + "] asc");

                // Clone copies only the schema, and ImportRow appends copies of the rows in sorted
                // order. The caller therefore gets a new table whose physical row order is the
                // sort order.
                var dtSortedObjectUserMappings = dtObjectUserMappings.Clone();

                foreach (var dataRow in dataRows)
                {
                    dtSortedObjectUserMappings.ImportRow(dataRow);
                }

                return dtSortedObjectUserMappings;
            }
            catch (Exception mappingsError)
            {
                throw mappingsError;
            }
        }

        /// <summary>
        /// Gets the object role mappings that are saved in the Security Database.
        /// </summary>
        /// <param name="dtActions">The data table containing Actions for the business object.</param>
        /// <param name="objectId">The Object ID.</param>
        /// <returns></returns>
        public DataTable GetObjectRoleMappings(DataTable dtActions, string objectId)
        {
            try
            {
                // Same flow as GetObjectUserMappings, but it calls GetObjectRoleMappings on the
                // security server.
                m_SecurityManager.RevertSessionUserToSelf(m_SessionCookie);
                DataTable dtObjectRoleMappings;
                try
                {
                    // The marshaled result arrives as object and is cast to DataTable.
                    dtObjectRoleMappings =
                        (DataTable)(object)m_ServerMarshaling.SessionMarshal(
                            "SourceCode.Hosting.Servers.SecurityManagement",
                            "GetObjectRoleMappings",
                            new object[]
                            {
                                dtActions,
                                objectId,
                                APPLICATION_NAME,
                                CurrentDomain
                            }, m_SessionCookie);
                }
                finally
                {
                    m_SecurityManager.ImpersonateSessionUser(m_SessionCookie);
                }
                // Rows are sorted ascending on the first column and copied into a fresh clone, as
                // for user mappings.
                var dataRows = dtObjectRoleMappings.Select(
                    null,
                    "[" + dtObjectRoleMappings.Columns[0].ColumnName + "] asc");

                var dtSortedObjectRoleMappings = dtObjectRoleMappings.Clone();

                foreach (var dataRow in dataRows)
                {
                    dtSortedObjectRoleMappings.ImportRow(dataRow);
                }

                return dtSortedObjectRoleMappings;
            }
            catch (Exception mappingError)
            {
                throw mappingError;
            }
        }

        /// <summary>
        /// Saves the role mappings to the security database.
        /// </summary>
        /// <param name="dtActions">The data table containg Actions and Roles.</param>
        /// <param name="objectId">The Object Id</param>
        /// <returns></returns>
        public bool SaveApplicationRoleMappings(DataTable dtActions, string objectId)
        {
            try
            {
                // Drops impersonation only for the marshaled SaveApplicationRoleMappings call,
                // then unboxes its result as the method's return value.
                m_SecurityManager.RevertSessionUserToSelf(m_SessionCookie);
                bool blnIsSuccess;
                try
                {
                    // The object id, application name and domain travel with the actions table, so
                    // the save is scoped to one object.
                    blnIsSuccess =
                        (bool)(object)m_ServerMarshaling.SessionMarshal(
                            "SourceCode.Hosting.Servers.SecurityManagement",
                            "SaveApplicationRoleMappings",
                            new object[]
                            {
                                dtActions,
                                objectId,
                                APPLICATION_NAME,
                                CurrentDomain
                            }, m_SessionCookie);
                }
                finally
                {
                    m_SecurityManager.ImpersonateSessionUser(m_SessionCookie);
                }
                return blnIsSuccess;
            }
            catch (Exception savingError)
            {
                throw savingError;
            }
        }

        /// <summary>
        /// Saves the object role mappings.
        /// </summary>
        /// <param name="dtActions">The dt actions.</param>
        /// <param name="objectId">The object id.</param>
        /// <returns></returns>
        public bool SaveObjectRoleMappings(DataTable dtActions, string objectId)
        {
            try
            {
                // Same pattern as SaveApplicationRoleMappings, targeting SaveObjectRoleMappings on
                // the security server.
                m_SecurityManager.RevertSessionUserToSelf(m_SessionCookie);
                bool blnIsSuccess;
                try
                {
                    // Arguments are the actions table, object id, application name and domain,
                    // with the session cookie.
                    blnIsSuccess =
                        (bool)(object)m_ServerMarshaling.SessionMarshal(
                            "SourceCode.Hosting.Servers.SecurityManagement",
                            "SaveObjectRoleMappings",
                            new object[]
                            {
                                dtActions,
                                objectId,
                                APPLICATION_NAME,
                                CurrentDomain
                            }, m_SessionCookie);
                }
                finally
                {
                    m_SecurityManager.ImpersonateSessionUser(m_SessionCookie);
                }
                return blnIsSuccess;
            }
            catch (Exception savingError)
            {
                throw savingError;
            }
        }

        /// <summary>
        /// Saves the user mappings to Security Database.
        /// </summary>
        /// <param name="dtActions">The data table containing Actions and Users.</param>
        /// <returns></returns>
        public bool SaveApplicationUserMappings(DataTable dtActions)
        {
            try
            {
                // Unlike the object-level saves, no object id is sent, so the mappings apply at
                // the application and domain level.
                m_SecurityManager.RevertSessionUserToSelf(m_SessionCookie);
                bool blnIsSuccess;
                try
                {
                    // The boolean result of the remote save is returned unchanged.
                    blnIsSuccess =
                        (bool)(object)m_ServerMarshaling.SessionMarshal(
                            "SourceCode.Hosting.Servers.SecurityManagement",
                            "SaveApplicationUserMappings", 
                            new object[]
                            {
                                dtActions,
                                APPLICATION_NAME,
                                CurrentDomain
                            }, m_SessionCookie);
                }
                finally
                {
                    m_SecurityManager.ImpersonateSessionUser(m_SessionCookie);
                }
                return blnIsSuccess;
            }
            catch (Exception savingError)
            {
                throw savingError;
            }
        }

        /// <summary>
        /// Gets the application role mappings.
        /// </summary>
        /// <param name="dtActions">The data table containing Actions for the business object.</param>
        /// <returns></returns>
        public DataTable GetApplicationRoleMappings(DataTable dtActions)
        {
            try
            {
                // Application-level variant of the role-mapping read: no object id is sent.
                m_SecurityManager.RevertSessionUserToSelf(m_SessionCookie);
                DataTable dtObjectUserMappings;
                try
                {
                    dtObjectUserMappings =
                            (DataTable)(object)m_ServerMarshaling.SessionMarshal(
                                                            "SourceCode.Hosting.Servers.SecurityManagement",
                                                            "GetApplicationRoleMappings",
                                                            new object[]
                                                            {
                                                                dtActions,
                                                                APPLICATION_NAME,
                                                                CurrentDomain
                                                            }, m_SessionCookie);
                }
                finally
                {
                    m_SecurityManager.ImpersonateSessionUser(m_SessionCookie);
                }
                // Sorted ascending on the first column and copied into a clone, matching the
                // object-level readers.
                var dataRows = dtObjectUserMappings.Select(
                    null,
                    "[" + dtObjectUserMappings.Columns[0].ColumnName + "] asc");

                var dtSortedObjectUserMappings = dtObjectUserMappings.Clone();

                foreach (var dataRow in dataRows)
                {
                    dtSortedObjectUserMappings.ImportRow(dataRow);
                }

                return dtSortedObjectUserMappings;
            }
            catch (Exception mappingsError)
            {
                throw mappingsError;
            }
        }

        /// <summary>
        /// Gets the application user mappings.
        /// </summary>
        /// <param name="dtActions">The data table containing Actions for the business object.</param>
        /// <returns></returns>
        public DataTable GetApplicationUserMappings(DataTable dtActions)
        {
            try
            {
                // Application-level user mappings, fetched and sorted the same way as
                // GetApplicationRoleMappings.
                m_SecurityManager.RevertSessionUserToSelf(m_SessionCookie);
                DataTable dtObjectUserMappings;
                try
                {
                    dtObjectUserMappings =
                            (DataTable)(object)m_ServerMarshaling.SessionMarshal(
                                                            "SourceCode.Hosting.Servers.SecurityManagement",
                                                            "GetApplicationUserMappings",
                                                            new object[]
                                                            {
                                                                dtActions,
                                                                APPLICATION_NAME,
                                                                CurrentDomain
                                                            }, m_SessionCookie);
                }
                finally
                {
                    m_SecurityManager.ImpersonateSessionUser(m_SessionCookie);
                }
                // The first column decides the row order of the returned table.
                var dataRows = dtObjectUserMappings.Select(
                    null,
                    "[" + dtObjectUserMappings.Columns[0].ColumnName + "] asc");

                var dtSortedObjectUserMappings = dtObjectUserMappings.Clone();

                foreach (var dataRow in dataRows)
                {
                    dtSortedObjectUserMappings.ImportRow(dataRow);
                }

                return dtSortedObjectUserMappings;
            }
            catch (Exception mappingsError)
            {
                throw mappingsError;
            }
        }

        /// <summary>
        /// Saves the user mappings to Security Database.
        /// </summary>
        /// <param name="dtActions">The data table containing Actions and Users.</param>
        /// <param name="objectId">The Object ID</param>
        /// <returns></returns>
        public bool SaveObjectUserMappings(DataTable dtActions, string objectId)
        {
            try
            {
                // Object-level user-mapping save; the remote boolean is returned as is.
                m_SecurityManager.RevertSessionUserToSelf(m_SessionCookie);
                bool blnIsSuccess;
                try
                {
                    // The arguments match SaveObjectRoleMappings: actions table, object id,
                    // application name and domain.
                    blnIsSuccess =
                        (bool)(object)m_ServerMarshaling.SessionMarshal(
                            "SourceCode.Hosting.Servers.SecurityManagement",
                            "SaveObjectUserMappings",
                            new object[]
                            {
                                dtActions,
                                objectId,
                                APPLICATION_NAME,
                                CurrentDomain

                            }, m_SessionCookie);
                }
                finally
                {
                    m_SecurityManager.ImpersonateSessionUser(m_SessionCookie);
                }
                return blnIsSuccess;
            }
            catch (Exception savingError)
            {
                throw savingError;
            }
        }

        #endregion User/Role Mapping Methods

        #endregion Private Methods

        /// <summary>
        /// Gets the server auto discover data.
        /// </summary>
        /// <returns></returns>
        public AutoDiscoverResponse GetAutoDiscoverServerInfo()
        {
            // Builds the auto-discover response from five sources: product versions from the
            // security manager, license flags, environment fields and realms from the data layer,
            // and the cached install type. None of these calls is guarded here, so any exception
            // propagates.
            var autoDiscoverResponse = new AutoDiscoverResponse();
            autoDiscoverResponse.ProductVersions = GetProductVersionsForAutoDiscover();
            autoDiscoverResponse.ProductLicenses = GetProductLicenses();
            autoDiscoverResponse.Environment = GetAutoDiscoverEnvironment();
            autoDiscoverResponse.InstallType = GetAutoDiscoverInstallType();
            autoDiscoverResponse.RelyingPartyRealms = GetRelyingPartyRealms();
            return autoDiscoverResponse;
        }

        /// <summary>
        /// Gets the server update history.
        /// </summary>
        /// <returns></returns>
        public List<ServerUpdate> GetServerUpdateHistoryInfo()
        {
            // Defaults to five results.
            return GetServerUpdateHistoryInfo(5);
        }

        /// <summary>
        /// Same five-result default, routed to the filtered history query.
        /// </summary>
        public List<ServerUpdate> GetServerUpdateHistoryInfoFiltered()
        {
            return GetServerUpdateHistoryInfoFiltered(5);
        }
        
        /// <summary>
        /// Gets the settings for authenti APIs for modern app (AAD).
        /// </summary>
        /// <returns></returns>
        public OAuthResourceInfo GetAuthResourceForAad()
        {
            // Returns an OAuthResourceInfo with ResourceId and RealmId unset when the query yields
            // no table or no rows.
            var oauthResourceInfo = new OAuthResourceInfo();
            DataSet authResourceDataSet;
            // The query runs under the service identity when integrated security is on.
            if (IsIntegrated)
            {
                m_SecurityManager.RevertSessionUserToSelf(m_SessionCookie);
                try
                {
                    authResourceDataSet = DataLayer.GetAuthResourceForAad();
                }
                finally
                {
                    m_SecurityManager.ImpersonateSessionUser(m_SessionCookie);
                }
            }
            else
            {
                authResourceDataSet = DataLayer.GetAuthResourceForAad();                
            }

            if (authResourceDataSet == null ||
                authResourceDataSet.Tables.Count <= 0 ||
                authResourceDataSet.Tables[0]?.Rows.Count < 1)
            {
                return oauthResourceInfo;
            }
                
            // Only the first row is read; any further rows are ignored.
            oauthResourceInfo.ResourceId = authResourceDataSet.Tables[0].Rows[0]["ResourceId"].ToString();
            oauthResourceInfo.RealmId = authResourceDataSet.Tables[0].Rows[0]["RealmId"].ToString();
            return oauthResourceInfo;
            
        }
        /// <summary>
        /// Gets the server update history.
        /// </summary>
        /// <param name="maxResults">Specifies the maximum number of server updates to retreieve, sorted by DateImplemented in descending order.</param>
        /// <returns></returns>
        public List<ServerUpdate> GetServerUpdateHistoryInfo(int maxResults)
        {
            // maxResults is passed straight to the data layer. This method converts each returned
            // row to a ServerUpdate and keeps the order the rows were returned in.
            var list = new List<ServerUpdate>();
            DataSet updateDataSet;
            // The history query follows the same identity rule as the service methods.
            if (IsIntegrated)
            {
                m_SecurityManager.RevertSessionUserToSelf(m_SessionCookie);
                try
                {
                    updateDataSet = DataLayer.GetServerUpdateHistoryInfo(maxResults);
                }
                finally
                {
                    m_SecurityManager.ImpersonateSessionUser(m_SessionCookie);
                }
            }
            else
            {
                updateDataSet = DataLayer.GetServerUpdateHistoryInfo(maxResults);
            }

            if (updateDataSet != null && updateDataSet.Tables.Count > 0)
            {
                foreach (DataRow row in updateDataSet.Tables[0].Rows)
                {
                    // DateImplemented is cast directly, so the column must hold a DateTime value;
                    // the filtered variant parses text instead.
                    var serverUpdate = new ServerUpdate()
                    {
                        UpdateName = row["UpdateName"].ToString(),
                        DateImplemented = (DateTime)row["DateImplemented"],
                        TfsNumber = row["TfsNumber"].ToString(),
                        TicketNumber = row["TicketNumber"].ToString(),
                        VersionOfK2Patched = row["VersionOfK2Patched"].ToString()
                    };
                    list.Add(serverUpdate);
                }
            }

            return list;
        }

        /// <summary>
        /// Same as GetServerUpdateHistoryInfo, but queries the filtered history and tolerates dates
        /// that do not parse.
        /// </summary>
        public List<ServerUpdate> GetServerUpdateHistoryInfoFiltered(int maxResults)
        {
            var list = new List<ServerUpdate>();
            DataSet updateDataSet;
            if (IsIntegrated)
            {
                m_SecurityManager.RevertSessionUserToSelf(m_SessionCookie);
                try
                {
                    updateDataSet = DataLayer.GetServerUpdateHistoryInfoFiltered(maxResults);
                }
                finally
                {
                    m_SecurityManager.ImpersonateSessionUser(m_SessionCookie);
                }
            }
            else
            {
                updateDataSet = DataLayer.GetServerUpdateHistoryInfoFiltered(maxResults);
            }

            if (updateDataSet != null && updateDataSet.Tables.Count > 0)
            {
                foreach (DataRow row in updateDataSet.Tables[0].Rows)
                {
                    // DateImplemented is converted from its string form. Empty, DBNull or
                    // unparseable values become DateTime.MinValue instead of throwing.
                    if (!DateTime.TryParse(row["DateImplemented"].ToString(), out DateTime dateTimeResult))
                        dateTimeResult = DateTime.MinValue;

                    var serverUpdate = new ServerUpdate()
                    {
                        UpdateName = row["UpdateName"].ToString(),
                        DateImplemented = dateTimeResult,
                        TfsNumber = row["TfsNumber"].ToString(),
                        TicketNumber = row["TicketNumber"].ToString(),
                        VersionOfK2Patched = row["VersionOfK2Patched"].ToString()
                    };
                    list.Add(serverUpdate);
                }
            }

            return list;
        }

        /// <summary>
        /// Gets the server auto discover data in JSON format.
        /// </summary>
        /// <returns></returns>
        public string GetAutoDiscoverServerInfoAsJson()
        {
            // Serializes the same response that GetAutoDiscoverServerInfo builds, using
            // Newtonsoft.Json with indented formatting.
            var autoDiscoverResponse = GetAutoDiscoverServerInfo();
            return JsonConvert.SerializeObject(autoDiscoverResponse, Newtonsoft.Json.Formatting.Indented);
        }

        /// <summary>
        /// Gets all Product versions. Adds the ServerVersion / SmartFormsVersion for nored or SmartFormsServer.
        /// </summary>
        /// <returns></returns>
        private Dictionary<string, string> GetProductVersionsForAutoDiscover()
        {
            // Translates the security manager's product version keys, matched case-insensitively,
            // into the response's names; every other key is dropped. Two source keys differing
            // only in case map to the same name, and the second Add throws ArgumentException.
            var productVersions = new Dictionary<string, string>();
            var allProductInfo = m_ServerMarshaling.GetSecurityManagerContext().GetProductVersionsForAutoDiscover();
            foreach (var pair in allProductInfo)
            {
                // Check if the current version indicator is the one we are looking for.
                if (pair.Key.Equals("VERSION", StringComparison.OrdinalIgnoreCase))
                {
                    productVersions.Add("ServerVersion", pair.Value);
                    continue;
                }

                if (pair.Key.Equals("SF_VERSION", StringComparison.OrdinalIgnoreCase))
                {
                    productVersions.Add("SmartFormsVersion", pair.Value);
                    continue;
                }

                if (pair.Key.Equals("SP2013_VERSION", StringComparison.OrdinalIgnoreCase))
                {
                    // The third recognised key; nothing follows it in the loop body, so no
                    // continue is needed.
                    productVersions.Add("SharePoint2013Version", pair.Value);
                }
            }

            return productVersions;
        }

        /// <summary>
        /// Gets Relying Party Realms and Associated Audience URIs. The values in the dictionary are all comma (,) delimited.
        /// </summary>
        /// <returns></returns>
        private List<AutoDiscoverRelyingPartyRealm> GetRelyingPartyRealms()
        {
            // Groups the realm rows by RealmID into one entry per realm, collecting the
            // AudienceUri of every row. Example: rows (1, uriA, aud1), (1, uriA, aud2), (2, uriB,
            // aud3) produce two realms, the first holding aud1 and aud2. RealmUri comes from the
            // first row seen for each id.
            var realmList = new List<AutoDiscoverRelyingPartyRealm>();
            var realmDictionary = new Dictionary<int, AutoDiscoverRelyingPartyRealm>();

            DataSet dsRealmsDataSet;
            if (IsIntegrated)
            {
                m_SecurityManager.RevertSessionUserToSelf(m_SessionCookie);
                try
                {
                    dsRealmsDataSet = DataLayer.GetRelyingPartyRealmsForAutoDiscover();
                }
                finally
                {
                    m_SecurityManager.ImpersonateSessionUser(m_SessionCookie);
                }
            }
            else
            {
                dsRealmsDataSet = DataLayer.GetRelyingPartyRealmsForAutoDiscover();
            }

            if (dsRealmsDataSet != null && dsRealmsDataSet.Tables.Count > 0)
            {
                AutoDiscoverRelyingPartyRealm realm;
                foreach (DataRow row in dsRealmsDataSet.Tables[0].Rows)
                {
                    bool addNew = false;
                    // RealmID is unboxed as int, so the column must hold an int. A DBNull or
                    // another type throws.
                    if (realmDictionary.ContainsKey((int)row["RealmID"]))
                    {
                        realm = realmDictionary[(int)row["RealmID"]];
                    }
                    else
                    {
                        realm = new AutoDiscoverRelyingPartyRealm();
                        realm.RealmUri = row["RealmUri"].ToString();
                        addNew = true;
                    }

                    // Appends to the realm object that the dictionary already holds, so later rows
                    // extend the same entry.
                    realm.AudienceUri.Add(row["AudienceUri"].ToString());

                    if (addNew)
                    {
                        realmDictionary.Add((int)row["RealmID"], realm);
                    }
                }
            }

            // Realms come from the dictionary's values; with no rows the list is empty.
            realmList.AddRange(realmDictionary.Values);

            return realmList;
        }

        /// <summary>
        /// Gets Server license details.
        /// </summary>
        /// <returns></returns>
        private Dictionary<string, bool> GetProductLicenses()
        {
            var productLicenses = new Dictionary<string, bool>();
            // A single ServerLicense entry, true when either of the two server license products is
            // licensed.
            productLicenses.Add("ServerLicense", m_licenseManager.IsProductLicensed(SourceCode.Licensing.LicenseProduct.K2Server) || 
                m_licenseManager.IsProductLicensed(SourceCode.Licensing.LicenseProduct.K2Server_AlwaysOn));

            return productLicenses;
        }

        /// <summary>
        /// Gets the beginning of the environment data to set Enivornment fields values for Auto discover.
        /// </summary>
        /// <returns></returns>
        private AutoDiscoverEnvironment GetAutoDiscoverEnvironment()
        {
            // Each row of the first table becomes one field. ServerName maps to Name, and the
            // default flag is kept as text rather than parsed.
            var environment = new AutoDiscoverEnvironment();
            DataSet dsEnvironmentFieldData;

            if (IsIntegrated)
            {
                m_SecurityManager.RevertSessionUserToSelf(m_SessionCookie);
                try
                {
                    dsEnvironmentFieldData = DataLayer.GetEnvironmentFieldDataForAutoDiscover();
                }
                finally
                {
                    m_SecurityManager.ImpersonateSessionUser(m_SessionCookie);
                }
            }
            else
            {
                dsEnvironmentFieldData = DataLayer.GetEnvironmentFieldDataForAutoDiscover();
            }

            if (dsEnvironmentFieldData != null && dsEnvironmentFieldData.Tables.Count > 0)
            {
                foreach (DataRow row in dsEnvironmentFieldData.Tables[0].Rows)
                {
                    var field = new AutoDiscoverField();
                    field.Name = row["ServerName"].ToString();
                    field.Type = row["Type"].ToString();
                    field.Value = row["Value"].ToString();
                    field.IsDefault = row["FieldDefault"].ToString();
                    environment.Fields.Add(field);
                }
            }

            // A non-empty OAuthWebAppBaseAddress app setting is appended as an extra field after
            // the database fields, marked default with the string True.
            var webAppBaseAddress = ConfigurationManager.AppSettings.Get("OAuthWebAppBaseAddress");
            if (!string.IsNullOrEmpty(webAppBaseAddress))
            {
                var baseOAuthAddress = new AutoDiscoverField
                {
                    Name = "OAuth Web App",
                    Type = "OAuth Web App URL",
                    Value = webAppBaseAddress,
                    IsDefault = "True"
                };

                environment.Fields.Add(baseOAuthAddress);
            }

            return environment;
        }

        /// <summary>
        /// Gets the server's install type.
        /// </summary>
        /// <returns></returns>
        private string GetAutoDiscoverInstallType()
        {
#pragma warning disable SF1002
            var InstallType = "";
            // Only the first read performs the security-manager lookup; later reads return the
            // static cache. The identity switch therefore matters only until a non-null value has
            // been cached.
            if (IsIntegrated)
            {
                m_SecurityManager.RevertSessionUserToSelf(m_SessionCookie);
                try
                {
                    InstallType = this.InstallType;
                }
                finally
                {
                    m_SecurityManager.ImpersonateSessionUser(m_SessionCookie);
                }
            }
            else
            {
                InstallType = this.InstallType;
            }
            return InstallType;
#pragma warning restore
        }

        /// <summary>
        /// Initializes the Hostable Server
        /// </summary>
        /// <param name="ServiceMarshalling"></param>
        /// <param name="ServerMarshaling"></param>
        public void Init(IServiceMarshalling ServiceMarshalling, IServerMarshaling ServerMarshaling)
        {
            // Must run before any service method. It binds the marshaling context, the optional
            // logger, the security manager and the license manager that every other member relies
            // on.
            m_ServerMarshaling = ServerMarshaling;
            //  Logger
            if (ServiceMarshalling.IsServiceHosted(typeof(Logger).ToString()))
            {
                // The logger is optional. When it is not hosted, m_Logger stays null and logging
                // calls are skipped.
                m_Logger = (Logger)ServiceMarshalling.GetHostedService(typeof(Logger).ToString());
            }
            if (null != m_Logger)
            {
                m_Logger.LogDebugMessage(GetType().ToString() + ".Init", "Initializing Server...");
            }

            // Security Service
            m_SecurityManager = ServerMarshaling.GetSecurityManagerContext();
            // Both managers come from the server marshaling context passed to this call.
            m_licenseManager = ServerMarshaling.GetLicenseManagerContext();

            // The connection string is static, so configuration is read only while it is still
            // empty, for example on the first Init in the process. Clearing the warning flag first
            // lets GetConnectionString test for the missing entry again.
            if (string.IsNullOrEmpty(_connectionString))
            {
                _hasConnectionWarning = false;
                GetConnectionString();
            }
        }

        /// <summary>
        /// Only logs. The static data layer and cached values survive for later instances.
        /// </summary>
        public void Unload()
        {
            if (null != m_Logger)
            {
                m_Logger.LogDebugMessage(GetType().ToString() + ".Unload", "Unloading Server...");
            }
        }

        public void RegisterSession(string SessionCookie)
        {
            // Every later revert/impersonate pair and marshaled call uses this cookie; calls made
            // before it use the empty default.
            m_SessionCookie = SessionCookie;
        }

        public void RegisterRSAKeyPair(string XMLKeyPair, int KeySize)
        {
            // This service doesn't use asynchronous RSA encryption so nothing to do here.
        }

        public bool RequiresAuthenticaton()
        {
            return true;
        }
        #endregion Service methods
    }
}
