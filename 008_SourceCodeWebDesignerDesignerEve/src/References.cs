/*
 * Works out which CRM item references an activity may use by walking backward through the process
 * lines that lead into it, and checks content field names across activities. The constructor reads
 * two event-name lists from the wizard event XML: events whose ItemReference makes a name
 * available, and events whose ItemReference excludes it. GetCreatedUserEventReferrences collects
 * candidate names, and GetCreatedEventsChilds visits predecessor activities recursively, filling
 * the shared _list and _listExclude fields. Those fields are reset at the start of each walk.
 * IncrementName and ReferenceFieldExist scan all process activities for a matching
 * ContentFieldName.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sourcecode.WebDesigner.Designer;
using SourceCode.WebDesigner.Designer.ObjectModel;
using System.Xml.Linq;

namespace SourceCode.WebDesigner.Designer.Events.CRM
{    
    public class References
    {        
        /// <summary>
        /// Only process reference fields of this type are offered as candidates.
        /// </summary>
        internal static readonly string ReferenceFieldType = "CRMEntity";
        internal static string ISCONTEXTENTITY = "CurrentEntity";

        public References(XDocument wizardEventXml)
        {
            EventNames = new List<string>(wizardEventXml.Root.Element("EventPageDetails").Element("RequiredReferences").Element("RequiredEvents").Elements("RequiredEvent").Select(_prop => _prop.Value.ToString()));
            ExcludeEventNames = new List<string>(wizardEventXml.Root.Element("EventPageDetails").Element("RequiredReferences").Element("NotAllowedAfterEvents").Elements("NotAllowedAfterEvent").Select(_prop => _prop.Value.ToString()));
        }

        //Groups Activity refrences 
        private List<string> _list;        
        /// <summary>
        /// During a walk, _list holds accepted names and _listExclude holds names referenced by an
        /// excluded event.
        /// </summary>
        private List<string> _listExclude;
        /// <summary>
        /// Line collections already visited in the current walk, so shared predecessors or cycles
        /// are processed once and the recursion ends.
        /// </summary>
        private List<EventedList<Line>> _dropCheckedLines;

        public List<string> EventNames
        {
            get;
            set;
        }

        public List<string> ExcludeEventNames
        {
            get;
            set;
        }

        /// <summary>
        /// Returns value unchanged when no other activity of a required event type uses it as
        /// ContentFieldName, compared ignoring case. Otherwise it appends 1, 2, … to the base and
        /// restarts the scan after each clash; with "Account" and "Account1" taken, it returns
        /// "Account2".
        /// </summary>
        public string IncrementName(string value, string activityId)
        {
            string currentvalue = value;
            string baseValue = value; 
            int i = 0;

            while (true)
            {
                bool found = false;

                for (int j = 0; j < MainApplication.MainApplicationControl.Process.Activities.Count; j++)
                {
                    if (MainApplication.MainApplicationControl.Process.Activities[j].WizardEventXml != string.Empty)
                    {
                        if (MainApplication.MainApplicationControl.Process.Activities[j].Name != activityId && MainApplication.SelectSingleNode(XDocument.Parse(MainApplication.MainApplicationControl.Process.Activities[j].WizardEventXml).Root, "/Event/EventItemProperties/Property[Name='ContentFieldName']/Value") != null && this.EventNames.Contains(MainApplication.MainApplicationControl.Process.Activities[j].WizardEventName) && string.Compare(MainApplication.SelectSingleNode(XDocument.Parse(MainApplication.MainApplicationControl.Process.Activities[j].WizardEventXml).Root, "/Event/EventItemProperties/Property[Name='ContentFieldName']/Value").Value, currentvalue, StringComparison.CurrentCultureIgnoreCase) == 0)
                        {
                            i++;
                            currentvalue = baseValue + i;
                            found = true;
                            break;
                        }
                        else
                        {
                            continue;
                        }
                    }
                }

                if (!found)
                {
                    break;
                }
            }

            return currentvalue;
        }

        /// <summary>
        /// Unlike IncrementName, the name comparison here is case-sensitive; activities named
        /// CurrentActivtyId are skipped.
        /// </summary>
        public bool ReferenceFieldExist(string CurrentActivtyId, string UserReferenceField)
        {
            if (CheckProcessFieldNameExists(UserReferenceField, CurrentActivtyId))
            {
                return true;
            }

            return false;
        }        

        private bool CheckProcessFieldNameExists(string UserReferenceField, string CurrentActivityId)
        {
            for (int i = 0; i < MainApplication.MainApplicationControl.Process.Activities.Count; i++)
            {
                if (!string.IsNullOrEmpty(MainApplication.MainApplicationControl.Process.Activities[i].WizardEventXml) && this.EventNames.Contains(MainApplication.MainApplicationControl.Process.Activities[i].WizardEventName) && MainApplication.SelectSingleNode(XDocument.Parse(MainApplication.MainApplicationControl.Process.Activities[i].WizardEventXml).Root, "/Event/EventItemProperties/Property[Name='ContentFieldName']/Value") != null)
                {
                    if (MainApplication.SelectSingleNode(XDocument.Parse(MainApplication.MainApplicationControl.Process.Activities[i].WizardEventXml).Root, "/Event/EventItemProperties/Property[Name='ContentFieldName']/Value").Value == UserReferenceField && MainApplication.MainApplicationControl.Process.Activities[i].Name != CurrentActivityId)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Candidates are the CRMEntity reference fields plus, when currentItemExists, the
        /// CurrentEntity token; the walk starts from the lines entering the activity.
        /// </summary>
        public List<string> GetCreatedUserEventReferrences(Activity activity, Process process, bool currentItemExists)
        {
            List<string> _referencefields = new List<string>();

            for (int i = 0; i < process.ReferenceFields.Count; i++)
            {
                if (process.ReferenceFields[i].Type == ReferenceFieldType)
                {
                    _referencefields.Add(process.ReferenceFields[i].Name);
                }
            }

            if (currentItemExists)
            {
                _referencefields.Add(ISCONTEXTENTITY);
            }

            return GetCreatedUserEventReferrences(activity.FromLines, activity.Level, _referencefields);
        }

        /// <summary>
        /// The returned list is evaluated before the finally block nulls the _list field, so the
        /// caller still receives it. CurrentEntity is added after the walk when it was offered and
        /// no excluded event referenced it, even if no required event did.
        /// </summary>
        public List<string> GetCreatedUserEventReferrences(EventedList<Line> lines, long level, List<string> referenceNames)
        {
            //check for reference names
            _dropCheckedLines = new List<EventedList<Line>>();
            _list = new List<string>();
            _listExclude = new List<string>();

            try
            {
                GetCreatedEventsChilds(lines, level, referenceNames);

                _dropCheckedLines.Clear();
                _dropCheckedLines = null;

                if (referenceNames.Contains(References.ISCONTEXTENTITY) && !_listExclude.Contains(References.ISCONTEXTENTITY))
                {
                    _list.Add(References.ISCONTEXTENTITY);
                }

                return _list;
            }
            finally
            {
                if (_dropCheckedLines != null)
                {
                    _dropCheckedLines = null;
                }

                if (_list != null)
                {
                    _list = null;
                }
            }
        }


        /// <summary>
        /// Depth-first over incoming lines: each line's source activity is checked, then its own
        /// incoming lines are walked. Entries are never removed, so an exclusion only blocks names
        /// not already accepted earlier in the walk.
        /// </summary>
        private void GetCreatedEventsChilds(EventedList<Line> lines, long level, List<string> referenceNames)
        {
            if (_dropCheckedLines.Contains(lines))
            {
                return;
            }

            _dropCheckedLines.Add(lines);

            long currentLevel = level;

            for (int i = 0; i < lines.Count; i++)
            {
                if (lines.Count > 1 && lines[i].From.Level < currentLevel)
                {
                    currentLevel = lines[i].From.Level;
                }

                if (this.EventNames.Contains(lines[i].From.WizardEventName))
                {
                    foreach (string referenceName in referenceNames)
                    {
                        // Required events are searched with Descendants, so an ItemReference
                        // Property at any depth under EventItemProperties counts.
                        if (XDocument.Parse(lines[i].From.WizardEventXml).Root.Element("EventItemProperties").Descendants("Property").Where(_prop => _prop.Element("Name").Value == "ItemReference" && _prop.Element("Value").Value == referenceName).Count() > 0 && !_list.Contains(referenceName) & !_listExclude.Contains(referenceName))
                        {
                            _list.Add(referenceName);
                        }
                    }
                }
                else if (this.ExcludeEventNames.Contains(lines[i].From.WizardEventName))
                {
                    foreach (string referenceName in referenceNames)
                    {
                        // Excluded events match only Property elements nested one level inside
                        // Property elements under EventItemProperties.
                        if (XDocument.Parse(lines[i].From.WizardEventXml).Root.Element("EventItemProperties").Elements("Property").Elements("Property").Where(_prop => _prop.Element("Name").Value == "ItemReference" && _prop.Element("Value").Value == referenceName).Count() > 0 && !_listExclude.Contains(referenceName))
                        {
                            _listExclude.Add(referenceName);
                        }
                    }
                }

                GetCreatedEventsChilds(lines[i].From.FromLines, currentLevel, referenceNames);
            }
        }

    }
}
