/*
 * Reports when a move-document step follows a step that already deleted or moved the item.
 * Validate returns the formatted resource message in that case and an empty string otherwise.
 * ItemDeletedOrMoved reads the pipe-separated event names in EventPageDetails/NotAllowedAfter. It
 * then walks back through incoming lines recursively, and _dropCheckedLines records the line lists
 * already visited.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.Xml.Schema;
using System.Xml.XPath;

using Sourcecode.WebDesigner.Designer.MVC;
using SourceCode.WebDesigner.Designer.ObjectModel;

using System.ServiceModel;

namespace SourceCode.WebDesigner.Designer.Events.MoveDocument
{
	public class MoveDocumentValidator : IEventWizardValidator
	{

		List<EventedList<Line>> _dropCheckedLines;

		public MoveDocumentValidator()
		{
			// no implementation needed
		}

		public string Validate(Process process, Activity activity)
		{

			//check if a previou event removed the sharepointitem or this activity
			string validateMessages = string.Empty;

			if (ItemDeletedOrMoved(activity.FromLines, 
						          XDocument.Parse(activity.WizardEventXml)) == true)
			{
				return Resources.ValidationNotAllowedMoveAfterDeleteOrMoved.
					Replace("{0}", activity.DisplayName);
			}

			return validateMessages;

		}

		public bool ItemDeletedOrMoved(EventedList<Line> lines, XDocument doc)
		{
            IEnumerable<XElement> xElems = null;

			try
			{
				_dropCheckedLines = new List<EventedList<Line>>();
                // Single throws unless there is exactly one EventPageDetails element under the
                // root.
                xElems = doc.Root.Elements().Single(tmp => tmp.Name == "EventPageDetails").Elements();
                bool itemDeleted = false;
				string contentFields = string.Empty;

                // Without a NotAllowedAfter element the result is false, and no lines are walked.
                if (xElems.Count(tmp => tmp.Name == "NotAllowedAfter") > 0)
                {
                    contentFields = xElems.Single(tmp => tmp.Name == "NotAllowedAfter").Value;
					//recursevly go through all the child events and tests for dragged contentfields
					NotAllowedAfterInternalEventDataChilds(lines, 
                                                          contentFields, ref itemDeleted);
					_dropCheckedLines.Clear();
					_dropCheckedLines = null;
				}

				return itemDeleted;
			}
			finally
			{
				if (_dropCheckedLines != null)
				{
					_dropCheckedLines = null;
				}
				if (xElems != null)
                {
                    xElems = null;
                }
			}
		}

		void NotAllowedAfterInternalEventDataChilds(EventedList<Line> lines, 
                                                   string notAllowedAfter, 
                                                   ref bool deleted)
		{
			// Skips line lists already visited, so loops in the process graph end.
			if (_dropCheckedLines.Contains(lines)) { return; }

			_dropCheckedLines.Add(lines);
			
			// For example, "A|B" gives two names. Each is compared, ignoring case, with each
			// predecessor's WizardEventName.
			string[] notAllowedStops = notAllowedAfter.Split('|');

			try
			{
				foreach (Line line in lines)
				{
					for (int i = 0; i < notAllowedStops.GetUpperBound(0) + 1; i++)
					{
						if (string.Compare(line.From.WizardEventName, 
                                           notAllowedStops[i], 
                                           StringComparison.CurrentCultureIgnoreCase) == 0)
						{
							deleted = true;
							// Returns only from this level; callers keep looping, but deleted
							// stays true.
							return;
						}
					}
				
					// Walks depth first into the predecessor's own incoming lines.
					NotAllowedAfterInternalEventDataChilds(line.From.FromLines, 
                                                          notAllowedAfter, ref deleted);
				}
			}
			finally
			{
				if (notAllowedStops != null)
				{
                    notAllowedStops = null;
				}
			}
		}
	}
}
