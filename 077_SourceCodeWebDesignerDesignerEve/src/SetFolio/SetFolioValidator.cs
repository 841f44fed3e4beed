/*
 * Validator paired with the SetFolio page: Validate ignores both arguments and returns
 * string.Empty for every process and activity.
 */
using Sourcecode.WebDesigner.Designer.MVC;
using SourceCode.WebDesigner.Designer.ObjectModel;

namespace SourceCode.WebDesigner.Designer.Events.SetFolio
{
    public class SetFolioValidator : IEventWizardValidator
    {
        public SetFolioValidator()
        {
        }

        public string Validate(Process process, Activity activity)
        {
            return string.Empty;
        }
    }
}
