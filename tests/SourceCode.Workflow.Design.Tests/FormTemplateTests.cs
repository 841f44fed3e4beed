/*
 * Covers two InfoPath form template pieces. The first is the rule set collection's InvalidRules,
 * which picks out rules whose actions lack a connection. The second is FormTemplateObject, read
 * from an XML element, written back with GetAsXml and read again. The collection is built through
 * a non-public constructor by reflection, over a Solution at a network path.
 */
using System.Net;
using System.Reflection;
using System.Xml;
using SourceCode.Workflow.Design.InfoPath;
using SourceCode.Workflow.Design.InfoPath.FormTemplate;
using SourceCode.Workflow.Design.InfoPath.FormTemplate.Rules;
using Xunit;

namespace SourceCode.Workflow.Design.Tests
{
    public class FormTemplateTests
    {
        [Fact]
        public void OnlyTheRuleWithAMissingConnectionIsListedAsInvalid()
        {
            // The collection has no public constructor. Index 0 takes the first non-public
            // instance constructor, which is given the Solution.
            var ruleSets = (RuleSetCollection)typeof(RuleSetCollection).GetConstructors(BindingFlags.NonPublic | BindingFlags.Instance)[0]
                .Invoke(new object[] { new Solution(new NetworkLocation("/forms/expense.xsn")) });
            var ruleSet = new RuleSet("On load");
            var broken = new Rule("Query orders", null, true);
            // A query action with a null connection makes this rule invalid. The second rule has
            // no actions and must not be listed.
            broken.Actions.Add(new QueryAction(null));
            ruleSet.Rules.Add(broken);
            ruleSet.Rules.Add(new Rule("Show summary", null, true));
            ruleSets.Add(ruleSet);

            Assert.Equal(new[] { broken }, ruleSets.InvalidRules);
        }

        [Fact]
        public void ASavedTemplateKeepsItsServerDescriptionWhenLoadedBack()
        {
            var xml = new XmlDocument();
            // Both description elements sit beside their value elements. The round trip must keep
            // them apart.
            xml.LoadXml("<formTemplate name='Expense'><k2Server>srv</k2Server><k2ServerDescription>srv part</k2ServerDescription>"
                + "<sharePointEnvironmentLibraryUrl>http://sp/lib</sharePointEnvironmentLibraryUrl>"
                + "<sharePoinEnvironmentLibraryUrlDescription>lib part</sharePoinEnvironmentLibraryUrlDescription><taskActionControls /></formTemplate>");
            var saved = new FormTemplateObject(xml.DocumentElement, new CredentialCache()).GetAsXml();

            // The XML that GetAsXml produces is fed straight back into the constructor, so the
            // reader must accept the writer's output.
            var loaded = new FormTemplateObject(saved, new CredentialCache());

            Assert.Equal("srv part", loaded.K2ServerDescription);
            Assert.Equal("http://sp/lib", loaded.SharePointEnvironmentLibraryUrl);
            Assert.Equal("lib part", loaded.SharePointEnvironmentLibraryUrlDescription);
        }
    }
}
