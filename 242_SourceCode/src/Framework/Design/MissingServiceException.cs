using System;
using System.Globalization;

namespace SourceCode.Framework.Design
{
    /// <summary>
    /// The Exception that is thrown when a requested service is not available.
    /// </summary>
    public sealed class MissingServiceException : Exception
    {
        private Type _type;

        public MissingServiceException(Type type)
        {
            this._type = type;
        }

        /// <summary>
        /// Gets a message that describes the current exception.
        /// </summary>
        public override string Message
        {
            // The type name is resolved when the message is read, so a null type makes reading
            // Message throw.
            get { return string.Format(CultureInfo.CurrentUICulture, Resources.ErrorMissingService, _type.FullName); }
        }
    }
}
