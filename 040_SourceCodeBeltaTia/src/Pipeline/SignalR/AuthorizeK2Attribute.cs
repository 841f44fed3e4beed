namespace SourceCode.BeltaTia.Pipeline.SignalR
{
  using System;
  using Autofac;
  using Autofac.Integration.Web;
  using Microsoft.AspNet.SignalR;
  using Microsoft.AspNet.SignalR.Hubs;
  using SourceCode.WebDesigner.Interfaces.Providers;

  /// <summary>
  /// Sets a CALRELIO authorization callback for designer hubs
  /// </summary>
  [AttributeUsage(AttributeTargets.Class, Inherited = true, AllowMultiple = true)]
  public sealed class AuthorizeK2Attribute : AuthorizeAttribute
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="AuthorizeK2Attribute"/> class.
    /// </summary>
    public AuthorizeK2Attribute()
    {
    }

    /// <summary>
    /// Override authorize hub connection. Compares the executing user to authorized users
    /// </summary>
    /// <param name="hubDescriptor">The hub descriptor</param>
    /// <param name="request">The incoming request</param>
    /// <returns>True if the user is authorized, else false</returns>
    public override bool AuthorizeHubConnection(HubDescriptor hubDescriptor, IRequest request)
    {
      // Hub connections have no Web API dependency scope, so the provider is resolved from the
      // application's root Autofac container.
      var containerAccessor = request.GetHttpContext().ApplicationInstance as IContainerProviderAccessor;
      var rootContainer = containerAccessor.ContainerProvider.ApplicationContainer;
      var authorization = rootContainer.Resolve<IAuthorizationProvider>();
      var user = Utilities.GetContextUser(request.GetHttpContext());
      var result = authorization.HasDesignerPermissions(user);
      // The root container would otherwise hold this disposable instance until application
      // shutdown, so it is released once the check completes.
      authorization.Dispose();
      return result;
    }
  }
}
