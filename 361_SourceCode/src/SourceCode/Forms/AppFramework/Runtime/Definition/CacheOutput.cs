/*
 * Builds the inline script block that hands a form or view runtime page its per-request state as
 * JavaScript variables. Write runs six Determine steps in a fixed order; each appends JSVariable
 * entries to the shared JSVariables list, and Write then emits them in that order, followed by
 * environment and user settings script. The context item step resolves the requested form or view
 * for the current user: it tries the cache by `_name` or `_ID`, rechecks authorization on a cache
 * hit, and falls back to the forms client on a miss. That step also opens logging scopes for the
 * resolved items and stores them on the HttpContext. The other steps read request fields,
 * identity, XSRF settings, server data and assembly presence, and validate some raw request values
 * before they are emitted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Security.Principal;
using System.Text;
using System.Web;
using Newtonsoft.Json;
using SourceCode.Forms.Client;
using SourceCode.Forms.Client.Caching;
using SourceCode.Forms.Logger;
using SourceCode.Forms.Runtime.Server;
using SourceCode.Forms.Utilities;
using SourceCode.Hosting.Server.Interfaces;

namespace SourceCode.Forms.AppFramework.Runtime.Definition
{
    /// <summary>
    /// Holds one request's HttpContext and ServerData and turns them into script; instances are not
    /// reused across requests.
    /// </summary>
    internal class CacheOutput
    {
        /// <summary>
        /// Compared case-insensitively against "View" in GetRequestItem; every other value selects
        /// the form path.
        /// </summary>
        private readonly string _itemType;
        private HttpContext _context;
        /// <summary>
        /// May be null; DetermineSSREValues guards it with null-conditional access, so a null
        /// instance yields four empty values.
        /// </summary>
        private ServerData _serverData;

        /// <summary>
        /// Entries are rendered in insertion order, so the order of the Determine calls in Write is
        /// the order of the emitted declarations. Calling Write again on the same instance appends
        /// a second full set.
        /// </summary>
        internal List<JSVariable> JSVariables { get; private set; }
        internal CacheOutput(string itemType, HttpContext context, ServerData serverData)
        {
            this._itemType = itemType;
            this._context = context;
            this._serverData = serverData;
            this.JSVariables = new List<JSVariable>();
        }

        internal string Write()
        {
            // The identity step must run before the script line below that reads __runtimeWhoAmI,
            // and all six steps must finish before the list is serialized.
            this.DetermineContextItemValues();
            this.DetermineSimpleRequestContextValues();
            this.DetermineIdentityDetails();
            this.DetermineXSRFValues();
            this.DetermineSSREValues();
            this.DetermineOpenXmlAssemblyAvailability();

            var sb = new StringBuilder();
            // The "o" format gives a round-trip ISO 8601 UTC timestamp. The CDATA marker is
            // wrapped in a JavaScript comment so the browser ignores it when running the script.
            sb.AppendLine(string.Format("<script type=\"text/javascript\">//<![CDATA[ // Generated on {0}",DateTime.UtcNow.ToString("o")));

            foreach (JSVariable js in this.JSVariables)
            {
                sb.AppendLine(js.GetValue());
            }
            // This closes the CDATA section; the settings script appended next sits outside it but
            // inside the same script element.
            sb.AppendLine("document.getElementById('__runtimeWhoAmI').innerHTML = __runtimeWhoAmI;//]]>");

            sb.Append(BasePage.EnvironmentSettingsJS);
            sb.Append(BasePage.GetUserSettingsJs(this._context));
            sb.Append("</script>");

            return sb.ToString();
        }

        /// <summary>
        /// Produces the parameters definition and the anonymous token values for the requested
        /// item, and starts logging for it as a side effect.
        /// </summary>
        internal void DetermineContextItemValues()
        {
            View view;
            Form form;
            AnonymousAccessTokenType tokenType;

            // The identity used for cache lookups, authorization and logging is the app pool
            // account when ConnectAsAppPool is set, otherwise the current user.
            string userFqn = ConnectionClass.ConnectAsAppPool
                ? ConnectionClass.GetAppPoolUser()
                : ConnectionClass.GetCurrentUser();

            // When nothing is found or authorization fails, itemId is Guid.Empty and both form and
            // view are null, so the logging call below returns without doing anything.
            Guid itemId = GetRequestItem(this._itemType, this._context, userFqn, out form, out view, out tokenType);
            this.EtwSemanticLogging(this._context, form, view, userFqn);
            string requestedParameters = Parameters.BuildCurrentParameters(form, view, this._context.Request, this._serverData);
            string queryState = this._context.Request["_STATE"] ?? string.Empty;
            // A token is generated only in app pool mode; otherwise an empty string is emitted
            // while the header name is still written.
            string token = ConnectionClass.ConnectAsAppPool ? AnonymousAuthorizationModule.GenerateToken(itemId.ToString(), tokenType, queryState) : string.Empty;
            string name = AnonymousAuthorizationModule.TokenHeaderName;

            this.JSVariables.Add(new JSVariable("__runtimeParametersDefinition", requestedParameters, false, true));
            this.JSVariables.Add(new JSVariable("__runtimeAnonToken", token, false, false));
            this.JSVariables.Add(new JSVariable("__runtimeAnonTokenName", name, false, false));
        }

        /// <summary>
        /// Navigation events and actions are copied as given, or emitted as empty when absent.
        /// Level and the four GUID fields are validated first: _LEVEL="abc" becomes "0", and
        /// _SUBFORMID="xyz" becomes "".
        /// </summary>
        internal void DetermineSimpleRequestContextValues()
        {
            string _navigatedEvents = this._context.Request["_NAVIGATEEVENTS"] ?? string.Empty;
            string _navigatedActions = this._context.Request["_ACTIONS"] ?? string.Empty;
            string _formLevel = this.EnforceStrictIntValue(this._context.Request["_LEVEL"]);
            string _contextID = this.EnforceStrictGuidValue(this._context.Request["_RUNTIMECONTEXTID"]);

            string _parentContextID = this.EnforceStrictGuidValue(this._context.Request["_PARENTRUNTIMECONTEXTID"]);
            string _subformID = this.EnforceStrictGuidValue(this._context.Request["_SUBFORMID"]);
            string _parentSubformID = this.EnforceStrictGuidValue(this._context.Request["_PARENTSUBFORMID"]);

            this.JSVariables.Add(new JSVariable("__runtimeNavigatedEvents", _navigatedEvents, true, true));
            this.JSVariables.Add(new JSVariable("__runtimeNavigatedActions", _navigatedActions, true, true));
            this.JSVariables.Add(new JSVariable("__runtimeFormLevel", _formLevel, false, false));

            this.JSVariables.Add(new JSVariable("__runtimeSubformID", _subformID, false, false));
            this.JSVariables.Add(new JSVariable("__runtimeParentSubformID", _parentSubformID, false, false));

            this.JSVariables.Add(new JSVariable("__runtimeContextID", _contextID, false, false));
            this.JSVariables.Add(new JSVariable("__runtimeParentContextID", _parentContextID, false, false));
        }

        /// <summary>
        /// Emits session JSON, a readable identity summary and an anonymity flag.
        /// </summary>
        private void DetermineIdentityDetails()
        {
            // Session details are fetched only when a User principal exists; otherwise an empty
            // string is emitted.
            string strJSON = this._context.User != null ? BasePage.GetSessionDetails(this._context) : string.Empty;
            string strWhoAmI = string.Empty;
            string strIsAnonymous = "true";

            IIdentity identity = this._context.User?.Identity;
            if (identity != null)
            {
                strWhoAmI = string.Format("{0} :: {1} :: {2} :: {3}",
                    identity.IsAuthenticated,
                    identity.AuthenticationType,
                    identity.Name,
                    identity.GetType().FullName);
                // Lowercasing turns "True" and "False" into JavaScript boolean literals. Without
                // an identity the default "true" is kept.
                strIsAnonymous = (!identity.IsAuthenticated).ToString().ToLowerInvariant();
            }

            this.JSVariables.Add(new JSVariable("__runtimeSessionDetails", strJSON, false, true));
            this.JSVariables.Add(new JSVariable("__runtimeWhoAmI", strWhoAmI, false, true));
            this.JSVariables.Add(new JSVariable("__runtimeIsAnonymous", strIsAnonymous, false, false, true));
        }

        private void DetermineXSRFValues()
        {
            // Lowercased so the emitted value reads as a JavaScript boolean.
            this.JSVariables.Add(new JSVariable("__antiXsrfEnabled", XSRFModule.AntiXsrfEnabled.ToString().ToLowerInvariant(), false, false, true));
            this.JSVariables.Add(new JSVariable("__xsrfTokenName", XSRFModule.XSRFTokenName, false, false));
            this.JSVariables.Add(new JSVariable("__xsrfCookieName", XSRFModule.XSRFCookieName, false, false));
        }

        /// <summary>
        /// Each value is JSON only when its collection has entries. With a null _serverData, `null
        /// &gt; 0` evaluates to false, so every value falls back to an empty string.
        /// </summary>
        internal void DetermineSSREValues()
        {
            string ssrec = this._serverData?.ControlValues.Count > 0 ? this._serverData.ControlValues.ToJson("C") : string.Empty;
            string ssref = this._serverData?.FieldValues.Count > 0 ? this._serverData.FieldValues.ToJson("V", "F") : string.Empty;
            string ssrefc = this._serverData?.ViewData.Count > 0
                ? this._serverData.ViewData.ToJson()
                : string.Empty;

            // Process data is serialized only when a broker process is attached, not based on a
            // count.
            string ssrep = this._serverData?.ProcessData.BrokerProcess != null
                ? this._serverData.ProcessData.ToJson()
                : string.Empty;

            this.JSVariables.Add(new JSVariable("__runtimeSSREC", ssrec, true, true));
            this.JSVariables.Add(new JSVariable("__runtimeSSREF", ssref, true, true));
            this.JSVariables.Add(new JSVariable("__runtimeSSREFC", ssrefc, true, true));
            this.JSVariables.Add(new JSVariable("__runtimeSSREP", ssrep, true, true));
        }

        /// <summary>
        /// Assembly.Load by simple name. Only FileNotFoundException maps to false; other load
        /// errors propagate out of Write. The flag is uppercased to "TRUE" or "FALSE", unlike the
        /// lowercase booleans above.
        /// </summary>
        internal void DetermineOpenXmlAssemblyAvailability()
        {
            bool openXmlAssemblyFound = true;

            try
            {
                Assembly.Load("DocumentFormat.OpenXml");
            }
            catch (System.IO.FileNotFoundException)
            {
                openXmlAssemblyFound = false;
            }

            this.JSVariables.Add(new JSVariable("__runtimeOpenXmlAssemblyFound", openXmlAssemblyFound.ToString().ToUpperInvariant(), false, false));
        }

        /// <summary>
        /// Returns the resolved item's Guid, or Guid.Empty, and passes back whichever of form or
        /// view was looked up.
        /// </summary>
        private Guid GetRequestItem(string type, HttpContext context, string userFqn, out Form form, out View view, out AnonymousAccessTokenType tokenType)
        {
            Guid itemId = Guid.Empty;
            form = null;
            view = null;
            // The token type stays Form unless the view branch runs, even when no view is found.
            tokenType = AnonymousAccessTokenType.Form;

            if (type.Equals("View", StringComparison.OrdinalIgnoreCase))
            {
                tokenType = AnonymousAccessTokenType.View;
                view = this.GetRequestedViewDefinitionForUser(context, userFqn);
                if (view != null)
                {
                    itemId = view.Guid;
                }
            }
            else
            {
                form = this.GetRequestedFormDefinitionForUser(context, userFqn);
                if (form != null)
                {
                    itemId = form.Guid;
                }
            }

            return itemId;
        }

        /// <summary>
        /// `_name` takes precedence over `_ID`, and `_ID` is used only if it parses to a non-empty
        /// Guid. If neither is usable, both lookups are skipped and null is returned without any
        /// server call.
        /// </summary>
        private Form GetRequestedFormDefinitionForUser(HttpContext context, string userFqn)
        {
            Form form = null;
            string requestedFormName = context.Request["_name"];
            Guid requestedFormId = Guid.Empty;

            if (!string.IsNullOrEmpty(requestedFormName))
            {
                form = Cache.GetForm(userFqn, requestedFormName, ConnectionClass.GetFormsClient());
            }
            else if (Guid.TryParse(context.Request["_ID"], out requestedFormId) && !requestedFormId.Equals(Guid.Empty))
            {
                form = Cache.GetForm(userFqn, requestedFormId, ConnectionClass.GetFormsClient());
            }

            // A cache hit that fails the authorization check becomes null and is not retried
            // below, because the else branch runs only on a cache miss.
            if (form != null)
            {
                // if it came from the cache, we still need to check for security
                if (!ConnectionClass.GetAuthorizationClient().IsAuthorizedForObject(userFqn, IdentityType.User, form.Guid, 128L))
                {
                    Logging.Instance.WriteToLog(LoggingCategoryType.Endpoint, string.Format("Unauthorized: user '{0}' does not have execute rights to form '{1}'.", userFqn, form.DisplayName), LogType.Error);
                    form = null;
                }
            }
            else
            {
                // On a miss, the forms client is queried directly. Its UnauthorizedActionException
                // is logged and turned into null, and any other exception propagates. A `_ID` that
                // failed to parse left requestedFormId at Guid.Empty, so no call is made.
                try
                {
                    if (!string.IsNullOrEmpty(requestedFormName))
                    {
                        form = ConnectionClass.GetFormsClient().GetForm(requestedFormName);
                    }
                    else if (!requestedFormId.Equals(Guid.Empty))
                    {
                        form = ConnectionClass.GetFormsClient().GetForm(requestedFormId);
                    }
                }
                catch (SourceCode.Authorization.Interfaces.UnauthorizedActionException uaex)
                {
                    Logging.Instance.WriteToLog(LoggingCategoryType.Endpoint, "GetForm: " + uaex.Message, LogType.Error);
                    form = null;
                }
            }
            return form;
        }

        /// <summary>
        /// Mirrors the form lookup for views: name before id, an authorization recheck on cache
        /// hits, and a direct fetch with unauthorized errors logged and turned into null on a miss.
        /// </summary>
        private View GetRequestedViewDefinitionForUser(HttpContext context, string userFqn)
        {
            View view = null;
            Guid requestedViewId = Guid.Empty;
            string requestedViewName = context.Request["_name"];

            if (!string.IsNullOrEmpty(requestedViewName))
            {
                view = Cache.GetView(userFqn, requestedViewName, ConnectionClass.GetFormsClient());
            }
            else if (Guid.TryParse(context.Request["_ID"], out requestedViewId) && !requestedViewId.Equals(Guid.Empty))
            {
                view = Cache.GetView(userFqn, requestedViewId, ConnectionClass.GetFormsClient());
            }

            if (view != null)
            {
                // if it came from the cache, we still need to check for security
                if (!ConnectionClass.GetAuthorizationClient().IsAuthorizedForObject(userFqn, IdentityType.User, view.Guid, 128L))
                {
                    Logging.Instance.WriteToLog(LoggingCategoryType.Endpoint, string.Format("Unauthorized: user '{0}' does not have execute rights to view '{1}'.", userFqn, view.DisplayName), LogType.Error);
                    view = null;
                }
            }
            else
            {
                try
                {
                    if (!string.IsNullOrEmpty(requestedViewName))
                    {
                        view = ConnectionClass.GetFormsClient().GetView(requestedViewName);
                    }
                    else if (!requestedViewId.Equals(Guid.Empty))
                    {
                        view = ConnectionClass.GetFormsClient().GetView(requestedViewId);
                    }
                }
                catch (SourceCode.Authorization.Interfaces.UnauthorizedActionException uaex)
                {
                    Logging.Instance.WriteToLog(LoggingCategoryType.Endpoint, "GetView: " + uaex.Message, LogType.Error);
                    view = null;
                }
            }
            return view;
        }

        /// <summary>
        /// Opens a logging scope for the form and for each view it renders, plus any directly
        /// requested view.
        /// </summary>
        private void EtwSemanticLogging(HttpContext context, Form form, View view, string userFqn)
        {
            // Do not continue if no Form nor View was found
            if (form == null && view == null)
            {
                return;
            }

            // A form with two view instances pushes three scopes: the form, view one, then view
            // two. View two ends up on top of the stack.
            var scopes = new Stack<LoggingScope>();
            var logger = new SmartFormWebLogger();
            var views = new List<View>();

            // Logging - Form - It's important to first log form and then views
            FormLoggingScope formLoggingScope = null;
            if (form != null)
            {
                formLoggingScope = logger.RequestFormStart(userFqn, form.Guid, form.Name, form.IsSystem, context.Request.UserAgent);

                scopes.Push(formLoggingScope);
                views.AddRange(form.ViewInstances.Select(i => i.View));
            }

            // Logging - View
            if (view != null)
            {
                views.Add(view);
            }

            foreach (var v in views)
            {
                ViewLoggingScope viewLoggingScope = logger.RequestViewStart(userFqn, v.Guid, v.Name, v.IsSystem, context.Request.UserAgent);
                scopes.Push(viewLoggingScope);
            }

            // IDictionary.Add throws on a duplicate key, so this runs at most once per request for
            // the same HttpContext.
            context.Items.Add("LoggingScopeCollection", scopes);
        }

        /// <summary>
        /// Returns the input string unchanged, not a reformatted Guid, when it parses; otherwise
        /// returns "". For example, "{guid}" with braces is accepted and emitted with the braces.
        /// </summary>
        private string EnforceStrictGuidValue(string originalValue)
        {
            string newValue = string.Empty;
            Guid testValue;

            if (!string.IsNullOrEmpty(originalValue)
                && Guid.TryParse(originalValue, out testValue))
            {
                newValue = originalValue;
            }

            return newValue;
        }

        /// <summary>
        /// Returns the original text when int.TryParse accepts it, otherwise "0". Surrounding
        /// whitespace is allowed by the default number style, so " 5 " comes back with its spaces.
        /// "2147483648" overflows Int32 and becomes "0".
        /// </summary>
        private string EnforceStrictIntValue(string originalValue)
        {
            string newValue = "0";
            int testValue;

            if (!string.IsNullOrEmpty(originalValue)
                && int.TryParse(originalValue, out testValue))
            {
                newValue = originalValue;
            }

            return newValue;
        }
    }
}
