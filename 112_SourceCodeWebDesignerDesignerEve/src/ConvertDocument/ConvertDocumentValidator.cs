/*
 * Supplies an event wizard validator whose check ignores both arguments and always yields an empty
 * string.
 */
using Sourcecode.WebDesigner.Designer.MVC;
using SourceCode.WebDesigner.Designer.ObjectModel;

namespace SourceCode.WebDesigner.Designer.Events.WDE.ConvertDocument
{
  public class ConvertDocumentValidator : IEventWizardValidator
  {
    public string Validate(Process process, Activity activity)
    {
      return string.Empty;
    }
  }
}
