/*
 * Extends the base operation context for choice methods by adding two input properties during
 * construction. These are the list id, taken from the dynamic parameters or from the grandparent
 * metadata, and the parent field name from the lookupparentfield entry.
 */
using System;
using System.Collections.Generic;
using SourceCode.Logging;
using SourceCode.SharePoint15.Client;
using SourceCode.SmartObjects.Services.ServiceSDK;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.SharePoint.Locators;

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPChoice
{
    internal class ChoiceOperationContext : ExecutionOperationContext
    {
        public ChoiceOperationContext(
            IList<Property> inputProperties,
            IList<Property> returnProperties,
            IList<MethodParameter> parameters,
            ILogger logger,
            Context context,
            Method method,
            ServiceAssemblyBase serviceAssemblyBase) : base(inputProperties, returnProperties, parameters, logger, context, method, serviceAssemblyBase)
        {
            var parentFieldInternalName = method.Parent.Parent.MetaData.ServiceProperties["lookupparentfield"] as string;
            var listId = RuntimeHelper.GetDynamicParameterListId(this.Parameters);

            // A list id from the dynamic parameters takes priority. Guid.Empty means none was
            // given, and the ListId entry in the grandparent's service properties is used instead.
            var listIdString = listId == Guid.Empty
                ? method.Parent.Parent.MetaData.ServiceProperties["ListId"] as string
                : listId.ToString();

            Guid listGuid;

            // If neither source gives a parseable Guid, neither property is added and no error is
            // raised. The field name is added even when it is null.
            if (Guid.TryParse(listIdString, out listGuid))
            {
                var listIdProperty = new Property(SharePoint15.Common.Constants.SharePointList.Id)
                {
                    Value = listGuid
                };

                var fieldInternalNameProperty = new Property(SharePoint15.Common.Constants.SharePointField.InternalName)
                {
                    Value = parentFieldInternalName
                };

                this.InputProperties.Add(listIdProperty);
                this.InputProperties.Add(fieldInternalNameProperty);
            }
        }
    }
}
