/*
 * Turns on visual styles and GDI+ text rendering, then runs the console form's message loop until
 * that form closes.
 */
using System;
using System.Windows.Forms;

namespace BrokerManagement
{
    static class Program
    {
        /// <summary>
        /// Starts the broker console.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            // This must run before any window is created, or it throws.
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new BrokerConsole());
        }
    }
}
