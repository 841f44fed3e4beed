/*
 * Holds the string constants that name service object types, property names, service property keys
 * and field type names. Each value is a literal that other code matches exactly, so a change to
 * spelling or case breaks any lookup against it. ServiceObjectType and ServiceObjectTypeProperty
 * cover the same concepts, but many of their values differ, so one class cannot be swapped for the
 * other.
 */
namespace SourceCode.SmartObjects.Services.SharePoint15.Common.Constants
{
    /// <summary>
    /// These are type identifiers. The management types all end in Mngt. The group that starts at
    /// Taxonomy has no suffix.
    /// </summary>
    public static class ServiceObjectType
    {
        public const string K2Application = "K2ApplicationMngt";

        public const string Event = "EventMngt";

        public const string Group = "GroupMngt";

        public const string Library = "LibraryMngt";

        public const string List = "ListMngt";

        public const string ListTemplate = "ListTemplateMngt";

        public const string RecycleBin = "RecycleBinMngt";

        public const string Role = "RoleMngt";

        public const string Site = "SiteMngt";

        public const string SiteCollection = "SiteCollectionMngt";

        public const string SiteTemplate = "SiteTemplateMngt";

        public const string User = "UserMngt";

        public const string Taxonomy = "Taxonomy";
        public const string Document = "Document";
        /// <summary>
        /// The value contains a space. ServiceObjectTypeProperty.DocumentSet has no space, so the
        /// two strings never compare equal.
        /// </summary>
        public const string DocumentSet = "Document Set";
        /// <summary>
        /// ListItem maps to List. That is not the value of List above (ListMngt), but it does equal
        /// ServiceObjectTypeProperty.List.
        /// </summary>
        public const string ListItem = "List";
        public const string Attachment = "Attachment";
        /// <summary>
        /// Choice and Lookup have the same values as TypeAsString.Choice and TypeAsString.Lookup.
        /// </summary>
        public const string Choice = "Choice";
        public const string Lookup = "Lookup";
        /// <summary>
        /// TaxonomyField and UserGroupField have the same values in both type classes.
        /// </summary>
        public const string TaxonomyField = "TaxonomyField";
        public const string UserGroupField = "UserGroupField";
    }

    /// <summary>
    /// These are property-style names for the same concepts. MultiChoice exists only here, and
    /// Attachment has no counterpart here.
    /// </summary>
    public static class ServiceObjectTypeProperty
    {
        public const string K2Application = "K2Application";

        /// <summary>
        /// The value is plural, unlike ServiceObjectType.Event, which is EventMngt.
        /// </summary>
        public const string Event = "Events";

        public const string Group = "Group";

        public const string Library = "Library";

        public const string List = "List";

        public const string ListTemplate = "ListTemplate";

        public const string RecycleBin = "RecycleBin";

        public const string Role = "Role";

        public const string Site = "Site";

        public const string SiteCollection = "SiteCollection";

        public const string SiteTemplate = "SiteTemplate";

        public const string User = "User";

        public const string Taxonomy = "Taxonomy";
        public const string Document = "Document";
        public const string DocumentSet = "DocumentSet";
        public const string ListItem = "ListItem";
        public const string Lookup = "Lookup";
        public const string Choice = "Choice";
        public const string MultiChoice = "MultiChoice";
        public const string TaxonomyField = "TaxonomyField";
        public const string UserGroupField = "UserGroupField";
    }

    /// <summary>
    /// These are the keys of service properties. Most are PascalCase, but the lookup, association,
    /// taxonomy and typeasstring keys are lowercase and must be used in exactly that case.
    /// </summary>
    public static class ServiceProperty
    {
        public const string Type = "Type";

        public const string ListId = "ListId";

        public const string ListTitle = "ListTitle";

        public const string ListName = "ListName";

        public const string ListHash = "ListHash";

        public const string ContentTypeId = "ContentTypeId";

        public const string DefaultContentTypeId = "DefaultContentTypeId";

        public const string ContentTypesEnabled = "ContentTypesEnabled";

        public const string ReadOnlyContentTypes = "ReadOnlyContentTypes";

        public const string BaseType = "BaseType";

        public const string BaseTemplate = "BaseTemplate";

        public const string AttachmentsEnabled = "AttachmentsEnabled";

        public const string AssociationType = "AssociationType";

        public const string Relationships = "Relationships";

        public const string RelativeSiteUrl = "RelativeSiteUrl";

        public const string ImageUrl = "ImageUrl";

        public const string ContentTypeName = "ContentTypeName";

        /// <summary>
        /// The stored key is IncludeForSmartWizardBreadCrumbControl, which is longer than the
        /// constant's name, so search for the value and not the name.
        /// </summary>
        public const string IncludeForBreadcrumbControl = "IncludeForSmartWizardBreadCrumbControl";

        public const string UserSelectionMode = "UserSelectionMode";

        public const string UserSelectionScope = "UserSelectionScope";

        public const string AllowMultiples = "AllowMultiples";

        public const string OnQuickLaunch = "OnQuickLaunch";

        public const string InternalUse = "InternalUse";

        public const string LookupParentField = "lookupparentfield";

        public const string AssociationPropName = "associationpropname";

        public const string LookupList = "lookuplist";

        public const string LookupField = "lookupfield";

        public const string TermSetId = "termsetid";

        public const string TermStoreId = "termstoreid";

        public const string SspId = "SspId";

        /// <summary>
        /// This key is spelled typeasstring. The TypeAsString class below holds the type names
        /// themselves, not this key.
        /// </summary>
        public const string TypeAsString = "typeasstring";

        public const string NumberOfLines = "NumberOfLines";

        public const string RelationShipType = "RelationShipType";

        public const string IncludeInItemReference = "IncludeInItemReference";
    }

    /// <summary>
    /// These are field type names. Some values differ in form from their constant names: Taxonomy
    /// is TaxonomyFieldType, Url is URL in capitals, and LinkFileName is LinkFilename.
    /// </summary>
    public static class TypeAsString
    {
        public const string Choice = "Choice";

        public const string MultiChoice = "MultiChoice";

        public const string OutcomeChoice = "OutcomeChoice";

        public const string ContentTypeId = "ContentTypeId";

        public const string Lookup = "Lookup";

        /// <summary>
        /// Each multi variant is a separate string, so a check against Lookup, User or Taxonomy
        /// does not match the Multi form.
        /// </summary>
        public const string LookupMulti = "LookupMulti";

        public const string User = "User";

        public const string UserMulti = "UserMulti";

        public const string Taxonomy = "TaxonomyFieldType";

        public const string TaxonomyMulti = "TaxonomyFieldTypeMulti";

        public const string File = "File";

        public const string Document = "Document";

        public const string Text = "Text";

        public const string BusinessData = "BusinessData";

        public const string Calculated = "Calculated";

        public const string Currency = "Currency";

        public const string Number = "Number";

        public const string Note = "Note";

        public const string DateTime = "DateTime";

        public const string Url = "URL";

        public const string LinkFileName = "LinkFilename";

        public const string Link = "Link";

        public const string Folder = "Folder";

        public const string Computed = "Computed";
    }
}
