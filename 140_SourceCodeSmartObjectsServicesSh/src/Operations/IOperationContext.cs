/*
 * Per-operation state: the method being run and its parameters, the execution plan, the SharePoint
 * Context and the service assembly, plus the auditing members it inherits. Only ExecutionPlan can
 * be set.
 */
using System.Collections.Generic;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Helpers;
using SourceCode.SmartObjects.Services.ServiceSDK;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SharePoint15.Client;

namespace SourceCode.SmartObjects.Services.SharePoint.Operations
{
    public interface IOperationContext : IAuditableOperationContext
    {
        Method Method { get; }
        IExecutionPlan ExecutionPlan { get; set; }
        Context Context { get; }
        ServiceAssemblyBase ServiceAssemblyBase { get; }
        IList<MethodParameter> Parameters { get; }
    }
}
