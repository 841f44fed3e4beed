namespace SourceCode.SmartObjects.Services.Endpoints.Rest.Generator
{
    using RestSharp;
    using SourceCode.SmartObjects.Services.Endpoints.Rest.Generator.Descriptors;

    /// <summary>
    /// A parameter of a proxy method and where the request carries it.
    /// </summary>
    public class ParameterFacade
    {
        public string Name { get; set; }

        public string VariableType { get; set; }

        public bool IsRequired { get; set; }

        public ParameterType ParameterType { get; set; }

        public bool IsArray { get; set; }

        public CollectionFormat ArrayFormat { get; set; }
    }
}
