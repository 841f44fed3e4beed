/*
 * Registers workflow event receivers on SharePoint lists or content types, and records a workflow
 * list entry for each site and list. Execute sorts the SPEventItems of an EventsObject by site
 * URL. For each distinct site, ignoring case, it collects that site's items, sorts them by list
 * name and handles each distinct list once. For a list, the selected event names of all its items
 * are merged, extended with related events through RetrieveAditionalEvents and FindRelatedEvent,
 * and joined into one comma-separated string. The Add methods turn event names into enum values
 * with GetEvents and call the Events service, and WorkflowIntegration.AddK2WorkflowListItem then
 * stores the settings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SourceCode.DeploymentTasks.SharePoint;
using System.Xml.Serialization;
using SourceCode.SharePoint.WebServices;
using Res = SourceCode.DeploymentTasks.Deployment.SharePoint.Events;
using SourceCode.Workflow.Common.SharePoint.Events;
using SourceCode.Workflow.SharePoint.Common;

namespace SourceCode.DeploymentTasks.SharePoint
{
    /// <summary>
    /// Input for EventsService.Execute. The server names, service site URL and workflow name apply
    /// to every entry in SPEventItems, which holds the per-item site, list, content type and event
    /// settings.
    /// </summary>
    public class EventsObject
    {
        private string _k2ServerName;
        private string _k2ManagementServerName;
        private string _sharepointServiceSiteURL;
        private string _workflowFullName;
        private List<SharePointEventItem> _spEventItems;

        public string K2ServerName
        {
            get { return _k2ServerName; }
            set { _k2ServerName = value; }
        }
        public string K2ManagementServerName
        {
            get { return _k2ManagementServerName; }
            set { _k2ManagementServerName = value; }
        }
        public string SharePointServiceSiteURL
        {
            get { return _sharepointServiceSiteURL; }
            set { _sharepointServiceSiteURL = value; }
        }
        public string WorkflowFullName
        {
            get { return _workflowFullName; }
            set { _workflowFullName = value; }
        }
        /// <summary>
        /// Must be non-null when passed to Execute, which sorts and enumerates it without a check.
        /// Execute sorts it in place, so the caller sees it reordered by site URL afterwards.
        /// </summary>
        public List<SharePointEventItem> SPEventItems
        {
            get { return _spEventItems; }
            set { _spEventItems = value; }
        }
        public EventsObject()
        { }
    }

    /// <summary>
    /// The match ignores case, as the grouping in Execute does.
    /// </summary>
    public class ListFilter
    {
        string listname;
        /// <summary>
        /// Used as a Predicate with List.FindAll. The list name is fixed when the filter is
        /// constructed, so Execute builds one filter per list group.
        /// </summary>
        public bool FilterByList(SharePointEventItem emp)
        {
            return string.Compare(emp.List, listname, true) == 0;
        }
        public ListFilter(string value)
        {
            this.listname = value;
        }
    }

    /// <summary>
    /// The match ignores case, as the upper-casing comparison in Execute does.
    /// </summary>
    public class SiteURLFilter
    {
        string siteURLname;
        public bool FilterBySiteURL(SharePointEventItem emp)
        {
            return string.Compare(emp.SiteURL, siteURLname, true) == 0;
        }
        public SiteURLFilter(string value)
        {
            this.siteURLname = value;
        }
    }

    /// <summary>
    /// Holds no state of its own. Each Execute call works only from the EventsObject it is given.
    /// </summary>
    public class EventsService
    {
        private int CompareBySiteURL(SharePointEventItem emp1, SharePointEventItem emp2)
        {
            return emp1.SiteURL.CompareTo(emp2.SiteURL);
        }

        int CompareCollectionBySiteURL(object obj1, object obj2)
        {
            if (obj1 == null && obj2 == null) return 0;
            else if (obj1 == null) return -1;
            else if (obj2 == null) return 1;
            else if (obj1.GetType().Equals(typeof(SharePointEventItem)))
            {
                return string.Compare(((SharePointEventItem)obj1).SiteURL, ((SharePointEventItem)obj2).SiteURL, true);
            }
            else return 1;
        }

        /// <summary>
        /// Follows the same rules as CompareCollectionBySiteURL but is keyed on List. It orders one
        /// site's items so that items of the same list, ignoring case, are adjacent.
        /// </summary>
        int CompareCollectionByListName(object obj1, object obj2)
        {
            if (obj1 == null && obj2 == null) return 0;
            else if (obj1 == null) return -1;
            else if (obj2 == null) return 1;
            else if (obj1.GetType().Equals(typeof(SharePointEventItem)))
            {
                return string.Compare(((SharePointEventItem)obj1).List, ((SharePointEventItem)obj2).List, true);
            }
            else return 1;
        }

        /// <summary>
        /// Each SharePoint change is made per list group, not per item. If SPEventItems is empty,
        /// nothing runs and no K2 server check happens. An exception from any group is not caught
        /// here, so it ends the loop and propagates after that group's WorkflowIntegration is
        /// disposed.
        /// </summary>
        public void Execute(EventsObject eventsObj)
        {
            string tempListName = string.Empty;
            int ii = 0;
            string eventsSelected = string.Empty;
            // TempSiteURL and tempListName hold the keys of the current site and list groups. They
            // start empty, so the first item with a non-empty key opens a group.
            string TempSiteURL = string.Empty;

            // Sorts the caller's list in place so that items of one site are adjacent. The foreach
            // below relies on this order to start each site group only once.
            eventsObj.SPEventItems.Sort(CompareCollectionBySiteURL);

            foreach (SharePointEventItem eventItem in eventsObj.SPEventItems)
            {
                // After sorting, equal URLs are adjacent, so this is true once per site, ignoring
                // case. The later FindAll also ignores case, so every item of the site is collected.
                if (TempSiteURL.ToUpper() != eventItem.SiteURL.ToUpper())
                {
                    TempSiteURL = eventItem.SiteURL;
                    tempListName = string.Empty;

                    // FindAll applies the filter to the whole list, not just adjacent items, so it
                    // returns every item of this site, kept in the sorted order.
                    Predicate<SharePointEventItem> predicateByCategory = new SiteURLFilter(TempSiteURL).FilterBySiteURL;

                    List<SharePointEventItem> EventItemsByList = eventsObj.SPEventItems.FindAll(predicateByCategory);

                    //Use List.Sort
                    EventItemsByList.Sort(CompareCollectionByListName);

                    foreach (SharePointEventItem innerEventItem in EventItemsByList)
                    {
                        // Grouping by list ignores case, and so does the list filter below.
                        if (innerEventItem.List.ToUpper() != tempListName.ToUpper())
                        {
                            tempListName = innerEventItem.List;
                            // Created per list group from the outer item's site URL, which equals
                            // innerEventItem.SiteURL ignoring case. It is disposed in the finally
                            // below whether the group succeeds or throws.
                            SourceCode.Workflow.SharePoint.Common.WorkflowIntegration workflowIntegration = new SourceCode.Workflow.SharePoint.Common.WorkflowIntegration(eventItem.SiteURL);

                            try
                            {
                                // Because this check sits inside the first list group, an empty K2
                                // server name throws before any receiver is registered or any list
                                // entry written.
                                if (eventsObj.K2ServerName == string.Empty)
                                    throw new Exception(Res.EventsResources.errorK2SeverEmtpy);
                                else
                                {
                                    if (innerEventItem.List != string.Empty)
                                    {
                                        Predicate<SharePointEventItem> predicateByList = new ListFilter(tempListName).FilterByList;

                                        // Filters the site's items again, ignoring case, so every
                                        // item of this list is merged. For example, items on
                                        // "Tasks" and "tasks" form one group.
                                        List<SharePointEventItem> EventsForList = EventItemsByList.FindAll(predicateByList);

                                        eventsSelected = string.Empty;

                                        List<String> eS = new List<string>();
                                        ii = 0;
                                        foreach (SharePointEventItem item in EventsForList)
                                        {
                                            ii++;
                                            // A single item's SelectedEvents may itself hold
                                            // several comma-separated names, and ", " after each
                                            // keeps them separable. For example, "ItemAdded" and
                                            // "ItemUpdating, ItemDeleted" give "ItemAdded,
                                            // ItemUpdating, ItemDeleted, ".
                                            eventsSelected = eventsSelected + item.SelectedEvents + ", ";
                                        }
                                        //Split the string 

                                        foreach (String val in eventsSelected.Split(','))
                                        {
                                            // Trimming and skipping blanks drops the empty piece
                                            // after the trailing ", " and any surrounding spaces.
                                            // The example becomes [ItemAdded, ItemUpdating,
                                            // ItemDeleted].
                                            if (!String.IsNullOrEmpty(val.Trim()))
                                                eS.Add(val.Trim());
                                        }
                                        // Inserts each related event right after its source. The
                                        // example becomes [ItemAdded, ItemUpdating, ItemUpdated,
                                        // ItemDeleted].
                                        eS = RetrieveAditionalEvents(eS);
                                        eventsSelected = string.Empty;
                                        foreach (String val in eS)
                                        {
                                            eventsSelected = eventsSelected + val + ", ";
                                        }

                                        // Stays empty when no name survived parsing. In that case
                                        // nothing is registered or recorded for this list.
                                        if (eventsSelected != string.Empty)
                                        {
                                            if (eventsSelected.EndsWith(", "))
                                            {
                                                // Cuts at the last comma to remove the trailing ",
                                                // ". The example ends as "ItemAdded, ItemUpdating,
                                                // ItemUpdated, ItemDeleted".
                                                int i = eventsSelected.LastIndexOf(",");
                                                if (i >= 0)
                                                {
                                                    eventsSelected = eventsSelected.Substring(0, i);
                                                }
                                            }
                                            //Add Events from the dialog to SharePoint list 
                                            if (innerEventItem.EventSourceType == "ContentType")
                                            {
                                                // A content-type source registers only this first
                                                // item's own SelectedEvents, on its ContentType, not
                                                // the merged string built above.
                                                AddEventsForContentTypes(eventsObj, innerEventItem);
                                            }
                                            else
                                            {
                                                // A list source registers the merged and extended
                                                // names for the whole list group in one call.
                                                AddEventsForListItems(eventsObj, innerEventItem, eventsSelected);
                                            }
                                            //Add a Workflow Event list entry for all the sites with the same Workflow Name , so that we can track what steps were done for the list

                                            using (Webs w = new Webs(innerEventItem.SiteURL))
                                            {
                                                // Stores the merged event string for this site and
                                                // list. The web ID is formatted with "D", a
                                                // hyphenated GUID, and prefixed with a comma. The
                                                // Webs instance is disposed once the entry is
                                                // written.
                                                workflowIntegration.AddK2WorkflowListItem(
                                                    innerEventItem.SiteURL, //Site URL
                                                    eventsObj.WorkflowFullName, //Workflow Full Name
                                                    eventsObj.K2ServerName, //K2 Server Name ( Used in URL of Dialog)
                                                    eventsObj.K2ManagementServerName, //Management Server Name
                                                    innerEventItem.List, //ListName
                                                    eventsObj.SharePointServiceSiteURL, //DeploymentURL
                                                    innerEventItem.Folio, //Workflow Folio Name
                                                    eventsSelected, //Selected Events
                                                    "," + w.GetWeb(innerEventItem.CredCache).ID.ToString("D"), // WebGuid
                                                    innerEventItem.MetaData,
                                                    string.Empty, false, innerEventItem.CredCache); //Metadata KeyValue Pair String

                                            }

                                        }
                                    }
                                    else
                                    {
                                        //Add Events from the dialog to SharePoint list 
                                        if (innerEventItem.EventSourceType == "ContentType")
                                        {
                                            AddEventsForContentTypes(eventsObj, innerEventItem);
                                        }
                                        else
                                        {
                                            AddEventsForListItems(eventsObj, innerEventItem);
                                        }
                                        using (Webs w = new Webs(innerEventItem.SiteURL))
                                        {

                                            workflowIntegration.AddK2WorkflowListItem(
                                                innerEventItem.SiteURL, //Site URL
                                                eventsObj.WorkflowFullName, //Workflow Full Name
                                                eventsObj.K2ServerName, //K2 Server Name ( Used in URL of Dialog)
                                                eventsObj.K2ManagementServerName, //Management Server Name
                                                innerEventItem.ContentType, //Content Type assigned
                                                eventsObj.SharePointServiceSiteURL, //DeploymentURL
                                                innerEventItem.Folio, //Workflow Folio Name
                                                innerEventItem.SelectedEvents, //Selected Events
                                                "," + w.GetWeb(innerEventItem.CredCache).ID.ToString("D"), // WebGuid
                                                innerEventItem.MetaData,
                                                string.Empty, false, innerEventItem.CredCache); //Metadata KeyValue Pair String
                                        }

                                    }
                                }
                            }
                            finally
                            {
                                if (workflowIntegration != null)
                                {
                                    workflowIntegration.Dispose();
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns a new list in input order, with each parsable name followed by its related
        /// event, if it has one. Enum.Parse is case-sensitive here, and the empty catch drops any
        /// name it rejects. Duplicates are kept, so selecting both ItemUpdating and ItemUpdated
        /// yields ItemUpdated twice.
        /// </summary>
        public static List<String> RetrieveAditionalEvents(List<String> Events)
        {
            List<String> EventsExtended = new List<string>();
            foreach (String item in Events)
            {
                try
                {
                    K2SPEventReceiverType EventReceiverType = (K2SPEventReceiverType)Enum.Parse(typeof(K2SPEventReceiverType), item.ToString());
                    EventsExtended.Add(item);
                    String RelatedEvent = FindRelatedEvent(EventReceiverType);
                    if (RelatedEvent != string.Empty)
                        EventsExtended.Add(RelatedEvent);
                }
                catch//Although highly unlikely an Exception can be thrown during parsing of enums. Catching it to avoid the extra lookups in the K2SPEventReceiverTypeList
                {
                }
            }
            return EventsExtended;
        }

        /// <summary>
        /// Maps one event to an extra event that is registered alongside it, returned as an enum
        /// name so it can join the string list. Every other value maps to an empty string, which
        /// RetrieveAditionalEvents treats as having no related event.
        /// </summary>
        private static string FindRelatedEvent(K2SPEventReceiverType EventReceiverType)
        {
            //I've set up a series of cases as that this method should only be called when building up the event
            //and should not have any overhead to debugging. Prefer this approach than trying to find this
            //hard-coded value from the UI list
            switch (EventReceiverType)
            {
                case K2SPEventReceiverType.ItemCheckedOut:
                    return K2SPEventReceiverType.ItemCheckedIn.ToString();
                case K2SPEventReceiverType.ItemUncheckedOut:
                    return K2SPEventReceiverType.ItemCheckedOut.ToString();
                case K2SPEventReceiverType.ItemFileMoved:
                    return K2SPEventReceiverType.ItemAdded.ToString();
                case K2SPEventReceiverType.ItemDeleting:
                    return K2SPEventReceiverType.ItemDeleted.ToString();//Even though this is not a related event, the UI behaves the same way. So keep this consistent.
                case K2SPEventReceiverType.ItemUpdating:
                    return K2SPEventReceiverType.ItemUpdated.ToString();
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Registers the item's own SelectedEvents on spEvent.List. EventSourceType must name a
        /// K2SPObjectType value, otherwise Enum.Parse throws and the using block disposes the
        /// Events instance.
        /// </summary>
        private void AddEventsForListItems(EventsObject eventsObj, SharePointEventItem spEvent)
        {
            //Apply the events for the item to the SharePoint List
            using (Events sharepointEvents = new Events(spEvent.SiteURL))
            {
                K2SPObjectType objTypeIED = (K2SPObjectType)Enum.Parse(typeof(K2SPObjectType), spEvent.EventSourceType);
                sharepointEvents.AddEventsToList(
                    eventsObj.WorkflowFullName,
                    spEvent.List,
                    objTypeIED,
                    GetEvents(spEvent.SelectedEvents),
                    false, spEvent.CredCache);
            }
        }
        /// <summary>
        /// Works like the two-argument overload but registers the supplied merged string instead of
        /// the item's own SelectedEvents.
        /// </summary>
        private void AddEventsForListItems(EventsObject eventsObj, SharePointEventItem spEvent, string AllEvents)
        {
            //Apply the events for the item to the SharePoint List
            using (Events sharepointEvents = new Events(spEvent.SiteURL))
            {
                K2SPObjectType objTypeIED = (K2SPObjectType)Enum.Parse(typeof(K2SPObjectType), spEvent.EventSourceType);
                sharepointEvents.AddEventsToList(
                    eventsObj.WorkflowFullName,
                    spEvent.List,
                    objTypeIED,
                    GetEvents(AllEvents),
                    false, spEvent.CredCache);
            }
        }
        /// <summary>
        /// Registers the item's own SelectedEvents on spEvent.ContentType rather than on a list.
        /// The site URL and credentials come from the item.
        /// </summary>
        private void AddEventsForContentTypes(EventsObject eventsObj, SharePointEventItem spEvent)
        {
            //Apply the events for the item to the SharePoint List
            using (Events sharepointEvents = new Events(spEvent.SiteURL))
            {
                K2SPObjectType objTypeIED = (K2SPObjectType)Enum.Parse(typeof(K2SPObjectType), spEvent.EventSourceType);
                sharepointEvents.AddEventsToContentType(
                    eventsObj.WorkflowFullName, spEvent.ContentType, objTypeIED,
                    GetEvents(spEvent.SelectedEvents),
                    false, spEvent.CredCache);
            }
        }
        /// <summary>
        /// Parses a comma-separated string of event names into enum values, in the same order. An
        /// unknown name, or the empty piece left by a trailing comma, makes Enum.Parse throw.
        /// Execute removes its trailing ", " before passing the merged string here.
        /// </summary>
        private K2SPEventReceiverType[] GetEvents(string selectedEvents)
        {
            //The selectedEvents in this case are go in format ItemAdded,ItemUpdated,ItemUpdating etc
            string[] eventStrings = selectedEvents.Split(',');
            List<K2SPEventReceiverType> eventSpEventReceiverTypes = new List<K2SPEventReceiverType>(eventStrings.Length);

            foreach (string eventType in eventStrings)
            {
                eventSpEventReceiverTypes.Add((K2SPEventReceiverType)Enum.Parse(typeof(K2SPEventReceiverType), eventType));
            }
            
            return eventSpEventReceiverTypes.ToArray();
        }
    }
}
