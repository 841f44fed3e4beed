using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.Logging;
using SourceCode.SharePoint15.Client;
using SourceCode.SmartObjects.Services.ServiceSDK;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.SharePoint.Properties;
using SourceCode.SmartObjects.Services.SharePoint15.Common;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Extensions.ServiceSDK;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Helpers;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Definitions.Parameters;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Interfaces;

namespace SourceCode.SmartObjects.Services.SharePoint.Factories
{
  /// <summary>
  /// Base class for builders that set up the execution context of a SharePoint service object.
  /// </summary>
  public abstract class ExecutionContextBuilderBase
  {
    /// <summary>
    /// Represents a regular expression to detect URI traversal characters.
    /// </summary>
    internal static Regex _traversalCharRegEx =
      new Regex("^(\\.|\\\\)*$|(\\.(\\\\|/))|((\\\\|/)\\.)", RegexOptions.Compiled | RegexOptions.CultureInvariant);

    private ILogger _logger;
    private string _serviceObjectType;

    /// <summary>
    /// Gets the input properties.
    /// </summary>
    /// <value>The input properties.</value>
    public IList<Property> InputProperties { get; private set; }

    /// <summary>
    /// Gets the return properties.
    /// </summary>
    /// <value>The return properties.</value>
    public IList<Property> ReturnProperties { get; private set; }

    /// <summary>
    /// Gets the required properties.
    /// </summary>
    /// <value>The required properties.</value>
    public IList<Property> RequiredProperties { get; private set; }

    /// <summary>
    /// Gets the parameters.
    /// </summary>
    /// <value>The parameters.</value>
    public IList<MethodParameter> Parameters { get; private set; }

    /// <summary>
    /// Gets the service object.
    /// </summary>
    /// <value>The service object.</value>
    public ServiceObject ServiceObject { get; private set; }

    /// <summary>
    /// Gets the service package.
    /// </summary>
    /// <value>The service package.</value>
    public ServicePackage ServicePackage { get; private set; }

    /// <summary>
    /// Gets the logger.
    /// </summary>
    /// <value>The logger.</value>
    public ILogger Logger
    {
      get => _logger;
      private set => _logger = value;
    }

    /// <summary>
    /// Gets the service assembly base.
    /// </summary>
    /// <value>The service assembly base.</value>
    public ServiceAssemblyBase ServiceAssemblyBase { get; private set; }

    /// <summary>
    /// Gets the security manager.
    /// </summary>
    /// <value>The security manager.</value>
    public ISecurityManager SecurityManager { get; private set; }

    /// <summary>
    /// Gets the service marshaling.
    /// </summary>
    /// <value>The service marshaling.</value>
    public IServiceMarshalling ServiceMarshalling { get; private set; }

    /// <summary>
    /// Gets the method.
    /// </summary>
    /// <value>The method.</value>
    public Method Method { get; private set; }

    /// <summary>
    /// Gets or sets the context.
    /// </summary>
    /// <value>The context.</value>
    public Context Context { get; protected set; }

    /// <summary>
    /// Initializes the service properties.
    /// Constructor DI pattern.
    /// </summary>
    /// <param name="logger"></param>
    /// <param name="serviceMarshalling">The service marshalling.</param>
    /// <param name="securityManager">The security manager.</param>
    /// <param name="serviceAssemblyBase">The service assembly base.</param>
    protected ExecutionContextBuilderBase(
      ILogger logger,
      IServiceMarshalling serviceMarshalling,
      ISecurityManager securityManager,
      ServiceAssemblyBase serviceAssemblyBase)
    {
      // Only the first service object and its first method are used; an empty collection throws
      // here before any context is built.
      ServiceAssemblyBase = serviceAssemblyBase;
      SecurityManager = securityManager;
      ServiceMarshalling = serviceMarshalling;
      Logger = logger;
      ServiceObject = serviceAssemblyBase.Service.ServiceObjects[0];
      ServicePackage = serviceAssemblyBase.ServicePackage;
      Method = ServiceObject.Methods[0];
      InputProperties = ServiceObject.Properties.GetMethodProperties(Method, PropertyType.Input);
      ReturnProperties = ServiceObject.Properties.GetMethodProperties(Method, PropertyType.Return);
      RequiredProperties = ServiceObject.Properties.GetMethodProperties(Method, PropertyType.Required);
      // Parameters stays null when the method has none, and later lookups receive that null.
      Parameters = Method.MethodParameters?.ToList();
      _serviceObjectType = ServiceAssemblyBase.GetServiceObjectType();

      // Initialize SharePoint Context
      var siteUrl = SetSiteUrl();
      Context = SharePointService.InitializeContext(siteUrl);
    }

    /// <summary>
    /// Gets the site URL from configuration settings.
    /// </summary>
    /// <param name="inputProperties">The input properties.</param>
    /// <param name="method">The service method.</param>
    /// <param name="propertyMetaData">Meta data for a property.</param>
    /// <returns>System.String.</returns>
    /// <exception cref="System.ArgumentException"></exception>
    public string GetSiteUrlFromConfiguration(
      IList<Property> inputProperties,
      Method method,
      MetaData propertyMetaData)
    {
      // The configured site URL is the starting point that the steps below may override or extend.
      var siteUrl =
        ServiceAssemblyBase.Service.ServiceConfiguration[Resources.label_SiteUrl].ToString();

      // "NOTSET" is the sentinel for an absent input; later checks compare against it to tell
      // absent from empty.
      var subSiteRelativeUrl = ServiceObjectHelper.GetPropertyValue(
        "K2_Int_SubSiteRelativeUrl",
        inputProperties,
        "NOTSET");

      // Decoded twice so that a double-encoded "..%252F" is still seen as "../" by the pattern.
      // The pattern rejects values made only of dots or backslashes, and any dot next to a slash
      // or backslash.
      if (!string.IsNullOrEmpty(subSiteRelativeUrl) &&
        _traversalCharRegEx.IsMatch(HttpUtility.UrlDecode(HttpUtility.UrlDecode(subSiteRelativeUrl))))
      {
        throw new ArgumentException(
          string.Format(
            CultureInfo.InvariantCulture,
            Resources.error_InvalidRelativeUrl,
            Resources.label_SiteRelativeUrl));
      }

      var relativeUrl = ServiceObjectHelper.GetPropertyValue(
        "RelativeUrl",
        inputProperties,
        "NOTSET");

      // When a site URL is configured, unlike the sub-site check, it does not skip an empty value;
      // otherwise an empty value is skipped. The "NOTSET" sentinel itself never matches.
      if ((!string.IsNullOrEmpty(siteUrl) || !string.IsNullOrEmpty(relativeUrl)) &&
        _traversalCharRegEx.IsMatch(HttpUtility.UrlDecode(HttpUtility.UrlDecode(relativeUrl))))
      {
        throw new ArgumentException(
          string.Format(
            CultureInfo.InvariantCulture,
            Resources.error_InvalidRelativeUrl,
            Resources.label_RelativeUrl));
      }

      // get SiteUrl from input parameters
      var siteUrlParam = RuntimeHelper.GetDynamicParameterSiteUrl(Parameters);
      var listIdParam = RuntimeHelper.GetDynamicParameterListId(Parameters);

      // Despite its name, this flag means a site URL parameter was supplied; a list id parameter
      // is then required alongside it.
      var isListId = !string.IsNullOrWhiteSpace(siteUrlParam);
      var isListIdParam = listIdParam != Guid.Empty;

      if (isListId && !isListIdParam)
      {
        throw new ArgumentException(
          string.Format(
            CultureInfo.InvariantCulture,
            Resources.error_InputHasDependencyOnAnotherInput,
            ParameterDefinitions.ListId.DisplayName,
            ParameterDefinitions.SiteUrl.DisplayName));
      }
      else if (isListId) // use siteUrl param from method invoke
      {
        siteUrl = siteUrlParam;
      }
      else // default - use config properties
      {
        // check if relative site url is defined in service properties
        if (propertyMetaData.ServiceProperties["RelativeSiteUrl"] != null)
        {
          siteUrl =
            ConfigHelper.CombineUrlWithRelativeUrl(
              siteUrl,
              propertyMetaData.ServiceProperties["RelativeSiteUrl"].ToString(),
              true,
              true);
        }

        // overwrite with sub-site if defined - from input properties
        if (!subSiteRelativeUrl.Equals("NOTSET"))
        {
          siteUrl = ConfigHelper.CombineUrlWithRelativeUrl(siteUrl, subSiteRelativeUrl, true, true);
        }

        if (string.IsNullOrEmpty(siteUrl))
        {
          siteUrl = SharePointService.Configuration.SiteUrl;
        }
      }

      // Upper-cased with the invariant culture so the match does not depend on the server locale.
      switch (_serviceObjectType.ToUpper(CultureInfo.InvariantCulture))
      {
        case "LIST":
        case "LIBRARY":
        case "RECYCLEBIN":
          if (relativeUrl.Equals("NOTSET"))
          {
            break;
          }

          siteUrl += $"/{relativeUrl.TrimStart('/')}";
          break;
        // Only CreateSite changes the URL here. Other site methods keep the URL worked out above.
        case "SITE":
          // handle input params for site location when creating sub-sites
          if (StringComparer.OrdinalIgnoreCase.Equals(Method.Name, "CreateSite"))
          {
            if (StringComparer.OrdinalIgnoreCase.Equals(subSiteRelativeUrl, "NOTSET"))
            {
              // no relative sub-site uri was specified - create sub-site at config site url
              return SharePointService.Configuration.SiteUrl;
            }

            // Already combined under the configured root, so it is returned as is, without
            // combining it a second time.
            if (siteUrl.EndsWith(subSiteRelativeUrl, StringComparison.OrdinalIgnoreCase) &&
              siteUrl.StartsWith(SharePointService.Configuration.SiteUrl, StringComparison.OrdinalIgnoreCase))
            {
              return siteUrl;
            }

            var baseUri =
              new Uri(
                $"{SharePointService.Configuration.SiteUrl.TrimEnd('/')}{"/"}",
                UriKind.Absolute);
            var relativeUri =
              new Uri(
                subSiteRelativeUrl.TrimEnd('/').TrimStart('/'),
                UriKind.Relative);
            // If the combination fails, siteUrl keeps its earlier value.
            if (Uri.TryCreate(baseUri, relativeUri, out var uri))
            {
              siteUrl = uri.ToString();
            }
          }

          break;
      }

      return siteUrl;
    }

    /// <summary>
    /// Sets the site URL.
    /// </summary>
    /// <returns>System.String.</returns>
    public string SetSiteUrl()
    {
      return GetSiteUrlFromConfiguration(
        InputProperties,
        Method,
        ServiceObject.MetaData);
    }
  }
}
