/*
 * Dialog host with an ordered page collection, a current page index, and Next and Back navigation.
 */
using System.Collections.ObjectModel;
using System.Windows.Forms;

namespace SourceCode.Management.Controls.Framework
{
    public interface IWizardHostService : IDialogHostService
    {
        Collection<Controls.IPage> Pages { get; }

        int CurrentPageIndex { get; }

        void Next();

        void Back();
    }
}
