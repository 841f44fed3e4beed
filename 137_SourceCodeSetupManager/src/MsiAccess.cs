/*
 * Wraps msi.dll calls so a package can be installed in-process while Windows Installer messages
 * are forwarded to a caller-supplied LogHandler. Init must run first: it sets the internal UI
 * level and registers MyInstallUIHandler as the external UI callback. Install then calls
 * MsiInstallProduct, during which msi.dll invokes that callback; it labels each message by its
 * high byte and passes on "LABEL#text", the form Install.Log splits on '#'.
 */
using System;
using System.Runtime.InteropServices;
using SourceCode.Install.Common.Classes;
using SourceCode.Install.Common;

namespace SourceCode.SetupManager
{
    public class MsiAccess
    {
        [DllImport("msi.dll", EntryPoint = "MsiConfigureProductEx")]
        public static extern int MsiConfigureProductEx(
                string szProduct,
                int iInstallLevel,
                INSTALLSTATE eInstallState,
                string szCommandLine
            );

        [DllImport("msi.dll", EntryPoint = "MsiSetInternalUI")]
        public static extern int MsiSetInternalUI(int installUILevel, IntPtr hWnd);

        [DllImport("msi.dll", EntryPoint = "MsiSetExternalUI")]
        public static extern IntPtr MsiSetExternalUI(InstallUIHandler handler, int messageFilter, IntPtr context);

        [DllImport("msi.dll", EntryPoint = "MsiInstallProduct")]
        public static extern int MsiInstallProduct(string packagePath, string commandLine);

        /// <summary>
        /// Static, so it is shared by every instance; Init stores in it the handler that
        /// MsiSetExternalUI returns as previously installed.
        /// </summary>
        private static IntPtr oldValue = IntPtr.Zero;
        
        /// <summary>
        /// Installs the package
        /// </summary>
        /// <param name="szProduct">Product ID</param>
        /// <param name="iInstallLevel">Install level</param>
        /// <param name="eInstallState">Whether or not to install</param>
        /// <param name="szCommandLine">Commandline argument</param>
        public void SetInstallLevel(
                string szProduct,
                int iInstallLevel,
                INSTALLSTATE eInstallState,
                string szCommandLine
            )
        {
            // The return code of MsiConfigureProductEx is discarded.
            MsiConfigureProductEx(szProduct, iInstallLevel, eInstallState, szCommandLine);
        }

        // This is the callback sent to MsiSetExternalUI
        public delegate int InstallUIHandler(IntPtr context, uint messageType, string message);

        /// <summary>
        /// Holding the delegate in a field keeps it referenced while msi.dll holds a pointer to it;
        /// a delegate kept only in a local could be collected by the garbage collector before a
        /// callback arrives.
        /// </summary>
        private InstallUIHandler uihandler = null;

        // function pointer to forward windows installer log message
        public delegate void LogHandler(string message);

        private LogHandler Log = null;

        /// <summary>
        /// Sets up the handlers
        /// </summary>
        /// <param name="logHandler">Log handler</param>
        /// <param name="iSetInternalUI">Interop UI log value</param>
        public void Init(LogHandler logHandler, int iSetInternalUI)
        {
            //Initialize logging handler
            this.Log = logHandler;
            this.uihandler = new InstallUIHandler(MyInstallUIHandler);

            //Initialize the MSI Interface
            oldValue = IntPtr.Zero;
            // oldValue is IntPtr.Zero at this point, so no owner window is passed.
            MsiSetInternalUI(iSetInternalUI, oldValue);
            // The previous handler returned by msi.dll replaces oldValue; the context passed in is
            // still IntPtr.Zero.
            oldValue = MsiSetExternalUI(this.uihandler, 
                    // Messags we want
                32735, oldValue);
        }

        /// <summary>
        /// Installs the initiated package
        /// </summary>
        public int Install(String packagePath, String packageArgs)
        {
            SC_Trace.WriteIndent("Start Install Package");
            SourceCodeLog.LogMsg(this.ToString(), "packagePath:" + packagePath, SourceCodeLog.MSG_ID.COMPONENT_START);
            SourceCodeLog.LogMsg(this.ToString(), "packageArgs:" + packageArgs, SourceCodeLog.MSG_ID.COMPONENT_START);

            // Blocks until the installation ends and returns the raw Windows Installer result
            // code.
            int iRtn = MsiInstallProduct(packagePath, packageArgs);

            SC_Trace.Write("Exit Code: " + iRtn);
            SC_Trace.WriteIndent("Start Install Package");
            return iRtn;
        }

        /// <summary>
        /// Allows the logging hook in the Managers installation engine
        /// </summary>
        /// <param name="context">IntPtr</param>
        /// <param name="messageType">Windows Installer message type</param>
        /// <param name="message">Actual log message</param>
        /// <returns></returns>
        public int MyInstallUIHandler(IntPtr context, uint messageType, string message)
        {
            // Keeps only the high byte of messageType: 0x0A000123 masks to 0x0A000000 and is
            // labeled PROGRESS; a high byte not listed below leaves the label "Unknown".
            uint uiFlags = (uint)0xFF000000 & messageType;

            string uiStr = "Unknown";

            switch (uiFlags)
            {
                case (uint)0x00000000:
                    uiStr = "FATALEXIT";
                    break;
                case (uint)0x01000000:
                    uiStr = "ERROR";
                    break;
                case (uint)0x02000000:
                    uiStr = "WARNING";
                    break;
                case (uint)0x03000000:
                    uiStr = "USER";
                    break;
                case (uint)0x04000000:
                    uiStr = "INFO";
                    break;
                case (uint)0x05000000:
                    uiStr = "FILESINUSE";
                    break;
                case (uint)0x06000000:
                    uiStr = "RESOLVESOURCE";
                    break;
                case (uint)0x07000000:
                    uiStr = "OUTOFDISKSPACE";
                    break;
                case (uint)0x08000000:
                    uiStr = "ACTIONSTART";
                    break;
                case (uint)0x09000000:
                    uiStr = "ACTIONDATA";
                    break;
                case (uint)0x0A000000:
                    uiStr = "PROGRESS";
                    break;
                case (uint)0x0B000000:
                    uiStr = "COMMONDATA";
                    break;
                case (uint)0x0C000000:
                    uiStr = "INITIALIZE";
                    break;
                case (uint)0x0D000000:
                    uiStr = "END";
                    break;
                case (uint)0x0E000000:
                    uiStr = "SHOWDIALOG";
                    break;
            }
            // With text, the handler gets "LABEL#text"; with null or empty text it gets only the
            // label, which a '#' split sees as a single item.
            if (message != "" && message != null)
            {
                Log(uiStr + "#" + message);
            }
            else
            {
                Log(uiStr);
            }

            // Returning 0 tells Windows Installer the message was not handled here, so its own
            // handling of the message still applies.
            return 0;
        }
    }
}
