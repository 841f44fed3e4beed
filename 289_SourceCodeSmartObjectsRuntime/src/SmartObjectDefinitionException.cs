using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace SourceCode.SmartObjects.Runtime
{
    /// <summary>
    /// Different types of Exceptions to be used when defining <see cref="SmartObjectDefinitionException"/>
    /// </summary>
    [Serializable]
    public enum SmartObjectDefinitionExceptionType : int
    {
        /// <summary>
        /// Error: will cause the Smartobject definition to fail at runtime
        /// </summary>
        Error,
        /// <summary>
        /// Logical Error: Can cause the SmartObject definition to fail or operate inaccurately
        /// </summary>
        Logic,
        /// <summary>
        /// Warning: does not cause SmartObject to fail at runtime but is still a potential error
        /// </summary>
        Warning
    }

    /// <summary>
    /// This exceptions allows users to validate SmartObjects and return
    /// Errors, Warnings & Logical Errors
    /// These exceptions carry  a collection of <see cref="SmartObjectDefinitionExceptionData"/> which will
    /// describe the cause of the error
    /// </summary>
    public class SmartObjectDefinitionException : Exception
    {
        /// <summary>
        /// Can be null when the constructor was given null.
        /// </summary>
        private SmartObjectDefinitionExceptionDataCollection _exceptionData;

        /// <summary>
        /// Constructor for the exception
        /// </summary>
        /// <param name="exceptionData">Collection the data of the of <see cref="SmartObjectDefinitionExceptionData"/> type.</param>
        public SmartObjectDefinitionException(SmartObjectDefinitionExceptionDataCollection exceptionData)
        {
            // The base message stays the framework default, so callers read the details from
            // DefinitionData.
            _exceptionData = exceptionData;
        }

        /// <summary>
        /// Gets a message that describes the current exception.
        /// </summary>
        public override string Message { get { return base.Message; } }

        /// <summary>
        /// Gets or sets the name of the application or the object that causes the error.
        /// </summary>
        public override string Source { get { return base.Source; } set { base.Source = value; } }

        /// <summary>
        /// Gets a string representation of the frames on the call stack at the time the current exception was thrown.
        /// </summary>
        public override string StackTrace { get { return base.StackTrace; } }

        /// <summary>
        /// Gets a collection of key/value pairs that provide additional user-defined information about the exception.
        /// </summary>
        public override System.Collections.IDictionary Data { get { return base.Data; } }

        /// <summary>
        /// Gets a list of <see cref="SmartObjectDefinitionExceptionData"/> objects that contain information about the exception
        /// </summary>
        public SmartObjectDefinitionExceptionDataCollection DefinitionData { get { return _exceptionData; } }

        /// <summary>
        /// When overridden in a derived class, returns the Exception that is the root cause of one or more subsequent exceptions.
        /// </summary>
        public override Exception GetBaseException()
        {
            return base.GetBaseException();
        }

        /// <summary>
        /// When overridden in a derived class, sets the SerializationInfo with information about the exception.
        /// </summary>
        /// <param name="info">The <see cref="SerializationInfo"/> that holds the serialized object data about the exception being thrown.</param>
        /// <param name="context">The <see cref="StreamingContext"/> that contains contextual information about the source or destination.</param>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // The definition data is not added to the serialization info.
            base.GetObjectData(info, context);
        }
    }
}
