namespace SourceCode.Security.AccountManagement
{
    /// <summary>
    /// The schema of a directory, as the object provider gives it.
    /// </summary>
    public interface IADSchema
    {
    }
}
