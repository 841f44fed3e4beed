using System;
using System.Collections.Generic;
using System.Web;
using AutoMapper;
using SourceCode.EnvironmentSettings.Client;
using SourceCode.Forms.Management;
using SourceCode.Forms.Utilities;

namespace SourceCode.Services.WebApi.Services
{
    /// <summary>
    /// This is used to retrieve the Runtime URL from the Environment Manager and store it so that the application doesn't have to retrieve the URL for every form whenever someone requests a collection of forms.
    /// </summary>
    public class RuntimeUrlRetriever : ValueResolver<FormInfo, string>, IRetrieveRuntimeUrl
    {
        /// <summary>
        /// Lazy so the settings manager is only built on the first cache miss, never at
        /// construction.
        /// </summary>
        private readonly Lazy<EnvironmentSettingsManager> _settingsManager;
        /// <summary>
        /// Cached result of GetRuntimeUrl; null or empty forces a fresh lookup.
        /// </summary>
        private string _defaultRuntimeUrl;
        /// <summary>
        /// Starts at DateTime.MinValue, so the first call always misses the cache.
        /// </summary>
        private DateTime _lastRetrieval;

        public RuntimeUrlRetriever(Lazy<EnvironmentSettingsManager> settingsManager)
        {
            _lastRetrieval = DateTime.MinValue;
            _settingsManager = settingsManager;
        }

        #region Implementation of IRetrieveRuntimeUrl

        /// <summary>
        /// Returns the runtime URL for getting a form
        /// </summary>
        /// <param name="formName">name of form</param>
        /// <returns></returns>
        public string RuntimeUrlForForm(string formName)
        {
            return GetRuntimeUrl() + UrlHelper.VanityEncode(formName) + "/";
        }

        /// <summary>
        /// Returns the CALRELIO Runtime URL from the default CALRELIO Environment.
        /// </summary>
        /// <returns></returns>
        public string GetRuntimeUrl()
        {
            // The value here will only be NULL when the application is starting up or the value hasn't been retrieved in 1 hour.
            //  We want it to be cached for a while because calling it is a somewhat expensive operation.
            if (!string.IsNullOrEmpty(_defaultRuntimeUrl) && _lastRetrieval.AddHours(1) > DateTime.Now)
            {
                return _defaultRuntimeUrl;
            }

            string retVal;

            // The same manager instance is reused on every cache miss.
            EnvironmentSettingsManager esMgr = _settingsManager.Value;
            esMgr.InitializeSettingsManager(false);
            // if we didn't have any templates and we have a connection string, go ahead and retrieve them
            //  This is a bug fix for a scenario where Environment Manager isn't installed before the Web Services Package Site is installed
            if (!string.IsNullOrEmpty(esMgr.ConnectionString) && esMgr.EnvironmentTemplates.Count <= 0)
            {
                // connect to the server to load up the environments
                esMgr.ConnectToServer();
                // Initialize after connecting so that we retrieve the environments
                esMgr.InitializeSettingsManager(true);
                // retrieved the environments, so disconnect
                esMgr.Disconnect();
            }

            // Only fields of the server URL type are considered; a default field wins, otherwise
            // the first matching field found.
            var env = esMgr.CurrentEnvironment;
            EnvironmentField envField = null;
            if (env != null)
            {
                EnvironmentFieldCollection envFields = env.EnvironmentFields;
                if (envFields.Count > 0)
                {
                    var envFieldStorage = new List<EnvironmentField>();
                    // The loop stops at the first default field, so envFieldStorage holds only the
                    // fields seen up to that point.
                    foreach (EnvironmentField field in envFields)
                    {
                        // if this has any server URLs
                        if (field.FieldTypeId.Equals("EC07ABC1-259D-40CE-9485-04EEB3E5DCF0", StringComparison.OrdinalIgnoreCase))
                        {
                            envFieldStorage.Add(field);
                            // this is the Default Field, so set that
                            if (field.IsDefaultField)
                            {
                                envField = field;
                                break;
                            }
                        }
                    }
                    // Without a default, fall back to the first server URL field in collection
                    // order.
                    if (envField is null && envFieldStorage.Count > 0)
                    {
                        // at this point we don't have a default, but we do have a server url, so use that
                        envField = envFieldStorage[0];
                    }
                }
            }

            if (envField != null)
            {
                retVal = envField.Value;
            }
            else
            {
                // No environment value, so fall back to the current request's host; this needs a
                // live HttpContext and throws outside a request.
                if (HttpContext.Current.Request.Url.Port == 80)
                {
                    // The port is left out only for 80; 443 and every other port are appended
                    // explicitly.
                    retVal = HttpContext.Current.Request.Url.Scheme + "://" + HttpContext.Current.Request.Url.Host;
                }
                else
                {
                    retVal = HttpContext.Current.Request.Url.Scheme + "://" + HttpContext.Current.Request.Url.Host + ":" + HttpContext.Current.Request.Url.Port;
                }
            }

            // Trimming first keeps the appended segments from producing a double slash.
            retVal = retVal.TrimEnd('/');

            if (retVal.Contains("/Runtime"))
            {
                retVal += "/Form/";
            }
            else
            {
                retVal += "/Runtime/Form/";
            }

            // The cache fields are not locked, so concurrent misses may each rebuild the URL; the
            // last write wins.
            _defaultRuntimeUrl = retVal;
            _lastRetrieval = DateTime.Now;

            return _defaultRuntimeUrl;
        }

        /// <summary>
        /// Converts the FormInfo into the runtimeURL
        /// </summary>
        /// <param name="source"></param>
        /// <returns></returns>
        protected override string ResolveCore(FormInfo source)
        {
            // AutoMapper hook that fills a form's URL from its name using the cached base URL.
            return RuntimeUrlForForm(source.Name);
        }

        #endregion
    }
}
