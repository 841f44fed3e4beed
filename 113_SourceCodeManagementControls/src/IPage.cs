/*
 * IPage gets a parent service provider and can be activated and deactivated. It has dirty state,
 * text, description and a help id, plus Cancel, Finish and Validate hooks that return bool.
 * IWizardPage adds ValidateNext, while IUserControlPage stands apart with only ValidateAccept.
 */
using System;
using System.ComponentModel;

namespace SourceCode.Management.Controls
{
    public interface IPage : IServiceProvider, IDisposable
    {
        void SetProvider(IServiceProvider parentProvider);

        void Activate();

        void Deactivate();

        bool IsDirty { get; }

        bool SetMinimumSizeToInitialSize { get; set; }

        bool Cancel();

        bool Finish();

        string Text { get; set; }

        string Description { get; set; }

        int HelpID { get; set; }

        bool ValidateAccept();

        bool ValidateCancel();

        bool ValidateClose();
    }

    public interface IWizardPage : IPage
    {
        bool ValidateNext();
    }

    public interface IUserControlPage
    {
        bool ValidateAccept();
    }
}
