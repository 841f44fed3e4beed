/*
 * Accepts every hold record activity without checks: Validate returns an empty string for any
 * process and activity it is given.
 */
using Sourcecode.WebDesigner.Designer.MVC;
using SourceCode.WebDesigner.Designer.ObjectModel;

namespace SourceCode.WebDesigner.Designer.Events.HoldRecord
{
    public class HoldRecordValidator : IEventWizardValidator
    {
        #region Interface Implementation
        public string Validate(Process process, Activity activity)
        {
            //there is no validation needed
            return (string.Empty);
        }
        #endregion
    }
}
