using Swashbuckle.Swagger;

// Stand-in (see the project file): what SingleApiVersion and BasicAuth hand back to go on
// describing the API and its authentication.
namespace Swashbuckle.Application
{
    public class InfoBuilder
    {
        private readonly Info _info;

        internal InfoBuilder(Info info)
        {
            _info = info;
        }

        public InfoBuilder Description(string description)
        {
            _info.description = description;
            return this;
        }
    }

    public class BasicAuthSchemeBuilder
    {
        private readonly SecurityScheme _scheme;

        internal BasicAuthSchemeBuilder(SecurityScheme scheme)
        {
            _scheme = scheme;
        }

        public BasicAuthSchemeBuilder Description(string description)
        {
            _scheme.description = description;
            return this;
        }
    }
}
