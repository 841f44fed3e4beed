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
        Executed,

        /// <summary>
        /// No status yet.
        /// </summary>
        None,

        /// <summary>
        /// Ran without pages to show.
        /// </summary>
        NoWizardPagesFound,

        /// <summary>
        /// Left as it was.
        /// </summary>
        Unchanged,

        /// <summary>
        /// Up to date.
        /// </summary>
        Current,
        Finished,
        FullyComplete,
        Overwrite,
        Complete,
        // Statuses of a step that other designers set: being added, copied or inserted before another, or
        // installed by the server, Exchange or SharePoint installers.
        Adding,
        Copying,
        InsertingBefore,
        AServer_Install,
        Exchange_Install,
        SharePoint_Install
    }
}
