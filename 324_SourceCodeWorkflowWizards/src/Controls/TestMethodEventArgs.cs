using System;
using System.Net;
using SourceCode.Workflow.Wizards.Controls;

namespace SourceCode.Workflow.Wizards.Controls
{
    /// <summary>
    /// Passed to the optional test method given to TestServerConnectionDialog.Show. The caller sets
    /// TestSucceeded and TestFailedMessage to report its outcome. CredentialCache and SiteURL can
    /// only be set inside this assembly.
    /// </summary>
    public class TestMethodEventArgs : EventArgs
    {
        public TestMethodEventArgs() { }

        /// <summary>
        /// Whether the invoked action was successful.
        /// </summary>
        public bool TestSucceeded { get; set; }

        /// <summary>
        /// Message that is shown in the dialog box alert saying that the invoked action failed.
        /// </summary>
        public string TestFailedMessage { get; set; }

        /// <summary>
        /// This contains the credentials being used by the invoked test connection action.
        /// </summary>
        public CredentialCache CredentialCache { get; internal set; }

        /// <summary>
        /// This is the URL of the site that the currently selected configuration type is attempting to connect to.
        /// </summary>
        public string SiteURL { get; internal set; }
    }
}
