/*
 * Chooses whether a dialog host shows OK with Cancel, or OK only.
 */
namespace SourceCode.Management.Controls.Framework
{
    public enum DialogButtons
    {
        OKCancel,
        OK
    }
}
