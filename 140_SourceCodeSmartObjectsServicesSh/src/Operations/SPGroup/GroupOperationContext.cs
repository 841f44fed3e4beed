/*
 * Wraps the inputs of a SharePoint group operation in an execution context by passing them
 * unchanged to the base context with a null final argument, and keeps the method's filter for
 * later reading.
 */
using System.Collections.Generic;
using SourceCode.Logging;
using SourceCode.SharePoint15.Client;
using SourceCode.SmartObjects.Services.SharePoint.Operations.SPItem.Generated;
using SourceCode.SmartObjects.Services.SharePoint.Operations.SPItem.Plans;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.SharePoint.ExceptionManagement;
using SourceCode.SmartObjects.Services.ServiceSDK;
using SourceCode.SmartObjects.Services.SharePoint.SchemaManagement;

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPGroup
{
    class GroupOperationContext : ExecutionOperationContext
    {
        /// <summary>
        /// Starts as the method's filter but has a public setter, so callers can replace it after
        /// construction.
        /// </summary>
        public string MethodFilter { get; set; }
        public GroupOperationContext(IList<Property> inputProperties, IList<Property> returnProperties, IList<MethodParameter> parameters, ILogger logger, Context context, Method method, ServiceAssemblyBase serviceAssemblyBase)
            : base(inputProperties, returnProperties, parameters, logger, context, method, serviceAssemblyBase, null)
        {

            // Dereferences method, so a null method throws NullReferenceException here if the base
            // constructor has not already failed.
            MethodFilter = method.Filter;
        }
    }
}
