/*
 * Defines the six service object methods for SharePoint event receivers: registering list events,
 * removing all events for a site or a list, removing specific events, listing receivers, and
 * registering a site event. Create calls one private factory per method and returns the results in
 * a fixed order. Each factory names its method, sets the method type and a resource display name,
 * then attaches input and return properties from PropertyDefinitions. Only RegisterSiteEvent
 * depends on configuration, through SharePointService.Configuration.Dynamic.
 */
using System.Collections.Generic;

using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;
using SourceCode.SmartObjects.Services.SharePoint15.Common;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Extensions.ServiceSDK;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Definitions.Properties;
using IFactory = SourceCode.SmartObjects.Services.SharePoint.Factories.IFactory<System.Collections.Generic.IList<SourceCode.SmartObjects.Services.ServiceSDK.Objects.Method>>;
using Resources = SourceCode.SmartObjects.Services.SharePoint.Properties.Resources;

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPEvent.Builders
{
  internal class EventServiceObjectMethodBuilder : Factories.IServiceObjectMethodBuilder<IList<Method>>
  {
    /// <summary>
    /// Builds new Method objects on each call. The list order is RegisterEvent,
    /// RemoveAllEventsForSite, RemoveAllEvents, RemoveSpecificEvents, GetEventReceivers,
    /// RegisterSiteEvent.
    /// </summary>
    public IList<Method> Create()
    {
      var returnList = new List<Method>
      {
        CreateRegisterEventMethod(),CreateRemoveAllEventsForSiteMethod(),CreateRemoveAllEventsMethod(),CreateRemoveSpecificEventsMethod(),CreateGetEventReceiversMethod(),CreateRegisterSiteEventMethod()
      };

      return returnList;
    }

    private Method CreateRegisterEventMethod()
    {
      // Five of the six methods, including the removals, use MethodType.Create; only
      // GetEventReceivers is a List method.
      var method = new Method("RegisterEvent")
      {
        Type = MethodType.Create,
        MetaData = { DisplayName = Resources.label_RegisterEvent }
      };

      // Management properties are added to RegisterEvent and the three removal methods, but not to
      // GetEventReceivers or RegisterSiteEvent.
      method.AddManagementProperties();
      method.AddInputProperty(PropertyDefinitions.ListId, true);
      // Takes the plural RemoteReceiverTypes, whereas RegisterSiteEvent takes the singular
      // RemoteReceiverType.
      method.AddInputProperty(PropertyDefinitions.RemoteReceiverTypes, true);
      method.AddInputProperty(PropertyDefinitions.RemoteEventReceiverUrl, true);
      method.AddInputProperty(PropertyDefinitions.ExtraData, true);

      return method;
    }

    private Method CreateRemoveAllEventsForSiteMethod()
    {
      var method = new Method("RemoveAllEventsForSite")
      {
        Type = MethodType.Create,
        MetaData = { DisplayName = Resources.label_RemoveAllEventsForSite }
      };

      // Carries only the management properties, with no list ID or receiver type inputs.
      method.AddManagementProperties();

      return method;
    }

    private Method CreateRemoveAllEventsMethod()
    {
      var method = new Method("RemoveAllEvents")
      {
        Type = MethodType.Create,
        MetaData = { DisplayName = Resources.label_RemoveAllEvents }
      };

      method.AddManagementProperties();
      // Same as RemoveAllEventsForSite plus a list ID, added with the flag true.
      method.AddInputProperty(PropertyDefinitions.ListId, true);

      return method;
    }

    private Method CreateRemoveSpecificEventsMethod()
    {
      var method = new Method("RemoveSpecificEvents")
      {
        Type = MethodType.Create,
        MetaData = { DisplayName = Resources.label_RemoveSpecificEvent }
      };

      method.AddManagementProperties();
      method.AddInputProperty(PropertyDefinitions.ListId, true);
      // Unlike RegisterEvent, it takes no receiver URL or extra data, only the list and the
      // receiver types.
      method.AddInputProperty(PropertyDefinitions.RemoteReceiverTypes, true);
      return method;
    }

    private Method CreateGetEventReceiversMethod()
    {
      // The only List method; its eight return properties describe each receiver returned.
      var method = new Method("GetEventReceivers")
      {
        Type = MethodType.List,
        MetaData = { DisplayName = Resources.label_GetEventReceivers }
      };

      // SubSiteRelativeUrl is added with the flag false, unlike ListId, which gets true.
      method.AddInputProperty(PropertyDefinitions.SubSiteRelativeUrl, false);
      method.AddInputProperty(PropertyDefinitions.ListId, true);

      method.AddReturnProperty(PropertyDefinitions.EventReceiverId);
      method.AddReturnProperty(PropertyDefinitions.HostId);
      method.AddReturnProperty(PropertyDefinitions.SiteId);
      method.AddReturnProperty(PropertyDefinitions.EventReceiverName);
      method.AddReturnProperty(PropertyDefinitions.Synchronization);
      method.AddReturnProperty(PropertyDefinitions.SequenceNumber);
      method.AddReturnProperty(PropertyDefinitions.EventReceiverType);
      method.AddReturnProperty(PropertyDefinitions.RemoteEventReceiverUrl);

      return method;
    }

    private Method CreateRegisterSiteEventMethod()
    {
      var method = new Method("RegisterSiteEvent")
      {
        Type = MethodType.Create,
        MetaData = { DisplayName = Resources.label_RegisterSiteEvent }
      };

      // With a dynamic configuration, the site URL is created as a method parameter. Otherwise a
      // SubSiteRelativeUrl input property is added with the flag false.
      if (SharePointService.Configuration.Dynamic)
      {
        method.MethodParameters.Create(ServiceObjectHelper.SiteUrlParameter());
      }
      else
      {
        method.AddInputProperty(PropertyDefinitions.SubSiteRelativeUrl, false);
      }

      // The singular receiver type and the receiver URL are added with the flag true in both
      // configurations.
      method.AddInputProperty(PropertyDefinitions.RemoteReceiverType, true);
      method.AddInputProperty(PropertyDefinitions.RemoteEventReceiverUrl, true);

      return method;
    }
  }
}
