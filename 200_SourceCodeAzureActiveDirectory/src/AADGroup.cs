using System.Collections.Generic;
using Microsoft.Graph;
using SourceCode.Azure.ActiveDirectory.Models;
using SourceCode.Hosting.Server.Interfaces;

namespace SourceCode.Azure.ActiveDirectory
{
    /// <summary>
    /// A directory group as the security label's group: GroupID label:display name, GroupName the
    /// display name, and one property for each key of the group property list.
    /// </summary>
    public class AADGroup : IGroup
    {
        public string GroupID { get; set; }

        public string GroupName { get; set; }

        public IDictionary<string, object> Properties { get; set; }

        /// <summary>
        /// Null for no group.
        /// </summary>
        public static AADGroup CreateNew(Group group)
        {
            if (group == null)
                return null;

            AADGroup aadGroup = new AADGroup();
            aadGroup.GroupName = group.DisplayName;
            aadGroup.GroupID = new FQName(AADObjectFactory.SecurityLabel, group.DisplayName).FQN;
            aadGroup.Properties = new Dictionary<string, object>();
            foreach (AADProperty property in AADObjectFactory.GetCachedAADProperties(AADObjectType.Group))
            {
                switch (property.ModelPropertyName)
                {
                    case "DisplayName": aadGroup.Properties[property.PropertyKey] = group.DisplayName; break;
                    case "ObjectId": aadGroup.Properties[property.PropertyKey] = group.Id; break;
                    case "Mail": aadGroup.Properties[property.PropertyKey] = group.Mail; break;
                    case "Description": aadGroup.Properties[property.PropertyKey] = group.Description; break;
                }
            }
            return aadGroup;
        }
    }
}
