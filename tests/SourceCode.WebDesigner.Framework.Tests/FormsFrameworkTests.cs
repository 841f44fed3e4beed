/*
 * Exercises FrameworkBase's two context-data calls. GetContextData picks the ContextPlugins of one
 * named property out of the designer's InputData XML and returns them wrapped as
 * ContextList/ContextPlugin. GetOnDemandContextData loads a class by assembly and type name and
 * calls a named method on it with the given arguments. The nested ItemsPlugin gives the on-demand
 * call a target whose answer shows the order the arguments arrive in.
 */
using SourceCode.WebDesigner.FrameworkForms;
using Xunit;

namespace SourceCode.WebDesigner.Framework.Tests
{
    public class FormsFrameworkTests
    {
        [Fact]
        public void ContextDataListsThePluginsOfTheAskedProperty()
        {
            const string designerData = "<InputData>"
                + "<Property><Name>ItemReferencesData</Name><Value><ContextPlugins><ContextPlugin>SmartObjectItem</ContextPlugin>"
                + "<ContextAssembly>A</ContextAssembly><ContextClass>A.Items</ContextClass><ContextMethod>OnDemandList</ContextMethod></ContextPlugins></Value></Property>"
                + "<Property><Name>Other</Name><Value><ContextPlugins><ContextPlugin>CRMEntity</ContextPlugin></ContextPlugins></Value></Property>"
                + "</InputData>";

            // Only ItemReferencesData is asked for, so the CRMEntity plugin of the Other property
            // must not appear in the list.
            string list = new FrameworkBase().GetContextData(designerData, null, "ItemReferencesData");

            Assert.Equal("<ContextList><ContextPlugin><ContextPlugin>SmartObjectItem</ContextPlugin><ContextAssembly>A</ContextAssembly>"
                + "<ContextClass>A.Items</ContextClass><ContextMethod>OnDemandList</ContextMethod></ContextPlugin></ContextList>", list);
        }

        [Fact]
        public void OnDemandContextDataCallsThePluginByNameAndReportsAMissingOne()
        {
            var framework = new FrameworkBase();
            string assembly = typeof(ItemsPlugin).Assembly.FullName;

            // ItemsPlugin joins its parameters in order. The answer therefore shows that Orders
            // and SmartObject land as name and type, and data and cs land as data and connection
            // string.
            Assert.Equal("Orders|SmartObject|data|cs", framework.GetOnDemandContextData(null, "data", "cs", assembly, typeof(ItemsPlugin).FullName, "OnDemandList", "Orders", "SmartObject"));
            // An unknown class name is answered with an error string that starts with <Error>, not
            // with an exception.
            Assert.StartsWith("<Error>", framework.GetOnDemandContextData(null, "data", "cs", assembly, "No.Such.Plugin", "OnDemandList", "Orders", "SmartObject"));
        }

        public class ItemsPlugin
        {
            public string OnDemandList(string name, string type, string data, string connectionString)
            {
                return string.Join("|", name, type, data, connectionString);
            }
        }
    }
}
