using System;
using System.Net;
using SourceCode.Workflow.Authoring;

namespace SourceCode.Workflow.Wizards.SharePoint.Common
{
    /// <summary>
    /// What the pages of one SharePoint wizard share: the process and activity the wizard works on
    /// and the credentials given for the SharePoint sites it browses.
    /// </summary>
    public class WizardData : IDisposable
    {
        public Process CurrentProcess;
        public Activity CurrentActivity;
        public CredentialCache GlobalCredentialCache = new CredentialCache();
        public bool ActionSelectionChanged;

        public void Dispose()
        {
            CurrentProcess = null;
            CurrentActivity = null;
            GlobalCredentialCache = null;
        }
    }
}
