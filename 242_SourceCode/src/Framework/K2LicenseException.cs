using System;
using System.Runtime.Serialization;

namespace SourceCode.Framework
{
    /// <summary>
    /// exception that is raised indicating an invalid CALRELIO.net license
    /// </summary>
    [Serializable]
    public sealed class K2LicenseException : Exception
    {
        /// <summary>
        /// .ctor
        /// </summary>
        public K2LicenseException() : base() { }
        /// <summary>
        /// .ctor
        /// </summary>
        /// <param name="message"></param>
        public K2LicenseException(string message) :base(message){}
        /// <summary>
        /// .ctor
        /// </summary>
        /// <param name="message"></param>
        /// <param name="innerException"></param>
        public K2LicenseException(string message, Exception innerException):base(message, innerException) {}
        /// <summary>
        /// .ctor
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
        private K2LicenseException(System.Runtime.Serialization.SerializationInfo info, StreamingContext context) :base(info, context) { }
    }
}
