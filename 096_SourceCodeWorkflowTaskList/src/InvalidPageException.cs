/*
 * Exception whose Message returns exactly the string given to the constructor, so the
 * parameterless form yields a null Message rather than a default text.
 */
using System;

namespace SourceCode.Workflow.TaskList
{
    public class InvalidPageException : ApplicationException
    {
        private string _message;
        public override string Message
        {
            get { return _message; }
        }

        public InvalidPageException()
        {
        }

        public InvalidPageException(string Message)
        {
            this._message = Message;
        }
    }
}
