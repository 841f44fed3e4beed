/*
 * Validator for the disable-user event whose Validate hands the process and activity to
 * General.ValidateReferenceFields.
 */
using SourceCode.WebDesigner.Designer.ObjectModel;
using Sourcecode.WebDesigner.Designer.MVC;

namespace SourceCode.WebDesigner.Designer.Events.ActiveDirectory.DisableUser
{
    public class DisableUserValidator : IEventWizardValidator
    {
        public string Validate(Process process, Activity activity)
        {
            // The helper's string result is returned unchanged.
            return General.ValidateReferenceFields(process, activity);
        }
    }
    
}
