using System.Windows.Controls;

using SourceCode.Framework;

namespace SourceCode.Workflow.VisualDesigners.WizardHost
{
    /// <summary>
    /// The canvas a ModalWindow lays its content on; content finds its window through it.
    /// </summary>
    public class ModalWindowCanvas : Canvas, IModalWindowCanvas
    {
        private IModalWindow _modalWindow;

        public ModalWindowCanvas(IModalWindow modalWindow)
        {
            _modalWindow = modalWindow;
        }

        public IModalWindow ModalWindow
        {
            get { return _modalWindow; }
        }
    }
}
