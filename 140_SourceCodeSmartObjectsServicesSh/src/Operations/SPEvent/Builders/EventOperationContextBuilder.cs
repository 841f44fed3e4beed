/*
 * Builds the single operation context for an event method and attaches the Event execution plan
 * located for it. A RemoteReceiverType input of SiteActivationWebProvisioned is rewritten to
 * WebProvisioned and handled with the builder's current Context. Otherwise the OAuth hosted
 * service and the configured site decide the context: on-premises sites reuse the current Context,
 * while other sites get a new Context carrying an access token for the default server session.
 * Result holds the created context, and the plan is located only after the context is chosen.
 */
using System;
using System.Collections.Generic;

using SourceCode.Hosting.Server.Interfaces;
using SourceCode.Logging;
using SourceCode.Security.OAuth;
using SourceCode.SharePoint15.Client;
using SourceCode.SmartObjects.Services.ServiceSDK;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.SharePoint.Factories;
using SourceCode.SmartObjects.Services.SharePoint.Locators;
using SourceCode.SmartObjects.Services.SharePoint15.Common;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Extensions.ServiceSDK;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Extensions.System.Generics;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Helpers;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Definitions.Properties;

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPEvent.Builders
{
  public class EventOperationContextBuilder : ExecutionContextBuilderBase, IOperationContextBuilder<IOperationContext>
  {
    /// <summary>
    /// Set by Create to a one-element list holding the context it returns; null before Create runs.
    /// </summary>
    public IList<IOperationContext> Result { get; private set; }

    public EventOperationContextBuilder(ILogger logger, IServiceMarshalling serviceMarshalling, ISecurityManager securityManager, ServiceAssemblyBase serviceAssemblyBase)
      : base(logger, serviceMarshalling, securityManager, serviceAssemblyBase)
    {
    }

    public IOperationContext Create()
    {
      EventOperationContext executionContext = null;

      // Index of the input property matching a new Property named RemoteReceiverType, or -1 when
      // none matches.
      int sequenceNumberPropertyIndex = InputProperties.IndexOf(new Property("RemoteReceiverType"));

      IExecutionPlan executionPlan = null;

      if (sequenceNumberPropertyIndex != -1)
      {
        // The property's Value must be non-null here, since ToString is called on it.
        string value = InputProperties[sequenceNumberPropertyIndex].Value.ToString();

        if (!string.IsNullOrEmpty(value) &&
            value.Equals("SiteActivationWebProvisioned", StringComparison.OrdinalIgnoreCase))
        {
          // The comparison ignores case, so "siteactivationwebprovisioned" also matches. The input
          // is overwritten in place, so the plan locator below receives WebProvisioned.
          InputProperties[sequenceNumberPropertyIndex].Value = "WebProvisioned";

          executionContext = new EventOperationContext(
            InputProperties, ReturnProperties, Parameters, Context, Logger, Method, ServiceAssemblyBase);

          Result = new List<IOperationContext>
          {
            executionContext
          };

          if (executionContext == null)
          {
            throw new ArgumentException("executionContext");
          }

          // This branch returns early with the unchanged builder Context and never touches the
          // OAuth service.
          var locator = new ExecutionPlanLocator(
            new ClientExecutionPlanContext(Context, Logger), executionContext.Method.Name, InputProperties,
            Parameters, ServiceAssemblyBase);
          executionPlan = locator.Locate<IExecutionPlan>(ExecutionPlanType.Event);

          executionContext.ExecutionPlan = executionPlan;

          return executionContext;
        }
      }

      // Reached when the receiver type property is absent, empty or any value other than
      // SiteActivationWebProvisioned.
      IOAuthService service = (IOAuthService)ServiceMarshalling.GetHostedService("SourceCode.Security.OAuth.Service.OAuthService");
      SPSiteInfo siteInfo = ConfigHelper.GetSPSiteInfo(SharePointService.Configuration.SiteUrl);
      // The OAuth resource is found by a name generated from the site's realm GUID.
      var resource = service.GetOAuthResource(ConfigHelper.GenerateSPResourceName(siteInfo.RealmGuid));

      if (siteInfo.IsOnPrem)
      {
        executionContext = new EventOperationContext(InputProperties, ReturnProperties, Parameters, Context, Logger, Method, ServiceAssemblyBase);

        Result = new List<IOperationContext>
        {
          executionContext
        };
      }
      else
      {
        // The token is requested for the default server session, with an empty string and false
        // passed as they stand.
        var token = service.GetOAuthTokenBySession(SecurityManager.GetDefaultServerSession(), resource.ResourceID, string.Empty, false);

        // With no token, executionContext stays null and the check below throws ArgumentException.
        if (token != null)
        {
          // The token-based context is built with a 12000 timeout argument and is stored in
          // Context and in the operation context, so the plan below is located with it.
          var context = new Context(Context.SiteUrl, token.AccessToken, 12000);
          executionContext = new EventOperationContext(InputProperties, ReturnProperties, Parameters, context, Logger, Method, ServiceAssemblyBase);

          Result = new List<IOperationContext>
          {
            executionContext
          };

          Context = context;
        }
      }

      if (executionContext == null)
      {
        throw new ArgumentException("executionContext");
      }

      // At this point Context is the original one for on-premises sites and the token-based one
      // otherwise.
      var planLocator = new ExecutionPlanLocator(
        new ClientExecutionPlanContext(Context, Logger), executionContext.Method.Name, InputProperties,
        Parameters, ServiceAssemblyBase);
      executionPlan = planLocator.Locate<IExecutionPlan>(ExecutionPlanType.Event);

      executionContext.ExecutionPlan = executionPlan;

      return executionContext;
    }
  }
}
