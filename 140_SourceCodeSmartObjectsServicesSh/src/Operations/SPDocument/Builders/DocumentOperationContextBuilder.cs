/*
 * Turns the service call's input properties, return properties and parameters, held by the base
 * builder, into a DocumentOperationContext with an execution plan attached. Create first builds
 * the context. It then copies the context's list, paging, filter, ordering and site values into a
 * dynamic property bag and wraps that bag in a client execution plan context. Finally it asks an
 * ExecutionPlanLocator for the document plan and stores that plan on the context before returning
 * it.
 */
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.Logging;
using SourceCode.SharePoint15.Client;
using SourceCode.SmartObjects.Services.ServiceSDK;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.SharePoint.Factories;
using SourceCode.SmartObjects.Services.SharePoint.Locators;
using System;
using System.Collections.Generic;
using System.Dynamic;

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPDocument.Builders
{
    public class DocumentOperationContextBuilder : ExecutionContextBuilderBase, IOperationContextBuilder<IOperationContext>
    {
        #region Properties

        public IList<IOperationContext> Result { get; private set; }

        #endregion

        #region Constructors

        public DocumentOperationContextBuilder(
            ILogger logger,
            IServiceMarshalling serviceMarshalling,
            ISecurityManager securityManager,
            ServiceAssemblyBase serviceAssemblyBase)
            : base(logger, serviceMarshalling, securityManager, serviceAssemblyBase)
        {
            // Makes construction fail, instead of a later Create call, when the base constructor
            // has left ServiceObject unset.
            if (ServiceObject == null)
            {
                throw new NullReferenceException("ServiceObject is null");
            }
        }

        #endregion

        #region IOperationContextBuilder members

        public IOperationContext Create()
        {
            var result = new DocumentOperationContext(InputProperties, ReturnProperties, Parameters, ServicePackage, Logger, Context, Method, ServiceAssemblyBase);

            // An ExpandoObject gains members as they are assigned; reading one that was never
            // assigned through dynamic throws rather than returning null.
            dynamic planProperties = new ExpandoObject();
            planProperties.ListId = result.ListId;
            planProperties.PageNumber = result.PageNumber;
            planProperties.PageSize = result.PageSize;
            planProperties.MethodFilter = result.MethodFilter;
            planProperties.QueryFields = result.QueryFields;
            planProperties.ReturnProperties = ReturnProperties;
            planProperties.OrderBy = result.OrderBy;
            planProperties.RelativeSiteUrl = result.RelativeSiteUrl;
            planProperties.ListName = result.ListName;
            planProperties.IsLibrary = (result.BaseTemplate == 101);

            IClientExecutionPlanContext clientExecutionPlanContext = new ClientExecutionPlanContext(Context, Logger, planProperties);

            // ContainsFolderExpression is added only when a filter exists, and only after the plan
            // context already holds the bag, so with a null or empty MethodFilter the bag has no
            // such member.
            if (!string.IsNullOrEmpty(result.MethodFilter))
            {
                planProperties.ContainsFolderExpression = RuntimeHelper.ContainsFolderExpression(result.MethodFilter);
            }

            var executionPlanLocator = new ExecutionPlanLocator(clientExecutionPlanContext, result.Method.Name, InputProperties, Parameters, ServiceAssemblyBase);
            // The plan is chosen by the Document plan type together with the method name, inputs
            // and parameters given to the locator.
            var executionPlan = executionPlanLocator.Locate<IExecutionPlan>(ExecutionPlanType.Document);
            result.ExecutionPlan = executionPlan;

            // Result mirrors the returned context as a one-item list and is replaced on each
            // Create call.
            Result = new List<IOperationContext>() { result };

            return result;
        }

        #endregion
    }
}
