/*
 * Defines the service object for one lookup field of a list. The base is given a null content
 * type, so it works from the list's own fields. The name comes from the list plus the field's
 * internal name, and the display name joins the list title and the field title. The base's
 * "Lookup" service properties are then extended with four entries read from the matching field.
 * The constructor's order matters, because each step reads state set by the one before it.
 */
using System;
using System.Globalization;
using System.Linq;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Constants;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Helpers;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Definitions.ServiceProperties;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Interfaces;

namespace SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Definitions.ServiceObject
{
    public class LookupFieldServiceObjectDefinition : ContentServiceObjectDefinition
    {
        /// <summary>
        /// The field title
        /// </summary>
        private readonly string _fieldTitle;

        /// <summary>
        /// The field internal name
        /// </summary>
        private readonly string _fieldInternalName;

        /// <summary>
        /// Initializes a new instance of the <see cref="LookupFieldServiceObjectDefinition" /> class.
        /// </summary>
        /// <param name="k2List">The k2 list.</param>
        /// <param name="fieldInternalName">Name of the field internal.</param>
        /// <param name="fieldTitle">The field title.</param>
        /// <param name="siteUrl">The site URL.</param>
        public LookupFieldServiceObjectDefinition(IK2List k2List, string fieldInternalName, string fieldTitle, string siteUrl)
            : base(k2List, null, siteUrl)
        {
            // Both fields must be set before the calls below, since GetName, GetDisplayName and
            // GetLookupField read them. The base constructor has already filled K2List, SiteUrl
            // and K2Fields.
            _fieldTitle = fieldTitle;
            _fieldInternalName = fieldInternalName;
            Name = GetName();
            DisplayName = GetDisplayName();
            // "Lookup" maps to AssociationType "Lookup". Because there is no content type, Type
            // becomes "Document" for a document library and "ListItem" otherwise.
            ServiceProperties = AddContentServiceObjectServiceProperties("Lookup");
            // This must follow the previous line because it adds to the set assigned there.
            AddLookupSpecificServiceObjectProperties();
        }

        /// <summary>
        /// Gets the name.
        /// </summary>
        /// <returns></returns>
        protected string GetName()
        {
            var title = K2List.GetProperty<string>(SharePointList.Title);
            var rootFolderUrl = K2List.RootFolder.GetProperty<string>(SharePointRootFolder.ServerRelativeUrl);
            var entityTypeName = K2List.GetProperty<string>(SharePointList.EntityTypeName);

            // This is the base GetName's no-content-type path, with the field's internal name
            // passed as an extra input.
            return ConfigHelper.GenerateFieldObjectSystemName(
                SiteUrl,
                title,
                rootFolderUrl,
                entityTypeName,
                _fieldInternalName);
        }

        /// <summary>
        /// Gets the display name.
        /// </summary>
        /// <returns></returns>
        protected string GetDisplayName()
        {
            var title = K2List.GetProperty<string>(SharePointList.Title);

            // For example, list "Tasks" and field title "Project" give "Tasks Project".
            return string.Format(
                CultureInfo.InvariantCulture,
                "{0} {1}",
                title,
                _fieldTitle);
        }

        /// <summary>
        /// Gets the lookup field.
        /// </summary>
        /// <returns></returns>
        private IK2Field GetLookupField()
        {
            // First throws InvalidOperationException when no field's internal name matches
            // case-insensitively, so construction fails for a field the list lacks. Visible fields
            // are sorted first, so they win ties.
            return K2Fields.First(field => StringComparer.OrdinalIgnoreCase.Equals(
                    field.GetProperty<string>(SharePointField.InternalName),
                    _fieldInternalName));
        }

        /// <summary>
        /// Adds the lookup specific service object properties.
        /// </summary>
        private void AddLookupSpecificServiceObjectProperties()
        {
            var lookupField = GetLookupField();

            // The internal name is stored under two keys, as the parent field and as the
            // association property name.
            ServiceProperties.Add(ServicePropertyDefinition.GetInstance(
                "lookupparentfield",
                _fieldInternalName));
            ServiceProperties.Add(ServicePropertyDefinition.GetInstance(
                "associationpropname",
                _fieldInternalName));
            // The field's lookup target column and target list are copied from the field's own
            // properties.
            ServiceProperties.Add(
                ServicePropertyDefinition.GetInstance(
                    "lookupfield",
                    lookupField.GetProperty<string>(SharePointField.LookupField)));
            ServiceProperties.Add(
                ServicePropertyDefinition.GetInstance(
                    "lookuplist",
                    lookupField.GetProperty<string>(SharePointField.LookupList)));
        }
    }
}
