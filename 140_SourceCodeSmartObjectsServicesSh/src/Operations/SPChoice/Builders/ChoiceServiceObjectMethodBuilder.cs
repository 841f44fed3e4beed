/*
 * Defines the methods of a choice service object. GetFieldMetaData is the only one: a list method
 * that takes dynamic parameters and returns the field's property plus IsDefault. When run, it
 * produces one row per choice.
 */
using System.Collections.Generic;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;
using SourceCode.SmartObjects.Services.SharePoint.Factories;
using SourceCode.SmartObjects.Services.SharePoint.Properties;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Extensions.ServiceSDK;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Definitions.Properties;

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPChoice.Builders
{
    internal class ChoiceServiceObjectMethodBuilder : IServiceObjectMethodBuilder<IList<Method>>
    {
        private Property _choiceFieldProperty;

        internal ChoiceServiceObjectMethodBuilder(Property choiceFieldServiceProperty)
        {
            _choiceFieldProperty = choiceFieldServiceProperty;
        }

        public IList<Method> Create()
        {
            // Each call builds a new list and new Method objects, so callers can change the result
            // without affecting other calls.
            return new List<Method>
            {
                CreateGetFieldMetaData()
            };
        }

        internal Method CreateGetFieldMetaData()
        {
            // ChoiceExecutableObject matches this name exactly and is case-sensitive. The plan
            // builder lower-cases the name first, so only its side ignores case.
            var method = new Method("GetFieldMetaData")
            {
                Type = MethodType.List,
                MetaData =
                {
                    DisplayName = Resources.label_GetFieldMetaData
                }
            };

            method.AddDynamicParameters();
            method.AddReturnProperty(_choiceFieldProperty);
            method.AddReturnProperty(PropertyDefinitions.IsDefault);

            return method;
        }
    }
}
