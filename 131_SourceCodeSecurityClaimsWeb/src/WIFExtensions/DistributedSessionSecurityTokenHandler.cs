/*
 * A session token handler that issues DistributedSessionSecurityToken instances and sets up the
 * WS-Federation module. EnsureInitialized reads its settings once, starts a purge timer and hooks
 * SessionSecurityTokenCreated on each distinct module, so new tokens take the configured reference
 * mode. The timer prunes weak references to modules that have been collected. A failed session
 * validation signs the user out instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IdentityModel.Services;
using System.IdentityModel.Services.Tokens;
using System.IdentityModel.Tokens;
using System.Security.Claims;
using System.Threading;
using System.Web;
using System.Xml;
using SourceCode.Security.Claims.Web.Shared;

namespace SourceCode.Security.Claims.Web.WIFExtensions
{
  public class DistributedSessionSecurityTokenHandler : MachineKeySessionSecurityTokenHandler
  {

    private static object _sync = new object();
    private static bool _isReferenceMode;
    private static bool _initialized;
    private static Timer _purgeWSFedAuthModulesTimer;
    private static int _isPurgingWSFedAuthModules;
    private static HashSet<WeakReference> _wsFedModules = new HashSet<WeakReference>();


    private static bool _setTokenLifetime;

    public static void EnsureInitialized()
    {
      lock (_sync)
      {
        if (!_initialized)
        {
          _isReferenceMode = Web.Configuration.IsReferenceMode;
          // The interval is read in seconds with a default of 300 and serves as both the timer's
          // first delay and its period; a non-integer setting makes Int32.Parse throw.
          TimeSpan purgePeriod = TimeSpan.FromSeconds(Int32.Parse(ConfigurationManager.AppSettings["WIFExtensions.PurgeModule.Interval"] ?? "300"));
          _purgeWSFedAuthModulesTimer = new Timer(OnPurgeWSFedAuthModules, null, purgePeriod, purgePeriod);

          // XmlConvert.ToBoolean is case-sensitive, hence the lowercasing; the default "True"
          // turns the lifetime adjustment in CreateToken on.
          _setTokenLifetime = XmlConvert.ToBoolean((ConfigurationManager.AppSettings["WIFExtensions.SecurityTokenModule.SetTokenLifetime"] ?? "True").ToLowerInvariant());

          _initialized = true;
        }

        // This runs on every call, outside the one-time block, so each new module instance is
        // subscribed exactly once; weak references keep the set from holding modules alive.
        var module = FederatedAuthentication.WSFederationAuthenticationModule;
        var exist = false;
        foreach (var x in _wsFedModules)
        {
          if (x.Target == module)
          {
            exist = true;
            break;
          }
        }

        if (!exist)
        {
          module.SessionSecurityTokenCreated += OnSessionSecurityTokenCreated;
          _wsFedModules.Add(new WeakReference(module));
        }
      }
    }

    private static void OnSessionSecurityTokenCreated(object sender, SessionSecurityTokenCreatedEventArgs e)
    {
      if (e != null && e.SessionToken != null)
      {
        e.SessionToken.IsReferenceMode = _isReferenceMode;
      }
    }

    private static void OnPurgeWSFedAuthModules(object state)
    {
      // If an earlier callback is still running, this one returns at once instead of waiting for
      // the lock.
      if (Interlocked.Exchange(ref _isPurgingWSFedAuthModules, 1) != 0)
      {
        return;
      }

      try
      {
        lock (_sync)
        {
          HashSet<WeakReference> expelled = new HashSet<WeakReference>();
          foreach (var x in _wsFedModules)
          {
            if (x.IsAlive)
            {
              expelled.Add(x);
            }
          }
          // The replacement set holds only references whose module is still alive.
          _wsFedModules = expelled;
        }
      }
      catch (Exception)
      { }
      finally
      {
        Interlocked.Exchange(ref _isPurgingWSFedAuthModules, 0);
      }
    }

    public override SessionSecurityToken CreateSessionSecurityToken(ClaimsPrincipal principal, String context, String endpointId, DateTime validFrom, DateTime validTo)
    {
      // Creating a token also makes sure initialization and the event hook are in place.
      EnsureInitialized();
      return new DistributedSessionSecurityToken(principal, context, endpointId, validFrom, validTo);
    }

    protected override void ValidateSession(SessionSecurityToken securityToken)
    {
      try
      {
        // An exception here is not rethrown: it is traced, then the session is signed out, its
        // cookie deleted and forms authentication signed out.
        base.ValidateSession(securityToken);
      }
      catch (Exception ex)
      {
        System.Diagnostics.Trace.WriteLine(String.Format("{0}: An error occurred during a ValidateSession event on Token: {1}, Error: {2}", DateTime.UtcNow, securityToken.ClaimsPrincipal.Identity.Name, ex.Message), "SourceCode.Security.Claims.Web.TokenHandler");

        FederatedAuthentication.SessionAuthenticationModule.SignOut();
        FederatedAuthentication.SessionAuthenticationModule.DeleteSessionTokenCookie();
        System.Web.Security.FormsAuthentication.SignOut();

      }
    }

    public override System.IdentityModel.Tokens.SecurityToken CreateToken(System.IdentityModel.Tokens.SecurityTokenDescriptor tokenDescriptor)
    {
      if (_setTokenLifetime)
      {
        // With the option on, the descriptor's lifetime follows the token's validity, and expiry
        // moves ten minutes later: a token valid until T gets Expires at T plus 10 minutes.
        tokenDescriptor.Lifetime.Created = tokenDescriptor.Token.ValidFrom;
        tokenDescriptor.Lifetime.Expires = tokenDescriptor.Token.ValidTo.AddMinutes(10);
      }
      return base.CreateToken(tokenDescriptor);
    }

  }
}
