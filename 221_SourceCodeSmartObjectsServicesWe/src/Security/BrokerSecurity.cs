/*
 * Decides whether a user may call a given .NET method on a named service object by reading that
 * method's AccessMethodAttribute. A method without the attribute requires server admin. When the
 * attribute is present, its admin flag and its permission list each add a check, and passing
 * either check is enough.
 */
namespace SourceCode.SmartObjects.Services.WebApiSettings.Security
{
  using System.Linq;
  using System.Reflection;
  using Interfaces;

  internal class BrokerSecurity : IBrokerSecurity
  {
    private readonly IWorkflowManagementServerContext _server;
    private readonly IK2DbContext _k2DbContext;

    public BrokerSecurity(IWorkflowManagementServerContext server, IK2DbContext k2DbContext)
    {
      _server = server;
      _k2DbContext = k2DbContext;
    }

    public bool IsUserAuthorized(string serviceObjectSystemName, string userName, MethodInfo dotNetMethodInfo)
    {
      // A missing method, service object name or user name denies access outright.
      if (dotNetMethodInfo == null || string.IsNullOrWhiteSpace(serviceObjectSystemName) || string.IsNullOrWhiteSpace(userName))
        return false;

      var attribute = dotNetMethodInfo?.GetCustomAttributes<AccessMethodAttribute>(false)?.OfType<AccessMethodAttribute>()?.Distinct()?.SingleOrDefault();
      // No attribute at all falls back to requiring server admin.
      var hasAdminCheck = attribute == null || attribute.CheckServerAdmin == true;
      var hasPermissionsCheck = attribute?.RequiredPermissions?.Length > 0;
      var isAdmin = false;
      if (hasAdminCheck) isAdmin = _server?.IsCurrentUserAdmin() == true;
      var hasPermissions = false;
      if (hasPermissionsCheck) hasPermissions = _k2DbContext?.ValidateServiceObjectPermissions(userName, serviceObjectSystemName, attribute?.RequiredPermissions) == true;

      // Either check is enough. For example, a non-admin user who holds Read passes a method
      // marked with the admin flag plus Read.
      if (hasAdminCheck && hasPermissionsCheck) return isAdmin || hasPermissions;
      if (hasAdminCheck) return isAdmin;
      if (hasPermissionsCheck) return hasPermissions;
      // The attribute is present but sets neither the admin flag nor any permissions, so any
      // caller who reaches this point is allowed.
      return true;
    }
  }
}
