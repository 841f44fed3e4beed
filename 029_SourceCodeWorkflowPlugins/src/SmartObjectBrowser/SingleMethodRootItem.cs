/*
 * Plugs this assembly's SingleMethodItem into the framework's method-group node, which calls the
 * factory below once for each method in the collection.
 */
using SourceCode.SmartObjects.Client;
using SourceCode.Workflow.Design.EnvironmentSettings;
using SourceCode.Workflow.Plugins.ObjectBrowser;
using SourceCode.Plugins.SmartObjectBrowser.Framework;

namespace SourceCode.Workflow.Plugins.SmartObjectBrowser
{
  public class SingleMethodRootItem : SourceCode.Plugins.SmartObjectBrowser.Framework.SingleMethodRootItem
  {
    public SingleMethodRootItem(ObjectBrowserPlugin plugin, SmartObjectField environmentfield, SmartMethodCollection methodcollection, bool localSmartObject)
      : base(plugin, environmentfield, methodcollection, localSmartObject)
    {
    }
    /// <summary>
    /// Returning the derived SingleMethodItem gives each method child its drag support, since that
    /// class turns AllowDrag on.
    /// </summary>
    protected override SourceCode.Plugins.SmartObjectBrowser.Framework.SingleMethodItem CreateSingleMethodItemInstance(ObjectBrowserPlugin plugin, SmartObjectField environmentfield, SourceCode.SmartObjects.Client.SmartMethod method, bool localSmartObject)
    {
      return new SingleMethodItem(plugin, environmentfield, method, localSmartObject);
    }
  }
}
