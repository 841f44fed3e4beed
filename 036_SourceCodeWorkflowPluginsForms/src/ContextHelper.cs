/*
 * Returns true only when every flag in the requested value is set on the server context; a null
 * context or a null limit path gives false. Example: flags Category|Form accept Form but not
 * Form|Field.
 */
using SourceCode.Workflow.VisualDesigners.WizardHost;
using SourceCode.Workflow.Plugins.Forms.Environment;

namespace SourceCode.Workflow.Plugins.Forms
{
  public class ContextHelper
  {
    public static bool IsAvailableInContext(FormsServerContext context, FormsContextEnum contextEnum)
    {
      if(context == null || context.LimitTreePath == null)
        return false;
      
      if ((context.FormsContextEnum & contextEnum) == contextEnum)
        return true;
      else
        return false;
    }
  }
}
