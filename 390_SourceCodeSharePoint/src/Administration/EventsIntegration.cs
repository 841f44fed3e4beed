/*
 * Finds and removes SharePoint list event receivers whose names start with K2SPItemEvent_,
 * together with the K2IntegrationList entries that tie a list's processes to event types. The
 * constructor binds to a K2SPContext and caches the web's matching receivers. The query methods
 * match those cached receivers against each process's integration items. The removal methods
 * delete integration items first, then delete a receiver only when no remaining item still needs
 * it. The two structs are plain holders for a list with its processes and for a process name with
 * a count.
 */
using System;
using System.Collections.Generic;
using Microsoft.SharePoint;
using SourceCode.SharePoint.Workflow.Integration;

namespace SourceCode.SharePoint.Administration
{
    /// <summary>
    /// Plain holder pairing a list's title and id with the processes attached to it.
    /// </summary>
    public struct K2SPEventDefinitions
    {
        public string ListTitle;
        public Guid ListId;
        public List<K2SPEventProcess> Processes;

        public K2SPEventDefinitions(string listTitle, Guid listId, List<K2SPEventProcess> processes)
        {
            this.ListTitle = listTitle;
            this.ListId = listId;
            this.Processes = processes;
        }
    }

    /// <summary>
    /// Plain holder for a process name and a count.
    /// </summary>
    public struct K2SPEventProcess
    {
        public string Name;
        public int Count;

        public K2SPEventProcess(string name, int count)
        {
            this.Name = name;
            this.Count = count;
        }
    }

    public class EventsIntegration : IDisposable
    {
        /// <summary>
        /// Receivers named K2SPItemEvent_ across all lists of the context web, captured once by the
        /// constructor. The query methods read this snapshot, not the live lists.
        /// </summary>
        private SPEventReceiverDefinition[] _eventReceiverDefinitions;

        private K2SPContext _context = null;

        /// <summary>
        /// Requires a context with a Site and throws otherwise. A missing Web is filled in on the
        /// shared context with the site's root web, so the caller's context object is changed.
        /// </summary>
        public EventsIntegration(K2SPContext currentContext)
        {
            this._context = currentContext;
            if (this._context.Site == null)
            {
                throw new Exception("The calling assembly is not running in the context of a WSS site. Use the overloaded constructor and pass in the SiteURL required.");
            }
            if (this._context.Web == null)
            {
                this._context.Web = this._context.Site.OpenWeb("/");
            }
            this._eventReceiverDefinitions = GetSiteK2Events();
        }

        public SPEventReceiverDefinition[] EventReceiverDefinitions
        {
            get
            {
                return _eventReceiverDefinitions;
            }
            set
            {
                _eventReceiverDefinitions = value;
            }
        }

        /// <summary>
        /// Scans every list of the context web and keeps each receiver whose name begins with
        /// K2SPItemEvent_. A web with no such receivers gives an empty array.
        /// </summary>
        public SPEventReceiverDefinition[] GetSiteK2Events()
        {
            //get all event receivers on the web site
            //look for reference to k2events
            List<SPEventReceiverDefinition> remove = new List<SPEventReceiverDefinition>();
            foreach (SPList siteList in this._context.Web.Lists)
            {
                foreach (SPEventReceiverDefinition receiver in siteList.EventReceivers)
                {
                    if (receiver.Name.StartsWith("K2SPItemEvent_") == true)
                    {
                        remove.Add(receiver);
                    }
                }
            }
            return (remove.ToArray());
        }

        /// <summary>
        /// Returns the distinct process full names from the integration items of the list with this
        /// id, looked up by the list's title. Duplicates are dropped with a case-sensitive check,
        /// so items named A, A and B give A and B.
        /// </summary>
        public string[] GetSelectedListsProcesses(Guid eventHostId)
        {
            List<string> processes = new List<string>();
            SPList selectedList = this._context.Web.Lists[eventHostId];
            if (selectedList != null)
            {
                K2IntegrationList k2il = new K2IntegrationList(this._context);
                K2IntegrationItem[] k2iItems = k2il.GetIntegrationItemsForList(selectedList.Title);
                foreach (K2IntegrationItem k2ii in k2iItems)
                {
                    if (processes.Contains(k2ii.ProcFullName) == false)
                    {
                        processes.Add(k2ii.ProcFullName);

                    }
                }
            }
            return (processes.ToArray());
        }

        /// <summary>
        /// Works like the overload above, but opens the web with webId, disposes it on exit, and
        /// asks for the integration items of that web.
        /// </summary>
        public string[] GetSelectedListsProcesses(Guid webId, Guid eventHostId)
        {
            List<string> processes = new List<string>();
            using (SPWeb web = this._context.Site.OpenWeb(webId))
            {
                SPList selectedList = web.Lists[eventHostId];
                if (selectedList != null)
                {
                    K2IntegrationList k2il = new K2IntegrationList(this._context);
                    K2IntegrationItem[] k2iItems = k2il.GetIntegrationItemsForList(webId, selectedList.Title);
                    foreach (K2IntegrationItem k2ii in k2iItems)
                    {
                        if (processes.Contains(k2ii.ProcFullName) == false)
                            processes.Add(k2ii.ProcFullName);
                    }
                }
            }
            return (processes.ToArray());
        }

        /// <summary>
        /// Returns the distinct event types of cached receivers with non-empty Data for which some
        /// integration item of the list names the process and lists the type's name in its Events.
        /// Process names are compared case-insensitively through ToUpper. Unlike
        /// GetListK2EventsEvents, it does not filter receivers by HostId.
        /// </summary>
        public SPEventReceiverType[] GetListK2EventsEventTypes(Guid eventHostId, string process)
        {
            List<SPEventReceiverType> remove = new List<SPEventReceiverType>();
            SPList selectedList = this._context.Web.Lists[eventHostId];
            if (selectedList != null)
            {
                K2IntegrationList k2il = new K2IntegrationList(this._context);
                K2IntegrationItem[] k2iItems = k2il.GetIntegrationItemsForList(selectedList.Title);
                foreach (SPEventReceiverDefinition receiver in this._eventReceiverDefinitions)
                {
                    if (remove.Contains(receiver.Type) == false)
                    {
                        if (receiver.Data != null && receiver.Data != "")
                        {
                            foreach (K2IntegrationItem k2ii in k2iItems)
                            {
                                if (process.ToUpper() == k2ii.ProcFullName.ToUpper())
                                {
                                    if (k2ii.Events.Contains(receiver.Type.ToString()))
                                    {
                                        remove.Add(receiver.Type);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return (remove.ToArray());
        }

        /// <summary>
        /// Returns the cached receivers hosted on this list, with non-empty Data, whose event type
        /// appears in the Events of an integration item for the process. For example, if that item
        /// lists ItemAdded and ItemUpdated and the list hosts receivers of types ItemAdded and
        /// ItemDeleting, only the ItemAdded receiver is returned.
        /// </summary>
        public SPEventReceiverDefinition[] GetListK2EventsEvents(Guid eventHostId, string process)
        {
            List<SPEventReceiverDefinition> remove = new List<SPEventReceiverDefinition>();
            SPList selectedList = this._context.Web.Lists[eventHostId];
            if (selectedList != null)
            {
                K2IntegrationList k2il = new K2IntegrationList(this._context);
                K2IntegrationItem[] k2iItems = k2il.GetIntegrationItemsForList(this._context.Web.ID, selectedList.Title);
                foreach (SPEventReceiverDefinition receiver in this._eventReceiverDefinitions)
                {
                    if (remove.Contains(receiver) == false)
                    {
                        if (receiver.HostId == eventHostId && receiver.Data != null && receiver.Data != "")
                        {
                            if (k2iItems != null)
                            {
                                foreach (K2IntegrationItem k2ii in k2iItems)
                                {
                                    if (process.ToUpper() == k2ii.ProcFullName.ToUpper())
                                    {
                                        if (k2ii.Events.Contains(receiver.Type.ToString()))
                                        {
                                            remove.Add(receiver);
                                        }
                                    }
                                }
                            }

                        }
                    }
                }
            }
            return (remove.ToArray());
        }

        /// <summary>
        /// Removes the process's integration item for this list, then deletes each of its receivers
        /// whose event type no remaining item still uses. The receivers are gathered before the
        /// item is removed, because afterwards no item for the process remains to match them
        /// against.
        /// </summary>
        public void RemoveProcessK2EventsFromList(Guid listId, string fullProcessName)
        {
            //get the list
            SPList selectedList = this._context.Web.Lists[listId];

            //remove the process from the integration list
            //need to return the events so that we can verify which ones need to be deleted.
            SPEventReceiverDefinition[] rdfs = this.GetListK2EventsEvents(listId, fullProcessName);

            if (this.RemoveItemFromList(this._context.Web.ID, selectedList.Title, fullProcessName))
            {
                //once removed verify if event needs to be removed from event receiver
                foreach (SPEventReceiverDefinition rdf in rdfs)
                {
                    if (rdf.Name.StartsWith("K2SPItemEvent_"))
                    {
                        // A receiver stays when another process still needs its event type. If
                        // processes P and Q both use ItemAdded and P is removed, the ItemAdded
                        // receiver is kept for Q.
                        if (this.IsEventTypeInUse(selectedList.Title, rdf.Type.ToString()) == false)
                        {
                            selectedList.EventReceivers[rdf.Id].Delete();
                            selectedList.Update();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns true as soon as one integration item of the list in the context web lists the
        /// event type. It returns false when none does, including when the list has no items.
        /// </summary>
        public bool IsEventTypeInUse(string listTitle, string eventType)
        {
            K2IntegrationList k2il = new K2IntegrationList(this._context);
            K2IntegrationItem[] k2iItems = k2il.GetIntegrationItemsForList(this._context.Web.ID, listTitle);
            bool wasused = false;
            foreach (K2IntegrationItem k2ii in k2iItems)
            {
                if (k2ii.Events.Contains(eventType))
                {
                    wasused = true;
                    break;
                }
            }
            return (wasused);
        }

        /// <summary>
        /// Removes the single integration item for the process and passes on the result of
        /// K2IntegrationList.RemoveItem.
        /// </summary>
        private bool RemoveItemFromList(Guid webId, string listTitle, string fullProcessName)
        {
            K2IntegrationList k2il = new K2IntegrationList(this._context);
            return (k2il.RemoveItem(webId, listTitle, fullProcessName));
        }

        /// <summary>
        /// Removes every integration item of the list, stopping at the first failed removal.
        /// Because removed starts false, a list with no items also yields false.
        /// </summary>
        private bool RemoveAllItemsFromList(Guid webId, string listTitle)
        {
            K2IntegrationList k2il = new K2IntegrationList(this._context);
            bool removed = false;
            K2IntegrationItem[] k2iItems = k2il.GetIntegrationItemsForList(webId, listTitle);
            foreach (K2IntegrationItem k2ii in k2iItems)
            {
                //remove k2iitem
                removed = k2il.RemoveItem(webId, listTitle, k2ii.ProcFullName);
                if (removed == false)
                {
                    break;
                }
            }
            return (removed);
        }

        /// <summary>
        /// Deletes the receivers named K2SPItemEvent_ only when the list has receivers and every
        /// integration item was removed; other receivers stay. A list without integration items
        /// keeps its receivers, because RemoveAllItemsFromList returns false for it.
        /// </summary>
        public void RemoveAllK2EventsFromList(Guid listId)
        {
            SPList selectedList = this._context.Web.Lists[listId];
            int receiverCount = selectedList.EventReceivers.Count;
            if (receiverCount > 0)
            {
                if (this.RemoveAllItemsFromList(this._context.Web.ID, selectedList.Title))
                {
                    // Indexes run from the last receiver to the first; with three receivers it
                    // checks indexes 2, 1 and 0.
                    for (int i = receiverCount; i > 0; i--)
                    {
                        if (selectedList.EventReceivers[i - 1].Name.StartsWith("K2SPItemEvent_"))
                        {
                            selectedList.EventReceivers[i - 1].Delete();
                            selectedList.Update();
                        }
                        receiverCount--;
                    }
                }
            }
        }

        /// <summary>
        /// Only drops the cached receiver array. The context and its site and web are left to the
        /// caller.
        /// </summary>
        public void Dispose()
        {
            this._eventReceiverDefinitions = null;
        }
    }
}
