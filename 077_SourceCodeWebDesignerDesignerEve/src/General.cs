/*
 * Finds earlier wizard events by following lines through their From items and into those items'
 * FromLines, then reads field names, display names, content types or target details from each
 * found event's WizardEventXml. Four entry methods take the event names to look for from the
 * EventPageDetails element of a given document, split them on '|', and run one recursive helper
 * per name; each helper writes into a dictionary or string passed down by reference. All six
 * helpers share the field _dropCheckedLines as a visited list, so every entry method first sets it
 * to a new list and clears it between names. Starting another entry method in the middle of a walk
 * replaces that list, which happens when the content-type lookup runs inside
 * GetRequiredInternalEventDataFields. Four of the helpers also skip lines whose From level is not
 * below the lowest level already taken in a collection that has more than one line.
 */
using System.Collections.Generic;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.Xml.XPath;
using System.Xml.Linq;

using SourceCode.WebDesigner.Designer.ObjectModel;
using Sourcecode.WebDesigner.Designer;
using System.Text;
using SourceCode.WebDesigner.DesignerPlugin.General;


namespace SourceCode.WebDesigner.Designer.Events
{
    /// <summary>
    /// State kept between calls is limited to the visited list and the content-type result, and
    /// each entry method resets whatever it uses before its walk starts.
    /// </summary>
    public class General
    {
        /// <summary>
        /// Holds the line collections already walked in the current search. Each helper returns at
        /// once when it is handed a collection already in this list and adds it otherwise, so a
        /// collection reached by two paths, or by a loop in the diagram, is walked only once per
        /// search. Membership is tested with List.Contains, so it follows the default equality of
        /// EventedList.
        /// </summary>
        private List<EventedList<Line>> _dropCheckedLines;
        /// <summary>
        /// Returns a map from the name of each matching earlier event, with braces removed, to the
        /// process field that event writes, with every "WD_" removed. The names to look for come
        /// from the RequiredInternalEventData element; when that element is absent the map comes
        /// back empty.
        /// </summary>
        internal Dictionary<string, string> GetRelatedEvents(EventedList<Line> lines, XDocument doc, long level)
        {
            _dropCheckedLines = new List<EventedList<Line>>();
            // Single throws unless the root has exactly one EventPageDetails child, so the
            // document must carry it. Elements() is deferred, so PageWizardData enumerates that
            // element's children again each time it is used below.
            var PageWizardData=(from tmp in doc.Root.Elements() where tmp.Name == "EventPageDetails" select tmp).Single().Elements();
            Dictionary<string, string> returnList = new Dictionary<string, string>();

            try 
            {
                // Count guards the Single that follows, which still throws if
                // RequiredInternalEventData appears more than once, so the element may appear zero
                // times or once.
                if ((PageWizardData.Count(tmp => tmp.Name == "RequiredInternalEventData")) > 0)
                {
                    // Names are separated by '|'. For example "CopyListItem|MoveDocument" gives
                    // two entries, GetUpperBound(0) returns 1, and the loop below runs a separate
                    // walk for each name.
                    string[] requiredEvent = (from tmp in PageWizardData where tmp.Name == "RequiredInternalEventData" select tmp).Single().Value.Split('|');
                    // A single name needs only one walk, so the visited list is cleared and
                    // dropped right after it.
                    if (requiredEvent.GetUpperBound(0) == 0)
                    {
                        GetRelatedEventsChilds(lines, requiredEvent[0], ref returnList, level);
                        _dropCheckedLines.Clear();
                        _dropCheckedLines = null;

                    }
                    else
                    {
                        // The visited list is cleared after each walk so that the next name can
                        // search every collection again; if it were not, the second walk would
                        // stop at collections the first had already recorded and find nothing in
                        // them.
                        for (int intCount = 0; intCount < requiredEvent.GetUpperBound(0) + 1; intCount++)
                        {
                            GetRelatedEventsChilds(lines, requiredEvent[intCount], ref returnList, level);
                            _dropCheckedLines.Clear();
                        }
                    }
                }
                return returnList;
            }
            finally
            {
                // The finally block runs after the dictionary has been taken as the return value,
                // so setting these locals to null does not change what the caller receives.
                if (PageWizardData != null)
                {
                    PageWizardData = null; 
                }
                if (_dropCheckedLines != null)
                {
                    _dropCheckedLines = null; 
                }
                if (returnList != null)
                {
                    returnList = null; 
                }
            }
        }

        /// <summary>
        /// Walks one collection of lines, records matches of requiredEvent into list, and recurses
        /// into the FromLines of each From item it takes. Names match by a case-insensitive,
        /// current-culture comparison of WizardEventName. The dictionary indexer is used, so a
        /// later match on the same item name replaces the earlier value.
        /// </summary>
        private void GetRelatedEventsChilds(EventedList<Line> lines, string requiredEvent, ref Dictionary<string, string> list, long level)
        {
            // intLevel holds the lowest From level taken so far in this collection. It starts at
            // the caller's level and is what the recursion receives.
            long intLevel = level;
            // The visited check comes before the loop, so a collection seen before adds nothing
            // and is not recursed into again.
            if (_dropCheckedLines.Contains(lines)) return;
            _dropCheckedLines.Add(lines);

            foreach (Line child in lines)
            {
                // In a collection with more than one line, a line is taken only if its From level
                // is strictly below every level taken before it. For example, with level 6 and
                // From levels 5, 3, 4, 2 in that order, the lines at 5, 3 and 2 are taken and 4 is
                // skipped, because 4 is not below 3. Skipped lines are not recursed into either,
                // so the order of the collection decides which branches get searched.
                if (lines.Count > 1)
                {
                    if (child.From.Level < intLevel)
                    {
                        intLevel = child.From.Level;
                        // The level is lowered even when the name does not match, so a
                        // non-matching line still narrows which later siblings are taken.
                        if (String.Compare(child.From.WizardEventName, requiredEvent, StringComparison.CurrentCultureIgnoreCase) == 0)
                        {
                            // This test is case-sensitive while the match above is not, so an
                            // event named "copylistitem" reaches the else branch and is read as a
                            // non-copy event.
                            if (child.From.WizardEventName == "CopyListItem")
                            {
                                // For a copy event, the field written is the nested
                                // TargetProcessFieldName property. The key is the From item's name
                                // without '{' and '}', and the value loses every "WD_", not only a
                                // leading one, so "WD_Invoice" becomes "Invoice".
                                if (MainApplication.SelectSingleNode(XDocument.Parse(child.From.WizardEventXml).Root, "/Event/EventItemProperties/Property/Property[Name='TargetProcessFieldName']/Value") != null)
                                {
                                    list[child.From.Name.ToString().Replace("{", "").Replace("}", "")] = MainApplication.SelectSingleNode(XDocument.Parse(child.From.WizardEventXml).Root, "/Event/EventItemProperties/Property/Property[Name='TargetProcessFieldName']/Value").Value.ToString().Replace("WD_","");
                                }
                            }
                            else
                            {
                                // Other events are read first from the nested ProcessFieldName
                                // property and then from the FieldName child of the top-level
                                // Destination property. An event that carries neither adds nothing
                                // but is still recursed into.
                                if (MainApplication.SelectSingleNode(XDocument.Parse(child.From.WizardEventXml).Root, "/Event/EventItemProperties/Property/Property[Name='ProcessFieldName']/Value") != null)
                                {
                                    list[child.From.Name.ToString().Replace("{", "").Replace("}", "")] = MainApplication.SelectSingleNode(XDocument.Parse(child.From.WizardEventXml).Root, "/Event/EventItemProperties/Property/Property[Name='ProcessFieldName']/Value").Value.ToString().Replace("WD_", "");
                                }
                                else if (MainApplication.SelectSingleNode(XDocument.Parse(child.From.WizardEventXml).Root, "/Event/EventItemProperties/Property[Name='Destination']") != null)
                                {
                                    list[child.From.Name.ToString().Replace("{", "").Replace("}", "")] = MainApplication.SelectSingleNode(XDocument.Parse(child.From.WizardEventXml).Root, "/Event/EventItemProperties/Property[Name='Destination']/FieldName").Value.ToString().Replace("WD_", "");
                                }
                            }
                        }
                        // The recursion receives intLevel, which now equals this line's level, so
                        // collections further along take only lines below it.
                        GetRelatedEventsChilds(child.From.FromLines, requiredEvent, ref list, intLevel);
                    }
                }
                else
                {
                    // A collection with one line has no level filter: its line is always checked
                    // and recursed into, and the current level is passed on unchanged.
                    if (String.Compare(child.From.WizardEventName, requiredEvent, StringComparison.CurrentCultureIgnoreCase) == 0)
                    {
                        if (child.From.WizardEventName == "CopyListItem")
                        {
                            if (MainApplication.SelectSingleNode(XDocument.Parse(child.From.WizardEventXml).Root, "/Event/EventItemProperties/Property/Property[Name='TargetProcessFieldName']/Value") != null)
                            {
                                list[child.From.Name.ToString().Replace("{", "").Replace("}", "")] = MainApplication.SelectSingleNode(XDocument.Parse(child.From.WizardEventXml).Root, "/Event/EventItemProperties/Property/Property[Name='TargetProcessFieldName']/Value").Value.ToString().Replace("WD_", "");
                            }
                        }
                        else
                        {
                            if (MainApplication.SelectSingleNode(XDocument.Parse(child.From.WizardEventXml).Root, "/Event/EventItemProperties/Property/Property[Name='ProcessFieldName']/Value") != null)
                            {
                                list[child.From.Name.ToString().Replace("{", "").Replace("}", "")] = MainApplication.SelectSingleNode(XDocument.Parse(child.From.WizardEventXml).Root, "/Event/EventItemProperties/Property/Property[Name='ProcessFieldName']/Value").Value.ToString().Replace("WD_", "");
                            }
                            else if (MainApplication.SelectSingleNode(XDocument.Parse(child.From.WizardEventXml).Root, "/Event/EventItemProperties/Property[Name='Destination']") != null)
                            {
                                list[child.From.Name.ToString().Replace("{", "").Replace("}", "")] = MainApplication.SelectSingleNode(XDocument.Parse(child.From.WizardEventXml).Root, "/Event/EventItemProperties/Property[Name='Destination']/FieldName").Value.ToString().Replace("WD_", "");
                            }
                        }
                    }
                    // The recursion runs whether or not the name matched, so the walk continues
                    // past events that do not match.
                    GetRelatedEventsChilds(child.From.FromLines, requiredEvent, ref list, intLevel);
                }
            }

        }

        /// <summary>
        /// Builds a Properties document that describes one earlier event, found by its GUID, in
        /// terms of the fields listed in the activity's own XML. It returns null when activtyGUID
        /// is empty, and an XDocument with no root when no From item has that name. Otherwise it
        /// returns a Properties root holding one Property with Name and Value for each child of the
        /// activity's RequiredInternalEventDataFields. The level argument is used only by the
        /// content-type lookup.
        /// </summary>
        internal XDocument GetRequiredInternalEventDataFields(EventedList<Line> lines, string activtyGUID, string activityWizardEventXml, long level)
        {
            // This fresh visited list serves only the GUID search. The nested content-type lookup
            // replaces it with its own.
            _dropCheckedLines = new List<EventedList<Line>>();
            XDocument requiredEventXmlQuery = null;
            XDocument userNameXmlQuery = null;
            XElement rootElement = null;
            XDocument childDoc = null;
            XElement propertyElement = null;
            XElement nameElement = null;
            XElement valueElement = null;
            try
            {

                String _childEventXml = String.Empty;
                // An empty GUID skips the search, and the method returns null.
                if (!String.IsNullOrEmpty(activtyGUID.ToString()))
                {
                    // Looks for the event whose From name, without braces and ignoring case,
                    // equals the GUID, and copies its WizardEventXml into _childEventXml. An
                    // unmatched GUID leaves the string empty.
                    GetRequiredInternalEventDataFieldsChilds(lines, activtyGUID.ToString(), ref _childEventXml);
                    // The RequiredInternalEventDataFields node is parsed again from its string
                    // form so that its children can be enumerated as a root's elements. This runs
                    // before the found event is tested, so the activity XML needs the node even
                    // when no event matches.
                    requiredEventXmlQuery = XDocument.Parse(MainApplication.SelectSingleNode(XDocument.Parse(activityWizardEventXml).Root, "/Event/EventPageDetails/RequiredInternalEventDataFields").ToString());
                    userNameXmlQuery = new XDocument();

                    // With no matching event, the new document never gets a root and is returned
                    // empty.
                    if (_childEventXml.ToString().Length > 0)
                    {
                        rootElement = new XElement("Properties");
                        userNameXmlQuery.Add(rootElement);
                        childDoc = XDocument.Parse(_childEventXml);
                        // One Property is written for each listed field. Each listed child needs a
                        // Name element, which is copied as it stands.
                        foreach (XElement rf in requiredEventXmlQuery.Root.Elements())
                        {
                            propertyElement = new XElement("Property");
                            rootElement.Add(propertyElement);

                            nameElement = new XElement("Name");
                            valueElement = new XElement("Value");

                            // The Value stays empty unless one of the branches below fills it. For
                            // a copy event, names other than the four handled therefore produce a
                            // Property whose Value is empty.
                            nameElement.Value = rf.Element("Name").Value;
                            // A copy event is recognised only when it has a nested
                            // TargetProcessFieldName property and a root name attribute equal to
                            // copylistitem in any case. A copy event without that property falls
                            // through to the generic XPath branch at the end.
                            if (MainApplication.SelectSingleNode(childDoc.Root, "/Event/EventItemProperties/Property/Property[Name='TargetProcessFieldName']") != null && childDoc.Root.Attribute("name").Value.ToLower() == "copylistitem")
                            {
                                //copy list item
                                if (rf.Element("Name").Value == "ProcessFieldName")
                                {
                                    // ProcessFieldName maps to the copy's target field, SPSUrl
                                    // maps to TargetSiteURL, and ListName maps to TargetListName.
                                    valueElement.Value = MainApplication.SelectSingleNode(childDoc.Root, "/Event/EventItemProperties/Property/Property[Name='TargetProcessFieldName']/Value").Value;
                                }
                                else if (rf.Element("Name").Value == "SPSUrl")
                                {
                                    valueElement.Value = MainApplication.SelectSingleNode(childDoc.Root, "/Event/EventItemProperties/Property/Property[Name='TargetSiteURL']/Value").Value;
                                }
                                else if (rf.Element("Name").Value == "ListName")
                                {
                                    valueElement.Value = MainApplication.SelectSingleNode(childDoc.Root, "/Event/EventItemProperties/Property/Property[Name='TargetListName']/Value").Value;
                                }
                                else if (rf.Element("Name").Value == "ContentType")
                                {
                                    // ContentType is resolved by walking again from the start
                                    // lines to the CreateListItem that created the copy's target
                                    // field. This call replaces _dropCheckedLines with its own
                                    // list and sets it to null when it finishes.
                                    valueElement.Value = GetCopiedOrCreatedListContentTypeWithContentField(lines, MainApplication.SelectSingleNode(childDoc.Root, "/Event/EventItemProperties/Property/Property[Name='TargetProcessFieldName']/Value").Value, level);
                                }

                            }
                            else if (childDoc.Root.Attribute("name").Value.ToLower() == "getsharepointlistitemreference" || childDoc.Root.Attribute("name").Value.ToLower() == "getsharepointdocumentreference")
                            {
                                //get reference
                                if (rf.Element("Name").Value == "ProcessFieldName")
                                {
                                    // Reference events keep their field in the FieldName child of
                                    // Destination, take the site from SiteUrl and the list from
                                    // SharePointList, and keep the content type in
                                    // EventPageDetails/ContentType rather than in a property.
                                    valueElement.Value = MainApplication.SelectSingleNode(childDoc.Root, "/Event/EventItemProperties/Property[Name='Destination']/FieldName").Value;
                                }
                                else if (rf.Element("Name").Value == "SPSUrl")
                                {
                                    valueElement.Value = MainApplication.SelectSingleNode(childDoc.Root, "/Event/EventItemProperties/Property[Name='SiteUrl']/Value").Value;
                                }
                                else if (rf.Element("Name").Value == "ListName")
                                {
                                    valueElement.Value = MainApplication.SelectSingleNode(childDoc.Root, "/Event/EventItemProperties/Property[Name='SharePointList']/Value").Value;
                                }
                                else if (rf.Element("Name").Value == "ContentType")
                                {
                                    valueElement.Value = childDoc.Root.Element("EventPageDetails").Element("ContentType").Value;
                                }
                            }
                            else
                            {
                                // For any other event, the text of rf's Value is used as an XPath
                                // into the found event's XML, so each listed field must name a
                                // path that exists there.
                                valueElement.Value = MainApplication.SelectSingleNode(childDoc.Root, rf.Element("Value").Value).Value;
                            }
                            propertyElement.Add(nameElement);
                            propertyElement.Add(valueElement);
                        }
                        // The field may already be null at this point, because a ContentType entry
                        // runs the nested lookup and that call ends by setting the field to null.
                        // The check keeps Clear from being called on null.
                        if (_dropCheckedLines != null)
                        {
                            _dropCheckedLines.Clear();
                            _dropCheckedLines = null;
                        } 
                    }
                    // The finally block only resets locals and the shared list. The document
                    // already chosen as the return value still reaches the caller.
                    return userNameXmlQuery;
                }
                return null;
            }
            finally
            {
                if (_dropCheckedLines != null)
                    _dropCheckedLines = null;
                if (requiredEventXmlQuery != null)
                    requiredEventXmlQuery = null;
                if (userNameXmlQuery != null)
                    userNameXmlQuery = null;
                if (rootElement != null)
                    rootElement = null;
                if (childDoc != null)
                    childDoc = null;
                if (propertyElement != null)
                    propertyElement = null;
                if (nameElement != null)
                    nameElement = null;
                if (valueElement != null)
                    valueElement = null;
            }    
        }

        /// <summary>
        /// Holds the result of the content-type search. The entry method resets it to empty, and
        /// its helper sets it when a creating event is found; it stays empty when no such event is
        /// found.
        /// </summary>
        private string createdContentType = string.Empty;

        /// <summary>
        /// Returns the ContentType of the CreateListItem event that created contentField, following
        /// copies back to their source field along the way. For example, asked for "WD_B", the walk
        /// may meet a CopyListItem whose target is "WD_B" and whose source is "WD_A", switch to
        /// looking for "WD_A", then meet a CreateListItem whose ProcessFieldName is "WD_A" and
        /// return that event's ContentType. An empty string means no creating event was reached.
        /// </summary>
        internal string GetCopiedOrCreatedListContentTypeWithContentField(EventedList<Line> lines, string contentField, long level)
        {
            // A new visited list starts the walk. The finally block leaves the field null, which
            // the caller GetRequiredInternalEventDataFields checks for.
            _dropCheckedLines = new List<EventedList<Line>>();
            Dictionary<string, string> returnList = new Dictionary<string, string>();
            try
            {
                // The result is reset before the walk so that a value from an earlier call is
                // never returned.
                createdContentType = string.Empty;
                // The dictionary is passed to the helper by reference, but the helper never writes
                // to it. The result travels through createdContentType.
                GetCopiedOrCreatedListContentTypeWithContentFieldChilds(lines, contentField, ref returnList, level);
                return createdContentType;
            }
            finally
            {
               
                if (_dropCheckedLines != null)
                {
                    _dropCheckedLines = null; 
                }
                if (returnList != null)
                {
                    returnList = null;
                }
            }

            
        }

        /// <summary>
        /// Uses the same walk and level rule as GetRelatedEventsChilds. It matches CopyListItem or
        /// CreateListItem and tracks a single field name rather than filling a dictionary.
        /// </summary>
        private void GetCopiedOrCreatedListContentTypeWithContentFieldChilds(EventedList<Line> lines, string contentField, ref Dictionary<string, string> list, long level)
        {
            long intLevel = level;
            // Returning early on a visited collection also stops a copy chain from being followed
            // through the same collection twice.
            if (_dropCheckedLines.Contains(lines)) return;
            _dropCheckedLines.Add(lines);
            foreach (Line child in lines)
            {
                if (lines.Count > 1)
                {
                    if (child.From.Level < intLevel)
                    {
                        intLevel = child.From.Level;
                        // The outer test ignores case, but the inner tests do not, so only events
                        // spelled exactly are acted on; others are only recursed through.
                        if (String.Compare(child.From.WizardEventName, "CopyListItem", StringComparison.CurrentCultureIgnoreCase) == 0 || String.Compare(child.From.WizardEventName, "CreateListItem", StringComparison.CurrentCultureIgnoreCase) == 0)
                        {
                            if (child.From.WizardEventName == "CopyListItem")
                            {
                                // A copy whose target is the tracked field replaces contentField
                                // with the copy's source field. The new name applies to this
                                // call's later siblings and to everything below them, but not to
                                // the caller's loop, because the parameter is this call's own
                                // variable.
                                if (contentField == MainApplication.SelectSingleNode(XDocument.Parse(child.From.WizardEventXml).Root, "/Event/EventItemProperties/Property/Property[Name='TargetProcessFieldName']/Value").Value.ToString())
                                {
                                    contentField = MainApplication.SelectSingleNode(XDocument.Parse(child.From.WizardEventXml).Root, "/Event/EventItemProperties/Property/Property[Name='ProcessFieldName']/Value").Value.ToString();

                                }
                            }
                            else
                            {

                                // A creating event whose field is the tracked one sets
                                // createdContentType and returns. The return leaves only this
                                // call; the caller's loop goes on, and a later match found
                                // elsewhere overwrites the value.
                                if (child.From.WizardEventName == "CreateListItem" && contentField == MainApplication.SelectSingleNode(XDocument.Parse(child.From.WizardEventXml).Root, "/Event/EventItemProperties/Property/Property[Name='ProcessFieldName']/Value").Value.ToString())
                                {
                                    createdContentType = MainApplication.SelectSingleNode(XDocument.Parse(child.From.WizardEventXml).Root, "/Event/EventItemProperties/Property/Property[Name='ContentType']/Value").Value.ToString();
                                    return;
                                }
                            }
                        }
                        // This is reached only when no create match has returned. The possibly
                        // updated contentField is passed down together with this line's level.
                        GetCopiedOrCreatedListContentTypeWithContentFieldChilds(child.From.FromLines, contentField, ref list, intLevel);
                    }
                }
                else
                {
                    // Collections with one line skip the level filter, as they do in the other
                    // helpers.
                    if (String.Compare(child.From.WizardEventName, "CopyListItem", StringComparison.CurrentCultureIgnoreCase) == 0 || String.Compare(child.From.WizardEventName, "CreateListItem", StringComparison.CurrentCultureIgnoreCase) == 0)
                    {
                        if (child.From.WizardEventName == "CopyListItem")
                        {
                            if (contentField == MainApplication.SelectSingleNode(XDocument.Parse(child.From.WizardEventXml).Root, "/Event/EventItemProperties/Property/Property[Name='TargetProcessFieldName']/Value").Value.ToString())
                            {
                                contentField = MainApplication.SelectSingleNode(XDocument.Parse(child.From.WizardEventXml).Root, "/Event/EventItemProperties/Property/Property[Name='ProcessFieldName']/Value").Value.ToString();
                            }
                        }
                        else if (child.From.WizardEventName == "CreateListItem" && contentField == MainApplication.SelectSingleNode(XDocument.Parse(child.From.WizardEventXml).Root, "/Event/EventItemProperties/Property/Property[Name='ProcessFieldName']/Value").Value.ToString())
                        {
                            createdContentType = MainApplication.SelectSingleNode(XDocument.Parse(child.From.WizardEventXml).Root, "/Event/EventItemProperties/Property/Property[Name='ContentType']/Value").Value.ToString();
                            return;
                        }
                    }
                    GetCopiedOrCreatedListContentTypeWithContentFieldChilds(child.From.FromLines, contentField, ref list, intLevel);
                }

            }

        }


        /// <summary>
        /// Searches depth-first for the From item whose name, without braces and ignoring case,
        /// equals requiredGUID. This helper applies no level filter. A match ends the loop over its
        /// own collection only; the callers' loops keep going, so a later item with the same name
        /// would overwrite _childEventXml.
        /// </summary>
        private void GetRequiredInternalEventDataFieldsChilds(EventedList<Line> lines, string requiredGUID, ref String _childEventXml)
        {
            if (_dropCheckedLines.Contains(lines)) return;
            _dropCheckedLines.Add(lines);
            foreach (Line child in lines)
            {
                // Braces are removed from the item's name before comparing, so the GUID can be
                // passed with or without them only if it arrives without them; the comparison
                // itself ignores case.
                if (String.Compare(child.From.Name.ToString().Replace("{", "").Replace("}", ""), requiredGUID, StringComparison.CurrentCultureIgnoreCase) == 0)
                {
                    _childEventXml = child.From.WizardEventXml;
                    break;
                }
                else
                    GetRequiredInternalEventDataFieldsChilds(child.From.FromLines, requiredGUID, ref _childEventXml);
            }
        }
        /// <summary>
        /// Gets the Dictionary of Available design check for a process
        /// </summary>

        public Dictionary<string, string> NotAllowedAfterInternalEventData(EventedList<Line> lines, XDocument doc)
        {
            // Lists the earlier events named in NotAllowedAfterInternalEventData, keyed by the
            // content field each one works on, with the event's DisplayName as the value. Unlike
            // the other searches, there is no level filter, and a key already present keeps its
            // first display name.
            _dropCheckedLines = new List<EventedList<Line>>();
            // Single requires exactly one EventPageDetails child of the root, as in
            // GetRelatedEvents.
            var PageWizardData = (from tmp in doc.Root.Elements() where tmp.Name == "EventPageDetails" select tmp).Single().Elements();
            Dictionary<string, string> returnList = new Dictionary<string, string>();
            try
            {
                if ((PageWizardData.Count(tmp => tmp.Name == "NotAllowedAfterInternalEventData")) > 0)
                {
                    // The names are split on '|' and each is walked in turn, with the visited list
                    // cleared after each walk. For example "A|B" runs two full walks.
                    string[] RelatedEvents = (from tmp in PageWizardData where tmp.Name == "NotAllowedAfterInternalEventData" select tmp).Single().Value.Split('|');
                    if (RelatedEvents.GetUpperBound(0) == 0)
                    {
                        NotAllowedAfterInternalEventDataChilds(lines, RelatedEvents[0], ref returnList);
                        _dropCheckedLines.Clear();
                        _dropCheckedLines = null;

                    }
                    else
                    {
                        for (int intCount = 0; intCount < RelatedEvents.GetUpperBound(0) + 1; intCount++)
                        {
                            NotAllowedAfterInternalEventDataChilds(lines, RelatedEvents[intCount], ref returnList);
                            _dropCheckedLines.Clear();
                        }
                    }
                }
                return returnList;
            }
            finally
            {
                
                if (PageWizardData!=null)
                {
                    PageWizardData=null;
                }
                if (returnList != null)
                {
                    returnList = null; 
                }
            }
        }

        /// <summary>
        /// Every line in the collection is recursed into, whether it matches or not. A match reads
        /// the single RequiredInternalEventDataValue under its EventPageDetails; Single throws if a
        /// matching event lacks that element or has it more than once.
        /// </summary>
        private void NotAllowedAfterInternalEventDataChilds(EventedList<Line> lines, string requiredEvent, ref Dictionary<string, string> list)
        {
            if (_dropCheckedLines.Contains(lines)) return;
            _dropCheckedLines.Add(lines);
            IEnumerable<XElement> requiredEventXmlQuery = null;
            try
            {
                foreach (Line child in lines)
                {
                    // The value is reset for each line so that nothing from a previous match is
                    // reused.
                    string RequiredInternalEventDataValue = string.Empty;

                    if (String.Compare(child.From.WizardEventName, requiredEvent, StringComparison.CurrentCultureIgnoreCase) == 0)
                    {
                        requiredEventXmlQuery = (from tmp in XDocument.Parse(child.From.WizardEventXml).Root.Elements() where tmp.Name == "EventPageDetails" select tmp).Single().Elements();
                        RequiredInternalEventDataValue = (from tmp in requiredEventXmlQuery where tmp.Name == "RequiredInternalEventDataValue" select tmp).Single().Value;
                        string getContetfield = string.Empty;
                        // The value may be an XML fragment or a plain string. When it parses as
                        // XML, its ContentFieldName child is used; when parsing fails or the child
                        // is missing, the catch falls back to the raw text. For example
                        // "<D><ContentFieldName>{x1}</ContentFieldName></D>" gives "x1" once
                        // braces are stripped, and "{x1}" fails to parse and also gives "x1".
                        try
                        {
                            getContetfield = XElement.Parse(RequiredInternalEventDataValue).Element("ContentFieldName").Value;
                        }
                        catch
                        {
                            getContetfield = RequiredInternalEventDataValue;
                        }
                        string contentFieldKey = getContetfield.ToString().Replace("{", "").Replace("}", "");
                        // The first event found for a key keeps its display name, and later events
                        // for that key are ignored.
                        if (!list.ContainsKey(contentFieldKey))
                            list.Add(contentFieldKey, child.From.DisplayName);
                    }
                    NotAllowedAfterInternalEventDataChilds(child.From.FromLines, requiredEvent, ref list);
                }
                return;
            }
            finally
            {
                
                if (requiredEventXmlQuery!=null)
                {
                    requiredEventXmlQuery=null;
                }
            }

        }

        /// <summary>
        /// Gets the Dictionary of Related Content Fields for a process
        /// </summary>
        
        internal Dictionary<string, string> GetRelatedContentFields(EventedList<Line> lines, XDocument doc, long level, Dictionary<string, string> items)
        {
            // Adds to the caller's items dictionary and returns that same instance, so the
            // caller's dictionary is changed in place. With no RequiredInternalEventData element
            // it comes back untouched. Keys are field names as written in the event XML, and
            // values drop every "WD_".
            _dropCheckedLines = new List<EventedList<Line>>();
            var PageWizardData = (from tmp in doc.Root.Elements() where tmp.Name == "EventPageDetails" select tmp).Single().Elements();
            Dictionary<string, string> returnList = items;
            try 
            {
                if ((PageWizardData.Count(tmp => tmp.Name == "RequiredInternalEventData")) > 0)
                {
                    string[] requiredEvent = (from tmp in PageWizardData where tmp.Name == "RequiredInternalEventData" select tmp).Single().Value.Split('|');
                    // One walk runs for each '|'-separated name, with the visited list cleared
                    // after each, as in GetRelatedEvents.
                    if (requiredEvent.GetUpperBound(0) == 0)
                    {
                        GetRelatedContentFieldsChilds(lines, requiredEvent[0], ref returnList, level);
                        _dropCheckedLines.Clear();
                        _dropCheckedLines = null;

                    }
                    else
                    {
                        for (int intCount = 0; intCount < requiredEvent.GetUpperBound(0) + 1; intCount++)
                        {
                            GetRelatedContentFieldsChilds(lines, requiredEvent[intCount], ref returnList, level);
                            _dropCheckedLines.Clear();
                        }
                    }
                }
                return returnList;
            }
            finally
            {
                
                if (PageWizardData != null)
                {
                    PageWizardData = null;
                }
                if (_dropCheckedLines != null)
                {
                    _dropCheckedLines = null;
                }
                // Setting the local to null after the return value has been taken leaves the
                // caller's dictionary intact.
                if (returnList != null)
                {
                    returnList = null;
                }
            }
        }

        /// <summary>
        /// Applies the same level rule as GetRelatedEventsChilds. For a matching event the field is
        /// taken from the first of these that applies: a nested TargetProcessFieldName property on
        /// any event type; or, by exact name, ProcessFieldName for MoveDocument,
        /// Destination/FieldName for GetSharePointDocumentReference, or ReferenceFieldName for
        /// CreateDocument and ConvertDocuments. Existing keys are not replaced, so the first event
        /// to produce a field name wins.
        /// </summary>
        private void GetRelatedContentFieldsChilds(EventedList<Line> lines, string requiredEvent, ref Dictionary<string, string> list, long level)
        {
            long intLevel = level;
            if (_dropCheckedLines.Contains(lines)) return;
            _dropCheckedLines.Add(lines);

            foreach (Line child in lines)
            {
                if (lines.Count > 1)
                {
                    if (child.From.Level < intLevel)
                    {
                        intLevel = child.From.Level;
                        if (String.Compare(child.From.WizardEventName, requiredEvent, StringComparison.CurrentCultureIgnoreCase) == 0)
                        {
                            if (MainApplication.SelectSingleNode(XElement.Parse(child.From.WizardEventXml), "/Event/EventItemProperties/Property/Property[Name='TargetProcessFieldName']") != null)
                            {
                                string ContentFieldName = MainApplication.SelectSingleNode(XElement.Parse(child.From.WizardEventXml), "/Event/EventItemProperties/Property/Property[Name='TargetProcessFieldName']/Value").Value;
                                if (!list.Keys.Contains(ContentFieldName))
                                {
                                    // The key keeps the raw name and the value drops "WD_", so
                                    // "WD_Contract" is stored under the key "WD_Contract" with the
                                    // value "Contract".
                                    list.Add(ContentFieldName, ContentFieldName.Replace("WD_", ""));
                                }
                            }
                            else
                            if (child.From.WizardEventName == "MoveDocument")
                            {
                                // These name tests are exact and case-sensitive, even though the
                                // match above ignores case.
                                if (MainApplication.SelectSingleNode(XElement.Parse(child.From.WizardEventXml), "/Event/EventItemProperties/Property/Property[Name='ProcessFieldName']") != null)
                                {
                                    string contentfieldValue = MainApplication.SelectSingleNode(XElement.Parse(child.From.WizardEventXml), "/Event/EventItemProperties/Property/Property[Name='ProcessFieldName']/Value").Value;
                                    if (!list.Keys.Contains(contentfieldValue))
                                    {
                                        list.Add(contentfieldValue, contentfieldValue.Replace("WD_", ""));
                                    }
                                }

                            }
                            else
                            if (child.From.WizardEventName == "GetSharePointDocumentReference")
                            {
                                if (MainApplication.SelectSingleNode(XElement.Parse(child.From.WizardEventXml), "/Event/EventItemProperties/Property[Name='Destination']") != null)
                                {
                                    string contentfieldValue = MainApplication.SelectSingleNode(XElement.Parse(child.From.WizardEventXml), "/Event/EventItemProperties/Property[Name='Destination']/FieldName").Value;
                                    if (!list.Keys.Contains(contentfieldValue))
                                    {
                                        list.Add(contentfieldValue, contentfieldValue.Replace("WD_", ""));
                                    }
                                }

                            }
                            else
                                if (child.From.WizardEventName == "CreateDocument" || child.From.WizardEventName == "ConvertDocuments")
                                {
                                    // ReferenceFieldName is a top-level property, not a nested one
                                    // like TargetProcessFieldName.
                                    if (MainApplication.SelectSingleNode(XDocument.Parse(child.From.WizardEventXml).Root, "/Event/EventItemProperties/Property[Name='ReferenceFieldName']/Value") != null)
                                    {
                                        string ContentFieldName = MainApplication.SelectSingleNode(XElement.Parse(child.From.WizardEventXml), "/Event/EventItemProperties/Property[Name='ReferenceFieldName']/Value").Value;
                                        if (!list.Keys.Contains(ContentFieldName))
                                        {
                                            list.Add(ContentFieldName, ContentFieldName.Replace("WD_", ""));
                                        }
                                    }

                                }
                        }
                        // Recursion happens for every line taken, matched or not, and carries that
                        // line's level.
                        GetRelatedContentFieldsChilds(child.From.FromLines, requiredEvent, ref list, intLevel);
                    }
                }
                else
                {
                    // A collection with one line is always checked and recursed into, with the
                    // level passed on unchanged.
                    if (String.Compare(child.From.WizardEventName, requiredEvent, StringComparison.CurrentCultureIgnoreCase) == 0)
                    {
                        if (MainApplication.SelectSingleNode(XElement.Parse(child.From.WizardEventXml), "/Event/EventItemProperties/Property/Property[Name='TargetProcessFieldName']") != null)
                        {
                            string ContentFieldName = MainApplication.SelectSingleNode(XElement.Parse(child.From.WizardEventXml), "/Event/EventItemProperties/Property/Property[Name='TargetProcessFieldName']/Value").Value;
                            if (!list.Keys.Contains(ContentFieldName))
                            {
                                list.Add(ContentFieldName, ContentFieldName.Replace("WD_", ""));
                            }
                        }
                        else
                            if (child.From.WizardEventName == "MoveDocument")
                            {
                                if (MainApplication.SelectSingleNode(XElement.Parse(child.From.WizardEventXml), "/Event/EventItemProperties/Property/Property[Name='ProcessFieldName']") != null)
                                {
                                    string contentfieldValue = MainApplication.SelectSingleNode(XElement.Parse(child.From.WizardEventXml), "/Event/EventItemProperties/Property/Property[Name='ProcessFieldName']/Value").Value;
                                    if (!list.Keys.Contains(contentfieldValue))
                                    {
                                        list.Add(contentfieldValue, contentfieldValue.Replace("WD_", ""));
                                    }
                                }
                            }
                            else
                                if (child.From.WizardEventName == "GetSharePointDocumentReference")
                                {
                                    if (MainApplication.SelectSingleNode(XElement.Parse(child.From.WizardEventXml), "/Event/EventItemProperties/Property[Name='Destination']") != null)
                                    {
                                        string contentfieldValue = MainApplication.SelectSingleNode(XElement.Parse(child.From.WizardEventXml), "/Event/EventItemProperties/Property[Name='Destination']/FieldName").Value;
                                        if (!list.Keys.Contains(contentfieldValue))
                                        {
                                            list.Add(contentfieldValue, contentfieldValue.Replace("WD_", ""));
                                        }
                                    }
                                }
                                else
                                if (child.From.WizardEventName == "CreateDocument" || child.From.WizardEventName == "ConvertDocuments")
                                {
                                    if (MainApplication.SelectSingleNode(XDocument.Parse(child.From.WizardEventXml).Root, "/Event/EventItemProperties/Property[Name='ReferenceFieldName']/Value") != null)
                                    {
                                        string ContentFieldName = MainApplication.SelectSingleNode(XElement.Parse(child.From.WizardEventXml), "/Event/EventItemProperties/Property[Name='ReferenceFieldName']/Value").Value;
                                        if (!list.Keys.Contains(ContentFieldName))
                                        {
                                            list.Add(ContentFieldName, ContentFieldName.Replace("WD_", ""));
                                        }
                                    }
                                }
                    }
                    GetRelatedContentFieldsChilds(child.From.FromLines, requiredEvent, ref list, intLevel);
                }
            }

        }
        /// <summary>
        /// Works like GetRelatedContentFields but fills a new dictionary whose keys record where
        /// each field lives: a ContentFieldDetail string holding the field name, the target site
        /// URL and the target library name, mapped to the field name without "WD_". The same field
        /// under two different sites or libraries therefore produces two entries.
        /// </summary>
        internal Dictionary<string, string> GetRelatedContentFieldMetaDataDetails(EventedList<Line> lines, XDocument doc, long level)
        {
            _dropCheckedLines = new List<EventedList<Line>>();
            // Single requires exactly one EventPageDetails child of the root, and the
            // RequiredInternalEventData element below may appear at most once.
            var PageWizardData = (from tmp in doc.Root.Elements() where tmp.Name == "EventPageDetails" select tmp).Single().Elements();
            Dictionary<string, string> returnList = new Dictionary<string, string>();
            try
            {
                if ((PageWizardData.Count(tmp => tmp.Name == "RequiredInternalEventData")) > 0)
                {
                    string[] requiredEvent = (from tmp in PageWizardData where tmp.Name == "RequiredInternalEventData" select tmp).Single().Value.Split('|');
                    // One walk runs for each '|'-separated name, and the visited list is cleared
                    // after each walk so every name sees all collections.
                    if (requiredEvent.GetUpperBound(0) == 0)
                    {
                        GetRelatedContentFieldMetaDataDetailsChilds(lines, requiredEvent[0], ref returnList, level);
                        _dropCheckedLines.Clear();
                        _dropCheckedLines = null;

                    }
                    else
                    {
                        for (int intCount = 0; intCount < requiredEvent.GetUpperBound(0) + 1; intCount++)
                        {
                            GetRelatedContentFieldMetaDataDetailsChilds(lines, requiredEvent[intCount], ref returnList, level);
                            _dropCheckedLines.Clear();
                        }
                    }
                }
                return returnList;
            }
            finally
            {
                if (PageWizardData != null)
                {
                    PageWizardData = null; 
                }
                if (_dropCheckedLines != null)
                {
                    _dropCheckedLines = null; 
                }
                if (returnList != null)
                {
                    returnList = null; 
                }
            }
        }

        /// <summary>
        /// Uses the same walk, level rule and event-type order as GetRelatedContentFieldsChilds,
        /// but each match reads three values. For a nested TargetProcessFieldName they are
        /// TargetSiteUrl and TargetDocLibName; MoveDocument's ProcessFieldName uses the same two;
        /// GetSharePointDocumentReference's Destination/FieldName uses SiteUrl and SharePointList;
        /// CreateDocument or ConvertDocuments use ReferenceFieldName, OutputSharePointUrl and
        /// OutputLibraryName.
        /// </summary>
        private void GetRelatedContentFieldMetaDataDetailsChilds(EventedList<Line> lines, string requiredEvent, ref Dictionary<string, string> list, long level)
        {
            long intLevel = level;
            if (_dropCheckedLines.Contains(lines)) return;
            _dropCheckedLines.Add(lines);
            // A new builder is made for each match, so no text carries over from one entry to the
            // next.
            StringBuilder contentFielddetail = null;
            try
            {
                foreach (Line child in lines)
                {
                    if (lines.Count > 1)
                    {
                        if (child.From.Level < intLevel)
                        {
                            intLevel = child.From.Level;
                            if (String.Compare(child.From.WizardEventName, requiredEvent, StringComparison.CurrentCultureIgnoreCase) == 0)
                            {
                                if (MainApplication.SelectSingleNode(XElement.Parse(child.From.WizardEventXml), "/Event/EventItemProperties/Property/Property[Name='TargetProcessFieldName']") != null)
                                {
                                    string ContentFieldName = MainApplication.SelectSingleNode(XElement.Parse(child.From.WizardEventXml), "/Event/EventItemProperties/Property/Property[Name='TargetProcessFieldName']/Value").Value;
                                    string TargetSiteUrl = MainApplication.SelectSingleNode(XElement.Parse(child.From.WizardEventXml), "/Event/EventItemProperties/Property/Property[Name='TargetSiteUrl']/Value").Value;
                                    string TargetLibraryName = MainApplication.SelectSingleNode(XElement.Parse(child.From.WizardEventXml), "/Event/EventItemProperties/Property/Property[Name='TargetDocLibName']/Value").Value;

                                    // Values are appended verbatim, with no XML escaping, between
                                    // fixed tags. For example field "WD_F", site "s" and library
                                    // "L" give
                                    // "<ContentFieldDetail><ContentFieldName>WD_F</ContentFieldName><TargetSiteUrl>s</TargetSiteUrl><TargetLibraryName>L</TargetLibraryName></ContentFieldDetail>".
                                    contentFielddetail = new StringBuilder();
                                    contentFielddetail.Append("<ContentFieldDetail>"); 
                                    contentFielddetail.Append("<ContentFieldName>");
                                    contentFielddetail.Append(ContentFieldName);
                                    contentFielddetail.Append("</ContentFieldName>"); 
                                    contentFielddetail.Append("<TargetSiteUrl>");
                                    contentFielddetail.Append(TargetSiteUrl);
                                    contentFielddetail.Append("</TargetSiteUrl>"); 
                                    contentFielddetail.Append("<TargetLibraryName>");
                                    contentFielddetail.Append(TargetLibraryName);
                                    contentFielddetail.Append("</TargetLibraryName>"); 
                                    contentFielddetail.Append("</ContentFieldDetail>"); 

                                    // The whole composed string is the key, so an entry is skipped
                                    // only when name, site and library are all identical.
                                    if (!list.Keys.Contains(Convert.ToString(contentFielddetail)))
                                    {
                                        list.Add(Convert.ToString(contentFielddetail), ContentFieldName.Replace("WD_", ""));
                                    }
                                }
                                else
                                    if (child.From.WizardEventName == "MoveDocument")
                                    {
                                        if (MainApplication.SelectSingleNode(XElement.Parse(child.From.WizardEventXml), "/Event/EventItemProperties/Property/Property[Name='ProcessFieldName']") != null)
                                        {
                                            string contentfieldValue = MainApplication.SelectSingleNode(XElement.Parse(child.From.WizardEventXml), "/Event/EventItemProperties/Property/Property[Name='ProcessFieldName']/Value").Value;
                                            // In this branch the plain field name is tested
                                            // against the keys before the detail string is built,
                                            // and the detail string is tested again before it is
                                            // added.
                                            if (!list.Keys.Contains(contentfieldValue))
                                            {
                                                string ContentFieldName = MainApplication.SelectSingleNode(XElement.Parse(child.From.WizardEventXml), "/Event/EventItemProperties/Property/Property[Name='ProcessFieldName']/Value").Value;
                                                string TargetSiteUrl = MainApplication.SelectSingleNode(XElement.Parse(child.From.WizardEventXml), "/Event/EventItemProperties/Property/Property[Name='TargetSiteUrl']/Value").Value;
                                                string TargetLibraryName = MainApplication.SelectSingleNode(XElement.Parse(child.From.WizardEventXml), "/Event/EventItemProperties/Property/Property[Name='TargetDocLibName']/Value").Value;

                                                contentFielddetail = new StringBuilder();
                                                contentFielddetail.Append("<ContentFieldDetail>"); 
                                                contentFielddetail.Append("<ContentFieldName>");
                                                contentFielddetail.Append(ContentFieldName);
                                                contentFielddetail.Append("</ContentFieldName>"); 
                                                contentFielddetail.Append("<TargetSiteUrl>");
                                                contentFielddetail.Append(TargetSiteUrl);
                                                contentFielddetail.Append("</TargetSiteUrl>"); 
                                                contentFielddetail.Append("<TargetLibraryName>");
                                                contentFielddetail.Append(TargetLibraryName);
                                                contentFielddetail.Append("</TargetLibraryName>"); 
                                                contentFielddetail.Append("</ContentFieldDetail>"); 

                                                if (!list.Keys.Contains(Convert.ToString(contentFielddetail)))
                                                {
                                                    list.Add(Convert.ToString(contentFielddetail), ContentFieldName.Replace("WD_", ""));
                                                }
                                            }
                                        }

                                    }
                                    else
                                        if (child.From.WizardEventName == "GetSharePointDocumentReference")
                                        {
                                            if (MainApplication.SelectSingleNode(XElement.Parse(child.From.WizardEventXml), "/Event/EventItemProperties/Property[Name='Destination']") != null)
                                            {
                                                // The field name is read twice from the same
                                                // Destination/FieldName path: once for the key test
                                                // and once for the entry.
                                                string contentfieldValue = MainApplication.SelectSingleNode(XElement.Parse(child.From.WizardEventXml), "/Event/EventItemProperties/Property[Name='Destination']/FieldName").Value;
                                                if (!list.Keys.Contains(contentfieldValue))
                                                {
                                                    string ContentFieldName = MainApplication.SelectSingleNode(XElement.Parse(child.From.WizardEventXml), "/Event/EventItemProperties/Property[Name='Destination']/FieldName").Value;
                                                    string TargetSiteUrl = MainApplication.SelectSingleNode(XElement.Parse(child.From.WizardEventXml), "/Event/EventItemProperties/Property[Name='SiteUrl']/Value").Value;
                                                    string TargetLibraryName = MainApplication.SelectSingleNode(XElement.Parse(child.From.WizardEventXml), "/Event/EventItemProperties/Property[Name='SharePointList']/Value").Value;

                                                    contentFielddetail = new StringBuilder();
                                                    contentFielddetail.Append("<ContentFieldDetail>"); 
                                                    contentFielddetail.Append("<ContentFieldName>");
                                                    contentFielddetail.Append(ContentFieldName);
                                                    contentFielddetail.Append("</ContentFieldName>"); 
                                                    contentFielddetail.Append("<TargetSiteUrl>");
                                                    contentFielddetail.Append(TargetSiteUrl);
                                                    contentFielddetail.Append("</TargetSiteUrl>"); 
                                                    contentFielddetail.Append("<TargetLibraryName>");
                                                    contentFielddetail.Append(TargetLibraryName);
                                                    contentFielddetail.Append("</TargetLibraryName>"); 
                                                    contentFielddetail.Append("</ContentFieldDetail>"); 

                                                    if (!list.Keys.Contains(Convert.ToString(contentFielddetail)))
                                                    {
                                                        list.Add(Convert.ToString(contentFielddetail), ContentFieldName.Replace("WD_", ""));
                                                    }
                                                }
                                            }
                                        }
                                        else
                                        if (child.From.WizardEventName.ToLower() == "createdocument" || child.From.WizardEventName.ToLower() == "convertdocuments")
                                        {
                                            // This branch lower-cases the event name, so it
                                            // matches CreateDocument and ConvertDocuments in any
                                            // case, unlike the exact test in
                                            // GetRelatedContentFieldsChilds.
                                            if (MainApplication.SelectSingleNode(XElement.Parse(child.From.WizardEventXml), "/Event/EventItemProperties/Property[Name='ReferenceFieldName']") != null)
                                            {
                                                string contentfieldValue = MainApplication.SelectSingleNode(XElement.Parse(child.From.WizardEventXml), "/Event/EventItemProperties/Property[Name='ReferenceFieldName']/Value").Value;
                                                if (!list.Keys.Contains(contentfieldValue))
                                                {
                                                    string ContentFieldName = MainApplication.SelectSingleNode(XElement.Parse(child.From.WizardEventXml), "/Event/EventItemProperties/Property[Name='ReferenceFieldName']/Value").Value;
                                                    string TargetSiteUrl = MainApplication.SelectSingleNode(XElement.Parse(child.From.WizardEventXml), "/Event/EventItemProperties/Property[Name='OutputSharePointUrl']/Value").Value;
                                                    string TargetLibraryName = MainApplication.SelectSingleNode(XElement.Parse(child.From.WizardEventXml), "/Event/EventItemProperties/Property[Name='OutputLibraryName']/Value").Value;

                                                    contentFielddetail = new StringBuilder();
                                                    contentFielddetail.Append("<ContentFieldDetail>"); 
                                                    contentFielddetail.Append("<ContentFieldName>");
                                                    contentFielddetail.Append(ContentFieldName);
                                                    contentFielddetail.Append("</ContentFieldName>"); 
                                                    contentFielddetail.Append("<TargetSiteUrl>");
                                                    contentFielddetail.Append(TargetSiteUrl);
                                                    contentFielddetail.Append("</TargetSiteUrl>"); 
                                                    contentFielddetail.Append("<TargetLibraryName>");
                                                    contentFielddetail.Append(TargetLibraryName);
                                                    contentFielddetail.Append("</TargetLibraryName>"); 
                                                    contentFielddetail.Append("</ContentFieldDetail>"); 

                                                    if (!list.Keys.Contains(Convert.ToString(contentFielddetail)))
                                                    {
                                                        list.Add(Convert.ToString(contentFielddetail), ContentFieldName.Replace("WD_", ""));
                                                    }
                                                }
                                            }
                                        }
                            }
                            // Recurses with this line's level whether or not the line matched.
                            GetRelatedContentFieldMetaDataDetailsChilds(child.From.FromLines, requiredEvent, ref list, intLevel);
                        }
                    }
                    else
                    {
                        // A collection with one line has no level filter. Here the MoveDocument
                        // branch builds its entry without the plain-name key test used in the
                        // multi-line branch.
                        if (String.Compare(child.From.WizardEventName, requiredEvent, StringComparison.CurrentCultureIgnoreCase) == 0)
                        {
                            if (MainApplication.SelectSingleNode(XElement.Parse(child.From.WizardEventXml), "/Event/EventItemProperties/Property/Property[Name='TargetProcessFieldName']") != null)
                            {
                                string ContentFieldName = MainApplication.SelectSingleNode(XElement.Parse(child.From.WizardEventXml), "/Event/EventItemProperties/Property/Property[Name='TargetProcessFieldName']/Value").Value;
                                string TargetSiteUrl = MainApplication.SelectSingleNode(XElement.Parse(child.From.WizardEventXml), "/Event/EventItemProperties/Property/Property[Name='TargetSiteUrl']/Value").Value;
                                string TargetLibraryName = MainApplication.SelectSingleNode(XElement.Parse(child.From.WizardEventXml), "/Event/EventItemProperties/Property/Property[Name='TargetDocLibName']/Value").Value;

                                contentFielddetail = new StringBuilder();
                                contentFielddetail.Append("<ContentFieldDetail>"); 
                                contentFielddetail.Append("<ContentFieldName>");
                                contentFielddetail.Append(ContentFieldName);
                                contentFielddetail.Append("</ContentFieldName>"); 
                                contentFielddetail.Append("<TargetSiteUrl>");
                                contentFielddetail.Append(TargetSiteUrl);
                                contentFielddetail.Append("</TargetSiteUrl>"); 
                                contentFielddetail.Append("<TargetLibraryName>");
                                contentFielddetail.Append(TargetLibraryName);
                                contentFielddetail.Append("</TargetLibraryName>"); 
                                contentFielddetail.Append("</ContentFieldDetail>"); 

                                // As in the multi-line branch, only an entry whose field, site and
                                // library all match an existing one is skipped.
                                if (!list.Keys.Contains(Convert.ToString(contentFielddetail)))
                                {
                                    list.Add(Convert.ToString(contentFielddetail), ContentFieldName.Replace("WD_", ""));
                                }
                            }
                            else
                                if (child.From.WizardEventName == "MoveDocument")
                                {
                                    if (MainApplication.SelectSingleNode(XElement.Parse(child.From.WizardEventXml), "/Event/EventItemProperties/Property/Property[Name='ProcessFieldName']") != null)
                                    {
                                        string ContentFieldName = MainApplication.SelectSingleNode(XElement.Parse(child.From.WizardEventXml), "/Event/EventItemProperties/Property/Property[Name='ProcessFieldName']/Value").Value;
                                        string TargetSiteUrl = MainApplication.SelectSingleNode(XElement.Parse(child.From.WizardEventXml), "/Event/EventItemProperties/Property/Property[Name='TargetSiteUrl']/Value").Value;
                                        string TargetLibraryName = MainApplication.SelectSingleNode(XElement.Parse(child.From.WizardEventXml), "/Event/EventItemProperties/Property/Property[Name='TargetDocLibName']/Value").Value;

                                        contentFielddetail = new StringBuilder();
                                        contentFielddetail.Append("<ContentFieldDetail>"); 
                                        contentFielddetail.Append("<ContentFieldName>");
                                        contentFielddetail.Append(ContentFieldName);
                                        contentFielddetail.Append("</ContentFieldName>"); 
                                        contentFielddetail.Append("<TargetSiteUrl>");
                                        contentFielddetail.Append(TargetSiteUrl);
                                        contentFielddetail.Append("</TargetSiteUrl>"); 
                                        contentFielddetail.Append("<TargetLibraryName>");
                                        contentFielddetail.Append(TargetLibraryName);
                                        contentFielddetail.Append("</TargetLibraryName>"); 
                                        contentFielddetail.Append("</ContentFieldDetail>"); 

                                        if (!list.Keys.Contains(Convert.ToString(contentFielddetail)))
                                        {
                                            list.Add(Convert.ToString(contentFielddetail), ContentFieldName.Replace("WD_", ""));
                                        }
                                    }
                                }
                                else
                                    if (child.From.WizardEventName == "GetSharePointDocumentReference")
                                    {
                                        if (MainApplication.SelectSingleNode(XElement.Parse(child.From.WizardEventXml), "/Event/EventItemProperties/Property[Name='Destination']") != null)
                                        {
                                            string contentfieldValue = MainApplication.SelectSingleNode(XElement.Parse(child.From.WizardEventXml), "/Event/EventItemProperties/Property[Name='Destination']/FieldName").Value;
                                            if (!list.Keys.Contains(contentfieldValue))
                                            {
                                                string ContentFieldName = MainApplication.SelectSingleNode(XElement.Parse(child.From.WizardEventXml), "/Event/EventItemProperties/Property[Name='Destination']/FieldName").Value;
                                                string TargetSiteUrl = MainApplication.SelectSingleNode(XElement.Parse(child.From.WizardEventXml), "/Event/EventItemProperties/Property[Name='SiteUrl']/Value").Value;
                                                string TargetLibraryName = MainApplication.SelectSingleNode(XElement.Parse(child.From.WizardEventXml), "/Event/EventItemProperties/Property[Name='SharePointList']/Value").Value;

                                                contentFielddetail = new StringBuilder();
                                                contentFielddetail.Append("<ContentFieldDetail>"); 
                                                contentFielddetail.Append("<ContentFieldName>");
                                                contentFielddetail.Append(ContentFieldName);
                                                contentFielddetail.Append("</ContentFieldName>"); 
                                                contentFielddetail.Append("<TargetSiteUrl>");
                                                contentFielddetail.Append(TargetSiteUrl);
                                                contentFielddetail.Append("</TargetSiteUrl>"); 
                                                contentFielddetail.Append("<TargetLibraryName>");
                                                contentFielddetail.Append(TargetLibraryName);
                                                contentFielddetail.Append("</TargetLibraryName>"); 
                                                contentFielddetail.Append("</ContentFieldDetail>"); 

                                                if (!list.Keys.Contains(Convert.ToString(contentFielddetail)))
                                                {
                                                    list.Add(Convert.ToString(contentFielddetail), ContentFieldName.Replace("WD_", ""));
                                                }
                                            }
                                        }
                                    }
                                    else
                                    if (child.From.WizardEventName.ToLower() == "createdocument" || child.From.WizardEventName.ToLower() == "convertdocuments")
                                    {
                                        if (MainApplication.SelectSingleNode(XElement.Parse(child.From.WizardEventXml), "/Event/EventItemProperties/Property[Name='ReferenceFieldName']") != null)
                                        {
                                            string contentfieldValue = MainApplication.SelectSingleNode(XElement.Parse(child.From.WizardEventXml), "/Event/EventItemProperties/Property[Name='ReferenceFieldName']/Value").Value;
                                            if (!list.Keys.Contains(contentfieldValue))
                                            {
                                                string ContentFieldName = MainApplication.SelectSingleNode(XElement.Parse(child.From.WizardEventXml), "/Event/EventItemProperties/Property[Name='ReferenceFieldName']/Value").Value;
                                                string TargetSiteUrl = MainApplication.SelectSingleNode(XElement.Parse(child.From.WizardEventXml), "/Event/EventItemProperties/Property[Name='OutputSharePointUrl']/Value").Value;
                                                string TargetLibraryName = MainApplication.SelectSingleNode(XElement.Parse(child.From.WizardEventXml), "/Event/EventItemProperties/Property[Name='OutputLibraryName']/Value").Value;

                                                contentFielddetail = new StringBuilder();
                                                contentFielddetail.Append("<ContentFieldDetail>"); 
                                                contentFielddetail.Append("<ContentFieldName>");
                                                contentFielddetail.Append(ContentFieldName);
                                                contentFielddetail.Append("</ContentFieldName>"); 
                                                contentFielddetail.Append("<TargetSiteUrl>");
                                                contentFielddetail.Append(TargetSiteUrl);
                                                contentFielddetail.Append("</TargetSiteUrl>"); 
                                                contentFielddetail.Append("<TargetLibraryName>");
                                                contentFielddetail.Append(TargetLibraryName);
                                                contentFielddetail.Append("</TargetLibraryName>"); 
                                                contentFielddetail.Append("</ContentFieldDetail>"); 

                                                if (!list.Keys.Contains(Convert.ToString(contentFielddetail)))
                                                {
                                                    list.Add(Convert.ToString(contentFielddetail), ContentFieldName.Replace("WD_", ""));
                                                }
                                            }
                                        }
                                    }
                        }
                        // The level is passed on unchanged, because a collection with one line
                        // never lowers it.
                        GetRelatedContentFieldMetaDataDetailsChilds(child.From.FromLines, requiredEvent, ref list, intLevel);
                    }
                }
            }
            finally
            {
               
                if (contentFielddetail!=null)
                {
                    contentFielddetail=null;
                }
            }
        }
    }
}
