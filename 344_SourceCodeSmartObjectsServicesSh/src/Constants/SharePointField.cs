namespace SourceCode.SmartObjects.Services.SharePoint15.Common.Constants {

    /// <summary>
    /// Names of SharePoint field properties and of built-in field internal names. The strings must
    /// match the server's names exactly, so changing one breaks the mapping. Some constant names
    /// differ from their values: MultiLineAppendOnly maps to "AppendOnly", Modifield maps to
    /// "Modified", and SourceId maps to "SourceID". Any renaming must keep the values as they are.
    /// </summary>
    public static class SharePointField {
        #region Text

        // Used when type is TEXT. 'True' otherwise 'False'.
        public static string AllowMultipleValues = "AllowMultipleValues";

        #endregion Text

        #region Currency

        // Used when the type is CURRENCY
        public static string CurrencyLocaleId = "CurrencyLocaleId";

        #endregion Currency

        public static string ContentType = "ContentType";
        public static string ContentTypeId = "ContentTypeId";
        public static string CanBeDeleted = "CanBeDeleted";
        public static string InternalName = "InternalName";
        public static string StaticName = "StaticName";
        public static string Description = "Description";
        public static string DefaultValue = "DefaultValue";
        public static string DisplayFormat = "DisplayFormat";
        public static string EditFormat = "EditFormat";
        public static string Hidden = "Hidden";
        public static string FieldTypeKind = "FieldTypeKind";
        public static string Filterable = "Filterable";
        public static string FromBaseType = "FromBaseType";
        public static string Group = "Group";
        public static string Id = "Id";
        public static string IsRelationship = "IsRelationship";
        public static string JSLink = "JSLink";
        public static string EntityPropertyName = "EntityPropertyName";
        public static string LookupField = "LookupField";
        public static string LookupList = "LookupList";

        // Friendly display format for use by DateAndTime
        public static string FriendlyDisplayFormat = "FriendlyDisplayFormat";

        public static string MaxLength = "MaxLength";
        public static string EnforceUniqueValues = "EnforceUniqueValues";

        // Specifies if the type is Choice and allows entry of none of the predefined set on the server.
        public static string FillInChoice = "FillInChoice";

        // Only used for types Number & Currency.
        public static string MaximumValue = "MaximumValue";

        // Only used for types Number & Currency.
        public static string MinimumValue = "MinimumValue";

        // Used when the type is MULTILINE.
        // True if said field is an Announcements list 'Body' field, otherwise 'False'. 
        public static string MultiLineAppendOnly = "AppendOnly";

        // Used when the type is MULTILINE.
        // Number of lines in the text area.
        public static string MultiLineNumberOfLines = "NumberOfLines";

        // Used when the type is MULTILINE.
        // True if formatted text, otherwise 'False'.
        public static string MultiLineRichText = "RichText";

        // True if field is required, otherwise 'False'.
        public static string Required = "Required";

        public static string ReadOnlyField = "ReadOnlyField";
        public static string SchemaXml = "SchemaXml";
        public static string Sealed = "Sealed";
        public static string Sortable = "Sortable";
        public static string Title = "Title";

        // Term Store ID.
        public static string TermStoreId = "TermStoreId";

        // Term set ID.
        public static string TermSetId = "TermSetId";

        // Fully qualified value of Managed Metadata Managed property.
        // Is only for managed property picker.
        public static string SspId = "SspId";

        public static string TypeAsString = "TypeAsString";
        public static string TypeDisplayName = "TypeDisplayName";
        public static string TypeShortDescription = "TypeShortDescription";

        // Used to validate list item field values.
        public static string ValidationFormula = "ValidationFormula";

        // User-friendly message to display when a validation check fails for the validation formula.
        public static string ValidationMessage = "ValidationMessage";

        // Only set by SharePoint Online
        public static string FileLeafRef = "FileLeafRef";

        // when a document is created
        public static string Created = "Created";

        //To map the document created by property
        public static string Author = "Author";

        // To map the document last modified property
        public static string Editor = "Editor";

        // When a document is copied
        public static string CopySource = "_CopySource";

        // When a document is modified
        public static string Modifield = "Modified";

        // When a document is checked-out
        public static string CheckoutUser = "CheckoutUser";

        // When a document's version is upgraded
        public static string UiVersionString = "_UIVersionString";

        // When a document is renamed
        public static string LinkFilename = "LinkFilename";
        public static string Choices = "Choices";
        public static string SourceId = "SourceID";
        public static string EntityNamespace = "EntityNamespace";
        public static string EntityName = "EntityName";
        public static string BdcField = "BdcField";
        public static string RelatedField = "RelatedField";
        public static string RelatedFieldWssStaticName = "RelatedFieldWssStaticName";
        public static string ResultType = "ResultType";
        public static string UserSelectionMode = "UserSelectionMode";
        public static string UserSelectionScope = "UserSelectionScope";
    }
}
