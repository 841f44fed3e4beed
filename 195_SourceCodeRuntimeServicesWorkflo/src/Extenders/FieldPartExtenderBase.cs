using SourceCode.ComponentModel;
using SourceCode.PersistableObjects.Dom;

namespace SourceCode.Runtime.Services.Workflow.Extenders
{
  /// <summary>
  /// Base of the extenders of field parts. A part is named by its object's Guid beneath the
  /// namespace of the item that holds it, the name the deployment finds field parts by.
  /// </summary>
  public class FieldPartExtenderBase : WorkflowExtenderBase
  {
    protected override FormalNamespace OnCreateNamespace(FormalNamespace formalNamespace, PoObject obj, GetItemOptions getOptions)
    {
      if (obj.Guid.HasValue)
      {
        return new FormalNamespace(formalNamespace, obj.Guid.Value.ToString());
      }
      return base.OnCreateNamespace(formalNamespace, obj, getOptions);
    }

    protected override TypeRef CreateBaseType()
    {
      return new TypeRef("FieldPart", "urn:SourceCode/Workflow", base.CreateBaseType());
    }
  }
}
