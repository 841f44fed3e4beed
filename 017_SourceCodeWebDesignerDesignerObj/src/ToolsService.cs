using System;
using System.Windows;
using System.Windows.Controls;

namespace SourceCode.WebDesigner.Designer.ObjectModel
{
    /// <summary>
    /// Base class for Copy, Paste, Cut, Delete, etc.  
    /// Inherit this class and assign instance to designer tab
    /// to handle actions.
    /// </summary>
    public abstract class ToolsService
    {
        /// <summary>
        /// Subclasses override the On methods to do the work and then call the base so the matching
        /// event fires afterwards.
        /// </summary>
        private bool _canShowProperties;
        private bool _isBusy;

        public event EventHandler Copy;
        public event EventHandler Paste;
        public event EventHandler Cut;
        public event EventHandler Properties;
        public event EventHandler Delete;

        /// <summary>
        /// Raises the Copy Event.  
        /// Can be overridden for custom operations.
        /// </summary>
        public virtual void OnCopy()
        {
            if (Copy != null)
                Copy(this, EventArgs.Empty);
        }

        /// <summary>
        /// Raises the Paste Event.  
        /// Can be overridden for custom operations.
        /// </summary>
        /// <param name="data"></param>
        public virtual void OnPaste(string data)
        {
            if (Paste != null)
                Paste(this, EventArgs.Empty);
        }

        /// <summary>
        /// Raises the Cut Event.  
        /// Can be overridden for custom operations.
        /// </summary>
        public virtual void OnCut()
        {
            if (Cut != null)
                Cut(this, EventArgs.Empty);
        }

        /// <summary>
        /// Raises the Properties event.
        /// </summary>
        public virtual void OnProperties()
        {
            if (Properties != null)
                Properties(this, EventArgs.Empty);
        }

        /// <summary>
        /// Raises the Delete event.
        /// </summary>
        public virtual void OnDelete()
        {
            if (Delete != null)
                Delete(this, EventArgs.Empty);
        }

        /// <summary>
        /// determines if copy should be enabled
        /// </summary>
        public virtual bool CanCopy
        {
            // All actions are enabled by default; subclasses narrow them down.
            get { return true; }
        }

        /// <summary>
        /// determines if paste should be enabled
        /// </summary>
        public virtual bool CanPaste
        {
            get { return true; }
        }

        /// <summary>
        /// determines if cut should be enabled
        /// </summary>
        public virtual bool CanCut
        {
            get { return true; }
        }

        /// <summary>
        /// determines if properties should be enabled
        /// </summary>
        public bool CanShowProperties
        {
            get { return _canShowProperties; }
            set { _canShowProperties = value; }
        }

        /// <summary>
        /// determines if delete should be enabled
        /// </summary>
        public virtual bool CanDelete
        {
            get { return true; }
        }

        /// <summary>
        /// determines if save should be enabled
        /// </summary>
        public virtual bool CanSave
        {
            get { return true; }
        }

        /// <summary>
        /// returns wether or not the current context is busy
        /// </summary>
        public virtual bool IsBusy
        {
            get { return _isBusy; }
            set { _isBusy = value; }
        }
    }
}
