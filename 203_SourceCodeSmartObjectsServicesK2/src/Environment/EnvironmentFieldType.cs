/*
 * Copies a client-library field type into a local object and turns its type and plugin identifiers
 * from strings into Guids.
 */
namespace SourceCode.SmartObjects.Services.K2Management.Environment
{
    public class EnvironmentFieldType
    {
        public System.Guid TypeID { get; set; }
        public bool AddedByDefault { get; set; }
        public string Assembly { get; set; }
        public string Name { get; set; }
        public string Type { get; set; }
        public string TypeDescription { get; set; }
        public System.Guid PluginTypeID { get; set; }


        /// <summary>
        /// FieldTypeId and PluginTypeId must both hold valid Guid text. Guid.Parse throws
        /// otherwise, so a single unparseable plugin id stops the conversion.
        /// </summary>
        internal static EnvironmentFieldType Convert(SourceCode.EnvironmentSettings.Client.EnvironmentFieldType value)
        {
            return new EnvironmentFieldType
            {
                TypeID = System.Guid.Parse(value.FieldTypeId),
                AddedByDefault = value.AddedByDefault,
                Assembly = value.FieldAssembly,
                Name = value.FieldName,
                Type = value.FieldType,
                TypeDescription = value.FieldTypeDescription,
                PluginTypeID = System.Guid.Parse(value.PluginTypeId)
            };
        }
    }
}
