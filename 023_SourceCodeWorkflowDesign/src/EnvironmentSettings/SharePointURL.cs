/*
 * Holds a site address and optional credentials for an environment setting, shaped like the
 * records-center field but with its own display label. SiteRegistration is filled from the base
 * Value on initialisation and returned as the value by CreateValueFromCustomProperties. The user
 * name and password are kept alongside it but are not part of that value. Validation keeps the
 * base result unless the address contains a forbidden character.
 */
using System;
using SourceCode.EnvironmentSettings.Client;
using System.Runtime.Serialization;
using SourceCode.Workflow.Design.EnvironmentSettings.Resources;

namespace SourceCode.Workflow.Design.EnvironmentSettings
{
    [Serializable()]
    public sealed class SharePointURL : EnvironmentField
    {
        private const string _cInvalidChars = @"\*""<>|";

        /// <summary>
        /// With these empty defaults, the getters return an empty string rather than null on a
        /// fresh instance.
        /// </summary>
        public SharePointURL()
        {
            this._siteRegistration = string.Empty;
            this._userNameCredential = string.Empty;
            this._userPasswordCredential = string.Empty;
        }

        private SharePointURL(SerializationInfo si, StreamingContext context)
            : base(si, context)
        {
        }

        [FieldDisplayable("SiteRegistration", "SourceCode.Workflow.Design.EnvironmentSettings.Resources.Resource", "labelSiteURL", typeof(SharePointURL))]
        public String SiteRegistration
        {
            get { return this._siteRegistration; }
            set { this._siteRegistration = value; }
        }

        public String UserNameCredential
        {
            get { return this._userNameCredential; }
            set { this._userNameCredential = value; }
        }

        public String UserPasswordCredential
        {
            get { return this._userPasswordCredential; }
            set { this._userPasswordCredential = value; }
        }

        public override string CreateValueFromCustomProperties()
        {
            return this.SiteRegistration;
        }

        protected override void InitializeCustomProperties()
        {
            base.InitializeCustomProperties();

            this._siteRegistration = this.Value;
        }

        public override FieldValidationResult OnValidate()
        {
            FieldValidationResult result = base.OnValidate();
            // A null or empty address is accepted by this override and gets the base result.
            if (!String.IsNullOrEmpty(this.SiteRegistration))
            {
                if (this.SiteRegistration.IndexOfAny(_cInvalidChars.ToCharArray()) >= 0)
                {
                    result = new FieldValidationResult(Resource.errorValidSiteURL, "SiteRegistration");
                    return result;
                }
            }

            return result;
        }

        protected override void Dispose(bool disposing)
        {
            // The strings are cleared before the base dispose runs.
            this._siteRegistration = null;
            this._userNameCredential = null;
            this._userPasswordCredential = null;
            base.Dispose(disposing);
        }

        private String _siteRegistration;
        private String _userNameCredential;
        private String _userPasswordCredential;
    }
}
