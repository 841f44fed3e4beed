/*
 * Copies a client-library plugin type into a local object and parses its type identifier as a
 * Guid.
 */
namespace SourceCode.SmartObjects.Services.K2Management.Environment
{
    public class EnvironmentPluginType
    {
        public System.Guid TypeID { get; set; }
        public string FriendlyName { get; set; }
        public string Assembly { get; set; }
        public string Description { get; set; }
        public string TypeName { get; set; }

        internal static EnvironmentPluginType Convert(SourceCode.EnvironmentSettings.Client.EnvironmentPluginType value)
        {
            // A null plugin type maps to null instead of throwing, so callers must handle a null
            // result.
            if (value == null)
                return null;

            return new EnvironmentPluginType
            {
                TypeID = System.Guid.Parse(value.PluginTypeId),
                FriendlyName = value.FriendlyName,
                Assembly = value.PluginAssembly,
                Description = value.PluginDescription,
                TypeName = value.TypeName
            };
        }
    }
}
