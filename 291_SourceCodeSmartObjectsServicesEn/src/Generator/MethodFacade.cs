namespace SourceCode.SmartObjects.Services.Endpoints.Rest.Generator
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using SourceCode.SmartObjects.Services.ServiceSDK.Types;

    /// <summary>
    /// One operation of the descriptor as a proxy method: its request, its parameters, its
    /// responses and the SmartObject it belongs to.
    /// </summary>
    public class MethodFacade
    {
        readonly Func<string, bool> _isKnownEntityType;
        readonly List<ParameterFacade> _parameters = new List<ParameterFacade>();

        public MethodFacade(Func<string, bool> isKnownEntityType)
        {
            _isKnownEntityType = isKnownEntityType ?? throw new ArgumentNullException(nameof(isKnownEntityType));
        }

        public string Name { get; set; }

        public string HttpVerb { get; set; }

        public string ContentType { get; set; }

        public string Produces { get; set; }

        public MethodType MethodType { get; set; }

        /// <summary>
        /// The entity the method is attached to, or null when none could be found.
        /// </summary>
        public string SmartObject { get; set; }

        /// <summary>
        /// The C# type the method returns; void until a success response gives one.
        /// </summary>
        public string ReturnType { get; set; } = "void";

        /// <summary>
        /// The type the success response is read as; empty for none or for a file.
        /// </summary>
        public string ExecuteType { get; set; } = string.Empty;

        public string OriginalType { get; set; }

        public bool TreatBinaryAsFile { get; set; }

        public ParameterFacade BodyParameter { get; set; }

        /// <summary>
        /// The declared responses by status code; 0 is the default response.
        /// </summary>
        public IDictionary<int, ResponseFacade> Responses { get; } = new Dictionary<int, ResponseFacade>();

        public IEnumerable<ParameterFacade> Parameters => _parameters;

        public void SetParameters(IEnumerable<ParameterFacade> parameters)
        {
            _parameters.Clear();
            _parameters.AddRange(parameters);
        }

        /// <summary>
        /// A method is generated only when every entity type it names is generated too: system
        /// types and files always are.
        /// </summary>
        public bool HasKnownTypes =>
            new[] { ReturnType, ExecuteType, BodyParameter?.VariableType }
                .Concat(_parameters.Select(p => p.VariableType))
                .All(IsKnownType);

        bool IsKnownType(string typeName)
        {
            if (string.IsNullOrWhiteSpace(typeName) || typeName == "void" || typeName == nameof(RequestFile))
            {
                return true;
            }

            var name = typeName.Trim();
            if (name.StartsWith("List<", StringComparison.Ordinal))
            {
                name = name.Substring(5).TrimEnd('>');
            }

            name = TypeNameGenerator.TrimArrayBrackets(name).TrimEnd('?');
            return Type.GetType("System." + name) != null || _isKnownEntityType(name);
        }
    }
}
