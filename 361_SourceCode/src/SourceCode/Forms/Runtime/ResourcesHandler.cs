/*
 * Produces JavaScript resources for runtime views and forms: controller and event definitions,
 * culture and time zone details and, for per-user requests, persisted view filters and parameters.
 * The "method" request value lists one or more resources; ProcessRequest dispatches each name and
 * concatenates the results into the UTF-8 content of the HandlerCacheEntry, while each Get method
 * sets the entry's expiry and cacheability from its cache configuration. Each Get method first
 * asks the server-side Cache and only builds the script on a miss, fetching the definition through
 * a FormsClient and RuntimeXMLDefinition, then stores the result back. SharedResources serves the
 * base set; UserResources adds the persisted settings and includes the current user in its cache
 * key.
 */
using SourceCode.Forms.AppFramework;
using SourceCode.Forms.Caching;
using SourceCode.Forms.Client;
using SourceCode.Forms.Controls.Web.SDK.Attributes;
using SourceCode.Forms.Utilities;
using SourceCode.Forms.Utilities.Logging;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Web;
using System.Xml;

namespace SourceCode.Forms.Runtime
{
    /// <summary>
    /// Handles request for view/form resources.
    /// </summary>
    public abstract class BaseResourcesHandler : BaseHandler
    {
        /// <summary>
        /// Processes the request.
        /// </summary>
        /// <param name="context">The <see cref="HttpContext"/> context.</param>
        /// <param name="entry">The <see cref="HandlerCacheEntry"/> entry.</param>
        protected override void ProcessRequest(HttpContext context, HandlerCacheEntry entry)
        {
            // Every method's output is JavaScript, so the content type is set once for the whole
            // response.
            entry.ContentType = "text/javascript";

            var script = new StringBuilder();
            // Names may be separated by ',' or ';', e.g. "GetControllers;GetEvents" runs both
            // lookups and emits their scripts in that order, each followed by a newline; a missing
            // "method" value makes Split throw a NullReferenceException.
            var methods = context.Request["method"].Split(new[] {',', ';'});
            foreach (string method in methods)
            {
                // Names are matched ignoring letter case.
                switch (method.ToUpperInvariant())
                {
                    case "GETCONTROLLERS":
                        script.AppendLine(GetControllers(context, entry));
                        break;
                    case "GETCULTUREDETAILS":
                        script.AppendLine(GetCultureDetails(context, entry));
                        break;
                    case "GETEVENTS":
                        script.AppendLine(GetEvents(context, entry));
                        break;
                    default:
                        // Unrecognised names go to ProcessAdditionalMethods; in this base class
                        // that throws, so one unknown name fails the whole response.
                        script.AppendLine(ProcessAdditionalMethods(method, context, entry));
                        break;
                }
            }

            // The entry's content is set only after every method has produced its script.
            entry.Content = Encoding.UTF8.GetBytes(script.ToString());
        }

        /// <summary>
        /// Processes the additional methods.
        /// </summary>
        /// <param name="method">The method.</param>
        /// <param name="context">The <see cref="HttpContext" /> context.</param>
        /// <param name="entry">The <see cref="HandlerCacheEntry" /> entry.</param>
        /// <returns>The result.</returns>
        protected virtual string ProcessAdditionalMethods(string method, HttpContext context, HandlerCacheEntry entry)
        {
            // Throwing is the default, so subclasses add names by overriding and pass any name
            // they don't handle back here.
            throw new ArgumentOutOfRangeException("method");
        }

        /// <summary>
        /// Builds the culture details.
        /// </summary>
        /// <param name="cultures">The cultures.</param>
        /// <returns>The culture details.</returns>
        protected string BuildCultureDetails(string cultures)
        {
            var helper = new StyleHelper();
            // The culture list is split on ';' or ',', the same separators the method list
            // accepts.
            string cultureDetails = helper.GetDetailCultures(new List<String>(cultures.Split(new[] {';', ','})));
            // The CDATA markers sit behind // comments so the block stays valid both as script and
            // inside XML-style markup; both values go into single-quoted JavaScript strings.
            const string js = @"//<![CDATA[
// Generated on {0}
var _runtimeCulturesValue = '{1}';
var _runtimeTimeZones = '{2}';
//]]>";
            // Formatted with the invariant culture; the round-trip "o" UTC timestamp records when
            // the script was built, which matters because cached copies are served later.
            return string.Format(
                CultureInfo.InvariantCulture, 
                js,
                DateTime.UtcNow.ToString("o"),
                BasePage.EscapeStringForJsVariable(cultureDetails, true),
                BasePage.EscapeStringForJsVariable(helper.GetTimeZonesJson(), true));
        }

        /// <summary>
        /// Builds the controllers.
        /// </summary>
        /// <param name="id">The id.</param>
        /// <param name="type">The type ("Form" or "View").</param>
        /// <param name="modified">The modified datetime.</param>
        /// <param name="user">The user.</param>
        /// <returns>The controllers.</returns>
        protected string BuildControllers(Guid id, string type, DateTime modified, string user)
        {
            // type may be "View" or "Form" in any case; any other type leaves clientObject null,
            // and it is still passed to RuntimeXMLDefinition.
            FormsClient client = ConnectionClass.GetFormsClient();

            IClientObject clientObject = null;
            switch (type.ToUpperInvariant())
            {
                case "VIEW":
                    clientObject = client.GetView(id);
                    break;
                case "FORM":
                    clientObject = client.GetForm(id);
                    break;
            }

            var runtimexml = new RuntimeXMLDefinition(client, clientObject);
            return runtimexml.BuildControllers(clientObject);
        }

        /// <summary>
        /// Builds the events.
        /// </summary>
        /// <param name="id">The id.</param>
        /// <param name="state">The state identifier.</param>
        /// <param name="type">The type ("Form" or "View").</param>
        /// <param name="modified">The modified datetime.</param>
        /// <param name="user">The user.</param>
        /// <returns>The event script.</returns>
        protected string BuildEvents(Guid id, string state, string type, DateTime modified, string user)
        {
            // Same lookup as BuildControllers, except that only forms are fetched with the state;
            // views ignore it.
            FormsClient client = ConnectionClass.GetFormsClient();

            IClientObject clientObject = null;
            switch (type.ToUpperInvariant())
            {
                case "VIEW":
                    clientObject = client.GetView(id);
                    break;
                case "FORM":
                    clientObject = client.GetForm(id, state);
                    break;
            }

            var runtimexml = new RuntimeXMLDefinition(client, clientObject);
            return runtimexml.BuildEvents(clientObject);
        }

        /// <summary>
        /// Gets the culture details.
        /// </summary>
        /// <param name="context">The request context.</param>
        /// <param name="entry">The entry.</param>
        /// <returns>The culture details.</returns>
        protected string GetCultureDetails(HttpContext context, HandlerCacheEntry entry)
        {
            // The raw cultures value is what the culture-details cache is read and written under.
            string cultures = context.Request["cultures"];

            // configure caching
            entry.LastModified = DateTime.MinValue;
            // With caching enabled, expiry and cacheability come from the configuration; otherwise
            // the response is marked NoCache.
            if (Cache.CultureDetailsConfiguration.Enabled)
            {
                entry.Expires = Cache.CultureDetailsConfiguration.AbsoluteExpiration;
                entry.Cacheability = Cache.CultureDetailsConfiguration.Cacheability;
            }
            else
            {
                entry.Cacheability = HttpCacheability.NoCache;
            }

            // get the client context
            string script = Cache.GetCultureDetails(cultures);
            // A null or empty cached script counts as a miss.
            if (string.IsNullOrEmpty(script))
            {
                // Building needs either the application-pool connection or an authenticated user;
                // otherwise the client is sent to UserResources.ashx with the same query string.
                if (ConnectionClass.ConnectAsAppPool || context.User.Identity.IsAuthenticated)
                {
                    // build the script
                    script = BuildCultureDetails(cultures);
                }
                else
                {
                    // Response.Redirect with one argument ends the response, so the cache store
                    // below runs only after a script was built.
                    context.Response.Redirect("UserResources.ashx?" + context.Request.QueryString);
                }

                Cache.SetCultureDetails(cultures, script);
            }

            return script;
        }

        /// <summary>
        /// Gets the controllers.
        /// </summary>
        /// <param name="context">The request context.</param>
        /// <param name="entry">The entry.</param>
        /// <returns>The controllers.</returns>
        protected string GetControllers(HttpContext context, HandlerCacheEntry entry)
        {
            // ID must be a GUID and Modified a count of ticks read as UTC, e.g. Modified "0" gives
            // DateTime.MinValue; a missing or malformed value throws and fails the request.
            Guid id = new Guid(context.Request["ID"]);
            string type = context.Request["Type"];
            DateTime modified =
                new DateTime(Int64.Parse(context.Request["Modified"]), DateTimeKind.Utc);
            string user = context.Request["User"];

            // configure caching
            entry.LastModified = modified;
            if (Cache.ControllersConfiguration.Enabled)
            {
                entry.Expires = Cache.ControllersConfiguration.AbsoluteExpiration;
                entry.Cacheability = Cache.ControllersConfiguration.Cacheability;
            }
            else
            {
                entry.Cacheability = HttpCacheability.NoCache;
            }

            // get the client context
            string script = Cache.GetControllers(id, type, modified, user);
            if (string.IsNullOrEmpty(script))
            {
                if (ConnectionClass.ConnectAsAppPool || context.User.Identity.IsAuthenticated)
                {
                    // build the script
                    script = BuildControllers(id, type, modified, user);
                }
                else
                {
                    context.Response.Redirect("UserResources.ashx?" + context.Request.QueryString);
                }

                Cache.SetControllers(id, type, modified, user, script);
            }

            return script;
        }

        /// <summary>
        /// Gets the events.
        /// </summary>
        /// <param name="context">The request context.</param>
        /// <param name="entry">The entry.</param>
        /// <returns>The events.</returns>
        protected string GetEvents(HttpContext context, HandlerCacheEntry entry)
        {
            Guid id = new Guid(context.Request["ID"]);
            // A missing State becomes an empty string, so the cache lookup and GetForm always
            // receive a non-null state.
            string state = context.Request["State"] ?? string.Empty;
            string type = context.Request["Type"];
            DateTime modified =
                new DateTime(Int64.Parse(context.Request["Modified"]), DateTimeKind.Utc);
            string user = context.Request["User"];

            // get the client context
            string script = Cache.GetEvents(id, state, type, modified, user);
            if (string.IsNullOrEmpty(script))
            {
                if (ConnectionClass.ConnectAsAppPool || context.User.Identity.IsAuthenticated)
                {
                    // build the script
                    script = BuildEvents(id, state, type, modified, user);
                }
                else
                {
                    context.Response.Redirect("UserResources.ashx?" + context.Request.QueryString);
                }

                Cache.SetEvents(id, state, type, modified, user, script);
            }

            // configure caching
            bool hasServerEvent = script.Contains("hasServerEvent");
            entry.LastModified = modified;
            if (Cache.EventsConfiguration.Enabled && !hasServerEvent)
            {
                entry.Expires = Cache.EventsConfiguration.AbsoluteExpiration;
                entry.Cacheability = Cache.EventsConfiguration.Cacheability;
            }
            else
            {
                entry.Cacheability = HttpCacheability.NoCache;
            }

            return script;
        }

        /// <summary>
        /// Gets a value indicating whether this instance is reusable.
        /// </summary>
        public override bool IsReusable => true;

        /// <summary>
        /// Gets the cache key.
        /// </summary>
        /// <param name="context">The <see cref="HttpContext"/> context.</param>
        /// <returns>The cache key.</returns>
        protected override string GetCacheKey(HttpContext context)
        {
            // The whole query string is lowercased behind "rtres_", e.g. "ID=ABC&Type=Form" gives
            // "rtres_id=abc&type=form"; the same parameters in another order give a different key.
            return string.Concat("rtres_", context.Request.QueryString).ToLowerInvariant();
        }
    }

    /// <summary>
    /// Handles request for shared view/form resources.
    /// </summary>
    public class SharedResources : BaseResourcesHandler
    {
    }

    /// <summary>
    /// Handles request for user view/form resources.
    /// </summary>
    public class UserResources : BaseResourcesHandler
    {
        /// <summary>
        /// Processes the additional methods.
        /// </summary>
        /// <param name="method">The method.</param>
        /// <param name="context">The <see cref="HttpContext" /> context.</param>
        /// <param name="entry">The <see cref="HandlerCacheEntry" /> entry.</param>
        /// <returns>The result.</returns>
        protected override string ProcessAdditionalMethods(string method, HttpContext context, HandlerCacheEntry entry)
        {
            // Adds the two persisted-setting names to the base set; every other name falls through
            // to the base method.
            string result = null;
            switch(method.ToUpperInvariant())
            {
                case "GETPERSISTEDPARAMETERS":
                    result = GetPersistedParameters(context, entry);
                    break;
                case "GETPERSISTEDFILTERS":
                    result = GetPersistedFilters(context, entry);
                    break;
                default:
                    // The base method throws ArgumentOutOfRangeException, so a null result is
                    // never returned for an unknown name.
                    base.ProcessAdditionalMethods(method, context, entry);
                    break;
            }

            return result;
        }

        /// <summary>
        /// Gets the cache key.
        /// </summary>
        /// <param name="context">The <see cref="HttpContext"/> context.</param>
        /// <returns>The cache key.</returns>
        protected override string GetCacheKey(HttpContext context)
        {
            // Appends the current user lowercased, or "anon" when GetCurrentUser returns null, so
            // two users sending the same query string get separate cache entries.
            return base.GetCacheKey(context) + "_" + (ConnectionClass.GetCurrentUser() ?? "anon").ToLowerInvariant();
        }

        /// <summary>
        /// Builds the persisted filters.
        /// </summary>
        /// <param name="id">The id.</param>
        /// <param name="type">The type (form/view).</param>
        /// <param name="modified">The modified.</param>
        /// <param name="user">The user.</param>
        /// <returns>The result.</returns>
        protected string BuildPersistedFilters(Guid id, string type, DateTime modified, string user)
        {
            FormsClient client = ConnectionClass.GetFormsClient();
            // The "Views" root gathers the filter XML of every view involved; PreserveWhitespace
            // keeps whitespace from the filter definitions in OuterXml.
            var doc = new XmlDocument { PreserveWhitespace = true };
            doc.AppendChild(doc.CreateElement("Views"));
            // A missing view or form, or a type other than "View" or "Form", leaves only the empty
            // root, so the script still defines its variable.
            switch (type.ToUpperInvariant())
            {
                case "VIEW":
                    var view = client.GetView(id);
                    if (view != null)
                    {
                        // RuntimeXMLDefinition is disposed as soon as the filter XML has been
                        // added to the document.
                        using (var runtimeXml = new RuntimeXMLDefinition(client, view))
                        {
                            runtimeXml.BuildViewFilterXml(view, doc);
                        }
                    }
                    break;
                case "FORM":
                    var form = client.GetForm(id);
                    if (form != null)
                    {
                        using (var runtimeXml = new RuntimeXMLDefinition(client, form))
                        {
                            // A form contributes the filters of the view behind each of its view
                            // instances into the one document.
                            foreach (var viewInstance in form.ViewInstances)
                            {
                                runtimeXml.BuildViewFilterXml(viewInstance.View, doc);
                            }
                        }
                    }
                    break;
            }

            const string js = @"//<![CDATA[
// Generated on {0}
var __persistedFiltersDefinition = '{1}';
//]]>
";
            // The serialized document is escaped for a single-quoted JavaScript string and stamped
            // with the UTC build time.
            return string.Format(CultureInfo.InvariantCulture, js, DateTime.UtcNow.ToString("o"), BasePage.EscapeStringForJsVariable(doc.OuterXml, true));
        }

        /// <summary>
        /// Builds the persisted parameters.
        /// </summary>
        /// <param name="id">The id.</param>
        /// <param name="type">The type (form/view).</param>
        /// <param name="modified">The modified.</param>
        /// <param name="user">The user.</param>
        /// <returns>The result.</returns>
        protected string BuildPersistedParameters(Guid id, string type, DateTime modified, string user)
        {
            FormsClient client = ConnectionClass.GetFormsClient();
            var doc = new XmlDocument { PreserveWhitespace = true };
            // Same shape as BuildPersistedFilters, with "collection" as the root and each view's
            // parameter data loaded into it.
            doc.AppendChild(doc.CreateElement("collection"));
            switch (type.ToUpperInvariant())
            {
                case "VIEW":
                    var view = client.GetView(id);
                    if (view != null)
                    {
                        using(var runtimeXml = new RuntimeXMLDefinition(client, view))
                        {
                            runtimeXml.LoadViewParameterData(view, doc);
                        }
                    }
                    break;
                case "FORM":
                    var form = client.GetForm(id);
                    if (form != null)
                    {
                        using(var runtimeXml = new RuntimeXMLDefinition(client, form))
                        {
                            // For a form, parameter data from the view of each view instance is
                            // added to the same collection.
                            foreach (var viewInstance in form.ViewInstances)
                            {
                                runtimeXml.LoadViewParameterData(viewInstance.View, doc);
                            }
                        }
                    }
                    break;
            }

            const string js = @"//<![CDATA[
// Generated on {0}
var __persistedParametersDefinition = '{1}';
//]]>";

            // Formatted with the invariant culture, like the other generated scripts.
            return string.Format(CultureInfo.InvariantCulture, js, DateTime.UtcNow.ToString("o"), BasePage.EscapeStringForJsVariable(doc.OuterXml, true));
        }

        /// <summary>
        /// Gets the persisted filters.
        /// </summary>
        /// <param name="context">The request context.</param>
        /// <param name="entry">The entry.</param>
        /// <returns>The persisted filters.</returns>
        protected string GetPersistedFilters(HttpContext context, HandlerCacheEntry entry)
        {
            // ID, Type and Modified come from the request, but the user comes from GetCurrentUser
            // instead of the "User" value, so the stored settings belong to the signed-in user.
            var formId = new Guid(context.Request["ID"]);
            var type = context.Request["Type"];
            var modified = new DateTime(Int64.Parse(context.Request["Modified"]), DateTimeKind.Utc);
            var user = ConnectionClass.GetCurrentUser();
            // This string only identifies the call in the log entries below.
            var data = $"{formId}_{type}_{modified}_{user}";

            // configure caching
            if (Cache.PersistedFiltersConfiguration.Enabled)
            {
                entry.Expires = Cache.PersistedFiltersConfiguration.AbsoluteExpiration;
                entry.Cacheability = Cache.PersistedFiltersConfiguration.Cacheability;
            }
            else
            {
                entry.Cacheability = HttpCacheability.NoCache;
            }

            Logging.Instance.WriteToLog(LoggingCategoryType.LastCall, nameof(FormRuntime), nameof(GetPersistedFilters), data, LogType.Debug);

            // get the persisted filters
            string script = Cache.GetPersistedFilters(formId, type, modified, user);
            // On a miss the script is built directly, with no authentication check or redirect as
            // in the base Get methods.
            if (string.IsNullOrEmpty(script))
            {
                Logging.Instance.WriteToLog(LoggingCategoryType.LastCall, nameof(FormRuntime), nameof(GetPersistedFilters) + "-NotCached", data, LogType.Info);
                // build the script
                script = BuildPersistedFilters(formId, type, modified, user);
                Cache.SetPersistedFilters(formId, type, modified, user, script);
            }

            Logging.Instance.WriteToLog(LoggingCategoryType.LastCall, nameof(FormRuntime), nameof(GetPersistedFilters) + "-Done", data, LogType.Debug);

            return script;
        }

        /// <summary>
        /// Gets the persisted parameters.
        /// </summary>
        /// <param name="context">The request context.</param>
        /// <param name="entry">The entry.</param>
        /// <returns>The persisted parameters.</returns>
        protected string GetPersistedParameters(HttpContext context, HandlerCacheEntry entry)
        {
            var formId = new Guid(context.Request["ID"]);
            var type = context.Request["Type"];
            var modified = new DateTime(Int64.Parse(context.Request["Modified"]), DateTimeKind.Utc);
            var user = ConnectionClass.GetCurrentUser();
            var data = $"{formId}_{type}_{modified}_{user}";

            // configure caching
            if (Cache.PersistedParametersConfiguration.Enabled)
            {
                entry.Expires = Cache.PersistedParametersConfiguration.AbsoluteExpiration;
                entry.Cacheability = Cache.PersistedParametersConfiguration.Cacheability;
            }
            else
            {
                entry.Cacheability = HttpCacheability.NoCache;
            }

            Logging.Instance.WriteToLog(LoggingCategoryType.LastCall, nameof(FormRuntime), nameof(GetPersistedParameters), data, LogType.Debug);

            // get the persisted parameters
            string script = Cache.GetPersistedParameters(formId, type, modified, user);
            if (string.IsNullOrEmpty(script))
            {
                Logging.Instance.WriteToLog(LoggingCategoryType.LastCall, nameof(FormRuntime), nameof(GetPersistedParameters) + "-NotCached", data, LogType.Info);
                // build the script
                script = BuildPersistedParameters(formId, type, modified, user);
                Cache.SetPersistedParameters(formId, type, modified, user, script);
            }

            // After the entry's caching is set, the response itself is also passed to
            // ConfigurePersistedParametersResponse; GetPersistedFilters has no such step.
            Cache.ConfigurePersistedParametersResponse(context.Response);
            Logging.Instance.WriteToLog(LoggingCategoryType.LastCall, nameof(FormRuntime), nameof(GetPersistedParameters) + "-Done", data, LogType.Debug);

            return script;
        }
    }
}
