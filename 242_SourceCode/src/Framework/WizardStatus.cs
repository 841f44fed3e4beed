namespace SourceCode.Framework
{
    /// <summary>
    /// An enumeration that indicates the wizard stats.
    /// </summary>
    public enum WizardStatus
    {
        /// <summary>
        /// New all.
        /// </summary>
        New,

        /// <summary>
        /// New delayed.
        /// </summary>
        NewDelayed,

        /// <summary>
        /// Delayed execution.
        /// </summary>
        Delayed,

        /// <summary>
        /// Already processed.
        /// </summary>
        Executed
    }
}
