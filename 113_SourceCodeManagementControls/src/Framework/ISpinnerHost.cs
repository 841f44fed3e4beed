/*
 * Text and on/off state of a wait spinner; IDialogHostService inherits it.
 */
namespace SourceCode.Management.Controls.Framework
{
    public interface ISpinnerHost
    {
        string SpinnerText { get; set; }
        bool SpinnerActive { get; set; }
    }
}
