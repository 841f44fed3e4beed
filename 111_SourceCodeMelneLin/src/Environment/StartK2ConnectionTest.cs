/*
 * Runs the connection check through the K2ConnectionForm dialog and reports the result. DoTest
 * shows the form modally, stops its worker thread once the form closes and copies any error
 * message to the application manager's Message. Exceptions are published through the exception
 * manager resolved from ServiceProvider, which must be assigned before that path runs.
 */
using System;
using SourceCode.MelneLin.Common;

namespace SourceCode.MelneLin.Environment
{
    public class StartK2ConnectionTest : IDisposable
    {
        /// <summary>
        /// Overwritten only when the form reports a non-empty error, so it keeps the last error
        /// this instance received, and that value is written to Message on every call.
        /// </summary>
        private string _connectionres = string.Empty;
        private K2ServiceProvider _serviceProvider;

        #region Properties

        public K2ExceptionManager K2ExceptionManager
        {
            get { return (K2ExceptionManager)GetService(typeof(IExceptionManager)); }
        }

        #endregion
        public K2ServiceProvider ServiceProvider
        {
            set { _serviceProvider = value; }
            get { return _serviceProvider; }
        }

        public void DoTest(K2ApplicationManager ApplicationManager)
        {
            try
            {
                var connectionfriom = new K2ConnectionForm(ApplicationManager);
                connectionfriom.ShowDialog();
                // Aborts the worker thread unless an abort has already been requested, for example
                // by the dialog's Cancel button.
                if (connectionfriom.NewTread.ThreadState != System.Threading.ThreadState.AbortRequested)
                {
                    connectionfriom.NewTread.Abort();
                }
                if (connectionfriom.ErrorMsg != string.Empty)
                {
                    _connectionres = connectionfriom.ErrorMsg;
                }
                connectionfriom.Dispose();
                connectionfriom = null;
                ApplicationManager.Message = _connectionres;
            }
            catch (Exception ex)
            {
                K2ExceptionManager.PublishException(ex);
            }
        }

        public object GetService(Type serviceType)
        {
            return ServiceProvider.GetService(serviceType);
        }

        #region IDisposable Members

        private bool _disposed;

        public void Dispose()
        {
            Dispose(true);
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
