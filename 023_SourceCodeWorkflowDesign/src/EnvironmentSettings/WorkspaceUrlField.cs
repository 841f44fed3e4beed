/*
 * Holds a workspace address for an environment setting, exposed as Url and returned as the value
 * by CreateValueFromCustomProperties. Initialisation copies the base Value only when it is
 * non-empty, so an empty or null Value leaves any address already set in place. Validation reports
 * the site-URL error against "Url" when a forbidden character appears.
 */
using System;
using SourceCode.EnvironmentSettings.Client;
using System.Runtime.Serialization;
using SourceCode.Workflow.Design.EnvironmentSettings.Resources;

namespace SourceCode.Workflow.Design.EnvironmentSettings
{
    [Serializable()]
    public sealed class WorkspaceUrlField : EnvironmentField
    {
        private const string InvalidChars = @"\*""<>|";

        private string _url;

        public WorkspaceUrlField()
        {
        }

        private WorkspaceUrlField(SerializationInfo si, StreamingContext context) : base(si, context)
        {
        }

        public override string CreateValueFromCustomProperties()
        {
            return this._url;
        }

        public override FieldValidationResult OnValidate()
        {
            var result = base.OnValidate();

            if (!string.IsNullOrEmpty(this._url))
            {
                if (this._url.IndexOfAny(InvalidChars.ToCharArray()) >= 0)
                {
                    // The error replaces the base result and is returned by the line below.
                    result = new FieldValidationResult(Resource.errorValidSiteURL, "Url");
                }
            }

            return result;
        }

        protected override void InitializeCustomProperties()
        {
            base.InitializeCustomProperties();

            if (!string.IsNullOrEmpty(this.Value))
            {
                this._url = this.Value;
            }
        }

        [FieldDisplayable("Url", "SourceCode.Workflow.Design.EnvironmentSettings.Resources.Resource", "labelWorkspaceUrl", typeof(WorkspaceUrlField))]
        public string Url
        {
            get { return this._url; }
            set { this._url = value; }
        }
    }
}
