/*
 * A single method that returns the calling user as the web API's User model.
 */
using SourceCode.Services.WebApi.Models;

namespace SourceCode.Services.WebApi.Controllers.V1_0
{
    /// <summary>
    /// Current User Fetcher. Gets user decorated properties with LDAP properties such as Username and Email
    /// </summary>
    public interface ICurrentUserFetcher
    {
        User GetCurrentUser();
    }
}
