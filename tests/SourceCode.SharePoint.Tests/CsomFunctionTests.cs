/*
 * Runs the library's CSOM functions through a real Context against ProcessQueryStandIn, a local
 * HTTP listener that answers the client query protocol with JSON chosen by object path name. Each
 * fact supplies the JSON objects a call will load and makes the call. It then inspects both the
 * returned objects and the XML requests the listener recorded. The checks cover the number and
 * shape of requests, how server errors reach the caller, and that no extra request is sent when
 * nothing needs to change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Xml.Linq;
using Microsoft.SharePoint.Client;
using SourceCode.SharePoint15.Client;
using SourceCode.SharePoint15.Client.CSOMFunctions;
using SourceCode.SharePoint15.Client.Objects;
using Xunit;

namespace SourceCode.SharePoint.Tests
{
    /// <summary>
    /// The CSOM functions through the client context the program signs in with, against a local
    /// site that speaks the client query protocol.
    /// </summary>
    public class CsomFunctionTests
    {
        /// <summary>
        /// Namespace of the client query request XML, used to find the ObjectPaths, Property and
        /// Query elements.
        /// </summary>
        private static readonly XNamespace Ns = "http://schemas.microsoft.com/sharepoint/clientquery/2009";

        /// <summary>
        /// Answer for any Query whose object path is named Web: the site's title, id, URL and
        /// nested settings as one object.
        /// </summary>
        private const string Web = "{\"_ObjectType_\":\"SP.Web\",\"Title\":\"Team\",\"Id\":\"/Guid(0f1e2d3c-0000-4000-8000-000000000001)/\",\"ServerRelativeUrl\":\"/sites/team\",\"UIVersion\":15,\"Language\":1033,"
            + "\"RegionalSettings\":{\"_ObjectType_\":\"SP.RegionalSettings\",\"TimeZone\":{\"_ObjectType_\":\"SP.TimeZone\",\"Id\":13}},\"CurrentUser\":{\"_ObjectType_\":\"SP.User\",\"LoginName\":\"i:0#.w|team\\\\ann\"}}";

        /// <summary>
        /// Two lists, so CheckExist must pick out Tasks by its title rather than take the only
        /// entry.
        /// </summary>
        private const string Lists = "{\"_ObjectType_\":\"SP.ListCollection\",\"_Child_Items_\":["
            + "{\"_ObjectType_\":\"SP.List\",\"_ObjectIdentity_\":\"a:list:1\",\"Id\":\"/Guid(11111111-0000-4000-8000-000000000001)/\",\"Title\":\"Documents\"},"
            + "{\"_ObjectType_\":\"SP.List\",\"_ObjectIdentity_\":\"a:list:2\",\"Id\":\"/Guid(22222222-0000-4000-8000-000000000002)/\",\"Title\":\"Tasks\"}]}";

        [Fact]
        public void CheckExistFindsTheListBySendingOneClientQuery()
        {
            // The site URL ends with a slash, so sites/team is appended as a path beneath it.
            using (var site = new ProcessQueryStandIn(new Dictionary<string, string> { { "Web", Web }, { "Lists", Lists } }))
            using (var context = new Context(site.Url + "sites/team", 10000))
            {
                // The predicate matches on Title, and Id is named as an extra property to load.
                var list = new ListFunctions(context).CheckExist(l => l.Title == "Tasks", l => l.Id);

                Assert.Equal(new Guid("22222222-0000-4000-8000-000000000002"), list.Id);
                // Exactly one request: the lookup and all its loads travel in a single batch.
                var request = Assert.Single(site.Requests);
                var listsPath = request.Element(Ns + "ObjectPaths").Elements(Ns + "Property").Single(p => (string)p.Attribute("Name") == "Lists");
                // The Lists property path and the Query that loads it are matched through their Id
                // attributes.
                var query = request.Descendants(Ns + "Query").Single(q => (string)q.Attribute("ObjectPathId") == (string)listsPath.Attribute("Id"));
                // The child item query must load Id, named as a retrieval, and Title, used by the
                // predicate. The names are sorted so the fact does not depend on their order in
                // the request.
                Assert.Equal(new[] { "Id", "Title" }, query.Element(Ns + "ChildItemQuery").Descendants(Ns + "Property").Select(p => (string)p.Attribute("Name")).OrderBy(n => n));
                // The first request carries the forms-based authentication header with the value
                // f.
                Assert.Equal("f", site.Headers[0]["X-FORMS_BASED_AUTH_ACCEPTED"]);
            }
        }

        [Fact]
        public void ServerErrorReachesTheCallerWithItsRequestId()
        {
            const string error = "{\"ErrorMessage\":\"List 'Tasks' does not exist.\",\"ErrorValue\":null,\"TraceCorrelationId\":\"7f2e0c9e-1111-4c22-9d33-000000000001\",\"ErrorCode\":-2130575322,\"ErrorTypeName\":\"System.ArgumentException\"}";
            // No objects are given; the error is returned as the answer to every request.
            using (var site = new ProcessQueryStandIn(new Dictionary<string, string>(), error))
            using (var context = new Context(site.Url + "sites/other", 10000))
            {
                var exception = Assert.Throws<ServerException>(() => new ListFunctions(context).CheckExist(l => l.Title == "Tasks"));

                Assert.Equal("System.ArgumentException", exception.ServerErrorTypeName);
                Assert.Equal("List 'Tasks' does not exist.", exception.Message);
                // The trace correlation id from the response's header object is stored in the
                // exception data under SPRequestGuid.
                Assert.Equal("7f2e0c9e-1111-4c22-9d33-000000000001", exception.Data["SPRequestGuid"]);
            }
        }

        [Fact]
        public void AnItemWithAnEmptyDefaultIsNotMadeTheDefault()
        {
            // The item's Default value is null.
            const string item = "{\"_ObjectType_\":\"SP.ListItem\",\"Id\":1,\"Default\":null}";
            using (var site = new ProcessQueryStandIn(new Dictionary<string, string> { { "Web", Web }, { "GetItemById", item } }))
            using (var context = new Context(site.Url + "sites/team", 10000))
            {
                var tracking = context.ClientContext.Web.Lists.GetById(new Guid("22222222-0000-4000-8000-000000000002"));
                var listItem = tracking.GetItemById(1);
                context.ClientContext.Load(listItem);
                // This load costs one request before the plan exists, so a count of one afterwards
                // means UpdateDefaultListItem sent nothing.
                context.ClientContext.ExecuteQuery();
                var plan = new ClientExecutionPlanContext(context, null);
                plan.PlanData.List = tracking;
                // No new default list item has been set in this plan.
                plan.PlanData.HasSetNewDefaultListItem = false;
                plan.PlanData.ListItem = listItem;

                new ListItemFunctions().UpdateDefaultListItem(plan);

                // Still one request: with an empty Default, nothing is written back.
                Assert.Single(site.Requests);
            }
        }

        [Fact]
        public void NoTemplateIsCreatableWhenThePlanNamesNoTemplateIds()
        {
            const string templates = "{\"_ObjectType_\":\"SP.ListTemplateCollection\",\"_Child_Items_\":["
                + "{\"_ObjectType_\":\"SP.ListTemplate\",\"Name\":\"Tasks\",\"Hidden\":false,\"Unique\":false,\"IsCustomTemplate\":false,\"ListTemplateTypeKind\":107}]}";
            // GetCustomListTemplates answers with the same template renamed Saved, so both the
            // standard and the custom collections contain one entry.
            using (var site = new ProcessQueryStandIn(new Dictionary<string, string> { { "Web", Web }, { "ListTemplates", templates }, { "GetCustomListTemplates", templates.Replace("Tasks", "Saved") } }))
            using (var context = new Context(site.Url + "sites/team", 10000))
            {
                // Both a null id list and an empty one must filter out every template.
                foreach (var ids in new[] { null, new List<int>() })
                {
                    var plan = new ClientExecutionPlanContext(context, null);
                    plan.PlanData.ListTemplateRetrievals = new Expression<Func<ListTemplate, object>>[] { t => t.Name, t => t.Hidden, t => t.Unique, t => t.IsCustomTemplate, t => t.ListTemplateTypeKind };
                    // Asks only for templates that are creatable.
                    plan.PlanData.QueryFields = new List<QueryField> { new QueryField("Creatable", true) };
                    plan.PlanData.IncludedListTemplateIds = ids;

                    Assert.Empty(new ListTemplateFunctions().GetListTemplates(plan));
                }
            }
        }
    }
}
