/*
 * Validates a remove-from-all-groups activity by passing it to the shared reference-field check in
 * General and returning that check's message.
 */
using Sourcecode.WebDesigner.Designer.MVC;
using SourceCode.WebDesigner.Designer.ObjectModel;

namespace SourceCode.WebDesigner.Designer.Events.ActiveDirectory.RemoveUserFromAllGroups
{
    public class RemoveUserFromAllGroupsValidator : IEventWizardValidator
    {

        public string Validate(Process process, Activity activity)
        {
            return General.ValidateReferenceFields(process, activity);
        }
    }
}
