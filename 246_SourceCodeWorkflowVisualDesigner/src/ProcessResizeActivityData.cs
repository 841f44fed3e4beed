/*
 * Records a resize gesture on a process activity designer as the drag begins. The constructor
 * captures the designer, the resize direction, the mouse start point, and the designer's size and
 * canvas position at that moment. These values are exposed only through read-only getters, so they
 * stay a fixed baseline for the whole drag. The IDisposable members only track a disposed flag,
 * and the cleanup hook does no work.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace SourceCode.Workflow.VisualDesigners
{
    internal class ProcessResizeActivityData : IDisposable
    {
        private ProcessActivityDesigner _currentMouseLeftButtonActionActivity;
        private ResizeDirections _resizeDirection;
        private Size _originalSize;
        private Point _mouseStartPosition;
        private Point _originalLocation;

        internal ProcessResizeActivityData(ProcessActivityDesigner activity, ResizeDirections direction, Point mouseStartPosition)
        {
            _currentMouseLeftButtonActionActivity = activity;
            _resizeDirection = direction;
            // Size comes from the designer's MainArea width and height, while location comes from
            // the designer's own Canvas Left and Top attached values, which are NaN if never set.
            _originalSize = new Size(activity.MainArea.Width, activity.MainArea.Height);
            _originalLocation = new Point(Canvas.GetLeft(activity), Canvas.GetTop(activity));
            _mouseStartPosition = mouseStartPosition;
        }

        internal Point OriginalLocation
        {
            get
            {
                return _originalLocation;
            }
        }

        internal Point MouseStartPosition
        {
            get
            {
                return _mouseStartPosition;
            }
        }

        internal ProcessActivityDesigner ActivityDesigner
        {
            get { return _currentMouseLeftButtonActionActivity; }
        }

        internal ResizeDirections Direction
        {
            get { return _resizeDirection; }
        }

        internal Size OriginalSize
        {
            get { return _originalSize; }
        }

        #region IDisposable Members

        // Flag: Has Dispose already been called?
        private bool _isDisposed = false;

        /// <summary>
        /// Runs only when Dispose was never called, because Dispose suppresses finalization; false
        /// tells the hook not to touch managed objects.
        /// </summary>
        ~ProcessResizeActivityData()
        {
            // Do not re-create Dispose clean-up code here.
            // Calling Dispose(false) is optimal in terms of
            // readability and maintainability.
            Dispose(false);
            _isDisposed = true;
        }

        public void Dispose()
        {
            // A repeated call returns here, so Dispose(true) and SuppressFinalize run at most
            // once.
            if (_isDisposed)
                return;
            Dispose(true);
            // Suppress finalization.
            GC.SuppressFinalize(this);
            _isDisposed = true;
        }

        // Protected implementation of Dispose pattern.
        protected virtual void Dispose(bool disposing)
        {
        }

        public bool IsDisposed
        {
            get { return _isDisposed; }


        }

        #endregion
    }
}
