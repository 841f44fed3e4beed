/*
 * Collects string keys under which service-defined and calculated-field settings are stored and
 * read, so writers and readers share one spelling.
 */
namespace SourceCode.SmartObjects.Services.SharePoint15.Common.Constants {

    public static class K2Fields {

        /// <summary>
        /// These are static fields, not const or readonly, so an assignment at runtime would change
        /// the key for every later reader in the process.
        /// </summary>
        public static string ServiceDefinedField = "ServiceDefined";
        public static string SourceField = "SourceField";
        public static string CalculatedFieldLocaleId = "CalculatedFieldLocaleId";
        public static string CalculatedFieldIsPercentage = "CalculatedFieldIsPercentage";
        public static string CalculatedFieldDecimalPlaces = "CalculatedFieldDecimalPlaces";
        public static string CalculatedFieldDisplayFormat = "CalculatedFieldDisplayFormat";
        public static string DecimalPlaces = "DecimalPlaces";
        public static string LookupParentField = "LookupParentField";
        public static string ContentTypeReadOnly = "ContentTypeReadOnly";
        public static string IsPercentage = "IsPercentage";
        public static string UseInternalFieldNames = "UseInternalFieldNames";
        public static string OriginalTypeAsString = "OriginalTypeAsString";
    }
}
