/*
 * Simple request bodies that carry a fully qualified name or optional sleep settings.
 */
namespace SourceCode.Web.Api.Workflow.Models
{
  public class Fqn : IFqn
  {
    public string FQN { get; set; }
  }

  public class SleepTask : ISleepTask
  {
    public int? SleepFor { get; set; }

    public System.DateTime? SleepUntil { get; set; }
  }
}
