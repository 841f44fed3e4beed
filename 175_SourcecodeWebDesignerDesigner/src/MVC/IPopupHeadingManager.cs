/*
 * Popup heading handler that reacts to context menus and binds to a WizardContainer.
 */
namespace Sourcecode.WebDesigner.Designer.MVC
{
    public interface IPopupHeadingManager : IContextMenu
    {
        void SetWizardContainer(WizardContainer wizardContainer);
    }
}
