/*
 * Implements the event wizard validator with a Validate method that never reads its arguments.
 */
using Sourcecode.WebDesigner.Designer.MVC;
using SourceCode.WebDesigner.Designer.ObjectModel;

namespace SourceCode.WebDesigner.Designer.Events.CRM
{
    public class CreateEntityItemValidator : IEventWizardValidator
    {
        public string Validate(Process process, Activity activity)
        {
            // Returned even when both arguments are null.
            return string.Empty;
        }
    }
}
