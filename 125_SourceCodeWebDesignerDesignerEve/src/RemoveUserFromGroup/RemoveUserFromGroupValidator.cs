/*
 * Validates a remove-user-from-group activity by passing the process and activity to
 * General.ValidateReferenceFields and returning the string it produces.
 */
using SourceCode.WebDesigner.Designer.ObjectModel;
using Sourcecode.WebDesigner.Designer.MVC;
using SourceCode.WebDesigner.Designer.Events.ActiveDirectory;

namespace SourceCode.WebDesigner.Designer.Events.ActiveDirectory.RemoveUserFromGroup
{
    public class RemoveUserFromGroupValidator : IEventWizardValidator
    {
        #region Methods
        public string Validate(Process process, Activity activity)
        {
            return General.ValidateReferenceFields(process, activity);
        }
        #endregion
    }
}
