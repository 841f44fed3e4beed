/*
 * Per-user resource handler. It adds persisted-parameter and persisted-filter operations to the
 * base dispatch and appends the current user to the cache key, so each user's responses are cached
 * separately. Both operations follow the same path: read ID, Type and Modified from the request,
 * take the user from ConnectionClass, set cacheability from configuration and check Caching.Cache.
 * On a miss, each builds an XML document from the view, or from each view of a form, and wraps it
 * as a JavaScript string variable. Each stage is logged under a key that joins ID, type, modified
 * and user.
 */
using System;
using System.Web;
using System.Xml;
using SourceCode.Forms.AppFramework;
using SourceCode.Forms.Client;
using SourceCode.Forms.Utilities;
using HandlerCacheEntry = SourceCode.Forms.AppFramework.BaseHandler.HandlerCacheEntry;

namespace SourceCode.Forms.Runtime
{
    public class UserResources : BaseResourcesHandler
    {
        /// <summary>
        /// Any name other than the two below goes to the base hook, which throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        protected override string ProcessAdditionalMethods(string method, HttpContext context, HandlerCacheEntry entry)
        {
            string toReturn = null;

            switch (method.ToUpperInvariant())
            {
                case "GETPERSISTEDPARAMETERS":
                    toReturn = GetPersistedParameters(context, entry);
                    break;
                case "GETPERSISTEDFILTERS":
                    toReturn = GetPersistedFilters(context, entry);
                    break;
                default:
                    base.ProcessAdditionalMethods(method, context, entry);
                    break;
            }

            return toReturn;
        }

        protected override string GetCacheKey(HttpContext context)
        {
            // For example, an anonymous caller gets the base key followed by "_anon", and a
            // signed-in user gets the base key followed by "_" and the lowercased user name.
            return base.GetCacheKey(context) + '_' + (ConnectionClass.GetCurrentUser() ?? "anon").ToLowerInvariant();
        }

        /// <summary>
        /// Builds a Views root and lets RuntimeXMLDefinition add filter XML for a single view, or
        /// for every view instance of a form using one definition object that is disposed
        /// afterwards. An unknown type or a missing view or form leaves only the empty root. The
        /// XML is escaped into a single-quoted JavaScript variable inside CDATA comment markers.
        /// </summary>
        protected string BuildPersistedFilters(Guid id, string type, DateTime modified, string user)
        {
            var fc = ConnectionClass.GetFormsClient();
            XmlDocument xDoc = new XmlDocument();
            xDoc.PreserveWhitespace = true;
            xDoc.AppendChild(xDoc.CreateElement("Views"));

            switch (type.ToUpperInvariant())
            {
                case "VIEW":
                    var view = fc.GetView(id);
                    if (view != null)
                    {
                        using (var view2Filters = new AppFramework.RuntimeXMLDefinition(fc, view))
                            view2Filters.BuildViewFilterXml(view, xDoc);
                    }
                    break;

                case "FORM":
                    var form = fc.GetForm(id);

                    if (form != null)
                    {
                        using (var form2Filters = new AppFramework.RuntimeXMLDefinition(fc, form))
                        {
                            foreach (var viewInstance in form.ViewInstances)
                            {
                                var view2 = viewInstance.View;
                                form2Filters.BuildViewFilterXml(view2, xDoc);
                            }
                        }
                    }
                    break;
            }

            return string.Format(@"//<![CDATA[
// Generated on {0}
var __persistedFiltersDefinition = '{1}';
//]]>
", DateTime.UtcNow.ToString("o"), AppFramework.BasePage.EscapeStringForJsVariable(xDoc.OuterXml));
        }

        /// <summary>
        /// Mirrors BuildPersistedFilters with a collection root and parameter data, and assigns the
        /// result to __persistedParametersDefinition.
        /// </summary>
        protected string BuildPersistedParameters(Guid id, string type, DateTime modified, string user)       
        {
            var fc = ConnectionClass.GetFormsClient();
            XmlDocument xDoc = new XmlDocument();
            xDoc.PreserveWhitespace = true;
            xDoc.AppendChild(xDoc.CreateElement("collection"));

            switch (type.ToUpperInvariant())
            {
                case "VIEW":
                    var view = fc.GetView(id);
                    if (view != null)
                    {
                        using (var view2Parameters = new AppFramework.RuntimeXMLDefinition(fc, view))
                            view2Parameters.LoadViewParameterData(view, xDoc);
                    }
                    break;

                case "FORM":
                    var form = fc.GetForm(id);

                    if (form != null)
                    {
                        using(var form2Parameters = new AppFramework.RuntimeXMLDefinition(fc, form))
                        {
                            foreach (var viewInstance in form.ViewInstances)
                            {
                                var view2 = viewInstance.View;
                                form2Parameters.LoadViewParameterData(view2, xDoc);
                            }
                        }
                    }
                    break;
            }

            return string.Format(@"//<![CDATA[
// Generated on {0}
var __persistedParametersDefinition = '{1}';
//]]>", DateTime.UtcNow.ToString("o"), AppFramework.BasePage.EscapeStringForJsVariable(xDoc.OuterXml));
        }

        protected string GetPersistedFilters(HttpContext context, HandlerCacheEntry entry)
        {
            Guid id = new Guid(context.Request["ID"]);
            string type = context.Request["Type"];
            DateTime modified = new DateTime(long.Parse(context.Request["Modified"]), DateTimeKind.Utc);
            // The user comes from ConnectionClass rather than from a User request parameter as in
            // the base operations. It therefore matches the user suffix in this handler's cache
            // key.
            string user = ConnectionClass.GetCurrentUser();

            // Joins the four values with underscores, using DateTime's default string form for
            // modified. The same key ties together the start, cache-miss and done log entries.
            string logId = $"{id}_{type}_{modified}_{user}";

            if (Caching.Cache.PersistedFiltersConfiguration.Enabled)
            {
                entry.Expires = Caching.Cache.PersistedFiltersConfiguration.AbsoluteExpiration;
                entry.Cacheability = Caching.Cache.PersistedFiltersConfiguration.Cacheability;
            }

            else
                entry.Cacheability = System.Web.HttpCacheability.NoCache;

            Logging.Instance.WriteToLog(LoggingCategoryType.App, "FormRuntime", nameof(GetPersistedFilters), logId, LogType.Unknown);
            // On a miss the filters are built and stored without the app-pool or authentication
            // check that the base operations apply.
            string persistedFilters = Caching.Cache.GetPersistedFilters(id, type, modified, user);

            if (string.IsNullOrEmpty(persistedFilters))
            {
                Logging.Instance.WriteToLog(LoggingCategoryType.App, "FormRuntime", nameof(GetPersistedFilters) + "-NotCached", logId, LogType.Warning);
                persistedFilters = BuildPersistedFilters(id, type, modified, user);
                Caching.Cache.SetPersistedFilters(id, type, modified, user, persistedFilters);
            }

            Logging.Instance.WriteToLog(LoggingCategoryType.App, "FormRuntime", nameof(GetPersistedFilters) + "-Done", logId, LogType.Unknown);
            return persistedFilters;
        }

        /// <summary>
        /// Same flow as GetPersistedFilters for parameter data. After the value is resolved,
        /// Caching.Cache also adjusts the live response, a step the filters operation does not
        /// take.
        /// </summary>
        protected string GetPersistedParameters(HttpContext context, HandlerCacheEntry entry)
        {
            Guid id = new Guid(context.Request["ID"]);
            string type = context.Request["Type"];
            DateTime modified = new DateTime(long.Parse(context.Request["Modified"]), DateTimeKind.Utc);
            string user = ConnectionClass.GetCurrentUser();

            string logId = $"{id}_{type}_{modified}_{user}";

            if (Caching.Cache.PersistedParametersConfiguration.Enabled)
            {
                entry.Expires = Caching.Cache.PersistedParametersConfiguration.AbsoluteExpiration;
                entry.Cacheability = Caching.Cache.PersistedParametersConfiguration.Cacheability;
            }

            else
                entry.Cacheability = System.Web.HttpCacheability.NoCache;

            Logging.Instance.WriteToLog(LoggingCategoryType.App, "FormRuntime", nameof(GetPersistedParameters), logId, LogType.Unknown);
            string persistedParameters = Caching.Cache.GetPersistedParameters(id, type, modified, user);

            if (string.IsNullOrEmpty(persistedParameters))
            {
                Logging.Instance.WriteToLog(LoggingCategoryType.App, "FormRuntime", nameof(GetPersistedParameters) + "-NotCached", logId, LogType.Warning);
                persistedParameters = BuildPersistedParameters(id, type, modified, user);
                Caching.Cache.SetPersistedParameters(id, type, modified, user, persistedParameters);
            }

            Caching.Cache.ConfigurePersistedParametersResponse(context.Response);
            Logging.Instance.WriteToLog(LoggingCategoryType.App, "FormRuntime", nameof(GetPersistedParameters) + "-Done", logId, LogType.Unknown);
            return persistedParameters;
        }
    }
}
