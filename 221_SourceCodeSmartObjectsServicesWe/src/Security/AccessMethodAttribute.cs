/*
 * Per-method authorization flags that BrokerSecurity reads to decide whether a user may call that
 * method.
 */
namespace SourceCode.SmartObjects.Services.WebApiSettings.Security
{
  using System;

  [AttributeUsage(AttributeTargets.Method, AllowMultiple = false)]
  internal sealed class AccessMethodAttribute : Attribute
  {
    public bool CheckServerAdmin { get; set; }

    public ActionName[] RequiredPermissions { get; set; }
  }
}
