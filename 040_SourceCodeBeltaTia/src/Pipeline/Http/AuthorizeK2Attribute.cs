namespace SourceCode.BeltaTia.Pipeline.Http
{
  using System;
  using System.Net;
  using System.Net.Http;
  using System.Web.Http;
  using System.Web.Http.Controllers;
  using SourceCode.WebDesigner.Interfaces.Providers;

  /// <summary>
  /// Sets a CALRELIO authorization callback for designer components
  /// </summary>
  [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, Inherited = true, AllowMultiple = true)]
  public sealed class AuthorizeK2Attribute : AuthorizeAttribute
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="AuthorizeK2Attribute"/> class.
    /// </summary>
    public AuthorizeK2Attribute()
    {
    }

    /// <summary>
    /// Override the HTTP authorization check. Compares the executing user to authorized users
    /// </summary>
    /// <param name="actionContext">The HTTP action context</param>
    /// <returns>Return true if the user is authorized, else false</returns>
    protected override bool IsAuthorized(HttpActionContext actionContext)
    {
      // Resolved from the request's dependency scope, which owns the provider and disposes it when
      // the request ends.
      var scope = actionContext.Request.GetDependencyScope();
      var authorization = scope.GetService(typeof(IAuthorizationProvider)) as IAuthorizationProvider;
      return authorization.HasDesignerPermissions(Utilities.GetContextUser(null));
    }

    /// <summary>
    /// Override handle unauthorized HTTP request. Creates a HTTP forbidden response
    /// </summary>
    /// <param name="actionContext">The HTTP action context</param>
    protected override void HandleUnauthorizedRequest(HttpActionContext actionContext)
    {
      if (actionContext == null)
        throw new ArgumentNullException(nameof(actionContext));

      // Answers 403 instead of the base 401, so an authenticated user without designer rights is
      // told access is denied rather than asked to sign in again.
      actionContext.Response = actionContext.ControllerContext.Request.CreateResponse(HttpStatusCode.Forbidden, new UnauthorizedAccessException());
    }
  }
}
