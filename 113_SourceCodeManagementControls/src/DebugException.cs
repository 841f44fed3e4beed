using System;
using System.Text;
using System.Diagnostics;
using System.Runtime.Serialization;

namespace SourceCode.Management.Controls
{
	/// <summary>
    /// General exception thrown for debug builds only.
    /// </summary>
    [Serializable]
    public sealed class DebugException : Exception
    {
        /// <summary>
        /// Gets additional debug informations.
        /// </summary>
        /// <value>The debug Info.</value>
        public string DebugInfo
        {
            [DebuggerStepThrough, DebuggerHidden]
            get;
            // Set only by the constructors, including the one used for deserialization.
            private set;
        }

        /// <summary>
        /// Gets a string representation of the immediate frames on the call stack.
        /// </summary>
        /// <returns>A string that describes the immediate frames of the call stack.</returns>
        public override string StackTrace
        {
            // Debug text is appended after the trace only when present, so an exception without it
            // reports the plain base trace.
            [DebuggerStepThrough, DebuggerHidden]
            get
            {
                if (String.IsNullOrEmpty(DebugInfo)) return base.StackTrace;
                StringBuilder sb = new StringBuilder();
                sb.AppendLine(base.StackTrace);
                sb.AppendLine("Debug Info:");
                sb.AppendLine(DebugInfo);
                return sb.ToString();
            }
        }

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="DebugException"/> class.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="debugInfo">Additional debug informations.</param>
        /// <param name="innerException">The inner exception.</param>
        private DebugException(string message, string debugInfo, Exception innerException)
            : base(message, innerException)
        {
            DebugInfo = debugInfo;
        }

        /// <summary>
        /// Restores the value written by GetObjectData. The "DebugInfo" key must match the one used
        /// there.
        /// </summary>
        private DebugException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            DebugInfo = info.GetString("DebugInfo");
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// When overridden in a derived class, sets the <see cref="T:System.Runtime.Serialization.SerializationInfo"/>
        /// with information about the exception.
        /// </summary>
        /// <param name="info">
        /// The <see cref="T:System.Runtime.Serialization.SerializationInfo"/>
        /// that holds the serialized object data about the exception being thrown.
        /// </param>
        /// <param name="context">
        /// The <see cref="T:System.Runtime.Serialization.StreamingContext"/>
        /// that contains contextual information about the source or destination.
        /// </param>
        /// <exception cref="T:System.Security.SecurityException">
        /// The immediate caller does not have infrastructure permission.
        /// </exception>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            // Stored under the key the serialization constructor reads back. A null DebugInfo is
            // stored as null.
            info.AddValue("DebugInfo", DebugInfo);
        }

        #endregion

        #region Static Methods

        /// <summary>
        /// Helper method, throws a <see cref="DebugException"/> exception for debug builds only.
        /// If <c>DEBUG</c> build constant is not set, this method is simple ignored.
        /// </summary>
        /// <param name="message">The message.</param>
        [Conditional("DEBUG")]
        public static void Throw(string message)
        {
            // Conditional("DEBUG") removes every call to these helpers, argument evaluation
            // included, from callers compiled without DEBUG. In those builds they never throw. The
            // private constructors leave these helpers as the only way to create an instance.
            throw new DebugException(message, null, null);
        }

        /// <summary>
        /// Helper method, throws a <see cref="DebugException"/> exception for debug builds only.
        /// If <c>DEBUG</c> build constant is not set, this method is simple ignored.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="innerException">The inner exception.</param>
        [Conditional("DEBUG")]
        public static void Throw(string message, Exception innerException)
        {
            throw new DebugException(message, null, innerException);
        }

        /// <summary>
        /// Helper method, throws a <see cref="DebugException"/> exception for debug builds only.
        /// If <c>DEBUG</c> build constant is not set, this method is simple ignored.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="debugInfo">Additional debug informations.</param>
        [Conditional("DEBUG")]
        public static void Throw(string message, string debugInfo)
        {
            throw new DebugException(message, debugInfo, null);
        }

        /// <summary>
        /// Helper method, throws a <see cref="DebugException"/> exception for debug builds only.
        /// If <c>DEBUG</c> build constant is not set, this method is simple ignored.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="debugInfo">Additional debug informations.</param>
        /// <param name="innerException">The inner exception.</param>
        [Conditional("DEBUG")]
        public static void Throw(string message, string debugInfo, Exception innerException)
        {
            throw new DebugException(message, debugInfo, innerException);
        }

        #endregion

        /// <summary>
        /// Creates and returns a string representation of the current exception.
        /// </summary>
        /// <returns>A string representation of the current exception.</returns>
        [DebuggerStepThrough, DebuggerHidden]
        public override string ToString()
        {
            // DebugInfo goes on its own line. When it is null, the text ends with an empty line.
            return base.ToString() + Environment.NewLine + DebugInfo;
        }
    }
}
