/*
 * Wraps SharePoint client object model (CSOM) work on webs: finding the current web and its child
 * webs, creating, updating and deleting webs, uninstalling app instances, and changing permissions
 * and navigation links. There are two calling styles. Methods without a plan context use the
 * Context given to the constructor and run their own ExecuteQuery. Plan-context methods read their
 * inputs from the dynamic PlanData, queue requests on the shared ClientContext, and execute only
 * when IsTerminal is true. They write results back into PlanData (Web, WebCollection,
 * NavigationNodes, SecurableObject, CreateOrUpdateFields), so a typical chain is GetWebQuery, then
 * GetSubWebs, then an update, delete or permission method that picks its web from WebCollection or
 * Web.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Globalization;
using Microsoft.SharePoint.Client;
using SourceCode.SharePoint15.Client.Shared;
using SourceCode.SharePoint15.Client.Objects;
using SourceCode.SmartObjects.Services.SharePoint.Extensions.System.GenericsExtensions;
using SourceCode.SharePoint15.Client.Properties;
using System.Net;
using SourceCode.Logging;

namespace SourceCode.SharePoint15.Client.CSOMFunctions
{
    // SourceCode.Web (the password helper) would hide the SharePoint web here.
    using Web = Microsoft.SharePoint.Client.Web;

    public partial class WebFunctions
    {
        /// <summary>
        /// Connection used by every method that takes no plan context; the parameterless
        /// constructor leaves it null, so those methods need an instance built with a Context.
        /// </summary>
        private Context _context;

        /// <summary>
        /// One lambda parameter shared by BuildWebExpression and
        /// BuildWebBinaryExpressionForQueryFields. The property accesses in the predicate and the
        /// Where lambda must use this same ParameterExpression instance, or the lambda would refer
        /// to a parameter it does not declare.
        /// </summary>
        private static readonly ParameterExpression _webQueryParameter = Expression.Parameter(typeof(Web), "Parameter Expression");
        public Authentication.Authenticate Auth = new Authentication.Authenticate();

        public WebFunctions() { }

        public WebFunctions(Context context)
        {
            _context = context;
        }

        /// <summary>
        /// This method tries and fetches a sub web with the specified relative url. If its does not find such a subweb then it return null.
        /// </summary>
        /// <param name="webRelativeUrl"></param>
        /// <returns></returns>
        public Web TryAndGetWeb(string webRelativeUrl)
        {
            // Loads default web properties plus HasUniqueRoleAssignments and Url, the same set the
            // fallback lookup in the overload loads.
            return TryAndGetWeb(webRelativeUrl, true, w => w.HasUniqueRoleAssignments, w => w.Url);
        }

        /// <summary>
        /// This method tries and fetches a sub web with the specified relative url. 
        /// If its does not find such a subweb then it return null.        
        /// </summary>
        /// <param name="webRelativeUrl"></param>
        /// <param name="incldudeDefaultProperties"></param>
        /// <returns></returns>
        public Web TryAndGetWeb(string webRelativeUrl, bool incldudeDefaultProperties, params Expression<Func<Web, object>>[] retrievals)
        {
            // Normalised so it can be compared with ServerRelativeUrl in the server-side filter;
            // the fallback lookup below receives this normalised value too.
            webRelativeUrl = UrlFunctions.GetFormattedRelativeUrl(webRelativeUrl); //lets confirm its in the right format

            // The Where clause becomes part of the CSOM request, so the server returns only direct
            // child webs of the context web whose ServerRelativeUrl equals the value exactly.
            // IncludeWithDefaultProperties adds the retrievals to the default properties, while
            // Include loads only the listed ones.
            var webs = incldudeDefaultProperties
                                 ? _context.ClientContext.LoadQuery(_context.ClientContext.Web.Webs.Where(web => web.ServerRelativeUrl == webRelativeUrl).IncludeWithDefaultProperties(retrievals))
                                 : _context.ClientContext.LoadQuery(_context.ClientContext.Web.Webs.Where(web => web.ServerRelativeUrl == webRelativeUrl).Include(retrievals));
            _context.ClientContext.ExecuteQuery();

            if (webs.Any()) return webs.First();

            // Try again with subweb collection as well, due to API not doing full url
            var webCollection = GetSubWebs(new[] { new RuntimeField("K2_Int_SubSiteRelativeUrl", webRelativeUrl) }, incldudeDefaultProperties, retrievals);
            // Fallback: loads every direct child web and keeps those whose ServerRelativeUrl ends
            // with the value, escaped or unescaped, ignoring case. A value that is only the tail
            // of a child's full path can therefore still match.
            if (webCollection.Any()) return webCollection.First();

            // Neither the exact match nor the suffix match found a child web.
            return null;
        }

        /// <summary>
        /// This method creates a site Under the Web.
        /// </summary>
        /// <param name="clientExecutionPlanContext"></param>
        /// <returns></returns>
        public Web CreateWeb(IClientExecutionPlanContext clientExecutionPlanContext)
        {
            // Casts on these dynamic plan-data values are checked only at run time.
            dynamic configurationObject = clientExecutionPlanContext.PlanData;

            string title = configurationObject.WebTitle;
            string description = configurationObject.Description;

            string relativeUrl = configurationObject.RelativeUrl;
            var webTemplate = (WebTemplate)configurationObject.WebTemplate;
            var webRetrievals = (Expression<Func<Web, object>>[])configurationObject.WebRetrievals;
            var inheritPermissions = (bool?)configurationObject.InheritPermissions;
            var displayOnParentQuickLaunch = (bool?)configurationObject.DisplayOnParentQuickLaunch;
            var displayOnParentTopLinkBar = (bool?)configurationObject.DisplayOnParentTopLinkBar;
            var displayOnParentTopLinkBarInheritLinks = (bool?)configurationObject.DisplayOnParentTopLinkBar;
            var ignoreSiteIfExists = (bool?)configurationObject.IgnoreSiteIfExists;
            var webNavigationNodes = (IEnumerable<NavigationNode>)configurationObject.NavigationNodes;

            // A template is required; every other option gets a default below when the plan leaves
            // it null.
            if (webTemplate == null) throw new ArgumentNullException(String.Format(CultureInfo.InvariantCulture, Resources.error_WebTemplateNotFound));
            // Defaults: inherit parent permissions, no quick-launch link, a top link bar link, and
            // no shared navigation.
            if (inheritPermissions == null) inheritPermissions = true;
            if (displayOnParentQuickLaunch == null) displayOnParentQuickLaunch = false;
            if (displayOnParentTopLinkBar == null) displayOnParentTopLinkBar = true;
            if (displayOnParentTopLinkBarInheritLinks == null) displayOnParentTopLinkBarInheritLinks = false;

            Web newWeb;
            IEnumerable<Web> existingWebs;
            // Builds the new web's server-relative path, which the catch branch needs for its
            // lookup. Under the root web ("/") the relative URL is used unchanged; otherwise
            // UrlFunctions joins it to the parent's path. The parent's ServerRelativeUrl must
            // already be loaded, because CSOM throws when an unloaded property is read.
            String absoulteUrl = clientExecutionPlanContext.Context.ClientContext.Web.ServerRelativeUrl.Equals("/")
                                        ? relativeUrl
                                        : UrlFunctions.CombineRelativeUrl(clientExecutionPlanContext.Context.ClientContext.Web.ServerRelativeUrl,
                                                                        relativeUrl);
            String webRelativeUrl = UrlFunctions.GetFormattedRelativeUrl(absoulteUrl);



            // Puts creation and the fallback lookup into one server-side try/catch, so both travel
            // in the single ExecuteQuery below. If Add fails on the server, the catch query runs
            // instead and the failure is recorded on exl rather than thrown.
            var exl = new ExceptionHandlingScope(clientExecutionPlanContext.Context.ClientContext);
            using (exl.StartScope())
            {
                using (exl.StartTry())
                {
                    // The new web inherits permissions according to the defaulted flag and is
                    // created from the template's Name.
                    var creationInformation = new WebCreationInformation
                                                  {
                                                      Description = description,
                                                      Title = title,
                                                      Url = UrlFunctions.GetFormattedRelativeUrl(relativeUrl, false),
                                                      UseSamePermissionsAsParentSite = inheritPermissions.Value,
                                                      WebTemplate = webTemplate.Name
                                                  };
                    // Webs.Add only returns a client proxy; nothing exists on the server until
                    // ExecuteQuery, so the property changes and navigation links below are queued
                    // in the same batch.
                    newWeb = clientExecutionPlanContext.Context.ClientContext.Web.Webs.Add(creationInformation);
                    // Initialize with some defaults
                    newWeb.QuickLaunchEnabled = true;
                    // UseShared makes the new web show its parent's top link bar; it is taken from
                    // the inherit-links flag, which defaults to false.
                    newWeb.Navigation.UseShared = displayOnParentTopLinkBarInheritLinks.Value;
                    newWeb.Update();

                    // A link to the new web is added on the parent when either display flag is on.
                    // With the defaults (top link bar true) this branch runs.
                    if (displayOnParentQuickLaunch.Value || displayOnParentTopLinkBar.Value)
                    {
                        var webNavNode = new NavigationNodeCreationInformation();
                        webNavNode.Title = title;
                        // Absolute link target: the context URL as formatted by UrlFunctions,
                        // followed by the new web's leaf URL.
                        webNavNode.Url =
                            UrlFunctions.GetFormattedRelativeUrl(clientExecutionPlanContext.Context.ClientContext.Url, false, true) +
                            UrlFunctions.GetFormattedRelativeUrl(creationInformation.Url, false);
                        webNavNode.AsLastNode = true;
                        // Parent links are added only when the parent keeps its own navigation.
                        // Reading UseShared requires the parent's Navigation to be loaded. When
                        // either flag is on, both the top link bar and the quick launch get the
                        // link; the two flags are not checked separately.
                        if (!clientExecutionPlanContext.Context.ClientContext.Web.Navigation.UseShared)
                        {
                            if (clientExecutionPlanContext.Context.ClientContext.Web.Navigation.TopNavigationBar != null)
                            {
                                clientExecutionPlanContext.Context.ClientContext.Web.Navigation.TopNavigationBar.Add(webNavNode);
                            }
                            if (clientExecutionPlanContext.Context.ClientContext.Web.Navigation.QuickLaunch != null)
                            {
                                // Quick-launch placement depends on the NavigationNodes in plan
                                // data, which GetWebNavigationQuickLaunchNodesQuery stores. That
                                // value must be set here, because ToList throws on null. With
                                // exactly one node the link becomes its child; with zero or
                                // several nodes it goes at the end of the parent's top-level quick
                                // launch.
                                var navigationNodes = webNavigationNodes.ToList();
                                if (navigationNodes.Count == 1)
                                {
                                    // Try to find intended child node and add new one as sub-node
                                    var intendedTarget = navigationNodes.FirstOrDefault();
                                    if (intendedTarget != null) intendedTarget.Children.Add(webNavNode);
                                }
                                else
                                {
                                    clientExecutionPlanContext.Context.ClientContext.Web.Navigation.QuickLaunch.Add(webNavNode);
                                }
                            }
                        }
                    }
                    // A second Update commits the navigation setting, and the Load requests
                    // WebRetrievals so the created web's properties come back in the same round
                    // trip.
                    newWeb.Update();
                    clientExecutionPlanContext.Context.ClientContext.Load(newWeb, webRetrievals);
                }

                using (exl.StartCatch())
                {
                    // Runs on the server only if the try block failed. It looks for an existing
                    // child web at the computed path, so the ignore-if-exists option can return
                    // that web without another request.
                    existingWebs = clientExecutionPlanContext.Context.ClientContext.LoadQuery(clientExecutionPlanContext.Context.ClientContext.Web.Webs.Where(web => web.ServerRelativeUrl == webRelativeUrl).IncludeWithDefaultProperties(webRetrievals));
                }
            }
            // One round trip executes the whole scope: the creation, the navigation changes and,
            // on failure, the catch lookup.
            clientExecutionPlanContext.Context.ClientContext.ExecuteQuery();

            // Server errors surface through exl, not as exceptions. This one server error code
            // gets special handling, and any other error is rethrown as a plain Exception carrying
            // the server's message.
            if (exl.HasException)
            {
                if (exl.ServerErrorCode.Equals(-2147024713))
                {
                    // With IgnoreSiteIfExists true, the web found by the catch query replaces
                    // newWeb and no error is raised. If that query found nothing, newWeb stays the
                    // proxy returned by Add.
                    if (ignoreSiteIfExists != null && ignoreSiteIfExists.Value)
                    {
                        var webs = existingWebs.ToList();
                        if (webs.Any())
                        {
                            newWeb = webs.FirstOrDefault();
                            clientExecutionPlanContext.Logger.LogDebugMessage("WebFunctions.CreateSite",
                                string.Format(
                                    "IngoreSiteIfExists flag triggered for exception: {0}", exl.ErrorMessage));
                        }
                    }
                    else
                    {
                        // Without the ignore flag this code is reported with the
                        // web-already-exists resource message, and the server message is kept as
                        // the inner exception.
                        throw new Exception(string.Format(CultureInfo.InvariantCulture, Resources.error_WebAlreadyExist,
                            relativeUrl), new Exception(exl.ErrorMessage));
                    }
                }
                else
                {
                    throw new Exception(string.Format("{0}", exl.ErrorMessage));
                }
            }

            // Ensure SMO has the just created web for next actions
            configurationObject.Web = newWeb;

            return newWeb;
        }

        /// <summary>
        /// This method loads the navigation nodes from the navigation nodes query of the plan data.
        /// </summary>
        /// <param name="clientExecutionPlanContext"></param>
        /// <returns></returns>
        public IEnumerable<NavigationNode> GetWebNavigationQuickLaunchNodesQuery(IClientExecutionPlanContext clientExecutionPlanContext)
        {
            dynamic configurationObject = clientExecutionPlanContext.PlanData;
            // LoadQuery only registers the query built elsewhere in the plan. When the step is not
            // terminal, the returned sequence stays empty until a later step calls ExecuteQuery.
            // It is still stored in NavigationNodes right away, so CreateWeb or
            // RemoveListFromRecentNavigationNodeCollection can read it once the batch has run.
            IQueryable<NavigationNode> navigationNodesQuery = configurationObject.NavigationNodesQuery;

            IEnumerable<NavigationNode> navigationNodes = clientExecutionPlanContext.Context.ClientContext.LoadQuery(navigationNodesQuery);
            if (clientExecutionPlanContext.IsTerminal)
            {
                clientExecutionPlanContext.Context.ClientContext.ExecuteQuery();
            }

            configurationObject.NavigationNodes = navigationNodes;
            return navigationNodes;
        }

        /// <summary>
        /// This method fetches the all the Sub Webs under the Current Web
        /// </summary>
        /// <returns></returns>
        public Web[] GetSubWebs()
        {
            // Loads only the listed properties, without defaults, for every direct child web; no
            // filter is applied.
            return GetSubWebs(false, w => w.Description,
                   w => w.Id,
                   w => w.Title,
                   w => w.HasUniqueRoleAssignments,
                   w => w.Url,
                   w => w.ServerRelativeUrl);
        }

        public Web[] GetSubWebs(RuntimeField[] filterFields)
        {
            // Filtered lookup with the default properties plus HasUniqueRoleAssignments and Url.
            return GetSubWebs(filterFields, true, w => w.HasUniqueRoleAssignments,
                   w => w.Url);
        }

        public Web[] GetSubWebs(RuntimeField[] filterFields, params Expression<Func<Web, object>>[] retrievals)
        {
            // Filtered lookup that loads only the given retrievals, without default properties.
            return GetSubWebs(filterFields, false, retrievals);
        }

        public void RemoveApp(IClientExecutionPlanContext clientExecutionPlanContext)
        {
            dynamic configurationObject = clientExecutionPlanContext.PlanData;
            Guid productId = configurationObject.K2AppId;
            // Makes two round trips whatever IsTerminal says: the first loads the instances for
            // the product id read from plan data, the second uninstalls only those whose Status is
            // Installed.
            ClientObjectList<AppInstance> appInstanceCollection = clientExecutionPlanContext.Context.ClientContext.Web.GetAppInstancesByProductId(productId);
            clientExecutionPlanContext.Context.ClientContext.Load(appInstanceCollection);
            clientExecutionPlanContext.Context.ClientContext.ExecuteQuery();
            foreach (var app in appInstanceCollection)
            {
                if (app.Status == AppInstanceStatus.Installed)
                {
                    app.Uninstall();
                }
            }
            clientExecutionPlanContext.Context.ClientContext.ExecuteQuery();
        }

        public Objects.ApplicationInfo GetAppInstance(Guid productId)
        {
            ClientObjectList<AppInstance> appInstanceCollection = _context.ClientContext.Web.GetAppInstancesByProductId(productId);
            _context.ClientContext.Load(appInstanceCollection);
            _context.ClientContext.ExecuteQuery();

            // ApplicationInstance is the first instance returned for the product id, or null when
            // the list is empty.
            return new Objects.ApplicationInfo()
            {
                ApplicationInstance = appInstanceCollection.FirstOrDefault()
            };
        }

        /// <summary>
        /// This method fetches the Sub Webs.
        /// </summary>        
        /// <returns></returns>
        public IEnumerable<Web> GetSubWebs(IClientExecutionPlanContext clientExecutionPlanContext)
        {
            // Cast to the concrete class for PropertyExistsInPlanData; any other implementation of
            // the interface fails with InvalidCastException here.
            var clientExecutionPlanContextConfigurationAPI = (ClientExecutionPlanContext) clientExecutionPlanContext;

            dynamic configurationObject = clientExecutionPlanContext.PlanData;
            IQueryable<Web> webQuery = configurationObject.WebQuery;

            IList<QueryField> queryFields = configurationObject.QueryFields;

            // WebQuery is normally the filtered query from GetWebQuery; on a non-terminal step the
            // unexecuted sequence is stored at the end of the method.
            IEnumerable<Web> webCollection = clientExecutionPlanContext.Context.ClientContext.LoadQuery(webQuery);
            if (clientExecutionPlanContext.IsTerminal)
            {
                clientExecutionPlanContext.Context.ClientContext.ExecuteQuery();
                var list = webCollection as List<Web> ?? webCollection.ToList();

                // Null means the plan did not set IgnoreMissingSubSite. Only an explicit false
                // turns an empty rerun result into an error below.
                bool? ignoreSiteIfNotExists = null;
                if (clientExecutionPlanContextConfigurationAPI.PropertyExistsInPlanData("IgnoreMissingSubSite"))
                {
                    ignoreSiteIfNotExists = (bool?)configurationObject.IgnoreMissingSubSite;
                }

                // Because && binds tighter than ||, this is true when QueryFields is null, or when
                // it is empty and IgnoreMissingSubSite is unset. In both cases the loaded list is
                // returned as is.
                if (queryFields == null || queryFields.Count == 0 && ignoreSiteIfNotExists == null)
                {
                    configurationObject.WebCollection = list;
                    return list;
                }

                // Only an empty server-side result can start the rerun; a non-empty result falls
                // through to the end unchanged.
                if (!list.Any())
                {
                    //Reload the Sub Webs again with Title, prefer over LINQ query
                    if (configurationObject.ForceCaseSensitivityRerun)
                    {
                        // When ForceCaseSensitivityRerun is true, every direct child web
                        // (Web.Webs, not the current-user query from BuildWebExpression) is loaded
                        // with WebRetrievals plus defaults. The result is then filtered on the
                        // client by CsomFilters.FilterWebs using the same QueryFields.
                        Expression<Func<Web, object>>[] retrievalsTitleFetch = configurationObject.WebRetrievals;
                        webCollection = clientExecutionPlanContext.Context.ClientContext.LoadQuery(clientExecutionPlanContext.Context.ClientContext.Web.Webs.IncludeWithDefaultProperties(retrievalsTitleFetch));
                        clientExecutionPlanContext.Context.ClientContext.ExecuteQuery();

                        // Query now in context
                        var webCollectionFilters = new CsomFilters();
                        var newListWebs = webCollectionFilters.FilterWebs(webCollection, queryFields);

                        // If empty result and missing sub sites are not ignored, then throw error saying web not found.
                        if (!newListWebs.Any() && ignoreSiteIfNotExists != null && ignoreSiteIfNotExists == false)
                        {
                            // The message combines the not-found resource text for "web" with a
                            // description of the query fields; it is logged before the
                            // ArgumentException is thrown.
                            string queryFieldsPropertiesAsString = queryFields.GetQueryFieldsPropertiesAsString();
                            string errorString = string.Format("{0} {1}", string.Format(Resources.error_SharePointObjectNotFound, "web"), queryFieldsPropertiesAsString);
                            clientExecutionPlanContext.Logger.LogErrorMessage("GetSubWebs", errorString);
                            throw new ArgumentException(errorString);
                        }

                        // The client-filtered result replaces WebCollection, so later steps such
                        // as UpdateWeb or DeleteSubWeb act on it.
                        configurationObject.WebCollection = newListWebs;

                        return newListWebs;
                    }
                }
                // Reached with a non-empty result, or with an empty one when no rerun was
                // requested. An empty list is stored without error here, even when
                // IgnoreMissingSubSite is false.
                configurationObject.WebCollection = list;

                return list;
            }
            // Non-terminal step: the stored sequence fills only when a later step runs
            // ExecuteQuery.
            configurationObject.WebCollection = webCollection;
            return webCollection;
        }

        /// <summary>
        /// This method builds queryable for the web object.
        /// </summary>
        /// <param name="clientExecutionPlanContext"></param>
        /// <returns></returns>
        public IQueryable<Web> GetWebQuery(IClientExecutionPlanContext clientExecutionPlanContext)
        {
            return BuildWebExpression(clientExecutionPlanContext);
        }

        /// <summary>
        /// This method builds the web expression based on the webRetrievals and query fields of the Client Plan Execution Context.
        /// </summary>
        /// <param name="clientExecutionPlanContext"></param>
        /// <returns></returns>
        private IQueryable<Web> BuildWebExpression(IClientExecutionPlanContext clientExecutionPlanContext)
        {
            dynamic configurationObject = clientExecutionPlanContext.PlanData;
            Expression<Func<Web, object>>[] webRetrievals = configurationObject.WebRetrievals;

            // Starts from the webs that GetSubwebsForCurrentUser returns (null query options),
            // with default properties plus WebRetrievals. This is a deferred CSOM query, so
            // nothing is sent yet.
            IQueryable<Web> subWeb = clientExecutionPlanContext.Context.ClientContext.Web.GetSubwebsForCurrentUser(null)
                                                                    .IncludeWithDefaultProperties(webRetrievals);

            IEnumerable<QueryField> queryFields = configurationObject.QueryFields;

            // With null or empty QueryFields, or no predicate built, the query is returned
            // unfiltered.
            if (queryFields != null)
            {
                if (queryFields.Any())
                {
                    var conditionParameter = _webQueryParameter;
                    var binaryPredicateExpression = BuildWebBinaryExpressionForQueryFields(clientExecutionPlanContext);
                    if (binaryPredicateExpression != null)
                    {
                        // Builds Queryable.Where(subWeb, p => predicate) by hand because the
                        // predicate is an expression tree assembled at run time. The lambda's
                        // parameter is the shared _webQueryParameter that the predicate's property
                        // accesses use.
                        MethodCallExpression whereCallExpression = Expression.Call(
                                                typeof(Queryable),
                                                "Where",
                                                new[] {subWeb.ElementType},
                                                subWeb.Expression,
                                                Expression.Lambda<Func<Web, bool>>(binaryPredicateExpression, new[] {conditionParameter}));

                        // CreateQuery on the CSOM provider wraps the new expression, so the filter
                        // is sent as part of the server request rather than applied locally.
                        subWeb = subWeb.Provider.CreateQuery<Web>(whereCallExpression);
                    }
                }
            }

            return subWeb.AsQueryable();
        }

        /// <summary>
        /// This method builds the Binary Expression between the query fields inputed to the method for the web.
        /// </summary>
        /// <param name="clientExecutionPlanContext"></param>
        /// <returns></returns>
        private BinaryExpression BuildWebBinaryExpressionForQueryFields(IClientExecutionPlanContext clientExecutionPlanContext)
        {
            dynamic configurationObject = clientExecutionPlanContext.PlanData;
            IEnumerable<QueryField> queryFields = configurationObject.QueryFields;

            Expression leftExpression = null, propertyExp = null, constantExp = null;
            BinaryExpression bodyExpression = null;

            // Each recognised field adds one comparison, joined left to right with AndAlso. For
            // example, Title equals "HR" followed by ID not equal to g gives (Title == "HR")
            // AndAlso (Id != g).
            foreach (QueryField queryField in queryFields)
            {
                // Property names match regardless of case, so "RelativeUrl", "relativeurl" and
                // "RELATIVEURL" all select the ServerRelativeUrl comparison.
                switch (queryField.PropertyName.ToUpperInvariant())
                {
                    case "ID":
                        propertyExp = Expression.Property(_webQueryParameter, "Id");
                        // A value that is not a GUID makes new Guid throw FormatException while
                        // the query is being built.
                        constantExp = Expression.Constant(new Guid(queryField.PropertyValue.ToString()));
                        break;
                    case "RELATIVEURL":
                        // The value is formatted and then unescaped, so an encoded path such as
                        // "my%20site" is compared as "my site".
                        string decodedRelativeUrl = UrlFunctions.UnescapeUrl(UrlFunctions.GetFormattedRelativeUrl(queryField.PropertyValue.ToString()));
                        propertyExp = Expression.Property(_webQueryParameter, "ServerRelativeUrl");
                        constantExp = Expression.Constant(decodedRelativeUrl);
                        break;
                    case "TITLE":
                        propertyExp = Expression.Property(_webQueryParameter, "Title");
                        constantExp = Expression.Constant(queryField.PropertyValue.ToString());
                        break;
                }

                if (propertyExp != null)
                {
                    switch (queryField.QueryFieldOperator)
                    {
                        // Equals and NotEquals are the operators that produce a comparison.
                        case QueryFieldOperator.Equals:
                            bodyExpression = Expression.Equal(propertyExp, constantExp);
                            break;
                        case QueryFieldOperator.NotEquals:
                            bodyExpression = Expression.NotEqual(propertyExp, constantExp);
                            break;
                    }
                }

                if (leftExpression != null)
                {
                    bodyExpression = Expression.AndAlso(leftExpression, bodyExpression);
                }

                leftExpression = bodyExpression;
            }

            // Null when QueryFields is empty, which BuildWebExpression treats as "no filter".
            return bodyExpression;
        }

        /// <summary>
        /// This method fetches the sub webs under the current web collection.
        /// </summary>
        /// <param name="includeDefaultProperties"></param>
        /// <param name="filterFields"></param>
        /// <param name="retrievals"></param>
        /// <returns></returns>
        public Web[] GetSubWebs(RuntimeField[] filterFields, bool includeDefaultProperties, params Expression<Func<Web, object>>[] retrievals)
        {
            // Every direct child web is fetched from the server first and filtered in memory
            // afterwards, so the cost grows with the number of children.
            IEnumerable<Web> webs = includeDefaultProperties
                                         ? _context.ClientContext.LoadQuery(_context.ClientContext.Web.Webs.IncludeWithDefaultProperties(retrievals))
                                         : _context.ClientContext.LoadQuery(_context.ClientContext.Web.Webs.Include(retrievals));

            _context.ClientContext.ExecuteQuery();
            // A null or empty filter list returns all loaded child webs.
            if (filterFields == null || !filterFields.Any()) return webs.ToArray();

            // Each filter narrows the previous result, so several filters act as a logical AND;
            // InternalName values other than the three below are ignored. The Title and Id filters
            // need those properties loaded, through the default properties or the retrievals.
            foreach (RuntimeField filterField in filterFields)
            {
                switch (filterField.InternalName)
                {
                    case "K2_Int_SubSiteRelativeUrl":
                        string decodedRelativeUrl = UrlFunctions.UnescapeUrl(UrlFunctions.GetFormattedRelativeUrl(filterField.Value.ToString()));
                        // The formatted value may match as a case-insensitive suffix in either its
                        // escaped or unescaped form. So "/sites/a/My%20Site" matches "My Site",
                        // and the other way round.
                        webs = webs.Where(web => web.ServerRelativeUrl.EndsWith(UrlFunctions.GetFormattedRelativeUrl(filterField.Value.ToString()), StringComparison.OrdinalIgnoreCase)
                                                 || web.ServerRelativeUrl.EndsWith(decodedRelativeUrl, StringComparison.OrdinalIgnoreCase));
                        break;
                    case "Id":
                        // The GUID is parsed inside the lambda, so a malformed value throws
                        // FormatException only when ToArray runs the filter.
                        webs = webs.Where(web => web.Id.Equals(new Guid(filterField.Value.ToString())));
                        break;
                    case "Title":
                        webs = webs.Where(web => web.Title.Equals(filterField.Value.ToString(), StringComparison.OrdinalIgnoreCase));
                        break;
                }
            }

            // ToArray runs the deferred Where chain once over the already-loaded webs.
            return webs.ToArray();
        }

        /// <summary>
        /// This method fetches the Web.
        /// </summary>
        /// <returns></returns>
        public Web GetWeb()
        {
            Web web = _context.ClientContext.Web;

            // One round trip loads five properties of the context's own web.
            _context.ClientContext.Load(web,
                w => w.HasUniqueRoleAssignments,
                w => w.ServerRelativeUrl,
                w => w.WebTemplate,
                w => w.Url,
                w => w.Title);
            _context.ClientContext.ExecuteQuery();

            return web;
        }

        /// <summary>
        /// This method fetches the Web
        /// </summary>
        /// <param name="clientExecutionPlanContext"></param>
        /// <returns></returns>
        public Web GetWeb(IClientExecutionPlanContext clientExecutionPlanContext)
        {
            dynamic configurationObject = clientExecutionPlanContext.PlanData;
            Web web = clientExecutionPlanContext.Context.ClientContext.Web;
            Expression<Func<Web, object>>[] retrievals = configurationObject.WebRetrievals;
            // Queues a load of WebRetrievals on the context web; on a non-terminal step, the Web
            // stored in plan data fills only after a later ExecuteQuery.
            clientExecutionPlanContext.Context.ClientContext.Load(web, retrievals);
            if (clientExecutionPlanContext.IsTerminal)
            {
                clientExecutionPlanContext.Context.ClientContext.ExecuteQuery();
            }
            configurationObject.Web = web;
            return web;
        }

        /// <summary>
        /// This method fetches all Sub webs under the current web and returns it as a collection.
        /// </summary>
        /// <returns></returns>
        public HashSet<Web> GetWebs(IClientExecutionPlanContext clientExecutionPlanContext)
        {
            // Collects the context web and its descendants into a HashSet under the plan-data
            // member webcollection. That lower-case member is separate from WebCollection, which
            // the other methods use.
            dynamic configurationObject = clientExecutionPlanContext.PlanData;
            configurationObject.webcollection = new HashSet<Web>();
            // An empty URL tells the helper to start from the plan's own context web.
            GetWebs(clientExecutionPlanContext, string.Empty);
            return configurationObject.webcollection;
        }

        /// <summary>
        /// This method is the helper function to fetch all sub webs
        /// </summary>
        /// <param name="clientExecutionPlanContext"></param>
        /// <param name="url"></param>
        private void GetWebs(IClientExecutionPlanContext clientExecutionPlanContext, string url = "")
        {
            try
            {
                dynamic configurationObject = clientExecutionPlanContext.PlanData;
                var webCollection = configurationObject.webcollection;
                Expression<Func<Web, object>>[] retrievals = configurationObject.WebRetrievals;

                Web subWeb;
                // An empty URL means the plan's context web, which is added to the set only on a
                // terminal step once it has been loaded.
                if (url == string.Empty)
                {
                    subWeb = clientExecutionPlanContext.Context.ClientContext.Web;
                    clientExecutionPlanContext.Context.ClientContext.Load(subWeb, retrievals);
                    if (clientExecutionPlanContext.IsTerminal)
                    {
                        clientExecutionPlanContext.Context.ClientContext.ExecuteQuery();
                        configurationObject.webcollection.Add(subWeb);
                    }
                }
                else
                {
                    // Each descendant URL gets its own ClientContext, because a ClientContext is
                    // bound to one site URL. Anonymous mode keeps CSOM from sending its own
                    // credentials, and form-digest handling is off, so only the bearer header
                    // added below authenticates requests.
                    var persistentContext = new ClientContext(url);
                    persistentContext.AuthenticationMode = ClientAuthenticationMode.Anonymous;
                    persistentContext.FormDigestHandlingEnabled = false;

                    // Add event handler for adding the authorization header; the token expires so this needs to be updated
                    // for each request. Since the searching may take a while, do so for each request.
                    persistentContext.ExecutingWebRequest += (oSender, webRequestEventArgs) =>
                                                                 webRequestEventArgs.WebRequestExecutor.RequestHeaders["Authorization"] = "Bearer " +  clientExecutionPlanContext.Context.OAuthToken;

                    subWeb = persistentContext.Web;
                    persistentContext.Load(subWeb, retrievals);
                    if (clientExecutionPlanContext.IsTerminal)
                    {
                        persistentContext.ExecuteQuery();
                    }
                }

                // AreItemsAvailable is true only when the Webs collection was retrieved, so
                // WebRetrievals must request Webs, with Url two levels deep, or no descendants are
                // visited.
                if (subWeb.Webs.AreItemsAvailable)
                {
                    // Trace for root R with child C, grandchild G and great-grandchild H: the
                    // first call adds R, C and G, then recurses on G's URL. That call loads G
                    // again without adding it, and adds H together with any children of H.
                    foreach (Web web in subWeb.Webs)
                    {
                        configurationObject.webcollection.Add(web);

                        foreach (Web webSubWeb in web.Webs)
                        {
                            configurationObject.webcollection.Add(webSubWeb);
                            GetWebs(clientExecutionPlanContext, webSubWeb.Url);
                        }
                    }
                }
                configurationObject.webcollection = webCollection;

            }
            catch (WebException e)
            {
                // Only an Unauthorized response is swallowed; other WebExceptions, and those
                // without a response, are rethrown. The denied site's URL is logged with the
                // client.svc endpoint path removed, its subtree is skipped, and webs already
                // collected stay in the set.
                var response = (HttpWebResponse)e.Response;
                if (response == null || response.StatusCode != HttpStatusCode.Unauthorized) throw;
                clientExecutionPlanContext.Logger.LogInfoMessage("SourceCode.SmartObjects.Services.SharePoint.dll",
                                            string.Format(Resources.info_UserHasNoPermissionOnSite, 
                                            e.Response.ResponseUri.AbsoluteUri.Replace(@"_vti_bin/client.svc/ProcessQuery","")));
            }
        }

        /// <summary>
        /// This method fetches the sub web for the current plan execution context.
        /// </summary>
        /// <param name="clientExecutionPlanContext"></param>
        /// <returns></returns>        
        public Web GetSubWeb(IClientExecutionPlanContext clientExecutionPlanContext)
        {
            dynamic configurationObject = clientExecutionPlanContext.PlanData;
            Web web = clientExecutionPlanContext.Context.ClientContext.Web;
            Expression<Func<Web, object>>[] retrievals = configurationObject.WebRetrievals;

            // Loads the context's own web, not a child of it, with WebRetrievals, the same way
            // GetWeb with a plan context does.
            clientExecutionPlanContext.Context.ClientContext.Load(web, retrievals);
            if (clientExecutionPlanContext.IsTerminal)
            {
                clientExecutionPlanContext.Context.ClientContext.ExecuteQuery();
            }

            configurationObject.Web = web;
            return web;
        }

        /// <summary>
        /// This method fetches the Sub Web using the ID.
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public Web GetSubWeb(Guid id)
        {
            return GetSubWeb(id, false);
        }

        /// <summary>
        /// This method fetches the Sub Web using the ID and also says whether to throw an exception if not found or to return null.
        /// </summary>
        /// <param name="id"></param>
        /// <param name="returnNullIfNotExists"></param>
        /// <returns></returns>
        public Web GetSubWeb(Guid id, bool returnNullIfNotExists)
        {
            return GetSubWeb(id, returnNullIfNotExists, true,
                             w => w.HasUniqueRoleAssignments,
                             w => w.Url);
        }

        /// <summary>
        /// This method fetches the Sub Web for the web using the title.
        /// </summary>
        /// <param name="title"></param>
        /// <returns></returns>
        public Web GetSubWeb(string title)
        {
            // returnNullIfNotExists is false, so a title that matches no child web raises an
            // exception instead of returning null.
            return GetSubWeb(title, false);
        }

        public Web GetSubWeb(string title, bool returnNullIfNotExists)
        {
            // Loads the default properties plus HasUniqueRoleAssignments.
            return GetSubWeb(title, returnNullIfNotExists, true, w => w.HasUniqueRoleAssignments);
        }

        /// <summary>
        /// This method fetches the sub web using the title.
        /// </summary>
        /// <param name="title"></param>
        /// <param name="returnNullIfNotExists"></param>
        /// <param name="includeDefaultProperties"></param>
        /// <param name="retrievals"></param>
        /// <returns></returns>
        public Web GetSubWeb(string title, bool returnNullIfNotExists, bool includeDefaultProperties,
                             params Expression<Func<Web, object>>[] retrievals)
        {
            // First attempt: exact Title equality among direct child webs, evaluated by the
            // server.
            IEnumerable<Web> webCollection = includeDefaultProperties
                                                 ? _context.ClientContext.LoadQuery(_context.ClientContext.Web.Webs.Where(web => web.Title == title).IncludeWithDefaultProperties(retrievals))
                                                 : _context.ClientContext.LoadQuery(_context.ClientContext.Web.Webs.Where(web => web.Title == title).Include(retrievals));

            _context.ClientContext.ExecuteQuery();

            if (webCollection.Any()) return webCollection.First();

            // Second attempt: loads all direct child webs with default properties plus
            // HasUniqueRoleAssignments and Url, not the caller's retrievals, and matches Title
            // with OrdinalIgnoreCase. So "hr" finds a web titled "HR" here.
            webCollection = GetSubWebs(new[]
                                    {
                                        new RuntimeField("Title", title)
                                    });
            if (webCollection.Any()) return webCollection.First();
            if (returnNullIfNotExists) return null;
            // Both attempts found nothing and returnNullIfNotExists is false.
            throw new Exception(string.Format(CultureInfo.InvariantCulture, Resources.error_WebTitleNotFound, title));
        }

        /// <summary>
        /// This method deletes the current web.
        /// </summary>
        public void DeleteWeb()
        {
            // Deletes the context's own web at once, in a single round trip.
            _context.ClientContext.Web.DeleteObject();
            _context.ClientContext.ExecuteQuery();
        }

        /// <summary>
        /// This method deletes a subweb under the current web.
        /// </summary>
        /// <param name="clientExecutionPlanContext"></param>
        public void DeleteSubWeb(IClientExecutionPlanContext clientExecutionPlanContext)
        {
            dynamic configurationObject = clientExecutionPlanContext.PlanData;

            Web web;
            // The target is taken from WebCollection (filled by GetSubWebs) when that member
            // exists, otherwise from Web. More than one web is refused, so one call deletes at
            // most one site; an empty collection yields null and the ArgumentNullException below.
            if (((ClientExecutionPlanContext)clientExecutionPlanContext).PropertyExistsInPlanData("WebCollection"))
            {
                List<Web> webCollection = configurationObject.WebCollection;
                if (webCollection.Count > 1) throw new ArgumentException(Resources.error_DeleteSiteOperationOnSingleObject);
                web = webCollection.FirstOrDefault();
            }
            else
            {
                web = configurationObject.Web;
            }
            
            if (web == null) throw new ArgumentNullException("web");
            // The delete is only queued; it reaches the server in this step when terminal,
            // otherwise in a later step's ExecuteQuery.
            web.DeleteObject();

            if (clientExecutionPlanContext.IsTerminal)
            {
                clientExecutionPlanContext.Context.ClientContext.ExecuteQuery();
            }
        }

        /// <summary>
        /// This method updates the current web with the assigned values. One of the two values can be ignored.
        /// </summary>
        /// <param name="webRelativeUrl"></param>
        /// <param name="title"></param>
        /// <param name="description"></param>
        /// <returns></returns>
        public Web UpdateWeb(string webRelativeUrl, string title, string description, params Expression<Func<Web, object>>[] retrievals)
        {
            if (String.IsNullOrEmpty(webRelativeUrl))
            {
                throw new ArgumentNullException(String.Format(CultureInfo.InvariantCulture, Resources.error_WebUrlNotFound, webRelativeUrl));
            }

            Web web;
            // "/" means the context's own web; any other value is looked up among direct child
            // webs through TryAndGetWeb.
            if (webRelativeUrl.Equals("/"))
            {
                web = _context.ClientContext.Web;
            }
            else
            {
                // Calling with no params arguments passes an empty array, not null, so that call
                // takes the first branch and loads no extra properties. Only an explicit null
                // reaches the overload that loads default properties.
                web = retrievals != null ? TryAndGetWeb(webRelativeUrl, false, retrievals) : TryAndGetWeb(webRelativeUrl);
            }

            if (web != null)
            {
                // Null leaves a value unchanged, while an empty string is written to the web.
                if (title != null)
                {
                    web.Title = title;
                }

                if (description != null)
                {
                    web.Description = description;
                }

                web.Update();
                _context.ClientContext.ExecuteQuery();
            }
            else
            {
                throw new Exception(string.Format(CultureInfo.InvariantCulture, Resources.error_WebUrlNotFound, webRelativeUrl));
            }
            return web;
        }

        /// <summary>
        /// This method uninstalls the app instances with the specified product id.
        /// </summary>
        /// <param name="productId"></param>
        public void RemoveApp(Guid productId)
        {
            // Unlike the plan-based overload, this uninstalls every instance returned for the
            // product id, whatever its Status.
            ClientObjectList<AppInstance> appInstanceCollection = _context.ClientContext.Web.GetAppInstancesByProductId(productId);
            _context.ClientContext.Load(appInstanceCollection);
            _context.ClientContext.ExecuteQuery();
            foreach (var app in appInstanceCollection)
            {
                app.Uninstall();
            }
            _context.ClientContext.ExecuteQuery();
        }

        /// <summary>
        /// This method updates an existing Subweb for the current plan execution context.
        /// </summary>
        /// <param name="clientExecutionPlanContext"></param>        
        public Web UpdateWeb(IClientExecutionPlanContext clientExecutionPlanContext)
        {
            dynamic configurationObject = clientExecutionPlanContext.PlanData;

            string title = configurationObject.WebTitle;
            string description = configurationObject.WebDescription;
            string relativeUrl = configurationObject.RelativeUrl;
            Expression<Func<Web, object>>[] retrievals = configurationObject.WebRetrievals;

            Web web;

            // Same selection as DeleteSubWeb: WebCollection when present, limited to one web,
            // otherwise Web.
            if (((ClientExecutionPlanContext)clientExecutionPlanContext).PropertyExistsInPlanData("WebCollection"))
            {
                List<Web> webCollection = configurationObject.WebCollection;
                if (webCollection.Count > 1) throw new ArgumentException(Resources.error_UpdateSiteOperationOnSingleObject);
                web = webCollection.FirstOrDefault();
            }
            else
            {
                web = configurationObject.Web;
            }


            if (web != null)
            {
                // Here null and empty both leave a value unchanged, unlike the string-based
                // UpdateWeb, which writes empty strings.
                if (!string.IsNullOrEmpty(title))
                {
                    web.Title = title;
                }

                if (!string.IsNullOrEmpty(description))
                {
                    web.Description = description;
                }

                // The load of WebRetrievals and the update are queued in the same batch and run
                // together on ExecuteQuery, either now or in a later terminal step.
                clientExecutionPlanContext.Context.ClientContext.Load(web, retrievals);

                web.Update();
                if (clientExecutionPlanContext.IsTerminal)
                {
                    clientExecutionPlanContext.Context.ClientContext.ExecuteQuery();
                }
            }
            else
            {
                // The error names the RelativeUrl from plan data, because no web was available to
                // update.
                throw new Exception(string.Format(CultureInfo.InvariantCulture, Resources.error_WebUrlNotFound, relativeUrl));
            }
            return web;
        }

        /// <summary>
        /// This method adds the group or user permissions.
        /// </summary>
        /// <param name="clientExecutionPlanContext"></param>
        public void AddGroupOrUserPermissionForSite(IClientExecutionPlanContext clientExecutionPlanContext)
        {
            UpdateSitePermissions(clientExecutionPlanContext, false);
        }

        /// <summary>
        /// This method removes the group or User permissions.
        /// </summary>
        /// <param name="clientExecutionPlanContext"></param>
        public void RemoveGroupOrUserPermissionsFromSite(IClientExecutionPlanContext clientExecutionPlanContext)
        {
            UpdateSitePermissions(clientExecutionPlanContext, true);
        }

        /// <summary>
        /// This method is a helper function for the add and remove group and user permissions method.
        /// </summary>
        /// <param name="clientExecutionPlanContext"></param>
        /// <param name="isRemoveOperation"></param>
        private void UpdateSitePermissions(IClientExecutionPlanContext clientExecutionPlanContext, bool isRemoveOperation)
        {
            dynamic configurationObject = clientExecutionPlanContext.PlanData;

            Web web;
            if (((ClientExecutionPlanContext)clientExecutionPlanContext).PropertyExistsInPlanData("WebCollection"))
            {
                // Unlike update and delete, a WebCollection holding several webs is not refused;
                // only the first one is used.
                List<Web> webCollection = configurationObject.WebCollection;
                web = webCollection.FirstOrDefault();
            }
            else
            {
                web = configurationObject.Web;
            }

            if (web == null) throw new ArgumentNullException("web");

            // The web is handed to the shared role-assignment routine through the SecurableObject
            // member of plan data.
            configurationObject.SecurableObject = web;

            // isRemoveOperation is false for AddGroupOrUserPermissionForSite and true for
            // RemoveGroupOrUserPermissionsFromSite.
            SecurableObjectFunctions.UpdateSecurableObjectRoleAssignments(clientExecutionPlanContext, isRemoveOperation);
        }

        /// <summary>
        /// This method deletes the unique permission for site.
        /// </summary>
        /// <param name="clientExecutionPlanContext"></param>        
        public void DeleteUniquePermissionForSite(IClientExecutionPlanContext clientExecutionPlanContext)
        {
            dynamic configurationObject = clientExecutionPlanContext.PlanData;

            Web web;
            if (((ClientExecutionPlanContext)clientExecutionPlanContext).PropertyExistsInPlanData("WebCollection"))
            {
                List<Web> webCollection = configurationObject.WebCollection;
                web = webCollection.FirstOrDefault();
            }
            else
            {
                web = configurationObject.Web;
            }

            if (web == null) throw new ArgumentNullException("web");
            // The web goes back to inheriting its parent's permissions and its own role
            // assignments are discarded; this executes at once, regardless of IsTerminal.
            web.ResetRoleInheritance();
            web.Update();
            clientExecutionPlanContext.Context.ClientContext.ExecuteQuery();
        }

        /// <summary>
        /// This method stops permission inheritance for the site.
        /// </summary>
        /// <param name="clientExecutionPlanContext"></param>
        public void StopInheritingPermissionForSite(IClientExecutionPlanContext clientExecutionPlanContext)
        {
            dynamic configurationObject = clientExecutionPlanContext.PlanData;

            Web web;
            if (((ClientExecutionPlanContext)clientExecutionPlanContext).PropertyExistsInPlanData("WebCollection"))
            {
                List<Web> webCollection = configurationObject.WebCollection;
                web = webCollection.FirstOrDefault();
            }
            else
            {
                web = configurationObject.Web;
            }

            if (web == null) throw new ArgumentNullException("web");
            // copyRoleAssignments is true, so the web starts with a copy of the parent's
            // assignments. clearSubscopes is false, so child objects keep any unique permissions.
            // This executes at once, regardless of IsTerminal.
            web.BreakRoleInheritance(true, false);
            web.Update();
            clientExecutionPlanContext.Context.ClientContext.ExecuteQuery();

        }

        /// <summary>
        /// This method will remove a list in the navigation.
        /// </summary>
        /// <param name="clientExecutionPlanContext"></param>
        public void RemoveListFromRecentNavigationNodeCollection(IClientExecutionPlanContext clientExecutionPlanContext)
        {
            dynamic configurationObject = clientExecutionPlanContext.PlanData;
            string listTitle = configurationObject.ListTitle;

            // NavigationNodes must already be loaded together with each node's Children, because
            // the children are searched on the client.
            IEnumerable<NavigationNode> nodes = configurationObject.NavigationNodes;
            foreach (NavigationNode rootNode in nodes)
            {
                // Titles are compared ordinally and case-sensitively, and SingleOrDefault throws
                // when one root node has two children with the same title. Only the first match
                // across all roots is deleted, then the loop stops.
                NavigationNode targetNode = rootNode.Children.SingleOrDefault(node => string.Equals(node.Title, listTitle));
                if (targetNode != null)
                {
                    targetNode.DeleteObject();
                    rootNode.Update();
                    break;
                }
            }

            if (clientExecutionPlanContext.IsTerminal)
            {
                clientExecutionPlanContext.Context.ClientContext.ExecuteQuery();
            }
        }

        /// <summary>
        /// This method sets the owner and Member Groups for the Asscoiated Site
        /// </summary>
        /// <param name="clientExecutionPlanContext"></param>
        public void SetAssociatedOwnerMemberGroups(IClientExecutionPlanContext clientExecutionPlanContext)
        {
            // Builds a ";"-joined list of the associated owner and member group ids: "5;7" when
            // both exist, "5" when only the owner exists, and "7" when only the member group
            // exists.
            string newMetadata = string.Empty;

            var context = clientExecutionPlanContext.Context;
            dynamic configurationObject = clientExecutionPlanContext.PlanData;

            var ownerGroup = context.ClientContext.Web.AssociatedOwnerGroup;
            var memberGroup = context.ClientContext.Web.AssociatedMemberGroup;

            if (ownerGroup != null || memberGroup != null)
            {
                // Loading both groups and then checking ServerObjectIsNull turns a group that does
                // not exist on the server into null; ServerObjectIsNull is filled only after
                // ExecuteQuery.
                context.ClientContext.Load(ownerGroup);
                context.ClientContext.Load(memberGroup);
                context.ClientContext.ExecuteQuery();

                ownerGroup = ownerGroup.ServerObjectIsNull.Value ? null : ownerGroup;
                memberGroup = memberGroup.ServerObjectIsNull.Value ? null : memberGroup;
            }

            if (ownerGroup != null) newMetadata = ownerGroup.Id.ToString();

            if (memberGroup != null)
            {
                if (String.IsNullOrEmpty(newMetadata))
                    newMetadata = memberGroup.Id.ToString();
                else
                    newMetadata = newMetadata + @";" + memberGroup.Id.ToString();
            }

            if (!string.IsNullOrEmpty(newMetadata))
            {
                // CreateOrUpdateFields must already be a dictionary in plan data; both entries
                // below carry the same id list as their Value.
                IDictionary<string, IList<RuntimeField>> fieldsCollection = configurationObject.CreateOrUpdateFields;

                IList<RuntimeField> designerFields = new List<RuntimeField>();
                designerFields.Add(new RuntimeField("Title", "Text", false, false, "Solution_Designers"));
                designerFields.Add(new RuntimeField("Value", "Text", false, false, newMetadata));
                // An existing entry with this key is left untouched and the new value is dropped;
                // the same holds for the participants entry below.
                if (!fieldsCollection.ContainsKey("Solution_Designers")) fieldsCollection.Add("Solution_Designers", designerFields);

                IList<RuntimeField> participantFields = new List<RuntimeField>();
                participantFields.Add(new RuntimeField("Title", "Text", false, false, "Solution_Participants"));
                participantFields.Add(new RuntimeField("Value", "Text", false, false, newMetadata));
                if (!fieldsCollection.ContainsKey("Solution_Participants")) fieldsCollection.Add("Solution_Participants", participantFields);

                configurationObject.CreateOrUpdateFields = fieldsCollection;
            }
        }
    }
}
