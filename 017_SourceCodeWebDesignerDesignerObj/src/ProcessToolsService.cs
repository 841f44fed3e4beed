/*
 * Copy, cut, delete and paste for a process diagram, built on ToolsService. It works on the
 * objects in a shared ISelectionService and on the owning Process. Copy writes the selected
 * activities and their lines as <Process levelModifier=...> XML to the IClipboard. Cut runs copy
 * and then delete, and deletes only when copy succeeded. Paste loads such XML into a temporary
 * Process anchored by a level-0 start activity, then moves its activities and lines into the main
 * process under the selected line, shifting levels and renaming duplicates. Copy also adds lines
 * to the shared selection, so the selection that delete later drains includes them.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows;


namespace SourceCode.WebDesigner.Designer.ObjectModel
{
    /// <summary>
    /// Process class to perform process based functions to tools such as copy, paste, cut.
    /// Class is used to update properties during tool operations.
    /// </summary>
    public class ProcessToolsService : ToolsService
    {
        /// <summary>
        /// The main process: delete removes lines from it, paste adds to it, and it is the set that
        /// pasted names and GUIDs are checked against.
        /// </summary>
        private Process _process;
        /// <summary>
        /// The selection that copy reads and extends, delete empties, and paste searches for a
        /// target line.
        /// </summary>
        private ISelectionService _selectionService;
        /// <summary>
        /// Copy writes to this clipboard; it is also handed to the temporary Process objects built
        /// for paste.
        /// </summary>
        private IClipboard _clipboard;

        /// <summary>
        /// constructor
        /// </summary>
        public ProcessToolsService(Process process, ISelectionService selectionService, IClipboard clipboard)
        {
            _selectionService = selectionService;
            _clipboard = clipboard;
            _process = process;
        }

        /// <summary>
        /// Copy to Clipboard
        /// </summary>
        private bool DoCopy()
        {
            // Returns false, writing nothing, when the selection is empty or clearing the
            // clipboard with an empty string fails. Otherwise it writes the XML and returns true.
            if (_selectionService.Selection.Length > 0)
            {
                if (_clipboard.SetText(string.Empty))
                {
                    StringBuilder xml = new StringBuilder();
                    // Kept as a long that starts at int.MaxValue so the first activity's level
                    // replaces it. If no activity is selected, the attribute carries 2147483647.
                    long minLevel = int.MaxValue;

                    //add lines used by activities
                    foreach (object o in _selectionService.Selection)
                    {
                        // Each selected activity pulls all of its lines into the selection so they
                        // are serialized below. The selection stays extended after the copy.
                        if (o is Activity)
                        {
                            Activity activity = o as Activity;
                            foreach (Line line in activity.Lines)
                                _selectionService.Add(line);
                            // Keeps the smallest level seen; for example, activities at levels 3,
                            // 5 and 4 give 3.
                            if (activity.Level <= minLevel)
                                minLevel = activity.Level;
                        }
                    }

                    // The minimum level goes into the XML so a later load can rebase the copied
                    // activities.
                    xml.Append("<Process levelModifier=\"" + minLevel + "\">");

                    //add activities in
                    xml.Append("<Activities>");
                    // Selection is read again here so the lines added above are included in the
                    // output.
                    foreach (object o in _selectionService.Selection)
                    {
                        // Activities at level 0 or below are left out. Activities at the minimum
                        // level are written with GetXml(true), and all deeper ones with
                        // GetXml(false).
                        if ((o is Activity) && ((o as Activity).Level > 0))
                            if ((o as Activity).Level == minLevel)
                                xml.Append((o as Activity).GetXml(true));
                            else
                                xml.Append((o as Activity).GetXml(false));
                    }

                    xml.Append("</Activities>");

                    //add lines in
                    xml.Append("<Lines>");
                    // Writes both lines that were selected directly and lines that were pulled in
                    // through their activities.
                    foreach (object o in _selectionService.Selection)
                    {
                        if (o is Line)
                            xml.Append((o as Line).GetXml());
                    }
                    xml.Append("</Lines>");
                    xml.Append("</Process>");

                    //set clipboard
                    _clipboard.SetText(xml.ToString());

                    return true;
                }
            }
            return false;
        }

        #region events

        /// <summary>
        /// delegate resolver
        /// </summary>
        public override void OnCopy()
        {
            // The result of DoCopy is ignored, so the Copy event is raised even when nothing was
            // copied.
            DoCopy();
            base.OnCopy();
        }

        /// <summary>
        /// Delete...
        /// </summary>
        private void DoDelete()
        {
            // Always handles the first item of the selection, then removes it at the end of the
            // pass. The loop ends only once every item has been taken out of the selection.
            while (_selectionService.Selection.Length > 0)
            {
                if (_selectionService.Selection[0] is Activity)
                {
                    (_selectionService.Selection[0] as Activity).Delete(true);
                }
                else if (_selectionService.Selection[0] is Line)
                {
                    Line line = _selectionService.Selection[0] as Line;
                    // Only lines with no target activity are detached from the model here. Any
                    // other line is merely removed from the selection.
                    if (line.To == null)
                    {
                        //check if line has an external action line associated with it.
                        bool recheck = true;
                        // Removing from _process.Lines inside the foreach would break the
                        // enumerator. So the scan breaks after each removal and starts over, until
                        // no line has this one as its LinkedLine.
                        while (recheck)
                        {
                            recheck = false;
                            foreach (Line l in _process.Lines)
                            {
                                if (l.LinkedLine == line)
                                {
                                    l.From.Lines.Remove(l);
                                    _process.Lines.Remove(l);
                                    recheck = true;
                                    break;
                                }
                            }
                        }
                        // The open line itself is detached both from its source activity and from
                        // the process.
                        line.From.Lines.Remove(line);
                        _process.Lines.Remove(line);
                    }
                    // Ensures the start activity is never left without an outgoing line: when its
                    // line count drops to 0, a new open line from it is added to the process
                    // lines.
                    if (_process.StartActivity.Lines.Count == 0)
                    {
                        Line newLine = new Line(_process.StartActivity, null);
                        if (!_process.Lines.Contains(newLine))
                            _process.Lines.Add(newLine);
                    }
                }
                _selectionService.Remove(_selectionService.Selection[0]);
            }
        }

        /// <summary>
        /// Delegate resolver
        /// </summary>
        public override void OnDelete()
        {
            // Deletes first and then raises the Delete event, so handlers see the model after the
            // removals.
            DoDelete();
            base.OnDelete();
        }

        /// <summary>
        /// Delegate resolver
        /// </summary>
        public override void OnCut()
        {
            // If copy fails, nothing is deleted and the Cut event is not raised.
            if (DoCopy())
            {
                DoDelete();
                base.OnCut();
            }
        }

        #endregion


        /// <summary>
        /// get process from clipboard
        /// </summary>
        public string GetProcessFromClipboard()
        {
            // Copies the current selection onto the clipboard, then rebuilds it as a standalone
            // process and returns that process's XML. Returns an empty string when nothing could
            // be copied.
            if (DoCopy())
            {
                // The level-0 activity and its open start line form the anchor that the loaded
                // graph attaches to. The rebasing below reads StartActivity.Lines[0].To from it.
                SourceCode.WebDesigner.Designer.ObjectModel.Process process = new Process(_clipboard, string.Empty, string.Empty);

                process.Activities.Add(new Activity(process, 0, null));
                process.StartActivity.DisplayName = "Start Activity";

                Line startLine = new Line(process.StartActivity, null);
                startLine.DisplayName = "Start Activity";
                process.Lines.Add(startLine);

                // load from clipboard here.
                ObjectModel.Process.LoadProcessXml(-1, _clipboard.GetText(), process, true, false, true);


                //correct everything to start at level 0
                long minLevel = process.StartActivity.Lines[0].To != null ? process.StartActivity.Lines[0].To.Level - 1 : 0;
                // Rebases so the activity after the start line ends at level 1. For example,
                // To.Level 4 gives minLevel 3, so levels 4 and 5 become 1 and 2. When the start
                // line has no target, minLevel is 0 and nothing moves.
                foreach (Activity act in process.Activities)
                {
                    // we don't touch the start activity here.
                    if (act != process.StartActivity)
                        act.Level -= minLevel;
                }

                // Serializes the rebuilt process with both GetXml flags false.
                return process.GetXml(false, false);
            }
            else
                return string.Empty;
        }


        /// <summary>
        /// process xml to append to exising process
        /// </summary>
        /// <param name="data"></param>
        public override void OnPaste(string data)
        {
            // Any exception stops the paste where it occurs without reaching the caller. The Paste
            // event and the IsBusy reset below run in either case.
            try
            {
                // Marks the service busy while the main process is being changed.
                IsBusy = true;

                // Get the selected stand alone line item. 
                Line selectedLine = null;
                // The paste target is the first Line in the selection. With no line selected,
                // nothing is pasted, but the Paste event is still raised.
                foreach (object o in _selectionService.Selection)
                {
                    if (o is Line)
                    {
                        selectedLine = o as Line;
                        break;
                    }
                }

                if (selectedLine != null)
                {
                    // A temporary process receives the pasted XML, so its activities and lines can
                    // be checked and moved one by one.
                    SourceCode.WebDesigner.Designer.ObjectModel.Process process = new Process(_clipboard, string.Empty, string.Empty);

                    // Unlike GetProcessFromClipboard, the anchor activity here is created with the
                    // main process as its parent.
                    process.Activities.Add(new Activity(_process, 0, null));
                    process.StartActivity.DisplayName = "Start Activity";

                    Line startLine = new Line(process.StartActivity, null);
                    startLine.DisplayName = "Start Activity";
                    process.Lines.Add(startLine);

                    // load from clipboard here.
                    ObjectModel.Process.LoadProcessXml(-1, data, process, true, false, true);

                    // Get the start activity of the paste process structure
                    Activity destActivity = process.StartActivity.Lines[0].To;
                    // Pasting goes ahead only if loading gave the anchor line a target activity.
                    if (destActivity != null)
                    {
                        // Places the pasted root one level below the selected line's source. For
                        // example, From.Level 2 and root level 1 give a modifier of 2, so the root
                        // moves to level 3.
                        long levelModifier = selectedLine.From.Level - destActivity.Level + 1;

                        destActivity.SetNewParent(_process); // destActivity is the "Start activity" to "Something like End Activity" so create the connection to the selected line item.
                        // Sets both sides of the link: the root's only incoming line becomes the
                        // selected line, and that line now points to the root.
                        destActivity.FromLines.Clear();
                        destActivity.FromLines.Add(selectedLine);
                        selectedLine.To = destActivity;

                        // Every pasted activity, the anchor included, gets a GUID, system name and
                        // display name that do not clash with the main process. Only non-anchor
                        // activities are re-parented, shifted and added.
                        foreach (Activity act in process.Activities)
                        {
                            // Assign new Guid to activity if it already exits in the process
                            act.Guid = _process.ActivityGuidExists(act.Guid) == false ? act.Guid : Guid.NewGuid();

                            // The names are checked before the activity is added to
                            // _process.Activities, and each check skips the activity itself.
                            SetActivitySystemName(act);

                            SetActivityDisplayName(act);

                            // no need to touch the start activity here.
                            if (act != process.StartActivity)
                            {
                                act.SetNewParent(_process);

                                // Applies the same shift to every pasted activity, so relative
                                // depths are kept.
                                act.Level += levelModifier;
                                _process.Activities.Add(act);

                            }

                        }


                        // A line whose Name already exists gets a new GUID string in braces. A
                        // clashing display name gets a numeric suffix. Lines leaving the anchor
                        // activity are not carried over.
                        foreach (Line line in process.Lines)
                        {
                            // Generate a new Guid alternative for the line name if it already exists in the main process
                            line.Name = _process.LineNameExists(line.Name) == false ? line.Name : Guid.NewGuid().ToString("B"); 

                            // Compares against every line in the main process, including lines
                            // added earlier in this loop. For example, "Approve" with "Approve1"
                            // already taken becomes "Approve2".
                            foreach (Line existingLine in _process.Lines)
                            {
                                if (line != existingLine)
                                {
                                    if (string.Compare(existingLine.DisplayName, line.DisplayName, StringComparison.CurrentCultureIgnoreCase) == 0)
                                    {
                                        int suffix = 1;
                                        string candidate = line.DisplayName + suffix;
                                        bool restart = true;
                                        // After each suffix bump the scan restarts from the first
                                        // line, because any earlier line may already hold the new
                                        // candidate.
                                        while (restart)
                                        {
                                            restart = false;
                                            foreach (Line other in _process.Lines)
                                            {
                                                if (string.Compare(candidate, other.DisplayName, StringComparison.CurrentCultureIgnoreCase) == 0)
                                                {
                                                    suffix++;
                                                    candidate = line.DisplayName + suffix;
                                                    restart = true;
                                                    break;
                                                }
                                            }
                                        }
                                        line.DisplayName = candidate;
                                        break;
                                    }
                                }
                            }

                            // The anchor's own line stays behind in the temporary process.
                            if (line.From != process.StartActivity)
                            {
                                line.SetNewParent(_process);

                                _process.Lines.Add(line);
                            }
                        }

                    }
                }
            }
            catch
            {
            }
            // Raises the Paste event and then clears the busy flag, whatever happened above.
            base.OnPaste(data);
            IsBusy = false;
        }


        /// <summary>
        /// Re-sets the display name of the specified act because it
        /// already exists in the main process
        /// </summary>
        /// <param name="act"></param>
        private void SetActivityDisplayName(Activity act)
        {
            // Only the first other activity with the same display name matters; the comparison
            // ignores case using the current culture. On a clash, the smallest unused suffix from
            // 1 upward is appended. For example, "Task" alongside "Task" and "TASK1" becomes
            // "Task2".
            foreach (Activity existingAct in _process.Activities)
            {
                if (act != existingAct)
                {
                    if (string.Compare(existingAct.DisplayName, act.DisplayName, StringComparison.CurrentCultureIgnoreCase) == 0)
                    {
                        // An empty display name is left unchanged even when it matches another
                        // empty name.
                        if (string.IsNullOrEmpty(act.DisplayName))
                            break;

                        int suffix = 1;
                        string candidate = act.DisplayName + suffix;
                        bool restart = true;
                        // Each bump restarts the full scan, so the chosen candidate matches no
                        // activity in the main process.
                        while (restart)
                        {
                            restart = false;
                            foreach (Activity other in _process.Activities)
                            {
                                if (string.Compare(candidate, other.DisplayName, StringComparison.CurrentCultureIgnoreCase) == 0)
                                {
                                    suffix++;
                                    candidate = act.DisplayName + suffix;
                                    restart = true;
                                    break;
                                }
                            }
                        }
                        act.DisplayName = candidate;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Re-sets the system name of the specified act because it already
        /// exists in the main process
        /// </summary>
        /// <param name="act"></param>
        private void SetActivitySystemName(Activity act)
        {
            // Applies the same suffix algorithm as SetActivityDisplayName to Name instead of
            // DisplayName; empty names are likewise left alone.
            foreach (Activity existingAct in _process.Activities)
            {
                if (act != existingAct)
                {
                    if (string.Compare(existingAct.Name, act.Name, StringComparison.CurrentCultureIgnoreCase) == 0)
                    {
                        if (string.IsNullOrEmpty(act.Name))
                            break;

                        int suffix = 1;
                        string candidate = act.Name + suffix;
                        bool restart = true;
                        while (restart)
                        {
                            restart = false;
                            foreach (Activity other in _process.Activities)
                            {
                                if (string.Compare(candidate, other.Name, StringComparison.CurrentCultureIgnoreCase) == 0)
                                {
                                    suffix++;
                                    candidate = act.Name + suffix;
                                    restart = true;
                                    break;
                                }
                            }
                        }
                        act.Name = candidate;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// determines if copy should be enabled based on activities being selected
        /// </summary>
        public override bool CanCopy
        {
            get
            {
                // True as soon as any selected object is an Activity; a selection of lines only
                // gives false.
                foreach (object o in _selectionService.Selection)
                {
                    if (o is Activity)
                        return true;
                }
                return false;
            }
        }

        /// <summary>
        /// determines if cut should be enabled based on activities being selected
        /// </summary>
        public override bool CanCut
        {
            // Cut, delete and save all follow CanCopy, so they are enabled exactly when an
            // activity is selected.
            get { return CanCopy; }
        }

        /// <summary>
        /// determines if delete should be enabled based on activities being selected
        /// </summary>
        public override bool CanDelete
        {
            get { return CanCopy; }
        }

        /// <summary>
        /// determines if save should be enabled based on activities being selected
        /// </summary>
        public override bool CanSave
        {
            get { return CanCopy; }
        }

        /// <summary>
        /// determines if clipboard contains text
        /// </summary>
        public override bool CanPaste
        {
            // Enabled only while no activity is selected. It checks the WPF
            // System.Windows.Clipboard, not the injected _clipboard.
            get { return CanCopy == false && Clipboard.ContainsText(); }
        }
    }
}
