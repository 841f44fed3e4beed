/*
 * Tests the XML helpers in Modify and Helper. It checks that elements added under a namespaced
 * parent take the document's namespace, and that element removal and duplicate merging give the
 * expected document.
 */
using System.Linq;
using System.Xml.Linq;
using SourceCode.Install.Xml;
using Xunit;

namespace SourceCode.Install.Tests
{
    public class XmlTests
    {
        [Fact]
        public void ElementsAddedToANamespacedFileTakeItsNamespace()
        {
            using (var scratch = new Scratch())
            {
                var file = scratch.File("web.config", "<configuration xmlns=\"urn:site\"><handlers><add name=\"a\" /></handlers></configuration>");
                var doc = XDocument.Load(file);

                // The local-name() XPath matches whatever the namespace; the new add and its child
                // param are built without a namespace and are expected to end up in urn:site.
                Modify.AddElementsToXPath(doc, "/*[local-name()='configuration']/*[local-name()='handlers']",
                    new[] { new XElement("add", new XAttribute("name", "b"), new XElement("param")) });
                doc.Save(file);

                XNamespace ns = "urn:site";
                Assert.Equal(new[] { "a", "b" }, XDocument.Load(file).Descendants(ns + "add").Select(e => (string)e.Attribute("name")));
                Assert.NotNull(XDocument.Load(file).Descendants(ns + "param").SingleOrDefault());
                Assert.True(Helper.XPathExists(file, "//*[local-name()='add'][@name='b']"));
            }
        }

        [Fact]
        public void RemovingAndMergingNodes()
        {
            using (new Scratch())
            {
                var doc = XDocument.Parse("<root><filter a=\"1\"><x /></filter><keep /><filter a=\"2\"><y /></filter><old /><old /></root>");

                // Every "old" element goes, and removing a name that is absent is a no-op.
                Modify.RemoveNodesFromXDocument(doc, "old");
                Modify.RemoveNodesFromXDocument(doc, "missing");
                // The second filter's children move into the first, and the second filter, with
                // its a="2" attribute, disappears.
                Modify.MergeDuplicateNodes(doc, "filter");

                Assert.Equal("<root><filter a=\"1\"><x /><y /></filter><keep /></root>", doc.ToString(SaveOptions.DisableFormatting));
            }
        }
    }
}
