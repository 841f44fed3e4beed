/*
 * Validates a remove-members-from-group event by passing the process and activity to
 * General.ValidateReferenceFields and returning its string result unchanged.
 */
using Sourcecode.WebDesigner.Designer.MVC;
using SourceCode.WebDesigner.Designer.ObjectModel;

namespace SourceCode.WebDesigner.Designer.Events.ActiveDirectory.RemoveMembersFromGroup
{
    public class RemoveMembersFromGroupValidator : IEventWizardValidator
    {

        public string Validate(Process process, Activity activity)
        {
            return Events.ActiveDirectory.General.ValidateReferenceFields(process, activity);
        }

       

    }
}
