/*
 * Serializable exception type for the V1 expression classes; it carries only a message and an
 * optional inner exception, and its protected constructor restores it from serialized data.
 */
using System;
using System.Runtime.Serialization;

namespace SourceCode.Workflow.Data.Resolvers.Resolvers.Expressions.V1
{
    [Serializable]
    internal class ExecutionException : Exception
    {
        public ExecutionException() { }
        public ExecutionException(string message) : base(message) { }
        public ExecutionException(string message, Exception inner) : base(message, inner) { }
        protected ExecutionException(
          SerializationInfo info,
          StreamingContext context)
            : base(info, context) { }
    }
}
