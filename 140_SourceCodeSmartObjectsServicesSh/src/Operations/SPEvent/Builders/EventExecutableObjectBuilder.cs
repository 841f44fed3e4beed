/*
 * Builds the single executable object for event operations by wrapping the operation context given
 * to the base constructor in an EventExecutableObject, which Create returns and also stores in
 * Result.
 */
using System.Collections.Generic;

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPEvent.Builders
{
    using SourceCode.SmartObjects.Services.SharePoint.Factories;

    internal class EventExecutableObjectBuilder : ExecutableObjectBuilderBase, IExecutableObjectBuilder<IExecutableObject>
    {
        public IList<IExecutableObject> Result { get; private set; }

        public EventExecutableObjectBuilder(IOperationContext executionInfo)
            : base(executionInfo)
        {
        }

        public IExecutableObject Create()
        {
            var eventExecutableObject = new EventExecutableObject(OperationContext);
            // Result is replaced on each Create call, so it holds only the latest object, and it
            // stays null until Create is first called.
            Result = new List<IExecutableObject> {eventExecutableObject};
            return eventExecutableObject;
        }
    }
}
