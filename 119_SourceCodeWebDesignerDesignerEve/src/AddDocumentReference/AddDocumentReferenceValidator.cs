/*
 * Implements the event wizard's validation hook; Validate returns an empty string for every
 * process and activity passed in.
 */
using Sourcecode.WebDesigner.Designer.MVC;
using SourceCode.WebDesigner.Designer.ObjectModel;

namespace SourceCode.WebDesigner.Designer.Events.ReferenceItem.AddDocumentReference
{
    public class AddDocumentReferenceValidator : IEventWizardValidator
    {
        public string Validate(Process process, Activity activity)
        {
            return string.Empty;
        }
    }
}
