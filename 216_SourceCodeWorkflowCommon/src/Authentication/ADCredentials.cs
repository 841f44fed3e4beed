namespace SourceCode.Workflow.Common.Authentication
{
    /// <summary>
    /// Active Directory credentials for the forms generation client event deployment.
    /// </summary>
    public class ADCredentials
    {
    }
}
