/*
 * Caches per-user designer-rights checks in a case-insensitive concurrent dictionary and keeps
 * each result for CacheExpiry milliseconds of Stopwatch time. IsUserAuthorized returns a cached
 * answer while it is still valid; otherwise AddOrUpdate runs the check, reusing an entry that is
 * still valid and recomputing an expired one.
 */
namespace SourceCode.BeltaTia.Pipeline
{
  using System;
  using System.Collections.Concurrent;
  using System.Diagnostics;
  using System.Security.Principal;
  using System.Threading;

  public static class K2Authorization
  {
    public const int CacheExpiry = 60000;

    private static readonly ConcurrentDictionary<string, AuthorizationEntry> _authorizedUsers = new ConcurrentDictionary<string, AuthorizationEntry>(StringComparer.OrdinalIgnoreCase);

    private struct AuthorizationEntry
    {
      public readonly long Expiry;
      public readonly bool IsAuthorized;

      public bool IsValid => this.Expiry > Stopwatch.GetTimestamp();

      public AuthorizationEntry(bool isAuthorized)
      {
        // Converts milliseconds to Stopwatch ticks; at a 10 MHz frequency, 60000 * 10,000,000 /
        // 1000 = 600,000,000 ticks, which is sixty seconds.
        this.Expiry = Stopwatch.GetTimestamp() + CacheExpiry * Stopwatch.Frequency / 1000;
        this.IsAuthorized = isAuthorized;
      }
    }

    public static bool IsUserAuthorized(string user)
    {
      if (string.IsNullOrEmpty(user))
        return false;

      if (_authorizedUsers.TryGetValue(user, out var auth) &&
        auth.IsValid)
        return auth.IsAuthorized;

      return _authorizedUsers.AddOrUpdate(user, CheckUserAuthorized, CheckUserAuthorized).IsAuthorized;
    }

    private static AuthorizationEntry CheckUserAuthorized(string user, AuthorizationEntry old)
    {
      if (!old.IsValid)
        return CheckUserAuthorized(user);
      return old;
    }

    private static AuthorizationEntry CheckUserAuthorized(string user)
    {
      // The check runs with impersonation reverted and CurrentPrincipal cleared; finally restores
      // the principal even when the check throws.
      using (WindowsIdentity.Impersonate(IntPtr.Zero))
      {
        var currentPrincipal = Thread.CurrentPrincipal;
        Thread.CurrentPrincipal = null;
        try
        {
          return new AuthorizationEntry(Utilities.UserHasDesignerRights(user));
        }
        finally
        {
          Thread.CurrentPrincipal = currentPrincipal;
        }
      }
    }
  }
}
