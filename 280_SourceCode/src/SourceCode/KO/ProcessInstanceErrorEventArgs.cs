using System;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;

namespace SourceCode.KO
{
    /// <summary>
    /// Contains Message and Date Parameters passed to the ProcessInstanceEvents.OnProcessError delegate.
    /// </summary>
    public class ProcessInstanceErrorEventArgs : EventArgs, IDisposable
    {
        /// <summary>
        /// The Exception Message of the Error.
        /// </summary>
        private string m_Message;

        /// <summary>
        /// The Datetime of the Error.
        /// </summary>
        private DateTime m_Date;

        /// <summary>
        /// The Stacktrace of the Error.
        /// </summary>
        private string m_StackTrace;

        /// <summary>
        /// The ProcessInstance where the Error occurred.
        /// </summary>
        private ProcessInstance m_ProcInst;

        /// <summary>
        /// Gets the datetime the error occurred.
        /// </summary>
        public DateTime Date
        {
            get
            {
                // After Dispose this returns DateTime.MinValue rather than throwing.
                return this.m_Date;
            }
        }

        /// <summary>
        /// Gets the equivalent of Exception.Message.
        /// </summary>
        public string Message
        {
            get
            {
                return this.m_Message;
            }
        }

        /// <summary>
        /// Gets the Full Stacktrace as a string of the Execption.
        /// </summary>
        public string StackTrace
        {
            get
            {
                return this.m_StackTrace;
            }
        }

        /// <summary>
        /// Gets the ProcessInstance where the Error occurred.
        /// </summary>
        public ProcessInstance ProcInst
        {
            get
            {
                return this.m_ProcInst;
            }
        }

        /// <summary>
        /// Leaves every field at its default, so Date reads DateTime.MinValue and the other
        /// properties read null.
        /// </summary>
        internal ProcessInstanceErrorEventArgs()
        {
        }

        /// <summary>
        /// Initializes a new instance of the ProcessInstanceErrorEventArgs class.
        /// </summary>
        /// <param name="date">The datetime of the Error Event.</param>
        /// <param name="message">The Exception message.</param>
        /// <param name="stackTrace">The full trace dump.</param>
        /// <param name="procInst">The ProcessInstance that created this error.</param>
        public ProcessInstanceErrorEventArgs(DateTime date, string message, string stackTrace, ProcessInstance procInst)
        {
            // Values are stored as given; no argument is checked, so any of them may be null and
            // reach handlers unchanged.
            this.m_Message = message;
            this.m_Date = date;
            this.m_StackTrace = stackTrace;
            this.m_ProcInst = procInst;
        }

        #region IDisposable Members

        private void DisposeAndSuppressFinalize()
        {
            this.DoDispose();
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only drops references held by this object; the ProcessInstance itself is not disposed,
        /// so its owner keeps responsibility for it.
        /// </summary>
        private void DoDispose()
        {
            this.m_Date = default(DateTime);
            this.m_Message = null;
            this.m_StackTrace = null;
            this.m_ProcInst = null;
        }

        /// <summary>
        /// Release resources used by resource object
        /// </summary>
        /// <param name="disposing">
        /// true:  Release unmanaged and managed resources.
        /// false: Release unmanaged resources only.
        /// </param>
        [HandleProcessCorruptedStateExceptions()]
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)]bool disposing)
        {
            // Both branches reset the same fields, so the disposing flag only decides whether
            // finalization is suppressed here.
            if (disposing)
            {
                this.DisposeAndSuppressFinalize();
            }
            else
            {
                this.DoDispose();
            }
        }

        /// <summary>
        /// Release resources used by resource object
        /// </summary>
        public void Dispose()
        {
            const bool isDisposing = true;
            // Calling Dispose more than once is harmless: the fields are simply reset again.
            this.Dispose(isDisposing);
            GC.SuppressFinalize(this);
        }

        #endregion IDisposable Members
    }
}
