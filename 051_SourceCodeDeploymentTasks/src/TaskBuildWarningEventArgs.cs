/*
 * Three serializable event-argument types extend MSBuild's warning, message and error events with
 * an optional ValidationError, which can be given to a constructor or set later through a
 * property. Each type has a parameterless constructor, one that passes the standard event fields
 * to its base, and one that also stores a ValidationError. TaskLogger builds these types only for
 * tasks that are not DeploymentTask; deployment tasks get the plain MSBuild event types.
 */
using System;

using System.Security;
using System.Security.Permissions;
using SourceCode.Framework;

namespace SourceCode.DeploymentTasks
{
    /// <summary>
    /// Marked serializable so the event can be serialized with its fields; the ValidationError it
    /// holds then has to be serializable too for that to succeed.
    /// </summary>
    [Serializable()]
    public class TaskBuildWarningEventArgs : Microsoft.Build.Framework.BuildWarningEventArgs
    {
        /// <summary>
        /// Null unless a ValidationError was passed to the constructor or set through the property.
        /// </summary>
        private ValidationError _validationError;

        /// <summary>
        /// Constructor allowing all event data to be specified.
        /// </summary>
        public TaskBuildWarningEventArgs()
            : base()
        {
        }

        public TaskBuildWarningEventArgs(string subcategory, string code, string file, int lineNumber, int columnNumber, int endLineNumber, int endColumnNumber, string message, string helpKeyword, string senderName)
            : base(subcategory,code,file,lineNumber,columnNumber,endLineNumber,endColumnNumber,message,helpKeyword,senderName)
        {
        }
        /// <summary>
        /// Chains to the plain constructor for all standard fields, then stores the validation
        /// error.
        /// </summary>
        public TaskBuildWarningEventArgs(ValidationError validationError, string subcategory, string code, string file, int lineNumber, int columnNumber, int endLineNumber, int endColumnNumber, string message, string helpKeyword, string senderName)
            : this(subcategory,code,file,lineNumber,columnNumber,endLineNumber,endColumnNumber,message,helpKeyword,senderName)
        {
            _validationError = validationError;
        }

        /// <summary>
        /// Settable after construction, so a logged event can carry an error attached later.
        /// </summary>
        public ValidationError ValidationError
        {
            get
            {
                return _validationError;
            }
            set
            {
                _validationError = value;
            }
        }
    }

    [Serializable()]
    public class TaskBuildMessageEventArgs : Microsoft.Build.Framework.BuildMessageEventArgs
    {
        private ValidationError _validationError;

        /// <summary>
        /// Constructor allowing all event data to be specified.
        /// </summary>
        public TaskBuildMessageEventArgs()
            : base()
        {
        }

        /// <summary>
        /// Passes message, help keyword, sender and importance straight to the MSBuild message
        /// event.
        /// </summary>
        public TaskBuildMessageEventArgs(string message,string helpKeyword, string senderName,Microsoft.Build.Framework.MessageImportance importance )
            : base(message,helpKeyword,senderName,importance)
        {
        }

        /// <summary>
        /// Calls the base constructor directly rather than chaining, with the same effect as the
        /// warning type's chained constructor.
        /// </summary>
        public TaskBuildMessageEventArgs(ValidationError validationError,string message, string helpKeyword, string senderName, Microsoft.Build.Framework.MessageImportance importance)
            : base(message, helpKeyword, senderName, importance)
        {
            _validationError = validationError;
        }

        public ValidationError ValidationError
        {
            get
            {
                return _validationError;
            }
            set
            {
                _validationError = value;
            }
        }
    }

    [Serializable()]
    public class TaskBuildErrorEventArgs : Microsoft.Build.Framework.BuildErrorEventArgs
    {
        private ValidationError _validationError;

        /// <summary>
        /// Constructor allowing all event data to be specified.
        /// </summary>
        public TaskBuildErrorEventArgs()
            : base()
        {
        }

        /// <summary>
        /// Passes subcategory, code, file, line and column range, message, help keyword and sender
        /// unchanged to the MSBuild error event.
        /// </summary>
        public TaskBuildErrorEventArgs(
            string subcategory, string code, string file,
            int lineNumber, int columnNumber, int endLineNumber,
            int endColumnNumber, string message, string helpKeyword,
            string senderName)
            : base(subcategory,code,file,lineNumber,columnNumber,endLineNumber,endColumnNumber,message,helpKeyword,senderName)
        {
        }
        /// <summary>
        /// Calls the base constructor directly, then stores the validation error; TaskLogger uses
        /// this form when logging errors for non-deployment tasks.
        /// </summary>
        public TaskBuildErrorEventArgs(ValidationError validationError,
            string subcategory, string code, string file,
            int lineNumber, int columnNumber, int endLineNumber,
            int endColumnNumber, string message, string helpKeyword,
            string senderName)
            : base(subcategory,code,file,lineNumber,columnNumber,endLineNumber,endColumnNumber,message,helpKeyword,senderName)
        {
            _validationError = validationError;
        }

        public ValidationError ValidationError
        {
            get
            {
                return _validationError;
            }
            set
            {
                _validationError = value;
            }
        }
    }
}
