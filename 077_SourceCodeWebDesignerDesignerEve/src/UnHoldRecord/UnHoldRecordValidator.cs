/*
 * Validator for UnHoldRecord: Validate ignores its arguments and returns string.Empty for every
 * process and activity.
 */
using Sourcecode.WebDesigner.Designer.MVC;
using SourceCode.WebDesigner.Designer.ObjectModel;

namespace SourceCode.WebDesigner.Designer.Events.UnHoldRecord
{
    public class UnHoldRecordValidator : IEventWizardValidator
    {
        public string Validate(Process process, Activity activity)
        {
            return string.Empty;
        }
    }
}
