/*
 * Records a connection string for an environment setting, and the host and port parsed out of it
 * for the read-only ServerName and ServerPort. All writes, including the base Value copied in
 * InitializeCustomProperties, pass through the ConnectionString setter, so host and port follow
 * whichever string last parsed successfully. CreateValueFromCustomProperties returns the
 * normalised string. OnValidate rejects it when a forbidden character appears or when
 * SCConnectionStringBuilder throws on it.
 */
using System;
using SourceCode.EnvironmentSettings.Client;
using SourceCode.Hosting.Client.BaseAPI;
using System.Runtime.Serialization;
using SourceCode.Workflow.Design.EnvironmentSettings.Resources;

namespace SourceCode.Workflow.Design.EnvironmentSettings
{
    [Serializable()]
    public sealed class WorkflowServiceField : EnvironmentField
    {
        /// <summary>
        /// Colon and slash are in this set, so a connection string with either character is refused
        /// before parsing is tried.
        /// </summary>
        private const string _cInvalidChars = @"\/:*?""<>|";

        public WorkflowServiceField()
        {
            this._hostName = string.Empty;
            this._hostPort = string.Empty;
        }

        private WorkflowServiceField(SerializationInfo si, StreamingContext context)
            : base(si, context)
        {
        }

        public String ServerName
        {
            get { return this._hostName; }
        }

        public String ServerPort
        {
            get { return this._hostPort; }
        }

        [FieldDisplayable("ConnectionString", "SourceCode.Workflow.Design.EnvironmentSettings.Resources.Resource", "lblEFConnectionString", typeof(WorkflowServiceField), true)]
        public String ConnectionString
        {
            get { return this._connectionString; }
            // A null assignment is ignored. Other values lose every space, for example " p q "
            // becomes "pq", and are stored before parsing. A parser exception is swallowed,
            // keeping the new string but leaving host and port at their old values; an empty
            // string skips parsing and also leaves them unchanged.
            set
            {
                SCConnectionStringBuilder connBuilder = null;

                try
                {
                    if (value != null)
                    {
                        this._connectionString = value.Trim().Replace(" ", string.Empty);

                        if (!string.IsNullOrEmpty(this._connectionString))
                        {
                            connBuilder = new SCConnectionStringBuilder(this._connectionString);

                            this._hostName = connBuilder.Host;
                            // The port is kept as text for ServerPort.
                            this._hostPort = connBuilder.Port.ToString();
                        }
                    }
                }
                catch
                {
                    // Do nothing...
                }
                finally
                {
                    connBuilder = null;
                }
            }
        }

        public override string CreateValueFromCustomProperties()
        {
            return this._connectionString;
        }

        protected override void InitializeCustomProperties()
        {
            base.InitializeCustomProperties();

            this.ConnectionString = this.Value;
        }

        public override FieldValidationResult OnValidate()
        {
            FieldValidationResult result = base.OnValidate();
            // A null or empty string is accepted and keeps the base result.
            if (!String.IsNullOrEmpty(this.ConnectionString))
            {
                if (this.ConnectionString.IndexOfAny(_cInvalidChars.ToCharArray()) >= 0)
                {
                    result = new FieldValidationResult(Resource.errorValidConnectionString, "ConnectionString");
                    return result;
                }
                else
                {
                    try
                    {
                        // The builder is built only to test parsing; the object is thrown away.
                        SCConnectionStringBuilder connBuilder = new SCConnectionStringBuilder(this._connectionString);
                    }
                    catch
                    {
                        result = new FieldValidationResult(Resource.errorValidConnectionString, "ConnectionString");
                        return result;
                    }
                }
            }

            return result;
        }

        protected override void Dispose(bool disposing)
        {
            // All three strings are cleared before the base dispose runs.
            this._hostName = null;
            this._hostPort = null;
            this._connectionString = null;
            base.Dispose(disposing);
        }

        private String _hostName;
        private String _hostPort;
        private String _connectionString;
    }
}
