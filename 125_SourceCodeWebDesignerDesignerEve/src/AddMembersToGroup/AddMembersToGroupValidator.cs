/*
 * Validates the add-members-to-group activity by passing the process and activity straight to
 * General.ValidateReferenceFields and returning its string unchanged.
 */
using SourceCode.WebDesigner.Designer.ObjectModel;
using Sourcecode.WebDesigner.Designer.MVC;
using static Sourcecode.WebDesigner.Designer.MainApplication;
using SourceCode.WebDesigner.DesignerPlugin.General;
using System.Windows.Controls;

namespace SourceCode.WebDesigner.Designer.Events.ActiveDirectory.AddMembersToGroup
{
    public class AddMembersToGroupValidator : IEventWizardValidator
    {
        public string Validate(Process process, Activity activity)
        {
            return General.ValidateReferenceFields(process, activity);
        }


    }
}
