/*
 * Registers, replaces and removes SharePoint remote event receivers on lists and webs through the
 * client object model. Each receiver is named with a fixed prefix plus its event type, so later
 * calls can pick out their own receivers among others on the same target. Most public entry points
 * validate their arguments, load the target's EventReceivers collection in one ExecuteQuery, queue
 * adds or DeleteObject calls against it, and send them in a second ExecuteQuery. An existing
 * receiver of the same type is replaced by deleting it and adding a new definition rather than
 * editing it. Methods taking an IClientExecutionPlanContext read their inputs from its PlanData
 * and, apart from required loads, run a query only when IsTerminal is set, leaving batching to the
 * caller. A separate path builds an XML body and posts it over HTTP to a web service, once per
 * event type.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Xml.Linq;
using System.Collections.Generic;

using Microsoft.SharePoint.Client;
using SourceCode.SharePoint15.Client;
using EventReceiverType = Microsoft.SharePoint.Client.EventReceiverType;
using System.Text;
using System.Web;
using SourceCode.SharePoint15.Client.Properties;

namespace SourceCode.SharePoint15.Client.CSOMFunctions
{
    // SourceCode.Web (the password helper) would hide the SharePoint web here.
    using Web = Microsoft.SharePoint.Client.Web;

    /// <summary>
    /// Instances built with the parameterless constructor leave _context null. On them only the
    /// pure helpers (name, XML and query-string building) and the plan-context members other than
    /// RegisterEventReceiver can be used, since every other member reaches the server through
    /// _context.
    /// </summary>
    public class RemoteEventReceiverFunctions
    {
        /// <summary>
        /// Supplies the ClientContext used for loads and queries and the SiteUrl used for the web
        /// service path; it is set only by the one-argument constructor.
        /// </summary>
        private readonly Context _context;
        /// <summary>
        /// Every receiver this class creates starts with this prefix, and the lookups match on it
        /// with StartsWith or on the full name from GetRemoteEventReceiverName. Changing it means
        /// receivers created earlier are no longer found by any register or delete path here.
        /// </summary>
        private const string SharePointRemoteEventReceiverName = "CALRELIO Event Receiver";

        public RemoteEventReceiverFunctions(Context context)
        {
            this._context = context;
        }

        public RemoteEventReceiverFunctions()
        {
        }

        ///<summary>
        /// Register a list item event receiver
        ///</summary>
        ///<param name="eventType">Specifies the list event to be registered with the event receiver</param>
        ///<param name="list">Specifies the SharePoint list to registert the event receiver to</param>
        ///<param name="receiverUrl">The URL of the remote event receiver that handles the event</param>
        ///<param name="eventReceiverExtraData">Additional convenience data that will be passed to the event receiver</param>
        public void RegisterListItemEventReceiver(int eventType, List list, string receiverUrl, string eventReceiverExtraData)
        {
            //Validate eventType
            if (_context.ClientContext.ServerVersion.Major > 14 && !Enum.IsDefined(typeof(EventReceiverType), eventType))
            {
                // The enum check only applies when the server major version is above 14. On a
                // version 14 server any integer passes through to registration.
                throw new ArgumentException(Resources.remoteEventReceiverFunctions_ArgumentException_Default, "eventType");
            }

            if (list == null)
            {
                throw new ArgumentException(Resources.remoteEventReceiverFunctions_ArgumentException_Default, "list");
            }

            //Validate receiverUrl
            Uri uri;
            // TryCreate with UriKind.Absolute rejects null, empty and relative strings, so a bare
            // path fails while a full http or https address passes. The parsed Uri itself is not
            // used further.
            if (!Uri.TryCreate(receiverUrl, UriKind.Absolute, out uri))
            {
                throw new ArgumentException(Resources.remoteEventReceiverFunctions_ArgumentException_MalformedURL, "receiverUrl");
            }

            // Wraps the single type in a one-item list so both overloads share the same
            // add-or-replace logic.
            RegisterListItemEventReceiverInternal(new List<int> { eventType }, list, receiverUrl, eventReceiverExtraData);
        }

        ///<summary>
        /// Register a list item event receiver
        ///</summary>
        ///<param name="eventTypes">Specifies the list events to be registered with the event receiver</param>
        ///<param name="list">Specifies the SharePoint list to registert the event receiver to</param>
        ///<param name="receiverUrl">The URL of the remote event receiver that handles the event</param>
        ///<param name="eventReceiverExtraData">Additional convenience data that will be passed to the event receiver</param>
        public void RegisterListItemEventReceiver(List<int> eventTypes, List list, string receiverUrl, string eventReceiverExtraData)
        {
            if (eventTypes == null)
            {
                throw new ArgumentException(Resources.remoteEventReceiverFunctions_ArgumentException_Default, "eventTypes");
            }

            //Validate eventTypes
            foreach (var eventType in eventTypes)
            {
                // Unlike the single-type overload, every entry is checked against
                // EventReceiverType regardless of server version. One undefined value rejects the
                // whole list before anything is loaded or sent.
                if (!Enum.IsDefined(typeof(EventReceiverType), eventType))
                {
                    throw new ArgumentException(Resources.remoteEventReceiverFunctions_ArgumentException_Default, "eventTypes");
                }
            }

            if (list == null)
            {
                throw new ArgumentException(Resources.remoteEventReceiverFunctions_ArgumentException_Default, "list");
            }

            //Validate receiverUrl
            Uri uri;
            if (!Uri.TryCreate(receiverUrl, UriKind.Absolute, out uri))
            {
                throw new ArgumentException(Resources.remoteEventReceiverFunctions_ArgumentException_MalformedURL, "receiverUrl");
            }

            // An empty list passes validation but makes no server call at all.
            if (eventTypes.Count > 0)
            {
                RegisterListItemEventReceiverInternal(eventTypes, list, receiverUrl, eventReceiverExtraData);
            }
        }

        /// <summary>
        /// Uses one round trip to load the list's receivers. For each requested type it then queues
        /// either a new definition or a delete-and-re-add, and sends all queued changes in one
        /// final ExecuteQuery.
        /// </summary>
        internal void RegisterListItemEventReceiverInternal(List<int> eventTypes, List list, string receiverUrl, string eventReceiverExtraData)
        {
            var listCurrentEventReceivers = list.EventReceivers;
            // Load must be queued and executed before filtering, because until the query returns
            // the collection has no items and the LINQ filter below would see nothing.
            _context.ClientContext.Load(list.EventReceivers);
            _context.ClientContext.ExecuteQuery();

            // Only receivers whose names begin with the class prefix count. Receivers created by
            // other code for the same event type neither trigger the update branch nor get
            // replaced.
            var listRemoteEventReceivers =
                listCurrentEventReceivers.ToList().Where(
                    e =>
                    e.ReceiverName.StartsWith(SharePointRemoteEventReceiverName,
                                              StringComparison.OrdinalIgnoreCase));
            var currentEventReceiversTypes = new List<int>();
            // Types are collected as ints to match the int list passed in, so a requested value
            // that equals an existing prefixed receiver's type takes the update branch.
            listRemoteEventReceivers.ToList().ForEach(c => currentEventReceiversTypes.Add((int)c.EventType));

            foreach (var eventType in eventTypes)
            {
                // The branch choice uses the prefix match above. The delete inside the update
                // branch, however, needs the exact generated name as well as the type.
                if (!currentEventReceiversTypes.Contains(eventType))
                {
                    RegisterListItemEventReceiverInternal15(eventType, list, receiverUrl);
                }
                else
                {
                    UpdateListItemEventReceiverInternal15(eventType, list, receiverUrl);
                }
            }

            // Sends every queued add and DeleteObject in one batch; nothing queued by the
            // Internal15 helpers reaches the server before this call.
            _context.ClientContext.ExecuteQuery();
        }

        /// <summary>
        /// Reads the list, types, URL and extra data from PlanData and runs the full validating
        /// list overload. That overload executes its queries at once regardless of IsTerminal, and
        /// it works through this instance's _context rather than the plan's context.
        /// </summary>
        public void RegisterEventReceiver(IClientExecutionPlanContext clientExecutionPlanContext)
        {
            var d = clientExecutionPlanContext.PlanData;

            List<int> eventTypes = d.EventReceiverTypes;
            List list = d.List;
            string receiverUrl = d.RemoteEventReceiverUrl;
            string data = d.ExtraData;

            RegisterListItemEventReceiver(eventTypes, list, receiverUrl, data);
        }

        /// <summary>
        /// Filters list.EventReceivers locally, so the caller must already have loaded that
        /// collection, as RegisterListItemEventReceiverInternal does. It queues a delete of the
        /// first receiver with the exact generated name and the given type, then queues a fresh
        /// definition with the new URL; nothing is sent here.
        /// </summary>
        internal void UpdateListItemEventReceiverInternal15(int eventType, List list, string newReceiverUrl)
        {
            var eventReceiverName = GetRemoteEventReceiverName(eventType);
            var listExistingRemoteEventReceiver =
                list.EventReceivers.ToList().Where(
                    e =>
                    e.ReceiverName.Equals(eventReceiverName, StringComparison.OrdinalIgnoreCase) &&
                    ((int)e.EventType).Equals(eventType)).ToList();

            //Delete Event Receiver if it already exists
            if (listExistingRemoteEventReceiver.Count > 0)
            {
                // Only the first match is deleted; any further receivers with the same name and
                // type stay in place.
                listExistingRemoteEventReceiver[0].DeleteObject();
            }

            //Create it with the new values
            RegisterListItemEventReceiverInternal15(eventType, list, newReceiverUrl);
        }

        /// <summary>
        /// Queues, without sending, a new definition on the list's receiver collection; the
        /// caller's ExecuteQuery sends it.
        /// </summary>
        internal void RegisterListItemEventReceiverInternal15(int eventType, List list, string receiverUrl)
        {
            var eventReceiverCreationInformation = new EventReceiverDefinitionCreationInformation();
            // The name is "CALRELIO Event Receiver - " followed by the enum name, e.g. "CALRELIO
            // Event Receiver - ItemAdded"; the delete and update lookups rebuild the same string,
            // so the format must stay in step with them.
            eventReceiverCreationInformation.ReceiverName = GetRemoteEventReceiverName(eventType);
            eventReceiverCreationInformation.EventType = (EventReceiverType)eventType;
            // Every receiver this class creates, list or web, gets sequence number 10000.
            // SharePoint runs receivers on the same event in ascending sequence order.
            eventReceiverCreationInformation.SequenceNumber = 10000;
            eventReceiverCreationInformation.ReceiverUrl = receiverUrl;
            // Add only queues the creation; the definition exists on the server after the next
            // ExecuteQuery on this context.
            list.EventReceivers.Add(eventReceiverCreationInformation);
        }

        /// <summary>
        /// Posts one request per event type to a web service under the site URL instead of using
        /// the client object model. Each body carries the sequence number and synchronization mode
        /// read from resources, plus the list id, site URL, receiver URL and extra data.
        /// </summary>
        internal void RegisterListItemEventReceiverInternal14(List<int> eventTypes, List list, string receiverUrl, string eventReceiverExtraData)
        {
            // The service address is the site URL followed by the service path and method name
            // held in resources.
            var serviceUrl = string.Format("{0}/{1}/{2}",
                _context.SiteUrl.EndsWith("/")
                    ? _context.SiteUrl
                    : _context.SiteUrl + "/",
                Resources.EventReceiverWebServiceUrl,
                Resources.RegisterEventReceiverMethodName);

            foreach (var eventType in eventTypes)
            {
                // A new request is built for each type because an HttpWebRequest can be sent only
                // once. The process's default credentials authenticate it.
                var request = CreateWebRequest(serviceUrl, "POST", "application/xml; charset=utf-8", CredentialCache.DefaultCredentials);

                // int.Parse throws if the sequence-number resource is not an integer. The Type
                // element carries the event type as an invariant-culture number, while the
                // receiver name uses the enum name when one is defined.
                var requestBody = BuildEventReceiverDefinitionInfoRequestBody(GetRemoteEventReceiverName(eventType), int.Parse(Resources.EventReceiverSequenceNumber), Resources.EventReceiverSynchronization, eventType.ToString(CultureInfo.InvariantCulture), list.Id, _context.SiteUrl, receiverUrl, eventReceiverExtraData).ToString();
                using (var stream = request.GetRequestStream())
                {
                    // Writes the body as UTF-8 bytes, matching the charset named in the content
                    // type.
                    stream.Write(Encoding.UTF8.GetBytes(requestBody.ToString(CultureInfo.InvariantCulture)), 0, Encoding.UTF8.GetByteCount(requestBody));
                }

                // GetResponse throws a WebException on an HTTP error status, which ends the loop
                // before the remaining types are posted.
                using (var response = request.GetResponse() as HttpWebResponse)
                {
                    if (response == null)
                    {
                        continue;
                    }

                    using (var responseStream = response.GetResponseStream())
                    {
                        if (responseStream == null)
                        {
                            continue;
                        }

                        using (var reader = new StreamReader(responseStream))
                        {
                            // The response body is read to its end and discarded; only the absence
                            // of an exception marks a type as sent.
                            reader.ReadToEnd();
                        }
                    }
                }
            }
        }

        ///<summary>
        /// Register a site event receiver
        ///</summary>
        ///<param name="eventType">Specifies the site event to be registered with the event receiver</param>
        ///<param name="receiverUrl">The URL of the remote event receiver that handles the event</param>
        public void RegisterSiteEventReceiver(EventReceiverType eventType, string receiverUrl)
        {
            // Null or empty is rejected with the default message before the format check, so those
            // cases get a different message from a relative URL.
            if (string.IsNullOrEmpty(receiverUrl))
            {
                throw new ArgumentException(Resources.remoteEventReceiverFunctions_ArgumentException_Default, "receiverUrl");
            }

            Uri uri;
            if (!Uri.TryCreate(receiverUrl, UriKind.Absolute, out uri))
            {
                throw new ArgumentException(Resources.remoteEventReceiverFunctions_ArgumentException_MalformedURL, "receiverUrl");
            }

            // Goes through the multi-type overload, which repeats the same URL checks before
            // registering.
            RegisterSiteEventReceiver(new List<EventReceiverType> { eventType }, receiverUrl);
        }

        ///<summary>
        /// Register a site event receiver
        /// This method should be used at site collection scope to register all events of interest
        ///</summary>
        ///<param name="eventTypes">Specifies the site events to be registered with the event receiver</param>
        ///<param name="receiverUrl">The URL of the remote event receiver that handles the event</param>
        public void RegisterSiteEventReceiver(IEnumerable<EventReceiverType> eventTypes, string receiverUrl)
        {
            if (eventTypes == null)
            {
                throw new ArgumentException(Resources.remoteEventReceiverFunctions_ArgumentException_Default, "eventTypes");
            }

            if (string.IsNullOrEmpty(receiverUrl))
            {
                throw new ArgumentException(Resources.remoteEventReceiverFunctions_ArgumentException_Default, "receiverUrl");
            }

            Uri uri;
            if (!Uri.TryCreate(receiverUrl, UriKind.Absolute, out uri))
            {
                throw new ArgumentException(Resources.remoteEventReceiverFunctions_ArgumentException_MalformedURL, "receiverUrl");
            }

            // An empty sequence skips the server entirely. Otherwise registration targets the
            // context's root Web only, not its subsites.
            if (eventTypes.Any())
            {
                RegisterSiteEventReceiver(_context.ClientContext.Web, eventTypes, receiverUrl);
            }
        }

        /// <summary>
        /// Follows the same load, prefix-match and add-or-replace flow as the list version, but on
        /// a web's receiver collection, with types compared as EventReceiverType values instead of
        /// ints.
        /// </summary>
        private void RegisterSiteEventReceiver(Web web, IEnumerable<EventReceiverType> eventTypes, string receiverUrl)
        {
            var siteEventReceivers = web.EventReceivers;
            _context.ClientContext.Load(siteEventReceivers);
            _context.ClientContext.ExecuteQuery();

            var siteRemoteEventReceivers =
                siteEventReceivers.ToList().Where(
                    e =>
                    e.ReceiverName.StartsWith(SharePointRemoteEventReceiverName,
                                              StringComparison.OrdinalIgnoreCase));
            var currentEventReceiversTypes = new List<EventReceiverType>();
            siteRemoteEventReceivers.ToList().ForEach(c => currentEventReceiversTypes.Add(c.EventType));

            foreach (EventReceiverType eventType in eventTypes)
            {
                if (currentEventReceiversTypes.Contains(eventType))
                {
                    UpdateSiteEventReceiver(siteEventReceivers, eventType, receiverUrl);
                }
                else
                {
                    RegisterSiteEventReceiver(siteEventReceivers, eventType, receiverUrl);
                }
            }

            // Queues an Update on the context's root Web, then sends the adds, deletes and that
            // update in one ExecuteQuery.
            _context.ClientContext.Web.Update();
            _context.ClientContext.ExecuteQuery();
        }

        /// <summary>
        /// Walks the subsite tree depth-first, registering on each child before descending into it.
        /// Webs whose WebTemplate equals "App" in any letter case are skipped along with all their
        /// descendants. Each visited web costs three round trips: one to list its children and two
        /// in the per-web registration.
        /// </summary>
        private void RegisterSiteEventReceiverOnSubsites(Web web, IEnumerable<EventReceiverType> eventTypes, string receiverUrl)
        {
            foreach (var subSite
              in
                GetSubSites(web)
                .Where(subSite => !StringComparer.OrdinalIgnoreCase.Equals(subSite.WebTemplate, "App"))
              )
            {
                RegisterSiteEventReceiver(subSite, eventTypes, receiverUrl);

                RegisterSiteEventReceiverOnSubsites(subSite, eventTypes, receiverUrl);
            }
        }

        /// <summary>
        /// Removes this class's receiver of the plan's EventType from the plan context's root Web,
        /// then from every subsite reached through GetSubSites, all through the plan's
        /// ClientContext.
        /// </summary>
        public void DeleteSiteCollectionEventReceiver(IClientExecutionPlanContext clientExecutionPlanContext)
        {
            var d = clientExecutionPlanContext.PlanData;
            
            var eventType = d.EventType;

            //Delete the site event receivers
            DeleteSiteEventReceiver(clientExecutionPlanContext.Context.ClientContext.Web, eventType, clientExecutionPlanContext);

            //Recursively go through the sites collections to delete the event receivers
            DeleteSubSitesSiteEventReceiver(clientExecutionPlanContext.Context.ClientContext.Web, eventType, clientExecutionPlanContext);
        }

        /// <summary>
        /// Same walk as the plan version, but it uses _context and sends each web's deletes
        /// immediately.
        /// </summary>
        public void DeleteSiteCollectionEventReceiver(EventReceiverType eventType)
        {
            //Delete the site event receivers
            DeleteSiteEventReceiver(_context.ClientContext.Web, eventType);

            //Recursively go through the sites collections to delete the event receivers
            DeleteSubSitesSiteEventReceiver(_context.ClientContext.Web, eventType);
        }

        public void DeleteSiteEventReceiver(IClientExecutionPlanContext clientExecutionPlanContext)
        {
            var d = clientExecutionPlanContext.PlanData;

            var eventType = d.EventType;

            // Affects only the root Web; subsites are left untouched.
            DeleteSiteEventReceiver(clientExecutionPlanContext.Context.ClientContext.Web, eventType, clientExecutionPlanContext);
        }

        public void DeleteSiteEventReceiver(EventReceiverType eventType)
        {
            // Affects only the root Web of _context; subsites are left untouched.
            DeleteSiteEventReceiver(_context.ClientContext.Web, eventType);
        }

        /// <summary>
        /// Loading always runs a query because the filter needs the receiver names. The queued
        /// deletes are sent only when IsTerminal is true; otherwise they wait for a later
        /// ExecuteQuery on the same context.
        /// </summary>
        private void DeleteSiteEventReceiver(Web web, EventReceiverType eventType, IClientExecutionPlanContext clientExecutionPlanContext)
        {
            var siteCurrentEventReceivers = web.EventReceivers;
            clientExecutionPlanContext.Context.ClientContext.Load(siteCurrentEventReceivers);
            clientExecutionPlanContext.Context.ClientContext.ExecuteQuery();

            // Matches the exact generated name built from the enum name together with the same
            // type. Prefixed receivers with other suffixes or types are kept.
            siteCurrentEventReceivers.ToList().Where(e => e.ReceiverName.Equals(GetRemoteEventReceiverName(eventType.ToString()), StringComparison.OrdinalIgnoreCase) && e.EventType == (eventType)).ToList().ForEach(c => c.DeleteObject());

            if (clientExecutionPlanContext.IsTerminal)
            {
                clientExecutionPlanContext.Context.ClientContext.ExecuteQuery();
            }
        }

        private void DeleteSiteEventReceiver(Web web, EventReceiverType eventType)
        {
            var siteCurrentEventReceivers = web.EventReceivers;
            _context.ClientContext.Load(siteCurrentEventReceivers);
            _context.ClientContext.ExecuteQuery();

            siteCurrentEventReceivers.ToList().Where(e => e.ReceiverName.Equals(GetRemoteEventReceiverName(eventType.ToString()), StringComparison.OrdinalIgnoreCase) && e.EventType == (eventType)).ToList().ForEach(c => c.DeleteObject());


            // Sends the batch even when no delete was queued.
            _context.ClientContext.ExecuteQuery();
        }


        /// <summary>
        /// IsTerminal is forced true only while fetching subsites, so their query runs now and the
        /// result can be enumerated. The saved value is then restored, so the per-web deletes
        /// follow the caller's batching choice.
        /// </summary>
        private void DeleteSubSitesSiteEventReceiver(Web web, EventReceiverType eventType, IClientExecutionPlanContext clientExecutionPlanContext)
        {
            var awaitCurrent = clientExecutionPlanContext.IsTerminal;
            clientExecutionPlanContext.IsTerminal = true;
            IEnumerable<Web> subSites = GetSubSites(web, clientExecutionPlanContext);
            clientExecutionPlanContext.IsTerminal = awaitCurrent;

            // Recurses depth-first: each subsite's own receivers are handled first, then its
            // children.
            foreach (var subSite in subSites)
            {
                //Delete subsite event receivers
                DeleteSiteEventReceiver(subSite, eventType, clientExecutionPlanContext);

                DeleteSubSitesSiteEventReceiver(subSite, eventType, clientExecutionPlanContext);
            }
        }

        private void DeleteSubSitesSiteEventReceiver(Web web, EventReceiverType eventType)
        {
            // Each GetSubSites call here runs its own query before the loop starts.
            foreach (var subSite in GetSubSites(web))
            {
                //Delete subsite event receivers
                DeleteSiteEventReceiver(subSite, eventType);

                DeleteSubSitesSiteEventReceiver(subSite, eventType);
            }
        }

        /// <summary>
        /// Queues a web-level definition named from the enum's name, with the same sequence number
        /// as list receivers; it is sent by the caller's ExecuteQuery.
        /// </summary>
        internal void RegisterSiteEventReceiver(EventReceiverDefinitionCollection eventReceivers, EventReceiverType eventType, string receiverUrl)
        {
            var eventReceiverCreationInformation = new EventReceiverDefinitionCreationInformation();
            eventReceiverCreationInformation.ReceiverName = GetRemoteEventReceiverName(eventType.ToString());
            eventReceiverCreationInformation.EventType = eventType;
            eventReceiverCreationInformation.SequenceNumber = 10000;
            eventReceiverCreationInformation.ReceiverUrl = receiverUrl;
            eventReceivers.Add(eventReceiverCreationInformation);
        }

        /// <summary>
        /// Expects eventReceivers to be already loaded, since it filters them locally. Like the
        /// list version, it queues a delete of the first exact name-and-type match and then an add
        /// with the new URL.
        /// </summary>
        internal void UpdateSiteEventReceiver(EventReceiverDefinitionCollection eventReceivers, EventReceiverType eventType, string newReceiverUrl)
        {
            var eventReceiverName = GetRemoteEventReceiverName(eventType.ToString());
            var listExistingRemoteEventReceiver =
                eventReceivers.ToList().Where(
                    e => e.ReceiverName.Equals(eventReceiverName, StringComparison.OrdinalIgnoreCase) &&
                         (e.EventType).Equals(eventType)).ToList();

            //If the event receiver already exists for the location we want to update then we will just delete it and create a new one that does what we want
            if (listExistingRemoteEventReceiver.Count > 0)
            {
                listExistingRemoteEventReceiver[0].DeleteObject();
            }

            RegisterSiteEventReceiver(eventReceivers, eventType, newReceiverUrl);
        }

        /// <summary>
        /// Builds a query for child webs on which the current user has ManageLists permission,
        /// loading WebTemplate with them. The result is filled only after an ExecuteQuery, which
        /// runs here only when IsTerminal is true.
        /// </summary>
        private IEnumerable<Web> GetSubSites(Web web, IClientExecutionPlanContext clientExecutionPlanContext)
        {
            if (web == null) throw new ArgumentNullException("web");

            var managewebsPermission = new BasePermissions();
            // Webs where the user lacks ManageLists are never returned, so the recursive walks
            // never visit them or anything beneath them.
            managewebsPermission.Set(PermissionKind.ManageLists);

            var subSites =
              clientExecutionPlanContext.Context.ClientContext.LoadQuery(
                web.Webs
                .Where(w => w.DoesUserHavePermissions(managewebsPermission).Value)
                .Include(w => w.WebTemplate)
                );

            if (clientExecutionPlanContext.IsTerminal)
            {
                clientExecutionPlanContext.Context.ClientContext.ExecuteQuery();
            }

            // The returned sequence holds no webs until the query has run, which is why
            // DeleteSubSitesSiteEventReceiver forces IsTerminal for this call.
            return subSites;
        }

        /// <summary>
        /// Applies the same permission filter and template include as the plan version, but always
        /// runs the query immediately through _context.
        /// </summary>
        private IEnumerable<Web> GetSubSites(Web web)
        {
            if (web == null) throw new ArgumentNullException("web");

            var managewebsPermission = new BasePermissions();
            managewebsPermission.Set(PermissionKind.ManageLists);

            var subSites =
                _context.ClientContext.LoadQuery(
                    web.Webs
                    .Where(w => w.DoesUserHavePermissions(managewebsPermission).Value)
                    .Include(w => w.WebTemplate)
                    );

            _context.ClientContext.ExecuteQuery();

            return subSites;
        }

        ///<summary>
        /// Delete all event receivers of the ones register by this application
        ///</summary>
        ///<param name="list">Specifies the SharePoint list to delete the event receivers on</param>
        public void DeleteAllEventReceivers(List list)
        {
            if (list == null)
            {
                throw new ArgumentException(Resources.remoteEventReceiverFunctions_ArgumentException_Default, "list");
            }

            var listCurrentEventReceivers = list.EventReceivers;
            _context.ClientContext.Load(list.EventReceivers);
            _context.ClientContext.ExecuteQuery();

            var remoteEventReceivers = new List<EventReceiverDefinition>();

            foreach (var eventReceiversDefinition in listCurrentEventReceivers)
            {
                // This test is case-sensitive and includes the separator, unlike the
                // case-insensitive prefix tests elsewhere. Only names in the exact generated form
                // are deleted, whatever their event type.
                if (eventReceiversDefinition.ReceiverName.StartsWith("CALRELIO Event Receiver - "))
                {
                    remoteEventReceivers.Add(eventReceiversDefinition);
                }
            }

            // With no matches, no second query is made.
            if (remoteEventReceivers.Count > 0)
            {
                remoteEventReceivers.ForEach(c => c.DeleteObject());
                _context.ClientContext.ExecuteQuery();
            }
        }

        /// <summary>
        /// Delete an event receiver of a specified type
        /// </summary>
        /// <param name="eventType">Specifies the List event type for the Event Receiver to be deleted from the list.</param>
        /// <param name="list">The SharePoint list to remove the event receiver from</param>
        public void DeleteEventReceiver(int eventType, List list)
        {
            //Validate eventType
            if (_context.ClientContext.ServerVersion.Major > 14 && !Enum.IsDefined(typeof(EventReceiverType), eventType))
            {
                // As with registration, the enum check runs only on servers above version 14.
                throw new ArgumentException(Resources.remoteEventReceiverFunctions_ArgumentException_Default, "eventType");
            }

            if (list == null)
            {
                throw new ArgumentException(Resources.remoteEventReceiverFunctions_ArgumentException_Default, "list");
            }

            var listCurrentEventReceivers = list.EventReceivers;
            _context.ClientContext.Load(list.EventReceivers);
            _context.ClientContext.ExecuteQuery();

            // The load above has already run, so the filter inside sees the real receivers.
            DeleteEventReceiverInternal(eventType, listCurrentEventReceivers);
        }

        /// <summary>
        /// Delete an event receiver of a specified type
        /// </summary>
        /// <param name="eventTypes">Specifies the List event types for the Event Receivers to be deleted from the list.</param>
        /// <param name="list">The SharePoint list to remove the event receivers from</param>
        public void DeleteEventReceiver(List<int> eventTypes, List list)
        {
            if (eventTypes == null)
            {
                throw new ArgumentException(Resources.remoteEventReceiverFunctions_ArgumentException_Default, "eventTypes");
            }

            if (list == null)
            {
                throw new ArgumentException(Resources.remoteEventReceiverFunctions_ArgumentException_Default, "list");
            }

            // An empty type list returns without loading or querying.
            if (eventTypes.Count > 0)
            {
                var listCurrentEventReceivers = list.EventReceivers;
                _context.ClientContext.Load(list.EventReceivers);
                _context.ClientContext.ExecuteQuery();

                DeleteEventReceiverInternal(eventTypes, listCurrentEventReceivers);
            }
        }

        /// <summary>
        /// Queues deletes for every receiver with the exact generated name and type, then sends
        /// them. An undefined int still casts and produces a name with a numeric suffix.
        /// </summary>
        internal void DeleteEventReceiverInternal(int eventType, EventReceiverDefinitionCollection listCurrentEventReceivers)
        {
            var eventTypeToDelete = (EventReceiverType)eventType;
            listCurrentEventReceivers.ToList().Where(e => e.ReceiverName.Equals(GetRemoteEventReceiverName(eventType), StringComparison.OrdinalIgnoreCase) && e.EventType == eventTypeToDelete).ToList().ForEach(c => c.DeleteObject());

            _context.ClientContext.ExecuteQuery();
        }

        /// <summary>
        /// Unlike the single-type path, this deletes any receiver whose name starts with the prefix
        /// and whose type is in the list, whatever the rest of its name.
        /// </summary>
        internal void DeleteEventReceiverInternal(List<int> eventTypes, EventReceiverDefinitionCollection listCurrentEventReceivers)
        {
            foreach (var eventReceiverDefinition in listCurrentEventReceivers.ToList().Where(e => e.ReceiverName.StartsWith(SharePointRemoteEventReceiverName, StringComparison.OrdinalIgnoreCase)))
            {
                foreach (var eventType in eventTypes)
                {
                    var type = (EventReceiverType)eventType;
                    if (!eventReceiverDefinition.EventType.Equals(type))
                    {
                        continue;
                    }

                    eventReceiverDefinition.DeleteObject();

                    // Stops at the first matching type, so DeleteObject is queued once per
                    // receiver even if the type list holds duplicates.
                    break;
                }
            }

            // Sends the batch even when nothing was queued.
            _context.ClientContext.ExecuteQuery();
        }

        /// <summary>
        /// Gets a list of event receivers for a list
        /// </summary>
        /// <param name="list">The List to load the event receivers from</param>
        /// <returns></returns>
        public IEnumerable<EventReceiverDefinition> GetEventReceivers(List list)
        {
            // Loads the list's receivers in one round trip and returns the whole collection,
            // including receivers not created by this class.
            var listCurrentEventReceivers = list.EventReceivers;
            _context.ClientContext.Load(list.EventReceivers);
            _context.ClientContext.ExecuteQuery();

            return listCurrentEventReceivers;
        }

        /// <summary>
        /// Reads the list from PlanData and queues no Load, so the collection holds items only if
        /// the caller already loaded it on that context. A query runs here only when IsTerminal is
        /// true.
        /// </summary>
        public IEnumerable<EventReceiverDefinition> GetEventReceivers(IClientExecutionPlanContext clientExecutionPlanContext)
        {
            var d = clientExecutionPlanContext.PlanData;

            List list = d.List;

            var listCurrentEventReceivers = list.EventReceivers;

            if (clientExecutionPlanContext.IsTerminal)
            {
                clientExecutionPlanContext.Context.ClientContext.ExecuteQuery();
            }

            return listCurrentEventReceivers;
        }

        /// <summary>
        /// Casting an int to an enum never throws, so an undefined value gives its numeric text,
        /// e.g. 99 yields "CALRELIO Event Receiver - 99".
        /// </summary>
        internal string GetRemoteEventReceiverName(int eventType)
        {
            string strEventType = string.Empty;

            try
            {
                strEventType = ((EventReceiverType)eventType).ToString();
            }
            catch
            {
                strEventType = eventType.ToString();
            }

            return GetRemoteEventReceiverName(strEventType);
        }

        internal string GetRemoteEventReceiverName(string eventType)
        {
            // List paths reach this through the int overload and site paths through an enum
            // ToString call, so a defined type gets the same name either way: the prefix, a spaced
            // dash, then the enum name, such as ItemAdded.
            return string.Format("{0} - {1}", SharePointRemoteEventReceiverName, eventType);
        }

        /// <summary>
        /// Convenience overload for remote receivers; it sends the Assembly and Class elements
        /// empty.
        /// </summary>
        internal XElement BuildEventReceiverDefinitionInfoRequestBody(string eventReceiverName, int sequenceNumber,
                                                                    string synchronization,
                                                                    string eventReceiverType, Guid listId,
                                                                    string siteUrl, string receiverUrl,
                                                                    string eventReceiverExtraData)
        {
            return BuildEventReceiverDefinitionInfoRequestBody(string.Empty, string.Empty, eventReceiverName, sequenceNumber,
                                                               synchronization, eventReceiverType, listId, siteUrl,
                                                               receiverUrl, eventReceiverExtraData);
        }

        /// <summary>
        /// Builds a namespaced EventReceiverDefinitionInfo root whose EventReceiverDefinition child
        /// holds Assembly, Class, Data, Name, SequenceNumber, Synchronization and Type, followed by
        /// ListId, RemoteEventServiceUrl and SiteUrl. Element order follows the Add calls.
        /// </summary>
        internal XElement BuildEventReceiverDefinitionInfoRequestBody(string assemblyName, string className,
                                                                    string eventReceiverName, int sequenceNumber,
                                                                    string synchronization,
                                                                    string eventReceiverType, Guid listId,
                                                                    string siteUrl, string receiverUrl,
                                                                    string eventReceiverExtraData)
        {
            XNamespace ns = "http://www.vendor.example/SourceCode.SharePoint14.Core/EventReceiverService/2013/01";
            var nsAttribute = new XAttribute("xmlns", ns);
            var rootElement = new XElement(ns + "EventReceiverDefinitionInfo");
            rootElement.Add(nsAttribute);

            //Event reciver definition elements
            var evtReciverDefinition = new XElement(ns + "EventReceiverDefinition");
            evtReciverDefinition.Add(nsAttribute);

            var erdiAssembly = new XElement(ns + "Assembly");
            // Setting Value stores plain text, so characters such as & or < in extra data, names
            // or URLs are escaped when the element is serialized.
            erdiAssembly.Value = assemblyName;
            evtReciverDefinition.Add(erdiAssembly);

            var erdiClass = new XElement(ns + "Class");
            erdiClass.Value = className;
            evtReciverDefinition.Add(erdiClass);

            var erdiData = new XElement(ns + "Data");
            erdiData.Value = eventReceiverExtraData;
            evtReciverDefinition.Add(erdiData);

            var erdiName = new XElement(ns + "Name");
            erdiName.Value = eventReceiverName;
            evtReciverDefinition.Add(erdiName);

            var erdiSequenceNumber = new XElement(ns + "SequenceNumber");
            erdiSequenceNumber.Value = sequenceNumber.ToString(CultureInfo.InvariantCulture);
            evtReciverDefinition.Add(erdiSequenceNumber);

            var erdiSynchronization = new XElement(ns + "Synchronization");
            erdiSynchronization.Value = synchronization;
            evtReciverDefinition.Add(erdiSynchronization);

            var erdiType = new XElement(ns + "Type");
            erdiType.Value = eventReceiverType;
            evtReciverDefinition.Add(erdiType);

            rootElement.Add(evtReciverDefinition);

            //List Id
            var erdListId = new XElement(ns + "ListId");
            // Guid.ToString() gives the default hyphenated form without braces.
            erdListId.Value = listId.ToString();
            rootElement.Add(erdListId);

            //Remote Event Service Url
            var erdRemoteEventServiceUrl = new XElement(ns + "RemoteEventServiceUrl");
            erdRemoteEventServiceUrl.Value = receiverUrl;
            rootElement.Add(erdRemoteEventServiceUrl);

            //SiteUrl
            var erdSiteUrl = new XElement(ns + "SiteUrl");
            erdSiteUrl.Value = siteUrl;
            rootElement.Add(erdSiteUrl);

            return rootElement;
        }

        /// <summary>
        /// Only configures method, content type and credentials; nothing goes over the network
        /// until the request stream or response is requested.
        /// </summary>
        private HttpWebRequest CreateWebRequest(string requestUriString, string requestMethod,
                                                    string requestContentType, ICredentials credentials)
        {
            var request = (HttpWebRequest) WebRequest.Create(requestUriString);
            request.Method = requestMethod;
            request.ContentType = requestContentType;
            request.Credentials = credentials;
            return request;
        }

        internal string SetReceiverUrlQueryStringParamters(string baseUrl, Dictionary<string, string> queryStringParamters)
        {
            // Any query string already on baseUrl is replaced by the one built below, not merged
            // with it.
            var builder = new UriBuilder(baseUrl);

            // ParseQueryString on an empty string gives an empty collection whose ToString
            // URL-encodes names and values, so keys a=1 and b="x y" produce the query a=1&b=x+y.
            var queryStringValues = HttpUtility.ParseQueryString(string.Empty);
            foreach (var queryStringParamter in queryStringParamters)
            {
                // Dictionary keys are unique, so each parameter appears once, in the dictionary's
                // enumeration order.
                queryStringValues.Add(queryStringParamter.Key, queryStringParamter.Value);
            }

            builder.Query = queryStringValues.ToString();

            return builder.ToString();
        }
    }
}
