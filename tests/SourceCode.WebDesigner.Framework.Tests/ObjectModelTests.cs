/*
 * Loads a small process from JSON through ComponentController and checks how the object model is
 * built, saved and queried. ProcessJson is shared with the other test classes. Each node, link,
 * data field and outcome carries a componentId that decides which class the controller builds for
 * it. The tests cover a round trip through Json.NET, plain JSON with no componentId, and paths
 * resolved by ResolveReference. In those paths, a bracketed JSON clause selects members by
 * matching property values, and resolution works against the component loaded last.
 */
using System.Linq;
using Newtonsoft.Json;
using SourceCode.WebDesigner.Framework.ObjectModel.Core;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process;
using Xunit;

namespace SourceCode.WebDesigner.Framework.Tests
{
    public class ObjectModelTests
    {
        /// <summary>
        /// Json.NET's parser accepts the single-quoted names. The process itself is given no
        /// componentId here.
        /// </summary>
        internal const string ProcessJson = @"{
            'systemName': 'Leave', 'title': 'Leave Request', 'jsonId': 'p1',
            'configuration': {
                'dataFields': [ { 'componentId': 50000, 'internalId': 7, 'title': 'Days', 'type': 2, 'numberValue': 3 } ],
                'outcomes': [ { 'componentId': 80021, 'title': 'Submit', 'startWorkflow': true } ] },
            'nodes': [
                { 'componentId': 40000, 'internalId': 1, 'systemName': 'Start', 'title': 'Start', 'isStartActivity': true },
                { 'componentId': 40003, 'internalId': 2, 'systemName': 'End', 'title': 'End' } ],
            'links': [ { 'componentId': 50002, 'internalId': 3, 'systemName': 'Line1', 'fromInternalId': 1, 'toInternalId': 2 } ]
        }";

        [Fact]
        public void ProcessIsBuiltFromJsonSavedAndReadBack()
        {
            using (var controller = new ComponentController())
            {
                var process = controller.LoadFromJson<K2Process>(ProcessJson);
                // The process is written back with plain JsonConvert and read by a second
                // controller. Everything the controller needs to rebuild the objects, componentIds
                // included, must therefore survive serialization.
                var saved = JsonConvert.SerializeObject(process);
                using (var reader = new ComponentController())
                {
                    var copy = reader.LoadFromJson<K2Process>(saved);
                    Assert.Equal("Leave Request", copy.title);
                    // The source JSON gives the process no componentId, yet the copy has 50001, so
                    // the loaded process supplies that value and the save keeps it.
                    Assert.Equal(50001, copy.componentId);
                    Assert.Equal(new[] { "Start", "End" }, copy.nodes.Select(n => n.systemName));
                    Assert.True(copy.nodes[0].isStartActivity);
                    // The end node's runtime type is compared by the part of its full name after
                    // "K2Process.", so componentId 40003 must have built it as the EndActivity
                    // class.
                    Assert.Equal("Activities.EndActivity.EndActivity", copy.nodes[1].GetType().FullName.Split(new[] { "K2Process." }, 2, System.StringSplitOptions.None)[1]);
                    Assert.Equal(2, copy.links.Single().toInternalId);
                    Assert.Equal(3m, copy.configuration.dataFields.Single().numberValue);
                    Assert.True(copy.configuration.outcomes.Single().startWorkflow);
                    // The path is resolved on the reading controller and applies to the copy it
                    // loaded. The bracket selects the data field whose internalId is 7.
                    Assert.Equal("Days", reader.ResolveReference<DataField>("configuration.dataFields[{\"internalId\":7}]").title);
                }
            }
        }

        [Fact]
        public void PlainJsonBecomesADictionaryOfItsValues()
        {
            using (var controller = new ComponentController())
            {
                // With no target type, a JSON object becomes a VariantDictionaryCollection.
                // Json.NET reads the integer 3 as a long, hence 3L.
                var data = (SourceCode.WebDesigner.Framework.ObjectModel.Core.Collections.VariantDictionaryCollection<string, object>)controller.GetObject<object>(null, Newtonsoft.Json.Linq.JToken.Parse("{ 'days': 3, 'note': 'away' }"));
                Assert.Equal(new object[] { 3L, "away" }, new[] { data["days"], data["note"] });
            }
        }

        [Fact]
        public void ReferencesResolveAgainstTheComponentLoadedLast()
        {
            using (var controller = new ComponentController())
            {
                controller.LoadFromJson<K2Process>(ProcessJson);
                Assert.Equal("Leave Request", controller.ResolveReference<string>("title"));
                // Loading a second process on the same controller moves the root that paths
                // resolve against, so the same path now yields the new title.
                controller.LoadFromJson<K2Process>(ProcessJson.Replace("Leave Request", "Expenses"));
                Assert.Equal("Expenses", controller.ResolveReference<string>("title"));
            }
        }

        [Fact]
        public void ABracketedClauseSelectsAClassValuedProperty()
        {
            using (var controller = new ComponentController())
            {
                var process = controller.LoadFromJson<K2Process>(ProcessJson);
                // A bracket may follow a property that holds a single object, not only a list.
                // Here configuration is matched by its own componentId before the path descends
                // into dataFields.
                Assert.Equal("Days", controller.ResolveReference<DataField>("configuration[{\"componentId\":" + process.configuration.componentId + "}].dataFields[{\"internalId\":7}]").title);
            }
        }
    }
}
