namespace SourceCode.Framework.Deployment
{
    /// <summary>
    /// The names of events supported by <see cref="IDeploymentContainer.Deploy()"/>.
    /// </summary>
    public enum EventNames
    {
        /// <summary>
        /// Represents the <see cref="Constants.Events.AnyEventRaised"/> event.
        /// </summary>
        AnyEventRaised,
        /// <summary>
        /// Represents the <see cref="Constants.Events.BuildFinished"/> event.
        /// </summary>
        BuildFinished,
        /// <summary>
        /// Represents the <see cref="Constants.Events.BuildStarted"/> event.
        /// </summary>
        BuildStarted,
        /// <summary>
        /// Represents the <see cref="Constants.Events.CustomEventRaised"/> event.
        /// </summary>
        CustomEventRaised,
        /// <summary>
        /// Represents the <see cref="Constants.Events.ErrorRaised"/> event.
        /// </summary>
        ErrorRaised,
        /// <summary>
        /// Represents the <see cref="Constants.Events.MessageRaised"/> event.
        /// </summary>
        MessageRaised,
        /// <summary>
        /// Represents the <see cref="Constants.Events.ProjectFinished"/> event.
        /// </summary>
        ProjectFinished,
        /// <summary>
        /// Represents the <see cref="Constants.Events.ProjectStarted"/> event.
        /// </summary>
        ProjectStarted,
        /// <summary>
        /// Represents the <see cref="Constants.Events.StatusEventRaised"/> event.
        /// </summary>
        StatusEventRaised,
        /// <summary>
        /// Represents the <see cref="Constants.Events.TargetFinished"/> event.
        /// </summary>
        TargetFinished,
        /// <summary>
        /// Represents the <see cref="Constants.Events.TargetStarted"/> event.
        /// </summary>
        TargetStarted,
        /// <summary>
        /// Represents the <see cref="Constants.Events.TaskFinished"/> event.
        /// </summary>
        TaskFinished,
        /// <summary>
        /// Represents the <see cref="Constants.Events.TaskStarted"/> event.
        /// </summary>
        TaskStarted,
        /// <summary>
        /// Represents the <see cref="Constants.Events.WarningRaised"/> event.
        /// </summary>
        WarningRaised
    }
}
