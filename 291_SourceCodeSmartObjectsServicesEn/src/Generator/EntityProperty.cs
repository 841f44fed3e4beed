namespace SourceCode.SmartObjects.Services.Endpoints.Rest.Generator
{
    /// <summary>
    /// A property of an entity class: its C# name and type, and its name in the JSON.
    /// </summary>
    public class EntityProperty
    {
        public string Name { get; set; }

        public string JsonName { get; set; }

        public string TypeName { get; set; }

        public bool IsRequired { get; set; }

        public bool IsValueType { get; set; }

        public bool IsNullableValueType { get; set; }
    }
}
