namespace SourceCode.SmartObjects.Services.SharePoint.Providers.SPConfig
{
    /// <summary>
    /// Describes how a custom field type is read and written
    /// </summary>
    public class CustomField
    {
        /// <summary>
        /// The type that this custom field performs logic on
        /// </summary>
        public string TypeName { get; set; } = default!;

        /// <summary>
        /// The display name of the type that this custom field performs logic on
        /// </summary>
        public string TypeDisplayName { get; set; } = default!;

        /// <summary>
        /// The get logic for this custom field to parse a retrieved object
        /// </summary>
        public string? GetValueFunction { get; set; }

        /// <summary>
        /// Denotes whether the get logic is a method
        /// </summary>
        public bool GetValueFunctionIsMethod { get; set; }

        /// <summary>
        /// The set logic for this custom field to update or map to a saved object
        /// </summary>
        public string? SetValueFunction { get; set; }

        /// <summary>
        /// Denotes whether the set logic is a method
        /// </summary>
        public bool SetValueFunctionIsMethod { get; set; }

        /// <summary>
        /// Additional validation required on the set logic to check for valid values
        /// </summary>
        public string? SetValueValidationMethod { get; set; }
    }
}
