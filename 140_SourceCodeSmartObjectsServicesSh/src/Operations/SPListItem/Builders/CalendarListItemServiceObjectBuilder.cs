/*
 * Builds the service object for a calendar list. It reuses the standard list-item builder but
 * first removes five fields by internal name: ParticipantsPicker, its _Value companion,
 * Facilities, FreeBusy and Overbook. The field properties are then built from what remains, so
 * none of these fields becomes a property or method parameter.
 */
using System.Linq;
using SourceCode.Logging;

using SourceCode.SmartObjects.Services.ServiceSDK.Objects;

using SourceCode.SmartObjects.Services.SharePoint15.Common.Models;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Interfaces;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Constants;

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPListItem.Builders
{
    using System;
    using System.Collections.Generic;

    internal class CalendarListItemServiceObjectBuilder : ListItemServiceObjectBuilder
    {
        internal CalendarListItemServiceObjectBuilder(IOperationContext operationContext, Configuration serviceSettings, ILogger logger, IServiceObjectDefinition serviceObjectDefinition, IK2List k2List, IList<IK2Field> k2Fields) : base(operationContext, serviceSettings, logger, serviceObjectDefinition, k2List, k2Fields)
        {
            // The base constructor has already stored the full field list, so this reassignment
            // replaces it. Each match is exact and case-sensitive, unlike the case-insensitive
            // name matching used later when properties are ordered.
            K2Fields = K2Fields.Where(f => !f.GetProperty(SharePointField.InternalName).Equals("ParticipantsPicker")
                                        && !f.GetProperty(SharePointField.InternalName).Equals("ParticipantsPicker_Value")
                                        && !f.GetProperty(SharePointField.InternalName).Equals("Facilities")
                                        && !f.GetProperty(SharePointField.InternalName).Equals("FreeBusy")
                                        && !f.GetProperty(SharePointField.InternalName).Equals("Overbook")).ToList();

            // This must run after the filter so the properties are built only from the reduced
            // field list.
            BuildFieldServiceProperties();
        }
    }
}
