/*
 * Checks where this event may sit in a process: ItemDeletedOrMoved walks backward along incoming
 * lines, and ValidateIfCreated checks the events already placed upstream. Both checks read a
 * NotAllowedAfter value from the event's XML. The backward walk splits that value on '|' and
 * compares each part with upstream wizard event names, ignoring case. The created check looks the
 * whole value up as one key among the related events. _dropCheckedLines exists only during one
 * ItemDeletedOrMoved call, so the recursive walk must not run outside it.
 */
using Sourcecode.WebDesigner.Designer.MVC;
using Sourcecode.WebDesigner.Designer;
using SourceCode.WebDesigner.Designer.ObjectModel;
using System;
using System.Xml.Linq;
using System.Linq;
using System.Collections.Generic;

namespace SourceCode.WebDesigner.Designer.Events.ReferenceItem.AddListItemReference
{
    public class AddListItemReferenceValidator: IEventWizardValidator 
    {

        /// <summary>
        /// Line lists already visited in the current walk; it is created at the start of
        /// ItemDeletedOrMoved and set to null before that call returns.
        /// </summary>
        private List<EventedList<Line>> _dropCheckedLines;

        /// <summary>
        /// Always returns an empty string, so this step reports no validation message.
        /// </summary>
        public string Validate(Process process, Activity activity)
        {
            return string.Empty;
        }
       

        /// <summary>
        /// Returns true when some activity upstream of the given lines has a wizard event name
        /// listed in EventPageDetails/NotAllowedAfter. It returns false when that element is
        /// absent. Single throws if EventPageDetails is missing or repeated.
        /// </summary>
        public bool ItemDeletedOrMoved(EventedList<Line> lines, XDocument doc)
        {
            IEnumerable<XElement> _properties = null;
            try
            {
                string _notAllowedAfter = string.Empty;
                _dropCheckedLines = new List<EventedList<Line>>();
                _properties = doc.Root.Elements().Single(tmp => tmp.Name == "EventPageDetails").Elements();
                bool _deleted = false;

                // The count guard skips the walk when the element is absent, but Single still
                // throws if NotAllowedAfter appears more than once.
                if (_properties.Count(tmp => tmp.Name == "NotAllowedAfter") > 0)
                {
                    _notAllowedAfter = _properties.Single(tmp => tmp.Name == "NotAllowedAfter").Value;
                    // The flag is passed by ref so any depth of the recursion can set it.
                    NotAllowedAfterInternalEventDataChilds(lines, _notAllowedAfter, ref _deleted);
                    _dropCheckedLines.Clear();
                    _dropCheckedLines = null;
                }

                return _deleted;
            }
            finally
            {
                if (_dropCheckedLines != null)
                {
                    _dropCheckedLines = null;
                }
                if (_properties != null)
                {
                    _properties = null;
                }
            }
        }

        /// <summary>
        /// Depth-first walk backward through the graph: each line's From activity is checked, then
        /// that activity's own incoming lines. A match returns only from the current frame, so
        /// callers keep looping over their remaining lines, but deleted stays true.
        /// </summary>
        private void NotAllowedAfterInternalEventDataChilds(
                    EventedList<Line> lines,
                    string notAllowedAfter,
                    ref bool deleted)
        {
            string[] _notAllowedArray;

            // Skipping a list already seen keeps loops in the line graph from recursing forever.
            if (_dropCheckedLines.Contains(lines))
            {
                return;
            }
            _dropCheckedLines.Add(lines);

            // For example, "A|B" gives {"A","B"}, and a From activity whose event name is "a"
            // matches because the comparison ignores case.
            _notAllowedArray = notAllowedAfter.Split('|');
            try
            {
                foreach (Line _line in lines)
                {
                    for (int i = 0; i <= _notAllowedArray.GetUpperBound(0); i++)
                    {
                        if (string.Compare(_line.From.WizardEventName, _notAllowedArray[i], StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            deleted = true;
                            return;
                        }
                    }

                    NotAllowedAfterInternalEventDataChilds(_line.From.FromLines, notAllowedAfter, ref deleted);
                }
            }
            finally
            {
                if (_notAllowedArray != null)
                {
                    _notAllowedArray = null;
                }
            }

        }

        /// <summary>
        /// Returns a message with {0} replaced by the activity's display name when NotAllowedAfter
        /// names a related upstream event, otherwise an empty string.
        /// </summary>
        public string ValidateIfCreated(Process process, Activity activity)
        {
            string _message = string.Empty;
            Dictionary<string, string> _dictionary = null;
            General _general = new General();
            XDocument _processDocument = null;

            try
            {
                _processDocument = XDocument.Parse(Sourcecode.WebDesigner.Designer.MainApplication.MainApplicationControl.InputData);

                // Finds the Property whose Name child is "ContextType" and reads its sibling
                // Value; Single throws if there is none or more than one.
                string _contextType = _processDocument.Root.Elements("Property").Elements().Single(
                    tmp => tmp.Name == "Name" && tmp.Value == "ContextType").Parent.Element("Value").Value;

                _dictionary = _general.GetRelatedEvents(activity.FromLines, XDocument.Parse(activity.WizardEventXml), activity.Level);
                
                
                string _notAllowedAfter = Sourcecode.WebDesigner.Designer.MainApplication.SelectSingleNode(XDocument.Parse(activity.WizardEventXml).Root, "/Event/EventPageDetails/NotAllowedAfter").Value;
                
                if (_contextType == "list")
                {
                    // Dictionary.Add throws if GetRelatedEvents already returned a
                    // "CurrentListItem" key.
                    _dictionary.Add("CurrentListItem", Resources.ListItem);
                }

                if (_dictionary.ContainsKey(_notAllowedAfter))
                {
                    return Resources.ValidationNotAllowedEditAfterNoCreate.Replace("{0}", activity.DisplayName);
                }

                return string.Empty;
            }
            finally
            {
                if (_dictionary != null)
                {
                    _dictionary = null;
                }
                if (_general != null)
                {
                    _general = null;
                }
                if (_processDocument != null)
                {
                    _processDocument = null;
                }
            }
        }
    }
}
