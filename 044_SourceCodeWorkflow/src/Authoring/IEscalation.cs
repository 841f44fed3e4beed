using SourceCode.Framework;

namespace SourceCode.Workflow.Authoring
{
  /// <summary>
  /// The IEscalation defines the interface for escalations.
  /// </summary>
  public interface IEscalation : IK2Object, INamedObject, ISupportName, ISupportDisplayName,
    IWizardConfigurable, IExecutableItemContainer
  {
    /// <summary>
    ///  Gets or sets the action for the escalation.
    /// </summary>
    EscalationAction Action
    {
      get;
      set;
    }

    /// <summary>
    ///  Gets the parent.
    /// </summary>
    IK2Object Parent
    {
      // Typed as IK2Object rather than Activity, so callers must not assume the parent is an
      // activity.
      get;
    }

    /// <summary>
    ///  Gets the project.
    /// </summary>
    IProject Project
    {
      get;
    }

    /// <summary>
    ///  Gets or sets the rule for the escalation.
    /// </summary>
    EscalationRule Rule
    {
      // Action and Rule are set independently, and neither setter here depends on the other.
      get;
      set;
    }

  }
}
