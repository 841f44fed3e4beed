/*
 * Starts the mouse interactions on the process canvas: moving selected activities, drawing a new
 * connecting line, and dragging either end of an existing line. Each start method puts the mode in
 * _currentMouseAction and the matching working object in _currentMouseLeftButtonActionData: a list
 * of per-activity drag offsets for activity moves, or a ProcessLineDesigner for line work.
 * Line-end dragging turns off the designer undo engine through DisableUndo and keeps a copy of the
 * line layout and finish activity. Activity moves run inside a blocking drag-and-drop loop wrapped
 * in a designer transaction. GetFixedDockPoint snaps a new line's anchor to the nearest side of an
 * activity.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Diagnostics;
using System.Drawing.Design;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using SourceCode.Workflow.Design;

using DocUndoSystem = System.ComponentModel.Design.UndoEngine;
using UndoEngine = System.ComponentModel.Design.UndoEngine;
using SourceCode.Framework.Design;

namespace SourceCode.Workflow.VisualDesigners
{
    public partial class ProcessDesigner : BaseDesigner, IDisposable
    {
        /// <summary>
        /// Selects the activity if needed, records each selected activity's offset from the mouse,
        /// then blocks in DoDragDrop until the drop ends; the result decides whether the moves are
        /// committed or rolled back.
        /// </summary>
        internal void StartDraggingActivity(ProcessActivityDesigner activityToDrag, Point mousePos)
        {

            try
            {
                _currentMouseAction = MouseLeftButtonActions.DraggingActivity;

                //select if not selected
                if (!_selectedActivityDesigners.Contains(activityToDrag))
                {
                    _selectedActivityDesigners.Add(activityToDrag);
                    activityToDrag.Select();
                }

                // The shared action-data field holds a list here but a ProcessLineDesigner in the
                // line modes, so every reader must cast it to match _currentMouseAction.
                _currentMouseLeftButtonActionData = new List<ProcessDragActivityData>();
                foreach (ProcessActivityDesigner selectedActivityDesigner in _selectedActivityDesigners)
                {
                    //calculate the offset at which the mouse was dragged from the activity's point of origin
                    Point mouseOffsetRelativeToActivityDesigner = new Point(Canvas.GetLeft(selectedActivityDesigner) - mousePos.X, Canvas.GetTop(selectedActivityDesigner) - mousePos.Y);
                    ProcessDragActivityData dragActivityData = new ProcessDragActivityData(selectedActivityDesigner, mouseOffsetRelativeToActivityDesigner);

                    // Set on every activity in the group, not only the one under the mouse.
                    dragActivityData.ActivityDesigner.WasJustDraggedAndDropped = true;
                    ((List<ProcessDragActivityData>)_currentMouseLeftButtonActionData).Add(dragActivityData);
                }

                PushCursor(Cursors.ScrollAll);

                // All location changes made during the drag go into one transaction, so they form
                // a single undo step that is committed only on Move and cancelled on any other
                // result.
                using (DesignerTransaction transaction = DesignerHost.CreateTransaction(ProcessDesignerResources.UndoMessage_ActivityLocationChanged))
                {
                    //from http://stackoverflow.com/questions/4650138/c-sharp-drag-and-drop-without-dataobject
                    DataObject dataObj = new DataObject();
                    // The format name is used as both key and value, so the drop target can
                    // recognise its own data object by format.
                    dataObj.SetData(ClipBoardFormats.CF_GetPersistableObjectFormatListFromDesigner, ClipBoardFormats.CF_GetPersistableObjectFormatListFromDesigner);
                    // DoDragDrop does not return until the user drops or cancels.
                    DragDropEffects result = DragDrop.DoDragDrop(this, dataObj, DragDropEffects.Move);
                    if (result == DragDropEffects.Move)
                    {
                        // The mode is cleared and the cursor restored before the activities are
                        // told to stop dragging.
                        _currentMouseAction = MouseLeftButtonActions.NoAction;
                        PopCursor();
                        foreach (ProcessDragActivityData dragData in (List<ProcessDragActivityData>)_currentMouseLeftButtonActionData)
                        {
                            dragData.ActivityDesigner.StopDragging();
                        }

                        transaction.Commit();
                    }
                    else if (result == DragDropEffects.None || result == DragDropEffects.Copy || result == DragDropEffects.Link || result == DragDropEffects.Scroll || result == DragDropEffects.All)
                    {
                        //because we don't allow drag and drop via the standard behavior, we'll just assume that this case refers to an ESC being pressed or something similar...
                        CancelMouseAction(Mouse.GetPosition(this));
                        // Cancelling rolls back the location changes recorded inside the
                        // transaction.
                        transaction.Cancel();
                    }
                }
            }
            catch (Exception ex)
            {
                Utilities.DisplayError(ex);
            }
        }

        /// <summary>
        /// Fades every other activity, then creates a line designer bound to the start activity and
        /// adds it to the canvas so it follows the mouse.
        /// </summary>
        internal void StartCreatingNewLine(ProcessActivityDesigner lineStartActivity)
        {
            try
            {
                // Capturing the mouse keeps move and up events coming to this designer even when
                // the pointer leaves it.
                Mouse.Capture(this);

                foreach (ProcessActivityDesigner activityDesigner in _activityDesigners)
                {
                    //don't fade the activity we're creating the line from
                    if (activityDesigner != lineStartActivity)
                    {
                        activityDesigner.FadeToSemiTransparent();
                    }
                }


                _currentMouseAction = MouseLeftButtonActions.CreatingLine;

                // Both ends are bound to the same mouse point in MainArea coordinates, both facing
                // Down, so the line starts with zero length.
                _currentMouseLeftButtonActionData = new ProcessLineDesigner(this);
                ((ProcessLineDesigner)_currentMouseLeftButtonActionData).BindToFromActivity(lineStartActivity, Mouse.GetPosition(lineStartActivity.MainArea), LineStartDirections.Down, Mouse.GetPosition(lineStartActivity.MainArea), LineStartDirections.Down);
                ((ProcessLineDesigner)_currentMouseLeftButtonActionData).UpdateLine(true);
                ((ProcessLineDesigner)_currentMouseLeftButtonActionData).MouseDownLocation = Mouse.GetPosition(this);
                _linesContainer.Children.Add((ProcessLineDesigner)_currentMouseLeftButtonActionData);
                ((ProcessLineDesigner)_currentMouseLeftButtonActionData).BringToFront();

            }
            catch (Exception ex)
            {
                Utilities.DisplayError(ex);
            }
        }

        /// <summary>
        /// Reuses the existing line designer as the action data instead of creating a new one, and
        /// turns off undo recording for the drag.
        /// </summary>
        internal void StartDraggingLineStart(ProcessLineDesigner processLineDesigner)
        {

            try
            {
                Mouse.Capture(this);
                DisableUndo();
                
                _currentMouseAction = MouseLeftButtonActions.CreatingLine;

                _currentMouseLeftButtonActionData = processLineDesigner;

                //make sure this is always negative so that the line only highlights when it's near an activity
                ((ProcessLineDesigner)_currentMouseLeftButtonActionData).MouseDownLocation = new Point(-999, -999);

            }
            catch (Exception ex)
            {
                Utilities.DisplayError(ex);
            }
        }

        internal System.ComponentModel.Design.IDesignerHost DesignerHost
        {
            get
            {
                // Looks the host up through the view on each access rather than caching it; a
                // missing service comes back as null.
                return (System.ComponentModel.Design.IDesignerHost)((IServiceProvider)base.View).GetService(typeof(System.ComponentModel.Design.IDesignerHost));
            }
        }

        internal SourceCode.Workflow.WizardFramework.Interfaces.IContextBrowserService ObjectBrowserService
        {
            get
            {
                // The as cast returns null when the service is missing or of another type.
                return ((IServiceProvider)base.View).GetService(typeof(SourceCode.Workflow.WizardFramework.Interfaces.IContextBrowserService)) as SourceCode.Workflow.WizardFramework.Interfaces.IContextBrowserService;
            }
        }

        /// <summary>
        /// No-op when no undo engine can be found.
        /// </summary>
        internal void DisableUndo()
        {
            var undo = GetUndoEngine();
            if (undo != null)
            {
                undo.Enabled = false;
            }
        }

        internal void EnableUndo()
        {
            var undo = GetUndoEngine();
            if (undo != null)
            {
                undo.Enabled = true;
            }
        }

        private UndoEngine GetUndoEngine()
        {
            // Stop undo recording while dragging/resizing
            // Proper transaction handling is still required for correct undo
            try
            {
                // Any exception from the lookup is swallowed, so DisableUndo and EnableUndo then
                // do nothing.
                var engine = (UndoEngine)base.View.Process.GetService(typeof(UndoEngine));
                if (engine != null)
                {
                    return engine;
                }
            }
            catch
            {
            }

            return null;
        }

        /// <summary>
        /// Keeps a copy of the layout and the current finish activity, fades every activity except
        /// the line's two ends, and switches into line mode with this line as the action data.
        /// </summary>
        internal void StartDraggingLineEnd(ProcessLineDesigner lineDesigner)
        {
            try
            {
                Mouse.Capture(this);
                DisableUndo();

                // The clone is separate from the live layout, so later edits to the line leave
                // this copy unchanged.
                _backupLineLayoutData = ProcessView.LineLayoutData(lineDesigner.Line).Clone<ProcessViewLineLayoutData>(); //backup the layout data for the scenario where we abort the mouse action
                _originalLineFinishActivity = lineDesigner.Line.FinishActivity;

                foreach (ProcessActivityDesigner activityDesigner in _activityDesigners)
                {
                    // Both the from activity and, when set, the to activity stay opaque.
                    bool fade = true;
                    if (activityDesigner == lineDesigner.FromActivity)
                    {
                        fade = false;
                    }
                    else if (lineDesigner.ToActivity != null && activityDesigner == lineDesigner.ToActivity)
                    {
                        fade = false;
                    }

                    if (fade)
                    {
                        activityDesigner.FadeToSemiTransparent();
                    }
                }


                _currentMouseAction = MouseLeftButtonActions.CreatingLine;

                _currentMouseLeftButtonActionData = lineDesigner;

            }
            catch (Exception ex)
            {
                Utilities.DisplayError(ex);
            }
            finally
            {
                //make sure all activities are restored to their previous state of transparency
                foreach (ProcessActivityDesigner activityDesigner in _activityDesigners)
                {
                    activityDesigner.FadeToNonTransparent();
                }
            }
        }

        /// <summary>
        /// Only used for the mouse down event when creating NEW lines
        /// Figures out which direction the mouse pointer is closest to
        /// and connects the line to the center of that side
        /// </summary>
        private static Point GetFixedDockPoint(Point point, ref Point literalPoint, LineStartDirections direction, ProcessActivityDesigner activity, ProcessActivityDesignerLayoutData layoutData)
        {
            //activity will be null when dragging the start of the line to a free location
            if(activity == null)
            {
                // With no activity there is no side to snap to, so the returned point and the
                // canvas point are both the raw input.
                literalPoint = point;
                return point;
            }

            // Example for Left with MainAreaXOffset 20, MainAreaYOffset 15, Height 100 and point
            // (30,3): X becomes 10 and Y is raised to 20, giving (10,20).
            switch (direction)
            {
                case LineStartDirections.Left:
                    point = new Point(layoutData.MainAreaXOffset - 10, point.Y);
                    if (point.Y < layoutData.MainAreaYOffset + 5)
                    {
                        point.Y = layoutData.MainAreaYOffset + 5;
                    }
                    if (point.Y > activity.Height - 5)
                    {
                        point.Y = activity.Height - 5;
                    }

                    break;
                case LineStartDirections.Right:
                    // Left and Up dock 10 units outside the main area's offset, while Right and
                    // Down dock 9 units beyond the activity's width or height.
                    point = new Point(activity.Width + 9, point.Y);
                    if (point.Y < layoutData.MainAreaYOffset + 5)
                    {
                        point.Y = layoutData.MainAreaYOffset + 5;
                    }
                    if (point.Y > activity.Height - 5)
                    {
                        point.Y = activity.Height - 5;
                    }

                    break;
                case LineStartDirections.Up:
                    point = new Point(point.X, layoutData.MainAreaYOffset - 10);
                    if (point.X < layoutData.MainAreaXOffset + 5)
                    {
                        point.X = layoutData.MainAreaXOffset + 5;
                    }
                    // A width of 120 and X of 113 meets the >= 113 test and becomes 112; X of 112
                    // passes unchanged.
                    if (point.X >= activity.Width - 7)
                    {
                        point.X = activity.Width - 8;
                    }

                    break;
                case LineStartDirections.Down:
                    point = new Point(point.X, activity.Height + 9);

                    if (point.X < layoutData.MainAreaXOffset + 5)
                    {
                        point.X = layoutData.MainAreaXOffset + 5;
                    }
                    if (point.X >= activity.Width - 7)
                    {
                        point.X = activity.Width - 8;
                    }
                    break;
            }

            // Converts the activity-relative point to canvas coordinates; an activity at (200,50)
            // with point (10,20) gives (210,70).
            literalPoint = new Point(Canvas.GetLeft(activity) + point.X, Canvas.GetTop(activity) + point.Y);

            //need to figure out where the circle attaches to the edge of the box so we calculate the point differently here than in the line designer class
            //mousedown on the inner point of the designer is really -5
            //mousemove on the other hand works differently because we also need to take into account where the mouse is on the activity
            return point;
        }

    }
}
