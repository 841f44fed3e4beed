/*
 * Subclasses the framework property node so that each extended-property node under it is built as
 * this assembly's PropertyExtendedItem. The constructor forwards its arguments unchanged, and the
 * single factory override makes the swap, the same way ListMethodItem produces this class.
 */
using SourceCode.SmartObjects.Client;
using SourceCode.Workflow.Design.EnvironmentSettings;
using SourceCode.Workflow.Plugins.ObjectBrowser;

namespace SourceCode.Workflow.Plugins.SmartObjectBrowser
{
  /// <summary>
  /// Property node of a SmartObject method; it exists so that its extended parts are created as this assembly's
  /// PropertyExtendedItem.
  /// </summary>
  public class PropertyItem : SourceCode.Plugins.SmartObjectBrowser.Framework.PropertyItem
  {
    public PropertyItem(ObjectBrowserPlugin plugin, SmartObjectField environmentfield, SmartProperty property, bool isListMethod, string methodName, bool localSmartObject)
      : base(plugin, environmentfield, property, isListMethod, methodName, localSmartObject)
    {
    }

    protected override SourceCode.Plugins.SmartObjectBrowser.Framework.PropertyExtendedItem CreatePropertyExtendedItemInstance(ObjectBrowserPlugin plugin, SmartObjectField environmentfield, SmartProperty property, bool isListMethod, string methodName, string extendedPropertyName, bool localSmartObject)
    {
      // extendedPropertyName is the only value added to the property node's own arguments, and a
      // new node is returned on every call.
      return new PropertyExtendedItem(plugin, environmentfield, property, isListMethod, methodName, extendedPropertyName, localSmartObject);
    }
  }
}
