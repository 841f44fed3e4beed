/*
 * Holds a server name for an environment setting. The name is copied from the base Value on
 * initialisation and returned unchanged as the new value. Validation starts from the base result
 * and replaces it with a ServerName error when the name holds any character from a fixed forbidden
 * set.
 */
using System;
using SourceCode.EnvironmentSettings.Client;
using System.Runtime.Serialization;
using SourceCode.Workflow.Design.EnvironmentSettings.Resources;

namespace SourceCode.Workflow.Design.EnvironmentSettings
{
    [Serializable()]
    public sealed class SMTPField : EnvironmentField
    {
        /// <summary>
        /// Each of these characters is forbidden anywhere in the server name; for example,
        /// "mail:25" is rejected because of the colon.
        /// </summary>
        private const string _cInvalidChars = @"\/:*?""<>|";

        public SMTPField()
        {
        }

        private SMTPField(SerializationInfo si, StreamingContext context)
            : base(si, context)
        {
        }

        [FieldDisplayable("ServerName", "SourceCode.Workflow.Design.EnvironmentSettings.Resources.Resource", "labelServerName", typeof(SMTPField))]
        public String ServerName
        {
            get { return this._serverName; }
            set { this._serverName = value; }
        }

        public override string CreateValueFromCustomProperties()
        {
            return this._serverName;
        }

        protected override void InitializeCustomProperties()
        {
            base.InitializeCustomProperties();

            this._serverName = this.Value;
        }

        public override FieldValidationResult OnValidate()
        {
            FieldValidationResult result = base.OnValidate();

            // A null or empty name skips the character check, so the base result is returned
            // unchanged.
            if (!String.IsNullOrEmpty(this.ServerName))
            {
                if (this.ServerName.IndexOfAny(_cInvalidChars.ToCharArray()) >= 0)
                {
                    result = new FieldValidationResult(Resource.errorValidServerName, "ServerName");
                    return result;
                }
            }

            return result;
        }

        private String _serverName;
    }
}
