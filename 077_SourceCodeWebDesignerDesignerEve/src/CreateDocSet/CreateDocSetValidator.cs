/*
 * Validator for the create-document-set event. Validate returns an empty string for every process
 * and activity, so it never reports a problem, and all checks for this event happen in the wizard
 * page's TryFinish.
 */
using System.Xml.Linq;
using Sourcecode.WebDesigner.Designer.MVC;

namespace SourceCode.WebDesigner.Designer.Events.CreateDocSet
{
    public class CreateDocSetValidator : IEventWizardValidator
    {
        private string wizardEventName = string.Empty;

        public CreateDocSetValidator()
        {
        }
        public string Validate(SourceCode.WebDesigner.Designer.ObjectModel.Process process, SourceCode.WebDesigner.Designer.ObjectModel.Activity activity)
        {
            XDocument validatedXmlDocumentToBeReturned = null;
            try
            {
                return string.Empty;
            }
            finally
            {
                if (null != validatedXmlDocumentToBeReturned)
                {
                    validatedXmlDocumentToBeReturned = null;
                }
            }
        }
    }
}
