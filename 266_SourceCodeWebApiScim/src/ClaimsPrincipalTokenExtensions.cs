using System;
using System.Collections.Generic;
using System.Security.Claims;
using System.Web;
using SourceCode.Web.Api.Common.DataContexts;
using SourceCode.Web.Api.Common.Logging;
using SourceCode.Web.Api.Common.Security;
using SourceCode.Web.Api.Scim.DataContext;

namespace SourceCode.Web.Api.Scim
{
  public static class ClaimsPrincipalTokenExtensions
  {
    private const string Idtyp = "idtyp";
    private const string ScopeV2 = "scp";
    private const string ScopeV1 = "http://schemas.microsoft.com/identity/claims/scope";
    private const string RolesV2 = "roles";
    private const string RolesV1 = "http://schemas.microsoft.com/ws/2008/06/identity/claims/role";
    private const string tenantidType = "http://schemas.microsoft.com/identity/claims/tenantid";

    /// <summary>
    /// True for app-only (client credentials) tokens. The checks run in order: the idtyp claim,
    /// then scope against role claims, then whether scopes and user-name claims are absent. A null
    /// principal gives false.
    /// </summary>
    public static bool IsClientCredentials(this ClaimsPrincipal principal)
    {
      if (principal == null)
      {
        return false;
      }

      //v2 tokens MAY contain idtp claim. "app" means client credentials flow
      //https://docs.microsoft.com/en-us/azure/active-directory/develop/access-tokens#idtyp-optional
      var idtyp = principal.FindFirst(Idtyp)?.Value;
      // Any idtyp value other than "app" or "user" falls through to the claim checks.
      if (!string.IsNullOrEmpty(idtyp))
      {
        if (idtyp.Equals("app", StringComparison.OrdinalIgnoreCase))
        {
          return true;
        }

        if (idtyp.Equals("user", StringComparison.OrdinalIgnoreCase))
        {
          return false;
        }
      }

      // Both the v1 and v2 claim names count.
      var hasScopes = principal.HasClaim(c => c.Type == ScopeV2 || c.Type == ScopeV1);
      var hasRoles = principal.HasClaim(c => c.Type == RolesV2 || c.Type == RolesV1);

      //Token as delegated permissions has only scopes
      //https://docs.microsoft.com/en-us/azure/active-directory/develop/active-directory-v2-tokens#payload-claims

      //Token as application has only roles
      //https://docs.microsoft.com/en-us/azure/active-directory/develop/active-directory-v2-tokens#payload-claims
      //https://azure.microsoft.com/en-us/documentation/articles/active-directory-token-and-claims/#rolesclaim
      if (!hasScopes && hasRoles)
      {
        return true;
      }

      if (hasScopes && !hasRoles)
      {
        return false;
      }

      //when SPA uses MSAL to request a token for itself, it will not have a 
      //scope anymore. https://github.com/Azure-Samples/ms-identity-javascript-angular-tutorial/blob/main/1-Authentication/2-sign-in/SPA/src/app/service.ts#L44
      //Then, we consider if there is no scope and no user name claims then it is client credential.
      bool hasUserInfo = principal.HasClaim(c => c.Type == ClaimTypes.Upn || c.Type == ClaimTypes.Name || c.Type == ClaimTypes.GivenName || c.Type == ClaimTypes.Surname ||
                                                 c.Type == ClaimTypes.Upn || c.Type == ClaimTypes.Name || c.Type == ClaimTypes.GivenName || c.Type == ClaimTypes.Surname);

      // Reached only when scopes and roles are both present or both absent. Example: roles, no
      // scopes and no name claims gives true; scopes plus roles gives false.
      if (!hasScopes && !hasUserInfo)
      {
        return true;
      }
      //If no idtype and roles nor scopes then we don't know what kind of token it is.
      return false;
    }

    /// <summary>
    /// A null principal counts as delegated, because IsClientCredentials returns false for it.
    /// </summary>
    public static bool IsDelegated(this ClaimsPrincipal principal)
    {
      return !principal.IsClientCredentials();
    }

    /// <summary>
    /// Sets userFqn from the first impersonation entry, in list order, whose claim type and value
    /// both match the principal. Otherwise it returns false with userFqn null.
    /// </summary>
    public static bool ContainsUser(this ClaimsPrincipal principal, out string userFqn)
    {
      userFqn = null;
      if (principal == null)
      {
        return false;
      }

      List<OAuthCCsUsers> impersonationList = ScimSettingsContext.Instance.OAuth.UserImpList;
      // list is null or no users to impersonate
      if (impersonationList == null || impersonationList.Count == 0)
      {
        return false;
      }
      // find first instance that has a matching claim
      foreach (OAuthCCsUsers imp in impersonationList)
      {
        // Claim values are compared with ordinal, case-sensitive equality.
        var claimType = imp.Type;
        // An entry without a claim type matches on the tenant id claim.
        if (string.IsNullOrEmpty(imp.Type))
        {
          claimType = tenantidType;
        }
        //just a single claim namespace and value
        if (principal.HasClaim(c => c.Type == claimType && c.Value == imp.Value))
        {
          userFqn = imp.UserFqn;
          return true;
        }
      }
      return false;
    }
  }
}
