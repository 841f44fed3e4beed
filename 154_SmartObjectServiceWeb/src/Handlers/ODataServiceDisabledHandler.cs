using System;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http;
using System.Web.Mvc;
using SmartObjectService.Web.DataContexts;
using SmartObjectService.Web.Properties;
using SourceCode.Web.Api.Common;
using SourceCode.Web.Api.Common.Extensions;
using SourceCode.Web.Api.Common.Logging;

namespace SmartObjectService.Web.Handlers
{
  using Extensions;

  /// <summary>
  /// Delegating handler that checks whether to allow OData service usage.
  /// </summary>
  public class ODataServiceDisabledHandler : DelegatingHandler
  {
    #region Constructors

    /// <summary>
    /// Creates a new instance of <see cref="ODataServiceDisabledHandler"/>.
    /// </summary>
    /// <exception cref="InvalidOperationException">Unable to automatically instantiate dependency.</exception>
    public ODataServiceDisabledHandler() : this(GlobalConfiguration.Configuration.DependencyResolver.GetService(typeof(ISmartObjectServerContext)) as ISmartObjectServerContext ?? DependencyResolver.Current.GetService<ISmartObjectServerContext>()) { }

    /// <summary>
    /// Creates a new instance of <see cref="ODataServiceDisabledHandler"/>.
    /// </summary>
    /// <param name="serverContext">Provides access to the current <see cref="ISmartObjectSettingsContext"/>.</param>
    /// <exception cref="ArgumentNullException"><paramref name="serverContext"/> is null (Nothing in Visual Basic).</exception>
    public ODataServiceDisabledHandler(ISmartObjectServerContext serverContext)
    {
      // The parameterless constructor passes null when neither resolver can supply the context,
      // and that case ends up here.
      if (serverContext == null)
      {
        throw new ArgumentNullException(nameof(serverContext));
      }

      _dataContext = serverContext;

      if (serverContext.ContextSettings == null)
      {
        throw new ArgumentNullException(nameof(serverContext.ContextSettings));
      }
      _contextSettings = serverContext.ContextSettings;
    }

    #endregion

    #region Fields and Properties

    private readonly ISmartObjectSettingsContext _contextSettings;
    private readonly ISmartObjectServerContext _dataContext;

    #endregion

    #region Overrides

    /// <summary>
    /// Intercepts <paramref name="request"/> to deny when OData service is disabled by configuration.
    /// </summary>
    /// <param name="request">The request.</param>
    /// <param name="cancellationToken">The cancellation token.</param>
    protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
    {
      DevLog.Debug("{0}.SendAsync()", nameof(ODataServiceDisabledHandler));

      if (IsServiceDisabled(request))
      {
        DevLog.Debug("Service is disabled.");
        // The 503 is returned as a completed task so the request never reaches the inner handlers
        // or the controllers.
        TaskCompletionSource<HttpResponseMessage> tcs = new TaskCompletionSource<HttpResponseMessage>();
        HttpResponseMessage response = request.CreateErrorResponse(HttpStatusCode.ServiceUnavailable, Resources.httpResponse_ODataServiceUnavailable);
        tcs.SetResult(response);
        return tcs.Task;
      }

      DevLog.Debug("Calling base.SendAsync({0}, {1})", request.ToSafeString(), cancellationToken);
      
      return base.SendAsync(request, cancellationToken);
    }

    private bool IsServiceDisabled(HttpRequestMessage request)
    {
      Requires.NotNull(_dataContext, nameof(_dataContext));
      Requires.NotNull(_contextSettings, nameof(_contextSettings));
      bool isEnabled = false;

      // The setting is read under the application pool identity, so the result does not depend on
      // the calling user's rights.
      _dataContext.RunAsAppPool(() => { isEnabled = _contextSettings.IsEnabled; });

      // Under certain OOTB security models, the _contextSetting may be disabled for certain users, however OOTB is enabled.
      if (isEnabled)
      {
        return false;
      }

      if (request == null)
      {
        DevLog.Warn("Request is null; returning HTTP 500.");

        // OOTB security is enabled and request is null.
        throw new HttpResponseException(HttpStatusCode.InternalServerError);
      }

      // Route data may be absent, as when no route matched yet; in that case the request is
      // treated as disabled.
      string controllerName = request.GetRouteData()?.Values["Controller"]?.ToString();

      if (string.IsNullOrWhiteSpace(controllerName))
      {
        DevLog.Debug($"Unable to determine active controller.");
      }
      // OOTB Security requires HTTP->ODataService even when ODataService is Disabled.
      else if (controllerName.Equals(Constants.OperationsController, StringComparison.OrdinalIgnoreCase))
      {
        return false;
      }

      // Every controller except the operations controller is refused while the service is
      // disabled.
      return true;
    }

    #endregion Overrides
  }
}
