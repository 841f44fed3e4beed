/*
 * Validation hook for the create-mailbox event wizard that makes no checks: Validate returns an
 * empty string for any process and activity.
 */
using SourceCode.WebDesigner.Designer;
using SourceCode.WebDesigner.Designer.ObjectModel;
using Sourcecode.WebDesigner.Designer.MVC;

namespace SourceCode.WebDesigner.Designer.Events.Exchange.CreateMailbox
{
    public class CreateMailboxValidator: IEventWizardValidator
    {
        public string Validate(Process process, Activity activity)
        {
            return string.Empty;
        }
    }
}
