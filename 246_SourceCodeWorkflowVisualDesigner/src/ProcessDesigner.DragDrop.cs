/*
 * Handles drag and drop on the process design surface: moving the selected activities or a single
 * event inside the canvas, and accepting drops of toolbox wizards, artifacts and lists of copied
 * objects. The DragEnter, DragOver, DragLeave and Drop overrides first offer the event to each
 * activity designer and then to each line designer, stopping at the first one that sets Handled.
 * Only after that do they branch on _currentMouseAction and on the data formats offered.
 * _currentMouseLeftButtonActionData holds a List<ProcessDragActivityData> during activity drags
 * and a ProcessDragEventData during event drags. Event visibility recorded at the start of a drag
 * is restored as the mouse moves away and reset on drop, and GetDragDropData packages copied
 * objects together with their layout data.
 */
#region using
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing.Design;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Animation;
using SourceCode.Framework;
using SourceCode.Framework.Design;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.VisualDesigners;
#endregion
namespace SourceCode.Workflow.VisualDesigners
{
    #region public class ProcessDesigner : BaseDesigner, IDisposable
    public partial class ProcessDesigner : BaseDesigner, IDisposable
    {
        #region DragEnter processing

        /// <summary>
        /// Moves every dragged activity to follow the mouse, then shifts the free-floating labels
        /// of the lines that start at a dragged activity by the same snapped offset, so those
        /// labels travel with their activities. Callers must only use this while
        /// _currentMouseAction is DraggingActivity, because the action data is cast to a list of
        /// ProcessDragActivityData.
        /// </summary>
        void HandleActivitesDrag(Point currentMousePoint)
        {
            // Keeps the last point seen so other code can reuse the position of the activity drag.
            _mostRecentActivitiesDragMousePoint = currentMousePoint;

            // Maps each line whose label must move to the offset used to move it; the dictionary
            // key keeps each label from being shifted twice when several dragged activities touch
            // the same line.
            Dictionary<ProcessLineDesigner, Point> lineLabelsToUpdate = new Dictionary<ProcessLineDesigner, Point>();
            foreach (ProcessDragActivityData data in _currentMouseLeftButtonActionData as List<ProcessDragActivityData>)
            {

                // OriginalLocation cancels out of the final sum, so the target is simply the mouse
                // point plus MouseOffset: with original (100,50), mouse (130,70) and offset
                // (-10,-5), the distance is (30,20) and the target is (120,65).
                double dragDistanceX = currentMousePoint.X - data.OriginalLocation.X;
                double dragDistanceY = currentMousePoint.Y - data.OriginalLocation.Y;

                //calculate the new location
                Point newLocation = new Point(data.OriginalLocation.X + dragDistanceX + data.MouseOffset.X,
                                              data.OriginalLocation.Y + dragDistanceY + data.MouseOffset.Y);


                // Despite its name, this is the snapped offset between the target and the
                // activity's current canvas position, taken before MoveActivity changes that
                // position; it is the amount the attached line labels are shifted by.
                Point originalLocation = _grid.GetSnapPosition(new Point(newLocation.X - Canvas.GetLeft(data.ActivityDesigner),
                    newLocation.Y - Canvas.GetTop(data.ActivityDesigner)), _isAltCurrentlyPressed);

                //move this activity
                data.ActivityDesigner.MoveActivity(_grid.GetSnapPosition(newLocation, _isAltCurrentlyPressed));

                // Lines that were already recorded for an earlier dragged activity are skipped, so
                // the first matching activity's offset wins.
                foreach (ProcessLineDesigner line in _lineDesigners)
                {
                    if (lineLabelsToUpdate.ContainsKey(line) == false)
                    {
                        // Guids are compared in their braced "B" string form; only lines starting
                        // at the activity being moved are considered here.
                        if (line.Line.StartActivity.Guid.ToString("B") == data.ActivityDesigner.Activity.Guid.ToString("B"))
                        {
                            // A detached label is recorded when the line has no finish activity,
                            // or when its finish activity is also among the dragged activities.
                            foreach (ProcessDragActivityData otherData in _currentMouseLeftButtonActionData as List<ProcessDragActivityData>)
                            {
                                if (line.IsLabelAttachedToLine == false &&
                                    (line.Line.FinishActivity == null || line.Line.FinishActivity.Guid.ToString("B") == otherData.ActivityDesigner.Activity.Guid.ToString("B")))
                                {
                                    lineLabelsToUpdate.Add(line, originalLocation);
                                    break;
                                }
                            }
                        }
                    }
                }
            }

            // Second pass applies the recorded offsets, adding them to each label's current Canvas
            // position, so the shift accumulates across successive DragOver calls.
            foreach (KeyValuePair<ProcessLineDesigner, Point> lineLabel in lineLabelsToUpdate)
            {
                if (lineLabel.Key.IsLabelAttachedToLine == false)
                {
                    foreach (ProcessDragActivityData data in _currentMouseLeftButtonActionData as List<ProcessDragActivityData>)
                    {
                        // The guid strings of the line's endpoints default to empty, so an
                        // endpoint that is null never matches a dragged activity.
                        string activityGuidB1 = data.ActivityDesigner.Activity.Guid.ToString("B");
                        string activityGuidB2 = "";
                        string activityGuidB3 = "";
                        if (lineLabel.Key.Line.StartActivity != null) activityGuidB2 = lineLabel.Key.Line.StartActivity.Guid.ToString("B");
                        if (lineLabel.Key.Line.FinishActivity != null) activityGuidB3 = lineLabel.Key.Line.StartActivity.Guid.ToString("B");
                        if (activityGuidB1 == activityGuidB2 ||
                            activityGuidB1 == activityGuidB3)
                        {
                            // The label is moved once per line, and the break prevents a second
                            // shift when another dragged activity also matches.
                            Canvas.SetLeft(lineLabel.Key.TextLabel, Canvas.GetLeft(lineLabel.Key.TextLabel) + lineLabel.Value.X);
                            Canvas.SetTop(lineLabel.Key.TextLabel, Canvas.GetTop(lineLabel.Key.TextLabel) + lineLabel.Value.Y);
                            break;
                        }
                    }
                }
            }

        }

        /// <summary>
        /// True only while the left button is dragging activities on this surface.
        /// </summary>
        internal bool IsDraggingActivities
        {
            get
            {
                return _currentMouseAction == MouseLeftButtonActions.DraggingActivity;
            }
        }

        /// <summary>
        /// Builds the data object for dragging copied objects: each serialized stream is passed
        /// through, and for every activity, line or event that can be traced back to an existing
        /// object in the process, a clone of its layout data is appended right after it. The clone
        /// is renamed to the new guid. OldNewGuidsLookup maps old guid strings to new ones, which
        /// must match the lowercase braced form that Guid.ToString("B") produces.
        /// </summary>
        internal DataObject GetDragDropData(ViewCopyObject viewCopyObject)
        {
            ViewCopyObject viewCopyOutputObject = viewCopyObject;
            List<Stream> list = new List<Stream>();

            // The original stream is always added, even when no layout data can be found for it.
            foreach (Stream str in viewCopyOutputObject.CopiedObjects)
            {
                list.Add(str);
                // Each stream is loaded with its own SerializationInfoProvider, which is also used
                // to save any layout data cloned for that object.
                using (var provider = new SerializationInfoProvider())
                {
                    object obj = provider.Load(str);
                    if (obj is K2Object)
                    {
                        if (obj is SourceCode.Workflow.Authoring.Activity)
                        {
                            // Finds the lookup entry whose new guid is the loaded activity's guid,
                            // then uses the old guid to find the source activity in the process,
                            // searching recursively.
                            foreach (KeyValuePair<string, string> kv in viewCopyOutputObject.OldNewGuidsLookup)
                            {
                                string oldGuid = kv.Key;
                                string newGuid = kv.Value;
                                // string.Compare is case-sensitive, so a lookup value with
                                // different casing or without braces never matches.
                                if (string.Compare(newGuid, (obj as K2Object).Guid.ToString("B")) == 0)
                                {
                                    // new Guid throws FormatException if the old key is not a
                                    // valid guid string; the exception is not caught here.
                                    SourceCode.Workflow.Authoring.Activity act =
                                        ((Workflow.Authoring.WorkflowView)View).Process.FindChild(new Guid(oldGuid), true) as Activity;

                                    // Objects copied from outside this process have no source to
                                    // take layout from, so they are passed on without layout data.
                                    if (null == act) //Not found
                                        break;


                                    // The layout is cloned so that renaming it to the new guid
                                    // does not alter the layout of the source activity.
                                    SourceCode.Workflow.Design.ProcessViewActivityLayoutData layout = ProcessView.ActivityLayoutData(act).Clone<ProcessViewActivityLayoutData>();
                                    layout.Name = newGuid;
                                    MemoryStream memoryStream = new MemoryStream();
                                    provider.Save(layout, memoryStream);
                                    list.Add(memoryStream);
                                    break;
                                }
                            }
                        }
                        else if (obj is Line)
                        {
                            // Each LineAdditionalData entry is a comma-separated record: the line
                            // guid first, then the old guids at positions 1 and 2, which are
                            // translated through OldNewGuidsLookup.
                            foreach (string str5 in viewCopyOutputObject.LineAdditionalData)
                            {
                                string[] strArray = str5.Split(new char[] { ',' });
                                if (string.Compare((obj as K2Object).Guid.ToString("B"), strArray[0]) == 0)
                                {
                                    string item = "";
                                    string str7 = "";
                                    if (viewCopyOutputObject.OldNewGuidsLookup.ContainsKey(strArray[1]))
                                    {
                                        item = viewCopyOutputObject.OldNewGuidsLookup[strArray[1]];
                                    }
                                    if (viewCopyOutputObject.OldNewGuidsLookup.ContainsKey(strArray[2]))
                                    {
                                        str7 = viewCopyOutputObject.OldNewGuidsLookup[strArray[2]];
                                    }
                                    // Extra line data is written only when the guid at position 1
                                    // was remapped; an unmapped guid at position 2 is passed on as
                                    // an empty string.
                                    if (!string.IsNullOrEmpty(item))
                                    {
                                        LineAdditionalCopyData item2 = new LineAdditionalCopyData(strArray[0], item, str7);
                                        list.Add(item2.CloneToStream());
                                    }
                                    // Only the first record that matches the line is used.
                                    break;
                                }
                            }
                            // Same lookup as for activities, but it takes the source line's layout
                            // so the pasted line keeps its shape.
                            foreach (KeyValuePair<string, string> kv in viewCopyOutputObject.OldNewGuidsLookup)
                            {
                                string oldGuid = kv.Key;
                                string newGuid = kv.Value;
                                if (string.Compare(newGuid, (obj as K2Object).Guid.ToString("B")) == 0)
                                {
                                    Line line =
                                        ((Workflow.Authoring.WorkflowView)View).Process.FindChild(new Guid(oldGuid), true) as Line;

                                    if (null == line) //Not found
                                        break;

                                    SourceCode.Workflow.Design.ProcessViewLineLayoutData layout = ProcessView.LineLayoutData(line).Clone<ProcessViewLineLayoutData>();
                                    layout.Name = newGuid;
                                    MemoryStream memoryStream = new MemoryStream();
                                    provider.Save(layout, memoryStream);
                                    list.Add(memoryStream);

                                    break;
                                }
                            }
                        }
                        else if (obj is Event)
                        {
                            // Events have no layout of their own here; it is read from the layout
                            // of the event's owning activity.
                            foreach (KeyValuePair<string, string> kv in viewCopyOutputObject.OldNewGuidsLookup)
                            {
                                string oldGuid = kv.Key;
                                string newGuid = kv.Value;
                                if (string.Compare(newGuid, (obj as K2Object).Guid.ToString("B")) == 0)
                                {
                                    Event ev =
                                        ((Workflow.Authoring.WorkflowView)View).Process.FindChild(new Guid(oldGuid), true) as Event;

                                    if (null == ev) //Not found
                                        break;

                                    SourceCode.Workflow.Design.ProcessViewEventLayoutData layout = ProcessView.ActivityLayoutData(ev.Activity).EventLayoutData(ev).Clone<ProcessViewEventLayoutData>();
                                    layout.Name = newGuid;
                                    MemoryStream memoryStream = new MemoryStream();
                                    provider.Save(layout, memoryStream);
                                    list.Add(memoryStream);

                                    break;
                                }
                            }
                        }
                    }
                }
            }
            // The stream list goes under CF_PersistableObjectFormatList, the same format
            // OnDragOver and OnDrop recognise as a copy-paste drop.
            DataObject dataObject = new DataObject();
            dataObject.SetData(ClipBoardFormats.CF_PersistableObjectFormatList, list);
            return dataObject;
        }

        /// <summary>
        /// When an activity drag leaves the surface, each dragged activity is snapped back to where
        /// it started. Its current spot is remembered so that OnDragEnter can put it back there on
        /// re-entry.
        /// </summary>
        protected override void OnDragLeave(DragEventArgs e)
        {
            // Read-only or locked processes refuse the drag outright.
            if (_isReadonly || ((Workflow.Authoring.WorkflowView)View).Process.Locked)
            {
                e.Effects = DragDropEffects.None;
                return;
            }

            base.OnDragLeave(e);

            // The first activity designer that marks the event handled stops the loop and skips
            // the restore below.
            foreach (ProcessActivityDesigner activity in _activityDesigners)
            {
                activity.CheckOnDragLeave(e);
                if (e.Handled)
                    break;
            }

            if (e.Handled == false)
            {
                switch (_currentMouseAction)
                {
                    case MouseLeftButtonActions.DraggingActivity:
                        foreach (ProcessDragActivityData data in _currentMouseLeftButtonActionData as List<ProcessDragActivityData>)
                        {

                           //store the current location of the drag operation (so the user does not
                            //need to move the mouse to activate the drag again

                            data.DragLeaveLocation = new Point(Canvas.GetLeft((UIElement)data.ActivityDesigner),
                                                               Canvas.GetTop((UIElement)data.ActivityDesigner));

                            // OriginalLocation is snapped the same way as live drag positions,
                            // with the Alt state deciding how.
                            data.ActivityDesigner.MoveActivity(_grid.GetSnapPosition(new Point(data.OriginalLocation.X,
                                data.OriginalLocation.Y), _isAltCurrentlyPressed));

                            // Lets the activity designer finish its own drop handling after the
                            // reset.
                            data.ActivityDesigner.CheckOnDrop(e);

                        }
                        break;
                }
            }
        }

        #region Override OnDragEnter(DragEventArgs e)


        /// <summary>
        /// Prepares the surface for a drag that enters it: external drags record or tidy
        /// per-activity event visibility, and internal activity drags restore the positions saved
        /// in OnDragLeave.
        /// </summary>
        protected override void OnDragEnter(DragEventArgs e)
        {
            // Any preview popup is closed before the drag starts, whether or not the drop is then
            // refused.
            ClosePreviewPopup();
            if (_isReadonly || ((Workflow.Authoring.WorkflowView)View).Process.Locked)
            {
                e.Effects = DragDropEffects.None;
                return;
            }

            base.OnDragEnter(e);

            // NoAction means the drag did not start from a left-button action on this surface.
            if (_currentMouseAction == MouseLeftButtonActions.NoAction)
            {
                foreach (ProcessActivityDesigner activity in _activityDesigners)
                {
                    activity.CheckOnDragEnter(e);
                    if (e.Handled)
                        break;
                }

                if (e.Handled == false)
                {
                    // On the first enter of a drag, each activity's current event visibility is
                    // saved; _forDraggingOnlySetEventsVisibility stays set until OnDrop clears it.
                    if (_forDraggingOnlySetEventsVisibility == false)
                    {
                        _forDraggingOnlySetEventsVisibility = true;
                        foreach (ProcessActivityDesigner activity in _activityDesigners)
                        {
                            activity.MainArea.EventsWasVisibleBeforeEventDragStarted = activity.MainArea.IsEventsVisible;
                        }
                    }
                    else
                    {
                        // On later enters, activities not under the mouse drop their insert marker
                        // and collapse their events again if the drag had expanded them.
                        foreach (ProcessActivityDesigner activity in _activityDesigners)
                        {
                            //check if the mouse is not over this particular activity
                            if (activity.MainArea.IsMouseOverOnDrag(e) == false)
                            {
                                activity.MainArea.HideEventInsertLocation();
                                if (activity.MainArea.EventsWasVisibleBeforeEventDragStarted != activity.MainArea.IsEventsVisible)
                                    activity.MainArea.HideEvents();
                            }
                        }
                    }

                }
            }

            // Stamp in milliseconds that OnDragOver uses to hold off auto-scroll just after
            // entering.
            _dragEnterTimeStamp = Environment.TickCount;
            switch (_currentMouseAction)
            {
                // Returns each dragged activity to the position saved by OnDragLeave, so the drag
                // resumes where it was.
                case MouseLeftButtonActions.DraggingActivity:
                    foreach (ProcessDragActivityData data in _currentMouseLeftButtonActionData as List<ProcessDragActivityData>)
                    {
                        data.ActivityDesigner.MoveActivity(_grid.GetSnapPosition(new Point(data.DragLeaveLocation.X,
                            data.DragLeaveLocation.Y), _isAltCurrentlyPressed));

                        data.ActivityDesigner.CheckOnDrop(e);
                    }
                    break;
            }
        }

        #endregion


        #region Override OnDragOver(DragEventArgs e)

        /// <summary>
        /// Decides the allowed effect while something is dragged over the surface, and runs the
        /// live updates for internal activity and event drags. Any exception is shown to the user
        /// rather than thrown.
        /// </summary>
        protected override void OnDragOver(DragEventArgs e)
        {
            try
            {
                if (_isReadonly || ((Workflow.Authoring.WorkflowView)View).Process.Locked)
                {
                    e.Effects = DragDropEffects.None;
                    return;
                }
                // Once more than 10 ms have passed since entering, the parent container checks
                // whether to scroll. Resetting the stamp to 0 makes this check pass on every later
                // DragOver until the next enter.
                if ((Environment.TickCount - _dragEnterTimeStamp) > 10)
                {
                    (this.Parent as KPREditorsContainer).CheckScroll(e);
                    _dragEnterTimeStamp = 0;
                }
                // Activities get the first chance to claim the event, and lines only see it if no
                // activity did.
                foreach (ProcessActivityDesigner activity in _activityDesigners)
                {
                    activity.CheckOnDragOver(e);
                    if (e.Handled)
                        break;
                }

                if (e.Handled == false)
                {
                    foreach (ProcessLineDesigner line in _lineDesigners)
                    {
                        line.CheckOnDragOver(e);
                        if (e.Handled)
                            break;
                    }
                }

                if (e.Handled == false)
                {
                    bool isWizReady = false;
                    bool isCopyPaste = false;
                    bool isArtifactReady = false;

                    // Data formats are inspected only for external drags, and the first recognised
                    // format in the order GetFormats returns wins.
                    if (_currentMouseAction == MouseLeftButtonActions.NoAction)
                    {
                        foreach (string format in e.Data.GetFormats())
                        {
                            if (string.Compare(format, typeof(WizardToolboxItem).FullName) == 0)
                            {
                                isWizReady = true;
                                break;
                            }
                            if (string.Compare(format, ClipBoardFormats.CF_PersistableObjectFormatList) == 0)
                            {
                                isCopyPaste = true;
                                break;
                            }
                            if (string.Compare(format, ClipBoardFormats.CF_ArtifactFormat) == 0)
                            {
                                isArtifactReady = true;
                                break;
                            }
                        }
                    }

                    ToolboxItemWizard toolboxItemWizard = null;

                    // If no known format was offered, the toolbox service may still recognise the
                    // data as a wizard toolbox item.
                    if (!isCopyPaste && !isWizReady && !isArtifactReady)
                    {
                        IToolboxService service =
                            ((Workflow.Authoring.WorkflowView)View).Process.GetService(typeof(IToolboxService)) as
                            IToolboxService;
                        if (service != null)
                        {
                            toolboxItemWizard = service.DeserializeToolboxItem(e.Data) as ToolboxItemWizard;

                            if (null != toolboxItemWizard)
                                isWizReady = true;
                        }
                    }

                    //if the performing wizard drop then perform the test.
                    if (isWizReady)
                    {
                        // A wizard comes either from the deserialized toolbox item or from the
                        // WizardToolboxItem carried in the data.
                        IWizard wizard = null;
                        if (null != toolboxItemWizard)
                        {
                            wizard = toolboxItemWizard.CreateWizardInstance();
                        }
                        else
                            wizard = ((e.Data.GetData(typeof(WizardToolboxItem)) as WizardToolboxItem).WizardInstance);

                        // Copy is allowed only when the wizard says it can configure an instance
                        // in this process.
                        if (((IPropertyWizard)wizard).CanConfigureInstance(base.View.Process))
                        {
                            e.Effects = DragDropEffects.Copy;
                        }
                        else
                            e.Effects = DragDropEffects.None;
                    }
                    else if (isArtifactReady)
                    {
                        if (e.Data.GetDataPresent(ClipBoardFormats.CF_ArtifactFormat))
                        {
                            e.Effects = DragDropEffects.Copy;
                        }
                        else
                            e.Effects = DragDropEffects.None;

                    }
                    else if (isCopyPaste && _currentMouseAction != MouseLeftButtonActions.DraggingActivity && _currentMouseAction != MouseLeftButtonActions.DraggingEvent)
                    {
                        e.Effects = DragDropEffects.Copy;
                    }
                    else
                    {
                        // The fallback covers internal drags and any drag the checks above did not
                        // recognise.
                        switch (_currentMouseAction)
                        {
                            case MouseLeftButtonActions.DraggingActivity:
                                HandleActivitesDrag(e.GetPosition(this));
                                e.Effects = DragDropEffects.Move;
                                break;
                            case MouseLeftButtonActions.DraggingEvent:
                                HandleEventsDrag(e);
                                break;
                            default:
                                // Any other drag is allowed only if the helper's process drag test
                                // passes.
                                if (!MelneLinHelper.PerformDragTestForProcess(e))
                                    e.Effects = DragDropEffects.None;
                                break;
                        }
                    }
                }
                // The event is always marked handled before base is called.
                e.Handled = true;
                base.OnDragOver(e);
            }
            catch (Exception ex)
            {
                Utilities.DisplayError(ex);
            }
        }
        #endregion
        #region void HandleEventsDrag(DragEventArgs e)

        /// <summary>
        /// Records where a dragged event should land; it throws InvalidCastException unless an
        /// event drag is in progress.
        /// </summary>
        internal void UpdateEventDropPoint(Point point)
        {
            ((ProcessDragEventData)_currentMouseLeftButtonActionData).MouseDropLocation = point;
        }

        /// <summary>
        /// Moves the event's drag visual with the mouse and picks the first activity under the
        /// mouse that can take the event. That activity's events are expanded and an insert marker
        /// is shown at the point where the event would go.
        /// </summary>
        internal void HandleEventsDrag(DragEventArgs e)
        {
            Point p = e.GetPosition(this);
            ProcessDragEventData data = (ProcessDragEventData)_currentMouseLeftButtonActionData;
            // Subtracting MouseOffset keeps the grab point of the visual under the cursor.
            Canvas.SetLeft(data.DragObject, p.X - data.MouseOffset.X);
            Canvas.SetTop(data.DragObject, p.Y - data.MouseOffset.Y);
            bool okaytodrop = false;

            foreach (ProcessActivityDesigner activity in _activityDesigners)
            {
                // The hit test uses inclusive Canvas bounds built from Width and Height. Start
                // activities never accept events, and once an activity has accepted, later
                // overlapping activities fall through to the else branch.
                if (p.X >= Canvas.GetLeft(activity) && p.X <= Canvas.GetLeft(activity) + activity.Width &&
                    p.Y >= Canvas.GetTop(activity) && p.Y <= Canvas.GetTop(activity) + activity.Height && okaytodrop == false &&
                    activity.Activity is StartActivity == false)
                {
                    bool exists = false;
                    // An activity that already holds any client event refuses a client event, so
                    // each activity keeps at most one.
                    foreach (ProcessEventDesigner _evs in activity.MainArea.EventsArea.EventDesigners)
                    {
                        if (_evs.Event is ClientEvent && data.EventBeingDragged.Event is ClientEvent)
                        {
                            exists = true;
                            break;
                        }
                    }
                    if (exists == false)
                    {
                        activity.MainArea.ShowEvents(true);
                        // SaveHeight is called after ShowEvents so the stored height includes the
                        // expanded events.
                        activity.SaveHeight();
                        data.DropActivity = activity;



                        // The insert point is computed relative to the events area, not this
                        // surface.
                        data.InsertBelowEvent = activity.MainArea.EventsArea.GetEventInsertLocation(e.GetPosition(activity.MainArea.EventsArea));

                        activity.MainArea.ShowEventInsertLocation(e.GetPosition(activity.MainArea.EventsArea));


                        okaytodrop = true;
                        e.Effects = DragDropEffects.Move;
                        e.Handled = true;
                    }
                    else
                    {
                        // A refused activity leaves okaytodrop false, so a later overlapping
                        // activity can still accept the event.
                        e.Effects = DragDropEffects.None;
                        e.Handled = true;
                    }

                }
                else
                {
                    // Activities not chosen lose their marker and collapse again unless their
                    // events were visible before the drag started.
                    activity.MainArea.HideEventInsertLocation();
                    if (activity.MainArea.EventsWasVisibleBeforeEventDragStarted == false)
                    {
                        activity.MainArea.HideEvents();
                        activity.SaveHeight();
                    }
                }
            }

            // With no accepting activity, the drop is refused.
            if (okaytodrop == false)
            {
                e.Effects = DragDropEffects.None;
                e.Handled = true;
            }
        }
        #endregion

        #endregion


        #region Drop
        /// <summary>
        /// Called when a drop was performed
        /// </summary>
        /// <param name="e"></param>
        protected override void OnDrop(DragEventArgs e)
        {
            // Any exception is shown to the user, and focus is restored in every case after the
            // try.
            try
            {
                // Read-only surfaces ignore the drop; unlike the other handlers, there is no check
                // here for a locked process.
                if (_isReadonly)
                {
                    SetProperFocus();
                    return;
                }
                // External drops clear the current selection before anything is added.
                if (_currentMouseAction == MouseLeftButtonActions.NoAction)
                {
                    this.DeselectAll();
                }
                // Clears the first-enter flag so the next drag records event visibility afresh.
                _forDraggingOnlySetEventsVisibility = false;
                //check if a toolbox item from the design surface was dragged, this needs to be unselected
                IToolboxService toolboxService = ((Workflow.Authoring.WorkflowView)View).Process.GetService(typeof(IToolboxService)) as IToolboxService;
                if (toolboxService != null)
                    toolboxService.SetSelectedToolboxItem(null);


                // Modifier flags are cleared inside this loop, so with no activity designers they
                // keep their values.
                foreach (ProcessActivityDesigner activity in _activityDesigners)
                {
                    activity.SwitchToNonLineMode(false);
                    _isAltCurrentlyPressed = false;
                    _isControlCurrentlyPressed = false;
                    _isShiftCurrentlyPressed = false;
                }

                // Insert markers are hidden only for activities reached before one handles the
                // drop.
                foreach (ProcessActivityDesigner activity in _activityDesigners)
                {
                    activity.CheckOnDrop(e);
                    activity.MainArea.HideEventInsertLocation();
                    if (e.Handled)
                        break;
                }

                if (e.Handled == false)
                {
                    foreach (ProcessLineDesigner line in _lineDesigners)
                    {
                        line.CheckOnDrop(e);
                        if (e.Handled)
                            break;
                    }
                }

                if (e.Handled == false)
                {
                    bool isWizReady = false;
                    bool isCopyPaste = false;
                    bool isArtifactReady = false;
                    bool isFromVersionExplorer = false;

                    // Same format detection as OnDragOver, plus a designer format that takes its
                    // object list from the current selection instead of the dragged data.
                    if (_currentMouseAction == MouseLeftButtonActions.NoAction)
                    {
                        foreach (string format in e.Data.GetFormats())
                        {
                            if (string.Compare(format, typeof(WizardToolboxItem).FullName) == 0)
                            {
                                isWizReady = true;
                                break;
                            }
                            if (string.Compare(format, ClipBoardFormats.CF_PersistableObjectFormatList) == 0)
                            {
                                isCopyPaste = true;
                                break;
                            }
                            if (string.Compare(format, ClipBoardFormats.CF_ArtifactFormat) == 0)
                            {
                                isArtifactReady = true;
                                break;
                            }
                            if (string.Compare(format, ClipBoardFormats.CF_GetPersistableObjectFormatListFromDesigner) == 0)
                            {
                                isCopyPaste = true;
                                isFromVersionExplorer = true;
                                break;
                            }
                        }
                    }

                    ToolboxItemWizard toolboxItemWizard = null;

                    if (!isCopyPaste && !isWizReady && !isArtifactReady)
                    {
                        IToolboxService service =
                            ((Workflow.Authoring.WorkflowView)View).Process.GetService(typeof(IToolboxService)) as
                            IToolboxService;
                        if (service != null)
                        {
                            toolboxItemWizard = service.DeserializeToolboxItem(e.Data) as ToolboxItemWizard;

                            // A toolbox item whose display name is "default line", in any casing,
                            // is not treated as a wizard drop.
                            if (null != toolboxItemWizard && toolboxItemWizard.DisplayName.ToLower() != "default line")
                                isWizReady = true;
                        }
                    }

                    if (isWizReady)
                    {
                        IPropertyWizard wizard = null;
                        if (null != toolboxItemWizard)
                        {
                            wizard = toolboxItemWizard.CreateWizardInstance();
                        }
                        else
                            wizard = ((e.Data.GetData(typeof(WizardToolboxItem)) as WizardToolboxItem).WizardInstance);

                        // Holding Ctrl at the moment of the drop is passed to both the wizard
                        // arguments and RunWizard.
                        bool usedCtrlKeyOnDrop = (e.KeyStates & DragDropKeyStates.ControlKey) == DragDropKeyStates.ControlKey;
                        Point dropPoint = e.GetPosition(this);

                        WizardInitializeArgs args = new WizardInitializeArgs(base.View.Process, usedCtrlKeyOnDrop, 0);
                        RunWizard(wizard, args, base.View.Process, usedCtrlKeyOnDrop, dropPoint, true, false);
                    }
                    else if (isArtifactReady)
                    {
                    }
                    else if (isCopyPaste && _currentMouseAction != MouseLeftButtonActions.DraggingActivity && _currentMouseAction != MouseLeftButtonActions.DraggingEvent)
                    {
                        // For the designer format, the streams come from
                        // Utilities.GetSelectedItemsDataObject rather than from e.Data.
                        if (isFromVersionExplorer)
                        {
                            DropPersistableObjectList((Utilities.GetSelectedItemsDataObject().GetData(ClipBoardFormats.CF_PersistableObjectFormatList) as List<Stream>), e.GetPosition(this), 10);
                        }
                        else
                            DropPersistableObjectList((e.Data.GetData(ClipBoardFormats.CF_PersistableObjectFormatList) as List<Stream>), e.GetPosition(this), 10);
                    }
                    else
                    {
                        switch (_currentMouseAction)
                        {
                            // Applies the final drop position to the dragged activities.
                            case MouseLeftButtonActions.DraggingActivity:
                                HandleActivitesDrag(e.GetPosition(this));
                                e.Effects = DragDropEffects.Move;
                                break;
                            case MouseLeftButtonActions.DraggingEvent:
                                // After the final placement, the dropped event becomes the only
                                // selected object.
                                HandleEventsDrag(e);
                                this.DeselectAll();
                                ProcessDragEventData data = (ProcessDragEventData)_currentMouseLeftButtonActionData;
                                this.SelectObject(data.EventBeingDragged);
                                break;
                            default:
                                // Any other drop goes to the helper, along with the process and
                                // this designer.
                                MelneLinHelper.CheckProcessHelperOnDrop(e, ((Workflow.Authoring.WorkflowView)View).Process, null, this);
                                break;
                        }
                    }
                }

                e.Handled = true;
                base.OnDrop(e);
            }
            catch (Exception ex)
            {
                Utilities.DisplayError(ex);
            }

            // Runs even after an exception, so keyboard focus returns to the designer.
            this.SetProperFocus();
        }
        /// <summary>
        /// Builds a unique name from the object's current name: activities and lines are checked
        /// against the process's collections, and events against the new parent activity's events.
        /// Other types and any exception give null, including an event whose new parent is not an
        /// Activity.
        /// </summary>
        private string GetNewNameForDroppedObject(K2Object k2object, K2Object newParent)
        {
            try
            {
                if (k2object is Activity)
                    return Authoring.Design.NameGenerationService.GenerateUniqueName(((Workflow.Authoring.WorkflowView)View).Process.Activities, k2object.Name);
                else if (k2object is Event)
                    return Authoring.Design.NameGenerationService.GenerateUniqueName((newParent as Activity).Events, k2object.Name);
                else if (k2object is Line)
                    return Authoring.Design.NameGenerationService.GenerateUniqueName(((Workflow.Authoring.WorkflowView)View).Process.Lines, k2object.Name);
            }
            catch
            {
            }

            return null;
        }

        /// <summary>
        /// Maps a generated name back to its original through the lookup, and returns the name
        /// unchanged when it has no entry.
        /// </summary>
        private string GetOriginalName(string newName, Dictionary<string, string> originalNewNameLookup)
        {
            string oriname = newName;
            if (originalNewNameLookup.ContainsKey(newName))
                oriname = originalNewNameLookup[newName];

            return oriname;
        }
        #endregion
    }
    #endregion
}
