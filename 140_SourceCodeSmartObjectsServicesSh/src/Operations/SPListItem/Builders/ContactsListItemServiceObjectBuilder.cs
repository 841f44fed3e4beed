/*
 * Builds the service object for a contacts list. It removes the three phonetic name fields by
 * exact internal name before the field properties are built, so they never appear as properties.
 * Everything else is inherited from the standard list-item builder.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SourceCode.Logging;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Constants;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Interfaces;

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPListItem.Builders
{
    internal class ContactsListItemServiceObjectBuilder : ListItemServiceObjectBuilder
    {
        internal ContactsListItemServiceObjectBuilder(IOperationContext operationContext, Configuration serviceSettings, ILogger logger, IServiceObjectDefinition serviceObjectDefinition, IK2List k2List, IList<IK2Field> k2Fields) : base(operationContext, serviceSettings, logger, serviceObjectDefinition, k2List, k2Fields)
        {
            K2Fields = K2Fields.Where(f => !f.GetProperty(SharePointField.InternalName).Equals("LastNamePhonetic")
                                        && !f.GetProperty(SharePointField.InternalName).Equals("FirstNamePhonetic")
                                        && !f.GetProperty(SharePointField.InternalName).Equals("CompanyPhonetic")).ToList();

            // This must run after K2Fields is reassigned so the excluded phonetic fields are not
            // turned into properties.
            BuildFieldServiceProperties();
        }
    }
}
