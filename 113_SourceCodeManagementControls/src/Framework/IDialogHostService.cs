/*
 * Dialog that hosts one IPage, shows it modally with or without an owner window, and ends it
 * through Cancel or Finish. It also exposes its border style, button set, status text, help link
 * and wait spinner, and acts as a service provider.
 */
using System;
using System.Windows.Forms;

namespace SourceCode.Management.Controls.Framework
{
    public interface IDialogHostService : ISpinnerHost, IServiceProvider, IDisposable
    {
        void RefreshButtonState();

        FormBorderStyle BorderStyle { get; set; }

        Controls.IPage Page { get; set; }

        bool Available { get; }

        void Cancel();

        void Finish();

        DialogResult ShowDialog(IWin32Window parent);
        DialogResult ShowDialog();

        bool CalculateSize { get; set; }

        void SetStatusText(string message);

        DialogButtons DialogButtons { get; set; }

        string HelpDirectUrl { get; set; }

        bool EnableSpinner { get; set; }
    }
}
