namespace SourceCode.SmartObjects.Services.Endpoints.Rest.Generator
{
    using System.Collections.Generic;

    /// <summary>
    /// One entity class of the proxy assembly: its name, display name and properties.
    /// </summary>
    public abstract class EntityFacade
    {
        public string ClassName { get; protected set; }

        public string DisplayName { get; protected set; }

        public List<EntityProperty> Properties { get; protected set; } = new List<EntityProperty>();

        /// <summary>
        /// Whether the type name is one of the entities of the descriptor.
        /// </summary>
        public abstract bool IsKnownEntityType(string name);
    }
}
