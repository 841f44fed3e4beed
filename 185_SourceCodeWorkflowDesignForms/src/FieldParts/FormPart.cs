using System;
using System.Text;
using System.Web;
using SourceCode.Workflow.Authoring;
using SourceCode.Framework;
using SourceCode.Workflow.Functions.Design;
using SourceCode.Workflow.Design.Forms.Utilities;

namespace SourceCode.Workflow.Design.Forms.FieldParts
{
    /// <summary>
    /// 
    /// </summary>
    public sealed class FormPart : FieldPartBase
    {
        /// <summary>
        /// 
        /// </summary>
        public static string K2FieldResolverGUID = "106C5886-18B1-4c09-BEB3-6F7342669D18";

        /// <summary>
        /// 
        /// </summary>
        /// <param name="formsServerField"></param>
        /// <param name="formName"></param>
        /// <param name="formId"></param>
        public FormPart(ArtifactLibraryFieldPart formsServerField, string formName, Guid formId)
            : base(formName, formName, formId)
        {
            _formParameters = new PersistableObjectDictionary<K2Field>();
            _formsServerField = new K2Field(new K2FieldPart[] { formsServerField });
        }

        /// <summary>
        /// Creates an instance of the field part
        /// </summary>
        /// <param name="formsServerField">The forms server to be used during runtime.</param>
        /// <param name="formName">The name of the form.</param>
        /// <param name="displayName">A user friendly display name for the form.</param>
        /// <param name="formId">The form id.</param>
        public FormPart(ArtifactLibraryFieldPart formsServerField, string formName, string displayName, Guid formId)
            : base(formName, displayName, formId)
        {
            _formParameters = new PersistableObjectDictionary<K2Field>();
            _formsServerField = new K2Field(new K2FieldPart[] { formsServerField });
        }

        /// <summary>
        /// Creates an instance of the field part
        /// </summary>
        /// <param name="formsServerField">The forms server to be used during runtime.</param>
        /// <param name="formName">The name of the form.</param>
        /// <param name="displayName">A user friendly display name for the form.</param>
        /// <param name="formId">The form id.</param>
        /// <param name="treePath">A list of tree paths in case the item is a table.</param>
        public FormPart(ArtifactLibraryFieldPart formsServerField, string formName, string displayName, Guid formId, string[] treePath)
            : this(formsServerField, formName, displayName, formId)
        {
            TreePath = treePath;
        }

        /// <summary>
        /// 
        /// </summary>
        public FormPart()
        {
        }

        #region Properties

        K2Field _formsServerField;

        /// <summary>
        /// 
        /// </summary>
        public K2Field FormsServerField
        {
            get { return _formsServerField; }
            set { OnNotifyPropertyChanged("FormsServerField", ref _formsServerField, value); }
        }

        K2Field _runtimeUrl;

        /// <summary>
        /// 
        /// </summary>
        public K2Field RuntimeUrl
        {
            get { return _runtimeUrl; }
            set { OnNotifyPropertyChanged("RuntimeUrl", ref _runtimeUrl, value); }
        }

        private PersistableObjectDictionary<K2Field> _formParameters = new PersistableObjectDictionary<K2Field>();
        /// <summary>
        /// 
        /// </summary>
        public PersistableObjectDictionary<K2Field> FormParameters
        {
            get { return _formParameters ?? (_formParameters = new PersistableObjectDictionary<K2Field>()); }
            set { OnNotifyPropertyChanged("FormParameters", ref _formParameters, value); }
        }

        String _stateName;
        /// <summary>
        /// 
        /// </summary>
        public string StateName
        {
            get { return _stateName; }
            set { OnNotifyPropertyChanged("StateName", ref _stateName, value); }
        }

        #endregion

        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        public override string OnGetGetRuntimeData()
        {
            using (K2Field runtimeData = new K2Field())
            {
                //Add runtime url
                if (_runtimeUrl != null)
                    runtimeData.Parts.Add(_runtimeUrl);

                StringBuilder baseUrl = new StringBuilder();
                if (!runtimeData.DesignTimeValue.EndsWith("/"))
                    baseUrl.Append("/");

                baseUrl.Append("Form/");
                // The form name goes through VanityEncode rather than UrlEncode because it forms a
                // path segment; the state and parameter keys are query values and use UrlEncode.
                baseUrl.Append(UrlHelper.VanityEncode(Name));
                baseUrl.Append("/?_State=");
                baseUrl.Append(HttpUtility.UrlEncode(StateName));
                runtimeData.Parts.Add(baseUrl.ToString());

                // Parameters with no parts are skipped, so they leave no empty "&key=" in the
                // address.
                foreach (string key in FormParameters.Keys)
                {
                    if (FormParameters[key].Parts.Count > 0)
                    {
                        runtimeData.Parts.Add(string.Format("&{0}=", HttpUtility.UrlEncode(key)));
                        foreach (K2FieldPart ff in FormParameters[key].Parts)
                        {
                            // Serial number parts are added as they are; every other part is
                            // wrapped in a URL Encode function so its runtime value is escaped
                            // inside the query string.
                            if (ff is SerialNoFieldPart)
                                runtimeData.Parts.Add(ff);
                            else
                                runtimeData.Parts.Add(CreateFunctionFieldPart(ff));
                        }
                    }
                }

                return runtimeData.OnGetGetRuntimeData();
            }
        }

        /// <summary>
        /// 
        /// </summary>
        public string[] TreePath { get; set; }

        /// <summary>
        /// Gets or set the resolver id to be used.
        /// </summary>
        protected override string ResolverId
        {
            get { return K2FieldResolverGUID; }
        }
        /// <summary>
        /// Clones the source field part
        /// </summary>
        /// <typeparam name="T">The form part type</typeparam>
        /// <returns>The cloned form part</returns>
        public override T Clone<T>()
        {
            FormPart copy = base.Clone<FormPart>();
            copy.StateName = _stateName;
            // The parameter dictionary is copied with cloned fields, so the clone's parameters
            // can be edited independently of the original's.
            copy.FormParameters = new PersistableObjectDictionary<K2Field>();
            foreach (string key in FormParameters.Keys)
                copy.FormParameters.Add(key, FormParameters[key].Clone<K2Field>());
            if (_formsServerField != null)
                copy.FormsServerField = _formsServerField.Clone<K2Field>();
            if (_runtimeUrl != null)
                copy.RuntimeUrl = _runtimeUrl.Clone<K2Field>();
            // The tree path array is shared by reference.
            copy.TreePath = TreePath;
            return copy as T;

        }

        protected override void OnLoad(ISerializationInfo serializationInfo)
        {
            base.OnLoad(serializationInfo);
            if (serializationInfo.HasProperty("FormsServerField"))
                FormsServerField = serializationInfo.GetPropertyAsPersistableObject("FormsServerField") as K2Field;
            if (serializationInfo.HasProperty("RuntimeUrl"))
                RuntimeUrl = serializationInfo.GetPropertyAsPersistableObject("RuntimeUrl") as K2Field;
            if (serializationInfo.HasProperty("StateName"))
                StateName = serializationInfo.GetPropertyAsString("StateName");
            if (serializationInfo.HasProperty("FormParameters"))
                serializationInfo.GetListProperty("FormParameters", FormParameters);
        }

        protected override void OnSave(ISerializationInfo serializationInfo)
        {
            base.OnSave(serializationInfo);
            if (_formsServerField != null)
                serializationInfo.SetProperty("FormsServerField", FormsServerField);
            if (_runtimeUrl != null)
                serializationInfo.SetProperty("RuntimeUrl", RuntimeUrl);
            // An empty state name is not saved, so after loading StateName stays null and the
            // address ends with "_State=".
            if (!string.IsNullOrEmpty(_stateName))
                serializationInfo.SetProperty("StateName", StateName);
            // Empty parameter lists are not written; the FormParameters getter recreates an empty
            // dictionary when needed.
            if (_formParameters != null && _formParameters.Count > 0)
                serializationInfo.SetListProperty("FormParameters", FormParameters);
        }

        /// <summary>
        /// We make the user url encode any parameters manually. This is quite hard so we should just do it for them
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        FunctionFieldPart CreateFunctionFieldPart(K2FieldPart value)
        {
            // Wraps a clone of the value as the single required input of the text URLEncode
            // function, so the original part stays unchanged.
            FunctionFieldPart urlEncodeFF = new FunctionFieldPart();
            urlEncodeFF.Name = "URL Encode";
            urlEncodeFF.MethodDescription = "Encodes a URL string.";
            urlEncodeFF.ValueType = typeof(String);
            urlEncodeFF.ReturnType = typeof(String);
            FunctionInput inputParam = new FunctionInput();
            inputParam.Type = typeof(String);
            inputParam.Name = "URL";
            inputParam.Description = "A decoded URL string.";
            inputParam.Optional = false;
            inputParam.Value = new K2Field(new K2FieldPart[] { value.Clone<K2FieldPart>() });
            urlEncodeFF.Inputs.Add(inputParam);
            urlEncodeFF.MethodPath = "SourceCode.Workflow.Functions.TextManipulation,SourceCode.Workflow.Functions|URLEncode";

            return urlEncodeFF;
        }
    }
}
