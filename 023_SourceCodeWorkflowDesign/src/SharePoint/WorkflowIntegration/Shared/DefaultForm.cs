using System;
using SourceCode.Workflow.Common.WorkflowIntegration;

namespace SourceCode.Workflow.Design.SharePoint.WorkflowIntegration.Shared
{
    /// <summary>
    /// Disposal uses the standard dispose pattern
    /// </summary>
    public class DefaultForm : IDisposable
    {
        /// <summary>
        /// Private field to FormsTechnology
        /// </summary>
        private FormsTechnologies _formsTechnology;

        /// <summary>
        /// Private field to FormPageType
        /// </summary>
        private FormPageTypes _formPageType;

        /// <summary>
        /// Private field to Name
        /// </summary>
        private string _name;

        /// <summary>
        /// Private field to Description
        /// </summary>
        private string _description;

        /// <summary>
        /// Private variable to keep track of whether Dispose has been called
        /// </summary>
        private bool _isDisposed;

        #region Constructors\Destructors

        /// <summary>
        /// Initializes a new instance of <see cref="DefaultForm"/>
        /// </summary>
        public DefaultForm()
        {
        }

        /// <summary>
        /// Initializes a new instance of <see cref="DefaultForm"/>
        /// </summary>
        /// <param name="formsType">
        /// The <see cref="FormsTechnologies"/>
        /// </param>
        /// <param name="formPageType">
        /// The <see cref="FormPageTypes"/>
        /// </param>
        /// <param name="Name">
        /// The name includes the extension of the form
        /// (ex. 'DefaultForm.aspx', 'DefaultForm.xsn', etc...)
        /// </param>
        /// <param name="Description">
        /// The description of the form
        /// </param>
        public DefaultForm(FormsTechnologies formsType, FormPageTypes formPageType, string Name, string Description)
        {
            // Values are assigned through the properties rather than the fields, so any logic
            // later added to the setters also runs during construction.
            FormsTechnology = formsType;
            FormPageType = formPageType;
            this.Name = Name;
            this.Description = Description;
        }
        #endregion

        #region Public Properties

        /// <summary>
        /// Forms technology property
        /// </summary>
        public SourceCode.Workflow.Common.WorkflowIntegration.FormsTechnologies FormsTechnology
        {
            get
            {
                return this._formsTechnology;
            }
            set
            {
                this._formsTechnology = value;
            }
        }

        /// <summary>
        /// Form page type property
        /// </summary>
        public SourceCode.Workflow.Common.WorkflowIntegration.FormPageTypes FormPageType
        {
            get
            {
                return this._formPageType;
            }
            set
            {
                this._formPageType = value;
            }
        }

        /// <summary>
        /// Form name property
        /// </summary>
        public string Name
        {
            get
            {
                return this._name;
            }
            set
            {
                this._name = value;
            }
        }

        /// <summary>
        /// Gets or sets the _description
        /// </summary>
        public string Description
        {
            get
            {
                return this._description;
            }
            set
            {
                this._description = value;
            }
        }
        #endregion

        #region IDisposable Members

        /// <summary>
        /// The finalizer
        /// </summary>
        ~DefaultForm()
        {
            // Pass false because this is being called by the GC 
            // and managed objects will already have been finalized.
            // This prevents problems with wrappers, etc.
            this.Dispose(false);
            // The instance is marked disposed once the finalizer has run. Dispose(false) only
            // drops string references, so there is no managed cleanup left to repeat.
            this._isDisposed = true;
        }

        /// <summary>
        /// Public implementation of Dispose pattern callable by consumers.
        /// </summary>
        public void Dispose()
        {
            // This guard makes Dispose(true) and SuppressFinalize run at most once per instance.
            if (this._isDisposed)
            {
                return;
            }

            // Passing true tells the overridable Dispose that it was called explicitly, so a
            // subclass may also release managed objects.
            this.Dispose(true);
            // After an explicit dispose the finalizer has nothing left to do, so the GC is told to
            // skip it.
            GC.SuppressFinalize(this);
            // The flag is set only after cleanup. If Dispose(bool) throws, the flag stays false
            // and a later call will try again.
            this._isDisposed = true;
        }

        /// <summary>
        /// Releases the form's fields
        /// </summary>
        /// <param name="disposing">Called explicity, or from the finalizer</param>
        protected virtual void Dispose(bool disposing)
        {
            // Only the reference fields are cleared; the two enum fields keep their values after
            // disposal.
            this._name = null;
            this._description = null;
            this._name = null;
        }

        /// <summary>
        /// Returns if the object is already disposed or not
        /// </summary>
        public bool IsDisposed
        {
            // This becomes true after Dispose() completes or after the finalizer runs.
            get { return this._isDisposed; }
        }
        #endregion
    }
}
