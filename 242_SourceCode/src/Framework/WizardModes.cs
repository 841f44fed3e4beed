namespace SourceCode.Framework
{
    /// <summary>
    /// An enumeration that indicates the wizard stats.
    /// </summary>
    public enum WizardModes
    {
        /// <summary>
        /// Normal mode.
        /// </summary>
        Normal,
        /// <summary>
        /// If wizard is set to advanced mode.
        /// </summary>
        Advanced
    }
}
