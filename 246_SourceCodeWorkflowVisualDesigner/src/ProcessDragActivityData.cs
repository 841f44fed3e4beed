/*
 * Holds the state of one activity drag on a canvas: the activity designer, the mouse offset, the
 * designer's starting Canvas.Left/Top position, and a drag-leave location that callers can update.
 * Dispose releases the designer reference, and later calls do nothing.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace SourceCode.Workflow.VisualDesigners
{
	/// <summary>
	/// Encapsulates media drag data and objects.
	/// </summary>
	internal class ProcessDragActivityData : IDisposable
	{
		Point _originalLocation;
		ProcessActivityDesigner _activityToDrag;
		Point _dragLeaveLocation;
		Point _mouseOffset;

		/// <summary>
		/// Constructor.
		/// </summary>       
		internal ProcessDragActivityData(ProcessActivityDesigner activityToDrag, Point mouseOffset)
		{
			_activityToDrag = activityToDrag;
			_mouseOffset = mouseOffset;
			// Reads the attached Canvas.Left/Top values, so an activity that never had them set
			// starts at NaN coordinates.
			_originalLocation = new Point(Canvas.GetLeft(activityToDrag), Canvas.GetTop(activityToDrag));
			// Starts equal to the original position, so the value is set even if no caller ever
			// assigns it.
			_dragLeaveLocation = _originalLocation;
		}

		#region Properties

		internal Point MouseOffset
		{
			get { return _mouseOffset; }
		}

		internal Point OriginalLocation
		{
			get { return _originalLocation; }
		}

		internal Point DragLeaveLocation
		{
			get { return _dragLeaveLocation; }
			set { _dragLeaveLocation = value; }
		}

		internal ProcessActivityDesigner ActivityDesigner
		{
			get { return _activityToDrag; }
		}

		#endregion

		#region IDisposable
		bool _isDisposed;

		~ProcessDragActivityData()
		{
			Dispose(false);
			_isDisposed = true;
		}

		public void Dispose()
		{
			// Repeated Dispose calls return here, so cleanup and SuppressFinalize run only once.
			if (_isDisposed)
				return;
			Dispose(true);
			GC.SuppressFinalize(this);
			_isDisposed = true;
		}

		protected virtual void Dispose(bool disposing)
		{
			// Only an explicit Dispose clears the reference; the finalizer path passes false and
			// leaves it alone.
			if (disposing)
				_activityToDrag = null;
		}

		public bool IsDisposed
		{
			get { return _isDisposed; }
		}

		#endregion
	}
}
