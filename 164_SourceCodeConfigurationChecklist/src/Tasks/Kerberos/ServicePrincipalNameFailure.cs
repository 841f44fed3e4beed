namespace SourceCode.Configuration.Checklist.Tasks.Kerberos
{
    /// <summary>
    /// Why a service principal name could not be used.
    /// </summary>
    public enum ServicePrincipalNameFailure
    {
        Unknown,
        DoesNotExist,
        Duplicate
    }
}
