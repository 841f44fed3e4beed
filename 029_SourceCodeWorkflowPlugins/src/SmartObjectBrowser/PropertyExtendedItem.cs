using SourceCode.SmartObjects.Client;
using SourceCode.Workflow.Design.EnvironmentSettings;
using SourceCode.Workflow.Plugins.ObjectBrowser;

namespace SourceCode.Workflow.Plugins.SmartObjectBrowser
{
  /// <summary>
  /// A part of a file, image or hyperlink property, as the framework node shows it.
  /// </summary>
  public class PropertyExtendedItem : SourceCode.Plugins.SmartObjectBrowser.Framework.PropertyExtendedItem
  {
    public PropertyExtendedItem(ObjectBrowserPlugin plugin, SmartObjectField environmentfield, SmartProperty property, bool isListMethod, string methodName, string extendedPropertyName, bool localSmartObject)
      : base(plugin, environmentfield, property, isListMethod, methodName, extendedPropertyName, localSmartObject)
    {
    }
  }
}
