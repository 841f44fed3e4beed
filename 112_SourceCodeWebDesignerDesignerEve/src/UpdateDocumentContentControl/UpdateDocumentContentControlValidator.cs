/*
 * Validator for this event wizard that accepts every activity: Validate always returns an empty
 * string, whatever process or activity is passed.
 */
using SourceCode.WebDesigner.Designer.ObjectModel;
using Sourcecode.WebDesigner.Designer.MVC;

namespace SourceCode.WebDesigner.Designer.Events.WDE.UpdateDocumentContentControl
{
    public class UpdateDocumentContentControlValidator : IEventWizardValidator
    {
        #region IEventWizardValidator Members

       public string Validate(Process process, Activity activity)
        {
            return string.Empty;
        }

        #endregion
    }
}
