/*
 * Rejects a metadata-update activity when any activity upstream of it has a wizard event named in
 * its NotAllowedAfter setting. Validate parses the activity's WizardEventXml. ItemDeletedOrMoved
 * reads the pipe-separated names and starts a recursive walk back through each incoming line's
 * source activity. The walk keeps its visited set in the shared _dropCheckedLines field, so an
 * instance runs one check at a time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sourcecode.WebDesigner.Designer.MVC;
using SourceCode.WebDesigner.Designer.ObjectModel;
using System.Xml.Linq;

namespace SourceCode.WebDesigner.Designer.Events.UpdateDocumentMetaData
{
    public class UpdateDocumentMetaDataValidator : IEventWizardValidator
    {
        /// <summary>
        /// Line collections already walked in the current check; created when ItemDeletedOrMoved
        /// starts and set to null when it ends.
        /// </summary>
        List<EventedList<Line>> _dropCheckedLines;

        #region IEventWizardValidator Members

        public string Validate(Process process, Activity activity)
        {
            string errors = string.Empty;

            // Parse errors and exceptions from the walk propagate out of Validate instead of
            // becoming a message.
            if (ItemDeletedOrMoved(activity.FromLines, XDocument.Parse(activity.WizardEventXml)))
            {
                // The resource's {0} placeholder is replaced by the activity's display name.
                return Resources.ValidationNotAllowedChangeMetadataAfterDeleteOrMoved.Replace("{0}", activity.DisplayName);
            }

            return errors;
        }

        #endregion

        /// <summary>
        /// Check to see if the events where the activity lies has been moved or delete
        /// </summary>
        /// <param name="doc"></param>
        /// <returns>bool value with the result</returns>
        public bool ItemDeletedOrMoved(EventedList<Line> lines, XDocument doc)
        {
            IEnumerable<XElement> eventDetail = null;
            try
            {
                _dropCheckedLines = new List<EventedList<Line>>();

                // Single throws when Root has no EventPageDetails child or has more than one.
                eventDetail = doc.Root.Elements()
                    .Single(tmp => tmp.Name == "EventPageDetails")
                    .Elements();

                bool deleted = false;

                string notAllowedAfter = "";

                // With no NotAllowedAfter element the walk is skipped and the result stays false;
                // two or more make the Single below throw.
                if (eventDetail.Count(tmp => tmp.Name == "NotAllowedAfter") > 0)
                {
                    notAllowedAfter = eventDetail.Single(tmp => tmp.Name == "NotAllowedAfter").Value.ToString();

                    NotAllowedAfterInternalEventDataChilds(lines, notAllowedAfter, ref deleted);

                    _dropCheckedLines.Clear();
                    _dropCheckedLines = null;
                }

                return deleted;
            }
            finally
            {
                if (_dropCheckedLines != null)
                {
                    _dropCheckedLines = null;
                }
                if (eventDetail != null)
                {
                    eventDetail = null;
                }
            }

        }

        /// <summary>
        /// For each incoming line, compares the source activity's WizardEventName with every listed
        /// name, ignoring case in the current culture, then recurses into that source's own
        /// incoming lines. A collection already in _dropCheckedLines is skipped. A match returns
        /// from this level only; deleted is never reset, so once true the result stays true.
        /// </summary>
        private void NotAllowedAfterInternalEventDataChilds(EventedList<Line> lines, string notAllowedAfter, ref bool deleted)
        {
            if (!_dropCheckedLines.Contains(lines))
            {
                _dropCheckedLines.Add(lines);

                // Example: "EventA|EventB" gives two names; an empty string gives one empty name.
                string[] list = notAllowedAfter.Split('|');

                try
                {
                    foreach (Line line in lines)
                    {
                        for (int i = 0; i < list.GetUpperBound(0) + 1; i++)
                        {
                            if (String.Compare(line.From.WizardEventName, list[i], StringComparison.CurrentCultureIgnoreCase) == 0)
                            {
                                deleted = true;
                                return;
                            }
                        }
                        NotAllowedAfterInternalEventDataChilds(line.From.FromLines, notAllowedAfter, ref deleted);
                    }
                    return;
                }
                finally
                {
                    if (list != null)
                    {
                        list = null;
                    }
                }
            }
        }

    }
}
