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
        ShowWizards         = 1 << 0,
        /// <summary>
        /// The wizard pages are visible and enabled.
        /// </summary>
        ShowWizardPages     = 1 << 1,
        /// <summary>
        /// The object browser is visible and enabled.
        /// </summary>
        ShowObjectBrowser   = 1 << 2,
        /// <summary>
        /// The window shows its control box.
        /// </summary>
        ControlBox          = 1 << 3,
        /// <summary>
        /// The names the designer's wizard service reads the panels by.
        /// </summary>
        WizardAreaVisible       = ShowWizards,
        WizardPageAreaVisible   = ShowWizardPages,
        ObjectBrowserVisible    = ShowObjectBrowser
    }
}
