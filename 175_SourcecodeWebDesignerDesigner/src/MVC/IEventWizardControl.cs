/*
 * Event wizard control that is given its wizard pages, a process and activity, and its hosting
 * WizardContainer.
 */
using System.Collections.Generic;
using System.Windows.Controls;
using SourceCode.WebDesigner.Designer.ObjectModel;


namespace Sourcecode.WebDesigner.Designer.MVC
{
    public interface IEventWizardControl
    {
        void SetPages(List<IWizardControl> eventWizardPages);
        void Initialize(Process process, Activity activity);
        void SetWizardContainer(WizardContainer wizardContainer);
    }
}
