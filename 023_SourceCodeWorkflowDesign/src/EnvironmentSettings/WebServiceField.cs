/*
 * Holds a web service address for an environment setting: InitializeCustomProperties copies the
 * base Value into WebServiceURL, and CreateValueFromCustomProperties returns it unchanged.
 * OnValidate keeps the base result unless the address contains a forbidden character, in which
 * case it reports the site-URL error message against WebServiceURL.
 */
using System;
using SourceCode.EnvironmentSettings.Client;
using System.Runtime.Serialization;
using SourceCode.Workflow.Design.EnvironmentSettings.Resources;

namespace SourceCode.Workflow.Design.EnvironmentSettings
{
    [Serializable()]
    public sealed class WebServiceField : EnvironmentField
    {
        private const string _cInvalidChars = @"\*""<>|";

        public WebServiceField()
        {
        }

        private WebServiceField(SerializationInfo si, StreamingContext context)
            : base(si, context)
        {
        }

        [FieldDisplayable("WebServiceURL", "SourceCode.Workflow.Design.EnvironmentSettings.Resources.Resource", "labelWebServiceURL", typeof(WebServiceField))]
        public String WebServiceURL
        {
            get { return this._webServiceURL; }
            set { this._webServiceURL = value; }
        }

        public override string CreateValueFromCustomProperties()
        {
            return this._webServiceURL;
        }

        protected override void InitializeCustomProperties()
        {
            base.InitializeCustomProperties();

            this._webServiceURL = this.Value;
        }

        public override FieldValidationResult OnValidate()
        {
            FieldValidationResult result = base.OnValidate();
            // A null or empty address returns the base result unchanged.
            if (!String.IsNullOrEmpty(this.WebServiceURL))
            {
                if (this.WebServiceURL.IndexOfAny(_cInvalidChars.ToCharArray()) >= 0)
                {
                    result = new FieldValidationResult(Resource.errorValidSiteURL, "WebServiceURL");
                    return result;
                }
            }

            return result;
        }

        protected override void Dispose(bool disposing)
        {
            // The address is cleared before the base dispose, whatever the value of disposing.
            this._webServiceURL = null;
            base.Dispose(disposing);
        }

        private String _webServiceURL;
    }
}
