using System.Linq;
using System.Xml.Linq;

namespace SourceCode.WebDesigner.ContextPlugin
{
    /// <summary>
    /// The context browser's list of plug-ins. The designer data names them as ContextPlugins entries (the plug-in's
    /// name, its ContextAssembly, ContextClass and ContextMethod, a ResolveAssembly and ResolveClass and an Image) under
    /// its properties; the browser later calls each plug-in's method on demand with those names.
    /// </summary>
    public class FrameWorkPlugin
    {
        /// <summary>
        /// Lists the context plug-ins of the designer data: those of the property named by implementation, or all of
        /// them when no implementation is given.
        /// </summary>
        public string GetContextListMethod(string inputData, string connectionString, string implementation)
        {
            XDocument data = XDocument.Parse(inputData);
            var plugins = string.IsNullOrEmpty(implementation)
                ? data.Descendants("ContextPlugins")
                : data.Descendants("Property").Where(p => (string)p.Element("Name") == implementation).Descendants("ContextPlugins");
            var list = new XElement("ContextList");
            foreach (XElement plugin in plugins)
                list.Add(new XElement("ContextPlugin", plugin.Elements()));
            return list.ToString(SaveOptions.DisableFormatting);
        }
    }
}
