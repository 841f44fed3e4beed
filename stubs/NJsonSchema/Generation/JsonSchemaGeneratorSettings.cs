// Stand-in (see the project file): how schemas are generated.
namespace NJsonSchema.Generation
{
    public class JsonSchemaGeneratorSettings
    {
        public bool GenerateKnownTypes { get; set; }
    }
}
