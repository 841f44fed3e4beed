/*
 * Exception base whose Message is built in a StringBuilder rather than taken from Exception. Each
 * constructor runs the virtual SetMessage, which subclasses override to shape the text.
 * Serialization stores and restores the built text under "ErrorMessage". GetRealException strips
 * reflection wrappers so the message names the exception that actually failed.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text;

namespace SourceCode.SmartObjects.Services.Endpoints.Rest.Exceptions
{
    /// <summary>Basic REST broker exception (squashes multiple exceptions into a single message).</summary>
    [Serializable]
    public class RestBrokerException : Exception
    {
        /// <summary>
        /// Initialised at declaration so it exists before the base constructor's SetMessage call
        /// appends to it.
        /// </summary>
        private readonly StringBuilder _errorMessage = new StringBuilder();

        [SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors", Justification = "Virtual method call only access Exception information & initialized field.")]
        public RestBrokerException(String message, Exception innerException = null)
            : base(message, innerException)
        {
            // Calls the virtual method from the constructor, so an override runs before the
            // subclass's own constructor body has set any of its fields.
            SetMessage(message, innerException);
        }

        /// <summary>
        /// For example, message "Invalid value" and data "abc" give the message "Invalid value
        /// 'abc'".
        /// </summary>
        public RestBrokerException(String message, String data, Exception innerException = null)
            : this($"{message} '{data}'", innerException)
        {
        }

        protected RestBrokerException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // Restores the built text; a missing value becomes an empty builder, so Message
            // returns "" rather than failing.
            _errorMessage = new StringBuilder(info.GetString("ErrorMessage") ?? String.Empty);
        }
        
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            if (info == null) { throw new ArgumentNullException("info"); }

            info.AddValue("ErrorMessage", _errorMessage.ToString());
            base.GetObjectData(info, context);
        }

        protected virtual void SetMessage(String message, Exception innerException)
        {
            var exception = GetRealException(innerException);       // Get the real exception
            if (exception != null)
            {
                AppendToMessage(exception, message);
            }
            else
            {
                AppendToMessage(message);
            }
        }

        /// <summary>
        /// Returns without adding anything when there is no exception, but a blank message with a
        /// real exception throws.
        /// </summary>
        protected void AppendToMessage(Exception exception, String message)
        {
            if (exception == null) { return; }
            if (String.IsNullOrWhiteSpace(message)) { throw new ArgumentNullException("message"); }
            AppendToMessage("{0} (Inner: {1})", message, exception.Message);
        }

        protected void AppendToMessage(String template, params Object[] args)
        {
            if (String.IsNullOrWhiteSpace(template)) { throw new ArgumentNullException("template"); }
            // With no arguments the template is appended as is, so braces in a plain message are
            // not read as format items.
            if (args != null && args.Length > 0)
            {
                _errorMessage.AppendFormat(CultureInfo.CurrentCulture, template, args);
            }
            else
            {
                _errorMessage.Append(template);
            }
        }

        /// <summary>
        /// Overrides Exception.Message, so the message passed to the base constructor is shown only
        /// through what SetMessage appended.
        /// </summary>
        public override String Message
        {
            get { return _errorMessage.ToString(); }
        }

        /// <summary>
        /// Walks down InnerException while the current exception is a TargetInvocationException.
        /// For example TargetInvocationException(TargetInvocationException(IOException)) yields the
        /// IOException. A wrapper with no inner exception is returned itself, and null input gives
        /// null.
        /// </summary>
        protected static Exception GetRealException(Exception exception)
        {
            Exception realException = null;
            while (exception != null)
            {
                realException = exception;
                if (!(exception is TargetInvocationException)) { break; }
                exception = exception.InnerException;
            }
            return realException;
        }
    }
}
