/*
 * Chooses the execution-plan builder that matches an ExecutionPlanType value, runs it and returns
 * the plan it creates. The constructor captures the plan context, method name, input properties,
 * parameters and service assembly. Locate hands those same five values to whichever builder the
 * type selects, so all plans from one locator describe the same method call. Unlike the other
 * locators shown, this one returns the product of Create rather than the builder, and it checks
 * the key's runtime type before switching on it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SourceCode.SharePoint15.Client;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.SharePoint.Factories;
using SourceCode.SmartObjects.Services.SharePoint.Operations;
using SourceCode.SmartObjects.Services.SharePoint.Operations.Describe.Builders;
using SourceCode.SmartObjects.Services.SharePoint.Operations.K2App.Builders;
using SourceCode.SmartObjects.Services.SharePoint.Operations.SPChoice.Builders;
using SourceCode.SmartObjects.Services.SharePoint.Operations.SPDocument.Builders;
using SourceCode.SmartObjects.Services.SharePoint.Operations.SPDocumentSet.Builders;
using SourceCode.SmartObjects.Services.SharePoint.Operations.SPEvent.Builders;
using SourceCode.SmartObjects.Services.SharePoint.Operations.SPGroup.Builders;
using SourceCode.SmartObjects.Services.SharePoint.Operations.SPList.Builders;
using SourceCode.SmartObjects.Services.SharePoint.Operations.SPListItem.Builders;
using SourceCode.SmartObjects.Services.SharePoint.Operations.SPListTemplate.Builders;
using SourceCode.SmartObjects.Services.SharePoint.Operations.SPLibrary.Builders;
using SourceCode.SmartObjects.Services.SharePoint.Operations.SPLookup.Builders;
using SourceCode.SmartObjects.Services.SharePoint.Operations.SPRecycleBin.Builders;
using SourceCode.SmartObjects.Services.SharePoint.Operations.SPRole.Builders;
using SourceCode.SmartObjects.Services.SharePoint.Operations.SPSite.Builders;
using SourceCode.SmartObjects.Services.SharePoint.Operations.SPSiteTemplate.Builders;
using SourceCode.SmartObjects.Services.SharePoint.Operations.SPTaxonomyField.Builders;
using SourceCode.SmartObjects.Services.SharePoint.Operations.SPUser.Builders;
using SourceCode.SmartObjects.Services.SharePoint.Operations.SPUserGroupField.Builders;
using ServiceSDK = SourceCode.SmartObjects.Services.ServiceSDK;
using SPHelpers = SourceCode.SmartObjects.Services.SharePoint.Helpers;

namespace SourceCode.SmartObjects.Services.SharePoint.Locators
{
    internal class ExecutionPlanLocator : ILocator
    {
        /// <summary>
        /// Shared with every builder constructed by Locate; none of the five fields changes after
        /// the constructor, so repeated Locate calls with different plan types see identical
        /// inputs.
        /// </summary>
        private readonly IClientExecutionPlanContext _executionPlanContext;
        private readonly string _methodName;
        private readonly IList<Property> _inputProperties;
        private readonly IList<MethodParameter> _parameters;
        private readonly ServiceSDK.ServiceAssemblyBase _serviceAssemblyBase;

        /// <summary>
        /// Stores each argument as given, with no null checks here; the assignment order has no
        /// effect because no field is derived from another.
        /// </summary>
        internal ExecutionPlanLocator(IClientExecutionPlanContext clientExecutionPlanContext, string methodName, IList<Property> inputProperties, IList<MethodParameter> parameters, ServiceSDK.ServiceAssemblyBase serviceAssemblyBase)
        {
            _executionPlanContext = clientExecutionPlanContext;
            _methodName = methodName;
            _inputProperties = inputProperties;
            _serviceAssemblyBase = serviceAssemblyBase;
            _parameters = parameters;
        }

        /// <summary>
        /// The parameter is object to fit ILocator, so the type test guards the cast below: a boxed
        /// ExecutionPlanType passes, while a string such as "ListItem" fails and raises
        /// InvalidCastException. A null key also fails the is test and throws InvalidCastException
        /// rather than NullReferenceException.
        /// </summary>
        public T Locate<T>(object executionPlanType)
        {
            if (!(executionPlanType is ExecutionPlanType))
            {
                throw new InvalidCastException("Plan type unrecognised");
            }

            var planType = (ExecutionPlanType) executionPlanType;

            // Holds the chosen builder through its common interface so one Create call after the
            // switch serves every case.
            IExecutionPlanBuilder<IExecutionPlan> builder;

            switch (planType)
            {
                #region CALRELIO

                // Every builder receives the same five captured values in the same order. A new
                // plan type needs its own case following this pattern, otherwise its value reaches
                // the default branch and throws.
                case ExecutionPlanType.K2App:
                    builder = new K2AppExecutionPlanBuilder(_executionPlanContext, _methodName, _inputProperties, _parameters, _serviceAssemblyBase);
                    break;

                #endregion

                #region SharePoint List

                case ExecutionPlanType.Choice:
                    builder = new ChoiceExecutionPlanBuilder(_executionPlanContext, _methodName, _inputProperties, _parameters, _serviceAssemblyBase);
                    break;
                case ExecutionPlanType.Lookup:
                    builder = new LookupExecutionPlanBuilder(_executionPlanContext, _methodName, _inputProperties, _parameters, _serviceAssemblyBase);
                    break;
                case ExecutionPlanType.ListItem:
                    builder = new ListItemExecutionPlanBuilder(_executionPlanContext, _methodName, _inputProperties, _parameters, _serviceAssemblyBase);
                    break;
                case ExecutionPlanType.Document:
                    builder = new DocumentExecutionPlanBuilder(_executionPlanContext, _methodName, _inputProperties, _parameters, _serviceAssemblyBase);
                    break;
                case ExecutionPlanType.DocumentSet:
                    builder = new DocumentSetExecutionPlanBuilder(_executionPlanContext, _methodName, _inputProperties, _parameters, _serviceAssemblyBase);
                    break;
                case ExecutionPlanType.List:
                    builder = new ListExecutionPlanBuilder(_executionPlanContext, _methodName, _inputProperties, _parameters, _serviceAssemblyBase);
                    break;
                case ExecutionPlanType.ListTemplate:
                    builder = new ListTemplateExecutionPlanBuilder(_executionPlanContext, _methodName, _inputProperties, _parameters, _serviceAssemblyBase);
                    break;
                case ExecutionPlanType.Library:
                    builder = new LibraryExecutionPlanBuilder(_executionPlanContext, _methodName, _inputProperties, _parameters, _serviceAssemblyBase);
                    break;
                case ExecutionPlanType.User:
                    builder = new UserExecutionPlanBuilder(_executionPlanContext, _methodName, _inputProperties, _parameters, _serviceAssemblyBase);
                    break;
                case ExecutionPlanType.Group:
                    builder = new GroupExecutionPlanBuilder(_executionPlanContext, _methodName, _inputProperties, _parameters, _serviceAssemblyBase);
                    break;
                case ExecutionPlanType.TaxonomyField:
                    builder = new TaxonomyFieldExecutionPlanBuilder(_executionPlanContext, _methodName, _inputProperties, _parameters, _serviceAssemblyBase);
                        break;
                case ExecutionPlanType.UserGroupField:
                    builder = new UserGroupFieldExecutionPlanBuilder(_executionPlanContext, _methodName, _inputProperties, _parameters, _serviceAssemblyBase);
                    break;

                #endregion

                #region Describe Execution Plans

                // This describe type builds a plan through the shared Create call below, like the
                // list and site types.
                case ExecutionPlanType.PartialContentDescribe:
                    builder = new PartialDescribeExecutionPlanBuilder(_executionPlanContext, _methodName, _inputProperties, _parameters, _serviceAssemblyBase);
                    break;
                // These two describe types construct no builder and return default(T), which is
                // null when T is a reference type.
                case ExecutionPlanType.PartialManagementDescribe:
                    return default(T);
                case ExecutionPlanType.FullContentDescribe:
                    return default(T);

                #endregion

                #region Role

                case ExecutionPlanType.Role:
                    builder = new RoleExecutionPlanBuilder(_executionPlanContext, _methodName, _inputProperties, _parameters, _serviceAssemblyBase);
                    break;

                #endregion

                #region Site

                case ExecutionPlanType.Site:
                    builder = new SiteExecutionPlanBuilder(_executionPlanContext, _methodName, _inputProperties, _parameters, _serviceAssemblyBase);
                    break;
                case ExecutionPlanType.SiteTemplate:
                    builder = new SiteTemplateExecutionPlanBuilder(_executionPlanContext, _methodName, _inputProperties, _parameters, _serviceAssemblyBase);
                    break;
                case ExecutionPlanType.RecycleBin:
                    builder = new RecycleBinExecutionPlanBuilder(_executionPlanContext, _methodName, _inputProperties, _parameters, _serviceAssemblyBase);
                    break;
                case ExecutionPlanType.Event:
                    builder = new EventExecutionPlanBuilder(_executionPlanContext, _methodName, _inputProperties, _parameters, _serviceAssemblyBase);
                    break;

                // Any value without a case throws ArgumentOutOfRangeException naming the
                // parameter, including a number cast to the enum that matches no declared member.
                default:
                    throw new ArgumentOutOfRangeException("executionPlanType");

                #endregion
            }

            // Create runs inside Locate, so any exception thrown while building the plan
            // propagates to Locate's caller. The cast to T throws InvalidCastException if the
            // created plan is not a T.
            return (T)builder.Create();
        }
    }
}
