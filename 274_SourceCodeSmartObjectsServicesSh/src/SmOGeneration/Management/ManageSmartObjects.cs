/*
 * Removes leftover field SmartObjects from the server. DeleteFieldSmartObjects walks every
 * SmartObject the explorer returns and skips those whose service object name is in the valid list.
 * It deletes the rest only when one of the three private checks recognises it by its single method
 * name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SourceCode.Hosting.Client.BaseAPI;
using SourceCode.SmartObjects.Management;
using SourceCode.SmartObjects.Services.SharePoint.Integration.Extensions.BaseAPIConnection;
using SourceCode.SmartObjects.Services.SharePoint15.Common;
using SourceCode.SmartObjects.Services.SharePoint.Integration.Execution.Query;
using SourceCode.SmartObjects.Services.SharePoint.Integration.Helpers.Serializers;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Constants;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Helpers;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Properties.Objects;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Serialization.Objects;

namespace SourceCode.SmartObjects.Services.SharePoint.Integration.SmOGeneration.Management
{
    internal class ManageSmartObjects
    {
        internal void DeleteFieldSmartObjects(SmartObjectManagementServer smartObjectManagementServer, SmartObjectExplorer smartObjectExplorer, IList<string> validServiceObjects)
        {
            if (smartObjectManagementServer == null)
            {
                throw new ArgumentNullException(nameof(smartObjectManagementServer));
            }
            if (smartObjectExplorer == null)
            {
                throw new ArgumentNullException(nameof(smartObjectExplorer));
            }
            if (validServiceObjects == null)
            {
                throw new ArgumentNullException(nameof(validServiceObjects));
            }

            // Contains uses the list's default string equality, so the match on the service object
            // name is exact and case-sensitive.
            foreach (var so in smartObjectExplorer.SmartObjects)
            {
                if (!validServiceObjects.Contains(so.ServiceObjectName))
                {
                    // A SmartObject of any other shape, for example one with two methods, is kept
                    // even when its service object is no longer valid.
                    if (IsChoiceSmartObject(so) || IsTaxonomyFieldSmartObject(so) ||  IsUserGroupFieldSmartObject(so))
                    {
                        smartObjectManagementServer.DeleteSmartObject(so.Guid, true);
                    }
                }
            }
        }

        /// <summary>
        /// Each check needs exactly one method and compares its name ordinally, so "search", or
        /// Search alongside another method, does not match.
        /// </summary>
        private bool IsChoiceSmartObject(SmartObjectInfo smartObjectInfo)
        {
            return smartObjectInfo.Methods.Count == 1 && StringComparer.Ordinal.Equals(smartObjectInfo.Methods[0].Name, "GetFieldMetaData");
        }

        private bool IsTaxonomyFieldSmartObject(SmartObjectInfo smartObjectInfo)
        {
            return smartObjectInfo.Methods.Count == 1 && StringComparer.Ordinal.Equals(smartObjectInfo.Methods[0].Name, "GetAllChildTermsInTermSet");
        }

        private bool IsUserGroupFieldSmartObject(SmartObjectInfo smartObjectInfo)
        {
            return smartObjectInfo.Methods.Count == 1 && StringComparer.Ordinal.Equals(smartObjectInfo.Methods[0].Name, "Search");
        }
    }
}
