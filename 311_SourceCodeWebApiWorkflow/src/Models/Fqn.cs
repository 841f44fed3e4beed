/*
 * Holds one fully qualified name, used as redirect and share targets.
 */
using Newtonsoft.Json;

namespace SourceCode.Web.Api.Workflow.Models
{
    public class Fqn : IFqn
    {
        public string FQN { get; set; }
    }
}
