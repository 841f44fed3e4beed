namespace SourceCode.Client.Workflow;

/// <summary>Implementation of the IAction interface. This class represents an actionable response to be executed against a task.
/// </summary>
public class Action : IAction
{
    /// <summary>
    /// Initializes a new instance of the <see cref="Action" /> class.
    /// </summary>
    public Action()
    {
    }

    /// <summary>
    /// Gets name of the action.
    /// </summary>
    public string Name { get; set; }

    /// <summary>
    /// Gets indication if the action is able to be batched.
    /// </summary>
    public bool Batchable { get; set; }
}
