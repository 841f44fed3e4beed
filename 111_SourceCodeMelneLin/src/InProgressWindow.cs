/*
 * Shows a modal progress form on its own thread and closes it on request. OpenProgressWindow
 * creates the form and starts the thread, whose only job is ShowDialog followed by cleanup.
 * CloseProgressWindow asks the form to unload, waits for that thread, aborts it, clears both
 * fields and refreshes the main form. Both methods share the progressWindow and thread fields, so
 * Open must come before Close for anything to be closed.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using System.Threading;
using SourceCode.MelneLin.Environment.Forms;

namespace SourceCode.MelneLin
{
    // Provides the incapsulation of the Progress Window.  Makes a new thread 
    // to run the progress window and caputre events
    public class InProgressWindow : IDisposable
    {
        private frmInProgressWindow progressWindow;
        private Thread thread;
        private K2ApplicationManager _applicationmanager;
        private bool _disposed;
        #region Constructor

        public InProgressWindow(K2ApplicationManager Applicationmanager)
        {
            _applicationmanager = Applicationmanager;
        }
        #endregion
        #region Properties
        #region ApplicationManager

        public K2ApplicationManager ApplicationManager
        {
            get { return _applicationmanager; }
            set { _applicationmanager = value; }
        }
        #endregion
        #endregion


        #region OpenProgressWindow
        /// <summary>
        /// used to open the Progress Window
        /// </summary>
        /// <param name="windowtype">Kind of progress window to show</param>
        public void OpenProgressWindow( SourceCode.MelneLin.Environment.Forms.MelneLinInProgressWindow windowtype)
        {
            try
            {
                // The form is created on the calling thread and only shown on the new one, which
                // is a foreground thread by default.
                progressWindow = new frmInProgressWindow(windowtype);
                thread = new Thread(new ThreadStart(ThreadProgressWindow));
                thread.Start();
            }
            catch (Exception e)
            {
                throw e;
            }
        }
        #endregion

        #region ThreadProgressWindow
        /// <summary>
        /// Runs as the seperate Thread
        /// </summary>
        private void ThreadProgressWindow()
        {
            try
            {
                // ShowDialog blocks this thread until the form closes. The field is then cleared,
                // which CloseProgressWindow guards against by copying it first.
                progressWindow.ShowDialog();
                progressWindow.Dispose();
                progressWindow = null;
            }
            catch (Exception e)
            {
                throw e;
            }
        }
        #endregion

        #region CloseProgressWindow
        /// <summary>
        /// Closes the Progress Window
        /// </summary>
        public void CloseProgressWindow()
        {
            try
            {
                // close window and join thread
                if (thread != null)
                {
                    // The local copy keeps the reference steady, since the worker thread may set
                    // progressWindow to null between the check and the call.
                    frmInProgressWindow window = progressWindow;
                    if (window != null)
                    {
                        window.UnloadWindow();
                    }
                    // Join waits until the worker's ShowDialog has returned.
                    thread.Join();
                }
            }

            catch (System.Threading.ThreadAbortException)
            {
            }
            catch (Exception e)
            {
                throw e;
            }
            finally
            {
                // abort thread
                if (thread != null)
                {
                    try
                    {
                        // Runs even after a successful join; a ThreadAbortException raised here is
                        // swallowed.
                        thread.Abort();
                    }
                    catch (System.Threading.ThreadAbortException)
                    {
                    }

                    thread = null;
                }

                // clean up window
                progressWindow = null;
            }

            // give time to refresh
            Thread.Sleep(10);
            // If Close runs without Open, only the pause and the refresh happen.
            // ApplicationManager and its MainForm must be set.
            this._applicationmanager.MainForm.Refresh();
        }
        #endregion
        #region Dispose

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
            }
        }
        #endregion
    }
}
