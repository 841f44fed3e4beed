/*
 * Wraps a connection to one hosted service and turns each client operation into a remote call on
 * it. Each write method packs its arguments into an ArchiveX buffer in a fixed order, sends that
 * buffer as the single argument of RemoteSessionCall, and reads one Boolean back from the reply
 * buffer. The read methods return the reply bytes unparsed, and on any failure return a buffer
 * holding false and a zero count instead. The constructor connects at once, ConnectionState
 * records the outcome of Connect and Disconnect, and callers such as the field collection's remove
 * path check it for Online before calling the server. Dispose closes and releases the connection.
 */
using SourceCode.Serialization;

namespace SourceCode.EnvironmentSettings.Client
{
    /// <summary>
    /// Object for clients to obtain access to the Environment Settings hostable server.
    /// </summary>
    internal class EnvironmentSettingsServer : SourceCode.Hosting.Client.BaseAPI.BaseAPI, System.IDisposable
    {
		/// <summary>
		/// Every RemoteSessionCall in this class targets this host name and names the remote method
		/// as a string, so both strings must match what the hosting side exposes.
		/// </summary>
		private const string _cHostName = "SourceCode.EnvironmentSettings.Runtime.EnvironmentSettingsHostableServer";

        /// <summary>
        /// Cached state, separate from the live connection; it changes only through Connect,
        /// Disconnect and the internal ConnectionState setter.
        /// </summary>
        private EnvironmentSettingsHelper.ConnectionState _environmentConnectionState;
        private string _connectionString;

        /// <summary>
        /// Constructor for the EnvironmentSettingsServer class.
        /// </summary>
        /// <param name="connectionString"></param>
        public EnvironmentSettingsServer(string connectionString)
        {
            // Connect runs straight away, so an unreachable host or failed authentication makes
            // construction throw, after Connect has stored the matching state.
            _environmentConnectionState = EnvironmentSettingsHelper.ConnectionState.Closed;
            this._connectionString = connectionString;
            this.Connect();
        }

        /// <summary>
        /// Gets or sets the ConnectionString
        /// </summary>
        public string ConnectionString
        {
            get { return _connectionString; }
            set { this._connectionString = value; }
        }

        /// <summary>
        /// Gets the current EnvironmentConnectionState.
        /// </summary>
        public EnvironmentSettingsHelper.ConnectionState ConnectionState
        {
            get { return _environmentConnectionState; }
            internal set { _environmentConnectionState = value; }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is connected.
        /// </summary>
        /// <value><c>true</c> if this instance is connected; otherwise, <c>false</c>.</value>
        public bool IsConnected
        {
            // Reads the base API's live connection rather than the cached
            // _environmentConnectionState, so the two can disagree, for example after Dispose has
            // nulled the connection.
            get { return this.Connection != null ? Connection.IsConnected : false; }
        }

        #region Private internal API calls

        /// <summary>
        /// Resets the state to Closed, creates the connection through the base API, and opens it
        /// with the stored connection string only if it is not already connected. Online is set
        /// only when the connection then reports connected. Each failure stores a state before
        /// being rethrown: a socket error leaves Closed, an authentication error gives
        /// AuthenticationRequired, and anything else gives HasErrors.
        /// </summary>
        internal bool Connect()
        {
            try
            {
                _environmentConnectionState = EnvironmentSettingsHelper.ConnectionState.Closed;
                this.CreateConnection();
                if (!this.Connection.IsConnected)
                    this.Connection.Open(this._connectionString);

                if (this.Connection.IsConnected)
                    _environmentConnectionState = EnvironmentSettingsHelper.ConnectionState.Online;

                // Reached whenever nothing threw, even if the connection never reported connected,
                // so the return value alone does not show Online; ConnectionState does.
                return true;
            }
            catch (System.Net.Sockets.SocketException exp)
            {
                _environmentConnectionState = EnvironmentSettingsHelper.ConnectionState.Closed;
                throw exp;
            }
            catch (SourceCode.Hosting.Exceptions.AuthenticationException exp)
            {
                _environmentConnectionState = EnvironmentSettingsHelper.ConnectionState.AuthenticationRequired;
                throw exp;

            }
            catch (System.Exception exp)
            {
                _environmentConnectionState = EnvironmentSettingsHelper.ConnectionState.HasErrors;
                throw exp;
            }
        }


        /// <summary>
        /// A failure while closing is not rethrown: it leaves the state Broken and returns false,
        /// so callers must read the return value or ConnectionState to notice it.
        /// </summary>
        internal bool Disconnect()
        {
            try
            {
                this.Connection.Close();
                _environmentConnectionState = EnvironmentSettingsHelper.ConnectionState.Closed;
                return true;
            }
            catch (System.Exception)
            {
                _environmentConnectionState = EnvironmentSettingsHelper.ConnectionState.Broken;
                return false;
            }
        }


        /// <summary>
        /// The order written below is the wire layout the host reads: field id, template id,
        /// environment id, field type id, default flag, name, description, value, creator, creation
        /// time. The field collection passes an empty environment id when the field belongs to a
        /// template rather than to an environment.
        /// </summary>
        internal bool AddField(EnvironmentTemplate parentTemplate, EnvironmentField newField, string environmentId)
        {
            ArchiveX archive = new ArchiveX();
            archive.AddString(newField.FieldId);
            archive.AddString(parentTemplate.TemplateId);
            archive.AddString(environmentId);
            archive.AddString(newField.FieldTypeId);
            archive.AddBool(newField.IsDefaultField);
            archive.AddString(newField.FieldName);
            archive.AddString(newField.FieldDescription);
            archive.AddString(newField.Value);
            archive.AddString(newField.CreatedBy);
            archive.AddDateTime(newField.CreateTime);
			object o = archive.Buffer;
			// The whole buffer is sent as a one-element argument array; the reply is cast to
			// byte[] and wrapped in a new ArchiveX so GetBool reads its first value as the success
			// flag. A reply that is not a byte array makes the cast throw.
			object returned = RemoteSessionCall(_cHostName, "AddField", new[] { o });
			archive = new ArchiveX((byte[])returned);
            return archive.GetBool();
        }

        /// <summary>
        /// The permission is sent by its enum member name through ToString, not by its numeric
        /// value, followed by the object id and user name; renaming an enum member changes what the
        /// host receives.
        /// </summary>
        internal bool IsAuthorised(EnvironmentSettingsHelper.ObjectPermissionTypes permissionType, string objectId, string currentUserName)
        {
            ArchiveX archive = new ArchiveX();
            archive.AddString(permissionType.ToString());
            archive.AddString(objectId);
            archive.AddString(currentUserName);
			object o = archive.Buffer;
			object returned = RemoteSessionCall(_cHostName, "IsAuthorised", new[] { o });
			archive = new ArchiveX((byte[])returned);
            return archive.GetBool();
        }

        /// <summary>
        /// Sends the same seven values, in the same order, as UpdateFieldType; the two differ only
        /// in the remote method name.
        /// </summary>
        internal bool AddFieldType(EnvironmentFieldType fieldType)
        {
            ArchiveX archive = new ArchiveX();
            archive.AddString(fieldType.FieldTypeId);
            archive.AddString(fieldType.PluginTypeId);
            archive.AddString(fieldType.FieldName);
            archive.AddString(fieldType.FieldType);
            archive.AddString(fieldType.FieldAssembly);
            archive.AddString(fieldType.FieldTypeDescription);
            archive.AddBool(fieldType.AddedByDefault);
			object o = archive.Buffer;
			object returned = RemoteSessionCall(_cHostName, "AddFieldType", new[] { o });
			archive = new ArchiveX((byte[])returned);
            return archive.GetBool();
        }

        /// <summary>
        /// Uses the same five-value layout as UpdatePluginType: id, friendly name, type name,
        /// description, assembly.
        /// </summary>
        internal bool AddPluginType(EnvironmentPluginType pluginType)
        {
            ArchiveX archive = new ArchiveX();
            archive.AddString(pluginType.PluginTypeId);
            archive.AddString(pluginType.FriendlyName);
            archive.AddString(pluginType.TypeName);
            archive.AddString(pluginType.PluginDescription);
            archive.AddString(pluginType.PluginAssembly);
			object o = archive.Buffer;
			object returned = RemoteSessionCall(_cHostName, "AddPluginType", new[] { o });
			archive = new ArchiveX((byte[])returned);
            return archive.GetBool();
        }

        /// <summary>
        /// The last two positions carry CreatedBy and CreateTime, where UpdateEnvironment puts
        /// ModifiedBy and ModifyTime in the same slots.
        /// </summary>
        internal bool AddEnvironment(EnvironmentTemplate parentTemplate, EnvironmentInstance environmentInstance)
        {
            ArchiveX archive = new ArchiveX();
            archive.AddString(environmentInstance.EnvironmentId);
            archive.AddString(parentTemplate.TemplateId);
            archive.AddString(environmentInstance.EnvironmentName);
            archive.AddString(environmentInstance.EnvironmentDescription);
            archive.AddBool(environmentInstance.IsDefaultEnvironment);
            archive.AddString(environmentInstance.CreatedBy);
            archive.AddDateTime(environmentInstance.CreateTime);
			object o = archive.Buffer;
			object returned = RemoteSessionCall(_cHostName, "AddEnvironment", new[] { o });
			archive = new ArchiveX((byte[])returned);
            return archive.GetBool();
        }

        /// <summary>
        /// Same layout as UpdateTemplate except for the creator and creation time in the last two
        /// positions.
        /// </summary>
        internal bool AddTemplate(EnvironmentTemplate newTemplate)
        {
            ArchiveX archive = new ArchiveX();
            archive.AddString(newTemplate.TemplateId);
            archive.AddString(newTemplate.TemplateName);
            archive.AddString(newTemplate.TemplateDescription);
            archive.AddBool(newTemplate.IsDefaultTemplate);
            archive.AddString(newTemplate.CreatedBy);
            archive.AddDateTime(newTemplate.CreateTime);
			object o = archive.Buffer;
			object returned = RemoteSessionCall(_cHostName, "AddTemplate", new[] { o });
			archive = new ArchiveX((byte[])returned);
            return archive.GetBool();
        }

        /// <summary>
        /// Returns the host's reply bytes for the caller to parse. Any exception, including a
        /// failed remote call, is swallowed and replaced by a buffer holding false followed by an
        /// Int32 zero, so callers see an unsuccessful, empty result rather than an error.
        /// </summary>
        internal byte[] GetEnvironmentData(string currentUserName)
        {
            ArchiveX archive = new ArchiveX();
            try
            {
                archive.AddString(currentUserName);
				object o = archive.Buffer;
				object returned = RemoteSessionCall(_cHostName, "GetEnvironmentData", new[] { o });
				return (byte[])returned;
            }
            catch
            {
                // The user name has already been written to this archive, so without Reset the
                // fallback buffer would start with that string instead of the false flag.
                archive.Reset();
                archive.AddBool(false);
                archive.AddInt32(0);
                return archive.Buffer;
            }
        }

        /// <summary>
        /// Same fallback shape as GetEnvironmentData; the request carries the instance id and then
        /// the field type id.
        /// </summary>
        internal byte[] GetEnvironmentFields(string instanceId, string fieldTypeId)
        {
            ArchiveX archive = new ArchiveX();
            try
            {
                archive.AddString(instanceId);
                archive.AddString(fieldTypeId);
				object o = archive.Buffer;
				object returned = RemoteSessionCall(_cHostName, "GetEnvironmentFields", new[] { o });

				return (byte[])returned;
            }
            catch
            {
                archive.Reset();
                archive.AddBool(false);
                archive.AddInt32(0);
                return archive.Buffer;
            }
        }

        /// <summary>
        /// Template-level counterpart of GetEnvironmentFields, keyed by the template id, with the
        /// same fallback buffer.
        /// </summary>
        internal byte[] GetTemplateFields(string templateId, string fieldTypeId)
        {
            ArchiveX archive = new ArchiveX();
            try
            {
                archive.AddString(templateId);
                archive.AddString(fieldTypeId);
				object o = archive.Buffer;
				object returned = RemoteSessionCall(_cHostName, "GetTemplateFields", new[] { o });
				return (byte[])returned;
            }
            catch
            {
                archive.Reset();
                archive.AddBool(false);
                archive.AddInt32(0);
                return archive.Buffer;
            }
        }


		/// <summary>
		/// The remote call takes no request archive, so null is passed as the arguments; the
		/// archive is only used to build the fallback reply.
		/// </summary>
		internal byte[] GetEnvironmentFieldTypes()
		{
			ArchiveX archive = new ArchiveX();
			try
			{
				return (byte[])RemoteSessionCall(_cHostName, "GetEnvironmentFieldTypes", null);
			}
			catch
			{
				archive.Reset();
				archive.AddBool(false);
				archive.AddInt32(0);
				return archive.Buffer;
			}
		}

		/// <summary>
		/// Same pattern as GetEnvironmentFieldTypes: no request arguments, and the false-and-zero
		/// buffer on any failure.
		/// </summary>
		internal byte[] GetEnvironmentPluginTypes()
		{
			ArchiveX archive = new ArchiveX();
			try
			{
				return (byte[])RemoteSessionCall(_cHostName, "GetEnvironmentPluginTypes", null);
			}
			catch
			{
				archive.Reset();
				archive.AddBool(false);
				archive.AddInt32(0);
				return archive.Buffer;
			}
		}

		/// <summary>
		/// Removal requests carry only the object's id; the reply's first Boolean reports success.
		/// </summary>
		internal bool RemoveFieldType(EnvironmentFieldType fieldType)
        {
            ArchiveX archive = new ArchiveX();
            archive.AddString(fieldType.FieldTypeId);
			object o = archive.Buffer;
			object returned = RemoteSessionCall(_cHostName, "RemoveFieldType", new[] { o });
			archive = new ArchiveX((byte[])returned);
            return archive.GetBool();
        }

        internal bool RemovePluginType(EnvironmentPluginType pluginType)
        {
            ArchiveX archive = new ArchiveX();
            archive.AddString(pluginType.PluginTypeId);
			object o = archive.Buffer;
			object returned = RemoteSessionCall(_cHostName, "RemovePluginType", new[] { o });
			archive = new ArchiveX((byte[])returned);
            return archive.GetBool();
        }

        /// <summary>
        /// The field collection removes the field from its local list first and calls this only
        /// when the server is Online, so the local list can change even when this call is skipped
        /// or fails.
        /// </summary>
        internal bool RemoveField(EnvironmentField field)
        {
            ArchiveX archive = new ArchiveX();
            archive.AddString(field.FieldId);
			object o = archive.Buffer;
			object returned = RemoteSessionCall(_cHostName, "RemoveField", new[] { o });
			archive = new ArchiveX((byte[])returned);
            return archive.GetBool();
        }

        internal bool RemoveEnvironment(EnvironmentInstance environment)
        {
            ArchiveX archive = new ArchiveX();
            archive.AddString(environment.EnvironmentId);
			object o = archive.Buffer;
			object returned = RemoteSessionCall(_cHostName, "RemoveEnvironment", new[] { o });
			archive = new ArchiveX((byte[])returned);
            return archive.GetBool();
        }

        internal bool RemoveTemplate(EnvironmentTemplate template)
        {
            ArchiveX archive = new ArchiveX();
            archive.AddString(template.TemplateId);
			object o = archive.Buffer;
			object returned = RemoteSessionCall(_cHostName, "RemoveTemplate", new[] { o });
			archive = new ArchiveX((byte[])returned);
            return archive.GetBool();
        }

        /// <summary>
        /// The environment id slot holds the owning instance's id, or an empty string for a
        /// template-level field, so every request keeps the same layout. FieldTemplate must be
        /// non-null, and ModifiedBy and ModifyTime are sent, so the caller sets them before this
        /// call.
        /// </summary>
        internal bool MarkFieldAsDefault(EnvironmentField field)
        {
            ArchiveX archive = new ArchiveX();
            archive.AddString(field.FieldId);
            if (field.FieldInstance != null)
                archive.AddString(field.FieldInstance.EnvironmentId);
            else
                archive.AddString(string.Empty);
            archive.AddString(field.FieldTemplate.TemplateId);
            archive.AddString(field.FieldTypeId);
            archive.AddString(field.ModifiedBy);
            archive.AddDateTime(field.ModifyTime);
			object o = archive.Buffer;
			object returned = RemoteSessionCall(_cHostName, "MarkFieldAsDefault", new[] { o });
			archive = new ArchiveX((byte[])returned);
            return archive.GetBool();
        }

        internal bool UpdatePluginType(EnvironmentPluginType pluginType)
        {
            ArchiveX archive = new ArchiveX();
            archive.AddString(pluginType.PluginTypeId);
            archive.AddString(pluginType.FriendlyName);
            archive.AddString(pluginType.TypeName);
            archive.AddString(pluginType.PluginDescription);
            archive.AddString(pluginType.PluginAssembly);
			object o = archive.Buffer;
			object returned = RemoteSessionCall(_cHostName, "UpdatePluginType", new[] { o });
			archive = new ArchiveX((byte[])returned);
            return archive.GetBool();
        }

        /// <summary>
        /// EnvironmentFieldType.SaveUpdate calls this after its duplicate-name check, and only when
        /// the manager is Online.
        /// </summary>
        internal bool UpdateFieldType(EnvironmentFieldType fieldType)
        {
            ArchiveX archive = new ArchiveX();
            archive.AddString(fieldType.FieldTypeId);
            archive.AddString(fieldType.PluginTypeId);
            archive.AddString(fieldType.FieldName);
            archive.AddString(fieldType.FieldType);
            archive.AddString(fieldType.FieldAssembly);
            archive.AddString(fieldType.FieldTypeDescription);
            archive.AddBool(fieldType.AddedByDefault);
			object o = archive.Buffer;
			object returned = RemoteSessionCall(_cHostName, "UpdateFieldType", new[] { o });
			archive = new ArchiveX((byte[])returned);
            return archive.GetBool();
        }

        /// <summary>
        /// Same layout as AddField except that the last two positions carry ModifiedBy and
        /// ModifyTime instead of CreatedBy and CreateTime.
        /// </summary>
        internal bool UpdateField(EnvironmentTemplate parentTemplate, EnvironmentField newField, string environmentId)
        {
            ArchiveX archive = new ArchiveX();
            archive.AddString(newField.FieldId);
            archive.AddString(parentTemplate.TemplateId);
            archive.AddString(environmentId);
            archive.AddString(newField.FieldTypeId);
            archive.AddBool(newField.IsDefaultField);
            archive.AddString(newField.FieldName);
            archive.AddString(newField.FieldDescription);
            archive.AddString(newField.Value);
            archive.AddString(newField.ModifiedBy);
            archive.AddDateTime(newField.ModifyTime);
			object o = archive.Buffer;
			object returned = RemoteSessionCall(_cHostName, "UpdateField", new[] { o });
			archive = new ArchiveX((byte[])returned);
            return archive.GetBool();
        }

        /// <summary>
        /// Mirrors AddEnvironment, with modifier and modify time in place of creator and creation
        /// time.
        /// </summary>
        internal bool UpdateEnvironment(EnvironmentTemplate parentTemplate, EnvironmentInstance environment)
        {
            ArchiveX archive = new ArchiveX();
            archive.AddString(environment.EnvironmentId);
            archive.AddString(parentTemplate.TemplateId);
            archive.AddString(environment.EnvironmentName);
            archive.AddString(environment.EnvironmentDescription);
            archive.AddBool(environment.IsDefaultEnvironment);
            archive.AddString(environment.ModifiedBy);
            archive.AddDateTime(environment.ModifyTime);
			object o = archive.Buffer;
			object returned = RemoteSessionCall(_cHostName, "UpdateEnvironment", new[] { o });
			archive = new ArchiveX((byte[])returned);
            return archive.GetBool();
        }

        /// <summary>
        /// Mirrors AddTemplate, with modifier and modify time in place of creator and creation
        /// time.
        /// </summary>
        internal bool UpdateTemplate(EnvironmentTemplate template)
        {
            ArchiveX archive = new ArchiveX();
            archive.AddString(template.TemplateId);
            archive.AddString(template.TemplateName);
            archive.AddString(template.TemplateDescription);
            archive.AddBool(template.IsDefaultTemplate);
            archive.AddString(template.ModifiedBy);
            archive.AddDateTime(template.ModifyTime);
			object o = archive.Buffer;
			object returned = RemoteSessionCall(_cHostName, "UpdateTemplate", new[] { o });
			archive = new ArchiveX((byte[])returned);
            return archive.GetBool();
        }

		/// <summary>
		/// Unlike the other calls, this sends the name as a plain string argument with no archive
		/// and casts the reply straight to string. A null or empty name throws
		/// ArgumentNullException before the host is contacted, and remote failures are not caught.
		/// </summary>
		internal string GetDefaultEnvironmentFieldByName(string fieldName)
		{
			if (string.IsNullOrEmpty(fieldName))
				throw new System.ArgumentNullException("fieldName");
			object returned = RemoteSessionCall(_cHostName, "GetDefaultEnvironmentFieldByName", new object[] { fieldName });
			return (string)returned;
		}

        #endregion

        #region IDisposable Members

        /// <summary>
        /// Closes the connection to the server and disposes of related resources.
        /// </summary>
        public void Dispose()
        {
            // Closes the connection only if it is open, then disposes it and sets it to null, so
            // IsConnected returns false afterwards; the connection string is cleared as well.
            if (this.Connection != null)
            {
                if (this.Connection.IsConnected)
                    this.Connection.Close();

                this.Connection.Dispose();
            }
            Connection = null;
            _connectionString = string.Empty;
        }

        #endregion
    }
}
