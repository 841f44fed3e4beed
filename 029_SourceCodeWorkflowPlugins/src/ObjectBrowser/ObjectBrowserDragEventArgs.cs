using System;
using System.Windows;

namespace SourceCode.Workflow.Plugins.ObjectBrowser
{
    /// <summary>
    /// Drag data over or dropped on an item, with the key and mouse state (see KeyStates). The
    /// plugin sets Effect to the operation it allows.
    /// </summary>
    public class ObjectBrowserDragEventArgs : EventArgs
    {
        private IDataObject _data;
        private int _keyState;

        public ObjectBrowserDragEventArgs(IDataObject data, int keyState)
        {
            _data = data;
            _keyState = keyState;
        }

        public IDataObject Data
        {
            get { return _data; }
        }

        public KeyStates KeyState
        {
            get { return (KeyStates)_keyState; }
        }

        public DragDropEffects Effect { get; set; }

        /// <summary>
        /// The WPF drag event this was made from.
        /// </summary>
        public DragEventArgs DragEventArgs { get; set; }

        /// <summary>
        /// The element the drag is over.
        /// </summary>
        public object Source { get; set; }
    }
}
