/*
 * Declares a fixed catalogue of management service object definitions, one public static field per
 * kind. Each is built by ManagementServiceObjectDefinition.GetInstance from a literal system name,
 * a display label read from Resources, a third identifying string and a set of service property
 * definitions. Every set holds one kind-specific entry from ServicePropertyDefinitions plus
 * ImageUrl. The fields are static readonly, so they are set once, in declaration order, the first
 * time the class is touched. If any GetInstance call or resource lookup throws there, the type
 * initializer fails and no field of this class can be read afterwards.
 */
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Interfaces;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Definitions.ServiceProperties;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Properties;
using System.Collections.Generic;


namespace SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Definitions.ServiceObject
{
    public static class ManagementServiceObjectDefinitions
    {
        /// <summary>
        /// This is the first field initialized. Its set, like every other here, is a new HashSet
        /// built for this field alone, so adding to or removing from it does not change the set of
        /// any other definition.
        /// </summary>
        public static readonly IServiceObjectDefinition VelvaDexerviceObject
            = ManagementServiceObjectDefinition.GetInstance("Management K2Application",
                                                               Resources.label_K2Application,
                                                               "K2ApplicationMngt",
                                                               new HashSet<IServicePropertyDefinition>
                                                                   {
                                                                       ServicePropertyDefinitions.K2ApplicationType,
                                                                       ServicePropertyDefinitions.ImageUrl
                                                                   });
        /// <summary>
        /// The third string follows the pattern most fields use: the kind's name with "Mngt"
        /// appended, here giving "EventMngt". Its first string is "Management " followed by the
        /// same kind name.
        /// </summary>
        public static readonly IServiceObjectDefinition EventServiceObject
            = ManagementServiceObjectDefinition.GetInstance("Management Event",
                                                               Resources.label_Event,
                                                               "EventMngt",
                                                               new HashSet<IServicePropertyDefinition>
                                                                   {
                                                                       ServicePropertyDefinitions.EventType,
                                                                       ServicePropertyDefinitions.ImageUrl
                                                                   });
        /// <summary>
        /// The set pairs GroupType with ImageUrl. A HashSet keeps only one of two entries that its
        /// comparer treats as equal, so two equal entries would leave one.
        /// </summary>
        public static readonly IServiceObjectDefinition GroupServiceObject
            = ManagementServiceObjectDefinition.GetInstance("Management Group",
                                                               Resources.label_Group,
                                                               "GroupMngt",
                                                               new HashSet<IServicePropertyDefinition>
                                                                   {
                                                                       ServicePropertyDefinitions.GroupType,
                                                                       ServicePropertyDefinitions.ImageUrl
                                                                   });
        /// <summary>
        /// The label is read from Resources when the class initializes, so its text depends on the
        /// resources available at that moment. It does not change later for this field.
        /// </summary>
        public static readonly IServiceObjectDefinition LibraryServiceObject
            = ManagementServiceObjectDefinition.GetInstance("Management Library",
                                                               Resources.label_Library,
                                                               "LibraryMngt",
                                                               new HashSet<IServicePropertyDefinition>
                                                                   {
                                                                       ServicePropertyDefinitions.LibraryType,
                                                                       ServicePropertyDefinitions.ImageUrl
                                                                   });
        /// <summary>
        /// The system name "Management List" and the third string "ListMngt" are the two fixed
        /// identifiers. The display label is the only value taken from Resources.
        /// </summary>
        public static readonly IServiceObjectDefinition ListServiceObject
            = ManagementServiceObjectDefinition.GetInstance("Management List",
                                                               Resources.label_List,
                                                               "ListMngt",
                                                               new HashSet<IServicePropertyDefinition>
                                                                   {
                                                                       ServicePropertyDefinitions.ListType,
                                                                       ServicePropertyDefinitions.ImageUrl
                                                                   });
        /// <summary>
        /// The field is spelled ListTempateServiceObject, and code that reads it must use that
        /// exact spelling. Its strings and resource key use the full word ListTemplate.
        /// </summary>
        public static readonly IServiceObjectDefinition ListTempateServiceObject
            = ManagementServiceObjectDefinition.GetInstance("Management ListTemplate",
                                                               Resources.label_ListTemplate,
                                                               "ListTemplateMngt",
                                                               new HashSet<IServicePropertyDefinition>
                                                                   {
                                                                       ServicePropertyDefinitions.ListTemplateType,
                                                                       ServicePropertyDefinitions.ImageUrl
                                                                   });
        /// <summary>
        /// RecycleBinType is paired with ImageUrl like the others. The leading comma before
        /// ImageUrl only changes layout, not the contents of the set.
        /// </summary>
        public static readonly IServiceObjectDefinition RecycleBinServiceObject
            = ManagementServiceObjectDefinition.GetInstance("Management RecycleBin",
                                                               Resources.label_RecycleBin,
                                                               "RecycleBinMngt",
                                                               new HashSet<IServicePropertyDefinition>
                                                                   {
                                                                       ServicePropertyDefinitions.RecycleBinType
                                                                       , ServicePropertyDefinitions.ImageUrl
                                                                   });
        /// <summary>
        /// RoleType is the kind-specific entry in this set. It is initialized after the recycle bin
        /// definition and before the site definition, following declaration order.
        /// </summary>
        public static readonly IServiceObjectDefinition RoleServiceObject
            = ManagementServiceObjectDefinition.GetInstance("Management Role",
                                                               Resources.label_Role,
                                                               "RoleMngt",
                                                               new HashSet<IServicePropertyDefinition>
                                                                   {
                                                                       ServicePropertyDefinitions.RoleType,
                                                                       ServicePropertyDefinitions.ImageUrl
                                                                   });
        /// <summary>
        /// The display label comes from label_ServiceObject_Web rather than a key named after Site.
        /// Renaming resources must therefore keep that key for this definition.
        /// </summary>
        public static readonly IServiceObjectDefinition SiteServiceObject
            = ManagementServiceObjectDefinition.GetInstance("Management Site",
                                                               Resources.label_ServiceObject_Web,
                                                               "SiteMngt",
                                                               new HashSet<IServicePropertyDefinition>
                                                                   {
                                                                       ServicePropertyDefinitions.SiteType,
                                                                       ServicePropertyDefinitions.ImageUrl
                                                                   });
        /// <summary>
        /// SiteCollectionType and ImageUrl form the set. The third string is "SiteCollectionMngt",
        /// following the same name-plus-Mngt pattern as the other management kinds.
        /// </summary>
        public static readonly IServiceObjectDefinition SiteCollectionServiceObject
            = ManagementServiceObjectDefinition.GetInstance("Management SiteCollection",
                                                               Resources.label_SiteCollection,
                                                               "SiteCollectionMngt",
                                                               new HashSet<IServicePropertyDefinition>
                                                                   {
                                                                       ServicePropertyDefinitions.SiteCollectionType
                                                                       , ServicePropertyDefinitions.ImageUrl
                                                                   });
        /// <summary>
        /// SiteTemplateType is this definition's kind-specific entry. Its set is built fresh during
        /// static initialization, like those of the other fields.
        /// </summary>
        public static readonly IServiceObjectDefinition SiteTemplateServiceObject
            = ManagementServiceObjectDefinition.GetInstance("Management SiteTemplate",
                                                               Resources.label_SiteTemplate,
                                                               "SiteTemplateMngt",
                                                               new HashSet<IServicePropertyDefinition>
                                                                   {
                                                                       ServicePropertyDefinitions.SiteTemplateType
                                                                       , ServicePropertyDefinitions.ImageUrl
                                                                   });
        /// <summary>
        /// UserType is paired with ImageUrl. The label comes from label_User, which is read once
        /// during type initialization.
        /// </summary>
        public static readonly IServiceObjectDefinition UserServiceObject
            = ManagementServiceObjectDefinition.GetInstance("Management User",
                                                               Resources.label_User,
                                                               "UserMngt",
                                                               new HashSet<IServicePropertyDefinition>
                                                                   {
                                                                       ServicePropertyDefinitions.UserType
                                                                       , ServicePropertyDefinitions.ImageUrl
                                                                   });

        /// <summary>
        /// Unlike the other fields, the third string is plain "Taxonomy" with no "Mngt" suffix. The
        /// label key is TaxonomyServiceObject_DisplayName rather than one of the label_ keys.
        /// </summary>
        public static readonly IServiceObjectDefinition TaxonomyServiceObject
            = ManagementServiceObjectDefinition.GetInstance("Management Taxonomy",
                                                               Resources.TaxonomyServiceObject_DisplayName,
                                                               "Taxonomy",
                                                               new HashSet<IServicePropertyDefinition>
                                                                   {
                                                                       ServicePropertyDefinitions.TaxonomyType,
                                                                       ServicePropertyDefinitions.ImageUrl
                                                                   });
    }
}
