using System;

namespace SourceCode.Framework
{
    /// <summary>
    /// A bit field that contains the state of the display of the panels
    /// </summary>
    [Flags]
    public enum WizardHostDisplayStates
    {
        /// <summary>
        /// No panel is visible.
        /// </summary>
        None                = 0,
        /// <summary>
        /// The list of wizards is visible and enabled.
        /// </summary>
        WizardAreaVisible      = 1 << 0,
        /// <summary>
        /// The wizard pages are visible and enabled.
        /// </summary>
        WizardPageAreaVisible  = 1 << 1,
        /// <summary>
        /// The object browser is visible and enabled.
        /// </summary>
        ObjectBrowserVisible   = 1 << 2,
        /// <summary>
        /// The window shows its control box.
        /// </summary>
        ControlBox             = 1 << 3
    }
}
