/*
 * Checks and assigns the reference names that Active Directory wizard events in the designer's
 * process use to point at users and groups created earlier. Name checks scan every activity of the
 * global process for CreateNewADUser and CreateADGroup events and read each one's
 * ItemReferenceName value from its event XML. Validation walks the process lines backwards from an
 * activity and gathers the names created upstream. It then takes away names removed by
 * RemoveADGroup events and reports each member, group or own reference that is not in the
 * remaining set. The backward walk keeps its visited list in an instance field, so one General
 * instance must not run two walks at once.
 */
using System;
using System.Windows;
using System.ServiceModel;
using System.Xml.Linq;
using SourceCode.WebDesigner.Designer.ObjectModel;
using static Sourcecode.WebDesigner.Designer.MainApplication;
using System.Collections.Generic;
using System.Text;
using System.Linq;

namespace SourceCode.WebDesigner.Designer.Events.ActiveDirectory
{
    public class General
    {
        #region User Defined Methods

        /// <summary>
        /// Returns a reference name that no other create-user or create-group activity uses, trying
        /// value, then value followed by 1, 2 and so on. The activity named activityId is ignored
        /// so it does not clash with itself. With value "User" and other activities using "User"
        /// and "user1", it returns "User2", because the compare ignores case.
        /// </summary>
        public static string IncrementName(string value, string activityId)
        {
            string strOldValue = value;
            // strValue keeps the base name so each candidate is the base plus the counter, giving
            // "User2" rather than "User12".
            string strValue = value;
            int i = 0;
            bool renamed;

            do
            {
                // A clash restarts the scan from the first activity, since the new candidate may
                // match an activity already passed; the loop ends only after a full pass finds no
                // clash.
                renamed = false;
                for (int b = 0; b < MainApplicationControl.Process.Activities.Count; b++)
                {
                    // Activities with empty event XML, or without an ItemReferenceName value node,
                    // are skipped before their event name is checked.
                    if (MainApplicationControl.Process.Activities[b].WizardEventXml != string.Empty &&
                        MainApplicationControl.Process.Activities[b].Name != activityId &&
                        XDocument.Parse(MainApplicationControl.Process.Activities[b].WizardEventXml).Root.SelectSingleNode("/Event/EventItemProperties/Property[Name='ItemReferenceName']/Value") != null)
                        if (MainApplicationControl.Process.Activities[b].WizardEventName == "CreateNewADUser" ||
                            MainApplicationControl.Process.Activities[b].WizardEventName == "CreateADGroup")
                            if (
                                string.Compare(XDocument.Parse(MainApplicationControl.Process.Activities[b].WizardEventXml)
                                    .Root.SelectSingleNode(
                                        "/Event/EventItemProperties/Property[Name='ItemReferenceName']/Value").Value, strOldValue,
                                               StringComparison.CurrentCultureIgnoreCase) == 0)
                            {
                                i += 1;
                                strOldValue = strValue + i;
                                renamed = true;
                                break;
                            }
                }
            } while (renamed);

            return strOldValue;
        }

        /// <summary>
        /// Returns true when an activity other than the one named CurrentActivtyId, of type
        /// CreateADGroup or CreateNewADUser, already uses UserReferenceField as its reference name.
        /// </summary>
        public bool ReferenceFieldExist(string CurrentActivtyId, string UserReferenceField)
        {
            if (checkProcessFieldNameExists(UserReferenceField, CurrentActivtyId))
            {
                return true;
            }
            return false;
        }

        private bool checkProcessFieldNameExists(string UserReferenceField, string CurrentActivityId)
        {
            for (int i = 0; i < MainApplicationControl.Process.Activities.Count; i++)
            {
                if (!string.IsNullOrEmpty(MainApplicationControl.Process.Activities[i].WizardEventXml))
                {
                    string strEventName = MainApplicationControl.Process.Activities[i].WizardEventName;
                    if (strEventName == "CreateADGroup" || strEventName == "CreateNewADUser")
                    {
                        if (XDocument.Parse(MainApplicationControl.Process.Activities[i].WizardEventXml).Root.SelectSingleNode(
                                "/Event/EventItemProperties/Property[Name='ItemReferenceName']/Value") != null)
                        {
                            // Unlike the check in IncrementName, this compare is exact and
                            // case-sensitive, so "User" and "user" do not count as the same name
                            // here.
                            if (
                                XDocument.Parse(MainApplicationControl.Process.Activities[i].WizardEventXml).Root.SelectSingleNode(
                                    "/Event/EventItemProperties/Property[Name='ItemReferenceName']/Value").Value == UserReferenceField &&
                                    MainApplicationControl.Process.Activities[i].Name != CurrentActivityId)
                                return true;
                        }
                    }
                }
            }
            return false;
        }
 
        #endregion

        #region System Defined Methods

        /// <summary>
        /// Holds the line collections already walked by the current GetReferrences call. It stops
        /// the backward walk from entering a collection twice, which would add names again or loop
        /// forever where lines form a cycle.
        /// </summary>
        private List<EventedList<Line>> _dropCheckedLines;

        /// <summary>
        /// Collects the ItemReferenceName values of upstream activities whose event name matches
        /// requiredEvent, which may hold several names split by '|'. All names go into one list, so
        /// a name may appear more than once.
        /// </summary>
        internal List<string> GetReferrences(EventedList<Line> lines, long level, string requiredEvent)
        {
            _dropCheckedLines = new List<EventedList<Line>>();
            List<string> list = new List<string>();

            try
            {
                string[] requiredEvents = requiredEvent.Split('|');
                // GetUpperBound(0) is 0 when the split gave one name, such as "RemoveADGroup";
                // "CreateNewADUser|CreateADGroup" gives 1 and takes the loop.
                if (requiredEvents.GetUpperBound(0) == 0)
                {
                    GetReferrencesChilds(lines, requiredEvents[0], ref list, level);
                    _dropCheckedLines.Clear();
                    _dropCheckedLines = null;
                }
                else
                {
                    for (int i = 0; i < requiredEvents.GetUpperBound(0) + 1; i++)
                    {
                        GetReferrencesChilds(lines, requiredEvents[i], ref list, level);
                        // The visited list is cleared between names so that each event name gets a
                        // full walk of the same lines.
                        _dropCheckedLines.Clear();
                    }
                }

                return list;
            }
            finally
            {
                // The return value is taken before finally runs, so nulling the local list here
                // does not change what the caller gets.
                if (_dropCheckedLines != null)
                    _dropCheckedLines = null;

                if (list != null)
                    list = null;
            }
        }

        /// <summary>
        /// Walks back from each line to its source activity and adds that activity's reference name
        /// when its event matches. It then recurses into the lines that lead into that activity.
        /// </summary>
        private void GetReferrencesChilds(EventedList<Line> lines, string requiredEvent, ref List<string> list, long level)
        {
            if (_dropCheckedLines.Contains(lines))
            {
                return;
            }
            _dropCheckedLines.Add(lines);

            long tempLevel = level;

            for (int j = 0; j < lines.Count; j++)
            {
                // Where several lines come in, a line is walked only if its source sits at a lower
                // level than the last one followed, and that bar drops with each line taken.
                // Starting at level 5 with sources at levels 3, 4 and 2, it follows 3, skips 4,
                // then follows 2.
                if (lines.Count > 1)
                {
                    if (lines[j].From.Level < tempLevel)
                    {
                        tempLevel = lines[j].From.Level;
                        // The && chain stops at the event name test, so only the XML of matching
                        // activities is parsed. A name is added only when its value node exists
                        // and is not empty.
                        if (string.Compare(lines[j].From.WizardEventName, requiredEvent, StringComparison.CurrentCultureIgnoreCase) == 0 &&
                                 lines[j].From.WizardEventName == requiredEvent &&
                                 XDocument.Parse(lines[j].From.WizardEventXml).Root.SelectSingleNode(
                                     "/Event/EventItemProperties/Property[Name='ItemReferenceName']/Value") != null &&
                                 XDocument.Parse(lines[j].From.WizardEventXml).Root.SelectSingleNode(
                                     "/Event/EventItemProperties/Property[Name='ItemReferenceName']/Value").Value != string.Empty)
                            list.Add(
                                XDocument.Parse(lines[j].From.WizardEventXml).Root.SelectSingleNode(
                                    "/Event/EventItemProperties/Property[Name='ItemReferenceName']/Value").Value);

                        GetReferrencesChilds(lines[j].From.FromLines, requiredEvent, ref list, tempLevel);
                    }
                }
                else
                {
                    // A single incoming line is followed whatever its source level, and the walk
                    // passes on the unchanged level.
                    if (string.Compare(lines[j].From.WizardEventName, requiredEvent, StringComparison.CurrentCultureIgnoreCase) == 0 &&
                                lines[j].From.WizardEventName == requiredEvent &&
                                XDocument.Parse(lines[j].From.WizardEventXml).Root.SelectSingleNode(
                                    "/Event/EventItemProperties/Property[Name='ItemReferenceName']/Value") != null &&
                                XDocument.Parse(lines[j].From.WizardEventXml).Root.SelectSingleNode(
                                    "/Event/EventItemProperties/Property[Name='ItemReferenceName']/Value").Value != string.Empty)
                        list.Add(
                            XDocument.Parse(lines[j].From.WizardEventXml).Root.SelectSingleNode(
                                "/Event/EventItemProperties/Property[Name='ItemReferenceName']/Value").Value);

                    GetReferrencesChilds(lines[j].From.FromLines, requiredEvent, ref list, tempLevel);
                }
            }
        }

        #endregion

        #region Validation Methods

        /// <summary>
        /// Returns one message per missing reference, joined by "\r", or an empty string when every
        /// name the activity uses is still available upstream.
        /// </summary>
        public static string ValidateReferenceFields(Process process, Activity activity)
        {
            XDocument xdoc = XDocument.Parse(activity.WizardEventXml);
            StringBuilder sb = new StringBuilder();
            List<string> activityReferenceFields = new List<string>();
            // Single throws when the event XML has no ItemReferenceName property or has more than
            // one.
            string newUserReferencefield = xdoc.Root.Element("EventItemProperties").Elements().Single(x => x.Element("Name").Value == "ItemReferenceName").Element("Value").Value;
            General helper = new General();
            activityReferenceFields = helper.GetReferrences(activity.FromLines, activity.Level, "CreateNewADUser|CreateADGroup");
            List<string> eventReferenceField = new List<string>();

            if (xdoc.Root.Element("EventItemProperties").Elements().Count(tmp => tmp.Element("Name").Value == "Members") > 0)
            {
                // Single throws if a Members property appears more than once, even though Count
                // has already found one.
                if (xdoc.Root.Element("EventItemProperties").Elements().Single(tmp => tmp.Element("Name").Value == "Members").Elements("Property").Count() > 0)
                {
                    foreach (XElement property in xdoc.Root.Element("EventItemProperties").Elements().Single(tmp => tmp.Element("Name").Value == "Members").Elements("Property"))
                    {
                        // Values holding a simple expression are skipped. Others carry a field
                        // path whose name is read from the third '*' segment after "@name=". For
                        // "a*b*x[@name='G1']" the segment is "x[@name='G1']"; the part from
                        // "@name=" splits on the apostrophe into "@name=", "G1" and "]", giving
                        // "G1". Substring throws if "@name=" is absent.
                        if (!property.Element("Value").Value.Contains("<Expression Simple=\"True\""))
                            eventReferenceField.Add(property.Element("Value").Value.Split('*')[2].Substring(property.Element("Value").Value.Split('*')[2].IndexOf("@name=")).Split('\'')[1]);
                    }
                }
            }

            if (xdoc.Root.Element("EventItemProperties").Elements().Count(tmp => tmp.Element("Name").Value == "Groups") > 0)
            {
                if (xdoc.Root.Element("EventItemProperties").Elements().Single(tmp => tmp.Element("Name").Value == "Groups").Elements("Property").Count() > 0)
                {
                    foreach (XElement property in xdoc.Root.Element("EventItemProperties").Elements().Single(tmp => tmp.Element("Name").Value == "Groups").Elements("Property"))
                    {
                        if (!property.Element("Value").Value.Contains("<Expression Simple=\"True\""))
                            eventReferenceField.Add(property.Element("Value").Value.Split('*')[2].Substring(property.Element("Value").Value.Split('*')[2].IndexOf("@name=")).Split('\'')[1]);
                    }
                }
            }
            List<string> removedReferenceField = new List<string>();
            List<string> deletedReferenceFields = helper.GetReferrences(activity.FromLines, activity.Level, "RemoveADGroup");
            // removedReferenceField ends up holding the names created upstream that no
            // RemoveADGroup event removes.
            foreach (string referenceField in activityReferenceFields)
            {
                if (!deletedReferenceFields.Contains(referenceField))
                    removedReferenceField.Add(referenceField);
            }

            foreach (string tempReferenceField in eventReferenceField)
            {
                // Member and group names are reported only when the activity has its own reference
                // name; if that name is empty, nothing is added here.
                if (!removedReferenceField.Contains(tempReferenceField))
                    if (!string.IsNullOrEmpty(newUserReferencefield))
                        sb.Append(SourceCode.WebDesigner.Designer.Events.ActiveDirectory.Resources.ReferenceFieldDoesNotExists.Replace("{0}", tempReferenceField).Replace("{1}", activity.DisplayName) + "\r");
            }

            // The activity's own reference name must also be among the available upstream names.
            if (!removedReferenceField.Contains(newUserReferencefield))
                if (!string.IsNullOrEmpty(newUserReferencefield))
                    sb.Append(SourceCode.WebDesigner.Designer.Events.ActiveDirectory.Resources.ReferenceFieldDoesNotExists.Replace("{0}", newUserReferencefield).Replace("{1}", activity.DisplayName) + "\r");

            // Each message ends with "\r", so the last character is cut to leave no trailing
            // separator.
            if (sb.Length > 0)
                return sb.ToString().Substring(0, sb.Length - 1);
            else
                return string.Empty;
        }
        #endregion
    }
}
