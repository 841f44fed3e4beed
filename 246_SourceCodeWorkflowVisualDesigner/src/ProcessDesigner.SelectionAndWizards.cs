/*
 * Reorders activity designers within their parent panel, finds the designer objects that belong to
 * model lines and activities, undoes a mouse action that is still in progress, keeps the
 * designer's selection in step with ProcessView.Selection, and runs property wizards. SelectObject
 * and DeselectObject share three selected-designer lists, _primarySelectedObject and
 * _disableSelectionEvent, and they raise OnSelectionChanged only when a list actually changes.
 * RunWizard starts _wizardAddedObjects as a new list, runs the wizards inside one designer
 * transaction, and calls UpdateNewlyConfiguredObjects to place and select the added objects. It
 * then commits or cancels the transaction and sets _wizardAddedObjects back to null.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SourceCode.Framework;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design;

namespace SourceCode.Workflow.VisualDesigners 
{
    public partial class ProcessDesigner : BaseDesigner, IDisposable
	{
        #region Methods
		#region Internal

		#region Activity Manipulation

		/// <summary>
		/// Bring an activity forward one level on the z-axis
		/// </summary>
		/// <param name="processActivityDesigner">The associated processActivityDesigner object</param>
		internal void BringActivityForward(ProcessActivityDesigner processActivityDesigner)
		{
			// A null Parent passes through the cast and is caught by the check below; a parent
			// that is not a Panel throws. In a Panel, a later child draws over an earlier one, so
			// a higher index means nearer the front.
			Panel panel = (Panel)processActivityDesigner.Parent;
			if (panel != null)
			{
				int currentIndex = panel.Children.IndexOf(processActivityDesigner);
				// The last child is already in front. Example: with 3 children and the designer at
				// index 1, it is removed and put back at index 2, which is now the end of the
				// 2-item list.
				if (currentIndex < panel.Children.Count - 1)
				{
					panel.Children.Remove(processActivityDesigner);
					panel.Children.Insert(currentIndex + 1, processActivityDesigner);
				}
			}
		}

		/// <summary>
		/// Send an activity backwards one level on the z-axis
		/// </summary>
		/// <param name="processActivityDesigner">The associated processActivityDesigner object</param>
		void SendActivityBackwards(ProcessActivityDesigner processActivityDesigner)
		{
			// The designer must already sit inside a Panel; unlike BringActivityForward, this
			// method has no parent check.
			Panel panel = (Panel)processActivityDesigner.Parent;
			int currentIndex = panel.Children.IndexOf(processActivityDesigner);
			// Index 0 is the back. Example: at index 2 the designer is removed and reinserted at
			// 1, which swaps it with the child that was at 1.
			if (currentIndex > 0)
			{
				panel.Children.Remove(processActivityDesigner);
				panel.Children.Insert(currentIndex - 1, processActivityDesigner);
			}
		}

		/// <summary>
		/// Sends an activity all the way to the back
		/// </summary>
		/// <param name="processActivityDesigner">The associated processActivityDesigner object</param>
		void SendActivityToBack(ProcessActivityDesigner processActivityDesigner)
		{
			// The element is removed before it is inserted because a visual that is already in the
			// collection cannot be added a second time. Index 0 is drawn first, so it ends up
			// under every sibling.
			Panel panel = (Panel)processActivityDesigner.Parent;
			panel.Children.Remove(processActivityDesigner);
			panel.Children.Insert(0, processActivityDesigner);
		}

		#endregion

		#region Line Retrieval Methods

		/// <summary>
		/// Returns the ProcessLineDesigner associated with the passed in line object
		/// </summary>
		/// <param name="line">The line object to find an associated ProcessLineDesigner for</param>
		/// <returns>The ProcessLineDesigner associated with the passed in line object</returns>
		internal ProcessLineDesigner GetProcessLineDesigner(Line line)
		{
			// Linear scan that compares the model Line by reference; the first match is returned,
			// and null is returned when no designer holds the line.
			foreach (ProcessLineDesigner lineDesigner in _lineDesigners)
			{
				if(lineDesigner.Line == line)
				{
					return lineDesigner;
				}
			}

			return null;
		}

		/// <summary>
		/// Same linear scan for activities; several callers in this file check the result for null.
		/// </summary>
		protected internal ProcessActivityDesigner GetProcessActivityDesigner(Activity activity)
		{
			foreach (ProcessActivityDesigner activityDesigner in _activityDesigners)
			{
				if (activityDesigner.Activity == activity)
				{
					return activityDesigner;
				}
			}

			return null;
		}
		
		#endregion

		#region CancelMouseAction

		/// <summary>
		/// Cancels the current mouse action and puts everything back to how it was
		/// </summary>
		private void CancelMouseAction(Point mousePoint)
		{
			// Any exception is passed to Utilities.DisplayError instead of going back to the
			// caller.
			try
			{
				//If line mode is active, untoggle it
				if (_isInLineMode == true)
				{
					ToggleLineMode(true);
				}

				switch (_currentMouseAction)
				{
					case MouseLeftButtonActions.DraggingActivity:
						// The action data is the list of drag records saved when the drag began.
						// Each activity goes back to its original location after that location is
						// passed through grid snapping with the current Alt state.
						List<ProcessDragActivityData> processDragActivityDataCollection = _currentMouseLeftButtonActionData as List<ProcessDragActivityData>;
						foreach (ProcessDragActivityData processDragActivityData in processDragActivityDataCollection)
						{
							processDragActivityData.ActivityDesigner.MoveActivity(_grid.GetSnapPosition(new Point(processDragActivityData.OriginalLocation.X, processDragActivityData.OriginalLocation.Y), _isAltCurrentlyPressed));
						}
						_currentMouseAction = MouseLeftButtonActions.NoAction;
						break;

					case MouseLeftButtonActions.DraggingEvent:
						// For an event drag, the only cleanup is to remove the drag visual from
						// this designer's children.
						ProcessDragEventData processDragEventData = (ProcessDragEventData)_currentMouseLeftButtonActionData;
						this.Children.Remove(processDragEventData.DragObject);
						break;

					case MouseLeftButtonActions.CreatingLine:
						//Fade all out (needs to happen here because of trans stuff for visibility issue)
						foreach (ProcessActivityDesigner activityDesigner in _activityDesigners)
						{
							activityDesigner.FadeToNonTransparent();
						}
						// There are three outcomes. A designer with no Line, or whose Line has no
						// Process, is removed entirely. A line with no finish activity is pinned
						// to its loose end and its layout is copied into the view. A line that had
						// a finish activity is rebound to _originalLineFinishActivity and gets its
						// backed-up layout.
						ProcessLineDesigner processLineDesigner = (ProcessLineDesigner)_currentMouseLeftButtonActionData;

						//if we have a null line, then this was never a valid line
						if (processLineDesigner.Line != null && processLineDesigner.Line.Process != null)
						{
							//If the line was never finished, rebind to a null activity
							if (processLineDesigner.Line.FinishActivity == null)
							{
								//Bind to the activity point to make it look like it is there
								processLineDesigner.SetLineWithNoEndActivity();

								//Reset the line without using a transaction because this may have been added during a transaction which would result in an
								//undo/redo mess
								processLineDesigner.UpdateLine(true);

								ProcessViewLineLayoutData processViewLineLayoutData = ProcessView.LineLayoutData(processLineDesigner.Line);
								// Enum.Parse on ToString maps the designer's direction to
								// ProcessViewLineDirections by member name. Both enums must share
								// those names, or ArgumentException is thrown and then reported by
								// the catch.
								processViewLineLayoutData.StartDirectionMaximized = (ProcessViewLineDirections)Enum.Parse(typeof(ProcessViewLineDirections), processLineDesigner.LineStartDirectionMaximized.ToString());
								processViewLineLayoutData.StartDirectionMinimized = (ProcessViewLineDirections)Enum.Parse(typeof(ProcessViewLineDirections), processLineDesigner.LineStartDirectionMinimized.ToString());
								// The designer keeps WPF points, but the view layout data takes
								// System.Drawing points, so each offset goes through
								// Utilities.ConvertToSystemDrawingPoint.
								processViewLineLayoutData.StartOffsetMaximized = Utilities.ConvertToSystemDrawingPoint(processLineDesigner.LineStartPointOffsetMaximized);
								processViewLineLayoutData.StartOffsetMinimized = Utilities.ConvertToSystemDrawingPoint(processLineDesigner.LineStartPointOffsetMinimized);
								processViewLineLayoutData.EndDirectionMaximized = (ProcessViewLineDirections)Enum.Parse(typeof(ProcessViewLineDirections), processLineDesigner.LineEndDirectionMaximized.ToString());
								processViewLineLayoutData.EndDirectionMinimized = (ProcessViewLineDirections)Enum.Parse(typeof(ProcessViewLineDirections), processLineDesigner.LineEndDirectionMinimized.ToString());
								processViewLineLayoutData.EndOffsetMaximized = Utilities.ConvertToSystemDrawingPoint(processLineDesigner.LineEndPointOffsetMaximized);
								processViewLineLayoutData.EndOffsetMinimized = Utilities.ConvertToSystemDrawingPoint(processLineDesigner.LineEndPointOffsetMinimized);
							}
							else
							{
								//Go back to the original last line
								if (processLineDesigner != null && processLineDesigner.Line != null)
								{
									if (_originalLineFinishActivity != null)
									{
										// When a backup exists, ApplyLayoutData runs straight
										// after this with the backed-up layout, so the zero
										// offsets and Down directions used here do not decide the
										// final geometry.
										processLineDesigner.BindToToActivity(GetProcessActivityDesigner(_originalLineFinishActivity), new Point(0, 0), LineStartDirections.Down, new Point(0, 0), LineStartDirections.Down);
									}

									//Reset the layout data
									if (_backupLineLayoutData != null)
									{
										ProcessView.ApplyLayoutData(processLineDesigner.Line, _backupLineLayoutData);
									}
								}
							}
						}
						else
						{
							// The line never became part of a process, so it is unbound and
							// dropped from the lines container rather than restored.
							processLineDesigner.FullyUnbind();
							_linesContainer.Children.Remove(processLineDesigner);
						}

						// The backup is cleared on every cancelled line creation, so a later
						// cancel cannot reapply an old layout.
						_backupLineLayoutData = null;
						break;

					case MouseLeftButtonActions.Selecting:
						// Rubber-band selection ends by removing the rectangle and releasing mouse
						// capture.
						Children.Remove(_selectionRectangle);
						Mouse.Capture(null);
						break;

					case MouseLeftButtonActions.DrawingShape:
						// Cancellation during shape drawing is recorded in
						// _mouseWasCancelledInDrawShapeMode, and the partly drawn polyline is
						// removed.
						_mouseWasCancelledInDrawShapeMode = true;
						_startedShape = false;
						Children.Remove(_shapePolyLine);
						break;
				}

				// The action is reset whatever it was, including actions with no case above.
				// PopCursor runs once on every successful cancel.
				_currentMouseAction = MouseLeftButtonActions.NoAction;
				PopCursor();
			}
			catch (Exception ex)
			{
				Utilities.DisplayError(ex);
			}
		}

		#endregion

		#region Selecting

		internal void DeselectAll()
		{
			try
			{

				// The shared selection service is emptied first by removing everything it
				// currently reports; this step is skipped when there is no selection service.
				if (this.ProcessView.Selection != null)
				{
					this.ProcessView.Selection.SetSelectedComponents(this.ProcessView.Selection.GetSelectedComponents(), System.ComponentModel.Design.SelectionTypes.Remove);
				}

				// The primary is cleared up front; DeselectObject would also clear it, but only
				// for the designer that holds it and only when this view is current.
				_primarySelectedObject = null;

				// Every activity, each of its events, and every line goes through DeselectObject.
				// That call acts only on designers found in the selected lists, so designers that
				// are not selected cost just a Contains check.
				foreach (ProcessActivityDesigner activityDesigner in _activityDesigners)
				{
					DeselectObject(activityDesigner);

					foreach (ProcessEventDesigner eventDesigner in activityDesigner.MainArea.EventsArea.EventDesigners)
					{
						DeselectObject(eventDesigner);
					}
				}

				foreach (ProcessLineDesigner lineDesigner in _lineDesigners)
				{
					DeselectObject(lineDesigner);
				}

				// The lists are cleared even when DeselectObject returned early because this view
				// is not the process's current view, so they always end empty.
				_selectedLineDesigners.Clear();
				_selectedEventDesigners.Clear();
				_selectedActivityDesigners.Clear();
			}
			catch (Exception ex)
			{
				Utilities.DisplayError(ex);
			}
		}

		/// <summary>
		/// Deselects an object
		/// </summary>
		/// <param name="lineOrActivityOrEvent">Can either be a ProcessLineDesigner, ProcessActivityDesigner, or a ProcessEventDesigner</param>
		internal void DeselectObject(object lineOrActivityOrEvent)
		{
			try
			{
				//dont do the select/deselect thing if we arent not active
				if (View.Guid.ToString("B") != ((WorkflowView)View).Process.CurrentView.Guid.ToString("B"))
				{
					return;
				}

				// After the primary is deselected there is no primary until the next SelectObject
				// call picks one.
				if (lineOrActivityOrEvent == _primarySelectedObject)
				{
					_primarySelectedObject = null;
				}

				// The flag stays true while this method pushes changes into ProcessView.Selection.
				// The finally block resets it on every path, including the early return above,
				// which happens before the flag is set.
				_disableSelectionEvent = true;

				if (lineOrActivityOrEvent is ProcessLineDesigner)
				{
                    // Each branch acts only when the designer is in its selected list, so
                    // deselecting something not selected neither touches the selection service nor
                    // raises OnSelectionChanged. The model object (Line, Activity or Event) is
                    // what leaves the service, not the designer.
                    if (_selectedLineDesigners.Contains(lineOrActivityOrEvent as ProcessLineDesigner))
                    {

                        // This deselects the current items, but we need to remove the line, so add the remove flag.
                        this.ProcessView.Selection.SetSelectedComponents(new object[] { (lineOrActivityOrEvent as ProcessLineDesigner).Line }, System.ComponentModel.Design.SelectionTypes.Remove);

                        _selectedLineDesigners.Remove(lineOrActivityOrEvent as ProcessLineDesigner);
                        (lineOrActivityOrEvent as ProcessLineDesigner).Deselect();
                        if (OnSelectionChanged != null)
                        {
                            OnSelectionChanged(this, new EventArgs());
                        }
                    }


				}
				else if (lineOrActivityOrEvent is ProcessActivityDesigner)
				{
                    if (_selectedActivityDesigners.Contains(lineOrActivityOrEvent as ProcessActivityDesigner))
                    {
                        // This deselects the current items, but we need to remove the activity, so add the remove flag.
                        this.ProcessView.Selection.SetSelectedComponents(new object[] { (lineOrActivityOrEvent as ProcessActivityDesigner).Activity }, System.ComponentModel.Design.SelectionTypes.Remove);													
                        _selectedActivityDesigners.Remove(lineOrActivityOrEvent as ProcessActivityDesigner);
                        (lineOrActivityOrEvent as ProcessActivityDesigner).Deselect();
                        if (OnSelectionChanged != null)
                        {
                            OnSelectionChanged(this, new EventArgs());
                        }
                    }

				}
				else if (lineOrActivityOrEvent is ProcessEventDesigner)
				{
                    if (_selectedEventDesigners.Contains(lineOrActivityOrEvent as ProcessEventDesigner))
				    {

                        // This deselects the current items, but we need to remove the event, so add the remove flag.
                        this.ProcessView.Selection.SetSelectedComponents(new object[] { (lineOrActivityOrEvent as ProcessEventDesigner).Event }, System.ComponentModel.Design.SelectionTypes.Remove);
						_selectedEventDesigners.Remove(lineOrActivityOrEvent as ProcessEventDesigner);
						(lineOrActivityOrEvent as ProcessEventDesigner).Deselect();
					    if (OnSelectionChanged != null)
					    {
					        OnSelectionChanged(this, new EventArgs());
					    }
					}
				}
			}

			catch (Exception ex)
			{
				Utilities.DisplayError(ex);
			}
			finally
			{
				_disableSelectionEvent = false;
			}
		}

		internal void SelectObject(object lineOrActivityOrEvent)
		{
			// The default form also pushes the object into ProcessView.Selection.
			SelectObject(lineOrActivityOrEvent, false);
		}

		internal void SelectObject(object lineOrActivityOrEvent, bool fromSelectionChangedEvent)
		{

            try
            {
				//dont do the select/deselect thing if we arent not active
				if (View.Guid.ToString("B") != ((WorkflowView)View).Process.CurrentView.Guid.ToString("B"))
                {
                    return;
                }

                // Reset in the finally block below, which also runs after the early return above.
                _disableSelectionEvent = true;

                //Looks like we arent the primary so tell that to the last primary select object
                if (_primarySelectedObject != null)
                {
                    // The current primary is shown as non-primary on every call, yet the field
                    // still points to it. So below, only a call made while no primary exists makes
                    // the new object primary. The primary is therefore the first object selected
                    // since the selection was last emptied. An event designer that is primary is
                    // not demoted here.
                    if (_primarySelectedObject is ProcessActivityDesigner)
                    {
                        (_primarySelectedObject as ProcessActivityDesigner).SetAsNonPrimarySelected();
                    }
                    else if (_primarySelectedObject is ProcessLineDesigner)
                    {
                        (_primarySelectedObject as ProcessLineDesigner).SetAsNonPrimarySelected();
                    }
                }

                //Now add this new object as the primary
                System.ComponentModel.Design.SelectionTypes selType = System.ComponentModel.Design.SelectionTypes.Add;
                

                if (lineOrActivityOrEvent is ProcessLineDesigner)
                {
                    if (_primarySelectedObject == null)
                    {
                        _primarySelectedObject = lineOrActivityOrEvent;
                        (_primarySelectedObject as ProcessLineDesigner).SetAsPrimarySelected();

                        this.ProcessView.Selection.SetSelectedComponents(new object[] { (lineOrActivityOrEvent as ProcessLineDesigner).Line }, System.ComponentModel.Design.SelectionTypes.Click | System.ComponentModel.Design.SelectionTypes.Add);
                    }

                    // When fromSelectionChangedEvent is true, this push is skipped; the
                    // first-primary push above still happens.
                    if (!fromSelectionChangedEvent)
                    {
                        this.ProcessView.Selection.SetSelectedComponents(new object[] { (lineOrActivityOrEvent as ProcessLineDesigner).Line }, selType);
                    }

                    // Only select a line if it hasn't already been selected.
                    if (!_selectedLineDesigners.Contains(lineOrActivityOrEvent as ProcessLineDesigner))
                    {
                        _selectedLineDesigners.Add(lineOrActivityOrEvent as ProcessLineDesigner);
                        (lineOrActivityOrEvent as ProcessLineDesigner).Select();

                        // OnSelectionChanged fires only when the list actually grows, so selecting
                        // an object twice raises it once.
                        if (OnSelectionChanged != null)
                        {
                            OnSelectionChanged(this, new EventArgs());
                        }
                    }


                }
                else if (lineOrActivityOrEvent is ProcessActivityDesigner)
                {
                    if (_primarySelectedObject == null)
                    {
                        _primarySelectedObject = lineOrActivityOrEvent;
                        (_primarySelectedObject as ProcessActivityDesigner).SetAsPrimarySelected();

                        this.ProcessView.Selection.SetSelectedComponents(new object[] { (lineOrActivityOrEvent as ProcessActivityDesigner).Activity }, System.ComponentModel.Design.SelectionTypes.Click | System.ComponentModel.Design.SelectionTypes.Add);
                    }

                    // The primary activity is brought into view, except during rubber-band
                    // selection, so selecting a region does not scroll.
                    if (_primarySelectedObject != null && _primarySelectedObject is ProcessActivityDesigner && _currentMouseAction != MouseLeftButtonActions.Selecting)
                        (_primarySelectedObject as ProcessActivityDesigner).BringIntoView();

                    if (!fromSelectionChangedEvent)
                    {
                        this.ProcessView.Selection.SetSelectedComponents(new object[] { (lineOrActivityOrEvent as ProcessActivityDesigner).Activity }, selType);
                    }

                    // Only select an activity if it hasn't already been selected.
                    if (!_selectedActivityDesigners.Contains(lineOrActivityOrEvent as ProcessActivityDesigner))
                    {
                        _selectedActivityDesigners.Add(lineOrActivityOrEvent as ProcessActivityDesigner);
                        (lineOrActivityOrEvent as ProcessActivityDesigner).Select();

                        if (OnSelectionChanged != null)
                        {
                            OnSelectionChanged(this, new EventArgs());
                        }
                    }

                }
                else if (lineOrActivityOrEvent is ProcessEventDesigner)
                {
                    // An event can become primary, but it gets no SetAsPrimarySelected call,
                    // unlike lines and activities.
                    if (_primarySelectedObject == null)
                    {
                        _primarySelectedObject = lineOrActivityOrEvent;

                        this.ProcessView.Selection.SetSelectedComponents(new object[] { (lineOrActivityOrEvent as ProcessEventDesigner).Event }, System.ComponentModel.Design.SelectionTypes.Click | System.ComponentModel.Design.SelectionTypes.Add);
                    }

                    if (!fromSelectionChangedEvent)
                    {
                        this.ProcessView.Selection.SetSelectedComponents(new object[] { (lineOrActivityOrEvent as ProcessEventDesigner).Event }, selType);
                    }

                    // Only select a event if it hasn't already been selected.
                    if (!_selectedEventDesigners.Contains(lineOrActivityOrEvent as ProcessEventDesigner))
                    {
                        // The owning activity is found through the event's model Activity. Its
                        // events area is shown if hidden, and the activity is brought into view
                        // unless a rubber-band selection is running. When no designer is found,
                        // both steps are skipped.
                        ProcessActivityDesigner pad = this.GetProcessActivityDesigner((lineOrActivityOrEvent as ProcessEventDesigner).Event.Activity);
                        if (pad != null)
                        {
                            if (!pad.MainArea.IsEventsVisible)
                                pad.MainArea.ShowEvents(true);
                            if (_currentMouseAction != MouseLeftButtonActions.Selecting)
                                pad.BringIntoView();
                        }

                        _selectedEventDesigners.Add(lineOrActivityOrEvent as ProcessEventDesigner);
                        (lineOrActivityOrEvent as ProcessEventDesigner).Select();

                        if (OnSelectionChanged != null)
                        {
                            OnSelectionChanged(this, new System.EventArgs());
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Utilities.DisplayError(ex);
            }
            finally
            {
				_disableSelectionEvent = false;

				// Every activity designer is faded back to non-transparent on every path,
				// including the early return and errors.
				foreach (ProcessActivityDesigner act in _activityDesigners)
				{
					act.FadeToNonTransparent();
				}
            }
		}

		#endregion

		#region Wizard related methods

		/// <summary>
		/// When the host supplies custom layout data, that data is applied at the drop point.
		/// Otherwise the method walks _wizardAddedObjects, places and selects each new line,
		/// activity and event, and then spreads the start points of several new lines apart. With
		/// _wizardAddedObjects null and no host layout, only an empty line list is built.
		/// </summary>
		private void UpdateNewlyConfiguredObjects(IPropertyWizard wizard, Point wizardDropLocation, IWizardHostService wizardHost)
		{
			if (wizardHost != null && wizardHost.CustomLayoutData != null && wizardHost.CustomLayoutData.Count > 0)
			{
				ApplyLayoutData(wizardHost.CustomLayoutData, wizardDropLocation, new Dictionary<string, string>(), 10d);
			}
			else
			{
				List<ProcessLineDesigner> lineDesigners = new List<ProcessLineDesigner>();

				if (_wizardAddedObjects != null)
				{
					// The cascade starts at 0. Example: with a drop at (100,100), three new
					// activities land at (100,100), (120,120) and (140,140).
					_copyActivityIndentSize = 0;

					foreach (IK2Object ik2Object in _wizardAddedObjects)
					{
						if (ik2Object is Line)
						{
							if ((ik2Object as Line).Process != null)
							{
								Line line = ik2Object as Line;
								ProcessLineDesigner lineDesigner = GetProcessLineDesigner(line);
								SelectObject(lineDesigner);
								lineDesigners.Add(lineDesigner);

								// A line drawn through a shape takes the saved start and end
								// directions and points, written to both the minimized and
								// maximized layout. The directions are cast by numeric value here,
								// not parsed by name.
								if (_currentMouseAction == MouseLeftButtonActions.DrawingShape && _addedLineThroughShape)
								{
									ProcessViewLineDirections processViewLineDirections;
									ProcessViewLineLayoutData processViewLineLayoutData = ProcessView.LineLayoutData(line);
									processViewLineDirections = (ProcessViewLineDirections)_shapedLineStartDirection;
									processViewLineLayoutData.StartDirectionMinimized = (ProcessViewLineDirections)_shapedLineStartDirection;
									processViewLineLayoutData.StartDirectionMaximized = processViewLineDirections;
									processViewLineDirections = (ProcessViewLineDirections)_shapedLineEndDirection;
									processViewLineLayoutData.EndDirectionMinimized = (ProcessViewLineDirections)_shapedLineEndDirection;
									processViewLineLayoutData.EndDirectionMaximized = processViewLineDirections;
									processViewLineLayoutData.StartOffsetMinimized = processViewLineLayoutData.StartOffsetMaximized = Utilities.ConvertToSystemDrawingPoint(_shapedLineStartPoint);
									processViewLineLayoutData.EndOffsetMinimized = processViewLineLayoutData.EndOffsetMaximized = Utilities.ConvertToSystemDrawingPoint(_shapedLineEndPoint);
									lineDesigner.UpdateLine(false);
								}
							}
						}
						else if (ik2Object is Activity)
						{
							if ((ik2Object as Activity).Process != null)
							{
								if (_isExaminingShape)
								{
									ProcessActivityDesigner processActivityDesigner = this.GetProcessActivityDesigner(ik2Object as Activity);
									// While a shape is being examined, the drop point becomes the
									// activity's centre, clamped to at least 1 on each axis.
									// Example: a drop at (40,300) with width 120 and height 60
									// gives (-20,270), clamped to (1,270), and the indent is then
									// added.
									Point dropPoint = new Point(wizardDropLocation.X - processActivityDesigner.Width / 2, wizardDropLocation.Y - processActivityDesigner.Height / 2);

									if (dropPoint.X < 1)
										dropPoint.X = 1;
									if (dropPoint.Y < 1)
										dropPoint.Y = 1;

									ProcessView.ActivityLayoutData(ik2Object as Activity).Location = Utilities.ConvertToSystemDrawingPoint(new Point(dropPoint.X + _copyActivityIndentSize, dropPoint.Y + _copyActivityIndentSize));
								}
								else
								{
									ProcessView.ActivityLayoutData(ik2Object as Activity).Location = Utilities.ConvertToSystemDrawingPoint(new Point(wizardDropLocation.X + _copyActivityIndentSize, wizardDropLocation.Y + _copyActivityIndentSize));
								}

								SelectObject(GetProcessActivityDesigner(ik2Object as Activity));

								// Each placed activity moves the next one 20 units right and down.
								_copyActivityIndentSize += 20;
							}
						}
						else if (ik2Object is Event)
						{
							if ((ik2Object as Event).Activity != null)
							{
								ProcessActivityDesigner processActivityDesigner = GetProcessActivityDesigner((ik2Object as Event).Activity);
								if (processActivityDesigner != null)
								{
                                    // The activity's toolbar strip is refreshed before the new
                                    // event's designer is looked up and selected.
                                    processActivityDesigner.MainArea.ToolbarArea.RefreshActivityStripItems();
									SelectObject(processActivityDesigner.MainArea.EventsArea.GetProcessEventDesigner(ik2Object as Event));
								}
							}
						}
                    }

					// The field is left at 20 after the walk; the next walk resets it to 0 at its
					// start.
					_copyActivityIndentSize = 20;
				}

				// Two lines are spaced 100 apart with no label flip; three are spaced 80 apart,
				// four 50 apart and five or more 30 apart, and labels are flipped in these cases.
				// Example: three lines get start X offsets 20, 100 and 180, and their Y offsets
				// are kept.
				if (lineDesigners.Count > 1)
				{
					double indentWidth = 30;
					bool flipLableToOppositeSide = true;
					if (lineDesigners.Count > 2)
					{
						if (lineDesigners.Count <= 3)
							indentWidth = 80;
						else if (lineDesigners.Count <= 4)
							indentWidth = 50;
						else
							indentWidth = 30;
					}
					else
					{
						flipLableToOppositeSide = false;
						indentWidth = 100;
					}

					double indentX = 20;
					foreach (ProcessLineDesigner lineDesigner in lineDesigners)
					{
						ProcessViewLineLayoutData lineLayout = View.LineLayoutData(lineDesigner.Line);
						lineLayout.StartOffsetMaximized = new System.Drawing.Point((int)indentX, lineLayout.StartOffsetMaximized.Y);
						lineLayout.StartOffsetMinimized = new System.Drawing.Point((int)indentX, lineLayout.StartOffsetMinimized.Y);
						indentX = indentX + indentWidth;

						// The single & evaluates both bool operands, which gives the same result
						// as &&. Only lines with a non-empty label are rotated.
						if (!string.IsNullOrEmpty(lineLayout.Label) & flipLableToOppositeSide)
						{
							lineDesigner.RotateLineLabelRight();
						}
					}
				}
			}
		}

		/// <summary>
		/// Runs a wizard
		/// </summary>
		/// <param name="wizardToRun">The wizard to run</param>
		/// <param name="wizardInitializeArguments">Data initalize the wizard with</param>
		/// <param name="parent">The parent object that the wizard is to be run against</param>
		/// <param name="delayedRun">Should the OnWizardDrop be cached</param>
		internal void RunWizard(IPropertyWizard wizardToRun, object wizardInitializeArguments, IK2Object parent, bool delayedRun, Point dropPoint, bool mustCanConfigureInstance, bool showPropertiesOnNoGUI)
		{
			// The single wizard, its argument and its parent are wrapped in one-element arrays so
			// the array form handles both cases.
			RunWizard(new IPropertyWizard[] { wizardToRun }, new object[] { wizardInitializeArguments }, new IK2Object[] { parent }, delayedRun, dropPoint, mustCanConfigureInstance, showPropertiesOnNoGUI);
		}
		
		private WizardHost.WizardHost CreateWizardHost()
		{
			// A borderless, transparent window sized to the host. Example: a 1920-wide working
			// area and an 800-wide host give Left = 960 - 400 = 560, with Top fixed at 100.
			Window wizardHostWindow =  new Window ();
			wizardHostWindow.WindowStyle = System.Windows.WindowStyle.None;
			wizardHostWindow.AllowsTransparency = true;
			wizardHostWindow.Background = System.Windows.Media.Brushes.Transparent;
			wizardHostWindow.Closed += this.window_Closed;

			WizardHost.WizardHost wh = new SourceCode.Workflow.VisualDesigners.WizardHost.WizardHost(wizardHostWindow);
			wh.Name = "WizardHost";
			
			wizardHostWindow.Width = wh.Width;
			wizardHostWindow.Height = wh.Height;
			wizardHostWindow.Left = (int)((System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Width / 2) - (wh.Width / 2));
			wizardHostWindow.Top = 100;
			
			
			// Setting the Win32 owner keeps the window above its owner and makes it minimize with
			// it; this is done only when the parent is a KPREditorsContainer.
			System.Windows.Interop.WindowInteropHelper parenthelper = new System.Windows.Interop.WindowInteropHelper(wizardHostWindow);
			if (this.Parent is KPREditorsContainer)
				parenthelper.Owner = ((KPREditorsContainer)Parent).ParentHandle;
			parenthelper = null;
			wizardHostWindow.ShowInTaskbar  = false;
			
			
			

			return wh;
		}

		/// <summary>
		/// Detaching on close removes the window event's reference to this designer.
		/// </summary>
		private void window_Closed(object sender, System.EventArgs e)
		{
			(sender as Window).Closed -= this.window_Closed;
		}

		/// <summary>
		/// Runs a wizard/wizards
		/// </summary>
		/// <param name="wizardsToRun">The wizards to run</param>
		/// <param name="wizardsInitializeArguments">Data initalize the wizard with</param>
		/// <param name="parents">The parent objects that the wizards are to be run against</param>
		/// <param name="delayedRun">Should the OnWizardDrop be cached</param>
		internal void RunWizard(IPropertyWizard[] wizardsToRun, object[] wizardsInitializeArguments, IK2Object[] parents, bool delayedRun, Point dropPoint, bool mustCanConfigureInstance, bool showPropertiesOnNoGUI)
		{

            // Clear the KPR menu before opening a wizard.
            this.Cursor = System.Windows.Input.Cursors.Wait;
            // _wizardAddedObjects starts as a new, empty list, so UpdateNewlyConfiguredObjects
            // sees only objects added during this run.
            KPRContainer.RootEditor.ClearMenuItems();
			_wizardAddedObjects = new List<K2Object>();
			int count = 0;
			bool isTransactionSuccess = true;
			bool noWizardPagesFound = false;
			// The status of a single IWizard is taken before it runs, and it later decides whether
			// the properties path is used.
			WizardStatus onlyWizardStatus = WizardStatus.None;

			if (wizardsToRun.Length == 1 && wizardsToRun[0] is IWizard)
			{
				 onlyWizardStatus = (wizardsToRun[0] as IWizard).Status;
			}

			//Create a wizard host
			SourceCode.Workflow.DesignerFramework.WizardHost wizardHost = new SourceCode.Workflow.DesignerFramework.WizardHost(this.KPRContainer.ParentHandle);
			wizardHost.ShowWizardPages();

			// All wizard changes go into one designer transaction, which the finally block commits
			// or cancels, so the whole run is undone as one step.
			using (DesignerTransaction a = DesignerHost.CreateTransaction(ProcessDesignerResources.UndoMessage_RunWizard))
			{
				try
				{
					object firstParent = null;

					foreach (IPropertyWizard wiz in wizardsToRun)
					{
						// The parents and arguments arrays are indexed in step with wizardsToRun
						// through count, which grows even for skipped wizards, so they must be at
						// least as long. When mustCanConfigureInstance is false, every wizard is
						// run.
						if (mustCanConfigureInstance == false || wiz.CanConfigureInstance(parents[count]) == true)
						{
							wiz.Initialize(wizardsInitializeArguments[count] as WizardInitializeArgs);
							wiz.Execute(wizardHost);

							//throw all events at it, since the host doesnt wizard control it can do that now
							wiz.WizardDroppedMustContinue((wizardsInitializeArguments[count] as WizardInitializeArgs).Parent, wizardHost);

							//Update the newly configured objects
							UpdateNewlyConfiguredObjects(wiz, dropPoint, null);

							// In a delayed run, the first wizard that gets past the check
							// completes at once and the loop stops, so later wizards are not run.
							if (delayedRun == true)
							{
								isTransactionSuccess &= wiz.Complete();
								break;
							}
							else
							{
								IWizardPage[] wizardPages = wiz.Pages;

								// A wizard with pages is queued in the host; a wizard without
								// pages completes now. Both noWizardPagesFound and
								// isTransactionSuccess are overwritten rather than combined, so
								// the last wizard processed decides them.
								if (wizardPages != null && wizardPages.Length > 0)
								{
									wizardHost.AddWizard(wiz, wizardsInitializeArguments[count]);
									noWizardPagesFound = false;
								}
								else
								{
									noWizardPagesFound = true;
									isTransactionSuccess = wiz.Complete();
								}

								if (wizardPages != null)
								{
									// Each page entry in the returned array is set to null once
									// the pages are queued.
									for (int loop = 0; loop < wizardPages.Length; loop++)
										wizardPages[loop] = null;
									wizardPages = null;
								}

								//Update the newly configured objects again because the first time may have not had all the objects defined because there were wizard screens
								UpdateNewlyConfiguredObjects(wiz, dropPoint, wizardHost);
							}
						}
						// firstParent is the parent of the first wizard the loop reaches, even
						// when that wizard failed CanConfigureInstance; a delayed run breaks
						// before this line.
						if (firstParent == null)
							firstParent = parents[count];

						count++;
					}

					// The host is shown only in a non-delayed run whose last wizard had pages. The
					// first enabled wizard becomes current, and the wizard list is shown only when
					// there is more than one wizard.
					if (delayedRun == false && noWizardPagesFound == false)
					{
						//Run the wizard again
						wizardHost.Initialize(firstParent);

						foreach (IPropertyWizard wiz in wizardsToRun)
						{
							if (wiz.Enabled)
							{
								wizardHost.CurrentWizard = wiz;
								break;
							}
						}

						if (wizardsToRun.Length > 1)
							wizardHost.ShowWizards();

						wizardHost.Run();

						// On OK each Complete result is combined with &=, so one false cancels the
						// transaction. Each wizard's objects are then placed again; any other
						// result cancels.
						if (wizardHost.Result == WizardHostResults.OK)
						{
							isTransactionSuccess = true;
							for (int loop = 0; loop < wizardsToRun.Length; loop++)
							{
								isTransactionSuccess &= wizardsToRun[loop].Complete();
								UpdateNewlyConfiguredObjects(wizardsToRun[loop], dropPoint, wizardHost);
							}
						}
						else
						{
							isTransactionSuccess = false;
						}
					}
					else if (delayedRun == false && noWizardPagesFound == true && wizardsToRun.Length == 1 && wizardsToRun[0] is IWizard && onlyWizardStatus == WizardStatus.NoWizardPagesFound)
					{
						//hack to show correct name for imp/exp wizards
						if (!(wizardsInitializeArguments[0] is LineWizardInitializeArgs))
						{
							this.ShowProperties();
						}
						isTransactionSuccess = true;
					}
					else
					{
						//Only definded the new objects, no showing wizardscrren, so assume success unless a delayed run's wizard did not complete
						if (delayedRun == false)
							isTransactionSuccess = true;
					}
				}
				catch (Exception ex)
				{
					// Any exception cancels the transaction and is shown to the user.
					isTransactionSuccess = false;
					Utilities.DisplayError(ex, true);
				}
				finally
				{

					if (isTransactionSuccess == true)
					{
						a.Commit();
					}
					else
					{
						a.Cancel();
					}

					// The host is disposed, and _wizardAddedObjects is set back to null, so a
					// later UpdateNewlyConfiguredObjects call outside a run skips the
					// added-objects walk.
					wizardHost.Dispose();
					wizardHost = null;
					_wizardAddedObjects = null;
                    this.Cursor = System.Windows.Input.Cursors.Arrow;


					//Gotta set the focus because we opened a new window and some times this confuses WPF as to where the focus is
					SetProperFocus();

					isTransactionSuccess = false;

					//refresh wizard
					if (View != null && ((WorkflowView)View).Process != null)
					{
						// After each run, the context browser service, when the process provides
						// one, is given the process as its context.
						SourceCode.Workflow.WizardFramework.Interfaces.IContextBrowserService cbs = ((WorkflowView)View).Process.GetService(typeof(SourceCode.Workflow.WizardFramework.Interfaces.IContextBrowserService)) as SourceCode.Workflow.WizardFramework.Interfaces.IContextBrowserService;
						if (cbs != null)
						{
							cbs.Context = ((WorkflowView)View).Process;
						}
					}
				}
			}
		}
		
		internal void SetProperFocus()
		{
			// Focus moves to the root editor only when both the container and its root editor
			// exist; otherwise nothing happens.
			if (KPRContainer != null && KPRContainer.RootEditor != null)
			{
				KPRContainer.RootEditor.Focus();
			}
		}
		#endregion
		#endregion // Internal

		#endregion
    }
}
