/*
 * Creates one ChoiceExecutableObject for the operation context and also stores it as the single
 * entry of Result, so callers can use either the return value or Result.
 */
using System.Collections.Generic;
using SourceCode.SmartObjects.Services.SharePoint.Factories;

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPChoice.Builders
{
    internal class ChoiceExecutableObjectBuilder : ExecutableObjectBuilderBase, IExecutableObjectBuilder<IExecutableObject>
    {
        public IList<IExecutableObject> Result { get; private set; }
        public ChoiceExecutableObjectBuilder(IOperationContext executionInfo) : base(executionInfo)
        {
        }

        public new IExecutableObject Create()
        {
            var data = new ChoiceExecutableObject(OperationContext);
            Result = new List<IExecutableObject> { data };
            return data;
        }
    }
}
