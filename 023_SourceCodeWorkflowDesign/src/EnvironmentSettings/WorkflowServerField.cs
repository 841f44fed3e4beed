/*
 * Keeps a connection string for an environment setting and derives a host and port from it,
 * exposed through the read-only ServerName and ServerPort. The ConnectionString setter does all
 * the normalising and parsing, and InitializeCustomProperties goes through it when copying the
 * base Value, so loaded and edited values are handled alike. CreateValueFromCustomProperties
 * returns the stored string. OnValidate fails it on any forbidden character, or when
 * SCConnectionStringBuilder cannot parse it.
 */
using System;
using SourceCode.EnvironmentSettings.Client;
using SourceCode.Hosting.Client.BaseAPI;
using System.Runtime.Serialization;
using SourceCode.Workflow.Design.EnvironmentSettings.Resources;

namespace SourceCode.Workflow.Design.EnvironmentSettings
{
    [Serializable()]
    public sealed class WorkflowServerField : EnvironmentField
    {
        /// <summary>
        /// With ":" and "/" in this set, any connection string containing them fails validation at
        /// the character check.
        /// </summary>
        private const string _cInvalidChars = @"\/:*?""<>|";

        public WorkflowServerField()
        {
            this._hostName = string.Empty;
            this._hostPort = string.Empty;
        }

        private WorkflowServerField(SerializationInfo si, StreamingContext context)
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


        [FieldDisplayable("ConnectionString", "SourceCode.Workflow.Design.EnvironmentSettings.Resources.Resource", "lblEFConnectionString", typeof(WorkflowServerField), true)]
        public String ConnectionString
        {
            get { return this._connectionString; }
            // Null leaves everything as it was. Otherwise every space is removed, so " s 1 " is
            // stored as "s1", and the string is saved before parsing. If parsing throws, the error
            // is swallowed, the saved string stays, and host and port keep their previous values;
            // an empty string never reaches the parser.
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
                            // The port is converted to text for ServerPort.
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
            // A null or empty string passes with the base result.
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
                        // The builder exists here only so that a parse failure can be caught;
                        // nothing reads it.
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
            // Host, port and connection string are nulled before the base dispose.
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
