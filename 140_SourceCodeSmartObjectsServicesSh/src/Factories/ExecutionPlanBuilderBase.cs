/*
 * Base for execution-plan builders. The constructor captures the client plan context, method name,
 * inputs, parameters and service properties once, and derived builders share them through internal
 * properties that only the constructor sets.
 */
using System.Collections.Generic;
using SourceCode.SharePoint15.Client;
using SourceCode.SmartObjects.Services.ServiceSDK;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Extensions.ServiceSDK;

namespace SourceCode.SmartObjects.Services.SharePoint.Factories
{
    using Service = SourceCode.SmartObjects.Services.ServiceSDK.Objects.Service;

  internal abstract class ExecutionPlanBuilderBase
  {
    internal ClientExecutionPlanContext ClientExecutionPlanContext { get; private set; }

    internal string MethodName { get; private set; }

    internal IList<Property> InputProperties { get; private set; }

    internal ServiceAssemblyBase ServiceAssemblyBase { get; private set; }

    internal Service ServiceProperties { get; private set; }

    internal IList<MethodParameter> Parameters { get; private set; }

    protected ExecutionPlanBuilderBase(IClientExecutionPlanContext clientExecutionPlanContext,
      string methodName,
      IList<Property> inputProperties,
      IList<MethodParameter> parameters,
      ServiceAssemblyBase serviceAssemblyBase)
    {
      // The interface argument is cast to the concrete ClientExecutionPlanContext, so any other
      // implementation throws InvalidCastException here; null passes through the cast.
      ClientExecutionPlanContext = (ClientExecutionPlanContext)clientExecutionPlanContext;
      MethodName = methodName;
      InputProperties = inputProperties;
      Parameters = parameters;
      ServiceProperties = serviceAssemblyBase.GetServiceProperties();
      ServiceAssemblyBase = serviceAssemblyBase;
    }
  }
}
