/*
 * Checks the workflow web API's model rules: the start schema built from a workflow's data fields,
 * how submitted data fields are validated against those fields, the system actions offered for
 * each worklist status, item references read from XML and merged back into it, and the enable
 * setting reloaded from the application cache. Fields builds a fresh list of four data fields on
 * each call, so the schema and validation tests never share one instance. The settings test
 * reloads a static context, so what it sees depends on the cache it last reloaded from.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using SourceCode.Web.Api.Common;
using SourceCode.Web.Api.Common.Caching;
using SourceCode.Web.Api.Workflow.DataContext;
using SourceCode.Web.Api.Workflow.Extensions;
using SourceCode.Web.Api.Workflow.Interfaces;
using SourceCode.Web.Api.Workflow.Models;
using Profiles = SourceCode.Web.Api.Workflow.Models.Profiles;
using SourceCode.Workflow.Client;
using Xunit;
using DataField = SourceCode.Web.Api.Workflow.Models.DataField;

namespace SourceCode.Web.Api.Tests
{
    public class ModelRulesTests
    {
        /// <summary>
        /// A field's default value decides its schema type: the int gives integer, the decimal
        /// gives number, the DateTime gives a date-time format, and Note, with no default, gives
        /// null.
        /// </summary>
        private static List<DataField> Fields()
        {
            return new List<DataField>
            {
                new DataField { Name = "Amount", DefaultValue = 5 },
                new DataField { Name = "Price", DefaultValue = 1.5m },
                new DataField { Name = "Due", DefaultValue = new DateTime(2020, 1, 1) },
                new DataField { Name = "Note" },
            };
        }

        [Fact]
        public void TheStartSchemaTypesEachDataFieldByItsDefaultValue()
        {
            // The schema is rendered to JSON text and parsed again so that the assertions can walk
            // it as a JObject tree.
            var schema = JObject.Parse(new WorkflowDefinition { DataFields = Fields() }.GetSchema().ToJson());

            Assert.Equal("advanced", (string)schema["properties"]["priority"]["x-ms-visibility"]);
            Assert.Null(schema["properties"]["folio"]["x-ms-visibility"]);
            Assert.Equal("internal", (string)schema["properties"]["itemReferences"]["x-ms-visibility"]);
            // XML fields are sent as the list of name/value objects that the start request binds.
            Assert.Equal("array", (string)schema["properties"]["xmlFields"]["type"]);
            Assert.Equal("string", (string)schema["properties"]["xmlFields"]["items"]["properties"]["value"]["type"]);
            var fields = schema["properties"]["dataFields"]["properties"];
            Assert.Equal("integer", (string)fields["Amount"]["type"]);
            Assert.Equal("number", (string)fields["Price"]["type"]);
            Assert.Equal("date-time", (string)fields["Due"]["format"]);
            // Because Note has no default, its type is null: the validation test accepts a null
            // Note but refuses a string one.
            Assert.Equal("null", (string)fields["Note"]["type"]);
            // The summary label is the field name with output_ in front of it.
            Assert.Equal("output_Amount", (string)fields["Amount"]["x-ms-summary"]);
        }

        [Fact]
        public void SubmittedDataFieldsMustNameAndMatchTheWorkflowsFields()
        {
            // Price 2 passes for a field whose default is a decimal. With a null field list, an
            // empty object is also valid.
            Assert.True(JObject.Parse("{Amount: 3, Price: 2, Note: null}").IsSchemaValid(Fields(), out _));
            Assert.True(new JObject().IsSchemaValid(null, out _));
            // Naming a field the workflow lacks makes the object invalid, and so does a value
            // whose type differs from the field's default.
            Assert.False(JObject.Parse("{Unknown: 1}").IsSchemaValid(Fields(), out _));
            Assert.False(JObject.Parse("{Amount: 'three'}").IsSchemaValid(Fields(), out _));
            Assert.False(JObject.Parse("{Note: 'text'}").IsSchemaValid(Fields(), out _));
            // The out message names the failing field and the expected form. Only its start is
            // checked.
            Assert.False(JObject.Parse("{Due: 'tomorrow'}").IsSchemaValid(Fields(), out string message));
            Assert.Contains("Due should be in", message);
        }

        [Fact]
        public void ASleepingTaskCanBeWokenAndAnAvailableOneAllocated()
        {
            // Each expected list is alphabetical. Among these three statuses, Allocate appears
            // only for Available, and Release and Wake appear only for Sleep.
            Assert.Equal(new[] { "Allocate", "Redirect", "Share", "Sleep", "Unshare" }, TaskAction.GetAvailableSystemActions(WorklistStatus.Available));
            Assert.Equal(new[] { "Redirect", "Release", "Share", "Unshare", "Wake" }, TaskAction.GetAvailableSystemActions(WorklistStatus.Sleep));
            Assert.Equal(new[] { "Redirect", "Share", "Sleep", "Unshare" }, TaskAction.GetAvailableSystemActions(WorklistStatus.Allocated));
        }

        [Fact]
        public void ItemReferencesAreReadFromAnXmlFieldAndBadXmlIsAnApiFailure()
        {
            // The XML holds one itemReference with one settings method and one item that has one
            // property, so the collections below are read with Single.
            var references = Profiles.Common.ExtractItemReferences(
                "<itemReferences><itemReference name='Order' displayName='Order' type='SmartObjectItem' primary='true'>"
                + "<settings><method><objectName>Orders</objectName><methodName>Load</methodName></method></settings>"
                + "<items lastId='2'><item id='1'><properties><property name='ID'>7</property></properties></item></items>"
                + "</itemReference></itemReferences>").ToList();

            var order = Assert.Single(references);
            Assert.Equal("SmartObjectItem", order.Type);
            Assert.True(order.Primary);
            Assert.Equal("Orders", order.Settings.Method.ObjectName);
            // LastId keeps the attribute's text as a string, not as a number.
            Assert.Equal("2", order.Items.LastId);
            Assert.Equal("7", order.Items.Items.Single().ItemProperties.Single().Property.Value);
            // Whitespace-only input gives null rather than an empty list. An unclosed root element
            // surfaces as ApiException.
            Assert.Null(Profiles.Common.ExtractItemReferences(" "));
            Assert.Throws<ApiException>(() => Profiles.Common.ExtractItemReferences("<itemReferences>"));
        }

        [Fact]
        public void EachItemOfAnItemReferenceKeepsItsOwnProperties()
        {
            // The JSON maps the reference name to its items, keyed by id. Merging it into an
            // itemReference with an empty items element must write one item per id.
            string body = Profiles.Common.MergeItemReferencesWithPriority(
                "<itemReferences><itemReference name='Order'><items /></itemReference></itemReferences>",
                Profiles.Common.ToItemReferences(JObject.Parse("{Order: {'1': {ID: '70'}, '2': {ID: '80'}}}")));

            var items = System.Xml.Linq.XDocument.Parse(body).Descendants("item");
            // Each item is flattened to id|values. A property written under the wrong item would
            // show as 1|7080, and a missing one as 2|.
            Assert.Equal(new[] { "1|70", "2|80" }, items.Select(i => (string)i.Attribute("id") + "|" + string.Concat(i.Descendants("property").Select(p => p.Value))));
        }

        [Fact]
        public void ItemsWithoutAnIdAreAllWrittenToTheItemReferencesJson()
        {
            // Neither item carries an id attribute. Both must still reach the JSON, in XML order,
            // 7 then 8, with neither replacing the other.
            var references = Profiles.Common.ExtractItemReferences(
                "<itemReferences><itemReference name='Order' type='SmartObjectItem'><settings><method><objectName>Orders</objectName></method></settings>"
                + "<items><item><properties><property name='ID'>7</property></properties></item><item><properties><property name='ID'>8</property></properties></item></items>"
                + "</itemReference></itemReferences>");

            JObject order = (JObject)references.ToJson(new WorkflowDataContext())["Order"];
            Assert.Equal(new[] { "7", "8" }, order.Properties().Where(p => p.Value is JObject && p.Value["ID"] != null).Select(p => (string)p.Value["ID"]));
        }

        /// <summary>
        /// A minimal IXmlFields: List supplies the enumeration, and the name indexer returns the
        /// first match from Find, or null when none matches.
        /// </summary>
        private class XmlFieldList : List<IXmlField>, IXmlFields
        {
            public IXmlField this[string name] => Find(f => f.Name == name);
        }

        /// <summary>
        /// A holder with a settable property for each IXmlField member. The tests here set only
        /// Name.
        /// </summary>
        private class TestXmlField : IXmlField
        {
            public string Category { get; set; }
            public bool Hidden { get; set; }
            public string MetaData { get; set; }
            public string Name { get; set; }
            public string Schema { get; set; }
            public string Value { get; set; }
            public string Xsl { get; set; }
        }

        [Fact]
        public void AnyTestsEachXmlFieldAgainstThePredicate()
        {
            IXmlFields fields = new XmlFieldList { new TestXmlField { Name = "Order" } };

            // The predicate is true for the one field named Order and false for a name no field
            // has.
            Assert.True(fields.Any(f => f.Name == "Order"));
            Assert.False(fields.Any(f => f.Name == "Invoice"));
        }

        [Fact]
        public void TheApiIsEnabledOnlyByATrueWorkflowSetting()
        {
            // The cache wraps a new dictionary, so the only settings it holds are those written by
            // the two AddOrUpdate calls.
            var cache = new ApplicationCache(new ConcurrentDictionary<object, object>());
            cache.AddOrUpdate("Settings", new Dictionary<string, string> { { "workflow_ENABLE", "True" } });
            // Reload follows each AddOrUpdate so that Instance is rebuilt from the updated
            // Settings entry.
            WorkflowSettingsContext.Reload(cache);
            Assert.True(WorkflowSettingsContext.Instance.IsEnabled);

            // yes is not read as true, so the same key now leaves the API disabled.
            cache.AddOrUpdate("Settings", new Dictionary<string, string> { { "workflow_ENABLE", "yes" } });
            WorkflowSettingsContext.Reload(cache);
            Assert.False(WorkflowSettingsContext.Instance.IsEnabled);
        }
    }
}
