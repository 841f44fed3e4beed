/*
 * Copies a client-library environment template into a local object, parsing its identifier as a
 * Guid and carrying over its default and read-only flags.
 */
namespace SourceCode.SmartObjects.Services.K2Management.Environment
{
    public class EnvironmentTemplate
    {
        public System.Guid ID { get; set; }
        public bool IsDefault { get; set; }
        public bool IsReadOnly { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }

        /// <summary>
        /// There is no null check here, so a null template throws when its fields are read.
        /// </summary>
        internal static EnvironmentTemplate Convert(SourceCode.EnvironmentSettings.Client.EnvironmentTemplate value)
        {
            return new EnvironmentTemplate
            {
                ID = System.Guid.Parse(value.TemplateId),
                IsDefault = value.IsDefaultTemplate,
                IsReadOnly = value.ReadOnly,
                Name = value.TemplateName,
                Description = value.TemplateDescription
            };
        }
    }
}
