/*
 * Validates an update-user event by returning, unchanged, whatever General.ValidateReferenceFields
 * reports for the process and activity.
 */
using Sourcecode.WebDesigner.Designer.Loaders;
using SourceCode.WebDesigner.Designer.ObjectModel;
using Sourcecode.WebDesigner.Designer.DragDrop;
using Sourcecode.WebDesigner.Designer.MVC;

namespace SourceCode.WebDesigner.Designer.Events.ActiveDirectory.UpdateUser
{
    public class UpdateUserValidator : IEventWizardValidator
    {
        public string Validate(Process process, Activity activity)
        {
            string ans = General.ValidateReferenceFields(process, activity);
            return ans;
        }
    }
}
