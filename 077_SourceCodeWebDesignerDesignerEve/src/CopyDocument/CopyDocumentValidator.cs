/*
 * Rejects a copy-document activity when any activity upstream of it has a wizard event name listed
 * in the pipe-separated NotAllowedAfter value of its EventPageDetails. ItemDeleted walks FromLines
 * recursively and depth first. It records each visited line list in a field that exists only for
 * the duration of that call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Sourcecode.WebDesigner.Designer.MVC;
using SourceCode.WebDesigner.Designer.ObjectModel;

namespace SourceCode.WebDesigner.Designer.Events.CopyDocument
{
    public class CopyDocumentValidator : IEventWizardValidator
    {
        /// <summary>
        /// Line lists already walked during the current ItemDeleted call. It is reset at the start
        /// of each call and cleared at the end.
        /// </summary>
        private List<EventedList<Line>> _dropCheckedLines;

        public CopyDocumentValidator()
        {
        }

        /// <summary>
        /// An empty string means valid; otherwise the message names the activity by its
        /// DisplayName.
        /// </summary>
        public string Validate(Process process, Activity activity)
        {
            String validationMessage = string.Empty;

            if (ItemDeleted(activity.FromLines, XDocument.Parse(activity.WizardEventXml)))
            {
                return Resources.ValidationNotAllowedCopyAfterDelete.Replace("{0}", activity.DisplayName);
                
            }

            return validationMessage;
        }

        /// <summary>
        /// Returns false when EventPageDetails has no NotAllowedAfter element. Single throws if
        /// EventPageDetails is missing or repeated, or if NotAllowedAfter appears more than once,
        /// and there is no catch here.
        /// </summary>
        public bool ItemDeleted(EventedList<Line> lines, XDocument doc)
        {
            try
            {
                _dropCheckedLines = new List<EventedList<Line>>();

                IEnumerable<XElement> elements = doc.Root.Elements().Single(tmp => tmp.Name == "EventPageDetails").Elements();

                bool deleted = false;

                string notAllowedAfter = string.Empty;
                if (elements.Count(tmp => tmp.Name == "NotAllowedAfter") > 0)
                {
                    notAllowedAfter = elements.Single(tmp => tmp.Name == "NotAllowedAfter").Value;
                    NotAllowedAfterInternalEventDataChilds(lines, notAllowedAfter, ref deleted);
                    _dropCheckedLines.Clear();
                    _dropCheckedLines = null;
                }
                
                return deleted;
            }
            finally
            {
                if (_dropCheckedLines != null) _dropCheckedLines = null;
            }
        }

        /// <summary>
        /// For example, with "Delete|Move", a line coming from an activity whose WizardEventName is
        /// "delete" sets deleted, because the comparison ignores case. A match returns from the
        /// current level only; callers keep walking, but deleted stays true.
        /// </summary>
        private void NotAllowedAfterInternalEventDataChilds(EventedList<Line> lines, string notAllowedAfter, ref bool deleted)
        {
            string[] notAllowed = notAllowedAfter.Split('|');

            try
            {
                // A list already in _dropCheckedLines is skipped, so a loop back through the same
                // lines ends.
                if (_dropCheckedLines.Contains(lines))
                    return;

                _dropCheckedLines.Add(lines);

                foreach (Line line in lines)
                {
                    for (int i = 0; i < notAllowed.GetUpperBound(0) + 1; i++)
                    {
                        if (string.Compare(line.From.WizardEventName, notAllowed[i], StringComparison.CurrentCultureIgnoreCase) == 0)
                        {
                            deleted = true;
                            return;
                        }
                    }

                    // Searches further upstream through the source activity's own incoming lines.
                    NotAllowedAfterInternalEventDataChilds(line.From.FromLines, notAllowedAfter, ref deleted);
                }
            }
            finally
            {
                if (notAllowed != null) notAllowed = null;
            }
        }
    }
}
