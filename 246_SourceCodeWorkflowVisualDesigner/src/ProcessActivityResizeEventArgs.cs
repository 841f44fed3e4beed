/*
 * Carries an activity's size before and after a resize as read-only values, set once by the
 * constructor and returned unchanged to event handlers.
 */
using System;
using System.Windows;

namespace SourceCode.Workflow.VisualDesigners
{
    internal class ProcessActivityResizeEventArgs : EventArgs
    {
        private Size _originalSize;
        private Size _newSize;

        public ProcessActivityResizeEventArgs(Size originalSize, Size newSize)
        {
            _newSize = newSize;
            _originalSize = originalSize;
        }

        public Size OriginalSize
        {
            get { return _originalSize; }
        }

        public Size NewSize
        {
            get { return _newSize; }
        }
    }
}
