/*
 * Keeps the strip of event designers under one activity designer in step with the activity's
 * events and lays them out from top to bottom. In editable mode it listens to the process's
 * component change service. When an Event of this activity is added, a new designer is inserted at
 * the model's position, and when one is being removed, its designer is taken out. Each change
 * re-measures the strip and grows or shrinks the parent activity designer by the height
 * difference. In read-only mode nothing is subscribed, and DoReadOnlyLoad replays the add path for
 * the existing events. ShowEvents and HideEvents put the designers into or take them out of this
 * canvas, and Dispose unhooks the handlers and disposes every designer.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows;
using System.ComponentModel.Design;
using SourceCode.Workflow.Authoring;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using SourceCode.Workflow.Design;

#endregion


namespace SourceCode.Workflow.VisualDesigners
{
	/// <summary>
	/// The area where the events are shown in the ProcessActivityDesigner.
	/// </summary>
	internal class ProcessActivityDesignerEventsArea : Canvas, IDisposable
	{
		#region Private Variables

		ProcessActivityDesigner _parentActivityDesigner = null;
		/// <summary>
		/// Rounded rectangle drawn as the strip's outline; it stays at child index 0, so event
		/// designers are inserted after it and draw over it.
		/// </summary>
		Rectangle _iconsInnerBorder = null;

		/// <summary>
		/// All the ProcessEventDesigners that were added to this collection
		/// will be used in the Workflow as Events.
		/// </summary>
		List<ProcessEventDesigner> _eventDesigners;
		private bool _isDisposed = false;
		

		#endregion

		#region Constructors

		/// <summary>
		/// Default constructor.
		/// </summary>
		/// <param name="parentActivityDesigner">
		/// The ProcessActivityDesigner that this canvas belongs to.
		/// </param>
		internal ProcessActivityDesignerEventsArea( ProcessActivityDesigner parentActivityDesigner )
		{
			_eventDesigners = new List<ProcessEventDesigner>();
			_parentActivityDesigner = parentActivityDesigner;

			ProcessActivityDesignerLayoutData layoutData = ( _parentActivityDesigner.ParentDesigner as ProcessDesigner ).ActivityLayoutData;
			// The strip starts with no height; RefreshEventsStripItems at the end of the
			// constructor sets it from the designers.
			Height = 0;

			_iconsInnerBorder = new Rectangle();
			_iconsInnerBorder.Width = 10;
			_iconsInnerBorder.Height = 0;
			_iconsInnerBorder.RadiusX = layoutData.MainAreaLayoutData.EventsStripRadius;
			_iconsInnerBorder.RadiusY = layoutData.MainAreaLayoutData.EventsStripRadius;
			_iconsInnerBorder.SnapsToDevicePixels = true;
			
			Children.Add( _iconsInnerBorder );
			// Runs while _eventDesigners is still empty, so it only sets the border stroke and the
			// white background.
			ChangeColor( layoutData.DefaultActivityColor, layoutData.EventLayoutData.NameFontColor, layoutData.DefaultActivityButtonsColor, layoutData.DefaultActivitySelectionColor );


			// Read-only designers skip the subscription; they are filled through DoReadOnlyLoad
			// instead.
			if( !( _parentActivityDesigner.ParentDesigner as ProcessDesigner ).IsReadOnly )
			{
				#region Initialization of the variables

				IComponentChangeService componentChangeService = 
				   _parentActivityDesigner.Activity.Process.GetService( typeof( IComponentChangeService ) ) as IComponentChangeService;
			   
				// An editable designer cannot follow adds and removals without this service, so a
				// missing service fails construction.
				if( componentChangeService == null )
				{
				   throw new InvalidOperationException( String.Format( SourceCode.Workflow.VisualDesigners.Resources.MissingServiceException, typeof( IComponentChangeService ).FullName ) );
				}

				componentChangeService.ComponentAdded += new ComponentEventHandler( icgs_ComponentAdded );
				componentChangeService.ComponentRemoving += new ComponentEventHandler( icgs_ComponentRemoving );
			   
				#endregion
			}

			// This subscription is made in both read-only and editable mode, unlike the component
			// change handlers.
			_parentActivityDesigner.Activity.ItemRemoved += new EventHandler<SourceCode.Framework.ItemChangeEventArgs>( Activity_ItemRemoved );

			RefreshEventsStripItems();
		}

		void Activity_ItemRemoved( object sender, SourceCode.Framework.ItemChangeEventArgs e )
		{
			// Only event removals matter here; the activity's toolbar strip items are rebuilt
			// after an event goes away.
			if( e.Item is SourceCode.Workflow.Authoring.Event )
			{
				_parentActivityDesigner.MainArea.ToolbarArea.RefreshActivityStripItems();
			}
		}

		#endregion

		#region Event Handlers

		void icgs_ComponentRemoving( object sender, ComponentEventArgs e )
		{
			try
			{
				// After Dispose the list is null, so a late notification does nothing.
				if( _eventDesigners == null )
				{
					return;
				}
				foreach( ProcessEventDesigner pEvent in _eventDesigners )
				{
					// Designers are matched by reference to the model event being removed.
					if( pEvent.Event == e.Component as SourceCode.Workflow.Authoring.Event )
					{
						_eventDesigners.Remove( pEvent );
						this.Children.Remove( pEvent );

						if( _eventDesigners.Count == 0 )
						{
							_parentActivityDesigner.MainArea.HideEvents();
						}

						// Height is measured before and after the refresh. Removing a 20-unit
						// event from a 42-unit strip leaves 22, so the difference is -20 and the
						// parent shrinks by 20 when events are shown.
						double oldEventHeight = Height;
						RefreshEventsStripItems();
						double difference = Height - oldEventHeight;

						if( _parentActivityDesigner.MainArea.IsEventsVisible )
						{
							_parentActivityDesigner.SetHeight( _parentActivityDesigner.Height + difference );
						}

						// The parent's height is saved whether or not the events were visible.
						_parentActivityDesigner.SaveHeight();

						_parentActivityDesigner.MainArea.IsEventsButtonEnabled = _parentActivityDesigner.MainArea.EventsArea.EventDesigners.Count > 0;
						if( _parentActivityDesigner.MainArea.IsEventsButtonEnabled == false )
						{
							_parentActivityDesigner.MainArea.HideEvents();
						}
						// The list was changed inside its own foreach, so leaving at once avoids
						// the enumerator's InvalidOperationException on the next step.
						break;
					}
				}
			}
			catch( Exception ex )
			{
				Utilities.DisplayError( ex );
			}
		}

		private void icgs_ComponentAdded( object sender, ComponentEventArgs e )
		{
			try
			{
				if( e.Component is SourceCode.Workflow.Authoring.Event )
				{
					// Events of other activities are ignored; activities are compared by their
					// braced GUID text.
					if( ( e.Component as SourceCode.Workflow.Authoring.Event ).Activity.Guid.ToString( "B" ) == _parentActivityDesigner.Activity.Guid.ToString( "B" ) )
					{
						( _parentActivityDesigner.ParentDesigner as ProcessDesigner ).NotifyOfNewObjectAdded( e.Component );

						ProcessEventDesigner pEvent = new ProcessEventDesigner( _parentActivityDesigner, e.Component as SourceCode.Workflow.Authoring.Event );

						// The model's order decides the position; an index past the list's end
						// would make Insert throw, which the clamp below prevents.
						int index = _parentActivityDesigner.Activity.Events.IndexOf( e.Component as SourceCode.Workflow.Authoring.Event );
						if( index > _eventDesigners.Count )
						{
							// need to do this to avoid a weird WPF bug where all of a sudden the canvas that holds the events (not necessarily visually) has more
							// children than the events that are visible. And thus does not recognize the clicks on all events.
							index = _eventDesigners.Count;
						}
						_eventDesigners.Insert( index, pEvent );
						// Index 1 keeps the border rectangle at index 0, beneath every event
						// designer; child order is independent of list order.
						Children.Insert( 1, pEvent );

						// SetWidth subtracts 2, so passing Width + 2 keeps the width and only
						// re-applies it to all designers, including the new one.
						SetWidth( Width + 2 );
						double oldEventHeight = this.Height;
						RefreshEventsStripItems();
						double difference = this.Height - oldEventHeight;

						// With only one designer, the parent is not grown here; that first-event
						// case is handled by the show call further down.
						if( _parentActivityDesigner.MainArea.IsEventsVisible && _eventDesigners.Count > 1 )
						{
							_parentActivityDesigner.SetHeight( _parentActivityDesigner.Height + difference );
						}

						// If this event is the one the activity designer was waiting to insert,
						// the pending marker is cleared and the new designer is selected.
						if( _parentActivityDesigner.InsertEvent != null )
						{
							if( _parentActivityDesigner.InsertEvent.Guid.ToString( "B" ) == ( e.Component as SourceCode.Workflow.Authoring.Event ).Guid.ToString( "B" ) )
							{
								_parentActivityDesigner.InsertEvent = null;
								( _parentActivityDesigner.ParentDesigner as ProcessDesigner ).SelectObject( pEvent );
							}
						}

						// The height is saved only once the process designer reports that it has
						// finished loading.
						if( ( _parentActivityDesigner.ParentDesigner as ProcessDesigner ).IsLoaded )
						{
							_parentActivityDesigner.SaveHeight();
						}

						//Refresh visible
						_parentActivityDesigner.MainArea.IsEventsButtonEnabled = true;
						_parentActivityDesigner.MainArea.ToolbarArea.RefreshActivityStripItems();
						
						// With one designer the growth step above was skipped, so for the first
						// event the visible flag is cleared around ShowEvents(true, false) and
						// then set again.
						if( _eventDesigners.Count == 1 && _parentActivityDesigner.MainArea.IsEventsVisible )
						{
							_parentActivityDesigner.MainArea.IsEventsVisible = false;
							_parentActivityDesigner.MainArea.ShowEvents( true, false );
							_parentActivityDesigner.MainArea.IsEventsVisible = true;
						}
						// Placeholder events, recognised by their full type name, open in edit
						// mode when shown.
						if( e.Component.GetType().FullName == "SourceCode.Workflow.Design.Placeholder.PlaceholderEvent" )
						{
							pEvent.EditOnShow = true;
						}
					}
				}
			}
			catch( Exception ex )
			{
				Utilities.DisplayError( ex );
			}
		}

		#endregion

		#region Internal Methods

		/// <summary>
		/// Refreshes the events collection's coordinates, size and properties.
		/// </summary>
		internal double RefreshEvents( )
		{
			try
			{
				ProcessActivityDesignerLayoutData layoutData = ( _parentActivityDesigner.ParentDesigner as ProcessDesigner ).ActivityLayoutData;

				// Layout starts one unit down; each designer's top is the running offset plus the
				// layout's event YOffset.
				double yOffset = 1;
				foreach( ProcessEventDesigner pEvent in _eventDesigners )
				{
					// A designer with no top yet (NaN) is placed directly; one that is already
					// placed moves through its own SetTop.
					if( double.IsNaN( Canvas.GetTop( pEvent ) ) )
					{
						Canvas.SetTop( pEvent, yOffset + layoutData.EventLayoutData.YOffset );
					}
					else
					{
						pEvent.SetTop( yOffset + layoutData.EventLayoutData.YOffset );
					}
					Canvas.SetLeft( pEvent, layoutData.EventLayoutData.XOffset + 1 );
					yOffset += pEvent.Height;

					pEvent.UpdateBackground( _parentActivityDesigner.MainColor );

					pEvent.SetWidth( Width );
					pEvent.EnsureSelected();
				}
				yOffset++;

				// Two 20-unit events give tops of 1 and 21 (before YOffset) and a return value of
				// 1 + 40 + 1 = 42; an empty list returns 0, so the strip collapses.
				return ( _eventDesigners.Count > 0 ) ? yOffset : 0;
			}
			catch(Exception ex)
			{
				Utilities.DisplayError( ex );

				// On failure the strip height becomes 0 after the error is shown.
				return 0;
			}
		}


		internal ProcessEventDesigner GetEventInsertLocation( System.Windows.Point mousePos )
		{
			try
			{
				if( _eventDesigners == null )
				{
					return null;
				}

				ProcessEventDesigner pEvent = null;
				// Keeps the last designer whose vertical midpoint is above the mouse, relying on
				// the list being in top-to-bottom order as RefreshEvents lays it out. With tops of
				// 1 and 21 and a height of 20, Y 25 gives the first designer, Y 35 the second and
				// Y 5 null.
				foreach( ProcessEventDesigner pDesigner in _eventDesigners )
				{
					if( mousePos.Y > Canvas.GetTop( pDesigner ) + pDesigner.Height / 2 )
					{
						pEvent = pDesigner;
					}
				}

				return pEvent;
			}
			catch( Exception ex )
			{
				Utilities.DisplayError( ex );
				return null;
			}
		}

		internal bool IsMouseOverOnDrag( System.Windows.Controls.Image i, DragEventArgs e )
		{
			// The position is taken relative to the image i but is compared with this canvas's own
			// width and height.
			System.Windows.Point pos = e.GetPosition( i );
			if( ( pos.X >= 0 ) && ( pos.X <= Width ) &&
				( pos.Y >= 0 ) && ( pos.Y <= Height ) )
			{
				return true;
			}

			return false;
		}

		internal void RefreshEventsStripItems()
		{
			// The returned height sizes the canvas, the border and the rounded clip together.
			double height = RefreshEvents();
			
			Height = height;
			_iconsInnerBorder.Height = height;

			ProcessActivityDesignerLayoutData layoutData = ( _parentActivityDesigner.ParentDesigner as ProcessDesigner ).ActivityLayoutData;

			this.Clip = new RectangleGeometry( new Rect( 0,
			0, Width, Height ), layoutData.MainAreaLayoutData.EventsStripRadius, layoutData.MainAreaLayoutData.EventsStripRadius );
		}

		public void SetWidth( double newWidth )
		{
			// The strip is made 2 units narrower than the value given. Each designer then gets a
			// margin equal to its left offset on both sides, so a Width of 100 with a left offset
			// of 5 gives designers 90.
			Width = newWidth - 2;
			_iconsInnerBorder.Width = Width;

			foreach( ProcessEventDesigner designer in _eventDesigners )
			{
				designer.SetWidth( Width - 2 * Canvas.GetLeft( designer ) );
			}

			ProcessActivityDesignerLayoutData layoutData = ( _parentActivityDesigner.ParentDesigner as ProcessDesigner ).ActivityLayoutData;

			this.Clip = new RectangleGeometry( new Rect( 0,0, Width, Height ), layoutData.MainAreaLayoutData.EventsStripRadius, layoutData.MainAreaLayoutData.EventsStripRadius );
		}

		internal List<ProcessEventDesigner> EventDesigners
		{
			get
			{
				return _eventDesigners;
			}
		}



		/// <summary>
		/// Hides all of the events.
		/// </summary>
		internal void HideEvents()
		{
			if( _eventDesigners != null )
			{
				// Zero duration with HoldEnd sets opacity to 0 at once and holds it there.
				DoubleAnimation ease = new DoubleAnimation( 0, new Duration( TimeSpan.FromMilliseconds( 0 ) ), FillBehavior.HoldEnd );
				ease.Completed += new EventHandler( OnEventHidden );

				foreach( ProcessEventDesigner pEventDesigner in _eventDesigners )
				{
					// Designers are detached from the canvas but stay in _eventDesigners, so
					// ShowEvents can add them back.
					if( Children.Contains( pEventDesigner ) )
					{
						Children.Remove( pEventDesigner );
					}
					pEventDesigner.BeginAnimation( UIElement.OpacityProperty, ease );
				}
				ease.Completed -= new EventHandler( OnEventHidden );
			}
		}

		void OnEventHidden( object sender, EventArgs e )
		{
			if( _eventDesigners != null )
			{
				foreach( ProcessEventDesigner pEventDesigner in _eventDesigners )
				{
					if( Children.Contains( pEventDesigner ) )
					{
						Children.Remove( pEventDesigner );
					}
					// Clearing the animation and setting Opacity as a local value stops the held
					// animation value from overriding later opacity changes.
					pEventDesigner.BeginAnimation( UIElement.OpacityProperty, null );
					pEventDesigner.Opacity = 0;
				}
			}
		}


		/// <summary>
		/// Shows all of the events.
		/// </summary>
		internal void ShowEvents()
		{
			if( _eventDesigners != null )
			{
				DoubleAnimation ease = new DoubleAnimation( 1, new Duration( TimeSpan.FromMilliseconds( 0 ) ), FillBehavior.HoldEnd );
				ease.Completed += new EventHandler( OnEventShown );

				foreach( ProcessEventDesigner pEventDesigner in _eventDesigners )
				{
					// Designers are re-added at the end of the children, after the border
					// rectangle.
					if( !Children.Contains( pEventDesigner ) )
					{
						Children.Add( pEventDesigner );
					}

					pEventDesigner.BeginAnimation( UIElement.OpacityProperty, ease );
				}
				ease.Completed -= new EventHandler( OnEventShown );
			}
		}

		void OnEventShown( object sender, EventArgs e )
		{
			if( _eventDesigners != null )
			{
				foreach( ProcessEventDesigner pEventDesigner in _eventDesigners )
				{
					pEventDesigner.BeginAnimation( UIElement.OpacityProperty, null );
					pEventDesigner.Opacity = 1;
				}
			}
		}

		internal void ChangeColor( System.Windows.Media.Color newColor, System.Windows.Media.Color fontNameColor, System.Windows.Media.Color buttonsColor, System.Windows.Media.Color selectionColor )
		{
			// Skipped after Dispose, when the list is null.
			if( _eventDesigners != null )
			{
				_iconsInnerBorder.Stroke = new SolidColorBrush( newColor );
				Background = System.Windows.Media.Brushes.White;

				foreach( ProcessEventDesigner pEventDesigner in _eventDesigners )
				{
					pEventDesigner.ChangeColor( newColor, fontNameColor, buttonsColor, selectionColor );
				}
			}
		}

		internal ProcessEventDesigner GetProcessEventDesigner( SourceCode.Workflow.Authoring.Event @event )
		{
			if( _eventDesigners != null )
			{
				foreach( ProcessEventDesigner pEventDesigner in _eventDesigners )
				{
					// Matches by reference; the method returns null when the event has no designer
					// here or after Dispose.
					if( pEventDesigner.Event == @event )
					{
						return pEventDesigner;
					}
				}
			}

			return null;
		}
		#endregion

		#region IDisposable Members

		~ProcessActivityDesignerEventsArea()
		{
			// The finalizer only records disposal.
			Dispose( false );
			_isDisposed = true;
		}

		public void Dispose()
		{
			// Repeat calls return at once, so designers are disposed at most once.
			if( _isDisposed )
			{
				return;
			}

			Dispose( true ); // Dispose our stuff.
			GC.SuppressFinalize( this ); // Tells GC not to call the Finalizer. 
			_isDisposed = true;
		}

		protected virtual void Dispose( bool disposing )
		{
			// Only explicit disposal unhooks handlers and disposes the event designers.
			if( disposing )
			{
				// See if we turned on any events.
				if( _parentActivityDesigner != null &&
					_parentActivityDesigner.Activity != null )
				{
					// The service is fetched from the site when present, else from the process as
					// the constructor did.
					IComponentChangeService componentChangeService = null;
					if( _parentActivityDesigner.Activity.Site != null )
					{
						componentChangeService = _parentActivityDesigner.Activity.Site.GetService( typeof( IComponentChangeService ) ) as IComponentChangeService;
					}
					else if( _parentActivityDesigner.Activity.Process != null )
					{
						componentChangeService = _parentActivityDesigner.Activity.Process.GetService( typeof( IComponentChangeService ) ) as IComponentChangeService;
					}

					if( componentChangeService != null )
					{
						componentChangeService.ComponentAdded -= new ComponentEventHandler( icgs_ComponentAdded );
						componentChangeService.ComponentRemoving -= new ComponentEventHandler( icgs_ComponentRemoving );
						componentChangeService = null;
					}
					// Unhooked whenever the activity is still reachable, even when no change
					// service was found.
					_parentActivityDesigner.Activity.ItemRemoved -= new EventHandler<SourceCode.Framework.ItemChangeEventArgs>( Activity_ItemRemoved );
				}

				// Clean our events designer objects.
				if( _eventDesigners != null )
				{
					foreach( ProcessEventDesigner eventDesigner in _eventDesigners )
					{
						eventDesigner.Dispose();
					}
					// Cleared after each designer has been disposed; the list reference itself is
					// dropped just below.
					_eventDesigners.Clear();
				}

				// Clean everything else up.
				_parentActivityDesigner = null;
				_eventDesigners = null;
				_iconsInnerBorder = null;
			}
		}

		/// <summary>
		/// Used to determine if the Dispose method has been called for this class instance.
		/// </summary>
		///<DevNote>Due to the fact that developers will forget to manually call
		///Dispose before removing any contained items from the old Parent, we need 
		///to check that handlers are not firing after Dispose has been called</DevNote>
		public bool IsDisposed
		{
			get
			{
				return _isDisposed;
			}
		}
		#endregion

		#region DoReadOnlyLoad

		/// <summary>
		/// Does a read only version of the Component Added event handler.
		/// </summary>
		internal void DoReadOnlyLoad()
		{
			// Do all of the events again
			foreach( SourceCode.Workflow.Authoring.Event @event in _parentActivityDesigner.Activity.Events )
			{
				// Replays the add handler in model order, so each index from Events.IndexOf equals
				// the current list count and the designers end up in model order.
				icgs_ComponentAdded( _parentActivityDesigner.Activity, new ComponentEventArgs( @event ) );
			}
		}
		#endregion
	}
}
