/*
 * Plug-in with wizard hooks: Next, Back and finish checks that return bools, plus activity setup,
 * container binding and disposal.
 */
using System;
using System.Windows.Controls;
using SourceCode.WebDesigner.DesignerPlugin;

namespace Sourcecode.WebDesigner.Designer.MVC
{
    public interface IExtendedPlugin : IPlugin, IDisposable
    {
        bool BeforeNext();
        bool BeforeBack();
        bool TryFinish();
        void Initialize(SourceCode.WebDesigner.Designer.ObjectModel.Activity activity);
        void SetWizardContainer(WizardContainer wizardContainer);
    }
}
