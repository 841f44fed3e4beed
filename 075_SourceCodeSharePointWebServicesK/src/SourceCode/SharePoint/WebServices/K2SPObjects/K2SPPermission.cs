using System;
using Microsoft.SharePoint;

namespace SourceCode.SharePoint.WebServices.K2SPObjects
{
    /// <summary>
    /// A permission level of an object as the web services hand it back: its name and the
    /// permissions it grants.
    /// </summary>
    [Serializable]
    public class K2SPPermission
    {
        public int ID { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string BasePermissions { get; set; }

        public static K2SPPermission CreateObject(SPRoleDefinition roleDefinition)
        {
            K2SPPermission result = new K2SPPermission();
            result.ID = roleDefinition.Id;
            result.Name = roleDefinition.Name;
            result.Description = roleDefinition.Description;
            result.BasePermissions = roleDefinition.BasePermissions.ToString();
            return result;
        }
    }
}
