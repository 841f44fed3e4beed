/*
 * Handler offering only the base operations, with a cache key shared by all users.
 */
using System.Web;

namespace SourceCode.Forms.Runtime
{
    public class SharedResources : BaseResourcesHandler
    {

    }
}
