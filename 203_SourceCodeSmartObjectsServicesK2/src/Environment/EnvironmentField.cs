/*
 * Maps a client-library environment field onto a flat object and parses its string identifiers
 * into Guids. One overload also records the name of the field's type, which the other overload
 * leaves null.
 */
namespace SourceCode.SmartObjects.Services.K2Management.Environment
{
    public class EnvironmentField
    {
        public System.Guid ID { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public bool IsDefault { get; set; }
        public string Value { get; set; }
        public System.Guid FieldTypeID { get; set; }
        public string FieldTypeName { get; set; }

        /// <summary>
        /// Guid.Parse throws on a null or malformed FieldId or FieldTypeId, so one bad identifier
        /// fails the whole conversion.
        /// </summary>
        internal static EnvironmentField Convert(SourceCode.EnvironmentSettings.Client.EnvironmentField value)
        {
            return new EnvironmentField
            {
                ID = System.Guid.Parse(value.FieldId),
                Name = value.FieldName,
                Description = value.FieldDescription,
                IsDefault = value.IsDefaultField,
                Value = value.Value,
                FieldTypeID = System.Guid.Parse(value.FieldTypeId)
            };
        }

        /// <summary>
        /// FieldType must not be null, because its FieldName is read directly to fill
        /// FieldTypeName.
        /// </summary>
        internal static EnvironmentField Convert(SourceCode.EnvironmentSettings.Client.EnvironmentField value, SourceCode.EnvironmentSettings.Client.EnvironmentFieldType FieldType)
        {
            return new EnvironmentField
            {
                ID = System.Guid.Parse(value.FieldId),
                Name = value.FieldName,
                Description = value.FieldDescription,
                IsDefault = value.IsDefaultField,
                Value = value.Value,
                FieldTypeID = System.Guid.Parse(value.FieldTypeId),
                FieldTypeName = FieldType.FieldName
            };
        }
    }
}
