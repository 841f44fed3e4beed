/*
 * Describes one taxonomy field of a list as a service object. After the base class is built from
 * the list and site URL, the constructor derives a system name and a display name from list
 * properties and the field. It then takes the content service properties for "TaxonomyField" and
 * appends the field's term set id and SspId.
 */
using SourceCode.SmartObjects.Services.SharePoint15.Common.Constants;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Helpers;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Interfaces;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Definitions.ServiceProperties;
using System;
using System.Globalization;
using System.Linq;

namespace SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Definitions.ServiceObject
{
    public class TaxonomyFieldServiceObjectDefinition : ContentServiceObjectDefinition
    {
        private string _fieldTitle;
        private string _fieldInternalName;

        public TaxonomyFieldServiceObjectDefinition(IK2List k2List, string fieldInternalName, string fieldTitle, string siteUrl)
            : base(k2List, null, siteUrl)
        {
            _fieldTitle = fieldTitle;
            _fieldInternalName = fieldInternalName;

            // Name and DisplayName are computed here, after the base constructor has stored K2List
            // and SiteUrl, which both helpers read.
            Name = GetName();
            DisplayName = GetDisplayName();
            // ServiceProperties must be assigned before the next call, because that call adds to
            // this collection.
            ServiceProperties = AddContentServiceObjectServiceProperties("TaxonomyField");
            AddTaxonomyfieldSpecificServiceObjectProperties();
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
            // For a list titled "Documents" and a field titled "Tags", the result is "Documents
            // Tags".
            return string.Format(CultureInfo.InvariantCulture, "{0} {1}", listTitle, _fieldTitle);
        }

        private IK2Field GetTaxonomyField()
        {
            // First throws InvalidOperationException when no field's internal name matches,
            // ignoring case, and that fails the constructor.
            return K2Fields.First(field => StringComparer.OrdinalIgnoreCase.Equals(field.GetProperty<string>(SharePointField.InternalName), _fieldInternalName));
        }

        private void AddTaxonomyfieldSpecificServiceObjectProperties()
        {
            IK2Field taxonomyField = GetTaxonomyField();
            // Both values are read from the field as strings and stored under the names
            // "termsetid" and "SspId".
            ServiceProperties.Add(ServicePropertyDefinition.GetInstance("termsetid", taxonomyField.GetProperty<string>(SharePointField.TermSetId)));
            ServiceProperties.Add(ServicePropertyDefinition.GetInstance("SspId", taxonomyField.GetProperty<string>(SharePointField.SspId)));
        }
    }
}
