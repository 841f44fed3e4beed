using System;
using System.Drawing.Printing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace SourceCode.SetupManager.UI.Panels
{
    /// <summary>
    /// A rich text box that renders a range of its text onto a printer page.
    /// </summary>
    public class RichTextBoxPrintCtrl : RichTextBox
    {
        private const double AnInch = 14.4; // hundredths of an inch to twips
        private const int WM_USER = 0x0400;
        private const int EM_FORMATRANGE = WM_USER + 57;

        [StructLayout(LayoutKind.Sequential)]
        private struct RECT { public int Left, Top, Right, Bottom; }

        [StructLayout(LayoutKind.Sequential)]
        private struct CHARRANGE { public int cpMin, cpMax; }

        [StructLayout(LayoutKind.Sequential)]
        private struct FORMATRANGE { public IntPtr hdc, hdcTarget; public RECT rc, rcPage; public CHARRANGE chrg; }

        [DllImport("user32.dll")]
        private static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wp, IntPtr lp);

        /// <summary>
        /// Prints the characters from charFrom to charTo within the page's margins; returns the index of the
        /// first character that did not fit.
        /// </summary>
        public int Print(int charFrom, int charTo, PrintPageEventArgs e)
        {
            var fmt = new FORMATRANGE();
            fmt.rc = new RECT { Top = (int)(e.MarginBounds.Top * AnInch), Bottom = (int)(e.MarginBounds.Bottom * AnInch), Left = (int)(e.MarginBounds.Left * AnInch), Right = (int)(e.MarginBounds.Right * AnInch) };
            fmt.rcPage = new RECT { Top = (int)(e.PageBounds.Top * AnInch), Bottom = (int)(e.PageBounds.Bottom * AnInch), Left = (int)(e.PageBounds.Left * AnInch), Right = (int)(e.PageBounds.Right * AnInch) };
            fmt.chrg = new CHARRANGE { cpMin = charFrom, cpMax = charTo };

            IntPtr hdc = e.Graphics.GetHdc();
            fmt.hdc = hdc;
            fmt.hdcTarget = hdc;
            IntPtr lParam = Marshal.AllocCoTaskMem(Marshal.SizeOf(fmt));
            try
            {
                Marshal.StructureToPtr(fmt, lParam, false);
                IntPtr res = SendMessage(Handle, EM_FORMATRANGE, new IntPtr(1), lParam);
                return res.ToInt32();
            }
            finally
            {
                SendMessage(Handle, EM_FORMATRANGE, IntPtr.Zero, IntPtr.Zero);
                Marshal.FreeCoTaskMem(lParam);
                e.Graphics.ReleaseHdc(hdc);
            }
        }
    }
}
