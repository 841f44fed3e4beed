/*
 * Scans the designer's current process activities to keep process field names unique, and renames
 * a document content field across the activities reachable from a set of lines. Each helper reads
 * an activity's WizardEventXml, parses it with XDocument and looks up property nodes with
 * MainApplication.SelectSingleNode. It picks which node to compare by which path exists, and which
 * activities count by their WizardEventName. IncrementName and checkProcessFieldNameExists only
 * read the process. renameDocumentContentFieldInProcess rewrites WizardEventXml on target
 * activities and recurses through each target's outgoing lines. The rename keeps a per-instance
 * list of visited line collections, so one Functions instance never processes the same collection
 * twice.
 */
using System;
using System.Xml.Linq;
using System.Collections.Generic;
using Sourcecode.WebDesigner.Designer;
using SourceCode.WebDesigner.Designer.ObjectModel;

namespace SourceCode.WebDesigner.DesignerPlugin.General.Helpers
{
    /// <summary>
    /// The two name helpers are static and share no state; only the rename method uses the instance
    /// field below.
    /// </summary>
    public class Functions
    {
        /// <summary>
        /// Returns a name based on value that no other activity's field of the matching kind
        /// already uses. It appends a counter to the original value and rescans from the first
        /// activity after every collision. For example, "Doc" clashing with a CreateDocument
        /// reference field "doc" becomes "Doc1", and if a later pass finds "Doc1" in use it becomes
        /// "Doc2". Every "WD_" in the result is removed only at the end, after uniqueness was
        /// checked on the prefixed form.
        /// </summary>
        public static string IncrementName(string value, string currentListItemFriendlyName, string activityId)
        {
            // Keeps the base so each retry is base plus counter rather than a growing chain such
            // as "Doc12".
            string sValue = value;
            int iCount = 0;
            // Repeats full passes until one finds no collision; a pass that renames stops early so
            // the new name is checked against every activity again.
            while (true)
            {
                bool nameChanged = false;
                foreach (SourceCode.WebDesigner.Designer.ObjectModel.Activity a in MainApplication.MainApplicationControl.Process.Activities)
                {
                    // Activities with empty wizard XML hold no field name and are skipped.
                    if (a.WizardEventXml != string.Empty)
                    {
                        // ReferenceFieldName, ProcessFieldName and Destination are tried in that
                        // order and only the first existing one is checked, whereas the
                        // TargetProcessFieldName test below runs regardless of which of them
                        // matched.
                        if (MainApplication.SelectSingleNode(XDocument.Parse(a.WizardEventXml).Root, "/Event/EventItemProperties/Property[Name='ReferenceFieldName']/Value") != null)
                        {
                            // A clash is either value being equal (ordinal, case-sensitive) to
                            // currentListItemFriendlyName, or another activity of the paired event
                            // kinds holding the same field name ignoring case; the activity named
                            // activityId is excluded so an activity never clashes with itself.
                            if (value == currentListItemFriendlyName || (a.Name != activityId && (a.WizardEventName == "CreateDocument" || a.WizardEventName == "ConvertDocuments")
                               && 0 == string.Compare(Convert.ToString(MainApplication.SelectSingleNode(XDocument.Parse(a.WizardEventXml).Root, "/Event/EventItemProperties/Property[Name='ReferenceFieldName']/Value").Value), value, StringComparison.CurrentCultureIgnoreCase)))
                            {
                                iCount += 1;
                                // Numbering starts at 1, so the first collision yields the base
                                // plus "1".
                                value = sValue + iCount;
                                nameChanged = true;
                                // Leaves the foreach so the while loop restarts the scan with the
                                // new name.
                                break;
                            }
                        }
                        else if (MainApplication.SelectSingleNode(XDocument.Parse(a.WizardEventXml).Root, "/Event/EventItemProperties/Property/Property[Name='ProcessFieldName']/Value") != null)
                        {
                            if (value == currentListItemFriendlyName || (a.Name != activityId && (a.WizardEventName == "CreateListItem" || a.WizardEventName == "CopyDocument") && 0 == string.Compare(Convert.ToString(MainApplication.SelectSingleNode(XDocument.Parse(a.WizardEventXml).Root, "/Event/EventItemProperties/Property/Property[Name='ProcessFieldName']/Value").Value).ToString(), value, StringComparison.CurrentCultureIgnoreCase)))
                            {
                                iCount += 1;
                                value = sValue + iCount;
                                nameChanged = true;
                                break;
                            }
                        }
                        else if (MainApplication.SelectSingleNode(XDocument.Parse(a.WizardEventXml).Root, "/Event/EventItemProperties/Property[Name='Destination']") != null)
                        {
                            if (value == currentListItemFriendlyName || ((a.Name != activityId && (a.WizardEventName == "GetSharePointListItemReference" || a.WizardEventName == "GetSharePointDocumentReference")) && 0 == string.Compare(Convert.ToString(MainApplication.SelectSingleNode(XDocument.Parse(a.WizardEventXml).Root, "/Event/EventItemProperties/Property[Name='Destination']/FieldName").Value), value, StringComparison.CurrentCultureIgnoreCase)))
                            {
                                iCount += 1;
                                value = sValue + iCount;
                                nameChanged = true;
                                break;
                            }
                        }

                        // A CopyDocument activity can be matched both here and in the
                        // ProcessFieldName branch above.
                        if (MainApplication.SelectSingleNode(XDocument.Parse(a.WizardEventXml).Root, "/Event/EventItemProperties/Property/Property[Name='TargetProcessFieldName']/Value") != null)
                        {
                            if (value == currentListItemFriendlyName || ((a.Name != activityId && (a.WizardEventName == "CopyListItem" || a.WizardEventName == "CopyDocument")) && 0 == string.Compare(Convert.ToString(MainApplication.SelectSingleNode(XDocument.Parse(a.WizardEventXml).Root, "/Event/EventItemProperties/Property/Property[Name='TargetProcessFieldName']/Value").Value).ToString(), value, StringComparison.CurrentCultureIgnoreCase)))
                            {
                                iCount += 1;
                                value = sValue + iCount;
                                nameChanged = true;
                                break;
                            }
                        }
                    }
                }

                // Exits once a complete pass over all activities renamed nothing.
                if (!nameChanged)
                    break;
            }
            return value.Replace("WD_", string.Empty);
        }

        /// <summary>
        /// Reports whether any activity other than currentActivityId already stores processField as
        /// its field name, for the event kinds paired with each property path, returning on the
        /// first match. Unlike IncrementName, the comparison here is ordinal and case-sensitive. A
        /// process with no activities, or none with wizard XML, gives false.
        /// </summary>
        public static bool checkProcessFieldNameExists(string processField, string currentActivityId)
        {
            foreach (Activity a in MainApplication.MainApplicationControl.Process.Activities)
            {
                // Both null and empty XML are skipped here.
                if (!string.IsNullOrEmpty(a.WizardEventXml))
                {
                    // The property paths form an if/else-if chain, so an activity with a
                    // ReferenceFieldName is never checked against the other paths.
                    if (MainApplication.SelectSingleNode(XDocument.Parse(a.WizardEventXml).Root, "/Event/EventItemProperties/Property[Name='ReferenceFieldName']/Value") != null)
                    {
                        if (MainApplication.SelectSingleNode(XDocument.Parse(a.WizardEventXml).Root, "/Event/EventItemProperties/Property[Name='ReferenceFieldName']/Value").Value == processField && a.Name != currentActivityId && (a.WizardEventName == "CreateDocument" || a.WizardEventName == "ConvertDocuments"))
                        {
                            return true;
                        }
                    }
                    else if (MainApplication.SelectSingleNode(XDocument.Parse(a.WizardEventXml).Root, "/Event/EventItemProperties/Property/Property[Name='ProcessFieldName']/Value") != null)
                    {
                        if (MainApplication.SelectSingleNode(XDocument.Parse(a.WizardEventXml).Root, "/Event/EventItemProperties/Property/Property[Name='ProcessFieldName']/Value").Value == processField && (a.Name != currentActivityId))
                        {
                            if (a.WizardEventName == "CreateListItem" || a.WizardEventName == "CopyDocument")
                            {
                                return true;
                            }
                        }

                        // Here the TargetProcessFieldName check is nested inside the
                        // ProcessFieldName branch, so it is only reached when a ProcessFieldName
                        // node also exists; in IncrementName the same check is independent.
                        if (MainApplication.SelectSingleNode(XDocument.Parse(a.WizardEventXml).Root, "/Event/EventItemProperties/Property/Property[Name='TargetProcessFieldName']") != null)
                            {
                                if (MainApplication.SelectSingleNode(XDocument.Parse(a.WizardEventXml).Root, "/Event/EventItemProperties/Property/Property[Name='TargetProcessFieldName']/Value").Value == processField && (a.Name != currentActivityId) && (a.WizardEventName == "CopyListItem" || a.WizardEventName == "CopyDocument"))
                                {
                                    return true;
                                }
                        }
                    }
                    else if (MainApplication.SelectSingleNode(XDocument.Parse(a.WizardEventXml).Root, "/Event/EventItemProperties/Property[Name='Destination']") != null)
                    {
                        // As in IncrementName, the Destination match uses the FieldName child of
                        // the property.
                        if (MainApplication.SelectSingleNode(XDocument.Parse(a.WizardEventXml).Root, "/Event/EventItemProperties/Property[Name='Destination']/FieldName").Value == processField && (a.Name != currentActivityId) && (a.WizardEventName == "GetSharePointListItemReference" || a.WizardEventName == "GetSharePointDocumentReference"))
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }
        #region renameDocumentContentFieldInProcess
        /// <summary>
        /// Line collections already visited by renameDocumentContentFieldInProcess. It is never
        /// cleared, so it stops the recursion on cyclic paths and also makes later calls on the
        /// same instance skip any collection already seen.
        /// </summary>
        List<EventedList<Line>> _lines = new List<EventedList<Line>>();
        /// <summary>
        /// Changes the name of the document content field in process.
        /// </summary>
        /// <param name="lines">The lines.</param>
        /// <param name="OldContentFieldName">Name of the old content field.</param>
        /// <param name="NewContentField">The new content field.</param>
        public void renameDocumentContentFieldInProcess(EventedList<Line> lines, string OldContentFieldName, string NewContentField,string startActivity)
        {
            // The collection is recorded before its lines are walked, so a path that leads back to
            // it ends here.
            if (_lines.Contains(lines))
                return;

            _lines.Add(lines);

            XElement XelementOld = null;
            XElement XelementOld2 = null;
            XElement XelementProcessFieldName = null;
            XDocument xdoc = null;
            try
            {

                foreach (Line line in lines)
                {
                    // A line without a target ends the walk of this whole collection, not just
                    // this line; the finally block still runs.
                    if (line.To == null)
                        return;
                    
                    // Event names are compared ignoring case. For this event both the output and
                    // the source reference field names are checked, and the XML is written back
                    // only if at least one changed, so untouched activities keep their original
                    // XML text.
                    if (string.Compare(line.To.WizardEventName, "UpdateDocumentContentControl", StringComparison.CurrentCultureIgnoreCase) == 0)
                    {
                        bool isChanged = false;
                        xdoc = XDocument.Parse(line.To.WizardEventXml);
                        XelementOld = MainApplication.SelectSingleNode(xdoc.Root, "/Event/EventItemProperties/Property[Name='OutputItemReferenceField']/FieldName");
                        // Field names match ignoring case via ToLower on both sides; an empty or
                        // missing FieldName never matches.
                        if (XelementOld != null && !string.IsNullOrEmpty(XelementOld.Value) && XelementOld.Value.ToLower() == OldContentFieldName.ToLower())
                        {
                            XelementOld.Value = NewContentField;
                            isChanged = true;
                        }
                        XelementOld2 = MainApplication.SelectSingleNode(xdoc.Root, "/Event/EventItemProperties/Property[Name='SourceItemReferenceField']/FieldName");
                        if (XelementOld2 != null && !string.IsNullOrEmpty(XelementOld2.Value) && XelementOld2.Value.ToLower() == OldContentFieldName.ToLower())
                        {
                            XelementOld2.Value = NewContentField;
                            isChanged = true;
                        }
                        if (isChanged)
                            line.To.WizardEventXml = xdoc.ToString();
                    }
                    else if (string.Compare(line.To.WizardEventName, "ConvertDocuments", StringComparison.CurrentCultureIgnoreCase) == 0)
                    {
                        // ConvertDocuments only has its source reference field renamed.
                        xdoc = XDocument.Parse(line.To.WizardEventXml);
                        XelementOld2 = MainApplication.SelectSingleNode(xdoc.Root, "/Event/EventItemProperties/Property[Name='SourceItemReferenceField']/FieldName");
                        if (XelementOld2 != null && !string.IsNullOrEmpty(XelementOld2.Value) && XelementOld2.Value.ToLower() == OldContentFieldName.ToLower())
                        {
                            XelementOld2.Value = NewContentField;
                            line.To.WizardEventXml = xdoc.ToString();
                        }
                        
                    }
                    // This is a separate if, not part of the chain above. None of these names
                    // equals the two events handled there, so at most one block rewrites a given
                    // activity per visit.
                    if (string.Compare(line.To.WizardEventName, "CopyDocument", StringComparison.CurrentCultureIgnoreCase) == 0 ||
                        string.Compare(line.To.WizardEventName, "CheckInDocument", StringComparison.CurrentCultureIgnoreCase) == 0 ||
                        string.Compare(line.To.WizardEventName, "CheckOutDocument", StringComparison.CurrentCultureIgnoreCase) == 0 ||
                        string.Compare(line.To.WizardEventName, "MoveDocument", StringComparison.CurrentCultureIgnoreCase) == 0 ||
                        string.Compare(line.To.WizardEventName, "DeleteDocument", StringComparison.CurrentCultureIgnoreCase) == 0 ||
                        string.Compare(line.To.WizardEventName, "UpdateDocumentMetaData", StringComparison.CurrentCultureIgnoreCase) == 0
                        )
                    {
                        //Check the processfieldName
                        xdoc = XDocument.Parse(line.To.WizardEventXml);
                        // Only the ProcessFieldName value decides whether this activity refers to
                        // the old field.
                        XelementProcessFieldName = MainApplication.SelectSingleNode(xdoc.Root, "/Event/EventItemProperties/Property/Property[Name='ProcessFieldName']/Value");
                        if (XelementProcessFieldName != null && !string.IsNullOrEmpty(XelementProcessFieldName.Value) && XelementProcessFieldName.Value.ToLower() == OldContentFieldName.ToLower())
                        {
                            //Handle RequiredInternalEventDataValue
                            XElement internalVal = MainApplication.SelectSingleNode(xdoc.Root, "/Event/EventPageDetails/RequiredInternalEventDataValue");
                            if (internalVal != null)
                            {
                                // Unlike the match above, this replacement is case-sensitive and
                                // replaces every occurrence of the old name inside the stored
                                // value.
                                internalVal.Value = internalVal.Value.Replace(OldContentFieldName, NewContentField);
                            }
                            MainApplication.SelectSingleNode(xdoc.Root, "/Event/EventItemProperties/Property/Property[Name='ProcessFieldName']/Value").Value = NewContentField;
                            // The ProcessField FieldName is updated together with
                            // ProcessFieldName; if that node were missing, reading .Value on the
                            // null result would throw NullReferenceException.
                            MainApplication.SelectSingleNode(xdoc.Root, "/Event/EventItemProperties/Property/Property[Name='ProcessField']/FieldName").Value = NewContentField;

                            line.To.WizardEventXml = xdoc.ToString();
                        }
                    }

                    // Recurses into the target's outgoing lines, so the rename follows the process
                    // graph depth-first while the visited list stops it on loops; startActivity is
                    // passed along unchanged.
                    renameDocumentContentFieldInProcess(line.To.Lines, OldContentFieldName, NewContentField,startActivity);
                }
            }
            finally
            {
                // Runs on every exit, including the early return and exceptions; clearing these
                // locals does not change what was already written to the activities.
                if (XelementOld2 != null)
                    XelementOld2 = null;
                if (XelementOld != null)
                    XelementOld = null;
                if (XelementProcessFieldName != null)
                    XelementProcessFieldName = null;
                if (xdoc != null)
                    xdoc = null;
            }
            
        }
        #endregion
    }

}
