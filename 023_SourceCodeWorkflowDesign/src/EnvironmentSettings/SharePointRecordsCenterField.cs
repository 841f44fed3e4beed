/*
 * Holds a records-center site address, plus a user name and password, for an environment setting.
 * Only SiteRegistration takes part in the value round trip: it is copied from the base Value on
 * initialisation and is the whole value built by CreateValueFromCustomProperties. The two
 * credential properties are plain holders beside it. Validation keeps the base result unless the
 * address contains a forbidden character.
 */
using System;
using SourceCode.EnvironmentSettings.Client;
using System.Runtime.Serialization;
using SourceCode.Workflow.Design.EnvironmentSettings.Resources;

namespace SourceCode.Workflow.Design.EnvironmentSettings
{
    [Serializable()]
    public sealed class SharePointRecordsCenterField : EnvironmentField
    {
        private const string _cInvalidChars = @"\*""<>|";

        /// <summary>
        /// All three strings start empty rather than null for an instance built directly.
        /// </summary>
        public SharePointRecordsCenterField()
        {
            this._siteRegistration = string.Empty;
            this._userNameCredential = string.Empty;
            this._userPasswordCredential = string.Empty;
        }

        /// <summary>
        /// This serialization constructor hands restoration to the base class and does not apply
        /// the empty-string defaults of the public constructor.
        /// </summary>
        private SharePointRecordsCenterField(SerializationInfo si, StreamingContext context)
            : base(si, context)
        {
        }

        [FieldDisplayable("SiteRegistration", "SourceCode.Workflow.Design.EnvironmentSettings.Resources.Resource", "labelRecordsCenterURL", typeof(SharePointRecordsCenterField))]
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
            // A null or empty address skips the character check and returns the base result
            // unchanged.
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
            // All three strings are cleared before the base dispose, regardless of disposing.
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
