/*
 * Holds the credentials and environment the client reads, plus the account and session token it
 * writes back.
 */
namespace SourceCode.SmartObjects.Services.AssureSign.Interfaces
{
    public interface IServiceContext
    {
        string ApiKey { get; }
        string ApiUsername { get; }
        string ContextUsername { get; }
        string AccountID { get; set; }
        string AccountName { get; set; }
        string SessionToken { get; set; }
        string EnvironmentUrl { get; }
    }
}
