/*
 * Exposes the caller's username together with three identity forms: a K2AuthenticationIdentity, a
 * WindowsIdentity and a ClaimsIdentity.
 */
using SourceCode.Security.Web;
using System.Security.Claims;
using System.Security.Principal;

namespace SourceCode.Client.Identities
{
    public interface ICurrentUser
    {
        string Username { get; }

        K2AuthenticationIdentity K2Identity { get; }

        WindowsIdentity WindowsIdentity { get; }

        ClaimsIdentity ClaimsIdentity { get; }
    }
}
