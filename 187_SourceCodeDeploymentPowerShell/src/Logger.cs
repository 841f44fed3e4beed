namespace SourceCode.Deployment.PowerShell
{
    using System;
    using System.Management.Automation;

    /// <summary>
    /// The Logger Class.
    /// </summary>
    public class Logger
    {
        /// <summary>
        /// Output delegates supplied by the host. They let the deployment logic write messages and
        /// errors without depending on a cmdlet.
        /// </summary>
        private readonly Action<MessageType, string> _logMessage;
        private readonly Action<ErrorRecord> _writeError;
        private readonly Action<Exception> _writeLogInformation;

        /// <summary>
        /// Initializes a new instance of the <see cref="Logger"/> class.
        /// </summary>
        /// <param name="logMessage">The Log Message.</param>
        /// <param name="writeError">The Write Error.</param>
        /// <param name="writeLogInformation">The Write Log Information.</param>
        public Logger(Action<MessageType, string> logMessage, Action<ErrorRecord> writeError, Action<Exception> writeLogInformation)
        {
            // The delegates are stored as given. A null delegate only fails when the matching
            // method is called, with a NullReferenceException.
            _logMessage = logMessage;
            _writeError = writeError;
            _writeLogInformation = writeLogInformation;
        }

        /// <summary>
        /// Log Message.
        /// </summary>
        /// <param name="type">Value Indicating Message Type.</param>
        /// <param name="message">The Message.</param>
        public void LogMessage(MessageType type, string message)
        {
            // Forwards the message and its type unchanged to the host's delegate.
            this._logMessage(type, message);
        }

        /// <summary>
        /// Write Error.
        /// </summary>
        /// <param name="errorRecord">The Error Record.</param>
        public void WriteError(ErrorRecord errorRecord)
        {
            // Forwards the error record to the host's delegate.
            this._writeError(errorRecord);
        }

        /// <summary>
        /// Write Information.
        /// </summary>
        /// <param name="error">The Error.</param>
        public void WriteLogInformation(Exception error)
        {
            // Passes the exception to the host's delegate for additional logging.
            this._writeLogInformation(error);
        }
    }
}
