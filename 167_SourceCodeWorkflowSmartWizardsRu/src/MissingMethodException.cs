/*
 * Serializable exception for the resolver namespace with the four standard exception constructors;
 * inside this namespace the short name binds to this class rather than
 * System.MissingMethodException.
 */
using System;
using System.Runtime.Serialization;

namespace SourceCode.Workflow.SmartWizards.Runtime.Resolver
{
    [Serializable]
    public class MissingMethodException : Exception
    {
        public MissingMethodException()
        {
        }

        public MissingMethodException(string message) : base(message)
        {
        }

        public MissingMethodException(string message, Exception inner) : base(message, inner)
        {
        }

        protected MissingMethodException(
            SerializationInfo info,
            StreamingContext context) : base(info, context)
        {
        }
    }
}
