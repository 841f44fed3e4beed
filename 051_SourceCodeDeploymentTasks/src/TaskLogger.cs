using System;
using System.Globalization;
using System.Diagnostics;
using SourceCode.Framework;




namespace SourceCode.DeploymentTasks
{
    /// <summary>
    /// TaskLogger: Replicates ILogger functionality without new BuildEngine instances
    /// </summary>

    [Serializable()]
    public sealed class TaskLogger
    {
        private string                      taskName;
        private bool                        hasLoggedErrors;
        private Task taskInstance;

        public TaskLogger(Task taskInstance)
        {
            this.taskInstance  = taskInstance;
        }

        #region Logging
        /// <summary>
        /// Logs an error with the message.
        /// </summary>
        public void LogError(string message)
        {
            LogError(null, null, null, null, 0, 0, 0, 0, message);
        }

        public void LogMessage(Microsoft.Build.Framework.MessageImportance importance, string message,ValidationError validationError)
        {
            Microsoft.Build.Framework.BuildMessageEventArgs e = null;
            // Deployment tasks get the plain MSBuild event; other tasks get the subclass that
            // carries validationError.
            if( this.taskInstance is DeploymentTask )
                e = new Microsoft.Build.Framework.BuildMessageEventArgs(message, null, this.taskName, importance);
            else
                e = new TaskBuildMessageEventArgs(validationError,message, null, this.taskName, importance);

            this.taskInstance.BuildEngine.LogMessageEvent(e);
        }

        public void LogMessage(Microsoft.Build.Framework.MessageImportance importance, string message)
        {
            LogMessage(importance,message,null);
        }

        public void LogWarning(string subcategory, string warningCode, string helpKeyword, string file, int lineNumber, int columnNumber, int endLineNumber, int endColumnNumber, string message,ValidationError validationError)
        {
            if( file == null || file.Length == 0 )
            {
                // Warnings with no file are attached to the project file, but no line number is
                // set.
                file = this.taskInstance.BuildEngine.ProjectFileOfTaskNode;
            }

            Microsoft.Build.Framework.BuildWarningEventArgs e = null;
            if( this.taskInstance is DeploymentTask )
                e = new Microsoft.Build.Framework.BuildWarningEventArgs(subcategory, warningCode, file, lineNumber, columnNumber, endLineNumber, endColumnNumber, message, helpKeyword, this.TaskName);
            else
                e = new TaskBuildWarningEventArgs(validationError,subcategory, warningCode, file, lineNumber, columnNumber, endLineNumber, endColumnNumber, message, helpKeyword, this.TaskName);
            this.taskInstance.BuildEngine.LogWarningEvent(e);
        }

        /// <summary>
        /// Logs a warning with the message.
        /// </summary>
        public void LogWarning(string message, params object[] messageArgs)
        {
            LogWarning(null, null, null, null, 0, 0, 0, 0, (messageArgs != null && messageArgs.Length > 0) ? String.Format(CultureInfo.CurrentCulture, message, messageArgs) : message, null);
        }

        /// <summary>
        /// Logs an error with the message and specified location.
        /// </summary>
        public void LogError(string subcategory, string errorCode, string helpKeyword, string file, int lineNumber, int columnNumber, int endLineNumber, int endColumnNumber, string message, params object[] messageArgs)
        {
            LogError(subcategory, errorCode, helpKeyword, file, lineNumber, columnNumber, endLineNumber, endColumnNumber, message,null, messageArgs);
        }

        /// <summary>
        /// Logs an error with the message and specified location.
        /// </summary>
        public void LogError(string subcategory, string errorCode, string helpKeyword, string file, int lineNumber, int columnNumber, int endLineNumber, int endColumnNumber, string message, ValidationError validationError, params object[] messageArgs)
        {
            if( file == null || file.Length == 0 )
            {
                // The task did not explicitly provide location params for the error.  Thus we will
                // implicitly provide the task filename.
                // One exception, if the task has set ContinueOnError=true then we do not want the task filename filled in.
                // This is because with ContinueOnError se want the actual errors and warnings to stand alone and not
                // be attached to anything else.
                if( lineNumber == 0 && columnNumber == 0 && !this.taskInstance.BuildEngine.ContinueOnError )
                {
                    file = this.taskInstance.BuildEngine.ProjectFileOfTaskNode;
                    lineNumber = this.taskInstance.BuildEngine.LineNumberOfTaskNode;
                    columnNumber = this.taskInstance.BuildEngine.ColumnNumberOfTaskNode;
                }
            }


            Microsoft.Build.Framework.BuildErrorEventArgs e = null;
            if( this.taskInstance is DeploymentTask )
                e = new Microsoft.Build.Framework.BuildErrorEventArgs(subcategory, errorCode, file, lineNumber, columnNumber, endLineNumber, endColumnNumber, (messageArgs.Length > 0) ? String.Format(CultureInfo.CurrentCulture, message, messageArgs) : message, helpKeyword, this.TaskName);
            else
                e = new TaskBuildErrorEventArgs(validationError,subcategory, errorCode, file, lineNumber, columnNumber, endLineNumber, endColumnNumber, (messageArgs.Length > 0) ? String.Format(CultureInfo.CurrentCulture, message, messageArgs) : message, helpKeyword, this.TaskName);
            this.taskInstance.BuildEngine.LogErrorEvent(e);
            hasLoggedErrors = true;
        }
        #endregion // Logging

        /// <summary>
        /// Logs an error from the exception.
        /// </summary>
        public void LogErrorFromException(Exception exception, bool showStackTrace)
        {
            LogErrorFromException(exception, showStackTrace, false);
        }

        /// <summary>
        /// Logs an error from the exception.
        /// </summary>
        public void LogErrorFromException(Exception exception, bool showStackTrace, bool showInnerExceptionMessage)
        {
            LogErrorFromException(exception, showStackTrace, showInnerExceptionMessage, "");
        }
        public void LogErrorFromException(Exception exception, bool showStackTrace, bool showInnerExceptionMessage, string file)
        {
            string message = exception.Message;

            string errorCode = "";

            // Parse error code out of exception message
            System.Text.RegularExpressions.Match Matches = System.Text.RegularExpressions.Regex.Match(message, "^([0-9]+) ");
            if( Matches.Success )
            {
                errorCode = message.Substring(Matches.Index, Matches.Length-1);

                // remove at first space
                message = message.Substring(Matches.Index+Matches.Length);
            }

            // Log inner exception message
            if( showInnerExceptionMessage && exception.InnerException != null )
            {
                message = message + Environment.NewLine + exception.InnerException.Message + Environment.NewLine;
            }

            // Log stack trace
            if( showStackTrace )
            {
                message = message + Environment.NewLine + exception.StackTrace + Environment.NewLine;
            }

            LogError("", errorCode, exception.HelpLink, file, 0, 0, 0, 0, message);
        }

        #region Properties

        /// <summary>
        /// Gets the task name.
        /// </summary>
        protected string TaskName
        {
            get
            {
                // Falls back to the runtime type name, so each subclass reports under its own
                // name.
                if (this.taskName == null)
                {
                    // We might not have been set externally
                    this.taskName = this.taskInstance.GetType().Name;
                }

                return this.taskName;
            }
        }

        /// <summary>
        /// Indicates if any errors were logged on this logger.
        /// </summary>
        public bool HasLoggedErrors
        {
            get
            {
                return this.hasLoggedErrors;
            }
        }
        #endregion // Properties
    }
}
