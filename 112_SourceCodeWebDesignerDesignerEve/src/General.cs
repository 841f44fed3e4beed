/*
 * Walks the designer's line graph backwards from a starting set of lines to gather data about
 * earlier events, and adds small helpers for tree-view paths and generated names. Each walk entry
 * point creates a fresh visited list in _dropCheckedLines and then calls a private recursive
 * method. That method moves from each line to line.From.FromLines and skips any line collection it
 * has already seen. Most walks also keep a level threshold: when a collection holds more than one
 * line, only lines whose source level is below the running threshold are followed, and the
 * threshold drops to each accepted level. Results come back as dictionaries, an XDocument or
 * strings. The visited list and the content-type result are instance fields, so one walk must
 * finish before another starts on the same object.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using SourceCode.WebDesigner.DesignerPlugin.General.Controls;
using SourceCode.WebDesigner.Designer.ObjectModel;

namespace SourceCode.WebDesigner.Designer.Events.WDE
{
    /// <summary>
    /// Keeps per-walk state in instance fields (_dropCheckedLines, createdContentType,
    /// currentItemfolders), so an instance passes values only between a call and its own recursion.
    /// Each entry point resets the field it uses before reading it.
    /// </summary>
    public class General
    {
        /// <summary>
        ///     Gets the related events.
        /// </summary>
        /// <param name="lines">The lines.</param>
        /// <param name="doc">The doc.</param>
        /// <param name="level">The level.</param>
        /// <returns></returns>
        internal Dictionary<string, string> GetRelatedEvents(EventedList<Line> lines, XDocument doc, long level)
        {
            // The recursive helper reads this field straight away, so it must be set before the
            // first child call.
            _dropCheckedLines = new List<EventedList<Line>>();

            // Single throws unless the root has exactly one EventPageDetails child, so a document
            // without that section fails here, before the try block.
            var eventPageDetails = doc.Root.Elements()
                .Single(tmp => tmp.Name == "EventPageDetails")
                .Elements();

            var relatedItems = new Dictionary<string, string>();

            try
            {
                var requiredEvent = string.Empty;
                var requiredEventGUID = string.Empty;

                // Without a RequiredInternalEventData element no walk runs and an empty dictionary
                // is returned. The Single on the next line throws if there are two such elements.
                if (eventPageDetails.Count(tmp => tmp.Name == "RequiredInternalEventData") > 0)
                {
                    // The element text lists the wanted event names separated by '|'. For
                    // "CopyListItem|CreateListItem", ri holds two names and GetUpperBound(0) is 1;
                    // for a text with no '|', ri holds one name and the bound is 0.
                    var ri = eventPageDetails.Single(tmp => tmp.Name == "RequiredInternalEventData")
                        .Value.Split('|');
                    // One name means one walk over the whole graph, after which the visited list
                    // is dropped.
                    if (ri.GetUpperBound(0) == 0)
                    {
                        GetRelatedEventsChilds(lines, ri[0], ref relatedItems, level);

                        // The finally block nulls the field again, so this only ends the list's
                        // use a little earlier.
                        _dropCheckedLines.Clear();
                        _dropCheckedLines = null;
                    }
                    else
                    {
                        // Upper bound plus one is the array length, so each name gets its own full
                        // walk from the same starting lines. All of them add to the one shared
                        // dictionary.
                        for (var i = 0; i < ri.GetUpperBound(0) + 1; i++)
                        {
                            GetRelatedEventsChilds(lines, ri[i], ref relatedItems, level);
                            // Without this clear, the next name's walk would find the starting
                            // collection already in the visited list and return at once, adding
                            // nothing.
                            _dropCheckedLines.Clear();
                        }
                    }
                }

                // A later event that produces the same key replaces the earlier value, because the
                // helper writes through the indexer rather than Add.
                return relatedItems;
            }
            finally
            {
                // Nulling these locals does not reach the caller. The return value was taken
                // before finally ran, so the dictionary arrives intact. The shared visited field
                // is left null for the next entry point to replace.
                eventPageDetails = null;
                _dropCheckedLines = null;
                relatedItems = null;
            }
        }

        /// <summary>
        ///     Gets the related events childs.
        /// </summary>
        /// <param name="lines">The lines.</param>
        /// <param name="requiredEvent">The required event.</param>
        /// <param name="list">The list.</param>
        /// <param name="level">The level.</param>
        private void GetRelatedEventsChilds(EventedList<Line> lines, string requiredEvent,
            ref Dictionary<string, string> list, long level)
        {
            // Each line collection is handled at most once per walk. This stops endless recursion
            // when lines form a loop and avoids repeat work where paths meet.
            if (_dropCheckedLines.Contains(lines))
            {
                return;
            }
            _dropCheckedLines.Add(lines);

            // The threshold for this collection starts at the caller's level and can only go down
            // while the loop runs.
            long currentlevel = level;
            foreach (var line in lines)
            {
                // With several incoming lines, only those from a lower level are followed, and
                // each accepted line lowers the threshold. For example, level 10 with source
                // levels 7, 8, 5 follows 7 (threshold 7), skips 8 because 8 is not below 7, then
                // follows 5. A lone incoming line is followed whatever its level.
                if (lines.Count > 1)
                {
                    if (line.From.Level < currentlevel)
                    {
                        currentlevel = line.From.Level;
                        // Event names match here ignoring case, but the CopyListItem test below is
                        // an exact comparison. Any other casing of that name reads the
                        // ProcessFieldName path instead.
                        if (string.Compare(line.From.WizardEventName, requiredEvent, true) == 0)
                        {
                            if (line.From.WizardEventName == "CopyListItem")
                            {
                                // A copy event keeps its field under EventItemProperties as
                                // TargetProcessFieldName. The wizard XML is parsed once for the
                                // test and again for the read.
                                if (
                                    Sourcecode.WebDesigner.Designer.MainApplication.SelectSingleNode(
                                        XDocument.Parse(line.From.WizardEventXml).Root,
                                        "/Event/EventItemProperties/Property[Name='TargetProcessFieldName']/Value") != null)
                                {
                                    // The key is the source event's Name with braces removed; the
                                    // value is the field with every "WD_" removed, so "WD_Invoice"
                                    // gives "Invoice". The indexer replaces an existing entry.
                                    list[line.From.Name.ToString().Replace("{", "").Replace("}", "")] =
                                                          Sourcecode.WebDesigner.Designer.MainApplication.SelectSingleNode(
                                                              XDocument.Parse(
                                                                  line.From.WizardEventXml).Root,
                                                              "/Event/EventItemProperties/Property[Name='TargetProcessFieldName']/Value").Value.ToString().Replace("WD_", "");
                                }
                            }
                            else
                            {
                                // Other matching events keep the field under
                                // EventPageDetails/ProcessFieldName. No entry is added when that
                                // node is absent.
                                if (
                                    Sourcecode.WebDesigner.Designer.MainApplication.SelectSingleNode(XDocument.Parse(line.From.WizardEventXml).Root,
                                        "/Event/EventPageDetails/ProcessFieldName[Name='ProcessFieldName']/Value") != null)
                                {
                                    list[line.From.Name.ToString().Replace("{", "").Replace("}", "")] =
                                              Sourcecode.WebDesigner.Designer.MainApplication.SelectSingleNode(
                                              XDocument.Parse(
                                                  line.From.WizardEventXml).Root,
                                              "/Event/EventPageDetails/ProcessFieldName[Name='ProcessFieldName']/Value").Value.ToString().Replace("WD_", "");
                                }
                            }
                        }

                        // The walk goes on into the accepted line's own incoming lines with the
                        // lowered threshold, whether or not this event matched.
                        GetRelatedEventsChilds(line.From.FromLines, requiredEvent, ref list, currentlevel);
                    }
                }
                else
                {
                    // Single-line branch: the same extraction as above without any level test.
                    if (string.Compare(line.From.WizardEventName, requiredEvent, true) == 0)
                    {
                        if (line.From.WizardEventName == "CopyListItem")
                        {
                            if (
                                Sourcecode.WebDesigner.Designer.MainApplication.SelectSingleNode(
                                    XDocument.Parse(line.From.WizardEventXml).Root,
                                    "/Event/EventItemProperties/Property[Name='TargetProcessFieldName']/Value") != null)
                            {
                                list[line.From.Name.ToString().Replace("{", "").Replace("}", "")] =
                                                          Sourcecode.WebDesigner.Designer.MainApplication.SelectSingleNode(
                                                              XDocument.Parse(
                                                                  line.From.WizardEventXml).Root,
                                                              "/Event/EventItemProperties/Property[Name='TargetProcessFieldName']/Value").Value.ToString().Replace("WD_", "");
                            }
                        }
                        else
                        {
                            if (
                                Sourcecode.WebDesigner.Designer.MainApplication.SelectSingleNode(XDocument.Parse(line.From.WizardEventXml).Root,
                                    "/Event/EventPageDetails/ProcessFieldName[Name='ProcessFieldName']/Value") != null)
                            {
                                list[line.From.Name.ToString().Replace("{", "").Replace("}", "")] =
                                                          Sourcecode.WebDesigner.Designer.MainApplication.SelectSingleNode(
                                                              XDocument.Parse(
                                                                  line.From.WizardEventXml).Root,
                                                              "/Event/EventPageDetails/ProcessFieldName[Name='ProcessFieldName']/Value").Value.ToString().Replace("WD_", "");
                            }
                        }
                    }

                    // currentlevel still equals level on this path, so the threshold passes
                    // unchanged through chains of single lines.
                    GetRelatedEventsChilds(line.From.FromLines, requiredEvent, ref list, currentlevel);
                }
            }
        }

        /// <summary>
        ///     Gets the required internal event data fields.
        /// </summary>
        /// <param name="lines">The lines.</param>
        /// <param name="activtyGUID">The activty GUID.</param>
        /// <param name="activityWizardEventXml">The activity wizard event XML.</param>
        /// <param name="level">The level.</param>
        /// <returns>System.Xml.Linq.XDocument.</returns>
        internal XDocument GetRequiredInternalEventDataFields(EventedList<Line> lines, string activtyGUID, string activityWizardEventXml, long level)
        {
            // Fresh visited list for the GUID search. The content-type lookup further down
            // replaces it again.
            _dropCheckedLines = new List<EventedList<Line>>();

            XDocument doc = null;
            XDocument DocNew = null;
            XElement xElement = null;
            XDocument DocChild = null;
            XElement xProperty = null;
            XElement Name = null;
            XElement Value = null;

            try
            {
                var childEventXml = string.Empty;

                // An empty GUID returns null without walking. Calling ToString on a string returns
                // that same string.
                if (!string.IsNullOrEmpty(activtyGUID.ToString()))
                {
                    // Depth-first search for the event whose brace-stripped Name matches the GUID.
                    // On success childEventXml holds that event's wizard XML; otherwise it stays
                    // empty.
                    GetRequiredInternalEventDataFieldsChilds(lines, activtyGUID.ToString(), ref childEventXml);

                    // The activity's RequiredInternalEventDataFields node becomes a document of
                    // its own. Each child element describes one field, with a Name and a Value; in
                    // the general case the Value is an XPath into the found event's XML.
                    doc = XDocument.Parse(Sourcecode.WebDesigner.Designer.MainApplication.SelectSingleNode(XDocument.Parse(activityWizardEventXml).Root, "/Event/EventPageDetails/RequiredInternalEventDataFields").ToString());
                    // DocNew has no root until Properties is added. When no event was found, the
                    // caller gets an empty document rather than null.
                    DocNew = new XDocument();
                    if (childEventXml.ToString().Length > 0)
                    {
                        xElement = new XElement("Properties");
                        DocNew.Add(xElement);

                        DocChild = XDocument.Parse(childEventXml);
                        // One Property element, holding Name and Value, is produced for each field
                        // element, in document order.
                        foreach (var requiredInternalEventDataValue in doc.Root.Elements())
                        {
                            xProperty = new XElement("Property");
                            xElement.Add(xProperty);

                            Name = new XElement("Name");
                            Value = new XElement("Value");

                            Name.Value = requiredInternalEventDataValue.Element("Name").Value;

                            // A copy-list-item event is recognised by a TargetProcessFieldName
                            // property together with a root name attribute equal to copylistitem
                            // in any case. Only four field names are mapped for it; any other name
                            // leaves Value empty.
                            if ((Sourcecode.WebDesigner.Designer.MainApplication.SelectSingleNode(DocChild.Root, "/Event/EventItemProperties/Property[Name='TargetProcessFieldName']") != null) &&
                                DocChild.Root.Attribute("name").Value.ToLower() == "copylistitem")
                            {
                                // ProcessFieldName takes the copy's target field rather than its
                                // source field.
                                if (requiredInternalEventDataValue.Element("Name").Value == "ProcessFieldName")
                                {
                                    Value.Value = Sourcecode.WebDesigner.Designer.MainApplication.SelectSingleNode(
                                                        DocChild.Root,
                                                        "/Event/EventItemProperties/Property[Name='TargetProcessFieldName']/Value").Value;
                                }
                                else if (requiredInternalEventDataValue.Element("Name").Value == "SPSUrl")
                                {
                                    // SPSUrl is read from the TargetSiteURL property.
                                    Value.Value = Sourcecode.WebDesigner.Designer.MainApplication.SelectSingleNode(
                                                        DocChild.Root,
                                                        "/Event/EventItemProperties/Property[Name='TargetSiteURL']/Value").Value;
                                }

                                else if (requiredInternalEventDataValue.Element("Name").Value == "ListName")
                                {
                                    // ListName is read from the TargetListName property.
                                    Value.Value = Sourcecode.WebDesigner.Designer.MainApplication.SelectSingleNode(
                                                        DocChild.Root,
                                                        "/Event/EventItemProperties/Property[Name='TargetListName']/Value").Value;
                                }

                                else if (requiredInternalEventDataValue.Element("Name").Value == "ContentType")
                                {
                                    // ContentType needs a second walk that starts from the copy's
                                    // target field and follows copies back to the event that
                                    // created the item. That call replaces _dropCheckedLines and
                                    // then nulls it, which is why the cleanup below checks for
                                    // null.
                                    Value.Value = GetCopiedOrCreatedListContentTypeWithContentField(lines,
                                        Sourcecode.WebDesigner.Designer.MainApplication.SelectSingleNode(
                                                        DocChild.Root,
                                                        "/Event/EventItemProperties/Property[Name='TargetProcessFieldName']/Value").Value, level);
                                }
                            }
                            else
                            {
                                // General case: the field's own Value text is used as the XPath
                                // into the found event's XML, and the selected node's value is
                                // copied across.
                                Value.Value = Sourcecode.WebDesigner.Designer.MainApplication.SelectSingleNode(
                                    DocChild.Root, requiredInternalEventDataValue.Element("Value").Value).Value;
                            }

                            xProperty.Add(Name);
                            xProperty.Add(Value);
                        }

                        // The field may already be null here after a ContentType lookup inside the
                        // loop.
                        if (_dropCheckedLines != null)
                        {
                            _dropCheckedLines.Clear();
                            _dropCheckedLines = null;
                        }
                    }

                    // Reached only when the GUID was non-empty, so this return may be an empty
                    // document but is never null.
                    return DocNew;
                }

                return null;
            }
            finally
            {
                _dropCheckedLines = null;
                doc = null;
                DocNew = null;
                xElement = null;
                DocChild = null;
                xProperty = null;
                Name = null;
                Value = null;
            }
        }

        /// <summary>
        /// Gets the copied or created list content type with content field.
        /// </summary>
        /// <param name="lines">The lines.</param>
        /// <param name="contentField">The content field.</param>
        /// <param name="level">The level.</param>
        /// <returns>System.String.</returns>
        internal string GetCopiedOrCreatedListContentTypeWithContentField(EventedList<Line> lines, string contentField, long level)
        {
            // Fresh visited list for this walk. The recursion passes its result out through
            // createdContentType rather than through a return value.
            _dropCheckedLines = new List<EventedList<Line>>();

            var relatedItems = new Dictionary<string, string>();

            try
            {
                // Reset so that a result from an earlier call is not returned when no create event
                // is found; an empty string means nothing was found.
                createdContentType = string.Empty;

                // Example: contentField is "WD_B". A CopyListItem whose TargetProcessFieldName is
                // WD_B and whose ProcessFieldName is WD_A turns the trace to WD_A. A
                // CreateListItem further back whose ProcessFieldName is WD_A then sets the result
                // to its ContentType value.
                GetCopiedOrCreatedListContentTypeWithContentFieldChilds(lines, contentField, ref relatedItems, level);

                return createdContentType;
            }
            finally
            {
                _dropCheckedLines = null;
                relatedItems = null;
            }
        }
        /// <summary>
        /// Result slot for the content-type walk. The recursive helper sets it and
        /// GetCopiedOrCreatedListContentTypeWithContentField reads it back after the walk.
        /// </summary>
        private string createdContentType = string.Empty;

        /// <summary>
        ///     Gets the copied or created list content type with content field childs.
        /// </summary>
        /// <param name="lines">The lines.</param>
        /// <param name="contentField">The content field.</param>
        /// <param name="list">The list.</param>
        /// <param name="level">The level.</param>
        private void GetCopiedOrCreatedListContentTypeWithContentFieldChilds(EventedList<Line> lines, string contentField,
            ref Dictionary<string, string> list, long level)
        {
            // Each line collection is handled at most once per walk, which also stops loops in the
            // graph.
            if (_dropCheckedLines.Contains(lines))
            {
                return;
            }
            _dropCheckedLines.Add(lines);

            long currentlevel = level;
            foreach (var line in lines)
            {
                // Same level filter as the other walks: with several incoming lines, only sources
                // below the running threshold are followed, and the threshold drops to each one.
                if (lines.Count > 1)
                {
                    if (line.From.Level < currentlevel)
                    {
                        currentlevel = line.From.Level;

                        // Only copy and create events affect the trace. This name test ignores
                        // case, but the two branches below compare exactly.
                        if (string.Compare(line.From.WizardEventName, "CopyListItem", true) == 0 || string.Compare(line.From.WizardEventName, "CreateListItem", true) == 0)
                        {
                            if (line.From.WizardEventName == "CopyListItem")
                            {
                                // A copy whose target is the traced field sends the trace to the
                                // copy's source field. contentField is passed by value, so the new
                                // name applies to later lines in this loop and to deeper calls,
                                // not to the calling frames.
                                if (contentField == Sourcecode.WebDesigner.Designer.MainApplication.SelectSingleNode(
                                        XDocument.Parse(line.From.WizardEventXml).Root,
                                        "/Event/EventItemProperties/Property[Name='TargetProcessFieldName']/Value").Value.ToString())
                                {
                                    contentField = Sourcecode.WebDesigner.Designer.MainApplication.SelectSingleNode(
                                                              XDocument.Parse(
                                                                  line.From.WizardEventXml).Root,
                                                              "/Event/EventItemProperties/Property[Name='ProcessFieldName']/Value").Value.ToString();
                                }
                            }
                            else if (line.From.WizardEventName == "CreateListItem")
                            {
                                // A create event that writes the traced field ends the trace with
                                // its ContentType.
                                if (contentField == Sourcecode.WebDesigner.Designer.MainApplication.SelectSingleNode(
                                        XDocument.Parse(line.From.WizardEventXml).Root,
                                        "/Event/EventItemProperties/Property[Name='ProcessFieldName']/Value").Value.ToString())
                                {
                                    createdContentType = Sourcecode.WebDesigner.Designer.MainApplication.SelectSingleNode(
                                                              XDocument.Parse(
                                                                  line.From.WizardEventXml).Root,
                                                              "/Event/EventItemProperties/Property[Name='ContentType']/Value").Value.ToString();
                                    // The return leaves only this frame. Calling frames carry on
                                    // with their loops, and a later matching create event on
                                    // another path would overwrite createdContentType.
                                    return;

                                }
                            }
                        }

                        // The walk continues from the accepted source using the field name as it
                        // stands after any copy redirect above.
                        GetCopiedOrCreatedListContentTypeWithContentFieldChilds(line.From.FromLines, contentField, ref list, currentlevel);
                    }
                }
                else
                {
                    // Single-line branch: the same copy and create handling without the level
                    // test.
                    if (string.Compare(line.From.WizardEventName, "CopyListItem", true) == 0 || string.Compare(line.From.WizardEventName, "CreateListItem", true) == 0)
                    {
                        if (line.From.WizardEventName == "CopyListItem")
                        {
                            if (contentField == Sourcecode.WebDesigner.Designer.MainApplication.SelectSingleNode(
                                       XDocument.Parse(line.From.WizardEventXml).Root,
                                       "/Event/EventItemProperties/Property[Name='TargetProcessFieldName']/Value").Value.ToString())
                            {
                                contentField = Sourcecode.WebDesigner.Designer.MainApplication.SelectSingleNode(
                                                          XDocument.Parse(
                                                              line.From.WizardEventXml).Root,
                                                          "/Event/EventItemProperties/Property[Name='ProcessFieldName']/Value").Value.ToString();
                            }
                        }
                        else if (line.From.WizardEventName == "CreateListItem")
                        {
                            if (contentField == Sourcecode.WebDesigner.Designer.MainApplication.SelectSingleNode(
                                       XDocument.Parse(line.From.WizardEventXml).Root,
                                       "/Event/EventItemProperties/Property[Name='ProcessFieldName']/Value").Value.ToString())
                            {
                                createdContentType = Sourcecode.WebDesigner.Designer.MainApplication.SelectSingleNode(
                                                          XDocument.Parse(
                                                              line.From.WizardEventXml).Root,
                                                          "/Event/EventItemProperties/Property[Name='ContentType']/Value").Value.ToString();
                                return;
                            }
                        }
                    }

                    // currentlevel equals level here, so the threshold passes unchanged to the
                    // next step back.
                    GetCopiedOrCreatedListContentTypeWithContentFieldChilds(line.From.FromLines, contentField, ref list, currentlevel);
                }
            }
        }
        /// <summary>
        /// Depth-first search backwards for the event whose Name, without braces and ignoring case,
        /// equals requiredGUID; no level filter applies. On a match, that event's wizard XML goes
        /// into _childEventXml and this frame returns. Outer frames keep looping, so a later match
        /// on another path would replace the value.
        /// </summary>
        private void GetRequiredInternalEventDataFieldsChilds(EventedList<Line> lines, string requiredGUID, ref string _childEventXml)
        {
            if (_dropCheckedLines.Contains(lines))
            {
                return;
            }
            _dropCheckedLines.Add(lines);

            foreach (var line in lines)
            {
                if (string.Compare(line.From.Name.ToString().Replace("{", "").Replace("}", ""), requiredGUID, true) == 0)
                {
                    _childEventXml = line.From.WizardEventXml;
                    return;
                }

                // The search goes through this source's incoming lines before it moves on to the
                // next sibling line.
                GetRequiredInternalEventDataFieldsChilds(line.From.FromLines, requiredGUID, ref _childEventXml);
            }
        }

        /// <summary>
        /// For each event name listed in NotAllowedAfterInternalEventData, collects content field
        /// keys from earlier events of that name and maps them to the events' display names. It
        /// uses the same '|'-split driver as GetRelatedEvents but takes no level, and its helper
        /// follows every line.
        /// </summary>
        public Dictionary<string, string> NotAllowedAfterInternalEventData(EventedList<Line> lines, XDocument doc)
        {
            _dropCheckedLines = new List<EventedList<Line>>();

            // Single throws unless the root has exactly one EventPageDetails child.
            var eventPageDetails = doc.Root.Elements()
                .Single(tmp => tmp.Name == "EventPageDetails")
                .Elements();

            var relatedItems = new Dictionary<string, string>();

            try
            {
                var requiredEvent = string.Empty;

                // Without a NotAllowedAfterInternalEventData element the result is an empty
                // dictionary.
                if (eventPageDetails.Count(tmp => tmp.Name == "NotAllowedAfterInternalEventData") > 0)
                {
                    var ri = eventPageDetails.Single(tmp => tmp.Name == "NotAllowedAfterInternalEventData")
                        .Value.Split('|');
                    if (ri.GetUpperBound(0) == 0)
                    {
                        NotAllowedAfterInternalEventDataChilds(lines, ri[0], ref relatedItems);

                        _dropCheckedLines.Clear();
                        _dropCheckedLines = null;
                    }
                    else
                    {
                        for (var i = 0; i < ri.GetUpperBound(0) + 1; i++)
                        {
                            NotAllowedAfterInternalEventDataChilds(lines, ri[i], ref relatedItems);
                            // Clearing between names lets each name's walk visit the whole graph
                            // again.
                            _dropCheckedLines.Clear();
                        }
                    }
                }

                return relatedItems;
            }
            finally
            {
                // This finally leaves _dropCheckedLines alone. After several names it stays an
                // empty list; after one name it was already nulled above.
                eventPageDetails = null;
                relatedItems = null;
            }
        }

        /// <summary>
        /// Visits every reachable line once per walk, with no level filter. Any line whose source
        /// event name matches requiredEvent, ignoring case, adds one entry keyed by its content
        /// field.
        /// </summary>
        private void NotAllowedAfterInternalEventDataChilds(EventedList<Line> lines, string requiredEvent, ref Dictionary<string, string> list)
        {
            if (_dropCheckedLines.Contains(lines))
            {
                return;
            }

            _dropCheckedLines.Add(lines);

            var ContentFieldName = string.Empty;

            IEnumerable<XElement> eventPageDetails = null;

            try
            {
                foreach (var line in lines)
                {
                    string _requiredInternalEventDataValue = string.Empty;

                    // A fresh empty value for each line keeps one event's data from leaking into
                    // the next.
                    if (string.Compare(line.From.WizardEventName, requiredEvent, true) == 0)
                    {
                        // Single throws when the event XML lacks exactly one EventPageDetails
                        // element or exactly one RequiredInternalEventDataValue element, and that
                        // exception ends the whole walk.
                        eventPageDetails = XDocument.Parse(line.From.WizardEventXml).Root.Elements().Single(tmp => tmp.Name == "EventPageDetails").Elements();
                        _requiredInternalEventDataValue = eventPageDetails.Single(tmp => tmp.Name == "RequiredInternalEventDataValue").Value;

                        string _contentFieldName = string.Empty;
                        // The value may be XML with a ContentFieldName child or a plain name. Any
                        // exception, such as malformed XML or a missing child that makes .Value
                        // fail, falls back to the raw text. For example, "{abc}" is not XML, so it
                        // is used as it is and the key becomes "abc".
                        try
                        {
                            _contentFieldName = XElement.Parse(_requiredInternalEventDataValue).Element("ContentFieldName").Value;
                        }
                        catch
                        {
                            _contentFieldName = _requiredInternalEventDataValue;
                        }

                        // Braces are stripped for the key. The first event seen for a key keeps
                        // its display name, and later duplicates are ignored.
                        var _contentFieldKey = _contentFieldName.ToString().Replace("{", "").Replace("}", "");
                        if (!list.ContainsKey(_contentFieldKey))
                        {
                            list.Add(_contentFieldKey, line.From.DisplayName);
                        }
                    }

                    // Recursion happens for every line, matched or not, so matches anywhere
                    // upstream are found.
                    NotAllowedAfterInternalEventDataChilds(line.From.FromLines, requiredEvent, ref list);
                }
            }
            finally
            {
                eventPageDetails = null;
            }
        }

        /// <summary>
        ///     Gets the related content fields.
        /// </summary>
        /// <param name="lines">The lines.</param>
        /// <param name="doc">The doc.</param>
        /// <param name="level">The level.</param>
        /// <param name="items">The items.</param>
        /// <returns></returns>
        internal Dictionary<string, string> GetRelatedContentFields(EventedList<Line> lines, XDocument doc, long level, Dictionary<string, string> items)
        {
            // Same driver as GetRelatedEvents, but it adds to the caller's items dictionary
            // instead of a new one. The caller therefore sees the additions directly, and keys it
            // already holds are kept.
            _dropCheckedLines = new List<EventedList<Line>>();

            var eventPageDetails = doc.Root.Elements()
                .Single(tmp => tmp.Name == "EventPageDetails")
                .Elements();

            var relatedItems = items;

            try
            {
                var requiredEvent = string.Empty;
                var requiredEventGUID = string.Empty;

                // Without RequiredInternalEventData, items comes back unchanged.
                if (eventPageDetails.Count(tmp => tmp.Name == "RequiredInternalEventData") > 0)
                {
                    var ri = eventPageDetails.Single(tmp => tmp.Name == "RequiredInternalEventData")
                        .Value.Split('|');
                    if (ri.GetUpperBound(0) == 0)
                    {
                        GetRelatedContentFieldsChilds(lines, ri[0], ref relatedItems, level);

                        _dropCheckedLines.Clear();
                        _dropCheckedLines = null;
                    }
                    else
                    {
                        for (var i = 0; i < ri.GetUpperBound(0) + 1; i++)
                        {
                            GetRelatedContentFieldsChilds(lines, ri[i], ref relatedItems, level);
                            // Clearing between names lets each name's walk revisit the whole
                            // graph.
                            _dropCheckedLines.Clear();
                        }
                    }
                }

                return relatedItems;
            }
            finally
            {
                // Nulling the local relatedItems does not affect the caller's dictionary, which
                // was already returned.
                eventPageDetails = null;
                _dropCheckedLines = null;
                relatedItems = null;
            }
        }

        /// <summary>
        ///     Gets the related content fields childs.
        /// </summary>
        /// <param name="lines">The lines.</param>
        /// <param name="requiredEvent">The required event.</param>
        /// <param name="list">The list.</param>
        /// <param name="level">The level.</param>
        private void GetRelatedContentFieldsChilds(EventedList<Line> lines, string requiredEvent,
            ref Dictionary<string, string> list, long level)
        {
            // Each line collection is handled at most once per walk.
            if (_dropCheckedLines.Contains(lines))
            {
                return;
            }
            _dropCheckedLines.Add(lines);

            long currentlevel = level;
            foreach (var line in lines)
            {
                // With several incoming lines, only sources below the running threshold are
                // followed, and each one lowers it.
                if (lines.Count > 1)
                {
                    if (line.From.Level < currentlevel)
                    {
                        currentlevel = line.From.Level;
                        // Document-reference, create and convert events are collected whatever
                        // requiredEvent is. Only the later branch depends on the name match.
                        if (line.From.WizardEventName == "GetSharePointDocumentReference")
                        {
                            if (
                                Sourcecode.WebDesigner.Designer.MainApplication.SelectSingleNode(
                                    XElement.Parse(line.From.WizardEventXml),
                                    "/Event/EventItemProperties/Property[Name='Destination']") != null)
                            {
                                // For GetSharePointDocumentReference the key is the FieldName
                                // under the Destination property. The value is the same text with
                                // every "WD_" removed.
                                var _doclib = Sourcecode.WebDesigner.Designer.MainApplication.SelectSingleNode(
                                    XElement.Parse(line.From.WizardEventXml),
                                    "/Event/EventItemProperties/Property[Name='Destination']/FieldName").Value;
                                // The first entry added for a key wins, and keys already supplied
                                // in items are never overwritten.
                                if (!list.Keys.Contains(_doclib))
                                {
                                    list.Add(_doclib, _doclib.Replace("WD_", ""));
                                }
                            }
                        }
                        else if (line.From.WizardEventName == "CreateDocument" || line.From.WizardEventName== "ConvertDocuments")
                        {
                            // CreateDocument and ConvertDocuments expose their field as the
                            // ReferenceFieldName property.
                            if (
                                Sourcecode.WebDesigner.Designer.MainApplication.SelectSingleNode(
                                    XElement.Parse(line.From.WizardEventXml),
                                    "/Event/EventItemProperties/Property[Name='ReferenceFieldName']") != null)
                            {
                                var _rdoc = Sourcecode.WebDesigner.Designer.MainApplication.SelectSingleNode(
                                    XElement.Parse(line.From.WizardEventXml),
                                    "/Event/EventItemProperties/Property[Name='ReferenceFieldName']/Value").Value;
                                if (!list.Keys.Contains(_rdoc))
                                {
                                    list.Add(_rdoc,
                                             _rdoc.Replace("WD_", ""));
                                }
                            }
                        }
                        else if (string.Compare(line.From.WizardEventName, requiredEvent, true) == 0 && !string.IsNullOrEmpty(line.From.WizardEventXml))
                        {
                            if (
                                Sourcecode.WebDesigner.Designer.MainApplication.SelectSingleNode(
                                    XElement.Parse(line.From.WizardEventXml),
                                    "/Event/EventItemProperties/Property[Name='ReferenceFieldName']") != null)
                            {
                                var _rdoc = Sourcecode.WebDesigner.Designer.MainApplication.SelectSingleNode(
                                    XElement.Parse(line.From.WizardEventXml),
                                    "/Event/EventItemProperties/Property[Name='ReferenceFieldName']/Value").Value;
                                if (!list.Keys.Contains(_rdoc))
                                {
                                    list.Add(_rdoc, _rdoc.Replace("WD_", ""));
                                }
                            }
                            else
                            {
                                // Fallback for move and copy events: their field sits one Property
                                // level deeper, as ProcessFieldName.
                                if (line.From.WizardEventName == "MoveDocument" ||
                                    line.From.WizardEventName == "CopyDocument")
                                {
                                    if (Sourcecode.WebDesigner.Designer.MainApplication.SelectSingleNode(
                                        XElement.Parse(line.From.WizardEventXml),
                                        "/Event/EventItemProperties/Property/Property[Name='ProcessFieldName']") != null)
                                    {
                                        var _rdoc = Sourcecode.WebDesigner.Designer.MainApplication.SelectSingleNode(
                                            XElement.Parse(line.From.WizardEventXml),
                                            "/Event/EventItemProperties/Property/Property[Name='ProcessFieldName']/Value")
                                            .Value;
                                        if (!list.Keys.Contains(_rdoc))
                                        {
                                            list.Add(_rdoc,
                                             _rdoc.Replace("WD_", ""));
                                        }
                                    }
                                }
                            }
                        }

                        // Recursion carries the lowered threshold to the accepted source's
                        // incoming lines.
                        GetRelatedContentFieldsChilds(line.From.FromLines, requiredEvent, ref list, currentlevel);
                    }
                }
                else
                {
                    // Single-line branch: the same three kinds of event, with no level test.
                    if (line.From.WizardEventName == "GetSharePointDocumentReference")
                    {
                        if (
                            Sourcecode.WebDesigner.Designer.MainApplication.SelectSingleNode(
                                XElement.Parse(line.From.WizardEventXml),
                                "/Event/EventItemProperties/Property[Name='Destination']") != null)
                        {
                            var _doclib = Sourcecode.WebDesigner.Designer.MainApplication.SelectSingleNode(
                                XElement.Parse(line.From.WizardEventXml),
                                "/Event/EventItemProperties/Property[Name='Destination']/FieldName").Value;
                            if (!list.Keys.Contains(_doclib))
                            {
                                list.Add(_doclib, _doclib.Replace("WD_", ""));
                            }
                        }
                    }
                    else if (line.From.WizardEventName == "CreateDocument" || line.From.WizardEventName == "ConvertDocuments")
                    {
                        if (
                            Sourcecode.WebDesigner.Designer.MainApplication.SelectSingleNode(
                                XElement.Parse(line.From.WizardEventXml),
                                "/Event/EventItemProperties/Property[Name='ReferenceFieldName']") != null)
                        {
                            var _rdoc = Sourcecode.WebDesigner.Designer.MainApplication.SelectSingleNode(
                                XElement.Parse(line.From.WizardEventXml),
                                "/Event/EventItemProperties/Property[Name='ReferenceFieldName']/Value").Value;
                            if (!list.Keys.Contains(_rdoc))
                            {
                                list.Add(_rdoc, _rdoc.Replace("WD_",""));

                            }
                        }
                    }
                    else if (string.Compare(line.From.WizardEventName, requiredEvent, true) == 0 && !string.IsNullOrEmpty(line.From.WizardEventXml))
                    {
                        if (
                            Sourcecode.WebDesigner.Designer.MainApplication.SelectSingleNode(
                                XElement.Parse(line.From.WizardEventXml),
                                "/Event/EventItemProperties/Property[Name='ReferenceFieldName']") != null)
                        {
                            var _rdoc = Sourcecode.WebDesigner.Designer.MainApplication.SelectSingleNode(
                                XElement.Parse(line.From.WizardEventXml),
                                "/Event/EventItemProperties/Property[Name='ReferenceFieldName']/Value").Value;
                            if (!list.Keys.Contains(_rdoc))
                            {
                                list.Add(_rdoc, _rdoc.Replace("WD_", ""));
                            }
                        }
                        else
                        {
                            if (line.From.WizardEventName == "MoveDocument" ||
                                line.From.WizardEventName == "CopyDocument")
                            {
                                if (Sourcecode.WebDesigner.Designer.MainApplication.SelectSingleNode(
                                    XElement.Parse(line.From.WizardEventXml),
                                    "/Event/EventItemProperties/Property/Property[Name='ProcessFieldName']") != null)
                                {
                                    var _rdoc = Sourcecode.WebDesigner.Designer.MainApplication.SelectSingleNode(
                                        XElement.Parse(line.From.WizardEventXml),
                                        "/Event/EventItemProperties/Property/Property[Name='ProcessFieldName']/Value")
                                        .Value;
                                    if (!list.Keys.Contains(_rdoc))
                                    {
                                        list.Add(_rdoc, _rdoc.Replace("WD_", ""));
                                    }
                                }
                            }
                        }
                    }

                    // The threshold is unchanged on this path, since a lone line does not lower
                    // it.
                    GetRelatedContentFieldsChilds(line.From.FromLines, requiredEvent, ref list, currentlevel);
                }
            }
        }

        /// <summary>
        ///     Gets the related content field meta data details.
        /// </summary>
        /// <param name="lines">The lines.</param>
        /// <param name="doc">The doc.</param>
        /// <param name="level">The level.</param>
        /// <returns></returns>
        internal Dictionary<string, string> GetRelatedContentFieldMetaDataDetails(EventedList<Line> lines, XDocument doc, long level)
        {
            // Same driver as GetRelatedEvents. Each key here is an XML-like detail string for a
            // field and its target location rather than a bare field name.
            _dropCheckedLines = new List<EventedList<Line>>();

            var eventPageDetails = doc.Root.Elements()
                .Single(tmp => tmp.Name == "EventPageDetails")
                .Elements();

            var relatedItems = new Dictionary<string, string>();

            try
            {
                var requiredEvent = string.Empty;
                var requiredEventGUID = string.Empty;

                // Without RequiredInternalEventData an empty dictionary is returned.
                if (eventPageDetails.Count(tmp => tmp.Name == "RequiredInternalEventData") > 0)
                {
                    var ri = eventPageDetails.Single(tmp => tmp.Name == "RequiredInternalEventData")
                        .Value.Split('|');
                    if (ri.GetUpperBound(0) == 0)
                    {
                        GetRelatedContentFieldMetaDataDetailsChilds(lines, ri[0], ref relatedItems, level);

                        _dropCheckedLines.Clear();
                        _dropCheckedLines = null;
                    }
                    else
                    {
                        for (var i = 0; i < ri.GetUpperBound(0) + 1; i++)
                        {
                            GetRelatedContentFieldMetaDataDetailsChilds(lines, ri[i], ref relatedItems, level);
                            // Clearing between names lets each name's walk revisit the whole
                            // graph.
                            _dropCheckedLines.Clear();
                        }
                    }
                }

                return relatedItems;
            }
            finally
            {
                eventPageDetails = null;
                _dropCheckedLines = null;
                relatedItems = null;
            }
        }

        /// <summary>
        ///     Gets the related content field meta data details childs.
        /// </summary>
        /// <param name="lines">The lines.</param>
        /// <param name="requiredEvent">The required event.</param>
        /// <param name="list">The list.</param>
        /// <param name="level">The level.</param>
        private void GetRelatedContentFieldMetaDataDetailsChilds(EventedList<Line> lines, string requiredEvent,
            ref Dictionary<string, string> list, long level)
        {
            // Each line collection is handled at most once per walk.
            if (_dropCheckedLines.Contains(lines))
            {
                return;
            }
            _dropCheckedLines.Add(lines);

            long currentlevel = level;
            // A new builder is created for each entry, so this variable only holds the latest
            // detail text.
            StringBuilder _contentdetail = null;
            foreach (var line in lines)
            {
                // With several incoming lines, only sources below the running threshold are
                // followed, and each accepted one lowers it.
                if (lines.Count > 1)
                {
                    if (line.From.Level < currentlevel)
                    {
                        currentlevel = line.From.Level;
                        if (string.Compare(line.From.WizardEventName, requiredEvent, true) == 0)
                        {
                            // Events with a TargetProcessFieldName produce an entry describing the
                            // field, the target site URL and the target library. The three values
                            // are appended as raw text between fixed tags.
                            if (Sourcecode.WebDesigner.Designer.MainApplication.SelectSingleNode(
                                    XElement.Parse(line.From.WizardEventXml),
                                    "/Event/EventItemProperties/Property[Name='TargetProcessFieldName']") != null)
                            {
                                var _contentField = Sourcecode.WebDesigner.Designer.MainApplication.SelectSingleNode(
                                    XElement.Parse(line.From.WizardEventXml),
                                    "/Event/EventItemProperties/Property[Name='TargetProcessFieldName']/Value").Value;
                                var _siteUrl = Sourcecode.WebDesigner.Designer.MainApplication.SelectSingleNode(
                                    XElement.Parse(line.From.WizardEventXml),
                                    "/Event/EventItemProperties/Property[Name='TargetSiteUrl']/Value").Value;
                                var _LibName = Sourcecode.WebDesigner.Designer.MainApplication.SelectSingleNode(
                                    XElement.Parse(line.From.WizardEventXml),
                                    "/Event/EventItemProperties/Property[Name='TargetDocLibName']/Value").Value;

                                // Example: field WD_Doc, site S and library L give
                                // "<ContentFieldDetail><ContentFieldName>WD_Doc</ContentFieldName><TargetSiteUrl>S</TargetSiteUrl><TargetLibraryName>L</TargetLibraryName></ContentFieldDetail>",
                                // which maps to "Doc".
                                _contentdetail = new StringBuilder();
                                _contentdetail.Append("<ContentFieldDetail>");
                                _contentdetail.Append("<ContentFieldName>");
                                _contentdetail.Append(_contentField);
                                _contentdetail.Append("</ContentFieldName>");
                                _contentdetail.Append("<TargetSiteUrl>");
                                _contentdetail.Append(_siteUrl);
                                _contentdetail.Append("</TargetSiteUrl>");
                                _contentdetail.Append("<TargetLibraryName>");
                                _contentdetail.Append(_LibName);
                                _contentdetail.Append("</TargetLibraryName>");
                                _contentdetail.Append("</ContentFieldDetail>");

                                // The whole detail text is the key, so one field with a different
                                // site or library gives a separate entry. An identical detail
                                // keeps the first entry.
                                if (!list.Keys.Contains(_contentdetail.ToString()))
                                {
                                    list.Add(_contentdetail.ToString(), _contentField.Replace("WD_", ""));
                                }
                            }
                            else
                            {
                                // A MoveDocument without TargetProcessFieldName uses its
                                // ProcessFieldName as the field. Site and library still come from
                                // the TargetSiteUrl and TargetDocLibName properties.
                                if (line.From.WizardEventName == "MoveDocument")
                                {
                                    if (Sourcecode.WebDesigner.Designer.MainApplication.SelectSingleNode(
                                        XElement.Parse(line.From.WizardEventXml),
                                        "/Event/EventItemProperties/Property[Name='ProcessFieldName']") != null)
                                    {
                                        var _rdoc = Sourcecode.WebDesigner.Designer.MainApplication.SelectSingleNode(
                                            XElement.Parse(line.From.WizardEventXml),
                                            "/Event/EventItemProperties/Property[Name='ProcessFieldName']/Value")
                                            .Value;

                                        // This extra test compares the bare field name with the
                                        // keys, which this method otherwise fills with detail
                                        // strings.
                                        if (!list.Keys.Contains(_rdoc))
                                        {
                                            var _contentField = Sourcecode.WebDesigner.Designer.MainApplication.SelectSingleNode(
                                                                    XElement.Parse(line.From.WizardEventXml),
                                                                    "/Event/EventItemProperties/Property[Name='ProcessFieldName']/Value").Value;
                                            var _siteUrl = Sourcecode.WebDesigner.Designer.MainApplication.SelectSingleNode(
                                                XElement.Parse(line.From.WizardEventXml),
                                                "/Event/EventItemProperties/Property[Name='TargetSiteUrl']/Value").Value;
                                            var _LibName = Sourcecode.WebDesigner.Designer.MainApplication.SelectSingleNode(
                                                XElement.Parse(line.From.WizardEventXml),
                                                "/Event/EventItemProperties/Property[Name='TargetDocLibName']/Value").Value;

                                            _contentdetail = new StringBuilder();
                                            _contentdetail.Append("<ContentFieldDetail>");
                                            _contentdetail.Append("<ContentFieldName>");
                                            _contentdetail.Append(_contentField);
                                            _contentdetail.Append("</ContentFieldName>");
                                            _contentdetail.Append("<TargetSiteUrl>");
                                            _contentdetail.Append(_siteUrl);
                                            _contentdetail.Append("</TargetSiteUrl>");
                                            _contentdetail.Append("<TargetLibraryName>");
                                            _contentdetail.Append(_LibName);
                                            _contentdetail.Append("</TargetLibraryName>");
                                            _contentdetail.Append("</ContentFieldDetail>");

                                            if (!list.Keys.Contains(_contentdetail.ToString()))
                                            {
                                                list.Add(_contentdetail.ToString(), _contentField.Replace("WD_", ""));
                                            }
                                        }
                                    }
                                }
                            }
                        }

                        // Recursion carries the lowered threshold to the accepted source's
                        // incoming lines.
                        GetRelatedContentFieldMetaDataDetailsChilds(line.From.FromLines, requiredEvent, ref list, currentlevel);
                    }
                }
                else
                {
                    // Single-line branch: the same detail building with no level test.
                    if (string.Compare(line.From.WizardEventName, requiredEvent, true) == 0)
                    {
                        if (Sourcecode.WebDesigner.Designer.MainApplication.SelectSingleNode(
                                                            XElement.Parse(line.From.WizardEventXml),
                                                            "/Event/EventItemProperties/Property[Name='TargetProcessFieldName']") != null)
                        {
                            var _contentField = Sourcecode.WebDesigner.Designer.MainApplication.SelectSingleNode(
                                XElement.Parse(line.From.WizardEventXml),
                                "/Event/EventItemProperties/Property[Name='TargetProcessFieldName']/Value").Value;
                            var _siteUrl = Sourcecode.WebDesigner.Designer.MainApplication.SelectSingleNode(
                                XElement.Parse(line.From.WizardEventXml),
                                "/Event/EventItemProperties/Property[Name='TargetSiteUrl']/Value").Value;
                            var _LibName = Sourcecode.WebDesigner.Designer.MainApplication.SelectSingleNode(
                                XElement.Parse(line.From.WizardEventXml),
                                "/Event/EventItemProperties/Property[Name='TargetDocLibName']/Value").Value;

                            _contentdetail = new StringBuilder();
                            _contentdetail.Append("<ContentFieldDetail>");
                            _contentdetail.Append("<ContentFieldName>");
                            _contentdetail.Append(_contentField);
                            _contentdetail.Append("</ContentFieldName>");
                            _contentdetail.Append("<TargetSiteUrl>");
                            _contentdetail.Append(_siteUrl);
                            _contentdetail.Append("</TargetSiteUrl>");
                            _contentdetail.Append("<TargetLibraryName>");
                            _contentdetail.Append(_LibName);
                            _contentdetail.Append("</TargetLibraryName>");
                            _contentdetail.Append("</ContentFieldDetail>");

                            if (!list.Keys.Contains(_contentdetail.ToString()))
                            {
                                list.Add(_contentdetail.ToString(), _contentField.Replace("WD_",""));
                            }
                        }
                        else
                        {
                            // Unlike the multi-line branch, this MoveDocument path has no
                            // bare-name key test before it builds the detail.
                            if (line.From.WizardEventName == "MoveDocument")
                            {
                                if (Sourcecode.WebDesigner.Designer.MainApplication.SelectSingleNode(
                                    XElement.Parse(line.From.WizardEventXml),
                                    "/Event/EventItemProperties/Property[Name='ProcessFieldName']") != null)
                                {
                                    var _contentField = Sourcecode.WebDesigner.Designer.MainApplication.SelectSingleNode(
                                                            XElement.Parse(line.From.WizardEventXml),
                                                            "/Event/EventItemProperties/Property[Name='ProcessFieldName']/Value").Value;
                                    var _siteUrl = Sourcecode.WebDesigner.Designer.MainApplication.SelectSingleNode(
                                        XElement.Parse(line.From.WizardEventXml),
                                        "/Event/EventItemProperties/Property[Name='TargetSiteUrl']/Value").Value;
                                    var _LibName = Sourcecode.WebDesigner.Designer.MainApplication.SelectSingleNode(
                                        XElement.Parse(line.From.WizardEventXml),
                                        "/Event/EventItemProperties/Property[Name='TargetDocLibName']/Value").Value;

                                    _contentdetail = new StringBuilder();
                                    _contentdetail.Append("<ContentFieldDetail>");
                                    _contentdetail.Append("<ContentFieldName>");
                                    _contentdetail.Append(_contentField);
                                    _contentdetail.Append("</ContentFieldName>");
                                    _contentdetail.Append("<TargetSiteUrl>");
                                    _contentdetail.Append(_siteUrl);
                                    _contentdetail.Append("</TargetSiteUrl>");
                                    _contentdetail.Append("<TargetLibraryName>");
                                    _contentdetail.Append(_LibName);
                                    _contentdetail.Append("</TargetLibraryName>");
                                    _contentdetail.Append("</ContentFieldDetail>");

                                    if (!list.Keys.Contains(_contentdetail.ToString()))
                                    {
                                        list.Add(_contentdetail.ToString(), _contentField.Replace("WD_", ""));
                                    }
                                }
                            }
                        }
                    }

                    // The threshold passes unchanged, since a lone line does not lower it.
                    GetRelatedContentFieldMetaDataDetailsChilds(line.From.FromLines, requiredEvent, ref list, currentlevel);
                }
            }
        }

        /// <summary>
        /// Builds a slash-separated folder path by climbing from the given tree item through its
        /// parents while each item's Data is an XElement. It prepends each item's Name child, so
        /// the nearest folder ends up last.
        /// </summary>
        public string getFoldersFromTree(TreeViewItemControl currentTreeItem)
        {
            currentItemfolders = string.Empty;
            // The climb stops at the first ancestor whose Data is not an XElement. That ancestor
            // is the same item whose Data getDocumentName returns.
            while (currentTreeItem.Data is XElement)
            {
                if (!string.IsNullOrEmpty(currentItemfolders))
                {
                    // Example: the item's Name is C, its parent's is B and its grandparent's is A,
                    // and the next parent has non-XElement data. The path builds as C, then B/C,
                    // then A/B/C.
                    currentItemfolders = XElement.Parse(currentTreeItem.Data.ToString()).Element("Name").Value + "/" + currentItemfolders;
                }
                else
                {
                    currentItemfolders = XElement.Parse(currentTreeItem.Data.ToString()).Element("Name").Value;
                }
                // If the starting item's Data is not an XElement, the loop never runs and an empty
                // string is returned.
                currentTreeItem = currentTreeItem.ParentItem;
            }
            return currentItemfolders;
        }
        /// <summary>
        /// Accumulator for getFoldersFromTree, reset at the start of each call.
        /// </summary>
        private string currentItemfolders = "";

        /// <summary>
        /// Climbs past every ancestor whose Data is an XElement and returns the Data text of the
        /// first one that is not. If the given item's own Data is not an XElement, its own Data
        /// text is returned.
        /// </summary>
        public string getDocumentName(TreeViewItemControl currentTreeItem)
        {
            currentDocumentName = string.Empty;
            while (currentTreeItem.Data is XElement)
            {
                currentTreeItem = currentTreeItem.ParentItem;
            }
            return (currentTreeItem.Data).ToString();

        }
        private string currentDocumentName = string.Empty;

        /// <summary>
        /// The drop checked lines
        /// </summary>
        private List<EventedList<Line>> _dropCheckedLines;

        /// <summary>
        /// The base name is "WD_" plus the SelectCurrentDocumentContentField resource text with the
        /// literal "{0}" replaced by currentDocName. String.Replace is used, not format rules, so
        /// any other braces stay as they are. The same base goes in as the first and second
        /// argument to IncrementName, with activityId as the third, and its result is returned
        /// unchanged.
        /// </summary>
        public string getIncremtalString(string activityId, string currentDocName)
        {
            return SourceCode.WebDesigner.DesignerPlugin.General.Helpers.Functions.IncrementName("WD_" + Resources.SelectCurrentDocumentContentField.Replace("{0}", currentDocName), "WD_" + Resources.SelectCurrentDocumentContentField.Replace("{0}", currentDocName), activityId);
        }
    }
}
