using SourceCode.Framework;

namespace SourceCode.Workflow.Authoring
{
  /// <summary>
  /// The ILine interface defines a basic line.
  /// </summary>
  public interface ILine : IK2Object, INamedObject, ISupportName, ISupportDisplayName,
    IWizardConfigurable, IExecutableItemContainer
  {
    /// <summary>
    ///  Gets or sets the exception rule.
    /// </summary>
    ExceptionRule Exception
    {
      // Like the activity and event exception rules, this one can be replaced as a whole object.
      get;
      set;
    }

    /// <summary>
    ///  Gets or sets the <see cref="LineRule" />.
    /// </summary>
    LineRule LineRule
    {
      get;
      set;
    }

    /// <summary>
    ///  Gets or sets the finish activity.
    /// </summary>
    Activity FinishActivity
    {
      // Both ends of a line have setters, so a line can be reattached to other activities.
      get;
      set;
    }

    /// <summary>
    ///  Gets the parent process.
    /// </summary>
    Process Process
    {
      // Get-only. A line's process cannot be changed, even though its ends can.
      get;
    }

    /// <summary>
    ///  Gets or sets the start activity.
    /// </summary>
    Activity StartActivity
    {
      get;
      set;
    }

  }
}
