using System;
using Microsoft.SharePoint;

namespace SourceCode.SharePoint.WebServices.K2SPObjects
{
    /// <summary>
    /// A permission level of a web as the web services take and hand it back.
    /// </summary>
    [Serializable]
    public class K2SPRoleDefinition
    {
        public int ID { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public SPRoleType Type { get; set; }

        public static K2SPRoleDefinition CreateObject(SPRoleDefinition roleDefinition, bool includeObjects, bool includeCollections)
        {
            K2SPRoleDefinition result = new K2SPRoleDefinition();
            result.ID = roleDefinition.Id;
            result.Name = roleDefinition.Name;
            result.Description = roleDefinition.Description;
            result.Type = roleDefinition.Type;
            return result;
        }
    }
}
