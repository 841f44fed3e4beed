namespace SourceCode.Workflow.Design
{
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.ComponentModel;
	using System.ComponentModel.Design;
	using System.Drawing;
	using System.Windows.Forms;

	using SourceCode.Configuration;
	using SourceCode.Workflow.Authoring;
	using SourceCode.Workflow.Authoring.Design;
	using SourceCode.Framework;
	using SourceCode.Framework.Design;
	using SourceCode.Framework.Deployment;
	using ClipBoardFormats = SourceCode.Workflow.Authoring.Design.ClipBoardFormats;

	using System.Collections;

	/// <summary>
	/// Represents the combination of data needed to display a process using the ProcessView style graphical format.
	/// </summary>
	[ConfigurationName("ProcessView")]
	[SourceCode.Framework.DisplayName("SourceCode.Workflow.Properties.Resources", "ProcessViewDisplayName", typeof(ProcessView))]
	[SourceCode.Framework.Description("SourceCode.Workflow.Properties.Resources", "ProcessViewDescription", typeof(ProcessView))]
	[Designer("SourceCode.Workflow.VisualDesigners.ProcessDesigner, SourceCode.Workflow.VisualDesigners, Version=4.0.0.0, Culture=neutral, PublicKeyToken=16a2c5aaaa1b130d", typeof(IDesigner))]
	public class ProcessView : WorkflowView
	{
		#region Constructor

		public ProcessView()
		{
			// Grid and lines start visible, with a 16x16 grid and a 2000x2000 canvas. OnSave omits
			// the visibility flags while they are true.
			_isGridVisible = true;
			_showLines = true;
			_gridSize = new Size(16, 16);
			_canvasSize = DefaultCanvasSize;
		}
		#endregion

		#region Disposable

		/// <summary>
		/// Releases the layout data collections and detaches all subscribers.
		/// </summary>
		/// <param name="disposing"></param>
		protected override void Dispose(bool disposing)
		{
			// Repeated Dispose calls return here and do nothing.
			if (IsDisposed) return;
			if (disposing)
			{
				if (_activitiesLayoutData != null)
					_activitiesLayoutData.Dispose();
				if (_linesLayoutData != null)
					_linesLayoutData.Dispose();
				if (_notesLayoutData != null)
					_notesLayoutData.Dispose();
			}
			// The fields and events are cleared even when disposing is false, so the lazy getters
			// would build fresh empty collections and no subscriber stays referenced from this
			// view.
			_activitiesLayoutData = null;
			_linesLayoutData = null;
			_notesLayoutData = null;
			// Clearing the events drops the references this view holds to its handlers.
			LineToggle = null;
			ConnectActivities = null;
			CollectCopyToggle = null;
			QueryCommandToggleLine = null;
			QueryCommandToggleCollectCopy = null;
			QueryCommandConnectActivities = null;
			base.Dispose(disposing);
		}

		#endregion

		#region Image

		/// <summary>
		/// Property which provides the image for the ProcessView
		/// </summary>
		/// <returns></returns>
		protected override K2Image CreateImage()
		{
			return new K2Image(Resources.ProcessView);
		}
		#endregion

		#region ProcessView logic

		/// <summary>
		/// Event fired when the commands that handles the line are invoked.
		/// This would be the command ID StandardCommandIdentifiers.ToggleLineCommand.
		/// </summary>
		public event EventHandler<ViewCommandEventArgs> LineToggle;
		/// <summary>
		/// Event that fires when the command to connect activities is called, 
		/// this would be command StandardCommandIdentifiers.ConnectActivitiesCommand.
		/// </summary>
		public event EventHandler<ViewCommandEventArgs> ConnectActivities;
		/// <summary>
		/// Event which fires when the command StandardCommandIdentifiers.ToggleCollectCopyCommand is called.
		/// </summary>
		public event EventHandler<ViewCommandEventArgs> CollectCopyToggle;

		/// <summary>
		/// The query result of the query to see if the line commands would be allowed.
		/// </summary>
		protected QueryCommandResult ToggleLineResult = QueryCommandResult.Enabled | QueryCommandResult.Visible;
		/// <summary>
		/// The query result of the query to see if the collect to copy commands would be allowed.
		/// </summary>
		protected QueryCommandResult ToggleCollectCopyResult = QueryCommandResult.Enabled | QueryCommandResult.Visible;


		/// <summary>
		/// This event fires when the command to toggle the line is called.
		/// </summary>
		public event EventHandler<ViewQueryCommandEventArgs> QueryCommandToggleLine;
		/// <summary>
		/// This invokes the method that fires the toggle line query comamnd.
		/// </summary>
		/// <param name="e"></param>
		/// <returns></returns>
		protected virtual QueryCommandResult OnQueryCommandToggleLine(ViewQueryCommandEventArgs e)
		{
			// Subscribers may set CancelCommand to disable the command. Otherwise the stored
			// result is returned, which includes the Checked state flipped by OnToggleLine.
			if (QueryCommandToggleLine != null)
				QueryCommandToggleLine(this, e);
			if (e.CancelCommand)
				return QueryCommandResult.Disabled;
			return ToggleLineResult;
		}

		/// <summary>
		/// This event fires when the command to toggle the collect and copy is called.
		/// </summary>
		public event EventHandler<ViewQueryCommandEventArgs> QueryCommandToggleCollectCopy;
		/// <summary>
		/// This invokes the method that fires the toggle collect / create a copy query comamnd.
		/// </summary>
		/// <param name="e"></param>
		/// <returns></returns>
		protected virtual QueryCommandResult OnQueryCommandToggleCollectCopy(ViewQueryCommandEventArgs e)
		{
			// Subscribers may set CancelCommand, which returns Disabled. Otherwise the stored
			// result is returned, including the Checked state flipped by OnToggleCollectCopy.
			if (QueryCommandToggleCollectCopy != null)
				QueryCommandToggleCollectCopy(this, e);
			if (e.CancelCommand)
				return QueryCommandResult.Disabled;
			return ToggleCollectCopyResult;
		}

		/// <summary>
		/// This event fires when the command to connect activities is called.
		/// This is when there are at least two activities selected.
		/// </summary>
		public event EventHandler<ViewQueryCommandEventArgs> QueryCommandConnectActivities;
		/// <summary>
		/// This invokes the method that fires the QueryCommandConnectActivities event.
		/// </summary>
		/// <param name="e"></param>
		/// <returns></returns>
		protected virtual QueryCommandResult OnQueryCommandConnectActivities(ViewQueryCommandEventArgs e)
		{
			// Subscribers may cancel the command. Otherwise it is enabled only when at least two
			// activities are selected, since a connection needs two ends.
			if (QueryCommandConnectActivities != null)
				QueryCommandConnectActivities(this, e);
			if (e.CancelCommand)
				return QueryCommandResult.Disabled;
			int selectedActivities = 0;
			if (Selection != null)
			{
				foreach (object item in Selection.GetSelectedComponents())
				{
					if (item is Activity)
						selectedActivities++;
				}
			}

			// Zero or one selected activity gives Disabled.
			if (selectedActivities > 1)
				return QueryCommandResult.Enabled | QueryCommandResult.Visible;
			return QueryCommandResult.Disabled;
		}

		/// <summary>
		/// Executes the commands that are specific to the process view.
		/// </summary>
		/// <param name="commandId"></param>
		/// <returns></returns>
		public override bool ExecuteCommand(CommandID commandId)
		{
			// Each command gets fresh arguments and reports its handler's Handled flag. Ids not
			// matched here fall through to the base class.
			if (commandId.Equals(StandardCommandIdentifiers.ToggleLineCommand))
			{
				ViewCommandEventArgs toggleLineArgs = new ViewCommandEventArgs(commandId);
				OnToggleLine(toggleLineArgs);
				return toggleLineArgs.Handled;
			}
			if (commandId.Equals(StandardCommands.Delete))
			{
				// The delete arguments start with an empty object list. OnDelete works from the
				// current selection.
				DeleteCommandEventArgs deleteArgs = new DeleteCommandEventArgs(commandId, new List<K2Object>());
				OnDelete(deleteArgs);
				return deleteArgs.Handled;
			}
			if (commandId.Equals(StandardCommandIdentifiers.ToggleCollectCopyCommand))
			{
				ViewCommandEventArgs collectCopyArgs = new ViewCommandEventArgs(commandId);
				OnToggleCollectCopy(collectCopyArgs);
				return collectCopyArgs.Handled;
			}
			if (commandId.Equals(StandardCommandIdentifiers.ConnectActivitiesCommand))
			{
				ViewCommandEventArgs connectArgs = new ViewCommandEventArgs(commandId);
				OnConnectActivities(connectArgs);
				return connectArgs.Handled;
			}
			if (commandId.Equals(StandardCommandIdentifiers.RotateLabelRight))
			{
				ViewCommandEventArgs rotateRightArgs = new ViewCommandEventArgs(commandId);
				OnRotateLabelRight(rotateRightArgs);
				return rotateRightArgs.Handled;
			}
			if (commandId.Equals(StandardCommandIdentifiers.RotateLabelLeft))
			{
				ViewCommandEventArgs rotateLeftArgs = new ViewCommandEventArgs(commandId);
				OnRotateLabelLeft(rotateLeftArgs);
				return rotateLeftArgs.Handled;
			}
			return base.ExecuteCommand(commandId);
		}

		/// <summary>
		/// Returns the status of the commands that are specific to the process view.
		/// </summary>
		/// <param name="commandId"></param>
		/// <returns></returns>
		public override QueryCommandResult QueryCommandStatus(CommandID commandId)
		{
			if (commandId.Equals(StandardCommandIdentifiers.ToggleLineCommand))
				return OnQueryCommandToggleLine(new ViewQueryCommandEventArgs(commandId));
			if (commandId.Equals(StandardCommandIdentifiers.ToggleCollectCopyCommand))
				return OnQueryCommandToggleCollectCopy(new ViewQueryCommandEventArgs(commandId));
			if (commandId.Equals(StandardCommandIdentifiers.ConnectActivitiesCommand))
				return OnQueryCommandConnectActivities(new ViewQueryCommandEventArgs(commandId));
			// The label rotation commands are enabled when any selected item is a Line. Otherwise
			// the base class decides.
			if (commandId.Equals(StandardCommandIdentifiers.RotateLabelLeft) || commandId.Equals(StandardCommandIdentifiers.RotateLabelRight))
			{
				if (Selection != null)
				{
					foreach (object component in Selection.GetSelectedComponents())
					{
						if (component is Line)
							return QueryCommandResult.Enabled | QueryCommandResult.Visible;
					}
				}
			}
			return base.QueryCommandStatus(commandId);
		}

		/// <summary>
		/// Supports the view grid command.
		/// </summary>
		/// <param name="e"></param>
		/// <returns></returns>
		protected override QueryCommandResult OnQueryCommandViewGrid(ViewQueryCommandEventArgs e)
		{
			return QueryCommandResult.Enabled | QueryCommandResult.Visible;
		}

		/// <summary>
		/// Toggles the visibility of the grid.
		/// </summary>
		/// <param name="e"></param>
		protected override void OnViewGrid(ViewCommandEventArgs e)
		{
			base.OnViewGrid(e);
			// The grid visibility is flipped after the base handling runs.
			IsGridVisible = !IsGridVisible;
			e.Handled = true;
		}

		///<summary>
		/// Supports the select all standard command.
		/// This will select all activities and lines within the process that is being displayed.
		///</summary>
		/// <param name="e"></param>
		/// <returns></returns>

		protected override QueryCommandResult OnQueryCommandSelectAll(ViewQueryCommandEventArgs e)
		{
			return QueryCommandResult.Enabled | QueryCommandResult.Visible;
		}
		/// <summary>
		/// Invokes the select all operation.
		/// </summary>
		/// <param name="e"></param>
		protected override void OnSelectAll(ViewCommandEventArgs e)
		{
			base.OnSelectAll(e);
			// Only activities and lines are selected, and this replaces any existing selection.
			List<Object> objects = new List<Object>();

			foreach (Activity activity in Process.Activities)
			{
				objects.Add(activity);
			}
			foreach (Line line in Process.Lines)
			{
				objects.Add(line);
			}
			Selection.SetSelectedComponents(objects, SelectionTypes.Replace);

			e.Handled = true;
		}
		/// <summary>
		/// Supports the align command.
		/// </summary>
		/// <param name="e"></param>
		/// <returns></returns>
		protected override QueryCommandResult OnQueryCommandAligned(AlignViewQueryCommandEventArgs e)
		{
			// Alignment requires the base to report Visible and the primary selection to be an
			// Activity.
			if (((base.OnQueryCommandAligned(e) & QueryCommandResult.Visible) == QueryCommandResult.Visible) && 
				Selection != null && Selection.PrimarySelection is Activity)
			{
				int activityCount = 0;
				foreach (Object component in Selection.GetSelectedComponents())
				{
					if (component is Activity)
						activityCount++;
				}


				//if theres morethan one activity selected
				if (activityCount > 1)
					return QueryCommandResult.Enabled | QueryCommandResult.Visible;
				//if theres only one activity and it is aligned to the grid
				else if (activityCount == 1 && e.Alignment == Alignment.Grid)
					return QueryCommandResult.Enabled | QueryCommandResult.Visible;
			}
			// The command stays visible even when it is disabled.
			return QueryCommandResult.Disabled | QueryCommandResult.Visible;

		}
		/// <summary>
		/// Gets the closes point to the specified grid.
		/// </summary>
		/// <param name="point"></param>
		/// <param name="gridSize"></param>
		/// <returns></returns>
		private static Point GetGridSnapPosition(Point point, Size gridSize)
		{
			// Integer division truncates, so a point moves to the grid line at or before it rather
			// than the nearest one. For example, (37, 50) on a 16x16 grid becomes (32, 48). A
			// coordinate between -15 and 15 maps to 0. Convert.ToInt32 receives an int here, so it
			// does not round.
			int gridWidth = Convert.ToInt32(point.X / gridSize.Width) * gridSize.Width;
			int gridHeight = Convert.ToInt32(point.Y / gridSize.Height) * gridSize.Height;

			Point gridPoint = new Point(gridWidth, gridHeight);
			return gridPoint;
		}

		/// <summary>
		/// Supports horizontal space increase
		/// </summary>
		/// <param name="e"></param>
		/// <returns></returns>
		protected override QueryCommandResult OnQueryCommandHorizSpaceIncrease(ViewQueryCommandEventArgs e)
		{
			QueryCommandResult result = base.OnQueryCommandHorizSpaceIncrease(e);

			// A cancel only changes the interim result here. HasSelection below can still override
			// it.
			if (e.CancelCommand)
				result = QueryCommandResult.Disabled;

			if (this.HasSelection)
				result = QueryCommandResult.Enabled | QueryCommandResult.Visible;
			
			// The command is enabled whenever the primary selection is an Activity, which means at
			// least one activity is counted.
			if ((result & QueryCommandResult.Visible) == QueryCommandResult.Visible && Selection.PrimarySelection is Activity)
			{
				int activityCount = 0;
				
				foreach (Object component in Selection.GetSelectedComponents())
				{
					if(component is Activity)
						activityCount++;
				}

				if (activityCount >= 1)
					return QueryCommandResult.Enabled | QueryCommandResult.Visible;
			}
			return QueryCommandResult.Disabled | QueryCommandResult.Visible;
		}
		/// <summary>
		/// Increases the distance off the x axis between selected activities,
		/// so that they occupy more of the horizontal space.
		/// </summary>
		/// <param name="e"></param>
		protected override void OnHorizSpaceIncrease(ViewCommandEventArgs e)
		{
			base.OnHorizSpaceIncrease(e);

			foreach (Object component in Selection.GetSelectedComponents())
			{
				if (component is Activity)
				{
					ProcessViewActivityLayoutData viewData = ActivityLayoutData(component as Activity);
					// The activity moves 100 to the right only if its right edge still stays
					// inside the canvas afterwards. For example, with X=1800, width 120 and canvas
					// width 2000, the check is 1800+120+100=2020, which is not less than 2000, so
					// the activity does not move. Each activity is tested on its own, so some may
					// move while others stay.
					if (viewData.Location.X + viewData.UserSize.Width + 100 < CanvasSize.Width)
					{
						viewData.Location = new Point(viewData.Location.X + 100, viewData.Location.Y);
					}
				}
			}

			e.Handled = true;
		}
		/// <summary>
		/// Checks to see if horizontal spacing can be decreased between selected activities.
		/// </summary>
		/// <param name="e"></param>
		/// <returns></returns>
		protected override QueryCommandResult OnQueryCommandHorizSpaceDecrease(ViewQueryCommandEventArgs e)
		{
			QueryCommandResult result = base.OnQueryCommandHorizSpaceDecrease(e);
			// A subscriber cancel is final here, unlike the horizontal increase query.
			if (e.CancelCommand)
				return QueryCommandResult.Disabled;

			if (this.HasSelection)
				result = QueryCommandResult.Enabled | QueryCommandResult.Visible;
				
			// The command is enabled only when the primary selection is an Activity.
			if ((result & QueryCommandResult.Visible) == QueryCommandResult.Visible && Selection.PrimarySelection is Activity)
			{
				int activityCount = 0;
				foreach (Object component in Selection.GetSelectedComponents())
				{
					if (component is Activity)
						activityCount++;
				}

				if (activityCount >= 1)
					return QueryCommandResult.Enabled | QueryCommandResult.Visible;
			}
			return QueryCommandResult.Disabled | QueryCommandResult.Visible;
		}
		/// <summary>
		/// Decreases the horizontal spacing between selected activities.
		/// </summary>
		/// <param name="e"></param>
		protected override void OnHorizSpaceDecrease(ViewCommandEventArgs e)
		{
			base.OnHorizSpaceDecrease(e);

			foreach (Object component in Selection.GetSelectedComponents())
			{
				if (component is Activity)
				{
					ProcessViewActivityLayoutData viewData = ActivityLayoutData(component as Activity);

					//if THE LOCATION OF THE activity - 100 is bigger than 0
					if (viewData.Location.X - 100 > 0)
					{
						viewData.Location = new Point(viewData.Location.X - 100, viewData.Location.Y);
					}
				}
			}

			e.Handled = true;

		}
		/// <summary>
		/// Checks to see if vertical spacing can be decreased between selected activities.
		/// </summary>
		/// <param name="e"></param>
		/// <returns></returns>
		protected override QueryCommandResult OnQueryCommandVertSpaceDecrease(ViewQueryCommandEventArgs e)
		{
			QueryCommandResult result = base.OnQueryCommandVertSpaceDecrease(e);

			if (e.CancelCommand)
				return QueryCommandResult.Disabled;

			if (this.HasSelection)
			{
				// The command is enabled as soon as any selected item is an Activity. Otherwise
				// the base result stands.
				foreach (Object component in Selection.GetSelectedComponents())
				{
					if (component is Activity)
						return QueryCommandResult.Enabled | QueryCommandResult.Visible;
				}
			}
			return result;
		}
		/// <summary>
		/// Decreases the vertical spacing between selected activities.
		/// </summary>
		/// <param name="e"></param>
		protected override void OnVertSpaceDecrease(ViewCommandEventArgs e)
		{
			base.OnVertSpaceDecrease(e);

			foreach (Object component in Selection.GetSelectedComponents())
			{
				if (component is Activity)
				{
					ProcessViewActivityLayoutData viewData = ActivityLayoutData((Activity)component);

					//if THE LOCATION OF THE activity - 23 is bigger than 0
					if (viewData.Location.Y-23 > 0)
					{
						viewData.Location = new Point(viewData.Location.X, viewData.Location.Y - 23);
					}
				}
			}
		}
		/// <summary>
		/// Property to handle the actual rotation of the label 90 degree to the left.
		/// </summary>
		/// <param name="args"></param>
		protected void OnRotateLabelLeft(ViewCommandEventArgs args)
		{
			if (Selection != null)
			{
				foreach (Object viewComponent in Selection.GetSelectedComponents())
				{
					if (viewComponent is Line)
					{
						ProcessViewLineLayoutData layoutData = LineLayoutData((Line)viewComponent);
						// Left rotation steps 0, -90, -180, -270 and then wraps back to 0.
						// Math.Abs also catches +270 reached by right rotation, so mixing
						// directions still ends at 0 instead of growing without bound.
						if (Math.Abs(layoutData.LineRotateAngle) == 270)
							layoutData.LineRotateAngle = 0;
						else
							layoutData.LineRotateAngle = (layoutData.LineRotateAngle - 90);
						args.Handled = true;
					}
				}
			}
		}
		/// <summary>
		/// Property to handle the actual rotation of the label 90 degree to the right.
		/// </summary>
		/// <param name="args"></param>
		protected void OnRotateLabelRight(ViewCommandEventArgs args)
		{
			if (Selection != null)
			{
				foreach (Object viewComponent in Selection.GetSelectedComponents())
				{
					if (viewComponent is Line)
					{
						ProcessViewLineLayoutData layoutData = LineLayoutData((Line)viewComponent);
						// Right rotation steps 0, 90, 180, 270 and then wraps back to 0. The Abs
						// check also resets an angle of -270 reached by left rotation.
						if (Math.Abs(layoutData.LineRotateAngle) == 270)
							layoutData.LineRotateAngle = 0;
						else
							layoutData.LineRotateAngle = (layoutData.LineRotateAngle + 90);
						args.Handled = true;
					}
				}

			}
		}
		/// <summary>
		/// Supports the vertical space increase of the activities
		/// </summary>
		/// <param name="e"></param>
		protected override void OnVertSpaceIncrease(ViewCommandEventArgs e)
		{
			base.OnVertSpaceIncrease(e);

			foreach (Object component in Selection.GetSelectedComponents())
			{
				if (component is Activity)
				{
					ProcessViewActivityLayoutData viewData = ActivityLayoutData((Activity)component);
					//if the moved activity still fits within the canvas
					if (viewData.Location.Y + viewData.UserSize.Height + 23 < CanvasSize.Height)
					{
						viewData.Location = new Point(viewData.Location.X, (viewData.Location.Y + 23));
					}
				}
			}
		}
		/// <summary>
		/// Sizes the selected objects
		/// </summary>
		/// <param name="e"></param>
		protected override void OnSizeControl(SizingViewCommandEventArgs e)
		{
			base.OnSizeControl(e);
			if (e.Sizing == Sizing.Width || e.Sizing == Sizing.Height || e.Sizing == Sizing.Both)
			{
				if (HasSelection && Selection != null)
				{
					ICollection pComponents = Selection.GetSelectedComponents();

					// The size to copy comes from the primary selection if it is an Activity,
					// otherwise from the first Activity in the selection. OnQueryCommandSizing
					// enables the command only when at least two activities are selected.
					Activity newPrimary = null;
					if (Selection.PrimarySelection is Activity)
					{
						newPrimary = (Activity)Selection.PrimarySelection;
					}
					else
					{
						foreach (Object component in pComponents)
						{
							if (component is Activity)
							{
								newPrimary = (Activity)component;
								break;
							}
						}
					}

					Size primarySize = ActivityLayoutData(newPrimary).UserSize;
					foreach (Object component in pComponents)
					{
						if (component is Activity)
						{
							ProcessViewActivityLayoutData viewData = ActivityLayoutData((Activity)component);
							if (e.Sizing == Sizing.Width)
							{
								viewData.UserSize = new Size(primarySize.Width, viewData.UserSize.Height);
							}
							else if (e.Sizing == Sizing.Height)
							{
								viewData.UserSize = new Size(viewData.UserSize.Width, primarySize.Height);
							}
							else if (e.Sizing == Sizing.Both)
							{
								viewData.UserSize = new Size(primarySize.Width, primarySize.Height);
							}
						}
					}
				}
			}
		}
		/// <summary>
		/// Retrieve all the collection of Sited Child Components (of this class) that is at able to be at design time.
		/// </summary>
		/// 
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public override System.ComponentModel.ComponentCollection SitedChildren
		{
			// An empty collection is returned, so the design surface sites no child components for
			// this view.
			get { return new System.ComponentModel.ComponentCollection(new System.ComponentModel.IComponent[0]); }
		}

		/// <summary>
		/// Supports the aligning of activities
		/// </summary>
		/// <param name="e"></param>
		protected override void OnAlign(AlignViewCommandEventArgs e)
		{
			base.OnAlign(e);
			// The primary selection must be an Activity. OnQueryCommandAligned only enables
			// alignment in that case.
			Activity primaryActivity = Selection.PrimarySelection as Activity;
			ProcessViewActivityLayoutData primaryActivityData = ActivityLayoutData(primaryActivity);

			switch (e.Alignment)
			{
				case Alignment.Bottom:
					foreach (Object component in Selection.GetSelectedComponents())
					{
						if (component is Activity && component != primaryActivity)
						{
							ProcessViewActivityLayoutData childActivityData = ActivityLayoutData(component as Activity);
							// The bottom edges line up: for example, a primary at Y=100 with
							// height 60 puts a child of height 40 at Y=120.
							childActivityData.Location = new Point(childActivityData.Location.X, primaryActivityData.Location.Y + primaryActivityData.UserSize.Height - childActivityData.UserSize.Height);
						}
					}
					break;
				case Alignment.Center:
					foreach (Object component in Selection.GetSelectedComponents())
					{
						if (component is Activity && component != primaryActivity)
						{
							ProcessViewActivityLayoutData childActivityData = ActivityLayoutData(component as Activity);
							// Horizontal centres line up using integer halves. For example, a
							// primary at X=100 with width 80 and a child of width 50 gives
							// 100+40-25=115.
							childActivityData.Location = new Point(primaryActivityData.Location.X + primaryActivityData.UserSize.Width / 2 - childActivityData.UserSize.Width / 2, childActivityData.Location.Y);
						}
					}
					break;
				case Alignment.Left:
					foreach (Object component in Selection.GetSelectedComponents())
					{
						if (component is Activity && component != primaryActivity)
						{
							ProcessViewActivityLayoutData childActivityData = ActivityLayoutData(component as Activity);
							childActivityData.Location = new Point(primaryActivityData.Location.X, childActivityData.Location.Y);
						}
					}
					break;
				case Alignment.Right:
					foreach (Object component in Selection.GetSelectedComponents())
					{
						if (component is Activity && component != primaryActivity)
						{
							ProcessViewActivityLayoutData childActivityData = ActivityLayoutData((Activity)component);
							// Right edges line up. For example, a primary at X=100 with width 80
							// and a child of width 50 gives X=130.
							childActivityData.Location = new Point(primaryActivityData.Location.X + primaryActivityData.UserSize.Width - childActivityData.UserSize.Width, childActivityData.Location.Y);
						}
					}
					break;
				case Alignment.Top:
					foreach (Object component in Selection.GetSelectedComponents())
					{
						if (component is Activity && component != primaryActivity)
						{
							ProcessViewActivityLayoutData childActivityData = ActivityLayoutData((Activity)component);
							childActivityData.Location = new Point(childActivityData.Location.X, primaryActivityData.Location.Y);
						}
					}
					break;
				case Alignment.Middle:
					foreach (Object component in Selection.GetSelectedComponents())
					{
						if (component is Activity && component != primaryActivity)
						{
							ProcessViewActivityLayoutData childActivityData = ActivityLayoutData((Activity)component);
							childActivityData.Location = new Point(childActivityData.Location.X, primaryActivityData.Location.Y + primaryActivityData.UserSize.Height / 2 - childActivityData.UserSize.Height / 2);
						}
					}
					break;
				// Unlike the other cases, Grid also moves the primary activity, because every
				// selected activity snaps to the grid on its own.
				case Alignment.Grid:
					foreach (Object component in Selection.GetSelectedComponents())
					{
						if (component is Activity)
						{
							ProcessViewActivityLayoutData childActivityData = ActivityLayoutData((Activity)component);
							childActivityData.Location = GetGridSnapPosition(childActivityData.Location, GridSize);
						}
					}
					break;
			}
			e.Handled = true;
		}
		/// <summary>
		/// Property which allows the visibility of the grid to be toggled.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		void ToggleGrid(object sender, EventArgs e)
		{
			ExecuteCommand(StandardCommands.ShowGrid);
		}

		/// <summary>
		/// Property which toggles the visibility of the lines.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		void ToggleLines(object sender, EventArgs e)
		{
			ShowLines = !ShowLines;
		}
		/// <summary>
		/// Gets the list of designer verbs that can be accessed via the verb menu.
		/// </summary>
		public override WorkflowDesignerVerbCollection Verbs
		{
			get
			{
				WorkflowDesignerVerbCollection col = base.Verbs;

				// The grid verb appears when a Line or the Process is the primary selection. The
				// lines verb appears for any non-empty selection.
				bool line = Selection.PrimarySelection is Line;
				bool process = Selection.PrimarySelection is Process;

				if (line || process)
				{
					WorkflowDesignerVerb verb = new WorkflowDesignerVerb(Resources.ToggleGridDesignerVerb, new EventHandler(ToggleGrid), WorkflowDesignerVerbGroups.ShowGroup);
					verb.Checked = this.IsGridVisible;
					col.Add(verb);
				}
				if (Selection.SelectionCount >= 1)
				{
					WorkflowDesignerVerb verb = new WorkflowDesignerVerb(Resources.ToggleLinesDesignerVerb, new EventHandler(ToggleLines), WorkflowDesignerVerbGroups.ShowGroup);
					verb.Checked = this.ShowLines;
					col.Add(verb);
				}

				return col;
			}
		}

		/// <summary>
		/// this event is fired when the command to rearrange / rotate the line is called.
		/// </summary>
		protected virtual void OnToggleLine(ViewCommandEventArgs e)
		{
			// The Checked flag is flipped before the event is raised, so subscribers and later
			// queries see the new state.
			if ((ToggleLineResult & QueryCommandResult.Checked) == QueryCommandResult.Checked)
				ToggleLineResult &= ~QueryCommandResult.Checked;
			else
				ToggleLineResult |= QueryCommandResult.Checked;

			if (LineToggle != null)
				LineToggle(this, e);
			e.Handled = true;
		}
		/// <summary>
		/// Fires the event to allow the connection of the activities.
		/// </summary>
		/// <param name="args"></param>
		protected virtual void OnConnectActivities(ViewCommandEventArgs args)
		{
			if (ConnectActivities != null) 
				ConnectActivities(this, args);
			// The command is marked handled whether or not anyone subscribed.
			args.Handled = true;
		}

		protected virtual void OnToggleCollectCopy(ViewCommandEventArgs args)
		{
			// The Checked flag is flipped first, so subscribers see the new state.
			if ((ToggleCollectCopyResult & QueryCommandResult.Checked) == QueryCommandResult.Checked)
				ToggleCollectCopyResult &= ~QueryCommandResult.Checked;
			else
				ToggleCollectCopyResult |= QueryCommandResult.Checked;

			// Raise the event for whoever has subscribed to the designer.
			if (CollectCopyToggle != null) 
				CollectCopyToggle(this, args);
			args.Handled = true;
		}
		/// <summary>
		/// Turns the current selection within the process view into an object which can be understood by the copy and paste commands.
		/// </summary>
		/// <returns></returns>
		public ViewCopyObject GetCopyObject()
		{
			ICollection selection = Selection.GetSelectedComponents();

			// This list determines both the streams and the guid map, in the same order.
			List<K2Object> items = new List<K2Object>();
			
			foreach (object component in selection)
			{
				// The start activity is never copied, so a process cannot end up with two start
				// activities after a paste. Lines are copied whatever their ends are.
				if (component is Activity || component is Line)
				{
					if (!(component is StartActivity))
						items.Add(component as K2Object);
				}
			}
			// This is a second pass so that every activity is already in items before events are
			// tested against their parent activity.
			foreach (object component in selection)
			{
				if (component is Event && !items.Contains((component as Event).Activity))
					items.Add(component as K2Object);
			}
			List<Stream> streams = new List<Stream>();

			Dictionary<string, string> copiedFrom = new Dictionary<string, string>();
			List<string> synchronizedLines = new List<string>();
			foreach (K2Object item in items)
			{
				PersistableObject copyItem = item.Clone<PersistableObject>();

				// The map is keyed by the original object's guid in "B" format, for example
				// "{xxxxxxxx-...}", and holds the clone's guid as the value. This lets paste
				// re-point references to the new objects. Dictionary.Add throws if the same guid
				// appears twice in the items list.
				copiedFrom.Add(item.Guid.ToString("B"), copyItem.Guid.ToString("B"));

				using (SerializationInfoProvider siProvider = new SerializationInfoProvider())
				{
					// Each stream stays open and is handed to ViewCopyObject.
					MemoryStream stream = new MemoryStream();
					siProvider.Save(copyItem, stream);
					streams.Add(stream);

					if (item is Line)
					{
						// Each entry is "cloneGuid,startActivityGuid,finishActivityGuid". A line
						// with no finish activity records Guid.Empty in the third slot, so the
						// entry always has exactly three comma-separated parts.
						if ((item as Line).FinishActivity != null)
							synchronizedLines.Add(string.Format("{0},{1},{2}", copyItem.Guid.ToString("B"), (item as Line).StartActivity.Guid.ToString("B"), (item as Line).FinishActivity.Guid.ToString("B")));
						else
							synchronizedLines.Add(string.Format("{0},{1},{2}", copyItem.Guid.ToString("B"), (item as Line).StartActivity.Guid.ToString("B"), Guid.Empty.ToString("B")));
					}
				}
			}
			return new ViewCopyObject(streams, copiedFrom, synchronizedLines);
		}

		/// <summary>
		/// Workflow Copy method which allows WorkspaceComponents and K2Objects to be coppied.
		/// </summary>
		/// <param name="e"></param>
		protected override void OnCopy(ViewCommandEventArgs e)
		{
			// if this view is visible, then do something
			if (Process.CurrentView.Guid.ToString("B") == this.Guid.ToString("B"))
			{
				CopyPasteCommandEventArgs cpArgs = new CopyPasteCommandEventArgs(e.CommandID, GetCopyObject());



				base.OnCopy(cpArgs);
				e.Handled = true;
			}
		}

		/// <summary>
		/// Serializes a persistable object into a stream so that it can be used within the copy and paste functionality
		/// </summary>
		/// <param name="persistableObject"></param>
		/// <returns></returns>
		private MemoryStream SerializeObjectForCopy(PersistableObject persistableObject)
		{
			// The caller owns the returned stream. Only the provider is disposed here.
			MemoryStream stream = new MemoryStream();
			using (SerializationInfoProvider siProvider = new SerializationInfoProvider())
			{
				siProvider.Save(persistableObject, stream);
			}

			return stream;
		}
		/// <summary>
		/// Workflow Cut method which allows WorkspaceComponents and K2Objects to be coppied then deleted.
		/// </summary>
		/// <param name="e"></param>
		protected override void OnCut(ViewCommandEventArgs e)
		{
			// Cut acts only on the current view.
			if (Process.CurrentView.Guid.ToString("B") == this.Guid.ToString("B"))
			{
				base.OnCut(e);
				// The copy is taken before DoDelete runs, because both read the current selection.
				// Deleting first would leave nothing to copy.
				CopyPasteCommandEventArgs cpArgs = new CopyPasteCommandEventArgs(e.CommandID, GetCopyObject());
				base.OnCopy(cpArgs);
				DoDelete();
				e.Handled = true;
			}
		}

		/// <summary>
		/// Workflow Delete method which allows WorkspaceComponents and K2Objects to be deleted.
		/// </summary>
		/// <param name="args"></param>
		protected override void OnDelete(ViewCommandEventArgs args)
		{
			// Without a selection, the delete is left unhandled.
			if (this.HasSelection)
			{
				base.OnDelete(args);
				DoDelete();
				args.Handled = true;
			}
		}

		/// <summary>
		/// Method which performs the workflow deletion.
		/// </summary>
		private void DoDelete()
		{
			DesignerTransaction dt = null;

			if (DesignerHost != null)
				dt = DesignerHost.CreateTransaction(Resources.UndoMessage_DeleteObjects);

			try
			{
				// Activities and events are removed in this first pass, and lines only in the
				// second pass below. StartActivity is skipped so the process keeps its start
				// point.
				foreach (Object component in Selection.GetSelectedComponents())
				{
					if (component is Activity && !(component is StartActivity))
					{
						Process.Activities.Remove(component as Activity);
					}
					else if (component is Event)
					{
						(component as Event).Activity.Events.Remove(component as Event);
					}
				}

				// Lines are removed in a separate loop over the same selection, after all
				// activities have been removed.
				foreach (Object component in Selection.GetSelectedComponents())
					if (component is Line)
						Process.Lines.Remove(component as Line);

				if (dt != null)
					dt.Commit();
			}
			catch
			{
				if (dt != null)
					dt.Cancel();// return the object(s) to its original state
				throw;
			}
		}

		/// <summary>
		/// Workflow Paste method which allows WorkspaceComponents and K2Objects to be pasted.
		/// </summary>
		/// <param name="e"></param>
		protected override void OnPaste(ViewCommandEventArgs e)
		{
			// Paste acts only on the current view.
			if (Process.CurrentView.Guid.ToString("B") == this.Guid.ToString("B"))
			{
				base.OnPaste(e);
				e.Handled = true;
			}
		}

		#region Query

		protected override QueryCommandResult OnQueryCommandArrange(ArrangeViewQueryCommandEventArgs e)
		{
			QueryCommandResult result = base.OnQueryCommandArrange(e);

			if (e.CancelCommand)
				return QueryCommandResult.Disabled;
			return result;
		}

		protected override QueryCommandResult OnQueryCommandVertSpaceConcatenate(ViewQueryCommandEventArgs e)
		{
			QueryCommandResult result = base.OnQueryCommandVertSpaceConcatenate(e);

			if (e.CancelCommand)
				return QueryCommandResult.Disabled;
			
			return result;
		}

		/// <summary>
		/// This query will look to see if the vertical space can be increased between items that might be selected.
		/// </summary>
		/// <param name="e"></param>
		/// <returns></returns>
		protected override QueryCommandResult OnQueryCommandVertSpaceIncrease(ViewQueryCommandEventArgs e)
		{
			QueryCommandResult result = base.OnQueryCommandVertSpaceIncrease(e);
			
			if (e.CancelCommand)
				return QueryCommandResult.Disabled;

			if (this.HasSelection)
			{
				// The command is enabled when any selected item is an Activity.
				foreach (Object component in Selection.GetSelectedComponents())
				{
					if (component is Activity)
						return QueryCommandResult.Enabled | QueryCommandResult.Visible;
				}
			}
			return result;

		}

		

		protected override QueryCommandResult OnQueryCommandVertSpaceMakeEqual(ViewQueryCommandEventArgs e)
		{
			QueryCommandResult result = base.OnQueryCommandVertSpaceMakeEqual(e);

			if (e.CancelCommand)
				return QueryCommandResult.Disabled;
			return result;
		}

		protected override QueryCommandResult OnQueryCommandHorizSpaceConcatenate(ViewQueryCommandEventArgs e)
		{
			QueryCommandResult result = base.OnQueryCommandHorizSpaceConcatenate(e);

			if (e.CancelCommand)
				return QueryCommandResult.Disabled; 
			return result;
		}

		protected override QueryCommandResult OnQueryCommandHorizSpaceMakeEqual(ViewQueryCommandEventArgs e)
		{
			if (((base.OnQueryCommandHorizSpaceMakeEqual(e) & QueryCommandResult.Visible) == QueryCommandResult.Visible) && Selection != null && Selection.PrimarySelection is Activity)
			{
				int activityCount = 0;
				// The command is enabled as soon as a second activity is counted. Otherwise the
				// base result is returned.
				foreach (Object component in Selection.GetSelectedComponents())
				{
					if (component is Activity)
						activityCount++;
					// return if there are more that one activity
					if (activityCount > 1)
						return QueryCommandResult.Enabled | QueryCommandResult.Visible;
				}

			}
			return base.OnQueryCommandHorizSpaceMakeEqual(e);

		}

		protected override QueryCommandResult OnQueryCommandCenterVertically(ViewQueryCommandEventArgs e)
		{
			QueryCommandResult result = base.OnQueryCommandCenterVertically(e);
			if (e.CancelCommand)
				return QueryCommandResult.Disabled;
			return result;
		}

		protected override QueryCommandResult OnQueryCommandCenterHorizontally(ViewQueryCommandEventArgs e)
		{
			QueryCommandResult result = base.OnQueryCommandCenterHorizontally(e);
			if (e.CancelCommand)
				return QueryCommandResult.Disabled;
			return result;
		}
	

		protected override QueryCommandResult OnQueryCommandLockControls(ViewQueryCommandEventArgs e)
		{
			QueryCommandResult result = base.OnQueryCommandLockControls(e);
			if (e.CancelCommand)
				return QueryCommandResult.Disabled;
			return result;
		}

		protected override QueryCommandResult OnQueryCommandProperties(ViewQueryCommandEventArgs e)
		{
			QueryCommandResult result = base.OnQueryCommandProperties(e);
			if (e.CancelCommand)
				return QueryCommandResult.Disabled;

			// Properties are always available while something is selected.
			if (this.HasSelection)
				return QueryCommandResult.Enabled | QueryCommandResult.Visible;
			return result;
		}

		/// <summary>
		/// Checks to see if the selected components can be resized.
		/// </summary>
		/// <param name="e"></param>
		/// <returns></returns>
		protected override QueryCommandResult OnQueryCommandSizing(SizingViewQueryCommandEventArgs e)
		{
			QueryCommandResult result = base.OnQueryCommandSizing(e);
			if (e.CancelCommand)
				return QueryCommandResult.Disabled;

			// Resizing needs at least two activities, one of which supplies the size for the
			// others.
			if (this.HasSelection)
			{
				ICollection selection = Selection.GetSelectedComponents();
				int count = 0;
				foreach (Object component in selection)
				{
					if (component is Activity)
						count++;
					if (count > 1)
						return QueryCommandResult.Enabled | QueryCommandResult.Visible;
				}
			}

			return result;
		}

		/// <summary>
		/// This method check to see if the selected components can be grouped.
		/// </summary>
		/// <remarks>
		/// When shapes and connections that belong to the same parent are grouped, the group is a child of the parent of the shapes and 
		/// the connections are children of the group. If a connection is selected from one parent and a shape is selected from another parent, 
		/// a new parent is created by the grouping.
		/// </remarks>
		/// <param name="e"></param>
		/// <returns></returns>
		protected override QueryCommandResult OnQueryCommandGroup(ViewQueryCommandEventArgs e)
		{
			QueryCommandResult result = base.OnQueryCommandGroup(e);

			if (e.CancelCommand)
				return QueryCommandResult.Disabled;
			return result;
		}

		/// <summary>
		/// This method check to see if the selected components can be ungrouped.
		/// </summary>
		/// <remarks>
		/// Enables the user to ungroup the selected shapes. Ungrouping deletes the selected shape parent. If the selected shape parent has other 
		/// shape parents in its ancestry, the ungrouped shapes are added to its nearest ancestor shape parent.
		/// </remarks>
		/// <param name="e"></param>
		/// <returns></returns>
		protected override QueryCommandResult OnQueryCommandUngroup(ViewQueryCommandEventArgs e)
		{
			QueryCommandResult result = base.OnQueryCommandUngroup(e);
			if (e.CancelCommand)
				return QueryCommandResult.Disabled;
			return result;
		}

		protected override QueryCommandResult OnQueryCommandCut(ViewQueryCommandEventArgs e)
		{
			// Cut is the bitwise AND of the delete and copy results, so Cut is enabled and visible
			// only when both commands are.
			QueryCommandResult result = OnQueryCommandDelete(e) & OnQueryCommandCopy(e);
			if (e.CancelCommand)
				return QueryCommandResult.Disabled;

			return result;
		}

		protected override QueryCommandResult OnQueryCommandDelete(ViewQueryCommandEventArgs e)
		{
			base.OnQueryCommandDelete(e);
			if (e.CancelCommand)
				return QueryCommandResult.Disabled;

			if (this.Selection != null)
			{
				ICollection selection = this.Selection.GetSelectedComponents();
				bool returnCommand = true;

				bool startActivity = false;
				bool process = false;
				if (selection.Count <= 2)
				{
					foreach (Object component in selection)
					{
						if (component is Process)
							process = true;
						else if (component is StartActivity)
							startActivity = true;
					}
				}

				// Delete is refused when the selection holds only the process, only the start
				// activity, or exactly those two together. The flags are gathered only for
				// selections of two or fewer items, so larger selections always allow delete.
				if ((startActivity && process) || (startActivity && selection.Count == 1) || (process && selection.Count == 1))
					returnCommand = false;
					
				if (this.HasSelection)
				{
					if (returnCommand)
						return QueryCommandResult.Enabled | QueryCommandResult.Visible;
					return QueryCommandResult.Disabled | QueryCommandResult.Visible;
				}
				return QueryCommandResult.Disabled;
			}
			return QueryCommandResult.Disabled;
		}

		protected override QueryCommandResult OnQueryCommandCopy(ViewQueryCommandEventArgs e)
		{
			base.OnQueryCommandCopy(e);

			if (e.CancelCommand)
				return QueryCommandResult.Disabled;

			if (this.HasSelection)
			{
				ICollection pComponents = this.Selection.GetSelectedComponents();
				// A lone StartActivity or Process selection cannot be copied. When more items are
				// selected, copy stays enabled and GetCopyObject drops the start activity itself.
				if (pComponents.Count == 1)
				{
					foreach (Object component in pComponents)
						if (component is StartActivity || component is Process)
							return QueryCommandResult.Disabled;
				}
				return QueryCommandResult.Enabled | QueryCommandResult.Visible;
			}
			else
				return QueryCommandResult.Disabled;
		}

		protected override QueryCommandResult OnQueryCommandPaste(ViewQueryCommandEventArgs e)
		{
			QueryCommandResult result = base.OnQueryCommandPaste(e);
			if (e.CancelCommand)
				return QueryCommandResult.Disabled;

			// Paste is enabled when the clipboard holds either the object list format or the
			// artifact format, regardless of the base result.
			if (Clipboard.ContainsData(ClipBoardFormats.CF_PersistableObjectFormatList) || Clipboard.ContainsData(ClipBoardFormats.CF_ArtifactFormat))
				return QueryCommandResult.Enabled | QueryCommandResult.Visible;
			return result;
		}


		protected override QueryCommandResult OnQueryCommandSendToBack(ViewQueryCommandEventArgs e)
		{
			QueryCommandResult result = base.OnQueryCommandSendToBack(e);
			if (e.CancelCommand)
				return QueryCommandResult.Disabled;
			return result;
		}

		protected override QueryCommandResult OnQueryCommandSendBackwards(ViewQueryCommandEventArgs e)
		{
			QueryCommandResult result = base.OnQueryCommandSendBackwards(e);
			if (e.CancelCommand)
				return QueryCommandResult.Disabled;
			return result;
		}

		protected override QueryCommandResult OnQueryCommandBringForward(ViewQueryCommandEventArgs e)
		{
			QueryCommandResult result = base.OnQueryCommandBringForward(e);
			if (e.CancelCommand)
				return QueryCommandResult.Disabled;
			return result;
		}

		protected override QueryCommandResult OnQueryCommandBringToFront(ViewQueryCommandEventArgs e)
		{
			QueryCommandResult result = base.OnQueryCommandBringToFront(e);
			if (e.CancelCommand)
				return QueryCommandResult.Disabled;
			return result;
		}

		protected override QueryCommandResult OnQueryCommandPrint(ViewQueryCommandEventArgs e)
		{
			// Print is always enabled and visible, on top of whatever flags the base returns.
			return base.OnQueryCommandPrint(e) | QueryCommandResult.Enabled | QueryCommandResult.Visible;
		}


		#endregion

		/// <summary>
		/// Prints the process as an image.
		/// </summary>
		/// <param name="e"></param>
		protected override void OnPrint(ViewCommandEventArgs e)
		{
			base.OnPrint(e);

			e.Handled = true;
		}

		/// <summary>
		/// Override method to handle the loading of the process view.
		/// </summary>
		/// <param name="content"></param>
		protected override void OnLoad(ISerializationInfo content)
		{
			base.OnLoad(content);

			// Activity and line layout data are cleared before loading, so a second load replaces
			// the entries instead of adding duplicates.
			ActivitiesLayoutData.Clear();
			LinesLayoutData.Clear();

			if (content.HasProperty("ActivitiesLayoutData"))
				content.GetListProperty("ActivitiesLayoutData", ActivitiesLayoutData);

			if (content.HasProperty("LinesLayoutData"))
				content.GetListProperty("LinesLayoutData", LinesLayoutData);

			if (content.HasProperty("NotesLayoutData"))
				content.GetListProperty("NotesLayoutData", NotesLayoutData);

			// Any property missing from the content keeps the value already held, which for a new
			// view is the constructor default.
			if (content.HasProperty("GridSizeWidth"))
				_gridSize.Width = content.GetPropertyAsInteger("GridSizeWidth");

			if (content.HasProperty("GridSizeHeight"))
				_gridSize.Height = content.GetPropertyAsInteger("GridSizeHeight");

			// Grid sizes loaded below 6 are raised to 6, so GetGridSnapPosition never divides by
			// zero or by a tiny cell.
			if (_gridSize.Width < 6)
				_gridSize.Width = 6;
			if (_gridSize.Height < 6)
				_gridSize.Height = 6;

			if (content.HasProperty("CanvasSizeWidth"))
				_canvasSize.Width = content.GetPropertyAsInteger("CanvasSizeWidth");

			if (content.HasProperty("CanvasSizeHeight"))
				_canvasSize.Height = content.GetPropertyAsInteger("CanvasSizeHeight");

			if (content.HasProperty("IsGridVisible"))
				_isGridVisible = content.GetPropertyAsBoolean("IsGridVisible");

			if (content.HasProperty("ShowLines"))
				_showLines = content.GetPropertyAsBoolean("ShowLines");
		}
		/// <summary>
		/// Override method to handle the saving of a process view.
		/// </summary>
		/// <param name="content"></param>
		protected override void OnSave(ISerializationInfo content)
		{
			base.OnSave(content);


			// Only values that differ from the defaults are written: empty collections, a grid
			// visibility of true and a lines setting of true are all omitted. Loading relies on
			// those omissions falling back to the current values.
			if (_activitiesLayoutData != null && _activitiesLayoutData.Count > 0)
			{
				content.SetListProperty("ActivitiesLayoutData", ActivitiesLayoutData);
			}
			if (_linesLayoutData != null && _linesLayoutData.Count > 0)
			{
				content.SetListProperty("LinesLayoutData", LinesLayoutData);
			}
			if (_notesLayoutData != null && _notesLayoutData.Count > 0)
			{
				content.SetListProperty("NotesLayoutData", NotesLayoutData);
			}

			if (_gridSize.Width != 16)
				content.SetProperty("GridSizeWidth", _gridSize.Width);

			if (_gridSize.Height != 16)
				content.SetProperty("GridSizeHeight", _gridSize.Height);

			// The canvas size is written only when it differs from DefaultCanvasSize (2000x2000).
			if (_canvasSize.Width != DefaultCanvasSize.Width)
				content.SetProperty("CanvasSizeWidth", _canvasSize.Width);

			if (_canvasSize.Height != DefaultCanvasSize.Height)
				content.SetProperty("CanvasSizeHeight", _canvasSize.Height);

			if (!_isGridVisible)
				content.SetProperty("IsGridVisible", _isGridVisible);

			if (!_showLines)
				content.SetProperty("ShowLines", _showLines);
		}

		/// <summary>
		/// Override method which stops the cloning of layour datas.
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <returns></returns>
		public override T Clone<T>()
		{
			// The layout collections are rebuilt with item clones, so the copy and this view never
			// share layout data objects. Editing one view's layout does not move items in the
			// other.
			ProcessView clone = base.Clone<ProcessView>();

			if (_activitiesLayoutData != null)
			{
				clone.ActivitiesLayoutData.Clear();
				foreach (ProcessViewActivityLayoutData item in ActivitiesLayoutData)
				{
					clone.ActivitiesLayoutData.Add(item.Clone<ProcessViewActivityLayoutData>());
				}

			}
			if (_linesLayoutData != null)
			{
				clone.LinesLayoutData.Clear();
				foreach (ProcessViewLineLayoutData item in LinesLayoutData)
				{
					clone.LinesLayoutData.Add(item.Clone<ProcessViewLineLayoutData>());
				}
			}
			if (_notesLayoutData != null)
			{
				clone.NotesLayoutData.Clear();
				foreach (ProcessViewNoteLayoutData item in NotesLayoutData)
				{
					clone.NotesLayoutData.Add(item.Clone<ProcessViewNoteLayoutData>());
				}
			}

			clone._gridSize = _gridSize;
			clone._canvasSize = _canvasSize;



			clone._isGridVisible = _isGridVisible;
			clone._showLines = _showLines;

			return clone as T;

		}



		/// <summary>
		/// Helper method that creates the LayoutData file needed to deploy to a remote machine, then adds it
		/// to the DP created.
		/// </summary>
		/// <param name="package"></param>
		private void CreateDeploymentLayoutFile(DeploymentPackage package)
		{
			string fileLocation = DeploymentLayoutFileCreator.CreateLayoutFile(package, this);

			package.Resources.Add(new DeploymentPackageResource(ResourceGroups.AdditionalResources, ((Process.ServerFolderPath + "-" + Process.Name + "-" + Name).Replace("\\", "-")), fileLocation));

		}

		/// <summary>
		/// Override method so that we can add the ProcessView view to the package so that it gets deployed.
		/// </summary>
		/// <param name="package"></param>
		protected override void OnPrepareForDeployment(DeploymentPackage package)
		{
			// The layout file is added to the package before the base preparation runs.
			CreateDeploymentLayoutFile(package);
			base.OnPrepareForDeployment(package);
		}

		/// <summary>
		/// Gets a value of the command ID of the ProcessView commands and the standard commands.
		/// </summary>
		public override Guid CommandSetId { get { return StandardCommandIdentifiers.guidKPREditor; } }

		#region Members

		/// <summary>
		/// The canvas size used when none has been set.
		/// </summary>
		public readonly Size DefaultCanvasSize = new Size(2000, 2000);

		private ProcessViewActivityLayoutDataCollection _activitiesLayoutData;
		private ProcessViewNoteLayoutDataCollection _notesLayoutData;
		private ProcessViewLineLayoutDataCollection _linesLayoutData;

		private bool _isGridVisible;
		private bool _showLines;
		private Size _gridSize;

		private Size _canvasSize;

		#endregion Members

		/// <summary>
		/// Layout data which encompasses all the activity data needed to display an activity.
		/// </summary>
		public ProcessViewActivityLayoutDataCollection ActivitiesLayoutData
		{
			get
			{
				// The collection is created lazily, so after Dispose a read returns a new, empty
				// collection.
				if (_activitiesLayoutData == null) _activitiesLayoutData = new ProcessViewActivityLayoutDataCollection(this);
				return _activitiesLayoutData;
			}
		}

		/// <summary>
		/// Layout data that encompasses all the note data needed to display a note.
		/// </summary>
		public ProcessViewNoteLayoutDataCollection NotesLayoutData
		{
			get
			{
				if (_notesLayoutData == null) _notesLayoutData = new ProcessViewNoteLayoutDataCollection(this);
				return _notesLayoutData;
			}
		}
		/// <summary>
		/// Layout data that encompasses all the line data needed to display a line.
		/// </summary>
		public ProcessViewLineLayoutDataCollection LinesLayoutData
		{
			get
			{
				if (_linesLayoutData == null) _linesLayoutData = new ProcessViewLineLayoutDataCollection(this);
				return _linesLayoutData;
			}
		}

		/// <summary>
		/// The grid size of the canvas
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public Size GridSize
		{
			get { return _gridSize; }
			// Setting this property raises a change notification. OnLoad and Clone write the field
			// directly without one.
			set { OnNotifyPropertyChanged("GridSize", ref _gridSize, value); }
		}

		/// <summary>
		/// A value describing the new size of the process canvas
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public Size CanvasSize
		{
			get { return _canvasSize; }
			set
			{
				// Canvas dimensions below 1000 are raised to 1000 on each axis separately, so an
				// assigned size of 800x1500 is stored as 1000x1500.
				if (value.Width < 1000)
					value.Width = 1000;
				if (value.Height < 1000)
					value.Height = 1000;
				// The clamped value is the one stored and announced in the change notification.
				OnNotifyPropertyChanged("CanvasSize", ref _canvasSize, value);
			}
		}
		/// <summary>
		/// true if the grid is visible
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public bool IsGridVisible
		{
			get { return _isGridVisible; }
			set { OnNotifyPropertyChanged("IsGridVisible", ref _isGridVisible, value); }
		}

		/// <summary>
		/// true if the lines are shown
		/// </summary>
		public bool ShowLines
		{
			get { return _showLines; }
			set { OnNotifyPropertyChanged("ShowLines", ref _showLines, value); }
		}

		/// <summary>
		/// Removes the layout properties from the ActivitiesLayoutData
		/// </summary>
		/// <param name="activity"></param>
		public void RemoveLayoutData(Activity activity)
		{
			// Removal happens only when an entry exists, because ActivityLayoutData would
			// otherwise create one just to remove it.
			if (ActivitiesLayoutData.Contains(activity.Guid.ToString("B")))
				ActivitiesLayoutData.Remove(ActivityLayoutData(activity));
		}

		/// <summary>
		/// Removes the layout properties from the lines layouts data.
		/// </summary>
		/// <param name="line"></param>
		public void RemoveLayoutData(Line line)
		{
			// The Contains check stops LineLayoutData from creating an entry only to remove it.
			if (LinesLayoutData.Contains(line.Guid.ToString("B")))
				LinesLayoutData.Remove(LineLayoutData(line));
		}


		/// <summary>
		/// The line layout data that is associated with a particular line object.
		/// </summary>
		public ProcessViewLineLayoutData LineLayoutData(Line line)
		{
			// Layout data is created on demand and stored under the line's guid in "B" format, so
			// every later call for the same line returns the same instance. The method returns
			// null for a null line or a disposed view.
			if (line != null)
			{
				ProcessViewLineLayoutData result = null;
				if (IsDisposed)
					return result;
				string key = line.Guid.ToString("B");
				if (!LinesLayoutData.Contains(key))
				{
					result = new ProcessViewLineLayoutData(line);
					LinesLayoutData.Add(key, result);
				}
				else
					result = LinesLayoutData[key];
				return result;
			}
			return null;
		}

		/// <summary>
		/// Creates a new activity layout data based on a specific activity that you would pass in.
		/// </summary>
		/// <param name="activity"></param>
		/// <returns></returns>
		public ProcessViewActivityLayoutData ActivityLayoutData(Activity activity)
		{
			ProcessViewActivityLayoutData result = null;
			// After disposal this returns null instead of recreating the collection that Dispose
			// cleared. Callers that dereference the result must not run on a disposed view.
			if (IsDisposed)
				return result;
			// The key is the activity guid in "B" format. A new entry is added here the first time
			// an activity is asked for.
			string key = activity.Guid.ToString("B");
			if (!ActivitiesLayoutData.Contains(key))
			{

				
				result = new ProcessViewActivityLayoutData(activity);
				ActivitiesLayoutData.Add(result);
			}
			else
				result = ActivitiesLayoutData[key];
			return result;
		}

		/// <summary>
		/// Creates a new NoteLayoutData based on a given guid.
		/// </summary>
		/// <param name="guid"></param>
		/// <param name="parentObject"></param>
		/// <returns></returns>
		public ProcessViewNoteLayoutData NoteLayoutData(string guid, string parentObject)
		{
			ProcessViewNoteLayoutData result = null;
			string key = guid;
			// Notes are keyed by the guid string exactly as passed in, with no formatting applied.
			if (!NotesLayoutData.Contains( key))
			{
				result = new ProcessViewNoteLayoutData(guid, parentObject);
				NotesLayoutData.Add( result);
			}
			else
				result = NotesLayoutData[key];
			return result;
		}

		/// <summary>
		/// Applies layoutdata from a layout data which is based off a specific activity to another activity.
		/// </summary>
		/// <param name="activityToApplyTo">The activity that we want to apply the changes to</param>
		/// <param name="newLayoutData">The ProcessViewActivityLayoutData that contains the specific data which needs
		/// to be applied to the activity wished.</param>
		/// <param name="relativeToPoint">Used to specify, where to be relevent of the current location of the
		/// data in the original activity which initiated the chnage.</param>
		/// <param name="useRelativePointOnly"></param>
		public void ApplyLayoutData(Activity activityToApplyTo, ProcessViewActivityLayoutData newLayoutData, Point relativeToPoint, bool useRelativePointOnly)
		{
			ProcessViewActivityLayoutData toActivityLayoutData = ActivityLayoutData(activityToApplyTo);

			// When useRelativePointOnly is true, relativeToPoint is the absolute location.
			// Otherwise it is an offset added to the source location, for example (40, 60) plus
			// (10, 10) gives (50, 70).
			if (useRelativePointOnly)
				toActivityLayoutData.Location = new Point(relativeToPoint.X, relativeToPoint.Y);
			else
				toActivityLayoutData.Location = new Point(newLayoutData.Location.X + relativeToPoint.X, newLayoutData.Location.Y + relativeToPoint.Y);

			toActivityLayoutData.UserSize = newLayoutData.UserSize;
			toActivityLayoutData.ButtonsColor = newLayoutData.ButtonsColor;
			toActivityLayoutData.FloatingNameIsUnlocked = newLayoutData.FloatingNameIsUnlocked;
			toActivityLayoutData.FloatingNameLocation = newLayoutData.FloatingNameLocation;
			toActivityLayoutData.FontColor = newLayoutData.FontColor;
			toActivityLayoutData.HasCustomIcon = newLayoutData.HasCustomIcon;
			toActivityLayoutData.Icon = newLayoutData.Icon;
			toActivityLayoutData.IsActionStripOpen = newLayoutData.IsActionStripOpen;
			toActivityLayoutData.IsActivityStripOpen = newLayoutData.IsActivityStripOpen;
			toActivityLayoutData.IsEventStripOpen = newLayoutData.IsEventStripOpen;
			toActivityLayoutData.IsMinimized = newLayoutData.IsMinimized;
			toActivityLayoutData.MainColor = newLayoutData.MainColor;
			toActivityLayoutData.SelectionColor = newLayoutData.SelectionColor;
		}

		/// <summary>
		/// Applies layoutdata to an activity, offset by the given point.
		/// </summary>
		/// <param name="activityToApplyTo">The activity that we want to apply the changes to</param>
		/// <param name="newLayoutData">The layout data to apply.</param>
		/// <param name="relativeToPoint">Offset added to the location of the layout data.</param>
		public void ApplyLayoutData(Activity activityToApplyTo, ProcessViewActivityLayoutData newLayoutData, Point relativeToPoint)
		{
			ApplyLayoutData(activityToApplyTo, newLayoutData, relativeToPoint, false);
		}

		/// <summary>
		/// Applies the layout data to another activity, whilst bumping the location accross by delta.
		/// </summary>
		/// <param name="activityToUse">The activity which we want to get the layout data from.</param>
		/// <param name="activityToApplyTo">The activity which we want to apply the layout data to.</param>
		/// <param name="bumpLocationDelta">Amount that we want to move the activity accross or down to 
		/// allow the new layout data to be applied, when there are two or more layout datas which can
		/// potentially be applied to the same place.</param>
		public void ApplyLayoutData(Activity activityToUse, Activity activityToApplyTo, int bumpLocationDelta)
		{
			ProcessViewActivityLayoutData fromActivityLayoutData = ActivityLayoutData(activityToUse);
			ProcessViewActivityLayoutData toActivityLayoutData = ActivityLayoutData(activityToApplyTo);


			// The same delta is added to both X and Y. For example, a source at (200, 120) with a
			// delta of 20 gives (220, 140).
			toActivityLayoutData.Location = new Point(fromActivityLayoutData.Location.X + bumpLocationDelta, fromActivityLayoutData.Location.Y + bumpLocationDelta);

			toActivityLayoutData.UserSize = fromActivityLayoutData.UserSize;
			toActivityLayoutData.ButtonsColor = fromActivityLayoutData.ButtonsColor;
			toActivityLayoutData.FloatingNameIsUnlocked = fromActivityLayoutData.FloatingNameIsUnlocked;
			toActivityLayoutData.FloatingNameLocation = fromActivityLayoutData.FloatingNameLocation;
			toActivityLayoutData.FontColor = fromActivityLayoutData.FontColor;
			toActivityLayoutData.HasCustomIcon = fromActivityLayoutData.HasCustomIcon;
			toActivityLayoutData.Icon = fromActivityLayoutData.Icon;
			toActivityLayoutData.IsActionStripOpen = fromActivityLayoutData.IsActionStripOpen;
			toActivityLayoutData.IsActivityStripOpen = fromActivityLayoutData.IsActivityStripOpen;
			toActivityLayoutData.IsEventStripOpen = fromActivityLayoutData.IsEventStripOpen;
			toActivityLayoutData.IsMinimized = fromActivityLayoutData.IsMinimized;
			toActivityLayoutData.MainColor = fromActivityLayoutData.MainColor;
			toActivityLayoutData.SelectionColor = fromActivityLayoutData.SelectionColor;
		}


		/// <summary>
		/// Applies the Layout Data from a specific line layout data, to another line.
		/// </summary>
		/// <param name="lineToApplyTo">Line which you want to apply the layout data to.</param>
		/// <param name="newLayoutData">The ProcessViewLineLayoutData with the layout data in it which will be
		/// applied to the line object.</param>
		public void ApplyLayoutData(Line lineToApplyTo, ProcessViewLineLayoutData newLayoutData)
		{
			ProcessViewLineLayoutData toLineLayoutData = LineLayoutData(lineToApplyTo);

			//disable the update, so that we don't get actions being performed that don't need to be
			toLineLayoutData.DisableLineUpdate = true;

			toLineLayoutData.EndOffsetMaximized = newLayoutData.EndOffsetMaximized;
			toLineLayoutData.EndOffsetMinimized = newLayoutData.EndOffsetMinimized;

			toLineLayoutData.EndDirectionMaximized = newLayoutData.EndDirectionMaximized;
			toLineLayoutData.EndDirectionMinimized = newLayoutData.EndDirectionMinimized;

			toLineLayoutData.LabelLocation = newLayoutData.LabelLocation;
			toLineLayoutData.LabelLocked = newLayoutData.LabelLocked;

			toLineLayoutData.StartOffsetMaximized = newLayoutData.StartOffsetMaximized;
			toLineLayoutData.StartOffsetMinimized = newLayoutData.StartOffsetMinimized;

			toLineLayoutData.StartDirectionMaximized = newLayoutData.StartDirectionMaximized;
			toLineLayoutData.StartDirectionMinimized = newLayoutData.StartDirectionMinimized;

			toLineLayoutData.Color = newLayoutData.Color;
			toLineLayoutData.IsLinePinned = newLayoutData.IsLinePinned;
			toLineLayoutData.LineRotateAngle = newLayoutData.LineRotateAngle;
			toLineLayoutData.SelectionColor = newLayoutData.SelectionColor;
			
			//enable updates.
			toLineLayoutData.DisableLineUpdate = false;
			
		}

		/// <summary>
		/// Applies the Layout Data from a spefic line layout data, to another line.
		/// </summary>
		/// <param name="lineToUse">Line which we want to get the line layout data from, to apply to 
		/// another line.</param>
		/// <param name="lineToApplyTo">Line which we want to apply the layout data to.</param>
		public void ApplyLayoutData(Line lineToUse, Line lineToApplyTo)
		{
			ProcessViewLineLayoutData fromLineLayoutData = LineLayoutData(lineToUse);
			ProcessViewLineLayoutData toLineLayoutData = LineLayoutData(lineToApplyTo);
			// Updates are suspended during the copy and re-enabled once every property is
			// assigned.
			toLineLayoutData.DisableLineUpdate = true;
			toLineLayoutData.EndDirectionMaximized = fromLineLayoutData.EndDirectionMaximized;
			toLineLayoutData.EndDirectionMinimized = fromLineLayoutData.EndDirectionMinimized;
			toLineLayoutData.EndOffsetMaximized = fromLineLayoutData.EndOffsetMaximized;
			toLineLayoutData.EndOffsetMinimized = fromLineLayoutData.EndOffsetMinimized;
			toLineLayoutData.LabelLocation = fromLineLayoutData.LabelLocation;
			toLineLayoutData.LabelLocked = fromLineLayoutData.LabelLocked;
			toLineLayoutData.StartOffsetMaximized = fromLineLayoutData.StartOffsetMaximized;
			toLineLayoutData.StartOffsetMinimized = fromLineLayoutData.StartOffsetMinimized;
			toLineLayoutData.StartDirectionMaximized = fromLineLayoutData.StartDirectionMaximized;
			toLineLayoutData.StartDirectionMinimized = fromLineLayoutData.StartDirectionMinimized;
			toLineLayoutData.Color = fromLineLayoutData.Color;
			toLineLayoutData.IsLinePinned = fromLineLayoutData.IsLinePinned;
			toLineLayoutData.LineRotateAngle = fromLineLayoutData.LineRotateAngle;
			toLineLayoutData.SelectionColor = fromLineLayoutData.SelectionColor;
			toLineLayoutData.DisableLineUpdate = false;
		}

		#endregion

		#region ProcessViewActivityLayoutDataCollection Class
		/// <summary>
		/// Represents a collection of process view activity layout datas.
		/// </summary>
		public class ProcessViewActivityLayoutDataCollection : PersistableObjectCollectionBase<ProcessView, ProcessViewActivityLayoutData>
		{
			protected internal ProcessViewActivityLayoutDataCollection(ProcessView parent) : base(parent)
			{
			}


			/// <summary>
			/// Adds a new activity layout data to the process view.
			/// </summary>
			/// <param name="name"></param>
			/// <param name="item"></param>
			/// <returns></returns>
			public int Add(string name, ProcessViewActivityLayoutData item)
			{

				// The name becomes the lookup key used by Contains, the indexer and IndexOf.
				item.Name = name;
				return base.Add(item);
			}

			/// <summary>
			/// Adds a new item to the base list.
			/// </summary>
			/// <param name="item"></param>
			/// <returns></returns>
			public override int Add(ProcessViewActivityLayoutData item)
			{
				return base.Add(item);
			}

			/// <summary>
			/// Removes an activity layout data that can be found within the process view with the correct name.
			/// </summary>
			/// <param name="name"></param>
			public void Remove(string name)
			{
				// The entry is looked up by name before removal.
				base.Remove(this[name]);
			}

			/// <summary>
			/// Returns the index of an activity layout data within the collection.
			/// </summary>
			/// <param name="item"></param>
			/// <returns></returns>
			public override int IndexOf(ProcessViewActivityLayoutData item)
			{
				// Lookup is by Name only, not by reference, so two items with the same name are
				// treated as the same entry.
				return GetItemIndexByName(item.Name);
			}

			/// <summary>
			/// Finds how far through the collection an acitvity layout data is based on the name and offsets.
			/// </summary>
			/// <param name="item">Activity Layout Data.</param>
			/// <param name="startIndex">Offset from start of list.</param>
			/// <param name="count"></param>
			/// <returns></returns>
			public override int IndexOf(ProcessViewActivityLayoutData item, int startIndex, int count)
			{
				// The count argument is ignored, and the search covers the whole list from
				// startIndex onward.
				return IndexOf(item, startIndex);
			}

			/// <summary>
			/// Returns the index of an activity layout data from the collection based on its name.
			/// </summary>
			/// <param name="item"></param>
			/// <param name="startIndex"></param>
			/// <returns></returns>
			public override int IndexOf(ProcessViewActivityLayoutData item, int startIndex)
			{
				int result = GetItemIndexByName(item.Name);
				// A match found before startIndex counts as not found and returns -1.
				if (result < startIndex)
					return -1;
				return result;
			}

			/// <summary>
			/// Gets the item index by name within the collection.
			/// </summary>
			/// <param name="name"></param>
			/// <returns></returns>
			protected override int GetItemIndexByName(string name)
			{
				for (int i = 0; i < InnerList.Count; i++)
					if (String.Compare(((ProcessViewActivityLayoutData)InnerList[i]).Name, name, true) == 0)
						return i;
				return -1;
			}
		}

		#endregion

		#region ProcessViewLineLayoutDataCollection Class
		/// <summary>
		/// Collection of the ProcessViewLineLayoutData.
		/// </summary>
		public class ProcessViewLineLayoutDataCollection : PersistableObjectCollectionBase<ProcessView, ProcessViewLineLayoutData>
		{
			protected internal ProcessViewLineLayoutDataCollection(ProcessView parent) : base(parent) { }

			internal int Add(string name, ProcessViewLineLayoutData item)
			{
				// The name set here is the lookup key. LineLayoutData passes the line guid in "B"
				// format.
				item.Name = name;
				return Add(item);
			}

			/// <summary>
			/// Returns the index of a specific item.
			/// </summary>
			/// <param name="item"></param>
			/// <returns></returns>
			public override int IndexOf(ProcessViewLineLayoutData item)
			{
				return GetItemIndexByName(item.Name);
			}

			/// <summary>
			/// Returns the index of a specific item within the collection that can be found dependent on start and 
			/// offset parameters.
			/// </summary>
			/// <param name="item"></param>
			/// <param name="startIndex"></param>
			/// <param name="count"></param>
			/// <returns></returns>
			public override int IndexOf(ProcessViewLineLayoutData item, int startIndex, int count)
			{
				// The count argument is ignored.
				return IndexOf(item, startIndex);
			}

			/// <summary>
			/// Returns the index of a specific item within the collection. That can be found dependent on start and
			/// offset parameters.
			/// </summary>
			/// <param name="item"></param>
			/// <param name="startIndex"></param>
			/// <returns></returns>
			public override int IndexOf(ProcessViewLineLayoutData item, int startIndex)
			{
				int result = GetItemIndexByName(item.Name);
				// A match found before startIndex counts as not found and returns -1.
				if (result < startIndex)
					return -1;
				return result;
			}

			/// <summary>
			/// Gets the index of a specific item within the collection that can be found by its name.
			/// </summary>
			/// <param name="name"></param>
			/// <returns></returns>
			protected override int GetItemIndexByName(string name)
			{
				for (int i = 0; i < InnerList.Count; i++)
					if (String.Compare(((ProcessViewLineLayoutData)InnerList[i]).Name, name, true) == 0)
						return i;
				return -1;
			}
		}

		#endregion

		#region ProcessViewNoteLayoutDataCollection Class
		/// <summary>
		/// Collection of the ProcessViewNoteLayoutData.
		/// </summary>
		public class ProcessViewNoteLayoutDataCollection : PersistableObjectCollectionBase<ProcessView, ProcessViewNoteLayoutData>
		{
			public ProcessViewNoteLayoutDataCollection(ProcessView parent) : base(parent) { }

			/// <summary>
			/// Addes a ProcessViewNoteLayoutData item to the collection based on its name and what item is passed.
			/// </summary>
			/// <param name="name">Name of the item you wish to add.</param>
			/// <param name="item"></param>
			/// <returns></returns>
			public int Add(string name, ProcessViewNoteLayoutData item)
			{
				// The name becomes the lookup key for the note.
				item.Name = name;
				return base.Add(item);
			}

			/// <summary>
			/// Removes an item from the collection dependant on its name.
			/// </summary>
			/// <param name="name"></param>
			public void Remove(string name)
			{
				base.Remove(this[name]);
			}

			/// <summary>
			/// Returns the index of an item within the collection dependant on its name.
			/// </summary>
			/// <param name="item"></param>
			/// <returns></returns>
			public override int IndexOf(ProcessViewNoteLayoutData item)
			{
				return GetItemIndexByName(item.Name);
			}

			/// <summary>
			/// Returns the index of an item within the collection dependant on its name and offset parameters.
			/// </summary>
			/// <param name="item"></param>
			/// <param name="startIndex"></param>
			/// <param name="count"></param>
			/// <returns></returns>
			public override int IndexOf(ProcessViewNoteLayoutData item, int startIndex, int count)
			{
				// The count argument is ignored.
				return IndexOf(item, startIndex);
			}

			/// <summary>
			/// Returns the index of an item within the collection dependant on its name and offset parameters.
			/// </summary>
			/// <param name="item"></param>
			/// <param name="startIndex"></param>
			/// <returns></returns>
			public override int IndexOf(ProcessViewNoteLayoutData item, int startIndex)
			{
				int result = GetItemIndexByName(item.Name);
				// A match found before startIndex counts as not found and returns -1.
				if (result < startIndex)
					return -1;
				return result;
			}

			/// <summary>
			/// Gets the index of an item dependant on its name.
			/// </summary>
			/// <param name="name"></param>
			/// <returns></returns>
			protected override int GetItemIndexByName(string name)
			{
				for (int i = 0; i < InnerList.Count; i++)
					if (String.Compare(((ProcessViewNoteLayoutData)InnerList[i]).Name, name, true) == 0)
						return i;
				return -1;
			}
		}

		#endregion

	}

}
