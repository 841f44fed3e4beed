/*
 * Validator for the upload-document event that never reports errors: Validate always returns an
 * empty string, so every activity passes.
 */
using Sourcecode.WebDesigner.Designer.MVC;
using SourceCode.WebDesigner.Designer.ObjectModel;

namespace SourceCode.WebDesigner.Designer.Events.UploadDocument
{
    public class UploadDocumentValidator : IEventWizardValidator
    {
        #region IEventWizardValidator Members

        public string Validate(Process process, Activity activity)
        {
            string errors = string.Empty;
            return errors;
        }

        #endregion
    }
}
