/*
 * Static factories create wizard and dialog forms, with or without a service provider, and hand
 * them back only through their host-service interfaces. The two event argument classes carry a
 * dirty flag and a progress description, each set once in the constructor.
 */
using System;
using SourceCode.Management.Controls.Framework;

namespace SourceCode.Management.Controls.Framework
{

    #region public class UIManagerService

    public class UIManagerService
    {
        public static IWizardHostService CreateWizard(IServiceProvider provider)
        {
            return new frmWizard(provider);
        }

        /// <summary>
        /// Without a provider, frmWizard's parameterless constructor passes null on to the provider
        /// constructor.
        /// </summary>
        public static IWizardHostService CreateWizard()
        {
            return new frmWizard();
        }

        public static IDialogHostService CreateDialog()
        {
            return new frmDialog();
        }

        public static IDialogHostService CreateDialog(IServiceProvider provider)
        {
            return new frmDialog(provider);
        }
    }

    /// <summary>
    /// Event args for state type events.
    /// </summary>
    public class StateEventArgs : EventArgs
    {
        public StateEventArgs(bool dirty)
        {
            Dirty = dirty;
        }

        public bool Dirty { get; private set; }
    }

    public class UIProgressChangedEventArgs : System.ComponentModel.ProgressChangedEventArgs
    {
        public UIProgressChangedEventArgs(int progressPercentage, object userState, string description)
            : base(progressPercentage, userState)
        {
            Description = description;
        }

        public string Description { get; private set; }
    }
    #endregion
}
