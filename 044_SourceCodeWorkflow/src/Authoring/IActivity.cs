using SourceCode.Framework;

namespace SourceCode.Workflow.Authoring
{
  /// <summary>
  /// IActivity defines the basic activity interface.
  /// </summary>
  internal interface IActivity : IK2Object, INamedObject, ISupportName, ISupportDisplayName,
    IWizardConfigurable, IExecutableItemContainer, IOutcomeContainer
  {
    /// <summary>
    /// Gets the <see cref="ActivityLineCollection" /> that contains all incoming lines for the activity.
    /// </summary>
    ActivityLineCollection FinishLines
    {
      // Get-only. Lines are added or removed through the returned collection, which cannot be
      // replaced through this interface.
      get;
    }

    /// <summary>
    /// Gets the parent <see cref="Process" />.
    /// </summary>
    Process Process
    {
      // Get-only. The parent process cannot be reassigned through this interface.
      get;
    }

    /// <summary>
    /// Gets the <see cref="IProject" />.
    /// </summary>
    IProject Project
    {
      get;
    }

    /// <summary>
    /// Gets the <see cref="ActivityLineCollection"/> that contains all outgoing lines for the activity.
    /// </summary>
    ActivityLineCollection StartLines
    {
      // Get-only, like FinishLines. The two collections are separate objects.
      get;
    }

    /// <summary>
    /// Gets the <see cref="DataFieldCollection" />.
    /// </summary>
    DataFieldCollection DataFields
    {
      get;
    }

    /// <summary>
    /// Gets or sets the <see cref="DestinationRule" />.
    /// </summary>
    DestinationRule DestinationRule
    {
      // The rule properties on this interface all have setters, so a whole rule object can be
      // swapped, unlike the get-only collections.
      get;
      set;
    }

    /// <summary>
    /// Gets the <see cref="EscalationCollection" />.
    /// </summary>
    EscalationCollection Escalations
    {
      get;
    }

    /// <summary>
    /// Gets the <see cref="EventCollection" />.
    /// </summary>
    EventCollection Events
    {
      get;
    }

    /// <summary>
    /// Gets or sets the <see cref="ExceptionRule" />.
    /// </summary>
    ExceptionRule Exception
    {
      get;
      set;
    }

    /// <summary>
    /// Gets or sets the expected duration of the activity.
    /// </summary>
    int ExpectedDuration
    {
      // No unit or range is declared for this value at this level.
      get;
      set;
    }

    /// <summary>
    /// Gets or sets the <see cref="PrecedingRule" />.
    /// </summary>
    PrecedingRule PrecedingRule
    {
      get;
      set;
    }

    /// <summary>
    /// Gets or sets the <see cref="ActivityFinishRule" />.
    /// </summary>
    ActivityFinishRule FinishRule
    {
      get;
      set;
    }

    /// <summary>
    /// Gets or sets the priority.
    /// </summary>
    int Priority
    {
      // No range is declared for Priority in this contract.
      get;
      set;
    }

    /// <summary>
    /// Gets or sets the number of slots.
    /// </summary>
    int Slots
    {
      get;
      set;
    }

    /// <summary>
    /// Gets or sets the <see cref="StartRule" />.
    /// </summary>
    StartRule StartRule
    {
      get;
      set;
    }

    /// <summary>
    /// Gets or sets the <see cref="SucceedingRule" />.
    /// </summary>
    SucceedingRule SucceedingRule
    {
      get;
      set;
    }

    /// <summary>
    /// Gets or sets a value indicating whether transaction.
    /// </summary>
    bool Transaction
    {
      get;
      set;
    }

    /// <summary>
    ///  Gets the <see cref="WorkingHours" />.
    /// </summary>
    WorkingHours WorkingHours
    {
      // Get-only. Working hours are changed on the returned object, not by assigning a new one.
      get;
    }

    /// <summary>
    ///  Gets the <see cref="XmlFieldCollection" />.
    /// </summary>
    XmlFieldCollection XmlFields
    {
      // Get-only. XML fields change through the collection rather than by replacing it.
      get;
    }

    /// <summary>
    /// Gets related K2 image for an object instance
    /// </summary>
    K2Image Image
    {
      get;
    }
  }
}
