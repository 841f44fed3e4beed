/*
 * Handles the process designer's left-button gestures: resizing an activity, dragging an event
 * between activities, and rubber-band selection. Each gesture records its kind in
 * _currentMouseAction and its state in _currentMouseLeftButtonActionData, which the mouse handlers
 * read, and pushes a cursor for itself. A dropped event keeps WasJustDraggedAndDropped set until
 * ClearAllDragDropFlags resets it.
 */
using System;
using System.ComponentModel.Design;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SourceCode.Framework.Design;

namespace SourceCode.Workflow.VisualDesigners
{
    public partial class ProcessDesigner : BaseDesigner, IDisposable
    {
        internal MouseLeftButtonActions CurrentMouseAction
        {
            get { return _currentMouseAction; }
        }

        /// <summary>
        /// Starts resizing an activity from one of its edges; the mouse-up stores the new size.
        /// </summary>
        internal void StartResizingActivity(ProcessActivityDesigner activityDesigner, ResizeDirections direction)
        {
            // Capturing the mouse keeps move and button-up events coming to the designer even when
            // the pointer leaves it.
            Mouse.Capture(this);
            _currentMouseAction = MouseLeftButtonActions.ResizingActivity;
            _currentMouseLeftButtonActionData = new ProcessResizeActivityData(activityDesigner, direction, Mouse.GetPosition(this));
            switch (direction)
            {
                case ResizeDirections.NWtoSE:
                    PushCursor(Cursors.SizeNWSE);
                    break;
                case ResizeDirections.BottomToTop:
                case ResizeDirections.TopToBottom:
                    PushCursor(Cursors.SizeNS);
                    break;
                // Every direction not matched above gets the horizontal cursor.
                default:
                    PushCursor(Cursors.SizeWE);
                    break;
            }
        }

        /// <summary>
        /// Drags an event to another place in its activity or onto another activity, as one undo unit.
        /// </summary>
        internal void StartDraggingEvent(ProcessEventDesigner eventDesigner)
        {
            try
            {
                _currentMouseAction = MouseLeftButtonActions.DraggingEvent;
                ProcessDragEventData data = new ProcessDragEventData(eventDesigner);
                _currentMouseLeftButtonActionData = data;
                // The drag object is shown on the canvas during the drag and is removed again
                // after a successful drop.
                this.Children.Add(data.DragObject);
                PushCursor(Cursors.ScrollAll);

                // The event is moved inside one transaction, so a single undo reverses the removal
                // and the insertion together.
                using (DesignerTransaction transaction = DesignerHost.CreateTransaction(ProcessDesignerResources.UndoMessage_ActivityLocationChanged))
                {
                    DataObject dataObj = new DataObject();
                    dataObj.SetData(ClipBoardFormats.CF_GetPersistableObjectFormatListFromDesigner, ClipBoardFormats.CF_GetPersistableObjectFormatListFromDesigner);
                    // DoDragDrop blocks until the drop ends and returns the effect the target
                    // chose, so the code below runs only once the drag is over.
                    DragDropEffects result = DragDrop.DoDragDrop(this, dataObj, DragDropEffects.Move);
                    // A move with no drop activity, or any other effect, falls through to the
                    // cancel branch, which rolls back the transaction.
                    if (result == DragDropEffects.Move && data.DropActivity != null)
                    {
                        this.Children.Remove(data.DragObject);
                        _currentMouseAction = MouseLeftButtonActions.NoAction;
                        PopCursor();
                        data.DropActivity.MainArea.HideEventInsertLocation();

                        Authoring.Event evt = data.EventBeingDragged.Event;
                        Authoring.Activity target = data.DropActivity.Activity;
                        // The event is removed first and the index is found afterwards, which
                        // keeps positions correct within one activity. With events A, B, C and A
                        // dropped below C, removal leaves B, C; IndexOf(C) is 1, so A is inserted
                        // at 2, giving B, C, A.
                        evt.Activity.Events.Remove(evt);
                        // With no event to insert below, the event goes first.
                        int index = data.InsertBelowEvent == null ? 0 : target.Events.IndexOf(data.InsertBelowEvent.Event) + 1;
                        target.Events.Insert(index, evt);
                        eventDesigner.WasJustDraggedAndDropped = true;
                        transaction.Commit();
                    }
                    else
                    {
                        CancelMouseAction(Mouse.GetPosition(this));
                        transaction.Cancel();
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception in the gesture, including one from the move itself, is shown to
                // the user rather than thrown further.
                Utilities.DisplayError(ex);
            }
        }

        /// <summary>
        /// Clears what the designers remember of the drag that has just ended.
        /// </summary>
        internal void ClearAllDragDropFlags()
        {
            // Activities and each of their events are reset, since the flag can be set on either
            // kind of designer.
            foreach (ProcessActivityDesigner activityDesigner in _activityDesigners)
            {
                activityDesigner.WasJustDraggedAndDropped = false;
                foreach (ProcessEventDesigner eventDesigner in activityDesigner.MainArea.EventsArea.EventDesigners)
                    eventDesigner.WasJustDraggedAndDropped = false;
            }
        }

        /// <summary>
        /// A right click while a shape is being drawn cancels the shape.
        /// </summary>
        private void CheckDrawingShape(Point mousePoint)
        {
            if (_currentMouseAction == MouseLeftButtonActions.DrawingShape)
                CancelMouseAction(mousePoint);
        }

        /// <summary>
        /// Stretches the selection rectangle from where the mouse went down to the given point and
        /// selects the activities it holds; with a modifier held, those it touches.
        /// </summary>
        private void HandleSelection(Point mousePoint)
        {
            ProcessSelectionData data = _currentMouseLeftButtonActionData as ProcessSelectionData;
            // Only a selection gesture carries ProcessSelectionData, so other gestures return
            // here.
            if (data == null)
                return;
            // Building a Rect from two points normalizes them, so dragging up and to the left
            // works: from (100, 80) to (40, 20) gives left 40, top 20, width 60 and height 60.
            Rect area = new Rect(data.MouseStart, mousePoint);
            Canvas.SetLeft(_selectionRectangle, area.Left);
            Canvas.SetTop(_selectionRectangle, area.Top);
            _selectionRectangle.Width = area.Width;
            _selectionRectangle.Height = area.Height;

            bool touching = _isControlCurrentlyPressed || _isShiftCurrentlyPressed || _isAltCurrentlyPressed;
            foreach (ProcessActivityDesigner activityDesigner in _activityDesigners)
            {
                Rect bounds = new Rect(Canvas.GetLeft(activityDesigner), Canvas.GetTop(activityDesigner), activityDesigner.Width, activityDesigner.Height);
                bool inside = touching ? area.IntersectsWith(bounds) : area.Contains(bounds);
                // Selection changes only where membership differs. Each move selects activities
                // the rectangle has newly covered and deselects those it has left, and leaves the
                // rest untouched.
                if (inside && !_selectedActivityDesigners.Contains(activityDesigner))
                    SelectObject(activityDesigner);
                else if (!inside && _selectedActivityDesigners.Contains(activityDesigner))
                    DeselectObject(activityDesigner);
            }
        }
    }
}
