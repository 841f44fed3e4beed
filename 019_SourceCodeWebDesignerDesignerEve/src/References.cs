/*
 * Searches the current process's activities and connecting lines for wizard events whose names are
 * in EventNames. IncrementName and ReferenceFieldExist read each activity's WizardEventXml for its
 * ContentFieldName value, either to make a field name unique or to tell whether another activity
 * already uses it. GetCreatedUserEventReferrences walks lines upstream and collects which of the
 * requested reference names the matching events there set as an ItemReference. The walk keeps its
 * visited set in _dropCheckedLines, which exists only for the length of one call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using Sourcecode.WebDesigner.Designer;
using System.Xml.Linq;
using SourceCode.WebDesigner.Designer.ObjectModel;

namespace SourceCode.WebDesigner.Designer.Events.Controls
{
    /// <summary>
    /// This class provides functionality to deal with event ReferenceField of type UserReference
    /// </summary>
    public class References
    {
        /// <summary>
        /// To constractor with delimited string of event names 
        /// </summary>
        /// <param name="csvEventNames"></param>
        public References(string csvEventNames)
		{
            EventNames = new List<string>();
            // The string is split on commas without trimming, so "A, B" gives "A" and " B", and
            // the second matches only an event name with that leading space.
            EventNames.AddRange(csvEventNames.Split(','));
		}


        /// <summary>
        /// Constractor to with array of event name
        /// </summary>
        /// <param name="eventNames"></param>
        public References(List<string> eventNames)
		{
            // Keeps the caller's list itself, so later changes to that list change which events
            // match.
            EventNames = eventNames;
		}


        /// <summary>
        /// Visited line collections for one walk; created when GetCreatedUserEventReferrences
        /// starts and set back to null when it ends.
        /// </summary>
        private List<EventedList<Line>> _dropCheckedLines;

        public List<string> EventNames { get; set; }


        /// <summary>
        /// This function is used to deal with duplicate process field name.
        /// 
        /// Example: 
        ///     In a given process if more than one person configure  Create Users, Inject values into Process Fields. 
        ///     Where property UserReference is selected from build in fields.
        ///     Then it required to make each workflow individual and referenceable.
        ///     
        /// </summary>
        /// <param name="value"></param>
        /// <param name="activityId"></param>
        /// <returns></returns>
        public String IncrementName(String value, String activityId)
        {
            // x is the last suffix tried and origVal the unsuffixed name, so suffixes go onto the
            // original instead of stacking: "Field", "Field1", "Field2".
            var x = 0;

            var val = value;
            var origVal = value;

            var incremented = true;
            // Each match bumps the suffix and restarts the whole scan, because the new name may
            // clash with an activity already passed; if others use "Field" and "Field1", passes
            // move to "Field1", then "Field2", and a pass with no match ends the loop.
            while (incremented)
            {
                incremented = false;

                for (var y = 0; y < MainApplication.MainApplicationControl.Process.Activities.Count; y++)
                {
                    if (MainApplication.MainApplicationControl.Process.Activities[y].WizardEventXml != String.Empty)
                    {
                        // The activity named activityId is skipped, so an activity never clashes
                        // with its own stored name.
                        if (MainApplication.MainApplicationControl.Process.Activities[y].Name != activityId)
                        {
                            // A match needs a ContentFieldName value, an event name in EventNames,
                            // and that value equal to the candidate, ignoring case under the
                            // current culture.
                            if (MainApplication.SelectSingleNode(XDocument.Parse(MainApplication.MainApplicationControl.Process.Activities[y]
                                                                     .WizardEventXml).Root,
                                                             "/Event/EventItemProperties/Property[Name='ContentFieldName']/Value") != null
                                && EventNames.Contains(MainApplication.MainApplicationControl.Process.Activities[y].WizardEventName)
                                && string.Compare(MainApplication.SelectSingleNode(XDocument.Parse(MainApplication.MainApplicationControl.Process.Activities[y]
                                                                                                                  .WizardEventXml).Root,
                                                                                   "/Event/EventItemProperties/Property[Name='ContentFieldName']/Value")
                                                                .Value, val, StringComparison.CurrentCultureIgnoreCase) == 0)
                            {
                                x++;
                                value = origVal + x;
                                val = value;
                                incremented = true;
                                break;
                            }
                        }
                    }
                }
            }

            return val;
        }

        public bool ReferenceFieldExist(string CurrentActivtyId, string UserReferenceField)
        {
            // The arguments are passed in the callee's order, field name first.
            if (CheckProcessFieldNameExists(UserReferenceField, CurrentActivtyId))
                return true;
           
            return false;            
        }

        private bool CheckProcessFieldNameExists(string UserReferenceField, string CurrentActivityId)
        {
            for (int y = 0; y < MainApplication.MainApplicationControl.Process.Activities.Count; y++)
            {
                if (!string.IsNullOrEmpty(MainApplication.MainApplicationControl.Process.Activities[y].WizardEventXml))
                {
                    if (EventNames.Contains(MainApplication.MainApplicationControl.Process.Activities[y].WizardEventName)
                        && MainApplication.SelectSingleNode(XDocument.Parse(MainApplication.MainApplicationControl.Process.Activities[y]
                                                                .WizardEventXml).Root, "/Event/EventItemProperties/Property[Name='ContentFieldName']/Value") != null)
                    {
                        // This comparison is exact and case-sensitive, and a match in the current
                        // activity does not count.
                        if (MainApplication.SelectSingleNode(XDocument.Parse(MainApplication.MainApplicationControl.Process.Activities[y]
                                                                .WizardEventXml).Root, "/Event/EventItemProperties/Property[Name='ContentFieldName']/Value").Value == UserReferenceField
                            && MainApplication.MainApplicationControl.Process.Activities[y].Name != CurrentActivityId)                        
                            return true;
                                                                                    
                    }
                }
            }
            return false;
        }

        public List<string> GetCreatedUserEventReferrences(EventedList<Line> lines,
                                                           long level,
                                                           List<string> referenceNames)
        {
            // A fresh visited set for each call lets a later call walk the same lines again.
            _dropCheckedLines = new List<EventedList<Line>>();
            
            List<string> list = new List<string>();

            try
            {
                // Names are added in the order they are found, and each appears at most once.
                GetCreatedEventsChilds(lines, ref list, level, referenceNames);

                _dropCheckedLines.Clear();
                _dropCheckedLines = null;
                
                //return justified list
                return list;
            }
            finally
            {
                // Runs even when the walk throws, so no visited set is left over for the next
                // call.
                if (_dropCheckedLines != null) _dropCheckedLines = null;
                if (list != null) list = null;
            }
        }


        private void GetCreatedEventsChilds(EventedList<Line> lines,
                                                    ref List<string> list,
                                                    long level,
                                                    List<string> referenceNames)
        {
            // Stops on a collection already walked, so cycles in the line graph end instead of
            // recursing forever.
            if (_dropCheckedLines.Contains(lines)) return;
            _dropCheckedLines.Add(lines);

            long lowestLevel = level;

            for (int i = 0; i < lines.Count; i++)
            {
                // With several lines, a line is examined only if its source level is below every
                // level seen so far, and it then lowers that bar; starting at level 6 with sources
                // at 5, 3 and 4, the first two are followed and the third is skipped because 4 is
                // not below 3.
                if (lines.Count > 1)
                {
                    if (lines[i].From.Level < lowestLevel)
                    {
                        lowestLevel = lines[i].From.Level;

                        if (EventNames.Contains(lines[i].From.WizardEventName))
                        {
                            foreach (string referenceName in referenceNames)
                            {
                                // Looks for nested Property elements under
                                // EventItemProperties/Property whose Name is "ItemReference" and
                                // whose Value equals the requested reference name.
                                if (XDocument.Parse(lines[i].From.WizardEventXml).Root.Element("EventItemProperties")
                                      .Elements("Property")
                                      .Elements("Property")
                                      .Where(_prop => _prop.Element("Name").Value == "ItemReference" &&
                                                      _prop.Element("Value").Value == referenceName).Count() > 0)
                                {
                                    if (!list.Contains(referenceName)) list.Add(referenceName);
                                }
                            }
                        }

                        // Recurses into the lines entering the source activity, passing the
                        // lowered level on.
                        this.GetCreatedEventsChilds(lines[i].From.FromLines, ref list, lowestLevel, referenceNames);
                    }
                }
                else
                {
                    // A single line is examined whatever its source level, and the level passed on
                    // stays as given.
                    if (EventNames.Contains(lines[i].From.WizardEventName))
                    {
                        foreach (string referenceName in referenceNames)
                        {
                            if (XDocument.Parse(lines[i].From.WizardEventXml).Root.Element("EventItemProperties")
                                     .Elements("Property")
                                     .Elements("Property")
                                     .Where(_prop => _prop.Element("Name").Value == "ItemReference" &&
                                                     _prop.Element("Value").Value == referenceName).Count() > 0)
                            {
                                if (!list.Contains(referenceName)) list.Add(referenceName);
                            }
                        }
                    }

                    this.GetCreatedEventsChilds(lines[i].From.FromLines, ref list, lowestLevel, referenceNames);
                }
            }
        }
    }
}
