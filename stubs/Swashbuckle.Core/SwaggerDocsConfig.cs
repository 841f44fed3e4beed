// Stand-in (see the project file): the generator's configuration namespace, which the workflow
// API's Versioning file imports; no part configures the generator, so it holds no members.
namespace Swashbuckle.Application
{
    public class SwaggerDocsConfig
    {
    }
}
