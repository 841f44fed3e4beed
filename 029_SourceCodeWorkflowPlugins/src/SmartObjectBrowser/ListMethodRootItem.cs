using SourceCode.SmartObjects.Client;
using SourceCode.Workflow.Design.EnvironmentSettings;
using SourceCode.Workflow.Plugins.ObjectBrowser;

namespace SourceCode.Workflow.Plugins.SmartObjectBrowser
{
  /// <summary>
  /// Root node for the list methods of a SmartObject; it exists so that its children are created as this
  /// assembly's ListMethodItem.
  /// </summary>
  public class ListMethodRootItem : SourceCode.Plugins.SmartObjectBrowser.Framework.ListMethodRootItem
  {
    public ListMethodRootItem(ObjectBrowserPlugin plugin, SmartObjectField environmentfield, SmartListMethodCollection listmethodcollection, bool localSmartObject)
      : base(plugin, environmentfield, listmethodcollection, localSmartObject)
    {
    }

    protected override SourceCode.Plugins.SmartObjectBrowser.Framework.ListMethodItem CreateListMethodItemInstance(ObjectBrowserPlugin plugin, SmartObjectField environmentfield, SmartListMethod listmethod, bool localSmartObject)
    {
      return new ListMethodItem(plugin, environmentfield, listmethod, localSmartObject);
    }
  }
}
