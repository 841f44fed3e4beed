/*
 * Connects the process design canvas to the designer host. When a component is added, it builds
 * and places activity and line designer controls. It mirrors the host's selection onto those
 * controls, reacts to view property changes for line visibility, canvas size and grid, and opens
 * property wizards for the primary selected object or for the process. Most handlers first compare
 * this designer's view Guid with the process's current view Guid, so only the designer showing the
 * current view acts. Dispose unhooks the subscribed handlers, then disposes and clears the
 * designer collections that the other methods share.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Configuration;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Forms.Integration;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using SourceCode.Framework;
using SourceCode.Framework.Design;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.WizardFramework.Controls;
using VB = Microsoft.VisualBasic.Interaction;
using System.Windows.Controls.Primitives;
using System.Collections;
using SourceCode.Workflow.Authoring;

namespace SourceCode.Workflow.VisualDesigners
{
	/// <summary>
	/// This class is used for the Process Workflow
	/// </summary>
	public partial class ProcessDesigner : BaseDesigner, IDisposable
	{
		#region Public Methods and Properties
		/// <summary>
		/// Handles the change service's ComponentAdded event, which Dispose unsubscribes. An
		/// Activity gets a new ProcessActivityDesigner and a Line gets a ProcessLineDesigner, while
		/// an Event only refreshes layers and note links; other component types are ignored. Any
		/// exception is shown through Utilities.DisplayError and is not passed back to the host.
		/// </summary>
		void icgs_ComponentAdded(object sender, ComponentEventArgs e)
		{
			try
			{
				//We do not want any selections happening here.
				this.DeselectAll();

				if (e.Component is Authoring.Activity)
				{
					NotifyOfNewObjectAdded(e.Component);
					ProcessActivityDesigner pad = new ProcessActivityDesigner(this, e.Component as SourceCode.Workflow.Authoring.Activity);

					if (this.DesignerGrid.ShowGrid)
					{
						System.Windows.Point location = new System.Windows.Point(pad.LayoutData.Location.X, pad.LayoutData.Location.Y);
						System.Windows.Point snappedPoint = this.DesignerGrid.GetSnapPosition(location, this._isAltCurrentlyPressed);

						System.Drawing.Point p = new System.Drawing.Point((int)snappedPoint.X, (int)snappedPoint.Y);
					}

					// Inserting at index 0 puts the newest designer at the head of the list, the
					// same place BringActivityToFront moves a designer to. Adding it last to the
					// container's children draws it above earlier activities.
					this.ActivityDesigners.Insert(0, pad);
					this._activitiesContainer.Children.Add(pad);

					// Minimized state comes from the view's layout data for this activity. When
					// View is null the activity counts as maximized, so it gets its stored user
					// width and height.
					bool minimizedState = false;
					if (this.View != null)
					{
						minimizedState = this.View.ActivityLayoutData(e.Component as Authoring.Activity).IsMinimized;
					}
					if (!minimizedState)
					{
						pad.SetWidth(pad.LayoutData.UserSize.Width);
						pad.SetHeight(pad.LayoutData.UserSize.Height);
					}

					// While _hasFinishedLoading is false, the layer refresh and the placement
					// below are skipped. They apply only to components added after loading.
					if (_hasFinishedLoading)
					{
						this.ShowLayer(ProcessView.Process.CurrentExecutionLayer);
					}

					// Runs for every added activity, line or event so the links between notes and
					// lines follow the new canvas content.
					RefreshNoteLinesLinks();

					if (_hasFinishedLoading)
					{
						// Guids are compared as "B" formatted strings, which matches Guid
						// equality. Placement happens only when this designer's view is not the
						// process's current view.
						if (ProcessView.Process.CurrentView.Guid.ToString("B") != this.View.Guid.ToString("B"))
						{
							// Role action views skip the cascade placement, so the activity stays
							// where its layout data put it.
							if (!(View is RoleActionView))
							{
								// The start activity's designer is the anchor for placement. With
								// the grid shown, its stored layout location is snapped first and
								// written back.
								ProcessActivityDesigner processActivityDesigner = GetProcessActivityDesigner(ProcessView.Process.StartActivity);

								if (this.DesignerGrid.ShowGrid)
								{
									System.Windows.Point location = new System.Windows.Point(processActivityDesigner.LayoutData.Location.X, processActivityDesigner.LayoutData.Location.Y);
									System.Windows.Point snappedPoint = this.DesignerGrid.GetSnapPosition(location, this._isAltCurrentlyPressed);
									System.Drawing.Point p = new System.Drawing.Point((int)snappedPoint.X, (int)snappedPoint.Y);
									processActivityDesigner.LayoutData.Location = p;
								}

								// Cascade placement starts 20 px right of and below the start
								// activity's canvas position. The point steps another 20,20 for
								// each activity lying within 5 px of it on both axes. For example,
								// a start at (100,100) gives (120,120); an activity at (122,118)
								// moves the point to (140,140). It is a single pass in collection
								// order, so an activity at (140,140) listed before the one at
								// (122,118) does not move it again.
								System.Windows.Point newLocation = new System.Windows.Point(Canvas.GetLeft(processActivityDesigner) + 20, Canvas.GetTop(processActivityDesigner) + 20);
								foreach (Authoring.Activity activity in ProcessView.Process.Activities)
								{
									ProcessActivityDesigner pa = GetProcessActivityDesigner(activity);
									if (System.Math.Abs(Canvas.GetLeft(pa) - newLocation.X) < 5 && System.Math.Abs(Canvas.GetTop(pa) - newLocation.Y) < 5)
									{
										newLocation = new System.Windows.Point(newLocation.X + 20, newLocation.Y + 20);
									}
								}

								// The designer for the added activity is looked up again and moved
								// to the computed point.
								GetProcessActivityDesigner(e.Component as SourceCode.Workflow.Authoring.Activity).MoveActivity(newLocation);
							}
						}
					}
				}
				else if (e.Component is Authoring.Line)
				{
					NotifyOfNewObjectAdded(e.Component);
					Authoring.Line k2Line = e.Component as Authoring.Line;
					// The start designer is checked for null below, and binding to the start side
					// happens only when one is found.
					ProcessActivityDesigner startActivityDesigner = GetProcessActivityDesigner(k2Line.StartActivity);
					ProcessActivityDesigner endActivityDesigner = null;
					System.Windows.Point finishPoint = new System.Windows.Point(0.0, 0.0);

					// A line may have no finish activity. endActivityDesigner then stays null, and
					// the line designer is later put into its no-end-activity state.
					if (k2Line.FinishActivity != null)
					{
						endActivityDesigner = GetProcessActivityDesigner(k2Line.FinishActivity);
						finishPoint = new System.Windows.Point(endActivityDesigner.Width / 2, 0);
					}

					ProcessViewLineLayoutData layoutData = ProcessView.LineLayoutData(e.Component as Authoring.Line);
					// Stored directions are converted to LineStartDirections by member name, so
					// each stored name must exist in LineStartDirections or Enum.Parse throws,
					// which the catch reports. For example, a stored direction whose name is
					// missing from LineStartDirections ends the handler at this point.
					LineStartDirections startMaximizedDirection = (LineStartDirections)Enum.Parse(typeof(LineStartDirections), layoutData.StartDirectionMaximized.ToString());
					LineStartDirections endMaximizedDirection = (LineStartDirections)Enum.Parse(typeof(LineStartDirections), layoutData.EndDirectionMaximized.ToString());
					LineStartDirections startMinimizedDirection = (LineStartDirections)Enum.Parse(typeof(LineStartDirections), layoutData.StartDirectionMinimized.ToString());
					LineStartDirections endMinimizedDirection = (LineStartDirections)Enum.Parse(typeof(LineStartDirections), layoutData.EndDirectionMinimized.ToString());

					ProcessLineDesigner pld = null;
					// _newLineAdded holds a line designer that exists before its component is
					// added. It is reused here and set to null, so it is consumed by exactly one
					// added line.
					if (_newLineAdded != null)
					{
						pld = _newLineAdded;
						// This is a reference comparison, so the designer is rebound only when it
						// points to a different line object.
						if (pld.Line != (e.Component as Authoring.Line))
						{
							pld.SetK2Line(e.Component as Authoring.Line);
						}

						_newLineAdded = null;
						ProcessViewLineLayoutData currentLayoutData = ProcessView.LineLayoutData(k2Line);

						// The initial direction and offset of the reused designer are written to
						// both the maximized and the minimized slots. The line therefore starts
						// out the same whatever state its activities are in.
						currentLayoutData.StartDirectionMaximized = (ProcessViewLineDirections)Enum.Parse(typeof(ProcessViewLineDirections), pld.InitialLineStartDirection.ToString());
						currentLayoutData.StartDirectionMinimized = (ProcessViewLineDirections)Enum.Parse(typeof(ProcessViewLineDirections), pld.InitialLineStartDirection.ToString());
						currentLayoutData.StartOffsetMaximized = Utilities.ConvertToSystemDrawingPoint(pld.InitialLineStartOffset);
						currentLayoutData.StartOffsetMinimized = Utilities.ConvertToSystemDrawingPoint(pld.InitialLineStartOffset);

						currentLayoutData.EndDirectionMaximized = (ProcessViewLineDirections)Enum.Parse(typeof(ProcessViewLineDirections), pld.InitialLineEndDirection.ToString());
						currentLayoutData.EndDirectionMinimized = (ProcessViewLineDirections)Enum.Parse(typeof(ProcessViewLineDirections), pld.InitialLineEndDirection.ToString());
						currentLayoutData.EndOffsetMaximized = Utilities.ConvertToSystemDrawingPoint(pld.InitialLineEndOffset);
						currentLayoutData.EndOffsetMinimized = Utilities.ConvertToSystemDrawingPoint(pld.InitialLineEndOffset);

						if (startActivityDesigner != null)
						{
							// The same offset and direction are passed for both the maximized and
							// the minimized arguments, matching the layout data just written.
							pld.BindToFromActivity(startActivityDesigner, pld.InitialLineStartOffset, pld.InitialLineStartDirection, pld.InitialLineStartOffset, pld.InitialLineStartDirection);
						}

						if (endActivityDesigner != null)
						{
							pld.BindToToActivity(endActivityDesigner, pld.InitialLineEndOffset, pld.InitialLineEndDirection, pld.InitialLineEndOffset, pld.InitialLineEndDirection);
						}
						else
						{
							pld.SetLineWithNoEndActivity();
						}

						pld.UpdateLine(false);
					}
					else
					{
						// Without a pending designer, a new one is built from the saved layout
						// data, using its separate maximized and minimized offsets and directions.
						ProcessViewLineLayoutData currentLayoutData = ProcessView.LineLayoutData(e.Component as Authoring.Line);

						pld = new ProcessLineDesigner(this);

						// Updates stay off while the designer is bound and given its line. They
						// are turned back on just before the single UpdateLine call at the end of
						// this branch.
						pld.DisableUpdate(true);

						if (startActivityDesigner != null)
						{
							pld.BindToFromActivity(startActivityDesigner,
								Utilities.ConvertToSystemWindowsPoint(currentLayoutData.StartOffsetMaximized),
								startMaximizedDirection,
								Utilities.ConvertToSystemWindowsPoint(currentLayoutData.StartOffsetMinimized),
								startMinimizedDirection);
						}

						if (endActivityDesigner != null)
						{
							pld.BindToToActivity(endActivityDesigner,
								Utilities.ConvertToSystemWindowsPoint(currentLayoutData.EndOffsetMaximized),
								endMaximizedDirection,
								Utilities.ConvertToSystemWindowsPoint(currentLayoutData.EndOffsetMinimized),
								endMinimizedDirection);
						}

						pld.SetK2Line(e.Component as Authoring.Line);

						// Only this branch adds the designer to _lineDesigners and the lines
						// container; the reused designer in the other branch is not added here.
						this._lineDesigners.Add(pld);
						this._linesContainer.Children.Add(pld);

						if ((e.Component as Authoring.ILine).FinishActivity == null)
						{
							pld.SetLineWithNoEndActivity();
						}

						// Layout data is persisted after binding and after the no-end-activity
						// state is set, and before updates resume.
						pld.PersistLayoutData();

						pld.DisableUpdate(false);
						pld.UpdateLine(false);
					}

					if (_hasFinishedLoading)
					{
						this.ShowLayer(ProcessView.Process.CurrentExecutionLayer);
					}

					RefreshNoteLinesLinks();
				}
				else if (e.Component is Authoring.Event)
				{
					// Events get no designer of their own here; only the execution layer and the
					// note links are refreshed.
					if (_hasFinishedLoading)
					{
						this.ShowLayer(ProcessView.Process.CurrentExecutionLayer);
					}

					RefreshNoteLinesLinks();
				}
			}
			catch (Exception ex)
			{
				Utilities.DisplayError(ex);
			}
		}

		protected override void Dispose(bool disposing)
		{
			// Managed cleanup runs only when disposing is true. base.Dispose runs in both cases.
			if (disposing)
			{
				foreach (ProcessActivityDesigner pad in _activityDesigners)
				{
					pad.Dispose();
				}

				foreach (ProcessLineDesigner pld in _lineDesigners)
				{
					pld.Dispose();
				}

				if (this.View != null)
				{
					foreach (ProcessViewNoteLayoutData note in this.View.NotesLayoutData)
					{
						note.PropertyChanged -= new EventHandler<PropertyChangedEventArgs>(ProcessViewNotePropertyChanged);
					}
				}

				if (this.Component != null)
				{
					if (this.Component.Site != null)
					{
						// Each host service is fetched from the component's site and its handler
						// removed. A service the site does not provide is skipped.
						DesignSurface designSurface = this.Component.Site.GetService(typeof(DesignSurface)) as DesignSurface;
						if (designSurface != null)
						{
							designSurface.Loaded -= new LoadedEventHandler(OnDesignSurfaceLoaded);
							designSurface = null;
						}

						ISelectionService selectionService = this.Component.Site.GetService(typeof(ISelectionService)) as ISelectionService;
						if (selectionService != null)
						{
							selectionService.SelectionChanged -= new EventHandler(Selection_SelectionChanged);
							selectionService = null;
						}

						IComponentChangeService changeService = this.Component.Site.GetService(typeof(IComponentChangeService)) as IComponentChangeService;
						if (changeService != null)
						{
							changeService.ComponentAdded -= new ComponentEventHandler(icgs_ComponentAdded);
							changeService.ComponentRemoving -= new ComponentEventHandler(icgs_ComponentRemoving);
							changeService = null;
						}
					}
				}

				if (this.KPRContainer != null)
				{
					if (this.KPRContainer.RootEditor != null)
					{
						if (this.KPRContainer.RootEditor.PropertiesToolBar != null)
						{
							// Only K2RibbonItem entries on the properties toolbar had
							// ProcessStripItem_Click attached, so other item types are passed
							// over.
							foreach (object item in this.KPRContainer.RootEditor.PropertiesToolBar.Items)
							{
								if (item is K2RibbonItem)
									((K2RibbonItem)item).Click -= new RoutedEventHandler(ProcessStripItem_Click);
							}
						}
					}
				}

				if (this.View != null)
				{
					if (this.View != null)
					{
						foreach (ProcessViewNoteLayoutData note in this.View.NotesLayoutData)
						{
							note.PropertyChanged -= new EventHandler<PropertyChangedEventArgs>(this.ProcessViewNotePropertyChanged);
						}
					}

					this.View.ConnectActivities -= new EventHandler<ViewCommandEventArgs>(View_ConnectActivities);
					this.View.CollectCopyToggle -= new EventHandler<ViewCommandEventArgs>(View_CollectCopyToggle);
					this.View.LineToggle -= new EventHandler<ViewCommandEventArgs>(View_LineToggle);
					View.Delete -= new EventHandler<ViewCommandEventArgs>(ProcessDesigner_Delete);
					this.View.PropertyChanged -= new EventHandler<PropertyChangedEventArgs>(ProcessView_PropertyChanged);
					View.Properties -= new EventHandler<ViewCommandEventArgs>(ProcessDesigner_Properties);
					View.Copy -= new EventHandler<ViewCommandEventArgs>(ProcessDesigner_Copy);
					View.Paste -= new EventHandler<ViewCommandEventArgs>(ProcessDesigner_Paste);

					// Process-level and wizard definition handlers are removed only when a process
					// exists, and the wizard handlers only when it has a wizard definition.
					if (ProcessView.Process != null)
					{
						ProcessView.Process.PropertyChanged -= new EventHandler<PropertyChangedEventArgs>(Process_PropertyChanged);
						ProcessView.Process.AnyItemAdded -= new EventHandler<ItemChangeEventArgs>(Process_AnyItemAdded);
						ProcessView.Process.AnyItemRemoving -= new EventHandler<ItemChangeEventArgs>(Process_AnyItemRemoving);

						if (this.ProcessView.Process.WizardDefinition != null)
						{
							this.ProcessView.Process.WizardDefinition.ItemAdded -= new EventHandler<ItemChangeEventArgs>(WizardDefinition_ItemAdded);
							this.ProcessView.Process.WizardDefinition.ItemRemoved -= new EventHandler<ItemChangeEventArgs>(WizardDefinition_ItemRemoved);
						}
					}
				}

				if (this._notesIcon != null)
				{
					this._notesIcon.MouseLeftButtonDown -= new MouseButtonEventHandler(_notesIcon_MouseLeftButtonDown);
				}

				if (_notes != null)
				{
					// Each note label is detached from all four of its events before it is
					// disposed, and then the list is emptied.
					foreach (TextLabel obj in _notes)
					{
						obj.TextChanged -= new EventHandler(tl_TextChanged);
						obj.LocationChanged -= new EventHandler(tl_LocationChanged);
						obj.SizeChanged -= new EventHandler(tl_SizeChanged);
						obj.CloseButtonClicked -= new EventHandler(tl_CloseButtonClicked);
						obj.Dispose();
					}

					_notes.Clear();
				}

				if (_activityDesigners != null)
				{
					foreach (ProcessActivityDesigner pad in _activityDesigners)
					{
						pad.Dispose();
					}

					_activityDesigners.Clear();
				}

				if (_lineDesigners != null)
				{
					foreach (ProcessLineDesigner pld in _lineDesigners)
					{
						pld.Dispose();
					}

					_lineDesigners.Clear();
				}

				if (_activityLayoutData != null)
				{
					_activityLayoutData.Dispose();
				}

				if (_selectedActivityDesigners != null)
				{
					_selectedActivityDesigners.Clear();
				}

				if (_selectedLineDesigners != null)
				{
					_selectedLineDesigners.Clear();
				}

				if (_selectedEventDesigners != null)
				{
					_selectedEventDesigners.Clear();
				}

				if (_executionLayerContainer != null)
				{
					_executionLayerContainer.Dispose();
				}

				if (_wizardAddedObjects != null)
				{
					_wizardAddedObjects.Clear();
				}

				if (_noteLineLinks != null)
				{
					// Each label key is disposed; the Canvas values are dropped when the
					// dictionary is cleared.
					foreach (KeyValuePair<TextLabel, Canvas> kvp in _noteLineLinks)
					{
						kvp.Key.Dispose();
					}

					_noteLineLinks.Clear();
				}

				// References are cleared after disposal so the designer no longer holds
				// collections, containers or cached objects.
				this._backupLineLayoutData = null;
				this._currentPreviewProcessDesigner = null;
				this._alphaRecognizer = null;

				if (this._cursorStack != null)
				{
					this._cursorStack.Clear();
				}

				this._cursorStack = null;
				this._originalLineFinishActivity = null;
				this._selectedToolboxTool = null;
				this._selectedToolboxWizardType = null;

				if (this._subscribedPropertyWizDefs != null)
				{
					this._subscribedPropertyWizDefs.Clear();
				}

				this._subscribedPropertyWizDefs = null;
				this._shapePolyLine = null;
				this.OnSelectionChanged = null;
				_notes = null;
				_currentMouseLeftButtonActionData = null;
				_activityDesigners = null;
				_lineDesigners = null;
				_currentPreviewProcess = null;
				_activityLayoutData = null;
				_dropTargetContainer = null;
				_activitiesContainer = null;
				_processsContainer = null;
				_swimlanesContainer = null;
				_selectionRectangle = null;
				_executionLayerContainer = null;
				_notesIcon = null;
				_noteLineLinks = null;
				_notesContainer = null;
				_grid = null;
				_lineModeButton = null;
				_wizardAddedObjects = null;
				_selectedActivityDesigners = null;
				_newLineAdded = null;
				_primarySelectedObject = null;
				_selectedLineDesigners = null;
				_selectedEventDesigners = null;
				_linesContainer = null;
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Handles the view's Properties command. Only the designer for the current view shows
		/// properties and marks the command handled; other designers leave it unhandled.
		/// </summary>
		private void ProcessDesigner_Properties(object sender, ViewCommandEventArgs e)
		{
			try
			{
				if (View.Guid.ToString("B") == this.ProcessView.Process.CurrentView.Guid.ToString("B"))
				{
					ShowProperties();
					e.Handled = true;
				}
			}
			catch (Exception ex)
			{
				Utilities.DisplayError(ex);
			}
		}

		/// <summary>
		/// Matches by Guid only between objects of the same kind, so an Activity and a Line never
		/// match even with equal Guids. Objects that are not activities, events or lines never
		/// match, and an empty selection returns false.
		/// </summary>
		private bool SelectionContains(ICollection selection, object o)
		{
			foreach (object s in selection)
			{
				if (s is Authoring.Activity && o is Authoring.Activity)
				{
					if ((s as Authoring.Activity).Guid.ToString("B") == (o as Authoring.Activity).Guid.ToString("B"))
					{
						return true;
					}
				}

				if (s is Authoring.Event && o is Authoring.Event)
				{
					if ((s as Authoring.Event).Guid.ToString("B") == (o as Authoring.Event).Guid.ToString("B"))
					{
						return true;
					}
				}

				if (s is Authoring.Line && o is Authoring.Line)
				{
					if ((s as Authoring.Line).Guid.ToString("B") == (o as Authoring.Line).Guid.ToString("B"))
					{
						return true;
					}
				}
			}

			return false;
		}

		/// <summary>
		/// Mirrors the host selection service onto the canvas. It returns early when there is no
		/// view or process, or when this designer's view is not the current one.
		/// </summary>
		private void Selection_SelectionChanged(object sender, EventArgs e)
		{
			try
			{
				if (this.View == null || ProcessView.Process == null)
				{
					return;
				}

				if (View.Guid.ToString("B") != ProcessView.Process.CurrentView.Guid.ToString("B"))
				{
					return;
				}

				// _disableSelectionEvent is true while the designers are being reselected, so a
				// SelectionChanged raised during that time skips the rebuild.
				if (!this._disableSelectionEvent)
				{
					// Every activity, its events and every line are deselected first and then
					// reselected from the service's collection, so the canvas ends up matching the
					// service's selection.
					foreach (ProcessActivityDesigner pad in this._activityDesigners)
					{
						pad.Deselect();
						foreach (ProcessEventDesigner ped in pad.MainArea.EventsArea.EventDesigners)
						{
							ped.Deselect();
						}
					}

					foreach (ProcessLineDesigner pld in this._lineDesigners)
					{
						pld.Deselect();
					}

					this._disableSelectionEvent = true;
					// A null selection leaves everything deselected.
					ICollection selection = this.View.Selection.GetSelectedComponents();
					if (selection != null)
					{
						foreach (ProcessActivityDesigner pad in this._activityDesigners)
						{
							if (SelectionContains(selection, pad.Activity))
							{
								this.SelectObject(pad, true);
							}

							foreach (ProcessEventDesigner ped in pad.MainArea.EventsArea.EventDesigners)
							{
								if (SelectionContains(selection, ped.Event))
								{
									this.SelectObject(ped, true);
								}
							}
						}

						foreach (ProcessLineDesigner pld in this._lineDesigners)
						{
							if (SelectionContains(selection, pld.Line))
							{
								this.SelectObject(pld, true);
							}
						}
					}

					this._disableSelectionEvent = false;
				}

				// Focus is set even when the rebuild was skipped.
				this.SetProperFocus();
			}
			catch (Exception ex)
			{
				Utilities.DisplayError(ex);
			}
		}

		/// <summary>
		/// Hidden lines keep an opacity of 0.1, so they stay faintly visible and remain in the
		/// visual tree rather than being removed.
		/// </summary>
		internal void ShowLines(bool show)
		{
			if (show)
			{
				foreach (ProcessLineDesigner pld in _lineDesigners)
				{
					pld.Opacity = 1.0;
				}
			}
			else
			{
				foreach (ProcessLineDesigner pld in _lineDesigners)
				{
					pld.Opacity = .1;
				}
			}
		}

		/// <summary>
		/// Acts on four view properties for the current view only; any other property name is
		/// ignored.
		/// </summary>
		private void ProcessView_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			try
			{
				if (View.Guid.ToString("B") == ProcessView.Process.CurrentView.Guid.ToString("B"))
				{
					switch (e.PropertyName)
					{
						case "ShowLines":
							this.ShowLines((bool)e.NewValue);
							break;
						case "CanvasSize":
							System.Drawing.Size newCanvasSize = (System.Drawing.Size)e.NewValue;
							// An empty size (0,0) is ignored. A size of 1600x1200 sets both this
							// designer and, when present, the container to that width and height.
							if (!newCanvasSize.IsEmpty)
							{
								this.Width = newCanvasSize.Width;
								this.Height = newCanvasSize.Height;
								if (this.KPRContainer != null)
								{
									this.KPRContainer.Width = Width;
									this.KPRContainer.Height = Height;
								}
							}
							break;
						case "GridSize":
							// The drawing size is converted to a WPF Size, and the grid is then
							// redrawn to show the new spacing.
							System.Drawing.Size newGridSize = (System.Drawing.Size)e.NewValue;
							if (!newGridSize.IsEmpty)
							{
								this.DesignerGrid.GridSize = new System.Windows.Size(newGridSize.Width, newGridSize.Height);
								this.DesignerGrid.RefreshGrid();
							}
							break;
						case "IsGridVisible":
							this.DesignerGrid.ShowGrid = ((bool)e.NewValue);
							break;
					}
				}
			}
			catch (Exception ex)
			{
				Utilities.DisplayError(ex);
			}
		}

		/// <summary>
		/// Returns the first activity designer flagged WasMouseOverOnDrag and caches it in
		/// _dropTargetContainer. When none is flagged, the earlier cached value is returned, which
		/// is null until one is found.
		/// </summary>
		internal object DropTargetContainer
		{
			get
			{
				foreach (ProcessActivityDesigner pad in _activityDesigners)
				{
					if (pad.WasMouseOverOnDrag)
					{
						_dropTargetContainer = pad;
						break;
					}
				}
				return _dropTargetContainer;
			}
		}

		internal DesignerGrid DesignerGrid
		{
			get
			{
				return this._grid;
			}
		}

		/// <summary>
		/// Null when View is not a ProcessView.
		/// </summary>
		internal ProcessView ProcessView
		{
			get
			{
				return View as ProcessView;
			}
		}

		internal List<ProcessActivityDesigner> ActivityDesigners
		{
			get
			{
				return this._activityDesigners;
			}
		}

		internal ProcessActivityDesignerLayoutData ActivityLayoutData
		{
			get
			{
				return this._activityLayoutData;
			}
		}

		#region Private Methods and Properties
		/// <summary>
		/// Opens property wizards for the primary selected object when it is an activity, event or
		/// line with a wizard definition. With no primary object, or one without a wizard
		/// definition, it falls back to the process properties.
		/// </summary>
		internal void ShowProperties()
		{
			try
			{
				if (View.Guid.ToString("B") == ProcessView.Process.CurrentView.Guid.ToString("B"))
				{
					if (this._primarySelectedObject != null)
					{
						// One wizard instance is created per property wizard definition. The
						// wizard, its initialize args and its target are added at the same index,
						// so the three arrays passed to RunWizard stay parallel.
						if (this._primarySelectedObject is ProcessActivityDesigner &&
							(this._primarySelectedObject as ProcessActivityDesigner).Activity.WizardDefinition != null)
						{
							List<IPropertyWizard> wizards = new List<IPropertyWizard>();
							List<object> initializeArgsList = new List<object>();
							List<IK2Object> toInitializeList = new List<IK2Object>();

							foreach (PropertyWizardDefinition propertyWizardDefinition in (this._primarySelectedObject as ProcessActivityDesigner).Activity.WizardDefinition.PropertyWizardDefinitions)
							{
								wizards.Add(propertyWizardDefinition.CreateInstance());
								initializeArgsList.Add(new WizardInitializeArgs((this._primarySelectedObject as ProcessActivityDesigner).Activity, false, 0));
								toInitializeList.Add((this._primarySelectedObject as ProcessActivityDesigner).Activity);
							}

							// With a wizard definition but no property wizard definitions, nothing
							// opens and there is no fallback to the process properties.
							if (wizards.Count > 0)
							{
								RunWizard(wizards.ToArray(), initializeArgsList.ToArray(), toInitializeList.ToArray(), false, default(System.Windows.Point), false, false);
							}
						}
						else if (this._primarySelectedObject is ProcessEventDesigner &&
							(this._primarySelectedObject as ProcessEventDesigner).Event.WizardDefinition != null)
						{
							List<IPropertyWizard> wizards = new List<IPropertyWizard>();
							List<object> initializeArgsList = new List<object>();
							List<IK2Object> toInitializeList = new List<IK2Object>();

							foreach (PropertyWizardDefinition propertyWizardDefinition in (this._primarySelectedObject as ProcessEventDesigner).Event.WizardDefinition.PropertyWizardDefinitions)
							{
								wizards.Add(propertyWizardDefinition.CreateInstance());
								initializeArgsList.Add(new WizardInitializeArgs((this._primarySelectedObject as ProcessEventDesigner).Event, false, 0));
								toInitializeList.Add((this._primarySelectedObject as ProcessEventDesigner).Event);
							}

							if (wizards.Count > 0)
							{
								RunWizard(wizards.ToArray(), initializeArgsList.ToArray(), toInitializeList.ToArray(), false, default(System.Windows.Point), false, false);
							}
						}
						else if (this._primarySelectedObject is ProcessLineDesigner &&
							(this._primarySelectedObject as ProcessLineDesigner).Line.WizardDefinition != null)
						{
							List<IPropertyWizard> wizards = new List<IPropertyWizard>();
							List<object> initializeArgsList = new List<object>();
							List<IK2Object> toInitializeList = new List<IK2Object>();

							foreach (PropertyWizardDefinition propertyWizardDefinition in (this._primarySelectedObject as ProcessLineDesigner).Line.WizardDefinition.PropertyWizardDefinitions)
							{
								wizards.Add(propertyWizardDefinition.CreateInstance());
								// Line wizards get LineWizardInitializeArgs, which carries the
								// line's start and finish activities, instead of
								// WizardInitializeArgs.
								initializeArgsList.Add(new LineWizardInitializeArgs((this._primarySelectedObject as ProcessLineDesigner).Line,
									false, (this._primarySelectedObject as ProcessLineDesigner).Line.StartActivity, (this._primarySelectedObject as ProcessLineDesigner).Line.FinishActivity));
								toInitializeList.Add((this._primarySelectedObject as ProcessLineDesigner).Line);
							}

							if (wizards.Count > 0)
							{
								RunWizard(wizards.ToArray(), initializeArgsList.ToArray(), toInitializeList.ToArray(), false, default(System.Windows.Point), false, false);
							}
						}
						else
						{
							ShowProcessProperties();
						}
					}
					else
					{
						ShowProcessProperties();
					}
				}
			}
			catch (Exception ex)
			{
				Utilities.DisplayError(ex);
			}
		}

		/// <summary>
		/// Builds one wizard per property wizard definition of the process and runs them together.
		/// Nothing happens when the process has no wizard definition or the view is not current.
		/// </summary>
		private void ShowProcessProperties()
		{
			if (View.Guid.ToString("B") == ProcessView.Process.CurrentView.Guid.ToString("B"))
			{
				if (base.View.Process.WizardDefinition != null)
				{
					List<IPropertyWizard> wizards = new List<IPropertyWizard>();
					List<object> initializeArgsList = new List<object>();
					List<IK2Object> toInitializeList = new List<IK2Object>();

					foreach (PropertyWizardDefinition propertyWizardDefinition in base.View.Process.WizardDefinition.PropertyWizardDefinitions)
					{
						wizards.Add(propertyWizardDefinition.CreateInstance());
						initializeArgsList.Add(new WizardInitializeArgs(base.View.Process, false, 0));
						toInitializeList.Add(base.View.Process);
					}

					if (wizards.Count > 0)
					{
						RunWizard(wizards.ToArray(), initializeArgsList.ToArray(), toInitializeList.ToArray(), false, default(System.Windows.Point), false, false);
					}
				}
			}
		}

		/// <summary>
		/// When the FilterProperties app setting is present, with any value, every property is
		/// kept. Otherwise only GridSize and CanvasSize remain; for example, a dictionary holding
		/// Name, GridSize and CanvasSize loses only Name.
		/// </summary>
		protected override void OnPostFilterProperties(IDictionary properties)
		{
			if (ConfigurationManager.AppSettings["FilterProperties"] != null)
			{
				return;
			}

			// Keys are collected first and removed afterwards because the dictionary cannot be
			// changed while it is being enumerated.
			List<string> toRemove = new List<string>();

			foreach (DictionaryEntry de in properties)
			{
				string pName = de.Key as string;
				if (pName != "GridSize" && pName != "CanvasSize")
				{
					toRemove.Add(pName);
				}
			}

			foreach (string p in toRemove)
			{
				properties.Remove(p);
			}
			toRemove.Clear();
			toRemove = null;
		}

		/// <summary>
		/// Removing and re-adding the designer moves it to the end of its panel's children, which
		/// draws it above its siblings unless ZIndex says otherwise. It also moves to index 0 of
		/// _activityDesigners, so the list keeps the front-most designer first. The parent must be
		/// a Panel or the cast throws.
		/// </summary>
		internal void BringActivityToFront(ProcessActivityDesigner processActivityDesigner)
		{
			Panel p = (Panel)processActivityDesigner.Parent;
			p.Children.Remove(processActivityDesigner);
			p.Children.Add(processActivityDesigner);
			this._activityDesigners.Remove(processActivityDesigner);
			this._activityDesigners.Insert(0, processActivityDesigner);
		}
		#endregion
		#endregion
	}
}
