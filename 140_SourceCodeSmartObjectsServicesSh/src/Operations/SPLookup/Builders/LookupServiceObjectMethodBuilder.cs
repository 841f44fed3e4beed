/*
 * Defines the only method a lookup service object offers. It is a List-type method named
 * GetLookupItems with a localized display name. Its return properties are Id and the lookup field
 * property given to the constructor.
 */
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;
using SourceCode.SmartObjects.Services.SharePoint.Properties;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Extensions.ServiceSDK;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Definitions.Properties;
using System;
using System.Collections.Generic;
using SourceCode.SmartObjects.Services.SharePoint.Factories;

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPLookup.Builders
{
     /* ! label_GetListItemsForLookUpDisplayName | type=SmartObject.Method.DisplayName */

    internal class LookupServiceObjectMethodBuilder : IServiceObjectMethodBuilder<IList<Method>>
    {
        private Property _lookupFieldServiceProperty;

        internal LookupServiceObjectMethodBuilder(Property lookupFieldServiceProperty)
        {
            _lookupFieldServiceProperty = lookupFieldServiceProperty;
        }

        public IList<Method> Create()
        {
            return new List<Method>()
            {
                CreateGetListItemsForLookup()
            };
        }

        internal Method CreateGetListItemsForLookup()
        {
            // The name must stay GetLookupItems, because LookupExecutionPlanBuilder matches that
            // exact string to pick the read plan and throws for any other name.
            var method = new Method("GetLookupItems")
            {
                Type = MethodType.List,
                MetaData =
                {
                    DisplayName = Resources.label_GetListItemsForLookUpDisplayName
                }
            };

            // Id is added before the lookup field, so it is the first return property.
            method.AddReturnProperty(PropertyDefinitions.Id);
            method.AddReturnProperty(_lookupFieldServiceProperty);

            return method;
        }
    }
}
