/*
 * Builds SmartForms authoring pieces for SharePoint integration: a Navigate To URL action whose
 * base URL and target come from mappings and properties, lookups of the SmartForms runtime,
 * designer and web service URLs from the host server's environment settings, and the standard
 * string parameters that generated views and forms need. Each URL resolver opens its own
 * EnvironmentSettingsManager on _hostServerConnectionString and disposes it before returning.
 * GetSmartFormsRuntimeUrl first reads a field name from a general setting, then resolves that name
 * to a URL. The two parameter methods add a name only when it is missing, so calling them again on
 * the same view or form creates no duplicates.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using SourceCode.EnvironmentSettings.Client;
using SourceCode.Forms.Authoring;
using SourceCode.Forms.Authoring.Eventing;
using SourceCode.SmartObjects.Services.SharePoint.Integration.SFGeneration;
using SourceCode.Workflow.Design.EnvironmentSettings;
using SourceCode.Workflow.Plugins.Forms.Environment;
using Action = SourceCode.Forms.Authoring.Eventing.Action;
using app = SourceCode.SmartObjects.Services.SharePoint.Integration.Properties.Resources;

namespace SourceCode.SmartObjects.Services.SharePoint.Integration.Execution
{
    /// <summary>
    /// This class is used to provide dependency structures for the SharePoint Integration Service
    /// </summary>
    public partial class Execute
    {
        #region Class Level Methods

        /// <summary>
        /// Generates a string based on the NavigateUrlOpenIn used, just for API & XML compatibility reasons
        /// This is used in two locations - the SharePointHelper, and the NavigateToUrlActionWithParameter method to serialize
        /// a "Source" string that the processor will use to evaluate an open in expression
        /// </summary>
        /// <param name="navigateUrlOpenIn">The NavigateUrlOpenIn that we are using to generate the string for</param>
        /// <param name="expressionGuid">The expression GUID that is being used, if any</param>
        /// <returns>XML formatted serializable string</returns>
        internal static string GetNavigateUrlOpenInValue(NavigateUrlOpenIn navigateUrlOpenIn, string expressionGuid = "")
        {
            // Starts empty but every switch branch overwrites it, so the method never returns an
            // empty string.
            string returnString = string.Empty;

            // Current and the default branch both give "_self", so any unlisted value opens in the
            // current window. Only Expression returns serialized XML instead of a browser target
            // keyword.
            switch (navigateUrlOpenIn)
            {
                case NavigateUrlOpenIn.Current:
                    returnString = "_self";
                    break;
                case NavigateUrlOpenIn.Expression:
                    // For expressionGuid "abc" this yields <Source SourceID="abc"
                    // SourceType="Expression" />. With the default empty argument, the SourceID
                    // attribute is written as an empty string.
                    returnString = new XElement("Source", new XAttribute("SourceID", expressionGuid), new XAttribute("SourceType", "Expression")).ToString();
                    break;
                case NavigateUrlOpenIn.New:
                    returnString = "_blank";
                    break;
                case NavigateUrlOpenIn.Parent:
                    returnString = "_parent";
                    break;
                default:
                    returnString = "_self";
                    break;
            }

            return returnString;
        }

        /// <summary>
        /// Generates an action to call Navigate To URL with a parameter
        /// </summary>
        /// <param name="instanceID">The GUID for the instance</param>
        /// <param name="parameterName">The parameter name</param>
        /// <param name="navigateUrlParameterValueSourceType">Where the value comes from</param>
        /// <param name="navigateUrlOpenIn">Where to open it in</param>
        /// <param name="isRequired">Whether or not this is required</param>
        /// <param name="expressionGuid">The expression GUID if used, otherwise null</param>
        /// <returns>Action to navigate to URL</returns>
        private Action NavigateToUrlActionWithParameter(Guid instanceID, string parameterName, NavigateUrlParameterValueSourceType navigateUrlParameterValueSourceType, NavigateUrlOpenIn navigateUrlOpenIn, bool isRequired, string expressionGuid = "")
        {
            // Both objects are created before the try so that the finally block can reference
            // them.
            Action action = new Action();
            Mapping mapping = new Mapping();
            try
            {
                action.ActionType = ActionType.NavigateToUrl;
                // When the GUID is empty, InstanceGuid is left at whatever value the new Action
                // starts with.
                if (!instanceID.Equals(Guid.Empty))
                {
                    action.InstanceGuid = instanceID;
                }
                // The "Url" property names "BaseURL", which is the constructor parameter the
                // mapping below targets. The two strings must stay equal for the mapped value to
                // reach the URL.
                action.Properties.Add("Location", "Form");
                action.Properties.Add("Url", "BaseURL");
                // For Expression, Target holds the XML Source element that points at
                // expressionGuid rather than a fixed keyword such as "_blank".
                action.Properties.Add("Target", GetNavigateUrlOpenInValue(navigateUrlOpenIn, expressionGuid));

                // This method is used for SharePoint Item and Document List navigation
                // open item form dynamic URL
                mapping.SourceID = "Sources";
                // Maps a form-level source into the BaseURL constructor parameter, so the URL is
                // resolved from the form at run time.
                mapping.SourceType = MappingSourceType.Form;
                mapping.TargetID = "BaseURL";
                mapping.TargetType = MappingTargetType.ConstructorParameter;
                mapping.IsRequired = isRequired;
                // Built by string concatenation, and the enum's ToString supplies its member name.
                // For example, parameterName "ItemUrl" gives <Source SourceID="ItemUrl"
                // SourceType="..."/> with that member name as SourceType.
                mapping.SourceValue = "<Source SourceID=\"" + parameterName + "\" SourceType=\"" + navigateUrlParameterValueSourceType.ToString() + "\" />";
                action.Parameters.Add(mapping);

                // window features if we need to use the dialogs
                if (navigateUrlOpenIn.Equals(NavigateUrlOpenIn.Expression))
                {
                    // Only the Expression case adds these three dialog feature parameters:
                    // resizable, center and status. Each one targets a constructor parameter and
                    // carries the literal value "yes".
                    action.Parameters.Add(CreateMapping(Guid.Empty, "Sources", MappingSourceType.Form, Guid.Empty, string.Empty, Guid.Empty, "BrowserNavigateDialogResizable", MappingTargetType.ConstructorParameter, Guid.Empty, string.Empty, false, "<Source SourceType=\"Value\">yes</Source>", string.Empty));
                    action.Parameters.Add(CreateMapping(Guid.Empty, "Sources", MappingSourceType.Form, Guid.Empty, string.Empty, Guid.Empty, "BrowserNavigateDialogCenter", MappingTargetType.ConstructorParameter, Guid.Empty, string.Empty, false, "<Source SourceType=\"Value\">yes</Source>", string.Empty));
                    action.Parameters.Add(CreateMapping(Guid.Empty, "Sources", MappingSourceType.Form, Guid.Empty, string.Empty, Guid.Empty, "BrowserNavigateDialogStatus", MappingTargetType.ConstructorParameter, Guid.Empty, string.Empty, false, "<Source SourceType=\"Value\">yes</Source>", string.Empty));
                }
                // The reference is captured for return before the finally block runs, so clearing
                // the locals there does not affect what the caller receives.
                return action;
            }
            finally
            {
                action = null;
                mapping = null;
            }
        }

        /// <summary>
        /// Gets the SmartForms Runtime Environment Field Name - This points to the SmartForms Runtime Web Site URL
        /// </summary>
        /// <returns>The SmartForms Runtime Web Site URL </returns>
        private string GetSmartFormsRuntimeFieldName(string siteUrl)
        {
            // Stays empty when no setting is found, and ResolveSmartFormsRuntimeUrl then throws
            // for an empty name.
            string fieldName = string.Empty;

            // The setting is looked up by urlMgr.InstanceSiteUrl rather than by the raw siteUrl
            // argument.
            var urlMgr = new SiteUrlManager(siteUrl);
            // Looks up the general setting keyed "SmartFormsRuntimeFieldName", passing an empty
            // string as the second argument.
            var setting = GetGeneralSetting(urlMgr.InstanceSiteUrl, string.Empty, "SmartFormsRuntimeFieldName");
            if (setting != null)
            {
                fieldName = setting.Value;
            }

            return fieldName;
        }

        /// <summary>
        /// Gets the SmartForms Runtime Web Site URL
        /// </summary>
        /// <returns>The SmartForms Runtime Web Site URL </returns>
        private string GetSmartFormsRuntimeUrl(string siteUrl)
        {
            // Two steps: the site's setting gives the environment field name, and that name is
            // resolved against the host server's environment fields.
            string fieldName = GetSmartFormsRuntimeFieldName(siteUrl);

            return ResolveSmartFormsRuntimeUrl(fieldName);
        }

        /// <summary>
        /// Gets the SmartForms Runtime Web Site URL
        /// </summary>
        /// <returns>The SmartForms Runtime Web Site URL </returns>
        private string ResolveSmartFormsRuntimeUrl(string fieldName)
        {
            // A null or empty name fails fast with the resource message formatted with the runtime
            // URL label, before any server connection is made.
            if (string.IsNullOrEmpty(fieldName))
            {
                throw new Exception(string.Format(app.error_sfEnvFieldNameNotFoundExRunRegistrationWiz, app.label_SmartFormsRuntimeURL));
            }

            // A fresh manager is used per call and the using block disposes it on every exit path,
            // including the early returns.
            using (EnvironmentSettingsManager manager = new EnvironmentSettingsManager(false, false))
            {
                manager.ConnectionString = _hostServerConnectionString;
                manager.ConnectToServer();
                // The default environment is tried first, and a whitespace-only value counts as
                // not found, so the scan below runs.
                string url = manager.GetDefaultEnvironmentFieldByName(fieldName);
                if (!string.IsNullOrWhiteSpace(url))
                {
                    return url;
                }

                // The fallback initializes the manager and scans only FormsRuntimeUrlField
                // entries, matching names case-insensitively. The first match is returned even if
                // its value is empty.
                manager.InitializeSettingsManager(true);
                foreach (FormsRuntimeUrlField field in manager.CurrentEnvironment.EnvironmentFields.OfType<FormsRuntimeUrlField>())
                {
                    if (string.Equals(field.FieldName, fieldName, StringComparison.OrdinalIgnoreCase))
                    {
                        return field.Value;
                    }
                }
            }

            // Reached when neither the default field nor the scan finds the name. Callers get an
            // empty string, not an exception.
            return string.Empty;
        }

        /// <summary>
        /// Counterpart of ResolveSmartFormsRuntimeUrl for the designer URL. It uses the same order
        /// (validate, default field, then scan), but its error message uses the designer label and
        /// it scans FormsDesignerUrlField entries.
        /// </summary>
        private string ResolveSmartFormsDesignerUrl(string fieldName)
        {
            if (string.IsNullOrEmpty(fieldName))
                throw new Exception(string.Format(app.error_sfEnvFieldNameNotFoundExRunRegistrationWiz, app.label_SmartFormsDesignerURL));
            using (EnvironmentSettingsManager manager = new EnvironmentSettingsManager(false, false))
            {
                manager.ConnectionString = _hostServerConnectionString;
                manager.ConnectToServer();
                string url = manager.GetDefaultEnvironmentFieldByName(fieldName);
                if (!string.IsNullOrWhiteSpace(url))
                    return url;

                manager.InitializeSettingsManager(true);
                foreach (FormsDesignerUrlField item in manager.CurrentEnvironment.EnvironmentFields.OfType<FormsDesignerUrlField>())
                {
                    if (string.Equals(item.FieldName, fieldName, StringComparison.OrdinalIgnoreCase))
                        return item.Value;
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Picks a web service URL from the environment's WebServiceField entries: SSL or plain as
        /// requested, otherwise the value of the field marked as default.
        /// </summary>
        private string ResolveWebServiceUrl(bool tryGetSSL)
        {
            string url = string.Empty;
            string urlSSL = string.Empty;
            string defaultValue = string.Empty;

            // Unlike the Forms resolvers, this one does not call ConnectToServer. It initializes
            // the manager and refreshes it, then reads CurrentEnvironment.
            using (var environmentManager = new EnvironmentSettingsManager(false, false))
            {
                environmentManager.ConnectionString = _hostServerConnectionString;
                environmentManager.InitializeSettingsManager(true);
                environmentManager.Refresh();
                foreach (WebServiceField item in environmentManager.CurrentEnvironment.EnvironmentFields.OfType<WebServiceField>())
                {
                    // Matching is by lowercase substring, so "Web Service URL SSL" fills urlSSL
                    // and "Web Service URL" fills url. If several fields match, a later one
                    // overwrites an earlier one.
                    if (item.FieldName.ToLower().Contains("web service url"))
                    {
                        if (item.FieldName.ToLower().Contains("ssl"))
                        {
                            urlSSL = item.Value;
                        }
                        else
                        {
                            url = item.Value;
                        }
                        // The default field's value is recorded whether or not it is the SSL
                        // variant, so defaultValue may equal url or urlSSL.
                        if (item.IsDefaultField)
                        {
                            defaultValue = item.Value;
                        }
                    }
                    // The loop stops early only once all three values are set. Otherwise it runs
                    // to the end, and later matching fields can still replace earlier values.
                    if (!string.IsNullOrEmpty(urlSSL) && !string.IsNullOrEmpty(url) && !string.IsNullOrEmpty(defaultValue))
                    {
                        break;
                    }
                }
            }
            // Falls back to defaultValue when the requested variant is empty. Example: tryGetSSL
            // true, no SSL field, and a default "Web Service URL" with value V returns V. With no
            // matching fields at all, it returns an empty string.
            if (tryGetSSL)
            {
                if (!string.IsNullOrEmpty(urlSSL))
                {
                    return urlSSL;
                }
            }
            else
            {
                if (!string.IsNullOrEmpty(url))
                {
                    return url;
                }
            }
            return defaultValue;
        }

        /// <summary>
        /// Adds the SharePoint context parameters a generated view expects. All are strings with an
        /// empty default, and the Contains check on each name keeps repeated calls free of
        /// duplicates.
        /// </summary>
        private void UpdateViewParameters(View view, ViewFormType formType)
        {
            if (!view.Parameters.Contains("RootWebUrl"))
            {
                view.Parameters.Add(new ViewParameter("RootWebUrl", ParameterDataType.String, string.Empty));
            }

            if (!view.Parameters.Contains("SubsiteRelativeUrl"))
            {
                view.Parameters.Add(new ViewParameter("SubsiteRelativeUrl", ParameterDataType.String, string.Empty));
            }

            if (!view.Parameters.Contains("IsDlg"))
            {
                view.Parameters.Add(new ViewParameter("IsDlg", ParameterDataType.String, string.Empty));
            }

            if (!view.Parameters.Contains("Source"))
            {
                view.Parameters.Add(new ViewParameter("Source", ParameterDataType.String, string.Empty));
            }

            if (!view.Parameters.Contains("List"))
            {
                view.Parameters.Add(new ViewParameter("List", ParameterDataType.String, string.Empty));
            }

            // ContentTypeId is added to Edit views only. Other form types get just the five common
            // parameters.
            if (formType == ViewFormType.Edit && !view.Parameters.Contains("ContentTypeId"))
            {
                view.Parameters.Add(new ViewParameter("ContentTypeId", ParameterDataType.String, string.Empty));
            }

        }

        /// <summary>
        /// Adds eight parameters that every form gets, two more for document libraries, then
        /// parameters that depend on the form type. Each add is guarded by a name check, so
        /// existing parameters are left unchanged.
        /// </summary>
        private void UpdateFormParameters(Form form, ViewFormType formType, bool isDocLib, bool isDefaultContentType)
        {
            if (!form.Parameters.Contains("RootWebUrl"))
            {
                form.Parameters.Add(new FormParameter("RootWebUrl", ParameterDataType.String, string.Empty));
            }

            if (!form.Parameters.Contains("SubsiteRelativeUrl"))
            {
                form.Parameters.Add(new FormParameter("SubsiteRelativeUrl", ParameterDataType.String, string.Empty));
            }

            if (!form.Parameters.Contains("Source"))
            {
                form.Parameters.Add(new FormParameter("Source", ParameterDataType.String, string.Empty));
            }

            if (!form.Parameters.Contains("IsDlg"))
            {
                form.Parameters.Add(new FormParameter("IsDlg", ParameterDataType.String, string.Empty));
            }

            if (!form.Parameters.Contains("List"))
            {
                form.Parameters.Add(new FormParameter("List", ParameterDataType.String, string.Empty));
            }

            if (!form.Parameters.Contains("FolderCTID"))
            {
                form.Parameters.Add(new FormParameter("FolderCTID", ParameterDataType.String, string.Empty));
            }

            if (!form.Parameters.Contains("mobile"))
            {
                form.Parameters.Add(new FormParameter("mobile", ParameterDataType.String, string.Empty));
            }

            if (!form.Parameters.Contains("View"))
            {
                form.Parameters.Add(new FormParameter("View", ParameterDataType.String, string.Empty));
            }

            // Mode and CheckInComment are added only when isDocLib is true, whatever the form
            // type.
            if (isDocLib && !form.Parameters.Contains("Mode"))
            {
                form.Parameters.Add(new FormParameter("Mode", ParameterDataType.String, string.Empty));
            }

            if (isDocLib && !form.Parameters.Contains("CheckInComment"))
            {
                form.Parameters.Add(new FormParameter("CheckInComment", ParameterDataType.String, string.Empty));
            }

            // Only New, Edit and Display add further parameters. Any other ViewFormType value
            // stops after the common set.
            switch (formType)
            {
                case ViewFormType.New:
                    if (!form.Parameters.Contains("RootFolder"))
                    {
                        form.Parameters.Add(new FormParameter("RootFolder", ParameterDataType.String, string.Empty));
                    }


                    if (!form.Parameters.Contains("InitialTabId"))
                    {
                        form.Parameters.Add(new FormParameter("InitialTabId", ParameterDataType.String, string.Empty));
                    }

                    if (!form.Parameters.Contains("VisibilityContext"))
                    {
                        form.Parameters.Add(new FormParameter("VisibilityContext", ParameterDataType.String, string.Empty));
                    }

                    // For New forms these two conditions are exclusive. The default content type
                    // gets Web, and any other content type gets ContentTypeId instead.
                    if (isDefaultContentType && !form.Parameters.Contains("Web"))
                    {
                        form.Parameters.Add(new FormParameter("Web", ParameterDataType.String, string.Empty));
                    }

                    if (!isDefaultContentType && !form.Parameters.Contains("ContentTypeId"))
                    {
                        form.Parameters.Add(new FormParameter("ContentTypeId", ParameterDataType.String, string.Empty));
                    }

                    break;
                // Edit forms get SerialNo, FormIsValid, ID and ContentTypeId in every case, then
                // RootFolder and Web depending on the flags.
                case ViewFormType.Edit:

                    if (!form.Parameters.Contains("SerialNo"))
                    {
                        form.Parameters.Add(new FormParameter("SerialNo", ParameterDataType.String, string.Empty));
                    }

                    if (!form.Parameters.Contains("FormIsValid"))
                    {
                        form.Parameters.Add(new FormParameter("FormIsValid", ParameterDataType.String, string.Empty));
                    }

                    if (!form.Parameters.Contains("ID"))
                    {
                        // ID is added through the Parameters.Add overload that takes a name, type
                        // and value, not through a FormParameter instance.
                        form.Parameters.Add("ID", ParameterDataType.String, string.Empty);
                    }

                    if (!form.Parameters.Contains("ContentTypeId"))
                    {
                        form.Parameters.Add(new FormParameter("ContentTypeId", ParameterDataType.String, string.Empty));
                    }

                    if (isDocLib && !form.Parameters.Contains("RootFolder"))
                    {
                        form.Parameters.Add(new FormParameter("RootFolder", ParameterDataType.String, string.Empty));
                    }

                    // Web is wanted when the list is a document library or the content type is
                    // default. When both are true, the Contains check below stops a second Web
                    // from being added.
                    if (isDocLib && !form.Parameters.Contains("Web"))
                    {
                        form.Parameters.Add(new FormParameter("Web", ParameterDataType.String, string.Empty));
                    }

                    if (isDefaultContentType && !form.Parameters.Contains("Web"))
                    {
                        form.Parameters.Add(new FormParameter("Web", ParameterDataType.String, string.Empty));
                    }

                    break;
                // Display forms get the same parameters as Edit except FormIsValid. Here Web
                // depends only on isDefaultContentType, not on isDocLib.
                case ViewFormType.Display:

                    if (!form.Parameters.Contains("SerialNo"))
                    {
                        form.Parameters.Add(new FormParameter("SerialNo", ParameterDataType.String, string.Empty));
                    }

                    if (!form.Parameters.Contains("ID"))
                    {
                        form.Parameters.Add("ID", ParameterDataType.String, string.Empty);
                    }

                    if (!form.Parameters.Contains("ContentTypeId"))
                    {
                        form.Parameters.Add(new FormParameter("ContentTypeId", ParameterDataType.String, string.Empty));
                    }

                    if (isDocLib && !form.Parameters.Contains("RootFolder"))
                    {
                        form.Parameters.Add(new FormParameter("RootFolder", ParameterDataType.String, string.Empty));
                    }

                    if (isDefaultContentType && !form.Parameters.Contains("Web"))
                    {
                        form.Parameters.Add(new FormParameter("Web", ParameterDataType.String, string.Empty));
                    }

                    break;
            }
        }
        #endregion
    }
}
