using System;
using System.Text;
using System.Data.Common;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

using SourceCode.SmartObjects.Services.ServiceSDK;
using SourceCode.SmartObjects.Services.ServiceSDK.Resources;
using SourceCode.SmartObjects.Services.ServiceSDK.Attributes;

namespace SourceCode.SmartObjects.Services.ServiceSDK.Objects
{
    /// <summary>
    /// The ExecutionInfo class is used to track ServiceObject Method execution, which information such as IsSuccessful Parameter and Exception Message
    /// </summary>
    [XmlRoot("result")]
    public class ExecutionInfo : IXmlSerializable
    {
        protected bool _isSuccessfull;
        protected Exception _exception;
        protected DateTime _timeExecuted;
        protected TimeSpan _durationTime;

        /// <summary>
        /// Starts as successful with no exception. Only HandelException turns it unsuccessful.
        /// </summary>
        public ExecutionInfo()
        {
            _isSuccessfull = true;
            _exception = null;
        }

        /// <summary>
        /// Starts tracking the execution
        /// </summary>
        public void Start()
        {
            // Tracks the time of when the execution began
            _timeExecuted = DateTime.Now;
        }

        /// <summary>
        /// Stops tracking the execution
        /// </summary>
        public void Stop()
        {
            // Measures wall-clock time since the most recent Start, so Start must run before Stop
            // for the duration to mean anything.
            _durationTime = DateTime.Now - _timeExecuted;
        }

        /// <summary>
        /// Gets wether or not the method call was successfull 
        /// </summary>
        public bool IsSuccessfull
        {
            get { return _isSuccessfull; }
        }

        /// <summary>
        /// Handles an exception
        /// </summary>
        /// <remarks>
        /// This method will be used by the MethodInvoker, so don't use it if you don't know why / what you want to do ;
        /// </remarks>
        /// <param name="e">The exception</param>
        public void HandelException(Exception e)
        {
            // Nothing in this class sets the flag back to true, so one handled exception marks the
            // whole execution failed. A later call replaces the stored exception.
            _isSuccessfull = false;
            _exception = e;
        }

        public string Exception
        {
            get { return ExceptionMessageBuilder(_exception); }
        }

        public string ExceptionStackTrace
        {
            get { return _exception.ToString(); }
        }

        /// <summary>
        /// Writes one line for the outer exception, then one line per inner exception, each
        /// prefixed with two spaces. For example, an exception wrapping a single inner exception
        /// gives two lines, the second indented.
        /// </summary>
        private string ExceptionMessageBuilder(Exception e)
        {
            string space = "  ";
            StringBuilder sb = new StringBuilder();
            sb.AppendLine(String.Format(ServiceResource.ErrorFormat, e.Message));
            while (e.InnerException != null)
            {
                e = e.InnerException;
                sb.AppendLine(space + String.Format(ServiceResource.ErrorFormat, e.Message));
            }
            return sb.ToString();
        }

        #region IXmlSerializable Members

        public XmlSchema GetSchema()
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public void ReadXml(XmlReader reader)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public void WriteXml(XmlWriter writer)
        {
            // bool.ToString gives "True"/"False", so it is lowered to the "true"/"false" form XML
            // booleans use.
            writer.WriteAttributeString(ServiceLookupResource.Successfull, _isSuccessfull.ToString().ToLowerInvariant());
            // Uses the same builder as the Exception property, so the serialized message matches
            // what callers read there.
            writer.WriteElementString(ServiceLookupResource.Message, _exception == null ? string.Empty : ExceptionMessageBuilder(_exception));
        }

        #endregion
    }
}
