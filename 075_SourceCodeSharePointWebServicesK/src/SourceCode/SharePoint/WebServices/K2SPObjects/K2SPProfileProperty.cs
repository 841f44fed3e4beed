using System;
using Microsoft.Office.Server.UserProfiles;

namespace SourceCode.SharePoint.WebServices.K2SPObjects
{
    /// <summary>
    /// A property of the user profiles as the web services hand it back.
    /// </summary>
    [Serializable]
    public class K2SPProfileProperty
    {
        public string Name { get; set; }
        public string DisplayName { get; set; }
        public bool IsMultivalued { get; set; }

        public static K2SPProfileProperty CreateObject(Property property)
        {
            K2SPProfileProperty result = new K2SPProfileProperty();
            result.Name = property.Name;
            result.DisplayName = property.DisplayName;
            result.IsMultivalued = property.IsMultivalued;
            return result;
        }
    }
}
