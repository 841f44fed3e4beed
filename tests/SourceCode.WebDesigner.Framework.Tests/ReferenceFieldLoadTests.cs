/*
 * Builds an ItemReferenceField straight from a JSON object, with a controller and a null second
 * argument. It checks that the two name texts are read, while smartObjectReference, which is
 * absent from the JSON, stays null.
 */
using Newtonsoft.Json.Linq;
using SourceCode.WebDesigner.Framework.ObjectModel.Core;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.ConfiguredSmartFields;
using Xunit;

namespace SourceCode.WebDesigner.Framework.Tests
{
    public class ReferenceFieldLoadTests
    {
        [Fact]
        public void AnItemReferenceFieldLoadsItsTextsFromSavedJson()
        {
            using (var controller = new ComponentController())
            {
                var field = new ItemReferenceField(controller, null, JObject.Parse("{ 'smartObjectName': 'Leave', 'smartObjectMethodName': 'Load' }"));
                Assert.Equal("Leave", field.smartObjectName);
                Assert.Equal("Load", field.smartObjectMethodName);
                Assert.Null(field.smartObjectReference);
            }
        }
    }
}
