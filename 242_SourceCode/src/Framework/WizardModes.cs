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
        Advanced,
        /// <summary>
        /// The wizard steps through its pages in order.
        /// </summary>
        Wizard,
        /// <summary>
        /// The wizard shows its pages one under the other.
        /// </summary>
        Vertical,
        /// <summary>
        /// The wizard edits an item in a build editor.
        /// </summary>
        BuildEditor,
        /// <summary>
        /// The wizard cannot go on and shows its error.
        /// </summary>
        Error,
        /// <summary>
        /// The wizard shows its pages in a window of their own.
        /// </summary>
        Windowed,
        /// <summary>
        /// The wizard edits an escalation's e-mail in the escalation management editor.
        /// </summary>
        EscalationManagementEditor,
        // Modes the SmartObject association and method wizards step through.
        New,
        NewPath,
        EditingPath,
        Default,
        AddServiceBranch,
        AdvanceMethodMode,
        // The wizard shows all of its pages, so that an invalid one can be reached.
        All
    }
}
