namespace SourceCode.Workflow.Design.IPC
{
    /// <summary>
    /// The security package an IPC event's connection to the called process's server uses; its
    /// name is handed to the run-time extender as the "SecurityPackage" setting.
    /// </summary>
    public enum SecurityPackages
    {
        Kerberos,
        NTLM
    }
}
