using SourceCode.Workflow.Design.WorkingHours;

namespace SourceCode.Workflow.Design.Escalations
{
    /// <summary>
    /// An <see cref="IEscalationWorkingHoursZone"/> adds the
    /// ability to specify <see cref="UseZones"/> and <see cref="UseNoZones"/>
    /// separately, as opposed to the single <see cref="IWorkingHoursZone.UseZoneMode"/> property.
    /// It also adds the ability to specify <see cref="DefaultZoneMode"/>,
    /// which specifies the default behaviour when <see cref="UseZones"/> is <see langword="true"/>.
    /// </summary>
    public interface IEscalationWorkingHoursZone : IWorkingHoursZone
    {
        /// <summary>
        /// Gets or sets a value indicating which time zone information to use by default when <see cref="UseZones"/> is <see langword="true"/>.
        /// </summary>
        EscalationWorkingHoursZoneDefaultModes DefaultZoneMode { get; set; }

        /// <summary>
        /// Determines whether to use working hours zones when performing working hours calculation.
        /// </summary>
        bool UseZones { get; set; }

        /// <summary>
        /// Determines whether to not use working hours zones when performing working hours calculation.
        /// </summary>
        bool UseNoZones { get; set; }
    }
}
