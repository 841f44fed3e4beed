/*
 * Validates the convert-multiple-documents event wizard by always returning an empty string, so
 * the wizard gets no error text for any process or activity.
 */
namespace SourceCode.WebDesigner.Designer.Events.WDE.ConvertMultipleDocuments
{
    #region using statements
    using Sourcecode.WebDesigner.Designer.MVC;
    using static Sourcecode.WebDesigner.Designer.Page;
    using SourceCode.WebDesigner.Designer.ObjectModel;
    #endregion

    public class ConvertMultipleDocumentsValidator : IEventWizardValidator
    {
        #region IWizardValidator Members

        public string Validate(Process process, Activity activity)
        {
            return string.Empty;
        }

        #endregion
    }
}
