/*
 * Implements the wizard validator contract by returning an empty string for every process and
 * activity passed in.
 */
using Sourcecode.WebDesigner.Designer.MVC;
using SourceCode.WebDesigner.Designer.ObjectModel;

namespace SourceCode.WebDesigner.Designer.Events.ActiveDirectory.CreateGroup
{
    public class CreateGroupValidator : IEventWizardValidator
    {
        public string Validate(Process process, Activity activity)
        {
            // Neither argument is read, so null inputs still yield the empty string.
            return string.Empty;
        }
    }
}
