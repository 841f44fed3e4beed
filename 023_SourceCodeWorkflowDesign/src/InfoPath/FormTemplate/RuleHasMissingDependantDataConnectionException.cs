/*
 * A serializable exception with the four standard constructors, each passing its message, inner
 * exception or serialization data straight to Exception; it adds no state, so its type alone tells
 * callers which failure occurred.
 */
using System;

namespace SourceCode.Workflow.Design.InfoPath.FormTemplate
{
    [Serializable]
    public class RuleHasMissingDependantDataConnectionException : Exception
    {
        public RuleHasMissingDependantDataConnectionException()
        {
        }

        public RuleHasMissingDependantDataConnectionException(string message)
            : base(message)
        {
        }

        public RuleHasMissingDependantDataConnectionException(string message, Exception inner)
            : base(message, inner)
        {
        }

        protected RuleHasMissingDependantDataConnectionException(
          System.Runtime.Serialization.SerializationInfo info,
          System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
        }
    }
}
