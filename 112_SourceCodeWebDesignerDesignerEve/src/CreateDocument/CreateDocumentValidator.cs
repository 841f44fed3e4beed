/*
 * Validator for the create-document event wizard; Validate returns an empty string for every
 * process and activity, so it reports no errors.
 */
namespace SourceCode.WebDesigner.Designer.Events.WDE.CreateDocument
{
    using Sourcecode.WebDesigner.Designer.MVC;
    using SourceCode.WebDesigner.Designer.ObjectModel;

    public class CreateDocumentValidator : IEventWizardValidator
    {
        #region IWizardValidator Members

        public string Validate(Process process, Activity activity)
        {
            return string.Empty;
        }
        #endregion
    }
}
