/*
 * Supplies drag data and property children for a single, non-list SmartObject method node on top
 * of the framework base class. The base builds the tree and calls CreatePropertyItemInstance for
 * each property, which returns this assembly's PropertyItem. DragData serializes the method as a
 * workflow field part bound to a server setting, or returns null when dragging is off.
 */
using System.IO;
using SourceCode.Workflow.Plugins.ObjectBrowser;
using SourceCode.Workflow.Plugins.EnvironmentSettings;
using SourceCode.SmartObjects.Client;
using SourceCode.Plugins.SmartObjectBrowser.Framework;
using SourceCode.Workflow.Design.EnvironmentSettings;
using SourceCode.Workflow.Design;
using SourceCode.Framework;
using SourceCode.Workflow.Authoring;
using SourceCode.EnvironmentSettings.Client;

namespace SourceCode.Workflow.Plugins.SmartObjectBrowser
{
  public class SingleMethodItem : SingleMethodItemQueryProperty
  {
    public SingleMethodItem(
      ObjectBrowserPlugin plugin,
      SmartObjectField environmentfield,
      SmartMethod method,
      bool localSmartObject)
      : base(plugin, environmentfield, method, localSmartObject)
    {
      this.AllowDrag = true;
    }

    /// <summary>
    /// Overrides the framework factory so property children are this plugin's PropertyItem type;
    /// every argument is passed through unchanged.
    /// </summary>
    protected override SourceCode.Plugins.SmartObjectBrowser.Framework.PropertyItem CreatePropertyItemInstance(ObjectBrowserPlugin plugin, SmartObjectField environmentfield, SmartProperty property, bool isListMethod, string methodName, bool localSmartObject)
    {
      
     return new PropertyItem(plugin, environmentfield, property, isListMethod, methodName, localSmartObject);
    }
    public override object DragData
    {
      get
      {
        object obj = null;
        MemoryStream ms = null;
        if (this.AllowDrag)
        {
          // The false flag marks a single method, in contrast to the list method parts built with
          // true.
          SourceCode.Workflow.Design.SmartObjectFieldPart part = new SourceCode.Workflow.Design.SmartObjectFieldPart(this.Method.SmartObject, this.Method.Name, false);
          // The server binding comes from this node's environment field when present, else from
          // the current environment's default SmartObject field; with neither, the part is
          // serialized without a server.
          if (this.EnvironmentFieldPart != null)
            part.Server = new K2Field(new K2FieldPart[] { this.EnvironmentFieldPart });
          else
          {
            EnvironmentField field = EnvironmentPlugin.EnvironmentSettingsManager.CurrentEnvironment.GetDefaultField(typeof(SmartObjectField));
            if (field != null)
            {
              // Need to copy the environment field(smartobject) settings for the Workflow Field
              ArtifactLibraryFieldPart cloneField = new ArtifactLibraryFieldPart(field);
              part.Server = new K2Field(new K2FieldPart[] { cloneField });
            }
          }
          ms = part.CloneToStream();
        }
        obj = ms;
        return obj;
      }
    }
  }
}
