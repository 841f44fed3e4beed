using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using System.Reflection;
using System.Resources;
using System;

namespace SourceCode.Management.SnapIns.Controls
{
    /// <summary>
    /// A UserControl deriving class that can load and save content, with support 
    /// for validating content as well making the UserControl more suitable to be hosted 
    /// within a dialog.
    /// </summary>
    public class ValidationContainer : UserControl, IValidateContent
    {
        #region Member Variables

        private ResourceMapper _mapper;
        private bool _dataLoaded;

        #endregion

        #region Construction

        /// <summary>
        /// Initializes a new ValidationContainer instance.
        /// </summary>
        public ValidationContainer()
        {
            InitializeComponent();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Called when the container is loaded.
        /// </summary>
        /// <param name="e"></param>
        /// <remarks>
        /// This override has been added to load data into the container. Loading is 
        /// deferred until the container has been fully loaded and all children 
        /// have been processed.
        /// </remarks>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            Enabled = false;

            // Queues LoadData on the message loop, so it runs after OnLoad returns and the child
            // controls have finished their own load handling, not inside this call.
            BeginInvoke(new Action(LoadData));

            Enabled = true;
        }

        /// <summary>
        /// Maps the resource strings by the name of the control.
        /// </summary>
        /// <param name="resourcePath"></param>
        /// <param name="assembly"></param>
        protected void MapResources(string resourcePath, Assembly assembly)
        {
            // Each call replaces the mapper held by this container.
            _mapper = new ResourceMapper(resourcePath, assembly);
            _mapper.MapResources(this);
        }

        /// <summary>
        /// Maps the resource strings by the name of the control.
        /// </summary>
        /// <param name="resourceManager"></param>
        protected void MapResources(ResourceManager resourceManager)
        {
            _mapper = new ResourceMapper(resourceManager);
            // Each call replaces the mapper held by this container.
            _mapper.MapResources(this);
        }

        /// <summary>
        /// Called when data needs to be loaded.
        /// </summary>
        protected virtual void OnLoadData()
        {
        }

        /// <summary>
        /// Called when data needs to be saved.
        /// </summary>
        protected virtual void OnSaveData()
        {
        }

        /// <summary>
        /// Called when the container needs to be deactivated to release any resources 
        /// and cached data and to prepare it for the next activation.
        /// </summary>
        /// <remarks>
        /// A deactivated container should be ready to have data loaded once again by 
        /// a call to the LoadData method in the IValidateContent interface.
        /// </remarks>
        protected virtual void OnDeactivate()
        {
        }

        /// <summary>
        /// Called to process any content validation.
        /// </summary>
        /// <param name="errors"></param>
        protected virtual void OnValidateContent(List<ValidationContentError> errors)
        {
        }

        /// <summary>
        /// Ensures a content error for a given control where its contents cannot be empty.
        /// For example, text box controls cannot be empty.
        /// </summary>
        /// <param name="control"></param>
        /// <param name="errorMessage"></param>
        /// <param name="errors"></param>
        protected void ValidateControl(Control control, string errorMessage, List<ValidationContentError> errors)
        {
            // Only TextBox controls are checked, and any other control type adds no error. Text
            // made only of spaces is not empty and passes.
            if (control is TextBox)
            {
                if (string.IsNullOrEmpty(((TextBox)control).Text))
                {
                    errors.Add(new ValidationContentError(control, errorMessage));
                }
            }
        }

        /// <summary>
        /// Called to load data.
        /// </summary>
        public void LoadData()
        {
            OnLoadData();
            // This flag is set only after OnLoadData returns. If OnLoadData throws, the flag stays
            // false and SaveData and ValidateContent keep doing nothing. Nothing here resets it,
            // so Deactivate leaves it true.
            _dataLoaded = true;
        }

        /// <summary>
        /// Called to save data.
        /// </summary>
        public void SaveData()
        {
            // Saving is skipped until LoadData has completed, so OnSaveData is never called on a
            // container whose deferred load has not yet run.
            if (_dataLoaded)
            {
                OnSaveData();
            }
        }

        /// <summary>
        /// Called when the container is deactivated.
        /// </summary>
        public void Deactivate()
        {
            OnDeactivate();
        }

        /// <summary>
        /// Called to validate content.
        /// </summary>
        /// <returns></returns>
        public List<ValidationContentError> ValidateContent()
        {
            List<ValidationContentError> errors = new List<ValidationContentError>();
            // Before data is loaded the list comes back empty, so a container that has not loaded
            // always passes validation.
            if (_dataLoaded)
            {
                OnValidateContent(errors);
            }

            return errors;
        }

        #endregion

        #region IDispose

        /// <summary>
        /// Releases the unmanaged resources used and optionally release the managed resources.
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion

        #region Component Designer generated code

        private IContainer components;

        private void InitializeComponent()
        {
            components = new Container();
            this.AutoScaleMode = AutoScaleMode.Font;
        }

        #endregion
    }
}

namespace SourceCode.Management.SnapIns.Controls
{
    /// <summary>
    /// Represents error information for a validated control.
    /// </summary>
    public class ValidationContentError
    {
        #region Member Variables

        private Control _control;
        private string _errorMsg;
        private ErrorIconAlignment _alignment;
        private int _padding;

        #endregion

        #region Construction

        /// <summary>
        /// Initializes a new ValidationContentError instance with the specified settings.
        /// </summary>
        /// <param name="control"></param>
        /// <param name="errorMessage"></param>
        public ValidationContentError(Control control, string errorMessage)
            : this(control, errorMessage, ErrorIconAlignment.MiddleRight, 0)
        {
        }

        /// <summary>
        /// Initializes a new ValidationContentError instance with the specified settings.
        /// </summary>
        /// <param name="control"></param>
        /// <param name="errorMessage"></param>
        /// <param name="alignment"></param>
        public ValidationContentError(Control control, string errorMessage, ErrorIconAlignment alignment)
            : this(control, errorMessage, alignment, 0)
        {
        }

        /// <summary>
        /// Initializes a new ValidationContentError instance with the specified settings.
        /// </summary>
        /// <param name="control"></param>
        /// <param name="errorMessage"></param>
        /// <param name="alignment"></param>
        /// <param name="padding"></param>
        public ValidationContentError(Control control, string errorMessage, ErrorIconAlignment alignment, int padding)
        {
            // No argument is checked here, and the values are kept exactly as given.
            _control = control;
            _errorMsg = errorMessage;
            _alignment = alignment;
            _padding = padding;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the control within error. This cannot be null.
        /// </summary>
        public Control Control
        {
            get { return _control; }
        }

        /// <summary>
        /// Gets the error message. This cannot be null or empty.
        /// </summary>
        public string ErrorMessage
        {
            get { return _errorMsg; }
        }

        /// <summary>
        /// Gets the alignment of the error indicator. The default is MiddleRight.
        /// </summary>
        public ErrorIconAlignment Alignment
        {
            get { return _alignment; }
        }

        /// <summary>
        /// Gets the padding for the error indicator. The default is 0.
        /// </summary>
        public int Padding
        {
            get { return _padding; }
        }

        #endregion
    }
}
