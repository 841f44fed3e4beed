/*
 * Builds the operation context for lookup methods. It passes the supplied properties, parameters,
 * logger, context, method and service assembly to the base context, with null as the final
 * argument. It then reads "ListId" and "lookupparentfield" from the service properties of the
 * method's grandparent metadata. When ListId parses as a Guid, both values are appended to
 * InputProperties.
 */
using System;
using System.Collections.Generic;
using SourceCode.Logging;
using SourceCode.SharePoint15.Client;
using SourceCode.SmartObjects.Services.ServiceSDK;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using System.Collections;
using SourceCode.SmartObjects.Services.SharePoint.Locators;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Extensions.ServiceSDK;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Constants;

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPLookup
{
    internal class LookupOperationContext : ExecutionOperationContext
    {
        public LookupOperationContext(IList<Property> inputProperties, IList<Property> returnProperties, IList<MethodParameter> parameters, ILogger logger, Context context, Method method, ServiceAssemblyBase serviceAssemblyBase)
            : base(inputProperties, returnProperties, parameters, logger, context, method, serviceAssemblyBase, null)
        {
            // Read with an empty-string default, so a missing setting yields "" rather than null.
            var lookupParentFieldName = method.Parent.Parent.MetaData.ServiceProperties.GetServicePropertyValue("lookupparentfield", string.Empty);
            Guid listId;

            // If ListId is absent, or is not a Guid (for example "abc"), TryParse fails and
            // InputProperties stays exactly as the caller supplied it.
            if (Guid.TryParse(method.Parent.Parent.MetaData.ServiceProperties.GetServicePropertyValue("ListId", string.Empty), out listId))
            {
                var listIdProperty = new Property(SharePointList.Id) { Value = listId };
                var lookupParentFieldNameProperty = new Property(SharePointField.InternalName) { Value = lookupParentFieldName };
                // The list id and the parent field name are added together, so either both appear
                // in the inputs or neither does.
                InputProperties.Add(listIdProperty);
                InputProperties.Add(lookupParentFieldNameProperty);
            }
        }
    }
}
