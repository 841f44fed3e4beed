/*
 * Validator for the create-user event whose Validate accepts any process and activity without
 * checking either, returning an empty string.
 */
using SourceCode.WebDesigner.Designer.ObjectModel;
using Sourcecode.WebDesigner.Designer.MVC;
namespace SourceCode.WebDesigner.Designer.Events.ActiveDirectory.CreateUser
{
    public class CreateUserValidator : IEventWizardValidator
    {
        public string Validate(Process process, Activity activity)
        {
            return string.Empty;
        }
    }
    
}
