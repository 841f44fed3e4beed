/*
 * Holds a form's name, description and thumbnail bitmap, with a dispose pattern that releases the
 * bitmap.
 */
using System;
using System.Drawing;
namespace SourceCode.Workflow.Design.SharePoint.WorkflowIntegration.Shared
{
    public class IPDefaultForm : IDisposable
    {
        private bool _isDisposed;
        private string _name;
        private string _description;
        private Bitmap _thumbnail;

        /// <summary>
        /// Assigns through the properties, which store the values exactly as given, null included.
        /// </summary>
        public IPDefaultForm(string Name, string Description, Bitmap Thumbnail)
        {
            this.Name = Name;
            this.Description = Description;
            this.Thumbnail = Thumbnail;
        }

        /// <summary>
        /// Runs only when Dispose was not called, and passes false so the bitmap, a finalizable
        /// object itself, is left alone.
        /// </summary>
        ~IPDefaultForm()
        {
            // Finalizer calls Dispose(false)
            Dispose(false);
            _isDisposed = true;
        }
        #region IDisposable Members

        public void Dispose()
        {
            if (_isDisposed)
            {
                return;
            }

            // Take yourself off the Finalization queue 
            // to prevent finalization code for this object
            // from executing a second time.
            Dispose(true);
            GC.SuppressFinalize(this);
            _isDisposed = true;
        }

        #endregion

        /// <summary>
        /// With disposing true, the thumbnail is disposed and dropped; from the finalizer only the
        /// two strings are cleared. Because Dispose releases the bitmap held at that moment,
        /// callers should not keep using it after Dispose.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (_thumbnail != null)
                {
                    _thumbnail.Dispose();
                }
                _thumbnail = null;
            }
            _name = null;
            _description = null;
        }

        #region IsDisposed
        public bool IsDisposed
        {
            get
            {
                return _isDisposed;
            }
        }
        #endregion

        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                _name = value;
            }
        }
        public string Description
        {
            get
            {
                return _description;
            }
            set
            {
                _description = value;
            }
        }
        /// <summary>
        /// The setter replaces the bitmap without disposing the previous one; only the bitmap held
        /// when Dispose runs is released.
        /// </summary>
        public Bitmap Thumbnail
        {
            get
            {
                return _thumbnail;
            }
            set
            {
                _thumbnail = value;
            }
        }
    }
}
