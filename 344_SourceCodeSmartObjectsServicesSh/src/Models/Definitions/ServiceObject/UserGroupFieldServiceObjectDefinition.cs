/*
 * Describes one user-or-group field of a list as a service object, built in the same steps as
 * other field definitions: name, display name, then content service properties for
 * "UserGroupField". It then reads the field's SchemaXml to add selection mode and scope
 * properties. It also replaces any existing Relationships property with an empty-valued one.
 */
using SourceCode.SmartObjects.Services.SharePoint15.Common.Constants;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Helpers;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Interfaces;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Definitions.ServiceProperties;
using System;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;

namespace SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Definitions.ServiceObject
{
    public class UserGroupFieldServiceObjectDefinition : ContentServiceObjectDefinition
    {
        private readonly string _fieldTitle;
        private readonly string _fieldInternalName;

        public UserGroupFieldServiceObjectDefinition(IK2List k2List, string fieldInternalName, string fieldTitle, string siteUrl)
            : base(k2List, null, siteUrl)
        {
            _fieldTitle = fieldTitle;
            _fieldInternalName = fieldInternalName;

            Name = GetName();
            DisplayName = GetDisplayName();
            // The base content properties must exist before
            // AddUserGroupFieldSpecificServiceObjectProperties runs, because it adds to them and
            // may replace an entry.
            ServiceProperties = AddContentServiceObjectServiceProperties("UserGroupField");
            AddUserGroupFieldSpecificServiceObjectProperties();
        }

        protected string GetName()
        {
            string listTitle = K2List.GetProperty<string>(SharePointList.Title);
            string rootFolderUrl = K2List.RootFolder.GetProperty<string>(SharePointRootFolder.ServerRelativeUrl);
            string entityTypeName = K2List.GetProperty<string>(SharePointList.EntityTypeName);
            return ConfigHelper.GenerateFieldObjectSystemName(SiteUrl, listTitle, rootFolderUrl, entityTypeName, _fieldInternalName);
        }

        protected string GetDisplayName()
        {
            string listTitle = K2List.GetProperty<string>(SharePointList.Title);
            return string.Format(CultureInfo.InvariantCulture, "{0} {1}", listTitle, _fieldTitle);
        }

        private IK2Field GetUserGroupField()
        {
            return K2Fields.First(field => StringComparer.OrdinalIgnoreCase.Equals(field.GetProperty<string>(SharePointField.InternalName), _fieldInternalName));
        }

        private void AddUserGroupFieldSpecificServiceObjectProperties()
        {
            IK2Field field = GetUserGroupField();

            // XDocument.Parse throws on text that is not well-formed XML. Element("Field") returns
            // null unless the root element is named Field.
            XElement xmlField = XDocument.Parse(field.GetProperty<string>("SchemaXml")).Element("Field");
            if (xmlField == null)
            {
                // Returning early here skips all three steps below, so no selection properties are
                // added and Relationships is left unchanged.
                return;
            }

            var attUserSelectionMode = xmlField.Attributes("UserSelectionMode").ToList();
            // XML allows an attribute name only once per element, so the list holds at most one
            // item. A missing attribute defaults to "PeopleAndGroups".
            string userSelectionMode = !attUserSelectionMode.Any() ? "PeopleAndGroups" : attUserSelectionMode.First().Value;
            ServiceProperties.Add(ServicePropertyDefinition.GetInstance("UserSelectionMode", userSelectionMode));

            var attUserSelectionScope = xmlField.Attributes("UserSelectionScope").ToList();
            // A missing UserSelectionScope attribute defaults to the string "0".
            string userSelectionScope = !attUserSelectionScope.Any() ? "0" : attUserSelectionScope.First().Value;
            ServiceProperties.Add(ServicePropertyDefinition.GetInstance("UserSelectionScope", userSelectionScope));

            // The lookup ignores case, so an entry named "relationships" is also replaced. If none
            // exists, no Relationships entry is added.
            IServicePropertyDefinition spropeName = ServiceProperties.FirstOrDefault(x => StringComparer.OrdinalIgnoreCase.Equals(x.PropertyName, "Relationships"));
            if (spropeName != null)
            {
                ServiceProperties.Remove(spropeName);
                ServiceProperties.Add(ServicePropertyDefinition.GetInstance("Relationships", string.Empty));
            }
        }
    }
}
