/*
 * Holds a path and whether it has actions.
 */
using NJsonSchema;

namespace SourceCode.SmartObjects.Services.Endpoints.Rest
{
    public class EndpointFacade
    {
        public string Path { get; set; }

        public bool HasActions { get; set; }
    }    
}
