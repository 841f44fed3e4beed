/*
 * Chooses the execution plan for a choice service object from the method name. Only
 * GetFieldMetadata is known, and it maps to the field-metadata read plan built from the client
 * context and the input properties.
 */
using System;
using System.Collections.Generic;
using SourceCode.SharePoint15.Client;
using SourceCode.SmartObjects.Services.ServiceSDK;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.SharePoint.Factories;
using SourceCode.SmartObjects.Services.SharePoint.Operations.SPFields.Plans;
using SourceCode.SmartObjects.Services.SharePoint.Properties;

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPChoice.Builders
{
    internal class ChoiceExecutionPlanBuilder : ExecutionPlanBuilderBase,
        IExecutionPlanBuilder<IExecutionPlan>
    {
        internal ChoiceExecutionPlanBuilder(
            IClientExecutionPlanContext clientExecutionPlanContext,
            string methodName,
            IList<Property> inputProperties,
            IList<MethodParameter> parameters,
            ServiceAssemblyBase serviceAssemblyBase) : base(clientExecutionPlanContext, methodName, inputProperties, parameters, serviceAssemblyBase)
        {
        }

        public new IExecutionPlan Create()
        {
            // Lower-casing makes the match ignore case, so both "GetFieldMetaData" and
            // "getfieldmetadata" reach the field-metadata plan.
            var operation = MethodName.ToLowerInvariant();

            switch (operation)
            {
                case "getfieldmetadata":
                {
                    return new ReadPlanIndex(ClientExecutionPlanContext, InputProperties).GetListFieldMetadata();
                }
            }

            // Any other method name falls past the switch and fails with an ArgumentException that
            // names the method.
            throw new ArgumentException(string.Format(Resources.error_ExecutionPlanNotFoundForMethod, MethodName));
        }
    }
}
