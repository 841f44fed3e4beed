/*
 * Builds a half-transparent copy of an event designer for the mouse to carry while it is dragged.
 * It also holds the drop target that callers fill in during the drag: the target activity, the
 * event to insert below, and the drop point. Dispose clears every reference once.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace SourceCode.Workflow.VisualDesigners
{
	/// <summary>
	/// Encapsulates media drag data and objects.
	/// </summary>
	internal class ProcessDragEventData : IDisposable
	{
		ProcessEventDesigner _eventBeingDragged;
		Canvas _dragObject;
		Point _mouseOffset;
		Point _mouseDropLocation;
		ProcessEventDesigner _insertBelowEvent;
		ProcessActivityDesigner _dropActivity;

		/// <summary>
		/// Constructor.
		/// </summary>       
		public ProcessDragEventData(ProcessEventDesigner eventBeingDragged)
		{
			_eventBeingDragged = eventBeingDragged;
			// The ghost is a new Canvas sized like the designer and painted with a VisualBrush of
			// it. The brush renders the live designer at 50% opacity without moving the designer
			// itself.
			_dragObject = new Canvas();
			_dragObject.Width = _eventBeingDragged.Width;
			_dragObject.Height = _eventBeingDragged.Height;
			_dragObject.Background = new VisualBrush(_eventBeingDragged);
			_dragObject.Opacity = 0.5;
			// Taken relative to the designer's top-left corner when this object is built. For
			// example, grabbing 10 px right and 5 px down gives (10,5).
			_mouseOffset = Mouse.GetPosition(eventBeingDragged);
		}

		#region Properties

		internal ProcessActivityDesigner DropActivity
		{
			get { return _dropActivity; }
			set { _dropActivity = value; }
		}

		internal ProcessEventDesigner InsertBelowEvent
		{
			get { return _insertBelowEvent; }
			set { _insertBelowEvent = value; }
		}

		internal Point MouseDropLocation
		{
			get { return _mouseDropLocation; }
			set { _mouseDropLocation = value; }
		}

		internal ProcessEventDesigner EventBeingDragged
		{
			get { return _eventBeingDragged; }
		}

		internal Point MouseOffset
		{
			get { return _mouseOffset; }
		}

		internal Canvas DragObject
		{
			get { return _dragObject; }
		}

		#endregion

		#region IDisposable
		bool _isDisposed;

		~ProcessDragEventData()
		{
			Dispose(false);
			_isDisposed = true;
		}

		public void Dispose()
		{
			// The guard makes repeated Dispose calls harmless.
			if (_isDisposed)
				return;
			Dispose(true);
			GC.SuppressFinalize(this);
			_isDisposed = true;
		}

		protected virtual void Dispose(bool disposing)
		{
			// Only the explicit Dispose path drops these references; the finalizer passes false
			// and clears nothing.
			if (disposing)
			{
				_dragObject = null;
				_dropActivity = null;
				_eventBeingDragged = null;
				_insertBelowEvent = null;
			}
		}

		public bool IsDisposed
		{
			get { return _isDisposed; }
		}

		#endregion
	}
}
