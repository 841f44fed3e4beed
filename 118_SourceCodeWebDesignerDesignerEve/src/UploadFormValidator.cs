/*
 * Meets the event wizard validator contract by returning an empty string, whatever process and
 * activity are passed.
 */
using Sourcecode.WebDesigner.Designer.MVC;
using SourceCode.WebDesigner.Designer.ObjectModel;

namespace SourceCode.WebDesigner.Designer.Events.InfoPath
{
    public class UploadFormValidator : IEventWizardValidator
    {
        #region Implementation of IEventWizardValidator

        public string Validate(Process process, Activity activity)
        {
            return string.Empty;
        }

        #endregion
    }
}
