/*
 * Contract for any model that exposes a readable and writable FQN string.
 */
namespace SourceCode.Web.Api.Workflow.Models {

    public interface IFqn {

        string FQN { get; set; }

    }

}
