/*
 * Describes SharePoint content as a tree of sites. CreateServiceObjects loads the root web, or the
 * whole subsite tree when DescribeSubsites is set, and puts the management service objects first.
 * It then walks the webs depth first and asks ContentServiceObjectsBuilder for the service objects
 * of every list. The walk writes each subweb's Context onto the shared describe context, so list
 * descriptions run against the web that owns them. App-template webs are left out: GetK2WebFromUrl
 * returns null for them, and the traversal skips them unless told to include them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SourceCode.Logging;
using SourceCode.SharePoint15.Client;
using SourceCode.SharePoint15.Client.RESTFunctions;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.SharePoint.Factories;
using SourceCode.SmartObjects.Services.SharePoint.Operations.Describe.Plans;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Interfaces;
using Constants = SourceCode.SmartObjects.Services.SharePoint15.Common.Constants;
using ServiceConfig = SourceCode.SmartObjects.Services.SharePoint.Properties.Resources;

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.Describe.Builders
{
    internal class HierarchialContentServiceObjectBuilder : ServiceObjectsBuilderBase
    {
        private DescribeOperationContext _describeOperationContext;
        private Configuration _serviceSettings;
        private ILogger _logger;

        internal HierarchialContentServiceObjectBuilder(
            IOperationContext operationContext,
            Configuration serviceSettings,
            ILogger logger)
        {
            _describeOperationContext = (DescribeOperationContext)operationContext;
            _serviceSettings = serviceSettings;
            _logger = logger;
        }

        public override IList<ServiceObject> CreateServiceObjects()
        {
            IK2Web k2Web;
            // Both paths pass false for app-template sites. Without DescribeSubsites only the
            // single web at the site URL is fetched, and no further loads are made for its
            // subwebs.
            if (this._serviceSettings.DescribeSubsites)
            {
                k2Web = TraverseSiteStructure(this._describeOperationContext.Context.SiteUrl, this._describeOperationContext.Context, this._logger, false);
            }
            else
            {
                k2Web = GetK2WebFromUrl(this._describeOperationContext.Context.SiteUrl, this._describeOperationContext.Context, this._logger, false);
            }

            var serviceObjectsList = new List<ServiceObject>();
            // Null entries from the management builder are dropped. Management objects always come
            // before every list object in the result.
            var managementServiceObjects = new ManagementServiceObjectsBuilder(_describeOperationContext, _serviceSettings, _logger).CreateServiceObjects();
            if (managementServiceObjects != null)
            {
                foreach (var x in managementServiceObjects)
                {
                    if (x != null)
                        serviceObjectsList.Add(x);
                }
            }

            serviceObjectsList.AddRange(CreateHierarchialServiceObjectsStructure(k2Web));
            return serviceObjectsList;
        }

        public IList<ServiceObject> CreateHierarchialServiceObjectsStructure(IK2Web k2Web)
        {
            var serviceObjects = new List<ServiceObject>();
            // A null web, for example a root whose template is APP, yields an empty list rather
            // than an error.
            if (k2Web == null)
            {
                return serviceObjects;
            }
            foreach (var x in k2Web.Lists)
            {
                // Hidden lists are skipped unless IncludeHiddenLists is on. That setting is read
                // from the static service configuration, not from _serviceSettings.
                var isHiddenList = x.GetProperty<bool>(Constants.SharePointList.Hidden);
                if (!SharePointService.Configuration.IncludeHiddenLists && isHiddenList)
                {
                    continue;
                }

                // A null result means the list was unsupported and skipped. Null items inside a
                // result are dropped as well.
                var list = ContentServiceObjectsBuilder.CreateServiceObjectsForK2List(x, this._describeOperationContext, this._serviceSettings, this._logger);
                if (list != null)
                {
                    foreach (var x1 in list)
                    {
                        if (x1 != null)
                            serviceObjects.Add(x1);
                    }
                }
            }
            if (k2Web.Webs != null && k2Web.Webs.Any())
            {
                foreach (var x in k2Web.Webs)
                {
                    var url = x.GetProperty<string>(Constants.SharePointWeb.Url);
                    // The context is replaced before recursing so the child's lists are described
                    // against the child's URL. The new context is chained from the current one and
                    // is not restored afterwards, so code running after this loop sees the context
                    // of the last subweb visited.
                    this._describeOperationContext.Context = new Context(url, this._describeOperationContext.Context);
                    serviceObjects.AddRange(CreateHierarchialServiceObjectsStructure(x));
                }
            }
            return serviceObjects;
        }

        internal static IK2Web TraverseSiteStructure(
            string currentWebUrl, Context context, ILogger logger, bool includeAppTemplateSites)
        {
            var contentK2Web = GetK2WebFromUrl(currentWebUrl,context,logger, includeAppTemplateSites);
            if (contentK2Web != null)
            {
                // Each child entry in Webs is filled in place, so the returned root carries the
                // whole loaded tree.
                for (int i = 0; i < contentK2Web.Webs.Count; i++)
                {
                    var cur = contentK2Web.Webs.ElementAt(i);
                    // App-template children are skipped when includeAppTemplateSites is false.
                    // When it is true they are visited, but GetK2WebFromUrl still returns null for
                    // them, so they keep only the properties from the parent's load.
                    if (cur.GetProperty<string>(Constants.SharePointWeb.WebTemplate).Equals("APP", StringComparison.OrdinalIgnoreCase) && !(includeAppTemplateSites))
                    {
                        continue;
                    }
                    else
                    {
                        // The child is reloaded from its own lowercased URL. Its properties,
                        // subwebs and lists are then copied onto the existing entry, and
                        // properties with the same key are overwritten.
                        var newK2Web = TraverseSiteStructure(cur.GetProperty<string>(Constants.SharePointWeb.Url).ToLowerInvariant(), context, logger, includeAppTemplateSites);
                        if (newK2Web != null)
                        {
                            var k2Web = (K2Web)newK2Web;
                            foreach (var o in k2Web.GetAllProperties())
                            {
                                cur.SetProperty(o.Key, o.Value);
                            }
                            cur.Webs = k2Web.Webs;
                            cur.Lists = k2Web.Lists;
                        }
                    }
                }
            }
            return contentK2Web;
        }

        internal static K2Web GetK2WebFromUrl(
            string url, Context context, ILogger logger, bool includeAppTemplateSites)
        {
            List<string> fields, expandFields;
            // The select and expand field lists for a full site describe are placed in the plan
            // data, together with the URL, before GetWebDetails runs. The plan is marked terminal.
            PropertyRetrievals.GetFullDescribeSiteRetrievals(out fields, out expandFields);
            var webRest = new WebFunctions();
            var executionPlan = new ClientExecutionPlanContext(context, logger);
            executionPlan.IsTerminal = true;
            dynamic vars = executionPlan.PlanData;
            vars.WebSelectFields = fields;
            vars.WebExpandFields = expandFields;
            vars.SiteUrl = url;
            var k2Web = K2Web.CreateNew(webRest.GetWebDetails(executionPlan), includeAppTemplateSites);
            // A web whose own template is APP gives null whatever includeAppTemplateSites is, so
            // every caller has to handle null.
            if (k2Web.GetProperty<string>(Constants.SharePointWeb.WebTemplate).Equals("APP", StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }
            return k2Web;
        }

        internal static IList<K2List> GetListsForWeb(
            IK2Web web, Context context, ILogger logger)
        {
            // Lists are fetched for the web's own URL, not for context.SiteUrl. Unlike in
            // GetK2WebFromUrl, this plan is not marked terminal.
            var url = web.GetProperty<string>(Constants.SharePointWeb.Url);
            var listRest = new ListFunctions();
            var executionPlan = new ClientExecutionPlanContext(context, logger);
            dynamic vars = executionPlan.PlanData;
            vars.SiteUrl = url;
            return K2List.CreateLists(listRest.GetLists(executionPlan));
        }

    }
}
