using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Sourcecode.WebDesigner.Designer;
using SourceCode.WebDesigner.Designer.ObjectModel;

namespace SourceCode.WebDesigner.Designer.Events.ReferenceItem
{
    /// <summary>
    /// General routines used by Reference Item designer files.
    /// </summary>
    public class General
    {
        // Local used variables
        List<EventedList<Line>> _dropCheckedLines;


        #region "RelatedEvents"
        /// <summary>
        /// Retrieves a list of events that supplies the required internaleventdata format, based on the requirements specified in the metadata.
        /// </summary>
        /// <param name="lines">Collection of lines used by this activity.</param>
        /// <param name="doc">Event XML metadata.</param>
        /// <param name="level">The activity's position in the process diagram, from its source activity.</param>
        /// <returns>A list of events suppling the correct data format, for this activity.</returns>
        internal Dictionary<string, string> GetRelatedEvents(EventedList<Line> lines, XDocument doc, long level)
        {
            // The XML is read only when RequiredInternalEventData is present. Without it, the
            // result is an empty dictionary.
            string tmp = string.Empty;

            // Declare and initialize the IEnumerable collection.
            _dropCheckedLines = new List<EventedList<Line>>();
            // Single throws InvalidOperationException unless the root has exactly one
            // EventPageDetails child.
            IEnumerable<XElement> EventPageDetailsLevel0 = doc.Root.Elements().Single(e => e.Name == "EventPageDetails").Elements();

            // Initialize the return dictionary
            Dictionary<string, string> _retVal = new Dictionary<string, string>();

            try
            {
                // Check if the activity's  event requires internaleventdata
                // The values specified in this XML element are the event names
                // that supply the format required based on the 
                if (EventPageDetailsLevel0.Count(e => e.Name == "RequiredInternalEventData") > 0)
                {
                    // Split the values specified
                    tmp = EventPageDetailsLevel0.Single(e => e.Name == "RequiredInternalEventData").Value;
                    // Split never returns an empty array. An empty value gives one empty name,
                    // which then matches only sources whose WizardEventName is empty.
                    string[] arrLines = tmp.Split('|');

                    // An upper bound of 0 means the value held exactly one event name.
                    if (arrLines.GetUpperBound(0) == 0)
                    {
                        GetRelatedEventsChilds(lines, arrLines[0], ref _retVal, level);

                        // The visited list is a field shared by every walk in this instance, so it
                        // is cleared once the search ends.
                        _dropCheckedLines.Clear();
                        _dropCheckedLines = null;
                    }
                    else
                    {
                        // Loop through each event, and start the search
                        for (int i = 0; i < arrLines.GetUpperBound(0) + 1; i++)
                        {
                            GetRelatedEventsChilds(lines, arrLines[i], ref _retVal, level);
                            // The list is cleared between names so each required event gets a full
                            // walk. An activity skipped for one name can still match the next.
                            _dropCheckedLines.Clear();
                        }
                    }
                }

                return _retVal;
            }
            finally
            {
                if (EventPageDetailsLevel0 != null)
                {
                    EventPageDetailsLevel0 = null;
                }

                // The field is left null after every public entry point. Each entry point must
                // create a new list before calling a recursive routine, because those routines
                // dereference it.
                if (_dropCheckedLines != null)
                {
                    _dropCheckedLines = null;
                }

                // The return value was already evaluated, so nulling these locals has no effect on
                // the dictionary the caller receives.
                if (_retVal != null)
                {
                    _retVal = null;
                }
            }

        }

        /// <summary>
        /// Recursive routine for finding and retrieving a required activity by event name.
        /// </summary>
        /// <param name="lines">Collection of lines to search</param>
        /// <param name="requiredEvent">The event name being searched for.</param>
        /// <param name="list">Current search results</param>
        /// <param name="level">The activity's position in the process diagram, from its source activity.</param>
        private void GetRelatedEventsChilds(EventedList<Line> lines, string requiredEvent, ref Dictionary<string, string> list, long level)
        {
            // Exit if the line has already been retrieved
            if (_dropCheckedLines.Contains(lines))
                return;

            _dropCheckedLines.Add(lines);
            long myLevel = level;

            // Search for the required event
            foreach (Line l in lines)
            {
                // Check for multiple communication paths to the current activity
                if (lines.Count > 1)
                {
                    // Where an activity has more than one incoming line, only lines whose source
                    // sits at a lower level than any line followed so far are taken. myLevel drops
                    // to each followed source's level. For example, at level 5 with sources at
                    // levels 3, 4 and 2 (in that order), the walk follows 3, skips 4 and follows
                    // 2.
                    if (l.From.Level < myLevel)
                    {
                        myLevel = l.From.Level;

                        if (String.Compare(l.From.WizardEventName, requiredEvent, true) == 0)
                        {
                            // Event name found, Add to return xml
                            if (l.From.WizardEventName == "CopyListItem")
                            {
                                // The match above ignores case, but this test does not. A source
                                // named "copylistitem" therefore reads ProcessFieldName, not
                                // TargetProcessFieldName.
                                if (MainApplication.SelectSingleNode(XDocument.Parse(l.From.WizardEventXml).Root, "/Event/EventItemProperties/Property/Property[Name='TargetProcessFieldName']/Value") != null)
                                {
                                    // The key is the source activity's Name without braces. The
                                    // value has every "WD_" removed, so "WD_0001" becomes "0001".
                                    // A key reached again is set again, with the same value.
                                    list[l.From.Name.ToString().Replace("{", "").Replace("}", "")] = MainApplication.SelectSingleNode(XDocument.Parse(l.From.WizardEventXml).Root, "/Event/EventItemProperties/Property/Property[Name='TargetProcessFieldName']/Value").Value.ToString().Replace("WD_", "");
                                }
                            }
                            else
                            {
                                if (MainApplication.SelectSingleNode(XDocument.Parse(l.From.WizardEventXml).Root, "/Event/EventItemProperties/Property/Property[Name='ProcessFieldName']/Value") != null)
                                {
                                    list[l.From.Name.ToString().Replace("{", "").Replace("}", "")] = MainApplication.SelectSingleNode(XDocument.Parse(l.From.WizardEventXml).Root, "/Event/EventItemProperties/Property/Property[Name='ProcessFieldName']/Value").Value.ToString().Replace("WD_", "");
                                }
                            }
                        }

                        // Continue the search
                        GetRelatedEventsChilds(l.From.FromLines, requiredEvent, ref list, myLevel);
                    }
                }
                else
                {
                    // With a single incoming line, the line is followed whatever its source's
                    // level, and the level is passed on unchanged.
                    if (String.Compare(l.From.WizardEventName, requiredEvent, true) == 0)
                    {
                        // Event name found, Add to return xml
                        if (l.From.WizardEventName == "CopyListItem")
                        {
                            if (MainApplication.SelectSingleNode(XDocument.Parse(l.From.WizardEventXml).Root, "/Event/EventItemProperties/Property/Property[Name='TargetProcessFieldName']/Value") != null)
                            {
                                list[l.From.Name.ToString().Replace("{", "").Replace("}", "")] = MainApplication.SelectSingleNode(XDocument.Parse(l.From.WizardEventXml).Root, "/Event/EventItemProperties/Property/Property[Name='TargetProcessFieldName']/Value").Value.ToString().Replace("WD_", "");
                            }
                        }
                        else
                        {
                            if (MainApplication.SelectSingleNode(XDocument.Parse(l.From.WizardEventXml).Root, "/Event/EventItemProperties/Property/Property[Name='ProcessFieldName']/Value") != null)
                            {
                                list[l.From.Name.ToString().Replace("{", "").Replace("}", "")] = MainApplication.SelectSingleNode(XDocument.Parse(l.From.WizardEventXml).Root, "/Event/EventItemProperties/Property/Property[Name='ProcessFieldName']/Value").Value.ToString().Replace("WD_", "");
                            }
                        }
                    }

                    // Continue the search
                    GetRelatedEventsChilds(l.From.FromLines, requiredEvent, ref list, myLevel);
                }
            }
        }

        #endregion

        #region "RequiredInternalEventDataFields"

        /// <summary>
        /// Retrieves an activities required "internaleventdata" fields, by activity unique reference id.
        /// </summary>
        /// <param name="lines">Collection of lines used by this activity.</param>
        /// <param name="activtyGUID">Current activity unique id.</param>
        /// <param name="activityWizardEventXml">Current activity's wizzard XML.</param>
        /// <param name="level">The activity's position in the process diagram, from its source activity.</param>
        /// <returns>The source activity's xml properties</returns>
        internal XDocument GetRequiredInternalEventDataFields(EventedList<Line> lines, string activtyGUID, string activityWizardEventXml, long level)
        {
            // Initialize the IEnumerable collection.
            _dropCheckedLines = new List<EventedList<Line>>();
            XDocument myEventData = null;
            XDocument PropertySetXMLTemplate = null;

            XElement PropertiesElement = null;
            XDocument tmpEventXML = null;
            XElement PropertyElement = null;
            XElement NameElement = null;
            XElement ValueElement = null;

            try
            {
                string childEventXml = string.Empty;
                // activtyGUID.ToString() throws NullReferenceException when the id is null, so
                // only an empty id reaches the null return.
                if (!string.IsNullOrEmpty(activtyGUID.ToString()))
                {

                    // Find my child event XML
                    GetRequiredInternalEventDataFieldsChilds(lines, activtyGUID.ToString(), ref childEventXml);

                    // Retrieve Required internaleventdata
                    myEventData = XDocument.Parse(MainApplication.SelectSingleNode(XDocument.Parse(activityWizardEventXml).Root, "/Event/EventPageDetails/RequiredInternalEventDataFields").ToString());
                    // If no source was found, this document has no root element and is still
                    // returned, never null.
                    PropertySetXMLTemplate = new XDocument();

                    if (childEventXml.ToString().Length > 0)
                    {
                        PropertiesElement = new XElement("Properties");
                        PropertySetXMLTemplate.Add(PropertiesElement);

                        // Retrieve the source event's XML, so we extract information about this event
                        tmpEventXML = XDocument.Parse(childEventXml);

                        // Retrieve the properties from this event, and map them to the current event required properties
                        foreach (XElement x in myEventData.Root.Elements())
                        {
                            // Add new property
                            PropertyElement = new XElement("Property");
                            PropertiesElement.Add(PropertyElement);

                            // Set property name
                            NameElement = new XElement("Name");
                            ValueElement = new XElement("Value");

                            // Every required field gets a Property with its Name. For a
                            // CopyListItem, any name other than the four handled ones keeps an
                            // empty Value.
                            NameElement.Value = x.Element("Name").Value;

                            // The CopyListItem mapping applies only when the source's root "name"
                            // attribute, lower-cased, is "copylistitem" and it has a
                            // TargetProcessFieldName. Any other source goes to the generic branch.
                            if (MainApplication.SelectSingleNode(tmpEventXML.Root, "/Event/EventItemProperties/Property/Property[Name='TargetProcessFieldName']") != null && tmpEventXML.Root.Attribute("name").Value.ToLower() == "copylistitem")
                            {
                                // Set the value from the source
                                if (x.Element("Name").Value == "ProcessFieldName")
                                {
                                    // A CopyListItem's target field becomes this activity's
                                    // ProcessFieldName.
                                    ValueElement.Value = MainApplication.SelectSingleNode(tmpEventXML.Root, "/Event/EventItemProperties/Property/Property[Name='TargetProcessFieldName']/Value").Value;
                                }
                                else if (x.Element("Name").Value == "SPSUrl")
                                {
                                    ValueElement.Value = MainApplication.SelectSingleNode(tmpEventXML.Root, "/Event/EventItemProperties/Property/Property[Name='TargetSiteURL']/Value").Value;
                                }
                                else if (x.Element("Name").Value == "ListName")
                                {
                                    ValueElement.Value = MainApplication.SelectSingleNode(tmpEventXML.Root, "/Event/EventItemProperties/Property/Property[Name='TargetListName']/Value").Value;
                                }
                                else if (x.Element("Name").Value == "ContentType")
                                {
                                    // This call creates and then nulls the shared visited list.
                                    // The id walk has already finished, so nothing here depends on
                                    // that list afterwards.
                                    ValueElement.Value = GetCopiedOrCreatedListContentTypeWithContentField(lines, MainApplication.SelectSingleNode(tmpEventXML.Root, "/Event/EventItemProperties/Property/Property[Name='TargetProcessFieldName']/Value").Value, level);
                                }
                            }
                            else
                            {
                                // For other sources, each required field's Value is an XPath
                                // evaluated against the source event's XML.
                                ValueElement.Value = MainApplication.SelectSingleNode(tmpEventXML.Root, x.Element("Value").Value).Value;
                            }
                            PropertyElement.Add(NameElement);
                            PropertyElement.Add(ValueElement);
                        }

                        // The nested content-type lookup may already have set the field to null,
                        // hence the check.
                        if (_dropCheckedLines != null)
                        {
                            _dropCheckedLines.Clear();
                            _dropCheckedLines = null;
                        }
                    }

                    return PropertySetXMLTemplate;
                }

                return null;
            }
            finally
            {
                if (_dropCheckedLines != null)
                {
                    _dropCheckedLines = null;
                }

                if (myEventData != null)
                {
                    myEventData = null;
                }

                if (PropertySetXMLTemplate != null)
                {
                    PropertySetXMLTemplate = null;
                }

                if (PropertiesElement !=null)
                {
                    PropertiesElement = null;
                }

                if (tmpEventXML != null)
                {
                    tmpEventXML = null;
                }

                if (PropertyElement != null)
                {
                    PropertyElement = null;
                }

                if (NameElement != null)
                {
                    NameElement = null;
                }

                if (ValueElement != null)
                {
                    ValueElement = null;
                }
                
            }

        }

        /// <summary>
        /// Based off of the underlying ContentField specified in the activity's wizard XML, a search is done to check for a previous CopyListItem/CreateListItem activity.
        /// If the contentfield for the CopyListItem/CreateListItem activity matches the selected ContentField (which will be the case for a Set List Field active selection), 
        /// the ContentType specified for the matched one will be returned.
        /// </summary>
        /// <example>
        /// CopyListItem activity is added with contentfield WD_0001
        /// Set List Field is added with contentfield = WD_0001 and targetprocessfiledname pointing at the source WD_0001.
        /// Instead of now pointing at the form ID value in the target list, it will now point to the value from the SPContentType value from Main.dat
        /// </example>
        /// <param name="lines">Collection of lines used by this activity.</param>
        /// <param name="contentField">The current activity's associated ContentField</param>
        /// <param name="level">The activity's position in the process diagram, from its source activity.</param>
        /// <returns>The ContenType to use for a Set List Field event activity</returns>
        internal string GetCopiedOrCreatedListContentTypeWithContentField(EventedList<Line> lines, string contentField, long level)
        {
            // Initialize the IEnumerable collection.
            _dropCheckedLines = new List<EventedList<Line>>();

            // Initialize the return dictionary
            Dictionary<string, string> _retVal = new Dictionary<string, string>();

            try
            {
                // The result goes through the createdContentType field, so the field is reset
                // first. An empty string is returned when no matching CreateListItem is found.
                createdContentType = string.Empty;

                // The dictionary passed here is never written to by the walk. Only
                // createdContentType carries the result.
                GetCopiedOrCreatedListContentTypeWithContentFieldChilds(lines, contentField, ref _retVal, level);


                return createdContentType;
            }
            finally
            {
                if (_dropCheckedLines != null)
                {
                    _dropCheckedLines = null;
                }

                if (_retVal != null)
                {
                    _retVal = null;
                }
            }

        }

        /// <summary>
        /// This field is shared by all content-type searches on this instance and holds the last
        /// match found.
        /// </summary>
        private string createdContentType = string.Empty;



        /// <summary>
        /// Recursive routine for finding and retrieving the source activity by event name.
        /// </summary>
        /// <param name="lines">Collection of lines used by this activity.</param>
        /// <param name="contentField">The current activity's associated ContentField</param>
        /// <param name="list">Dictionary containing search results</param>
        /// <param name="level">The activity's position in the process diagram, from its source activity.</param>
        /// <returns>The previous activity's XML metadata.</returns>
        private void GetCopiedOrCreatedListContentTypeWithContentFieldChilds(EventedList<Line> lines, string contentField, ref Dictionary<string, string> list, long level)
        {
            // Exit if the line has already been retrieved
            if (_dropCheckedLines.Contains(lines))
                return;

            _dropCheckedLines.Add(lines);
            long myLevel = level;

            // Search for the required event
            foreach (Line l in lines)
            {
                // Check for multiple communication paths to the current activity
                if (lines.Count > 1)
                {
                    if (l.From.Level < myLevel)
                    {
                        myLevel = l.From.Level;

                        if (String.Compare(l.From.WizardEventName, "CopyListItem", true) == 0 || String.Compare(l.From.WizardEventName, "CreateListItem", true) == 0)
                        {
                            // Event name found, Add to return xml
                            if (l.From.WizardEventName == "CopyListItem")
                            {
                                // Get ContentField of source event to compare with selected ContentField
                                if (contentField == MainApplication.SelectSingleNode(XDocument.Parse(l.From.WizardEventXml).Root, "/Event/EventItemProperties/Property/Property[Name='TargetProcessFieldName']/Value").Value.ToString())
                                {
                                    // When a CopyListItem's target is the searched field, the
                                    // search switches to that copy's source field, so the chain of
                                    // copies is traced back to its origin. The new value applies
                                    // to the rest of this loop and deeper calls, not to callers.
                                    contentField = MainApplication.SelectSingleNode(XDocument.Parse(l.From.WizardEventXml).Root, "/Event/EventItemProperties/Property/Property[Name='ProcessFieldName']/Value").Value.ToString();
                                }
                            }
                            else if (l.From.WizardEventName == "CreateListItem")
                            {
                                // Get ContentField of source event to compare with selected ContentField
                                if (contentField == MainApplication.SelectSingleNode(XDocument.Parse(l.From.WizardEventXml).Root, "/Event/EventItemProperties/Property/Property[Name='ProcessFieldName']/Value").Value.ToString())
                                {
                                    // A CreateListItem whose ProcessFieldName equals the (possibly
                                    // redirected) field supplies the content type.
                                    createdContentType = MainApplication.SelectSingleNode(XDocument.Parse(l.From.WizardEventXml).Root, "/Event/EventItemProperties/Property/Property[Name='ContentType']/Value").Value.ToString();
                                    // This return ends only the current call. Calling frames keep
                                    // looping, and a later match overwrites createdContentType.
                                    return;
                                }
                            }
                        }

                        // Continue the search
                        GetCopiedOrCreatedListContentTypeWithContentFieldChilds(l.From.FromLines, contentField, ref list, myLevel);
                    }
                }
                else
                {
                    if (String.Compare(l.From.WizardEventName, "CopyListItem", true) == 0 || String.Compare(l.From.WizardEventName, "CreateListItem", true) == 0)
                    {
                        // Event name found, Add to return xml
                        if (l.From.WizardEventName == "CopyListItem")
                        {
                            // Get ContentField of source event to compare with selected ContentField
                            if (contentField == MainApplication.SelectSingleNode(XDocument.Parse(l.From.WizardEventXml).Root, "/Event/EventItemProperties/Property/Property[Name='TargetProcessFieldName']/Value").Value.ToString())
                            {
                                // Same redirection as the multi-line case: the copy's source field
                                // becomes the field to look for further up.
                                contentField = MainApplication.SelectSingleNode(XDocument.Parse(l.From.WizardEventXml).Root, "/Event/EventItemProperties/Property/Property[Name='ProcessFieldName']/Value").Value.ToString();
                            }
                        }
                        else if (l.From.WizardEventName == "CreateListItem")
                        {
                            // Get ContentField of source event to compare with selected ContentField
                            if (contentField == MainApplication.SelectSingleNode(XDocument.Parse(l.From.WizardEventXml).Root, "/Event/EventItemProperties/Property/Property[Name='ProcessFieldName']/Value").Value.ToString())
                            {
                                // As above, a later match in an outer frame can overwrite this
                                // value.
                                createdContentType = MainApplication.SelectSingleNode(XDocument.Parse(l.From.WizardEventXml).Root, "/Event/EventItemProperties/Property/Property[Name='ContentType']/Value").Value.ToString();
                                return;
                            }
                        }
                    }

                    // Continue the search
                    GetCopiedOrCreatedListContentTypeWithContentFieldChilds(l.From.FromLines, contentField, ref list, myLevel);
                }
            }
        }

        /// <summary>
        /// Recursive routine for finding and retrieving the source activity by event name.
        /// </summary>
        /// <param name="lines">Collection of lines used by this activity.</param>
        /// <param name="requiredGUID">The current activity's unique refernce id</param>
        /// <returns>The previous activity's XML metadata.</returns>
        private void GetRequiredInternalEventDataFieldsChilds(EventedList<Line> lines, string requiredGUID, ref string _childEventXml)
        {
            // Exit if the line has already been retrieved
            if (_dropCheckedLines.Contains(lines))
                return;

            _dropCheckedLines.Add(lines);

            // Search for the required event
            foreach (Line l in lines)
            {
                // Names are compared without braces and ignoring case, so "{ABC}" matches a
                // requiredGUID of "abc".
                if (String.Compare(l.From.Name.ToString().Replace("{", "").Replace("}", ""), requiredGUID, true) == 0)
                {
                    // Event name found, save the events XML and exit, with the required information
                    _childEventXml = l.From.WizardEventXml;
                    // This return ends only this call. Outer frames continue with their remaining
                    // lines and may overwrite the XML with a later match.
                    return;
                }

                // Continue the search
                GetRequiredInternalEventDataFieldsChilds(l.From.FromLines, requiredGUID, ref _childEventXml);

            }
        }

        #endregion

        #region "NotAllowedAfterInternalEventData"

        /// <summary>
        /// Retrieves a list of events (ContentFields) that replies the required internaleventdata format, and cannot be modified within the process.
        /// </summary>
        /// <param name="lines">Collection of lines used by this activity.</param>
        /// <param name="doc">Current activity's XML metadata.</param>
        /// <returns></returns>
        public Dictionary<string, string> NotAllowedAfterInternalEventData(EventedList<Line> lines, XDocument doc)
        {
            // This walk does not filter by level. Every incoming line is followed.
            string tmp = string.Empty;

            // Declare and initialize the IEnumerable collection.
            _dropCheckedLines = new List<EventedList<Line>>();
            // Single throws unless exactly one EventPageDetails child exists.
            IEnumerable<XElement> EventPageDetailsLevel0 = doc.Root.Elements().Single(e => e.Name == "EventPageDetails").Elements();

            // Initialize the return dictionary
            Dictionary<string, string> _retVal = new Dictionary<string, string>();

            try
            {
                // Check if the current activity's event requires internaleventdata
                // The values specified in this XML element are the event names
                // that supply the format required based on the space
                if (EventPageDetailsLevel0.Count(e => e.Name == "NotAllowedAfterInternalEventData") > 0)
                {
                    // Split the values specified
                    tmp = EventPageDetailsLevel0.Single(e => e.Name == "NotAllowedAfterInternalEventData").Value;
                    // A value with no '|' yields a single name and takes the first branch.
                    string[] arrLines = tmp.Split('|');

                    if (arrLines.GetUpperBound(0) == 0)
                    {
                        NotAllowedAfterInternalEventDataChilds(lines, arrLines[0], ref _retVal);

                        _dropCheckedLines.Clear();
                        _dropCheckedLines = null;
                    }
                    else
                    {
                        // Loop through each event, and start the search
                        for (int i = 0; i < arrLines.GetUpperBound(0) + 1; i++)
                        {
                            NotAllowedAfterInternalEventDataChilds(lines, arrLines[i], ref _retVal);
                            // The list is cleared between names so each name walks the whole
                            // diagram again.
                            _dropCheckedLines.Clear();
                        }
                    }
                }

                // Unlike the other entry points, the shared visited list is not nulled here when
                // several names were searched, and it is left cleared.
                return _retVal;
            }
            finally
            {
                if (EventPageDetailsLevel0 != null)
                {
                    EventPageDetailsLevel0 = null;
                }

                if (_retVal != null)
                {
                    _retVal = null;
                }
            }
        }

        /// <summary>
        /// Recursive routine to search for the required event
        /// </summary>
        /// <param name="lines">Collection of lines to search</param>
        /// <param name="requiredEvent">The event name being searched for.</param>
        /// <param name="list">Resulting search collection</param>
        private void NotAllowedAfterInternalEventDataChilds(EventedList<Line> lines, string requiredEvent, ref Dictionary<string, string> list)
        {
            // Exit if the line has already been retrieved
            if (_dropCheckedLines.Contains(lines))
                return;

            _dropCheckedLines.Add(lines);

            string tmp = string.Empty;
            IEnumerable<XElement> EventPageDetailsLevel0 = null;

            try
            {
                // Search for the required event
                foreach (Line l in lines)
                {
                    string contentField = string.Empty;
                    if (String.Compare(l.From.WizardEventName, requiredEvent, true) == 0)
                    {
                        // Get the required internaleventdata information for this activity
                        EventPageDetailsLevel0 = XDocument.Parse(l.From.WizardEventXml).Root.Elements().Single(e => e.Name == "EventPageDetails").Elements();
                        // Single throws if a matching source has no
                        // RequiredInternalEventDataValue, or has more than one.
                        tmp = EventPageDetailsLevel0.Single(e => e.Name == "RequiredInternalEventDataValue").Value;

                        // Event name found, Add to return xml
                        try
                        {
                            // Try and convert to Xml, if Xml can be get the ContentFieldValue, if not the value returned 
                            // is for the InternalEventDataType
                            contentField = XElement.Parse(tmp).Element("ContentFieldName").Value;
                        }
                        catch { contentField = tmp; }

                        // The presence check and the key added both have their braces removed.
                        // For example, "{abc}" is checked and stored as "abc".
                        var key = contentField.Replace("{", "").Replace("}", "");
                        if (!list.ContainsKey(key))
                        {
                            // The value is the display name of the activity that supplies the
                            // field.
                            list.Add(key, l.From.DisplayName);
                        }
                    }

                    // Continue the search
                    NotAllowedAfterInternalEventDataChilds(l.From.FromLines, requiredEvent, ref list);

                }
            }
            finally
            {
                if (EventPageDetailsLevel0 != null)
                {
                    EventPageDetailsLevel0 = null;
                }
            }
        } 


        #endregion

        #region "RelatedContentFields"

        /// <summary>
        /// Retrieves a list of internals (ie. ContentFields) created from an external source.
        /// </summary>
        /// <param name="lines">Collection of lines used by this activity.</param>
        /// <param name="doc">Event XML metadata.</param>
        /// <param name="level">The activity's position in the process diagram, from its source activity.</param>
        /// <returns>A list of internals (ie. ContentFields) created from an external source.</returns>
        internal Dictionary<string, string> GetRelatedContentFields(EventedList<Line> lines, XDocument doc, long level, Dictionary<string, string> items)
        {
            string tmp = string.Empty;

            // Declare and initialize the IEnumerable collection.
            _dropCheckedLines = new List<EventedList<Line>>();
            IEnumerable<XElement> EventPageDetailsLevel0 = doc.Root.Elements().Single(e => e.Name == "EventPageDetails").Elements();

            // Initialize the return dictionary
            Dictionary<string, string> _retVal = items;

            try
            {
                // Check if the activity's  event requires internaleventdata
                // The values specified in this XML element are the event names
                // that supply the format required based on the 
                if (EventPageDetailsLevel0.Count(e => e.Name == "RequiredInternalEventData") > 0)
                {
                    // Split the values specified
                    tmp = EventPageDetailsLevel0.Single(e => e.Name == "RequiredInternalEventData").Value;
                    // One name or several separated by '|' are handled the same way except for
                    // clearing the visited list.
                    string[] arrLines = tmp.Split('|');

                    if (arrLines.GetUpperBound(0) == 0)
                    {
                        GetRelatedContentFieldsChilds(lines, arrLines[0], ref _retVal, level);

                        _dropCheckedLines.Clear();
                        _dropCheckedLines = null;
                    }
                    else
                    {
                        // Loop through each event, and start the search
                        for (int i = 0; i < arrLines.GetUpperBound(0) + 1; i++)
                        {
                            GetRelatedContentFieldsChilds(lines, arrLines[i], ref _retVal, level);
                            _dropCheckedLines.Clear();
                        }
                    }
                }

                return _retVal;
            }
            finally
            {
                if (EventPageDetailsLevel0 != null)
                {
                    EventPageDetailsLevel0 = null;
                }

                if (_dropCheckedLines != null)
                {
                    _dropCheckedLines = null;
                }

                if (_retVal != null)
                {
                    _retVal = null;
                }
            }

        }

        /// <summary>
        /// Recursive routine for finding and retrieving a required internals related to an external fields
        /// </summary>
        /// <param name="lines">Collection of lines to search</param>
        /// <param name="requiredEvent">The event name being searched for.</param>
        /// <param name="list">Current search results</param>
        /// <param name="level">The activity's position in the process diagram, from its source activity.</param>
        private void GetRelatedContentFieldsChilds(EventedList<Line> lines, string requiredEvent, ref Dictionary<string, string> list, long level)
        {
            // Exit if the line has already been retrieved
            if (_dropCheckedLines.Contains(lines))
                return;

            _dropCheckedLines.Add(lines);
            long myLevel = level;

            // Search for the required event
            foreach (Line l in lines)
            {
                // Check for multiple communication paths to the current activity
                if (lines.Count > 1)
                {
                    // The same level rule as GetRelatedEventsChilds: on multi-line activities,
                    // only sources at a strictly lower level than the last followed one are taken.
                    if (l.From.Level < myLevel)
                    {
                        myLevel = l.From.Level;

                        if (String.Compare(l.From.WizardEventName, requiredEvent, true) == 0)
                        {
                            // Event name found, Add to return xml
                            if (MainApplication.SelectSingleNode(XElement.Parse(l.From.WizardEventXml), "/Event/EventItemProperties/Property/Property[Name='TargetProcessFieldName']") != null)
                            {
                                // TargetProcessFieldName takes priority. ProcessFieldName is used
                                // only for MoveDocument sources that lack it.
                                var tpFieldName = MainApplication.SelectSingleNode(XElement.Parse(l.From.WizardEventXml), "/Event/EventItemProperties/Property/Property[Name='TargetProcessFieldName']/Value").Value;

                                // The key is the full field name and the value drops "WD_". Fields
                                // already present, including ones the caller supplied, are
                                // skipped.
                                if (!list.Keys.Contains(tpFieldName))
                                {
                                    list.Add(tpFieldName, tpFieldName.Replace("WD_", ""));
                                }
                            }
                            else if (l.From.WizardEventName == "MoveDocument" && MainApplication.SelectSingleNode(XElement.Parse(l.From.WizardEventXml), "/Event/EventItemProperties/Property/Property[Name='ProcessFieldName']") != null)
                            {
                                var tpFieldName = MainApplication.SelectSingleNode(XElement.Parse(l.From.WizardEventXml), "/Event/EventItemProperties/Property/Property[Name='ProcessFieldName']/Value").Value;

                                if (!list.Keys.Contains(tpFieldName))
                                {
                                    list.Add(tpFieldName, tpFieldName.Replace("WD_", ""));
                                }
                            }
                        }

                        // Continue the search
                        GetRelatedContentFieldsChilds(l.From.FromLines, requiredEvent, ref list, myLevel);
                    }
                }
                else
                {
                    // With one incoming line, the level is not checked.
                    if (String.Compare(l.From.WizardEventName, requiredEvent, true) == 0)
                    {
                        // Event name found, Add to return xml
                        if (MainApplication.SelectSingleNode(XElement.Parse(l.From.WizardEventXml), "/Event/EventItemProperties/Property/Property[Name='TargetProcessFieldName']") != null)
                        {
                            var tpFieldName = MainApplication.SelectSingleNode(XElement.Parse(l.From.WizardEventXml), "/Event/EventItemProperties/Property/Property[Name='TargetProcessFieldName']/Value").Value;
                            if (!list.Keys.Contains(tpFieldName))
                            {
                                list.Add(tpFieldName, tpFieldName.Replace("WD_", ""));
                            }
                        }
                        else if (l.From.WizardEventName == "MoveDocument" && MainApplication.SelectSingleNode(XElement.Parse(l.From.WizardEventXml), "/Event/EventItemProperties/Property/Property[Name='ProcessFieldName']") != null)
                        {
                            var tpFieldName = MainApplication.SelectSingleNode(XElement.Parse(l.From.WizardEventXml), "/Event/EventItemProperties/Property/Property[Name='ProcessFieldName']/Value").Value;
                            if (!list.Keys.Contains(tpFieldName))
                            {
                                list.Add(tpFieldName, tpFieldName.Replace("WD_", ""));
                            }
                        }
                    }

                    // Continue the search
                    GetRelatedContentFieldsChilds(l.From.FromLines, requiredEvent, ref list, myLevel);
                }
            }
        }

        #endregion

        #region "ContentFieldMetaData"

        /// <summary>
        /// Retrieves information related to ContentFields (internals) related to other internals, so some informational guidance data can be used to assist the developer
        /// within the process.
        /// </summary>
        /// <param name="lines">Collection of lines used by this activity.</param>
        /// <param name="doc">Event XML metadata.</param>
        /// <param name="level">The activity's position in the process diagram, from its source activity.</param>
        /// <returns>A list of internals (ie. ContentFields) created from an external source.</returns>
        internal Dictionary<string, string> GetRelatedContentFieldMetaDataDetails(EventedList<Line> lines, XDocument doc, long level)
        {
            string tmp = string.Empty;

            // Declare and initialize the IEnumerable collection.
            _dropCheckedLines = new List<EventedList<Line>>();
            // Single throws unless exactly one EventPageDetails child exists.
            IEnumerable<XElement> EventPageDetailsLevel0 = doc.Root.Elements().Single(e => e.Name == "EventPageDetails").Elements();

            // Initialize the return dictionary
            Dictionary<string, string> _retVal = new Dictionary<string, string>();

            try
            {
                // Check if the current activity's  event requires internaleventdata
                // The values specified in this XML element are the event names
                // that supply the format required based on the space
                if (EventPageDetailsLevel0.Count(e => e.Name == "RequiredInternalEventData") > 0)
                {
                    // Split the values specified
                    tmp = EventPageDetailsLevel0.Single(e => e.Name == "RequiredInternalEventData").Value;
                    // The names listed in RequiredInternalEventData decide which earlier events
                    // are described.
                    string[] arrLines = tmp.Split('|');

                    if (arrLines.GetUpperBound(0) == 0)
                    {
                        GetRelatedContentFieldMetaDataDetailsChilds(lines, arrLines[0], ref _retVal, level);

                        _dropCheckedLines.Clear();
                        _dropCheckedLines = null;
                    }
                    else
                    {
                        // Loop through each event, and start the search
                        for (int i = 0; i < arrLines.GetUpperBound(0) + 1; i++)
                        {
                            GetRelatedContentFieldMetaDataDetailsChilds(lines, arrLines[i], ref _retVal, level);
                            _dropCheckedLines.Clear();
                        }
                    }
                }

                return _retVal;
            }
            finally
            {
                if (EventPageDetailsLevel0 != null)
                {
                    EventPageDetailsLevel0 = null;
                }

                if (_dropCheckedLines != null)
                {
                    _dropCheckedLines = null;
                }

                if (_retVal != null)
                {
                    _retVal = null;
                }
            }
        }


        /// <summary>
        /// Recursive routine for finding and retrieving a required internals related to an external fields
        /// </summary>
        /// <param name="lines">Collection of lines to search</param>
        /// <param name="requiredEvent">The event name being searched for.</param>
        /// <param name="list">Current search results</param>
        /// <param name="level">The activity's position in the process diagram, from its source activity.</param>
        private void GetRelatedContentFieldMetaDataDetailsChilds(EventedList<Line> lines, string requiredEvent, ref Dictionary<string, string> list, long level)
        {
            // Exit if the line has already been retrieved
            if (_dropCheckedLines.Contains(lines))
                return;

            _dropCheckedLines.Add(lines);
            long myLevel = level;
            // The builder is recreated for each match. Only the final string is stored.
            StringBuilder _itemToAdd = null;

            try
            {
                // Search for the required event
                foreach (Line l in lines)
                {
                    // Check for multiple communication paths to the current activity
                    if (lines.Count > 1)
                    {
                        // The same level rule as the other walks applies to activities with
                        // several incoming lines.
                        if (l.From.Level < myLevel)
                        {
                            myLevel = l.From.Level;

                            if (String.Compare(l.From.WizardEventName, requiredEvent, true) == 0)
                            {
                                // Event name found, Add to return xml
                                if (MainApplication.SelectSingleNode(XElement.Parse(l.From.WizardEventXml), "/Event/EventItemProperties/Property/Property[Name='TargetProcessFieldName']") != null)
                                {
                                    var tpFieldName = MainApplication.SelectSingleNode(XElement.Parse(l.From.WizardEventXml), "/Event/EventItemProperties/Property/Property[Name='TargetProcessFieldName']/Value").Value;
                                    // TargetSiteUrl and TargetDocLibName are read for every match,
                                    // together with the field name.
                                    var TargetSiteUrl = MainApplication.SelectSingleNode(XElement.Parse(l.From.WizardEventXml), "/Event/EventItemProperties/Property/Property[Name='TargetSiteUrl']/Value").Value;
                                    var TargetDocLibName = MainApplication.SelectSingleNode(XElement.Parse(l.From.WizardEventXml), "/Event/EventItemProperties/Property/Property[Name='TargetDocLibName']/Value").Value;

                                    // Create xml to present the ContentField meta
                                    _itemToAdd = new StringBuilder();
                                    // The key is this XML text. Two matches dedupe only when field
                                    // name, site URL and library name are all equal. Values are
                                    // appended as they are, with no escaping.
                                    _itemToAdd.Append("<ContentFieldDetail>");
                                    _itemToAdd.Append("<ContentFieldName>");
                                    _itemToAdd.Append(tpFieldName);
                                    _itemToAdd.Append("</ContentFieldName>");
                                    _itemToAdd.Append("<TargetSiteUrl>");
                                    _itemToAdd.Append(TargetSiteUrl);
                                    _itemToAdd.Append("</TargetSiteUrl>");
                                    _itemToAdd.Append("<TargetLibraryName>");
                                    _itemToAdd.Append(TargetDocLibName);
                                    _itemToAdd.Append("</TargetLibraryName>");
                                    _itemToAdd.Append("</ContentFieldDetail>");

                                    if (!list.Keys.Contains(_itemToAdd.ToString()))
                                    {
                                        // The value is the field name without "WD_". For example,
                                        // "WD_0001" is stored as "0001".
                                        list.Add(_itemToAdd.ToString(), tpFieldName.Replace("WD_", ""));
                                    }
                                }
                                else if (l.From.WizardEventName == "MoveDocument" && MainApplication.SelectSingleNode(XElement.Parse(l.From.WizardEventXml), "/Event/EventItemProperties/Property/Property[Name='ProcessFieldName']") != null)
                                {
                                    var tpFieldName = MainApplication.SelectSingleNode(XElement.Parse(l.From.WizardEventXml), "/Event/EventItemProperties/Property/Property[Name='ProcessFieldName']/Value").Value;

                                    // This is expecting a list-name, due to the fact that we don't know what the target property field name is for these
                                    // a marker is set here so a specific replace can be done
                                    if (!list.Keys.Contains(tpFieldName))
                                    {
                                        // The same ProcessFieldName is read again and used as the
                                        // detail's field name.
                                        var tempTPFieldName = MainApplication.SelectSingleNode(XElement.Parse(l.From.WizardEventXml), "/Event/EventItemProperties/Property/Property[Name='ProcessFieldName']/Value").Value;
                                        var TargetSiteUrl = MainApplication.SelectSingleNode(XElement.Parse(l.From.WizardEventXml), "/Event/EventItemProperties/Property/Property[Name='TargetSiteUrl']/Value").Value;
                                        var TargetDocLibName = MainApplication.SelectSingleNode(XElement.Parse(l.From.WizardEventXml), "/Event/EventItemProperties/Property/Property[Name='TargetDocLibName']/Value").Value;

                                        // Create xml to present the ContentField meta
                                        _itemToAdd = new StringBuilder();
                                        _itemToAdd.Append("<ContentFieldDetail>");
                                        _itemToAdd.Append("<ContentFieldName>");
                                        _itemToAdd.Append(tempTPFieldName);
                                        _itemToAdd.Append("</ContentFieldName>");
                                        _itemToAdd.Append("<TargetSiteUrl>");
                                        _itemToAdd.Append(TargetSiteUrl);
                                        _itemToAdd.Append("</TargetSiteUrl>");
                                        _itemToAdd.Append("<TargetLibraryName>");
                                        _itemToAdd.Append(TargetDocLibName);
                                        _itemToAdd.Append("</TargetLibraryName>");
                                        _itemToAdd.Append("</ContentFieldDetail>");

                                        if (!list.Keys.Contains(_itemToAdd.ToString()))
                                        {
                                            list.Add(_itemToAdd.ToString(), tempTPFieldName.Replace("WD_", ""));
                                        }
                                    }
                                }

                            }

                            // Continue the search
                            GetRelatedContentFieldMetaDataDetailsChilds(l.From.FromLines, requiredEvent, ref list, myLevel);
                        }
                    }
                    else
                    {
                        // With a single incoming line, the source is checked whatever its level.
                        if (String.Compare(l.From.WizardEventName, requiredEvent, true) == 0)
                        {
                            // Event name found, Add to return xml
                            if (MainApplication.SelectSingleNode(XElement.Parse(l.From.WizardEventXml), "/Event/EventItemProperties/Property/Property[Name='TargetProcessFieldName']") != null)
                            {
                                var tpFieldName = MainApplication.SelectSingleNode(XElement.Parse(l.From.WizardEventXml), "/Event/EventItemProperties/Property/Property[Name='TargetProcessFieldName']/Value").Value;
                                var TargetSiteUrl = MainApplication.SelectSingleNode(XElement.Parse(l.From.WizardEventXml), "/Event/EventItemProperties/Property/Property[Name='TargetSiteUrl']/Value").Value;
                                var TargetDocLibName = MainApplication.SelectSingleNode(XElement.Parse(l.From.WizardEventXml), "/Event/EventItemProperties/Property/Property[Name='TargetDocLibName']/Value").Value;

                                // Create xml to present the ContentField meta
                                _itemToAdd = new StringBuilder();
                                _itemToAdd.Append("<ContentFieldDetail>");
                                _itemToAdd.Append("<ContentFieldName>");
                                _itemToAdd.Append(tpFieldName);
                                _itemToAdd.Append("</ContentFieldName>");
                                _itemToAdd.Append("<TargetSiteUrl>");
                                _itemToAdd.Append(TargetSiteUrl);
                                _itemToAdd.Append("</TargetSiteUrl>");
                                _itemToAdd.Append("<TargetLibraryName>");
                                _itemToAdd.Append(TargetDocLibName);
                                _itemToAdd.Append("</TargetLibraryName>");
                                _itemToAdd.Append("</ContentFieldDetail>");

                                if (!list.Keys.Contains(_itemToAdd.ToString()))
                                {
                                    list.Add(_itemToAdd.ToString(), tpFieldName.Replace("WD_", ""));
                                }

                            }
                            else if (l.From.WizardEventName == "MoveDocument" && MainApplication.SelectSingleNode(XElement.Parse(l.From.WizardEventXml), "/Event/EventItemProperties/Property/Property[Name='ProcessFieldName']") != null)
                            {
                                // For MoveDocument the field name comes from ProcessFieldName,
                                // because this event has no TargetProcessFieldName.
                                var tpFieldName = MainApplication.SelectSingleNode(XElement.Parse(l.From.WizardEventXml), "/Event/EventItemProperties/Property/Property[Name='ProcessFieldName']/Value").Value;
                                var tempTPFieldName = MainApplication.SelectSingleNode(XElement.Parse(l.From.WizardEventXml), "/Event/EventItemProperties/Property/Property[Name='ProcessFieldName']/Value").Value;
                                var TargetSiteUrl = MainApplication.SelectSingleNode(XElement.Parse(l.From.WizardEventXml), "/Event/EventItemProperties/Property/Property[Name='TargetSiteUrl']/Value").Value;
                                var TargetDocLibName = MainApplication.SelectSingleNode(XElement.Parse(l.From.WizardEventXml), "/Event/EventItemProperties/Property/Property[Name='TargetDocLibName']/Value").Value;

                                // Create xml to present the ContentField meta
                                _itemToAdd = new StringBuilder();
                                _itemToAdd.Append("<ContentFieldDetail>");
                                _itemToAdd.Append("<ContentFieldName>");
                                _itemToAdd.Append(tempTPFieldName);
                                _itemToAdd.Append("</ContentFieldName>");
                                _itemToAdd.Append("<TargetSiteUrl>");
                                _itemToAdd.Append(TargetSiteUrl);
                                _itemToAdd.Append("</TargetSiteUrl>");
                                _itemToAdd.Append("<TargetLibraryName>");
                                _itemToAdd.Append(TargetDocLibName);
                                _itemToAdd.Append("</TargetLibraryName>");
                                _itemToAdd.Append("</ContentFieldDetail>");

                                // This is expecting a list-name, due to the fact that we don't know what the target property field name is for these
                                // a marker is set here so a specific replace can be done
                                if (!list.Keys.Contains(_itemToAdd.ToString()))
                                {
                                    list.Add(_itemToAdd.ToString(), tpFieldName.Replace("WD_", ""));
                                }

                            }
                        }

                        // Continue the search
                        GetRelatedContentFieldMetaDataDetailsChilds(l.From.FromLines, requiredEvent, ref list, myLevel);
                    }
                }
            }
            finally
            {
                // The dictionary keeps only strings, so dropping the builder does not affect
                // stored entries.
                if (_itemToAdd != null)
                {
                    _itemToAdd = null;
                }
            }
        } 

        #endregion

    }
}
