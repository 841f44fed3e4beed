/*
 * Validates an activity within a process and returns the outcome as a string.
 */
using SourceCode.WebDesigner.Designer.ObjectModel;
using System.Windows.Controls;

namespace Sourcecode.WebDesigner.Designer.MVC
{
    public interface IEventWizardValidator
    {
        string Validate(Process process, Activity activity);
    }
}
