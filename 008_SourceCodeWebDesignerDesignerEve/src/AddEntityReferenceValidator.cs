/*
 * Validator for the entity-reference wizard that accepts every process and activity by returning
 * an empty string.
 */
using Sourcecode.WebDesigner.Designer.MVC;
using SourceCode.WebDesigner.Designer.ObjectModel;

namespace SourceCode.WebDesigner.Designer.Events.CRM
{
    public class AddEntityReferenceValidator : IEventWizardValidator
    {
        public string Validate(Process process, Activity activity)
        {
            return string.Empty;
        }
    }
}
