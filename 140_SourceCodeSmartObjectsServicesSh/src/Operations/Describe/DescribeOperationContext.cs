/*
 * Holds the state of one describe operation: the logger, the client context, the service assembly,
 * the requested describe type and an optional execution plan. It exposes this state through the
 * operation-context and auditable-context interfaces it implements.
 */
using System.Collections.Generic;
using SourceCode.Logging;
using SourceCode.SharePoint15.Client;
using SourceCode.SmartObjects.Services.ServiceSDK;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.SharePoint15.Common;

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.Describe
{
    internal class DescribeOperationContext : IOperationContext, IAuditableOperationContext
    {
        public ILogger Logger { get; private set; }

        public Method Method { get; private set; }

        public IExecutionPlan ExecutionPlan { get; set; }

        public Context Context { get; set; }

        public ServiceAssemblyBase ServiceAssemblyBase { get; private set; }

        internal ServiceObjectHelper.DescribeType DescribeType { get; private set; }

        internal ServiceFolder ServiceFolder { get; private set; }

        public IList<MethodParameter> Parameters { get; set; }

        /// <summary>
        /// The execution plan parameter defaults to null, and ExecutionPlan, Context and Parameters
        /// keep public setters, so a caller can create the context first and attach a plan or
        /// parameters afterwards.
        /// </summary>
        public DescribeOperationContext(ILogger logger, Context context, ServiceAssemblyBase serviceAssemblyBase, ServiceObjectHelper.DescribeType describeType, IExecutionPlan executionPlan = null)
        {
            Logger = logger;
            DescribeType = describeType;
            Context = context;
            ServiceAssemblyBase = serviceAssemblyBase;
            ExecutionPlan = executionPlan;
        }
    }
}
