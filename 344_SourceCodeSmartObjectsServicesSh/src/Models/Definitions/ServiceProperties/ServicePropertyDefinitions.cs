/*
 * Declares the shared service property definitions that are added to service objects. Each field
 * is stored in the ServicePropertyDefinition cache when this class is first used. Several fields
 * use the same property name with different values. These values are separate cached objects, and
 * a service object normally takes one of them.
 */
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Interfaces;

namespace SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Definitions.ServiceProperties
{
    public static class ServicePropertyDefinitions
    {
        /// <summary>
        /// The fourteen fields from here to TaxonomyType all use property name "Type" and differ
        /// only in value. So ("Type", "List") and ("Type", "Library") are distinct cache entries.
        /// </summary>
        public static readonly IServicePropertyDefinition K2ApplicationType = ServicePropertyDefinition.GetInstance("Type", "K2Application");
        public static readonly IServicePropertyDefinition EventType = ServicePropertyDefinition.GetInstance("Type", "Events");
        public static readonly IServicePropertyDefinition GroupType = ServicePropertyDefinition.GetInstance("Type", "Group");
        public static readonly IServicePropertyDefinition LookupType = ServicePropertyDefinition.GetInstance("Type", "Lookup");
        public static readonly IServicePropertyDefinition LibraryType = ServicePropertyDefinition.GetInstance("Type", "Library");
        public static readonly IServicePropertyDefinition ListType = ServicePropertyDefinition.GetInstance("Type", "List");
        public static readonly IServicePropertyDefinition ListTemplateType = ServicePropertyDefinition.GetInstance("Type", "ListTemplate");
        public static readonly IServicePropertyDefinition RecycleBinType = ServicePropertyDefinition.GetInstance("Type", "RecycleBin");
        public static readonly IServicePropertyDefinition RoleType = ServicePropertyDefinition.GetInstance("Type", "Role");
        public static readonly IServicePropertyDefinition SiteType = ServicePropertyDefinition.GetInstance("Type", "Site");
        public static readonly IServicePropertyDefinition SiteCollectionType = ServicePropertyDefinition.GetInstance("Type", "SiteCollection");
        public static readonly IServicePropertyDefinition SiteTemplateType = ServicePropertyDefinition.GetInstance("Type", "SiteTemplate");
        public static readonly IServicePropertyDefinition UserType = ServicePropertyDefinition.GetInstance("Type", "User");
        public static readonly IServicePropertyDefinition TaxonomyType = ServicePropertyDefinition.GetInstance("Type", "Taxonomy");
        /// <summary>
        /// The leading space is part of the value. Matching ignores only case, so the same path
        /// without the space would be a separate entry.
        /// </summary>
        public static readonly IServicePropertyDefinition ImageUrl = ServicePropertyDefinition.GetInstance("ImageUrl", " /_layouts/images/itgen.png");
        public static readonly IServicePropertyDefinition ContentTypeName = ServicePropertyDefinition.GetInstance("ContentTypeName", "All");
        public static readonly IServicePropertyDefinition IncludeForBreadCrumbControl = ServicePropertyDefinition.GetInstance("IncludeForSmartWizardBreadCrumbControl", "True");
        /// <summary>
        /// UserSelectionMode and GroupSelectionMode share the property name "UserSelectionMode".
        /// They differ only by "PeopleOnly" versus "PeopleAndGroups".
        /// </summary>
        public static readonly IServicePropertyDefinition UserSelectionMode = ServicePropertyDefinition.GetInstance("UserSelectionMode", "PeopleOnly");
        public static readonly IServicePropertyDefinition GroupSelectionMode = ServicePropertyDefinition.GetInstance("UserSelectionMode", "PeopleAndGroups");
        /// <summary>
        /// AllowMultiples, InternalUse and IncludeInItemReference are flags with the value "True".
        /// </summary>
        public static readonly IServicePropertyDefinition AllowMultiples = ServicePropertyDefinition.GetInstance("AllowMultiples", "True");
        public static readonly IServicePropertyDefinition InternalUse = ServicePropertyDefinition.GetInstance("InternalUse", "True");
        public static readonly IServicePropertyDefinition IncludeInItemReference = ServicePropertyDefinition.GetInstance("IncludeInItemReference", "True");
        /// <summary>
        /// Names the type as the string "Text" under property "typeasstring".
        /// </summary>
        public static readonly IServicePropertyDefinition TextTypeAsString = ServicePropertyDefinition.GetInstance("typeasstring", "Text");
    }
}
