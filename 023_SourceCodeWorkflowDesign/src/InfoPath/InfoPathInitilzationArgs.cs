/*
 * Carries four strings (site URL, library, form template and view) and clears them on disposal.
 */
using System;
using SourceCode.Workflow.Design.InfoPath.FormTemplate;

namespace SourceCode.Workflow.Design.InfoPath
{
    public class InfoPathInitilzationArgs : IDisposable
    {
        string _siteURL;
        string _library;
        string _formtemplate;
        string _view;
        bool _isDisposed;

        //constructor
        public InfoPathInitilzationArgs()
        { }

        //properties
        public string SiteURL
        {
            get { return _siteURL; }
            set { _siteURL = value; }
        }

        public string Library
        {
            get { return _library; }
            set { _library = value; }
        }

        public string Formtemplate
        {
            get { return _formtemplate; }
            set { _formtemplate = value; }
        }

        public string View
        {
            get { return _view; }
            set { _view = value; }
        }

        #region IDisposable Members

        /// <summary>
        /// Implement finalizer
        /// </summary>
        ~InfoPathInitilzationArgs()
        {
            // On the finalizer path Dispose(false) still nulls the strings, because Dispose(bool)
            // ignores its flag.
            this.Dispose(false);
            this._isDisposed = true;
        }

        public void Dispose()
        {
            // A repeat call returns at once, so the strings are cleared and finalization is
            // suppressed only on the first call.
            if (this._isDisposed == true)
                // Do nothing
                return;

            // Supress the finalizer call
            this.Dispose(true);
            GC.SuppressFinalize(this);
            this._isDisposed = true;
        }

        /// <summary>
        /// Clears all four references whatever the flag; an override that skips the base call
        /// leaves them set.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            this._formtemplate = null;
            this._library = null;
            this._siteURL = null;
            this._view = null;
        }

        /// <summary>
        /// Becomes true after Dispose(); the property setters do not check it and still assign
        /// afterwards.
        /// </summary>
        public bool IsDisposed
        {
            get { return this._isDisposed; }
        }

        #endregion
    }
}
