namespace SourceCode.SmartObjects.Services.Endpoints.Rest.Generator
{
    /// <summary>
    /// A response an operation declares: its description and the type of its body.
    /// </summary>
    public class ResponseFacade
    {
        public string Description { get; set; }

        public string DataType { get; set; }
    }
}
