/*
 * Registers event receivers on a SharePoint list or content type so the requested events are
 * handled by classes in one fixed receiver assembly. Each public entry point finds its target,
 * stores it on the shared SPObject, then calls AddReceivers, which reads the target from there.
 * For each requested event type, AddReceivers either reuses a receiver whose name carries the
 * K2SPItemEvent_ prefix or creates a new one. The matching AddOrUpdateEventReceiver overload then
 * sets the assembly, class and data on the definition and saves it with Update.
 */
#region Using Directives

using System;
using SourceCode.SharePoint;
using SourceCode.SharePoint.Common;
using SourceCode.SharePoint.WebServices.K2SPObjects;

#endregion

namespace SourceCode.SharePoint.WebServices.K2SPFunctions
{
    public class K2SPEventsFunctions
    {
        #region Private Constants

        /// <summary>
        /// Strong name of the assembly that every receiver created or reused here is pointed at;
        /// both handler class names below are resolved within it.
        /// </summary>
        private const string _assembly = @"SourceCode.SharePoint.EventReceivers, Version=4.0.0.0, Culture=neutral, PublicKeyToken=16A2C5AAAA1B130D";
        /// <summary>
        /// Handler class for item events, and for every receiver placed on a content type.
        /// </summary>
        private const string _itemReceiverClass = @"SourceCode.SharePoint.EventReceivers.ItemEventReceiver";
        /// <summary>
        /// Handler class used only for list receivers whose type is one of the six Field events.
        /// </summary>
        private const string _listReceiverClass = @"SourceCode.SharePoint.EventReceivers.ListEventReceiver";

        #endregion

        #region -----[ Public - Events Methods ]-------------------------------------

        /// <summary>
        /// Points the specifed list to the the SAWD event handler
        /// </summary>
        /// <param name="spObject">SPObject</param>
        /// <param name="listTitle">String</param>
        /// <returns></returns>
        public static void AddEventsToList(SPObject spObject, string listTitle, string processFullName, K2SPEventReceiverType[] eventTypes)
        {
            // Records the last step reached, so the catch block can tell a failed log write (steps
            // 1 and 4) from a failed list lookup or receiver update (steps 2 and 3).
            int i = 0;
            if (spObject == null)
                throw new NullReferenceException("spObject");

            try
            {
                i = 1;
                Shared.WriteInfo("AddEventsToList", "Begin adding EventReceivers to " + listTitle);

                i = 2;
                // The list is stored on spObject because AddReceivers reads its target from there
                // rather than taking it as a parameter.
                spObject.SPList = Shared.GetList(spObject, listTitle);

                i = 3;
                // Passing true sends AddReceivers to SPList.EventReceivers and to the list
                // overload, where Field events get the list handler class.
                AddReceivers(spObject, eventTypes, processFullName, true);

                i = 4;
                Shared.WriteInfo("AddEventsToList", "Successfully added EventReceivers to " + spObject.SPList.Title);
            }
            catch (Exception ex)
            {
                // A failure in the info logging is wrapped in a new exception that carries only
                // the message. A failure in steps 2 or 3 is logged through WriteError, and the
                // throw below rethrows the original exception with its stack trace.
                if (i == 1 || i == 4)
                    throw new Exception("Write Error With Elevated Privileges failed: " + ex.Message);
                else
                    Shared.WriteError("AddEventsToList", "Error occurred:" + Environment.NewLine + ex.Message);
                throw;
            }
        }


        /// <summary>
        /// Targets a ContentType instead of a List.
        /// </summary>
        /// <param name="spObject">SPObject</param>
        /// <param name="contentTypeName">String</param>
        /// <returns></returns>
        public static void AddEventsToContentType(SPObject spObject, string contentTypeName, string processFullName, K2SPEventReceiverType[] eventTypes)
        {
            int i = 0;
            if (spObject == null)
                throw new NullReferenceException("spObject");

            try
            {
                i = 1;
                Shared.WriteInfo("K2SPEventsFunctions::AddEventsToList", "Begin adding EventReceivers to " + contentTypeName);

                i = 2;
                // The content type is looked up by name on the web held by spObject and kept on
                // spObject for AddReceivers.
                spObject.SPContentType = spObject.SPWeb.ContentTypes[contentTypeName];

                i = 3;
                // Passing false sends AddReceivers to the content type's receiver collection and
                // to the content-type overload.
                AddReceivers(spObject, eventTypes, processFullName, false);

                i = 4;
                Shared.WriteInfo("K2SPEventsFunctions::AddEventsToList", "Successfully added EventReceivers to " + spObject.SPContentType.Name);
            }
            catch (Exception ex)
            {
                // Same split as in AddEventsToList: logging failures are wrapped, while lookup or
                // registration failures are logged and rethrown.
                if (i == 1 || i == 4)
                    throw new Exception("Write Error With Elevated Privileges failed: " + ex.Message);
                else
                    Shared.WriteError("K2SPEventsFunctions::AddEventsToList", "Error occurred:" + Environment.NewLine + ex.Message);
                throw;
            }
        }

        /// <summary>
        /// Adds Event Receivers to the supplied list
        /// </summary>
        /// <param name="spObject"></param>
        /// <param name="eventTypes"></param>
        private static void AddReceivers(SPObject spObject, K2SPEventReceiverType[] eventTypes, string processFullName, bool isList)
        {
            // Index of the current entry in eventTypes; it only matters for new receivers, which
            // get sequence number 1001 plus this value.
            int EventOrder = 0;
            foreach (K2SPEventReceiverType type in eventTypes)
            {
                bool found = false;
                // Maps by enum member name, so each K2SPEventReceiverType value needs a same-named
                // SPEventReceiverType member. Otherwise Enum.Parse throws ArgumentException, which
                // the public caller logs at step 3 and rethrows.
                Microsoft.SharePoint.SPEventReceiverType spEventType = (Microsoft.SharePoint.SPEventReceiverType)Enum.Parse(typeof(Microsoft.SharePoint.SPEventReceiverType), type.ToString());
                // Re-read for each event type, so the search sees the chosen target's collection
                // as it is after earlier additions.
                Microsoft.SharePoint.SPEventReceiverDefinitionCollection receivers = isList ? spObject.SPList.EventReceivers : spObject.SPContentType.EventReceivers;
                foreach (Microsoft.SharePoint.SPEventReceiverDefinition spEventReceiverDef in receivers)
                {
                    if (spEventReceiverDef == null)
                    {
                        found = false;
                        break;
                    }

                    // A receiver counts as one of these when its type matches and its name
                    // contains the K2SPItemEvent_ prefix given at creation. A second run therefore
                    // updates such receivers instead of adding more of the same type.
                    if (spEventReceiverDef.Type == spEventType && spEventReceiverDef.Name.IndexOf("K2SPItemEvent_") > -1)
                    {
                        if (isList)
                            AddOrUpdateEventReceiver(spObject.SPList, spEventReceiverDef, spEventType, processFullName, EventOrder);
                        else
                            AddOrUpdateEventReceiver(spObject.SPContentType, spEventReceiverDef, spEventType, processFullName, EventOrder);
                        found = true;
                        break;
                    }
                }

                // No matching receiver was found, so passing null makes the overload create a new
                // definition.
                if (!found)
                {
                    if (isList)
                        AddOrUpdateEventReceiver(spObject.SPList, null, spEventType, processFullName, EventOrder);
                    else
                        AddOrUpdateEventReceiver(spObject.SPContentType, null, spEventType, processFullName, EventOrder);
                }

                // Incremented for reused and new receivers alike. For eventTypes [ItemAdding,
                // ItemUpdating, ItemDeleting], new receivers get 1001, 1002 and 1003, even when
                // the first one already existed.
                EventOrder++;
            }
        }
        #endregion

        #region -----[ Private - Events Methods ]------------------------------------

        /// <summary>
        /// Adds the K2SPItemEventReceiverDefinition to the list event receivers collection.
        /// </summary>
        /// <param name="spList">The destination list.</param>
        /// <param name="processFullName">The process full name.</param>
        private static void AddOrUpdateEventReceiver(Microsoft.SharePoint.SPList spList, Microsoft.SharePoint.SPEventReceiverDefinition spEventReceiverDef, Microsoft.SharePoint.SPEventReceiverType spEventType, string processFullName, int sequenceCounter)
        {
            try
            {
                if (spEventReceiverDef == null)
                {
                    // Add the event after the FormEvent to ensure correct functionality
                    spEventReceiverDef = spList.EventReceivers.Add();
                    // This name carries the prefix that AddReceivers searches for, which is how
                    // later runs find and reuse this receiver.
                    spEventReceiverDef.Name = "K2SPItemEvent_" + spEventType.ToString();
                    spEventReceiverDef.Type = spEventType;
                    // Type and sequence number are set only on creation, so a reused receiver
                    // keeps its existing place in the order.
                    spEventReceiverDef.SequenceNumber = 1001 + sequenceCounter;
                }

                // The assembly, class and data are rewritten on reused receivers too, so running
                // this again re-points existing CALRELIO receivers to the current handler classes.
                spEventReceiverDef.Assembly = _assembly;

                // The six Field events go to the list handler class; every other type, such as
                // ItemAdded, goes to the item handler class.
                switch (spEventType)
                {
                    case Microsoft.SharePoint.SPEventReceiverType.FieldAdded:
                        spEventReceiverDef.Class = _listReceiverClass;
                        break;
                    case Microsoft.SharePoint.SPEventReceiverType.FieldAdding:
                        spEventReceiverDef.Class = _listReceiverClass;
                        break;
                    case Microsoft.SharePoint.SPEventReceiverType.FieldDeleted:
                        spEventReceiverDef.Class = _listReceiverClass;
                        break;
                    case Microsoft.SharePoint.SPEventReceiverType.FieldDeleting:
                        spEventReceiverDef.Class = _listReceiverClass;
                        break;
                    case Microsoft.SharePoint.SPEventReceiverType.FieldUpdated:
                        spEventReceiverDef.Class = _listReceiverClass;
                        break;
                    case Microsoft.SharePoint.SPEventReceiverType.FieldUpdating:
                        spEventReceiverDef.Class = _listReceiverClass;
                        break;
                    default:
                        spEventReceiverDef.Class = _itemReceiverClass;
                        break;
                }

                spEventReceiverDef.Data = "K2SPEventReceiverDefinition";
                // Saves the changed definition; assignments to the definition's properties are not
                // kept without this call.
                spEventReceiverDef.Update();
            }
            catch (Exception ex)
            {
                // Logs under this method's own tag and rethrows unchanged, so AddEventsToList or
                // AddEventsToContentType also logs it at step 3.
                Shared.WriteError("AddEventReceiver [private]", Environment.NewLine + ex.Message);
                throw;
            }
        }

        /// <summary>
        /// Adds or updates the spEventreciever def to the contentType.
        /// </summary>
        /// <param name="spCType">Type of the sp C.</param>
        /// <param name="spEventReceiverDef">The sp event receiver def.</param>
        /// <param name="spEventType">Type of the sp event.</param>
        /// <param name="processFullName">Full name of the process.</param>
        /// <param name="sequenceCounter">The sequence counter.</param>
        private static void AddOrUpdateEventReceiver(Microsoft.SharePoint.SPContentType spCType, Microsoft.SharePoint.SPEventReceiverDefinition spEventReceiverDef, Microsoft.SharePoint.SPEventReceiverType spEventType, string processFullName, int sequenceCounter)
        {
            try
            {
                if (spEventReceiverDef == null)
                {
                    // Add the event after the FormEvent to ensure correct functionality
                    spEventReceiverDef = spCType.EventReceivers.Add();
                    spEventReceiverDef.Name = "K2SPItemEvent_" + spEventType.ToString();
                    spEventReceiverDef.Type = spEventType;
                    // Same numbering as the list overload: 1001 plus the event type's index in the
                    // caller's eventTypes array.
                    spEventReceiverDef.SequenceNumber = 1001 + sequenceCounter;
                }

                spEventReceiverDef.Assembly = _assembly;
                // Unlike the list overload, there is no switch on the event type here.
                spEventReceiverDef.Class = _itemReceiverClass; // no other events allowed
                spEventReceiverDef.Data = "K2SPEventReceiverDefinition";
                spEventReceiverDef.Update();
            }
            catch (Exception ex)
            {
                Shared.WriteError("AddEventReceiver [private]", Environment.NewLine + ex.Message);
                throw;
            }
        }
        #endregion
    }
}
