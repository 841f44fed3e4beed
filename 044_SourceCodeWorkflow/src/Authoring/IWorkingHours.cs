using SourceCode.Framework;

namespace SourceCode.Workflow.Authoring
{
  public interface IWorkingHours
  {
    /// <summary>
    /// Gets the ExceptionDays.
    /// </summary>
    ExceptionDayCollection ExceptionDays
    {
      // Get-only. Exception days change through the returned collection.
      get;
    }

    /// <summary>
    /// Gets the Friday WeekDay.
    /// </summary>
    WeekDay Friday
    {
      get;
    }

    /// <summary>
    /// Gets the Monday WeekDay.
    /// </summary>
    WeekDay Monday
    {
      // Every weekday is a get-only WeekDay object, so day settings are edited in place and never
      // reassigned.
      get;
    }

    /// <summary>
    /// Gets the parent.
    /// </summary>
    PersistableContainerObject Parent
    {
      // Get-only. The owner whose settings may apply cannot be changed through this interface.
      get;
    }

    /// <summary>
    /// Gets the Saturday WeekDay.
    /// </summary>
    WeekDay Saturday
    {
      get;
    }

    /// <summary>
    /// Gets the Sunday WeekDay.
    /// </summary>
    WeekDay Sunday
    {
      get;
    }

    /// <summary>
    /// Gets or sets a value indicating whether [support day light savings].
    /// </summary>
    /// <value>
    /// 	<c>true</c> if [support day light savings]; otherwise, <c>false</c>.
    /// </value> 
    bool SupportDayLightSavings
    {
      get;
      set;
    }

    /// <summary>
    /// Gets the Thursday WeekDay.
    /// </summary>
    WeekDay Thursday
    {
      get;
    }

    /// <summary>
    /// Gets or sets the time zone.
    /// </summary>
    short TimeZone
    {
      // Stored as a short, and no unit or range is declared in this contract.
      get;
      set;
    }

    /// <summary>
    /// Gets the Tuesday WeekDay.
    /// </summary>
    WeekDay Tuesday
    {
      get;
    }

    /// <summary>
    /// Gets or sets a value indicating whether [use parent settings].
    /// </summary>
    /// <value>
    /// 	<c>true</c> if [use parent settings]; otherwise, <c>false</c>.
    /// </value> 
    bool UseParentSettings
    {
      // Settable independently of the per-day values, which stay reachable whatever this flag
      // holds.
      get;
      set;
    }

    /// <summary>
    /// Gets the Wednessday WeekDay.
    /// </summary>
    WeekDay Wednesday
    {
      get;
    }
  }
}
