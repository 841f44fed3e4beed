/*
 * Result for a step that raised an error; it always counts as invalid. Message, Type and Detail
 * can be set directly, or filled lazily from a wrapped exception. ExceptionDetail builds an XML
 * error report from the exception once and caches it. TransformException then reads from that
 * report the type, the display message (falling back to the plain message) and, when the report is
 * marked as extended, the stack trace. Every getter returns an empty string rather than null.
 */
using System;
using System.Xml.XPath;
using SourceCode.Forms.AppFramework;
using SourceCode.Forms.Utilities;
using SourceCode.Xml;

namespace SourceCode.Forms.Runtime.Server.Execution.Results
{
    internal class Error : BaseResult
    {
        private Exception _errorException;
        private string _exceptionDetail;
        private string _errorMessage;
        private string _errorType;
        private string _errorDetail;

        internal string Message
        {
            get
            {
                // TransformException fills the type, message and detail fields together, so
                // reading any one of these properties can also set the other two.
                if (string.IsNullOrEmpty(this._errorMessage) && this._errorException != null)
                {
                    this.TransformException();
                }
                return this._errorMessage ?? string.Empty;
            }
            set
            {
                this._errorMessage = value;
            }
        }

        internal string Type
        {
            get
            {
                if (string.IsNullOrEmpty(this._errorType) && this._errorException != null)
                {
                    this.TransformException();
                }
                return this._errorType ?? string.Empty;
            }
            set
            {
                this._errorType = value;
            }
        }

        internal string Detail
        {
            get
            {
                if (string.IsNullOrEmpty(this._errorDetail) && this._errorException != null)
                {
                    this.TransformException();
                }
                return this._errorDetail ?? string.Empty;
            }
            set
            {
                this._errorDetail = value;
            }
        }

        internal string ExceptionDetail
        {
            get
            {
                if (string.IsNullOrEmpty(this._exceptionDetail) && this._errorException != null)
                {
                    // Built only once from the exception; later reads return the cached report.
                    this._exceptionDetail = ExceptionHandler.BuildError(this._errorException, null, LoggingCategoryType.Runtime, true, LogType.ErrorLog);
                }

                return this._exceptionDetail ?? string.Empty;
            }
            set
            {
                this._exceptionDetail = value;
            }
        }

        internal Error()
        {
            this.ResultType = ResultType.Error;
            this.Fail();
        }

        internal Error(Exception exception)
        {
            this._errorException = exception;
            this.ResultType = ResultType.Error;
            this.Fail();
        }

        private void TransformException()
        {
            // If parsing produces no document, all three fields keep their current values.
            var xml = this.ExceptionDetail.CreateXPathDocument(true);
            if (xml != null)
            {
                // Expects a root Exception element with Type, DisplayMessage, Message and
                // StackTrace as child elements.
                var exceptionNav = xml.CreateNavigator().SelectSingleNode("Exception");

                var typeNav = exceptionNav.SelectSingleNode("Type");
                if (typeNav != null)
                {
                    this._errorType = typeNav.Value;
                }

                var msgNav = exceptionNav.SelectSingleNode("DisplayMessage");
                // An absent or empty DisplayMessage falls back to Message.
                if (string.IsNullOrEmpty(msgNav?.Value))
                {
                    msgNav = exceptionNav.SelectSingleNode("Message");
                }
                this._errorMessage = msgNav?.Value;

                // The stack trace becomes Detail only when the ExtendedDetail attribute is exactly
                // "T".
                if (exceptionNav.GetAttribute("ExtendedDetail", string.Empty) == "T")
                {
                    XPathNavigator navDetail = exceptionNav.SelectSingleNode("StackTrace");
                    if (navDetail != null)
                    {
                        this._errorDetail = navDetail.Value;
                    }
                }
            }
        }

    }
}
