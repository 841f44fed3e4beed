/*
 * JSON shape of a connector definition. As a struct, its missing fields deserialize to defaults,
 * such as Guid.Empty for Id.
 */
namespace SourceCode.SmartObjects.Runtime.Connector.Models
{
    using System;

    [System.Serializable]
    struct ConnectorItem
    {
        public string Version { get; set; }
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string Subtype { get; set; }
        public Resources Resources { get; set; }
    }
}
