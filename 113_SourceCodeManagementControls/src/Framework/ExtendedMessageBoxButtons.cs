/*
 * Reuses the MessageBoxButtons values so both enums cast to each other, and adds one extra choice.
 */
using System.Windows.Forms;

namespace SourceCode.Management.Controls.Framework
{
    public enum ExtendedMessageBoxButtons
    {
        OK = MessageBoxButtons.OK,
        OKCancel = MessageBoxButtons.OKCancel,
        AbortRetryIgnore = MessageBoxButtons.AbortRetryIgnore,
        YesNoCancel = MessageBoxButtons.YesNoCancel,
        YesNo = MessageBoxButtons.YesNo,
        RetryCancel = MessageBoxButtons.RetryCancel,
        /// <summary>
        /// SaveCancel takes the next implicit value after RetryCancel, and MessageBoxButtons has no
        /// member with that value.
        /// </summary>
        SaveCancel
    }
}
