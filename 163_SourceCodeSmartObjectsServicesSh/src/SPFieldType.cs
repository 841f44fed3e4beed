/*
 * String constants for field type names, each equal to its member name, so a field's type string
 * can be compared or switched on directly. Being const, the values are compiled into the code that
 * uses them.
 */
namespace SourceCode.SmartObjects.Services.SharePoint.Content
{
    /// <summary>
    /// The SharePoint field types (a field's TypeAsString) the broker describes in their own way.
    /// </summary>
    public static class SPFieldType
    {
        public const string Attachments = "Attachments";
        public const string BusinessData = "BusinessData";
        public const string Computed = "Computed";
        public const string Currency = "Currency";
        public const string File = "File";
        /// <summary>
        /// Each Multi variant is a separate string, so a test against Lookup does not match
        /// LookupMulti.
        /// </summary>
        public const string Lookup = "Lookup";
        public const string LookupMulti = "LookupMulti";
        public const string Number = "Number";
        public const string TaxonomyFieldType = "TaxonomyFieldType";
        public const string TaxonomyFieldTypeMulti = "TaxonomyFieldTypeMulti";
        public const string Text = "Text";
        public const string User = "User";
        public const string UserMulti = "UserMulti";
    }
}
