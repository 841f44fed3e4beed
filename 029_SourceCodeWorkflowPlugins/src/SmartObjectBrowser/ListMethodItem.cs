/*
 * Subclasses the framework list-method node only to change the type of property node it builds.
 * The constructor forwards everything to the base, and the factory override returns this
 * assembly's PropertyItem, which repeats the same pattern one level down.
 */
using SourceCode.SmartObjects.Client;
using SourceCode.Workflow.Design.EnvironmentSettings;
using SourceCode.Workflow.Plugins.ObjectBrowser;

namespace SourceCode.Workflow.Plugins.SmartObjectBrowser
{
  /// <summary>
  /// List method node of a SmartObject; its properties are created as this assembly's PropertyItem.
  /// </summary>
  public class ListMethodItem : SourceCode.Plugins.SmartObjectBrowser.Framework.ListMethodItemQueryProperty
  {
    public ListMethodItem(ObjectBrowserPlugin plugin, SmartObjectField environmentfield, SmartListMethod listmethod, bool localSmartObject)
      : base(plugin, environmentfield, listmethod, localSmartObject)
    {
    }

    protected override SourceCode.Plugins.SmartObjectBrowser.Framework.PropertyItem CreatePropertyItemInstance(ObjectBrowserPlugin plugin, SmartObjectField environmentfield, SmartProperty property, bool isListMethod, string methodName, bool localSmartObject)
    {
      // A new node is built on every call, and the arguments pass through unchanged.
      return new PropertyItem(plugin, environmentfield, property, isListMethod, methodName, localSmartObject);
    }
  }
}
