/*
 * Adds dropped or pasted workflow objects to the open process and finishes left and right mouse
 * gestures on the designer canvas. For a drop, serialized streams are loaded into objects, and
 * then one undo transaction clones activities first, then events and lines, then applies layout
 * records. A lookup from each original Guid to its clone's Guid lets lines and layout records find
 * the new objects. A left button release ends the gesture recorded in `_currentMouseAction` and
 * `_currentMouseLeftButtonActionData`. It writes resize and move results to layout data, finishes
 * a line drag through `StopDraggingLine` or copies a selection rectangle to the clipboard, then
 * resets the action.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Drawing.Design;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using SourceCode.Configuration;
using SourceCode.Framework;
using SourceCode.Framework.Design;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.DesignerFramework;
using SourceCode.Workflow.WizardFramework;
using Color = System.Drawing.Color;
using Clipboard = System.Windows.Clipboard;
using Cursors = System.Windows.Input.Cursors;
using Point = System.Windows.Point;
using Size = System.Windows.Size;
using Line = SourceCode.Workflow.Authoring.Line;
using System.IO;

namespace SourceCode.Workflow.VisualDesigners
{
    public partial class ProcessDesigner : BaseDesigner, IDisposable
    {
        #region Private Methods
        /// <summary>
        /// Each layout record's Name is passed with the original-to-clone lookup through
        /// GetOriginalName, parsed as a Guid and searched for in the whole process tree. While the
        /// pointer is inside the tab control, the first activity found goes to the mouse and later
        /// ones keep their offset from it. Example: first layout at (300,200) and mouse at (100,50)
        /// give diffPoint (200,150), so a second layout at (400,260) lands at (200,110).
        /// </summary>
        private void ApplyLayoutData(List<PersistableContainerObject> customLayoutData, Point mousePos, Dictionary<String, String> originalNewNameLookup, double indentSize)
        {
            // isOriginal records whether the anchor activity has been placed, and diffPoint holds
            // the anchor's stored location minus the mouse position.
            bool isOriginal = false;
            Point diffPoint = new Point(0, 0);

            foreach (PersistableContainerObject pco in customLayoutData)
            {
                if (pco is ProcessViewActivityLayoutData)
                {
                    ProcessViewActivityLayoutData pval = pco as ProcessViewActivityLayoutData;
                    // A Name that GetOriginalName does not turn into a Guid string makes `new
                    // Guid` throw a FormatException, which reaches the caller's catch and cancels
                    // the whole drop.
                    Activity activity = (base.View.Process as PersistableObject).FindChild(new Guid(GetOriginalName(pval.Name, originalNewNameLookup)), true) as Activity;
                    if (activity != null)
                    {
                        // The minimized flag is saved and cleared so location and height are
                        // applied to the expanded activity; the flag is restored below.
                        bool isMinimized = pval.IsMinimized;
                        pval.IsMinimized = false;
                        // Capture is taken on the tab control before its relative pointer position
                        // is read, and it is released after each activity.
                        Mouse.Capture(KPRContainer.RootEditor.TabControl);
                        Point tabControlPoint = Mouse.GetPosition(KPRContainer.RootEditor.TabControl);
                        // The bounds test is strict, so a pointer exactly on the tab control's
                        // edge counts as outside.
                        if(tabControlPoint.X > 0 && tabControlPoint.X < KPRContainer.RootEditor.TabControl.Width &&
                            tabControlPoint.Y > 0 && tabControlPoint.Y < KPRContainer.RootEditor.TabControl.Height)
                        {
                            //for all activities with the source indentifier inside the drag mouse position
                            ProcessView.ApplyLayoutData(activity, pval, new System.Drawing.Point(0, 0));
                            ProcessActivityDesigner pad = GetProcessActivityDesigner(activity);
                            if (!isOriginal)
                            {
                                // Only the first activity reaches this branch; it goes to the
                                // mouse, and diffPoint becomes the shift applied to every later
                                // activity.
                                diffPoint = new Point(pval.Location.X - mousePos.X, pval.Location.Y - mousePos.Y);
                                pad.MoveActivity(mousePos);
                                isOriginal = true;
                            }
                            else
                            {
                                // Later activities move by the same offset as the anchor, so the
                                // dropped group keeps its shape.
                                pad.MoveActivity(new Point(pval.Location.X - diffPoint.X, pval.Location.Y - diffPoint.Y));
                            }
                            // Height is set from the stored UserSize after the move, in both
                            // branches.
                            pad.SetHeight(pval.UserSize.Height);
                        }
                        else
                        {
                            //activities not capured by the mouse movement
                            ProcessView.ApplyLayoutData(activity, pval, new System.Drawing.Point((int)indentSize, (int)indentSize));
                            GetProcessActivityDesigner(activity).SetHeight(pval.UserSize.Height);
                        }
                        // The minimized state saved earlier is applied again only after position
                        // and height have been set at full size.
                        if (isMinimized){
                            GetProcessActivityDesigner(activity).MainArea.MakeMinimized();
                        }
                        Mouse.Capture(null);
                    }
                }
                else if (pco is ProcessViewLineLayoutData)
                {
                    ProcessViewLineLayoutData plval = pco as ProcessViewLineLayoutData;
                    Line line = (base.View.Process as PersistableObject).FindChild(new Guid(GetOriginalName(plval.Name, originalNewNameLookup)), true) as Line;
                    if (line != null)
                    {
                        // A line record is applied only if its translated Guid matches a line
                        // added during the drop or already present.
                        ProcessView.ApplyLayoutData(line, plval);
                    }
                }
                else if (pco is ProcessViewEventLayoutData)
                {
                    ProcessViewEventLayoutData pvel = pco as ProcessViewEventLayoutData;
                    Event @event = (base.View.Process as PersistableObject).FindChild(new Guid(GetOriginalName(pvel.Name, originalNewNameLookup)), true) as Event;
                    if (@event != null)
                    {
                        // Event layout goes through the owning activity's layout data, so the
                        // event must already be attached to an activity when this runs.
                        ProcessView.ActivityLayoutData(@event.Activity).ApplyLayoutData(@event, pvel);
                    }
                }
            }
        }

        /// <summary>
        /// Each stream must be a MemoryStream; its bytes are copied into a new MemoryStream and
        /// loaded through one SerializationInfoProvider. The caller's streams are then disposed and
        /// the list emptied, so the caller must not use them afterwards.
        /// </summary>
        internal void DropPersistableObjectList(List<Stream> data, Point dropPoint, double indentSize)
        {
            using (SerializationInfoProvider sip = new SerializationInfoProvider())
            {
                List<object> data1 = new List<object>();
                foreach (Stream stream in data)
                {
                    using (MemoryStream memoryStream = new MemoryStream((stream as MemoryStream).ToArray()))
                    {
                        object persistableObject = sip.Load(memoryStream);
                        data1.Add(persistableObject);
                    }
                }

                // With no loaded objects, the array overload is not called, so no transaction or
                // cursor change happens.
                if (data1.Count > 0)
                {
                    // Loaded objects go to the array overload, which does all model changes inside
                    // one undo transaction.
                    DropPersistableObjectList(data1.ToArray(), dropPoint, indentSize);
                    data1.Clear();
                }
                foreach (Stream stream in data)
                {
                    stream.Dispose();
                }
                data.Clear();
            }
        }

        /// <summary>
        /// Three passes in a fixed order: activities first, so the lookup holds their clone Guids;
        /// then events and lines, which read that lookup; then layout records. Any exception shows
        /// an error and cancels the transaction, undoing every change made so far.
        /// </summary>
        internal void DropPersistableObjectList(object[] allObjects, Point dropPoint, double indentSize)
        {
            using (System.ComponentModel.Design.DesignerTransaction dt = DesignerHost.CreateTransaction(ProcessDesignerResources.UndoMessage_ObjectListDrop))
            {
                try
                {
                    // Capture and the wait cursor are released and restored in the finally block
                    // even when the drop fails.
                    Mouse.Capture(this);
                    PushCursor(Cursors.Wait);

                    // Keys are original Guids and values are clone Guids, both in "B" (braced)
                    // format. An original Guid that appears twice in allObjects makes Add throw,
                    // which cancels the whole drop.
                    Dictionary<String, String> originalNewNameLookup = new Dictionary<String,String>();

	                foreach (Object pdo in allObjects)
	                {
                        if (pdo is Activity)
                        {
                            // Activities are cloned, not added as they are, and the
                            // original-to-clone Guid pair is recorded before the clone joins the
                            // process.
                            Activity a = (pdo as Activity).Clone<Activity>();
                            originalNewNameLookup.Add((pdo as Activity).Guid.ToString("B"), a.Guid.ToString("B"));

                            bool hasNameClash = false;
                            foreach (Activity a1 in View.Process.Activities)
                            {
                                // Name clashes are found case-insensitively with ToLower, so
                                // "Approve" clashes with "approve"; only then is a new name taken
                                // from GetNewNameForDroppedObject.
                                if (a1.Name.ToLower() == a.Name.ToLower())
                                {
                                    hasNameClash = true;
                                    break;
                                }
                            }
                            if (hasNameClash)
                            {
                                a.Name = GetNewNameForDroppedObject(a, null);
                            }
                            View.Process.Activities.Add(a);
                        }
                    }

                    foreach (Object pdo2 in allObjects)
                    {
                        if (pdo2 is Event)
                        {
                            // Events are dropped only onto an activity that is the primary
                            // selection; otherwise they are skipped and get no lookup entry.
                            if (((IPersistableView)View).Selection.PrimarySelection is Activity)
                            {
                                // An activity keeps at most one ClientEvent. If two ClientEvents
                                // are dropped together, the first is added and the second finds it
                                // and is skipped.
                                if (pdo2 is ClientEvent)
                                {
                                    bool existsClientEvent = false;
                                    foreach (Event e in ((Activity)((IPersistableView)View).Selection.PrimarySelection).Events)
                                    {
                                        if (e is ClientEvent)
                                        {
                                            existsClientEvent = true;
                                            break;
                                        }
                                    }
                                    if (existsClientEvent)
                                        continue;
                                }

                                Event newEvent = (pdo2 as Event).Clone<Event>();

                                // Clash checks for events look only at the events of the target
                                // activity, and the target activity is passed to
                                // GetNewNameForDroppedObject.
                                bool hasNameClash = false;
                                foreach (Event e in (((IPersistableView)View).Selection.PrimarySelection as Activity).Events)
                                {
                                    if (e.Name.ToLower() == newEvent.Name.ToLower())
                                    {
                                        hasNameClash = true;
                                        break;
                                    }
                                }
                                if (hasNameClash)
                                {
                                    newEvent.Name = GetNewNameForDroppedObject(newEvent, ((IPersistableView)View).Selection.PrimarySelection as Activity);
                                }
                                // The lookup entry is added only for events that are actually
                                // added, so a skipped event's layout record has no clone to map
                                // to.
                                originalNewNameLookup.Add((pdo2 as Event).Guid.ToString("B"), newEvent.Guid.ToString("B"));
                                (((IPersistableView)View).Selection.PrimarySelection as Activity).Events.Add(newEvent);

                            }
                        }
                        else if (pdo2 is Line)
                        {
                            // isLinkedToDraggedActivity is set as soon as any
                            // LineAdditionalCopyData is in the drop, even one for another line.
                            // That blocks the selection fallback below for every line in the same
                            // drop.
                            bool isLinkedToDraggedActivity = false;
                            Line newLine = (pdo2 as Line).Clone<Line>();
                            originalNewNameLookup.Add((pdo2 as Line).Guid.ToString("B"), newLine.Guid.ToString("B"));
                            bool hasNameClash = false;
                            foreach (Line l in View.Process.Lines)
                            {
                                if (l.Name.ToLower() == newLine.Name.ToLower())
                                {
                                    hasNameClash = true;
                                    break;
                                }
                            }
                            // Line names are checked case-insensitively against every line in the
                            // process.
                            if (hasNameClash)
                            {
                                newLine.Name = GetNewNameForDroppedObject(newLine, null);
                            }
                            foreach (object pdo in allObjects)
                            {
                                if (pdo is LineAdditionalCopyData)
                                {
                                    isLinkedToDraggedActivity = true;
                                    LineAdditionalCopyData lacd = pdo as LineAdditionalCopyData;


                                    // Copy data is matched to this line by the original line's
                                    // Guid in "B" format, using a culture-sensitive,
                                    // case-sensitive comparison.
                                    if (string.Compare(lacd.LineName, (pdo2 as K2Object).Guid.ToString("B")) == 0)
                                    {
                                        bool bChanged = false;

                                        Activity startAct = null;
                                        Activity finishAct = null;

                                        if (this.View != null && this.View.Process != null && this.View.Process.StartActivity != null)
                                        {
                                            // The process's StartActivity Guid is formatted
                                            // without braces, so Contains can find it inside a
                                            // braced stored name. When it matches, the line starts
                                            // from the existing start activity rather than from a
                                            // clone.
                                            if (lacd.StartActivityName.Contains(this.View.Process.StartActivity.Guid.ToString()))
                                            {
                                                startAct = (this.View.Process as PersistableObject).FindChild(this.View.Process.StartActivity.Guid, true) as Activity;
                                                bChanged = true;
                                            }
                                        }

                                        if (!bChanged)
                                        {
                                            // Otherwise both ends are resolved through the lookup
                                            // to cloned activities; an end whose activity was not
                                            // in the drop stays null.
                                            if(originalNewNameLookup.ContainsKey(lacd.StartActivityName))
                                                startAct = (View.Process as PersistableObject).FindChild(new Guid(originalNewNameLookup[lacd.StartActivityName]), true) as Activity;
                                            else
                                                startAct = null;
                                        }

                                        if (originalNewNameLookup.ContainsKey(lacd.FinishActivityName))
                                            finishAct = (View.Process as PersistableObject).FindChild(new Guid(originalNewNameLookup[lacd.FinishActivityName]), true) as Activity;
                                        else
                                            finishAct = null;

                                        // Ends are set only when a start was found; the finish may
                                        // still be null, which leaves the line without an end
                                        // activity.
                                        if (startAct != null)
                                        {
                                            newLine.StartActivity = startAct;
                                            newLine.FinishActivity = finishAct;
                                        }
                                        // Only the first matching copy data record is used for
                                        // each line.
                                        break;
                                    }
                                }
                            }
                            // Fallback used only when the drop holds no copy data: a line still
                            // without a start begins at the selected activity.
                            if (!isLinkedToDraggedActivity && newLine.StartActivity == null && ((IPersistableView)View).Selection.PrimarySelection is Activity)
                            {
                                newLine.StartActivity = ((IPersistableView)View).Selection.PrimarySelection as Activity;
                            }
                            // Lines that end up with no start activity are not added to the
                            // process and their labels are not copied.
                            if (newLine.StartActivity != null)
                            {
                                View.Process.Lines.Add(newLine);
                                // Failures while copying the label are swallowed, so the line
                                // stays added even if its label cannot be set.
                                try
                                {
                                    foreach (object pdo4 in allObjects)
                                    {
                                        if (pdo4 is ProcessViewLineLayoutData)
                                        {
                                            ProcessViewLineLayoutData lineLayoutData = pdo4 as ProcessViewLineLayoutData;
                                            // The label is copied from the layout record whose
                                            // Name is the original line's Guid, and only when that
                                            // label is not empty.
                                            if (lineLayoutData.Name == (pdo2 as Line).Guid.ToString("B") && !string.IsNullOrEmpty(lineLayoutData.Label))
                                            {
                                                View.LineLayoutData(newLine).Label = lineLayoutData.Label;
                                            }
                                        }
                                    }
                                }
                                catch
                                {
                                }
                            }

                        }
                    }

                    // Only activity, line and event layout records are collected; any other object
                    // in the drop is ignored here.
                    List<PersistableContainerObject> customLayoutData = new List<PersistableContainerObject>();
                    foreach (Object pdo3 in allObjects)
                    {
                        if (pdo3 is ProcessViewActivityLayoutData)
                            customLayoutData.Add(pdo3 as ProcessViewActivityLayoutData);
                        else if (pdo3 is ProcessViewLineLayoutData)
                            customLayoutData.Add(pdo3 as ProcessViewLineLayoutData);
                        else if (pdo3 is ProcessViewEventLayoutData)
                            customLayoutData.Add(pdo3 as ProcessViewEventLayoutData);
                    }
                    // The anchor position is read from the pointer relative to this designer at
                    // this moment.
                    Point pos = Mouse.GetPosition(this);
                    ApplyLayoutData(customLayoutData, pos, originalNewNameLookup, indentSize);
                    // Commit runs only after layout is applied, so an undo reverts the additions
                    // and their layout as one step.
                    dt.Commit();
                }
                catch (Exception ex)
                {
                    Utilities.DisplayError(ex);
                    dt.Cancel();
                }
                finally
                {
                    Mouse.Capture(null);
                    PopCursor();
                }
            }
        }

        /// <summary>
        /// Capture is released first, then a read-only designer returns at once. Otherwise the
        /// toolbox wizard check runs, then the release is offered to notes, activities with their
        /// events, and lines. Then the gesture in `_currentMouseAction` is finished and the action
        /// reset. Errors are shown rather than thrown.
        /// </summary>
        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            try
            {
                Mouse.Capture(null);

                if (_isReadonly)
                    return;

                // A toolbox tool that was clicked rather than dragged opens its wizard at the
                // click point. Line creation is excluded because it opens its own wizard in
                // StopDraggingLine.
                if (this._isInSelectedToolboxWizardState && this._currentMouseAction != MouseLeftButtonActions.CreatingLine)
                {
                    // The tolerance is under 5 pixels on each axis. Example: down at (100,100) and
                    // up at (103,98) opens the wizard, while up at (106,100) does not.
                    Point point = e.GetPosition(this);
                    // Make sure mouse hasn't moved since user clicked tool in toolbox, else if user drags activity from toolbox, they'll ALWAYS get the wizard
                    if (Math.Abs(point.X - this._selectedToolboxWizardMouseDownLocation.X) < 5 &&
                        Math.Abs(point.Y - this._selectedToolboxWizardMouseDownLocation.Y) < 5)
                    {
                        // Activation of the start activiy is counted as a double click, hence supress wizard
                        foreach (ProcessActivityDesigner pad in _activityDesigners)
                        {
                            // A release inside the start activity's canvas rectangle returns
                            // without a wizard, and the rest of the release handling is skipped.
                            if (pad.Activity is StartActivity)
                            {
                                double top = System.Windows.Controls.Canvas.GetTop(pad);
                                double left = System.Windows.Controls.Canvas.GetLeft(pad);
                                double width = pad.ActualWidth;
                                double height = pad.ActualHeight;
                                Rect rect = new Rect(left, top, width, height);
                                if (rect.Contains(point.X, point.Y)) return;
                            }
                        }
                        RunToolWizard(this._selectedToolboxTool.CreateWizardInstance(), this._selectedToolboxWizardMouseDownLocation, true);
                        // The toolbox selection is cleared after the wizard so the next canvas
                        // click does not start the same tool again.
                        IToolboxService toolboxService = this.View.Process.GetService(typeof(IToolboxService)) as IToolboxService;
                        if (toolboxService != null)
                        {
                            toolboxService.SetSelectedToolboxItem(null);
                        }
                        e.Handled = true;
                    }
                }

                // The polyline drawn while tracing a shape is removed on release.
                if (_currentMouseAction == MouseLeftButtonActions.DrawingShape)
                {
                    this.Children.Remove(_shapePolyLine);
                }

                // Notes are tried first and only visible ones; the first note that marks the event
                // handled stops the loop.
                if (!e.Handled)
                {
                    foreach (TextLabel final in _notes)
                    {
                        if ((final.Tag as ProcessViewNoteLayoutData).Visible)
                        {
                            final.CheckMouseLeftButtonUp(e);
                            if (e.Handled)
                                break;
                        }
                    }
                }

                if (!e.Handled)
                {
                    // Every activity, each of its events and every line receives the release;
                    // these loops do not stop when one of them handles it.
                    foreach (ProcessActivityDesigner activity in _activityDesigners)
                    {
                        activity.CheckMouseLeftButtonUp(e);
                        foreach (ProcessEventDesigner @event in activity.MainArea.EventsArea.EventDesigners)
                        {
                            @event.CheckMouseLeftButtonUp(e);
                        }
                    }
                    foreach (ProcessLineDesigner line in _lineDesigners)
                    {
                        line.CheckMouseLeftButtonUp(e);
                    }
                }

                // An action in progress is finished even if a child marked the event handled, so a
                // drag or resize is never left open.
                if (!e.Handled || _currentMouseAction != MouseLeftButtonActions.NoAction)
                {
                    switch (_currentMouseAction)
                    {
                        // The designer's final width and height become the activity's UserSize in
                        // an undoable transaction. A failure cancels it and rethrows to the outer
                        // catch, which displays the error.
                        case MouseLeftButtonActions.ResizingActivity:
                            ProcessResizeActivityData resizeData = (ProcessResizeActivityData)_currentMouseLeftButtonActionData;
                            using (DesignerTransaction dt = DesignerHost.CreateTransaction(ProcessDesignerResources.UndoMessage_ActivitySizeChanged))
                            {
                                try
                                {
                                    ProcessView.ActivityLayoutData(resizeData.ActivityDesigner.Activity).UserSize = Utilities.ConvertToSystemDrawingSize(new Size(resizeData.ActivityDesigner.Width, resizeData.ActivityDesigner.Height));
                                    dt.Commit();
                                }
                                catch
                                {
                                    dt.Cancel();
                                    throw;
                                }
                            }
                            // The cursor is popped only for a resize, and only after the
                            // transaction has committed.
                            PopCursor();
                            break;
                        // The canvas Left and Top of every dragged designer are written back as
                        // layout locations in one transaction, so one undo reverts the whole group
                        // move. Without an IDesignerHost service, nothing is persisted.
                        case MouseLeftButtonActions.DraggingActivity:
                            IDesignerHost host = (IDesignerHost)base.View.Process.GetService(typeof(IDesignerHost));
                            if ((host != null))
                            {
                                using (DesignerTransaction dt = host.CreateTransaction(ProcessDesignerResources.UndoMessage_ActivityLocationChanged))
                                {
                                    try
                                    {
                                        foreach (ProcessDragActivityData dragData in (_currentMouseLeftButtonActionData as List<ProcessDragActivityData>))
                                        {
                                            ProcessView.ActivityLayoutData(dragData.ActivityDesigner.Activity).Location =
                                                Utilities.ConvertToSystemDrawingPoint(new Point(System.Windows.Controls.Canvas.GetLeft(dragData.ActivityDesigner), System.Windows.Controls.Canvas.GetTop(dragData.ActivityDesigner)));
                                        }
                                        dt.Commit();
                                    }
                                    catch
                                    {
                                        dt.Cancel();
                                        throw;
                                    }
                                }
                            }
                            break;
                        // Line creation and reconnection are finished by StopDraggingLine at the
                        // release point.
                        case MouseLeftButtonActions.CreatingLine:
                            Point mousePos = e.GetPosition(this);
                            StopDraggingLine(mousePos);
                            break;
                        // The rubber-band rectangle is removed, and with Ctrl held or in
                        // grab-screen mode its area is copied to the clipboard as an image.
                        case MouseLeftButtonActions.Selecting:
                            this.Children.Remove(_selectionRectangle);

                            if (IsControlCurrentlyPressed || _isInGrabScreenMode)
                            {
                                GrabScreenshot(new Rect(
                                    System.Windows.Controls.Canvas.GetLeft(_selectionRectangle),
                                    System.Windows.Controls.Canvas.GetTop(_selectionRectangle),
                                    _selectionRectangle.Width,
                                    _selectionRectangle.Height));
                            }

                            Mouse.Capture(null);
                            break;
                        default:
                            break;
                    }
                    // The action is reset before base.OnMouseUp, so handlers called from there see
                    // no action in progress.
                    _currentMouseAction = MouseLeftButtonActions.NoAction;
                    base.OnMouseUp(e);
                }
                // An unhandled release that leaves nothing selected selects the process itself,
                // adding it to the selection.
                if (!e.Handled && ProcessView.Selection.SelectionCount == 0)
                {
                    ProcessView.Selection.SetSelectedComponents(new object[] { ProcessView.Process }, SelectionTypes.Click | SelectionTypes.Add);
                }
                base.OnMouseLeftButtonUp(e);
                // The event is marked handled after the base handler, so WPF routing stops at this
                // designer.
                e.Handled = true;
            }
            catch (Exception ex)
            {
                Utilities.DisplayError(ex);
            }
            // The action is reset here as well, so an exception in the handlers above does not
            // leave a gesture open.
            _currentMouseAction = MouseLeftButtonActions.NoAction;
        }

        /// <summary>
        /// `_isStopDraggingLine` blocks re-entry while a wizard or binding runs and is cleared at
        /// the end or in the catch. A release within 10 pixels of the line's mouse-down point
        /// cancels the action. Otherwise both ends are rebound, layout is persisted and a line
        /// wizard may run, all in one undoable transaction.
        /// </summary>
        private void StopDraggingLine(Point mousePoint)
        {
            if (_isStopDraggingLine)
                return;
            _isStopDraggingLine = true;
            EnableUndo();
            bool cancelCommitTransaction = false;
            using (DesignerTransaction dt = DesignerHost.CreateTransaction(ProcessDesignerResources.UndoMessage_MoveLine))
            {
                try
                {
                    bool isDetached = _isControlCurrentlyPressed;

                    ProcessLineDesigner lineDesigner = (ProcessLineDesigner)_currentMouseLeftButtonActionData;
                    bool hadPossiblyCopyLine = lineDesigner.PossiblyCopyLine;
                    // Example: down at (200,150) and up at (208,141) differ by at most 10 on each
                    // axis, so the drag counts as a click and is cancelled.
                    if (Math.Abs(Mouse.GetPosition(this).X - lineDesigner.MouseDownLocation.X) <= 10 &&
                        Math.Abs(Mouse.GetPosition(this).Y - lineDesigner.MouseDownLocation.Y) <= 10)
                    {
                        CancelMouseAction(mousePoint);
                        dt.Cancel();
                    }
                    else
                    {
                        // The wizard is needed for an unconnected end, for a new line without a
                        // model Line, or when the drag moved the finish to another activity.
                        bool showWizard = lineDesigner.ToActivity == null ||
                                            lineDesigner.Line == null ||
                                            lineDesigner.Line != null && lineDesigner.Line.FinishActivity != lineDesigner.ToActivity.Activity;

                        // Every activity is made opaque again.
                        foreach (ProcessActivityDesigner activityDesigner in _activityDesigners)
                        {
                            activityDesigner.FadeToNonTransparent();
                        }

                        // The designer is added to `_lineDesigners` only if it is not already
                        // there, so a reconnected line is not listed twice.
                        if (!_lineDesigners.Contains(lineDesigner))
                        {
                            _lineDesigners.Add(lineDesigner);
                        }

                        // With no source activity, cancelCommitTransaction is set and the finally
                        // block cancels the transaction even after Commit.
                        if (lineDesigner.FromActivity != null)
                        {
                            lineDesigner.BindToFromActivity(lineDesigner.FromActivity,
                                lineDesigner.LineStartPointOffsetMaximized,
                                lineDesigner.LineStartDirectionMaximized,
                                lineDesigner.LineStartPointOffsetMinimized,
                                lineDesigner.LineStartDirectionMinimized);
                            if (lineDesigner.Line != null)
                                lineDesigner.Line.StartActivity = lineDesigner.FromActivity.Activity;
                        }
                        else
                        {
                            cancelCommitTransaction = true;
                        }

                        if (lineDesigner.ToActivity != null)
                        {
                            lineDesigner.BindToToActivity(lineDesigner.ToActivity,
                                lineDesigner.LineEndPointOffsetMaximized,
                                lineDesigner.LineEndDirectionMaximized,
                                lineDesigner.LineEndPointOffsetMinimized,
                                lineDesigner.LineEndDirectionMinimized);
                            if (lineDesigner.Line != null)
                                lineDesigner.Line.FinishActivity = lineDesigner.ToActivity.Activity;
                        }
                        else
                        {
                            // A line dropped on empty canvas is drawn without an end, and its
                            // model finish activity is cleared.
                            lineDesigner.SetLineWithNoEndActivity();
                            lineDesigner.UpdateLine(true);
                            if (lineDesigner.Line != null)
                                lineDesigner.Line.FinishActivity = null;
                        }

                        // Layout is persisted before the wizard opens, so the wizard sees the
                        // final geometry.
                        lineDesigner.PersistLayoutData();

                        // A drag that has no model Line yet is a new line: it is kept in
                        // `_newLineAdded` and given initial layout from its maximized directions
                        // and offsets.
                        if (lineDesigner.Line == null)
                        {
                            _newLineAdded = lineDesigner;

                            // The direction is converted by enum member name, so Enum.Parse throws
                            // if ProcessViewLineDirections has no member of the same name.
                            ProcessViewLineDirections startLineDirectionMaximized =
                                (ProcessViewLineDirections)
                                Enum.Parse(typeof(ProcessViewLineDirections), lineDesigner.LineStartDirectionMaximized.ToString());
                            ProcessViewLineDirections endLineDirectionMaximized =
                                ((ProcessViewLineDirections)
                                Enum.Parse(typeof(ProcessViewLineDirections), lineDesigner.LineEndDirectionMaximized.ToString()));
                            Point startPointOffsetMaximized = lineDesigner.LineStartPointOffsetMaximized;
                            Point endPointOffsetMaximized = lineDesigner.LineEndPointOffsetMaximized;
                            lineDesigner.SetInitialLineLayoutData(lineDesigner.LineStartDirectionMaximized,
                                                                  startPointOffsetMaximized,
                                                                  lineDesigner.LineEndDirectionMaximized,
                                                                  endPointOffsetMaximized);
                        }
                        // A new line uses the selected toolbox tool's wizard in toolbox wizard
                        // state, or else the default wizard registered for the
                        // "ToolboxCategoryLine" category. An existing line uses its own wizard
                        // definition, if it has one.
                        IPropertyWizard wizard = null;
                        if (lineDesigner.Line == null)
                        {
                            if (_isInSelectedToolboxWizardState && this._selectedToolboxTool != null)
                            {
                                wizard = this._selectedToolboxTool.CreateWizardInstance();
                            }
                            else
                            {
                                wizard = ConfigurationManager.CreateInstance(
                                    ConfigurationManager.ToolboxCategories["ToolboxCategoryLine"].GetDefaultRegisteredWizard());
                            }
                        }
                        else if (lineDesigner.Line.WizardDefinition != null)
                        {
                            wizard = lineDesigner.Line.WizardDefinition.CreateInstance();
                        }

                        if (wizard != null && showWizard)
                        {
                            // The wizard receives the source activity and, if the line has one,
                            // the target activity.
                            LineWizardInitializeArgs args = new LineWizardInitializeArgs(base.View.Process,
                                                                                         false,
                                                                                         lineDesigner.FromActivity.Activity,
                                                                                         lineDesigner.ToActivity != null ? lineDesigner.ToActivity.Activity : null);
                            RunWizard(wizard, args, (base.View.Process), false, mousePoint, true, false);
                        }

                        dt.Commit();
                    }
                }
                catch
                {
                    // On failure the transaction is cancelled, and an existing line is rebound to
                    // its original finish activity with zero offsets and Down directions. Its
                    // backed-up layout is restored, the re-entry flag is cleared and the exception
                    // is rethrown to OnMouseLeftButtonUp.
                    dt.Cancel();
                    ProcessLineDesigner ld = (ProcessLineDesigner)_currentMouseLeftButtonActionData;
                    if (ld != null && ld.Line != null)
                    {
                        if (this._originalLineFinishActivity != null)
                        {
                            ld.BindToToActivity(GetProcessActivityDesigner(this._originalLineFinishActivity), new Point(), LineStartDirections.Down,
                                new Point(), LineStartDirections.Down);
                        }
                        if (_backupLineLayoutData != null)
                        {
                            this.ProcessView.ApplyLayoutData(ld.Line, this._backupLineLayoutData);
                        }
                    }
                    this._isStopDraggingLine = false;
                    throw;
                }
                finally
                {
                    if (cancelCommitTransaction)
                        dt.Cancel();
                }

                // The backup layout is discarded only after a successful or click-cancelled
                // release.
                this._backupLineLayoutData = null;
                this._isStopDraggingLine = false;
            }
        }


        /// <summary>
        /// A rectangle with zero or negative width or height copies nothing. Coordinates are
        /// truncated to int, so (10.8, 5.2, 99.9, 40.5) copies (10, 5, 99, 40). A failure is shown
        /// as a warning rather than thrown.
        /// </summary>
        private void GrabScreenshot(Rect areaToGrab)
        {
            if (areaToGrab.Width > 0 && areaToGrab.Height > 0)
            {
                try
                {
                    Int32Rect sourceRect = new Int32Rect((int)areaToGrab.X, (int)areaToGrab.Y, (int)areaToGrab.Width, (int)areaToGrab.Height);

                    // The clipboard is cleared before the image is set.
                    System.Windows.Forms.Clipboard.Clear();
                    Clipboard.SetImage(Utilities.GetWin32BitmapFromUIElement(this, sourceRect));
                }
                catch (Exception ex)
                {
                    K2MessageBox.ShowMessage(
                        KPRContainer.RootEditor.ParentHandle,
                        ProcessDesignerResources.Message_Warning,
                        ProcessDesignerResources.Message_UnableToGrabScreenshot + "\r\n\r\n" + ex.Message,
                        null,
                        ModalWindowIconTypes.Warning,
                        ModalWindowButtonTypes.OK);
                }
            }
        }

        /// <summary>
        /// Menu items are cleared and the preview popup closed even in read-only mode, because the
        /// read-only check comes after them. Shapes, visible notes, activities with their events,
        /// and lines are offered the click in that order. If none handles it, the whole selection
        /// is cleared and the process becomes the selection.
        /// </summary>
        protected override void OnMouseRightButtonDown(MouseButtonEventArgs e)
        {
            try
            {
                KPRContainer.RootEditor.ClearMenuItems();

                ClosePreviewPopup();

                if (_isReadonly)
                    return;

                // CheckDrawingShape runs first with the click position, before notes and designers
                // are tried.
                CheckDrawingShape(e.GetPosition(this));

                if (!e.Handled)
                {
                    foreach (TextLabel label in _notes)
                    {
                        if ((label.Tag as ProcessViewNoteLayoutData).Visible)
                        {
                            // The first visible note that handles the click stops the note loop,
                            // as with the left button.
                            label.CheckMouseRightButtonDown(e);
                            if (e.Handled)
                                break;
                        }
                    }
                }

                if (!e.Handled)
                {
                    foreach (ProcessActivityDesigner activity in _activityDesigners)
                    {
                        activity.CheckMouseRightButtonDown(e);
                        foreach (ProcessEventDesigner @event in activity.MainArea.EventsArea.EventDesigners)
                        {
                            @event.CheckMouseRightButtonDown(e);
                        }
                    }
                    foreach (ProcessLineDesigner line in _lineDesigners)
                    {
                        line.CheckMouseRightButtonDown(e);
                    }
                }
                if (!e.Handled)
                {
                    // Clearing the three selection lists together with the designer selection
                    // keeps them from pointing at designers that are no longer selected.
                    DeselectAll();
                    _selectedActivityDesigners.Clear();
                    _selectedEventDesigners.Clear();
                    _selectedLineDesigners.Clear();
                    SelectObject(null);
                    // Here the process replaces the selection, unlike the left-button path, which
                    // adds it.
                    ProcessView.Selection.SetSelectedComponents(new object[] { ProcessView.Process }, SelectionTypes.Click);
                    e.Handled = true;
                }

                base.OnMouseRightButtonDown(e);
                // The event is marked handled after the base handler so the click does not route
                // further.
                e.Handled = true;
            }
            catch (Exception ex)
            {
                Utilities.DisplayError(ex);
            }
        }
        #endregion
    }
}
