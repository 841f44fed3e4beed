/*
 * Holds the operation context shared by executable-object builders. The constructor rejects a null
 * context, so derived builders can read OperationContext without checking it.
 */
using System;
using SourceCode.SmartObjects.Services.SharePoint.Operations;
using SServiceObject = SourceCode.SmartObjects.Services.ServiceSDK.Objects.ServiceObject;
using SProperty = SourceCode.SmartObjects.Services.ServiceSDK.Objects.Property;
using SMethod = SourceCode.SmartObjects.Services.ServiceSDK.Objects.Method;

namespace SourceCode.SmartObjects.Services.SharePoint.Factories
{
  internal abstract class ExecutableObjectBuilderBase
  {
    /// <summary>
    /// Only the constructor sets this; the private setter keeps it fixed afterward.
    /// </summary>
    public IOperationContext OperationContext { get; private set; }

    protected ExecutableObjectBuilderBase(IOperationContext operationContext)
    {
      if (operationContext == null)
      {
        throw new NullReferenceException(nameof(operationContext));
      }

      OperationContext = operationContext;
    }
  }
}
