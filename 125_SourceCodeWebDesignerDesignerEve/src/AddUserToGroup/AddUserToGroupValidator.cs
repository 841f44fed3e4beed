/*
 * Validates the add-user-to-group activity by passing the process and activity to
 * General.ValidateReferenceFields and returning that string as is.
 */
using System.Windows.Controls;
using static Sourcecode.WebDesigner.Designer.MainApplication;
using Sourcecode.WebDesigner.Designer.MVC;
using SourceCode.WebDesigner.DesignerPlugin.General;
using SourceCode.WebDesigner.Designer.ObjectModel;

namespace SourceCode.WebDesigner.Designer.Events.ActiveDirectory.AddUserToGroup
{
    public class AddUserToGroupValidator : IEventWizardValidator
    {
        public string Validate(Process process, Activity activity)
        {
            return General.ValidateReferenceFields(process, activity);
        }
    }
}
