/*
 * Node for one SmartObject definition that extends the framework base with drag support, this
 * plugin's method group nodes and a licence check. The base builds its children through the two
 * factory overrides, so the single and list method groups are the types created here. Dragging
 * serializes the whole SmartObject as a workflow field part bound either to the node's environment
 * field or to the current environment's default SmartObject field.
 */
using System.IO;
using SourceCode.Workflow.Plugins.ObjectBrowser;
using SourceCode.Workflow.Plugins.EnvironmentSettings;
using SourceCode.SmartObjects.Authoring;
using SourceCode.Plugins.SmartObjectBrowser.Framework;
using SourceCode.Workflow.Design.EnvironmentSettings;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Authoring;
using SourceCode.Framework;
using SourceCode.SmartObjects.Client;
using SourceCode.EnvironmentSettings.Client;

namespace SourceCode.Workflow.Plugins.SmartObjectBrowser
{
  /// <summary>
  /// Display the SmartMethods and Properties  in a tree view
  /// using the SmartObject Metadata information
  /// </summary>
  public class SmartObjectItem : SmartObjectItemQueryMethod
  {
    public SmartObjectItem(
      ObjectBrowserPlugin plugin,
      SmartObjectField environmentfield,
      SmartObjectDefinition smartobjectdefinition,
      bool localSmartObject)
      : base(plugin, environmentfield, smartobjectdefinition, localSmartObject)
    {
      // An inconsistent definition can still be browsed but not dragged, and DragData then returns
      // null.
      this.AllowDrag = (this.soDefinition.Inconsistent == false);
    }

    public override object DragData
    {
      get
      {
        object obj = null;
        MemoryStream ms = null;
        if (this.AllowDrag)
        {
          // This constructor takes the SmartObject alone, with no method name, so the part refers
          // to the whole object.
          SourceCode.Workflow.Design.SmartObjectFieldPart part = new SourceCode.Workflow.Design.SmartObjectFieldPart(this.SmartObject);

          // Falls back to the current environment's default SmartObject field when the node has no
          // environment field; if that is also missing, no server is set.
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

    protected override SourceCode.Plugins.SmartObjectBrowser.Framework.SingleMethodRootItem CreateSingleMethodRootItemInstance(ObjectBrowserPlugin plugin, SmartObjectField environmentfield, SmartMethodCollection methodcollection, bool localSmartObject)
    {
      
      return new SingleMethodRootItem(plugin, environmentfield, methodcollection, localSmartObject);
    }

    protected override SourceCode.Plugins.SmartObjectBrowser.Framework.ListMethodRootItem CreateListMethodRootItemInstance(ObjectBrowserPlugin plugin, SmartObjectField environmentfield, SmartListMethodCollection listmethodcollection, bool localSmartObject)
    {
      return new ListMethodRootItem(plugin, environmentfield, listmethodcollection, localSmartObject);
    }

    /// <summary>
    /// Saving to local requires both the licence feature named here and the base class's own
    /// condition.
    /// </summary>
    protected override bool AllowSaveToLocal
    {
      get 
      {
        return K2LicenseProvider.IsFeatureEnabled("Allow User Defined SmartObjects") && base.AllowSaveToLocal;
      }
    }
  }
}
