// Stand-in (see the project file): the schema of one property of an object schema.
namespace NJsonSchema
{
    public class JsonProperty : JsonSchema4
    {
    }
}
