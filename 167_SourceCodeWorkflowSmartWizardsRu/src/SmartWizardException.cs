/*
 * Serializable exception the resolver throws when a step's event, data mapping set or SmartObject
 * mapping can't be found; it offers the four standard exception constructors.
 */
using System;
using System.Runtime.Serialization;

namespace SourceCode.Workflow.SmartWizards.Runtime.Resolver
{
    [Serializable]
    public class SmartWizardException : Exception
    {
        public SmartWizardException()
        {
        }

        public SmartWizardException(string message) : base(message)
        {
        }

        public SmartWizardException(string message, Exception inner) : base(message, inner)
        {
        }

        protected SmartWizardException(
            SerializationInfo info,
            StreamingContext context) : base(info, context)
        {
        }
    }
}
