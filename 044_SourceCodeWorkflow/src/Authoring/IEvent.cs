using SourceCode.Framework;

namespace SourceCode.Workflow.Authoring
{
  /// <summary>
  /// The IEvent defines the basic event interface.
  /// </summary>
  public interface IEvent : IK2Object, INamedObject, ISupportName, ISupportDisplayName,
    IWizardConfigurable, IExecutableItemContainer
  {
    /// <summary>
    ///  Gets parent activity.
    /// </summary>
    Activity Activity
    {
      // Get-only. An event cannot be moved to another activity through this interface.
      get;
    }

    /// <summary>
    ///  Gets or sets the exception rule.
    /// </summary>
    ExceptionRule Exception
    {
      get;
      set;
    }

    /// <summary>
    ///  Gets or sets the expected duration.
    /// </summary>
    int ExpectedDuration
    {
      get;
      set;
    }

    /// <summary>
    ///  Gets or sets the event item.
    /// </summary>
    EventItem EventItem
    {
      // Settable, unlike Type, so the event item can be replaced while Type stays as it is.
      get;
      set;
    }

    /// <summary>
    ///  Gets or sets the priority.
    /// </summary>
    int Priority
    {
      get;
      set;
    }

    /// <summary>
    ///  Gets the project.
    /// </summary>
    IProject Project
    {
      get;
    }

    /// <summary>
    ///  Gets or sets a value indicating whether ignore authentication.
    /// </summary>
    bool IgnoreAuthentication
    {
      get;
      set;
    }

    /// <summary>
    ///  Gets or sets a value indicating whether transaction.
    /// </summary>
    bool Transaction
    {
      get;
      set;
    }

    /// <summary>
    ///  Gets the type.
    /// </summary>
    EventTypes Type
    {
      // Get-only. The EventTypes value cannot be changed through this interface.
      get; }

    /// <summary>
    /// Gets related K2 image for an object instance
    /// </summary>
    K2Image Image
    {
      get;
    }

    /// <summary>
    ///  Gets or sets the succeeding rule.
    /// </summary>
    EventSucceedingRule SucceedingRule
    {
      // Uses EventSucceedingRule, not the SucceedingRule type that activities use, so the two rule
      // kinds are not interchangeable.
      get;
      set;
    }
  }
}
