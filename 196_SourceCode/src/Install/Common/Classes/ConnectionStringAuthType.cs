namespace SourceCode.Install.Common.Classes
{
    /// <summary>
    /// How a connection string signs in to SQL Server.
    /// </summary>
    public enum ConnectionStringAuthType
    {
        Unknown,
        Windows,
        SQL
    }
}
