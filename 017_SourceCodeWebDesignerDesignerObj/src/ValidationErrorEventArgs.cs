/*
 * Carries the message text of a validation failure raised through the topmost object's
 * ValidationError event.
 */
namespace SourceCode.WebDesigner.Designer.ObjectModel
{
    using System;

    public class ValidationErrorEventArgs : EventArgs
    {
        public ValidationErrorEventArgs(string message)
        {
            _message = message;
        }

        public string Message
        {
            get { return _message; }
        }

        private string _message;
    }
}
