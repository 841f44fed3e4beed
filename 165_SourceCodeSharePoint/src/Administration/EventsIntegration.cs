using System;
using System.Collections.Generic;
using System.Web;
using System.Security.Principal;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.Administration;
using SourceCode.SharePoint.Workflow.Integration;

namespace SourceCode.SharePoint.Administration
{
    /// <summary>
    /// Class aimed at handling the item event related tasks for the K2SP
    /// administration tool.
    /// </summary>
    public class EventsIntegration : IDisposable
    {
        #region Properties

        private SPEventReceiverDefinition[] _eventReceiverDefinitions;

        /// <summary>
        /// Gets or sets the event receiver definitions.
        /// </summary>
        /// <value>
        /// The event receiver definitions.
        /// </value>
        public SPEventReceiverDefinition[] EventReceiverDefinitions
        {
            get { return _eventReceiverDefinitions; }
            set { _eventReceiverDefinitions = value; }
        }

        private K2SPContext _context;

        #endregion

        #region Constructors & Dispose
        /// <summary>
        /// Constructor, uses the supplied context to initialize and find the correct web
        /// </summary>
        /// <param name="currentContext"></param>
        public EventsIntegration(K2SPContext currentContext)
        {
            _context = currentContext;
            // A context without a site cannot be used. When no web is set, the root web is opened
            // and stored back on the shared context object.
            if (_context.Site == null)
                throw new Exception("The calling assembly is not running in the context of a WSS site. Use the overloaded constructor and pass in the SiteURL required.");

            if (_context.Web == null)
                _context.Web = _context.Site.OpenWeb("/");

            // The snapshot is taken once here, and the Get...Events methods filter this snapshot
            // rather than querying the lists again.
            _eventReceiverDefinitions = GetSiteK2Events();
        }

        /// <summary>
        /// Releases the event receiver definitions held by this instance.
        /// </summary>
        public void Dispose()
        {
            // Only the cached array is dropped. The context and the web opened in the constructor
            // are not disposed here.
            _eventReceiverDefinitions = null;
        }

        #endregion

        #region Events

        /// <summary>
        /// Used to retrieve all K2 events that have been registered on the site, irrespective of host lists.
        /// </summary>
        public SPEventReceiverDefinition[] GetSiteK2Events()
        {
            List<SPEventReceiverDefinition> eventDefinitions = new List<SPEventReceiverDefinition>();

            foreach (SPList list in _context.Web.Lists)
            {
                foreach (SPEventReceiverDefinition definition in list.EventReceivers)
                {
                    // K2 receivers are recognised only by the "K2SPItemEvent_" name prefix, and
                    // the same prefix guards deletion further down. The comparison is
                    // culture-sensitive and case-sensitive.
                    if (definition.Name.StartsWith("K2SPItemEvent_"))
                        eventDefinitions.Add(definition);
                }
            }
            return eventDefinitions.ToArray();
        }

        /// <summary>
        /// Used to retrieve all distinct K2 processes that any item event has been deployed for on the specified list.
        /// </summary>
        /// <param name="eventHostId">List identifier for which loook at.</param>
        public string[] GetSelectedListsProcesses(Guid eventHostId)
        {
            List<string> processes = new List<string>();

            // Indexing the list collection by Guid is expected to throw for an unknown Id rather
            // than return null. The null check only covers a null result.
            SPList list = _context.Web.Lists[eventHostId];
            if (list != null)
            {
                K2IntegrationList k2List = new K2IntegrationList(_context);
                // Duplicate process names are collapsed, keeping the order of first appearance.
                foreach (K2IntegrationItem item in k2List.GetIntegrationItemsForList(list.Title))
                {
                    if (!processes.Contains(item.ProcFullName))
                        processes.Add(item.ProcFullName);
                }
            }

            return processes.ToArray();
        }

        /// <summary>
        /// Used to retrieve all distinct K2 processes that any item event has been deployed for on the specified list of the specified web.
        /// </summary>
        /// <param name="webId">Web identifier for which to look at.</param>
        /// <param name="eventHostId">List identifier for which loook at.</param>
        public string[] GetSelectedListsProcesses(Guid webId, Guid eventHostId)
        {
            List<string> processes = new List<string>();

            // The list is resolved on the web identified by webId, which is also passed to the
            // integration lookup.
            using (SPWeb web = _context.Site.OpenWeb(webId))
            {
                SPList list = web.Lists[eventHostId];
                if (list != null)
                {
                    K2IntegrationList k2List = new K2IntegrationList(_context);
                    foreach (K2IntegrationItem item in k2List.GetIntegrationItemsForList(webId, list.Title))
                    {
                        if (!processes.Contains(item.ProcFullName))
                            processes.Add(item.ProcFullName);
                    }
                }
            }

            return processes.ToArray();
        }

        /// <summary>
        /// Used to retrieve all event types associated with a specific list and process.
        /// </summary>
        /// <param name="eventHostId">List identifier for which to look at.</param>
        /// <param name="process">K2 Process fullname string for which to return the events of.</param>
        public SPEventReceiverType[] GetListK2EventsEventTypes(Guid eventHostId, string process)
        {
            List<SPEventReceiverType> types = new List<SPEventReceiverType>();

            SPList list = _context.Web.Lists[eventHostId];
            if (list != null)
            {
                K2IntegrationList k2List = new K2IntegrationList(_context);

                K2IntegrationItem[] schemaItems = k2List.GetIntegrationItemsForList(list.Title);

                // _eventReceiverDefinitions is a snapshot taken in the constructor across all
                // lists of the web. Receivers added or deleted later are not reflected until the
                // property is reassigned.
                foreach (SPEventReceiverDefinition definition in _eventReceiverDefinitions)
                {
                    // No HostId filter is applied here, so a type can be reported because a
                    // receiver of that type exists on any list of the web. Each type appears at
                    // most once in the result.
                    if (!types.Contains(definition.Type) && (!string.IsNullOrEmpty(definition.Data)))
                    {
                        foreach (K2IntegrationItem item in schemaItems)
                        {
                            // Process names are compared case-insensitively by upper-casing both
                            // sides. A null process throws.
                            if (process.ToUpper() == item.ProcFullName.ToUpper())
                            {
                                // The match is against the type's enum name, for example
                                // "ItemAdded", as it appears in the item's Events.
                                if (item.Events.Contains(definition.Type.ToString()))
                                    types.Add(definition.Type);
                            }
                        }
                    }
                }
            }

            return types.ToArray();
        }

        /// <summary>
        /// Used to retrieve all events associated with a specific list and process.
        /// </summary>
        /// <param name="eventHostId">List identifier for which to look at.</param>
        /// <param name="process">K2 Process fullname string for which to return the events of.</param>
        public SPEventReceiverDefinition[] GetListK2EventsEvents(Guid eventHostId, string process)
        {
            List<SPEventReceiverDefinition> returnList = new List<SPEventReceiverDefinition>();

            SPList list = _context.Web.Lists[eventHostId];
            if (list != null)
            {
                K2IntegrationList k2List = new K2IntegrationList(_context);

                // Items are looked up by this web's Id and the list title, so lists with the same
                // title on other webs are not matched.
                K2IntegrationItem[] schemaItems = k2List.GetIntegrationItemsForList(_context.Web.ID, list.Title);

                foreach (SPEventReceiverDefinition definition in _eventReceiverDefinitions)
                {
                    // Only receivers hosted on the requested list and carrying non-empty Data are
                    // considered. The Contains check keeps a definition from being added twice
                    // when several integration items for the same process name its type.
                    if (!returnList.Contains(definition) && definition.HostId == eventHostId && (!string.IsNullOrEmpty(definition.Data)))
                    {
                        if (schemaItems != null)
                        {
                            foreach (K2IntegrationItem item in schemaItems)
                            {
                                if (process.ToUpper() == item.ProcFullName.ToUpper())
                                {
                                    if (item.Events.Contains(definition.Type.ToString()))
                                        returnList.Add(definition);
                                }
                            }
                        }
                    }
                }
            }

            return returnList.ToArray();
        }

        /// <summary>
        /// Remove the K2 events of the specified process from the specified list.
        /// </summary>
        /// <param name="listId">List identifier for which to remove events from.</param>
        /// <param name="fullProcessName">Full name of the process.</param>
        public void RemoveProcessK2EventsFromList(Guid listId, string fullProcessName)
        {
            SPList list = _context.Web.Lists[listId];
            // The matching definitions are collected before the record is removed, because
            // GetListK2EventsEvents matches against the integration records that are about to be
            // deleted.
            SPEventReceiverDefinition[] definitions = GetListK2EventsEvents(listId, fullProcessName);
            // Receivers are deleted only after the process's integration record has been removed.
            // IsEventTypeInUse then sees only the processes that remain on the list.
            if (RemoveItemFromList(_context.Web.ID, list.Title, fullProcessName))
            {
                foreach (SPEventReceiverDefinition definition in definitions)
                {
                    if (definition.Name.StartsWith("K2SPItemEvent_"))
                    {
                        // A receiver of a given type is shared by every process on the list, so it
                        // is kept while any remaining process still lists that event type.
                        if (!IsEventTypeInUse(list.Title, definition.Type.ToString()))
                        {
                            // The receiver is looked up again by Id on this list's collection, so
                            // the delete acts on the list's current collection rather than the
                            // cached definition.
                            list.EventReceivers[definition.Id].Delete();
                            list.Update();
                        }
                    }

                }
            }
        }

        /// <summary>
        /// Determines whether a specific event type is already in use.
        /// </summary>
        /// <param name="listTitle">The list title.</param>
        /// <param name="eventType">Type of the event.</param>
        /// <returns>
        ///   <c>true</c> if [is event type in use] [the specified list title]; otherwise, <c>false</c>.
        /// </returns>
        public bool IsEventTypeInUse(String listTitle, String eventType)
        {
            K2IntegrationList k2List = new K2IntegrationList(_context);
            K2IntegrationItem[] integrationItems = k2List.GetIntegrationItemsForList(_context.Web.ID, listTitle);
            Boolean returnValue = false;

            // Matching compares event names against the remaining integration items for the list
            // in this web. An empty result means the type is no longer in use.
            foreach (K2IntegrationItem item in integrationItems)
            {
                if (item.Events.Contains(eventType))
                {
                    returnValue = true;
                    break;
                }
            }

            return returnValue;
        }

        /// <summary>
        /// Removes the item from list.
        /// </summary>
        /// <param name="webId">The web id.</param>
        /// <param name="listTitle">The list title.</param>
        /// <param name="fullProcessName">Full name of the process.</param>
        /// <returns></returns>
        private bool RemoveItemFromList(Guid webId, String listTitle, string fullProcessName)
        {
            K2IntegrationList k2List = new K2IntegrationList(_context);
            return k2List.RemoveItem(webId, listTitle, fullProcessName);
        }

        /// <summary>
        /// Removes all items from list.
        /// </summary>
        /// <param name="webId">The web id.</param>
        /// <param name="listTitle">The list title.</param>
        /// <returns></returns>
        private bool RemoveAllItemsFromList(Guid webId, String listTitle)
        {
            K2IntegrationList k2List = new K2IntegrationList(_context);
            bool returnValue = false;

            foreach (K2IntegrationItem item in k2List.GetIntegrationItemsForList(webId, listTitle))
            {
                // Stops at the first failed removal, so earlier removals stay done and false is
                // returned.
                returnValue = k2List.RemoveItem(webId, listTitle, item.ProcFullName);

                if (!returnValue)
                    break;
            }

            return returnValue;
        }

        /// <summary>
        /// Remove all K2 events from the specified list.
        /// </summary>
        /// <param name="listId">List identifier for which to remove events from.</param>
        public void RemoveAllK2EventsFromList(Guid listId)
        {
            SPList list = _context.Web.Lists[listId];
            int count = list.EventReceivers.Count;

            // The integration records are removed before any receivers, and only if every removal
            // succeeded. An empty list of records leaves returnValue false, so nothing is deleted.
            // A list with no receivers skips the record removal entirely.
            if (count > 0 && RemoveAllItemsFromList(_context.Web.ID, list.Title))
            {
                // Walks the receiver collection from the highest index down, because deleting an
                // entry shifts the later ones. Going upward would skip the receiver that moves
                // into the deleted slot. Example: with 3 receivers it checks indexes 2, 1 and 0.
                for (int i = count; i > 0; i--)
                {
                    if (list.EventReceivers[i-1].Name.StartsWith("K2SPItemEvent_"))
                    {
                        list.EventReceivers[i-1].Delete();
                        list.Update();
                    }
                    // This decrement is never read after the loop, and the loop bounds come only
                    // from i.
                    count--;
                }
            }
        }

        #endregion
    }

    /// <summary>
    /// Structure defining what events exist on a specific list
    /// </summary>
    public struct K2SPEventDefinitions
    {
        public string ListTitle;
        public Guid ListId;
        public List<K2SPEventProcess> Processes;

        public K2SPEventDefinitions(string listTitle, Guid listId, List<K2SPEventProcess> processes)
        {
            ListTitle = listTitle;
            ListId = listId;
            Processes = processes;
        }
    }

    /// <summary>
    /// Structure defining what processes are used to manage and control event related behaviour.
    /// </summary>
    public struct K2SPEventProcess
    {
        public string Name;
        public int Count;

        public K2SPEventProcess(string name, int count)
        {
            Name = name;
            Count = count;
        }
    }
}
