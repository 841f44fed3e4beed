/*
 * Checks the XML helpers workflow code relies on: reading and writing field values by path,
 * grouping form comments by event, generating names, encoding nodes and adding namespaces. It also
 * checks how smart-function context changes are written back through runtime data resolvers. Those
 * tests compare an original and a modified context document and expect only the changed fields to
 * reach the resolvers. Each resolver is committed afterwards.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using SourceCode.Framework.Data;
using SourceCode.Workflow.Common.SmartFunctions;
using SourceCode.Workflow.Common.Utilities;
using Xunit;

namespace SourceCode.Workflow.Common.Tests
{
    /// <summary>
    /// The XML helpers the workflow code edits its fields and comments with.
    /// </summary>
    public class XmlTests
    {
        /// <summary>
        /// Every element sits in a prefixed namespace, so a path without a prefix matches only if
        /// the helpers ignore the prefix.
        /// </summary>
        private const string Form = "<my:Form xmlns:my=\"urn:form\"><my:Order><my:Status>New</my:Status></my:Order></my:Form>";

        [Fact]
        public void AFieldValueIsSetAndReadByItsPathWhateverPrefixTheDocumentUses()
        {
            // The path has surrounding spaces and no prefix, yet SetXMLValue still finds my:Status
            // and returns the whole edited document as a string.
            string xml = XMLFieldMod.SetXMLValue(Form, " Form/Order/Status ", "Approved");

            var helper = new XmlFieldHelper { XML = xml };
            // The path may carry leading and trailing slashes, and a prefixed XPath works as well,
            // since the document's prefixes are known.
            Assert.Equal("Approved", helper.get_XMLValue("/Form/Order/Status/"));
            Assert.Equal("Approved", helper.get_XMLValue("//my:Status"));

            // Writing "a<b" stores the escaped text "a&lt;b" as the element's content: InnerText
            // shows "a&lt;b", and the getter escapes once more to return "a&amp;lt;b".
            helper.set_XMLValue("Form/Order/Status", "a<b");
            Assert.Equal("a&amp;lt;b", helper.get_XMLValue("Form/Order/Status"));
            Assert.Equal("a&lt;b", helper.XMLDocument.DocumentElement.InnerText);

            // A path with no matching node throws an Exception whose message contains the path.
            var missing = Assert.Throws<Exception>(() => helper.get_XMLValue("Form/Customer"));
            Assert.Contains("Form/Customer", missing.Message);
        }

        [Fact]
        public void CommentsFillTheTemplateThenGroupByEventAndARepeatIsDropped()
        {
            // The template holds one empty Comment inside a Comments group with an empty
            // EventName, and each Add fills its fields. SerialNumber is written into every
            // comment's SerialNumber element.
            var comments = new CommentsCollector("<FormComments><Comments EventName=\"\"><Comment><UserName /><DisplayName /><DateTime />" +
                "<Body /><Action /><SerialNumber /></Comment></Comments></FormComments>") { SerialNumber = "12_7" };

            comments.Add("Review", "ann", "Ann", "1/2/2024", "Looks fine", "Approve");
            // The identical second Add is dropped, so the Review event ends with two comments, one
            // from ann and one from bob.
            comments.Add("Review", "ann", "Ann", "1/2/2024", "Looks fine", "Approve");
            comments.Add("Review", "bob", "Bob", "1/3/2024", "Agreed", "Approve");
            // BuildCommentBlock makes a ready Comment element with its body escaped, so "Done
            // <ok>" reads back as text.
            comments.Add("Sign", comments.BuildCommentBlock("carl", "Sign", "Done <ok>"));

            var doc = new XmlDocument();
            doc.LoadXml(comments.CommentsXML);
            Assert.Equal(2, doc.SelectNodes("FormComments/Comments[@EventName='Review']/Comment").Count);
            Assert.Equal("12_7", doc.SelectSingleNode("//Comments[@EventName='Review']/Comment/SerialNumber").InnerText);
            Assert.Equal("Done <ok>", doc.SelectSingleNode("//Comments[@EventName='Sign']/Comment/Body").InnerText);
            // A collector made without a template refuses a ready block with an Exception.
            Assert.Throws<Exception>(() => new CommentsCollector().Add("Review", "<Comment />"));
        }

        [Fact]
        public void ACommentForANewEventIsAddedBesideTheEventsAlreadyThere()
        {
            var comments = new CommentsCollector("<FormComments><Comments EventName=\"\"><Comment><UserName /><DisplayName /><DateTime />" +
                "<Body /><Action /><SerialNumber /></Comment></Comments></FormComments>");

            // Each new event name gets its own Comments group beside the existing ones, holding
            // its own comment.
            comments.Add("Review", "ann", "Ann", "1/2/2024", "Looks fine", "Approve");
            comments.Add("Sign", "bob", "Bob", "1/3/2024", "Signed", "Sign");

            var doc = new XmlDocument();
            doc.LoadXml(comments.CommentsXML);
            Assert.Equal("Looks fine", doc.SelectSingleNode("//Comments[@EventName='Review']/Comment/Body").InnerText);
            Assert.Equal("Signed", doc.SelectSingleNode("//Comments[@EventName='Sign']/Comment/Body").InnerText);
        }

        [Fact]
        public void NamesNumbersAndEncodedNodesFollowTheirRules()
        {
            // When the current name is the base plus a number, the number goes up by one: "Task3"
            // gives "Task4". A non-numeric suffix gives the base plus 1, and a name that does not
            // start with the base gives the base itself.
            Assert.Equal("Task4", General.GetNewName("Task", "Task3"));
            Assert.Equal("Task1", General.GetNewName("Task", "TaskA"));
            Assert.Equal("Task", General.GetNewName("Task", "Other"));
            // A blank base falls back to the current name, so " " with "Item" gives "Item1". When
            // both are blank, the Exception names both parameters.
            Assert.Equal("Item1", General.GetNewName(" ", "Item"));
            var blank = Assert.Throws<Exception>(() => General.GetNewName("", " "));
            Assert.Contains("baseName or currentName", blank.Message);

            // Only text inside elements named b is encoded; the same text inside c stays raw.
            Assert.Equal("<a><b>x &amp; y</b><c>x & y</c></a>", General.GetEncodedXMLString("<a><b>x & y</b><c>x & y</c></a>", "b"));
            // "yes" counts as true, but "-1" does not.
            Assert.True(General.GetBooleanValue("yes"));
            Assert.False(General.GetBooleanValue("-1"));
            // The trailing slash is dropped before ?WSDL is appended.
            Assert.Equal("http://site/a?WSDL", General.AddWsdlToUrlQueryString("http://site/a/"));

            var doc = new XmlDocument();
            doc.LoadXml("<r xmlns:ns=\"urn:taken\" />");
            XmlNamespaceManager namespaces = XmlHelper.GetDocumentElementNamespaces(doc);
            // "ns" is already bound to a different URI, so the new namespace is added as "ns1" and
            // registered in the manager.
            XmlHelper.AddNamespaceToDocumentElement(doc, namespaces, "ns", "urn:new");
            Assert.Equal("urn:new", namespaces.LookupNamespace("ns1"));
            // Malformed XML gives an empty string instead of an exception.
            Assert.Equal(string.Empty, XmlHelper.GetXPathValue("<r>", "r"));
        }

        /// <summary>
        /// Records each SetValue under its data key, along with whether Commit ran. GetValue
        /// throws, so any read through a resolver would fail the test.
        /// </summary>
        private class RecordingResolver : IRuntimeDataResolver
        {
            public readonly Dictionary<string, object> Written = new Dictionary<string, object>();
            public bool Committed;
            public RecordingResolver(string id) { Id = id; }
            public string Id { get; }
            public ResolverManager ResolverManager { get; set; }
            public object GetValue(string data, RuntimeDataValueInfo valueInfo) { throw new NotSupportedException(); }
            public void SetValue(string data, RuntimeDataValueInfo valueInfo, object value) { Written[data] = value; }
            public void Commit() { Committed = true; }
        }

        [Fact]
        public void ASmartFunctionWritesBackOnlyTheContextFieldsItChanged()
        {
            var dataFields = new RecordingResolver("A6A4C4F4-180F-4c11-8D9E-D9CE81EFEFC2");
            var xmlFields = new RecordingResolver("39F80EC4-3609-4a43-A995-41F3EC4D042D");
            // The manager finds each resolver by its Id in Resolvers, and the assertions show data
            // fields and XML fields going to different resolvers.
            var manager = new ResolverManager(null);
            manager.Resolvers[dataFields.Id] = dataFields;
            manager.Resolvers[xmlFields.Id] = xmlFields;
            const string context = "<Context><Process><DataFields><DataField name=\"Total\">{0}</DataField><DataField name=\"State\">{1}</DataField></DataFields>" +
                "<XmlFields><XmlField name=\"Doc\">{2}</XmlField></XmlFields></Process><ActivityInstance><DataFields><DataField name=\"Note\">{3}</DataField></DataFields></ActivityInstance></Context>";

            // Comparing the two contexts: Total goes from 1 to 2, Note from x to y and Doc from
            // <a>1</a> to <a>2</a>, while State only changes case, from "Open" to "OPEN".
            Assert.True(SmartFunctionMethods.UpdateK2Context(string.Format(context, "1", "Open", "<a>1</a>", "x"), string.Format(context, "2", "OPEN", "<a>2</a>", "y"), manager));

            // Only Total and Note are written, each keyed as scope then name; the activity
            // instance field uses Destination scope. State, which differs only in case, is not
            // written.
            Assert.Equal(new Dictionary<string, object> { { "Process,Total", "2" }, { "Destination,Note", "y" } }, dataFields.Written);
            // The XML field goes to the other resolver, with its inner XML as the value.
            Assert.Equal("<a>2</a>", xmlFields.Written["Process,Doc"]);
            Assert.True(dataFields.Committed && xmlFields.Committed);
        }

        [Fact]
        public void TheContextDiffTakesAModifiedContextWithFewerOrMoreFields()
        {
            var original = new XmlDocument();
            original.LoadXml("<Context><F name=\"a\">1</F><F name=\"b\">2</F></Context>");
            var fewer = new XmlDocument();
            fewer.LoadXml("<Context><F name=\"a\">5</F></Context>");
            var more = new XmlDocument();
            more.LoadXml("<Context><F name=\"a\">1</F><F name=\"b\">2</F><F name=\"c\">3</F></Context>");

            // A field missing from the modified document is not reported; only a, whose value
            // changed, is.
            Assert.Equal("a", Assert.Single(SmartFunctionMethods.GetModifiedNodes(original, fewer, "Context/F")).Attributes["name"].Value);
            // A field present only in the modified document counts as modified, while the
            // unchanged a and b are left out.
            Assert.Equal("c", Assert.Single(SmartFunctionMethods.GetModifiedNodes(original, more, "Context/F")).Attributes["name"].Value);
        }
    }
}
