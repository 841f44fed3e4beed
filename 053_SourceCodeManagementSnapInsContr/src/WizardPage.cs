using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;

namespace SourceCode.Management.SnapIns.Controls
{
    /// <summary>
    /// A specialized UserControl that hosts controls much like a page.
    /// </summary>
    public class WizardPage : UserControl
    {
        /// <summary>
        /// The designer size of 640 x 480 is what WizardHost uses when sizing to the largest page,
        /// unless a derived page changes it.
        /// </summary>
        public WizardPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Process when the page is activated
        /// </summary>
        protected internal virtual void OnActivate()
        {
        }

        /// <summary>
        /// Validate the page's controls and their values reporting back
        /// any validation errors.
        /// </summary>
        internal List<ValidationContentError> ValidatePage()
        {
            // A new list is made on each call, so errors from an earlier validation are never
            // returned again.
            List<ValidationContentError> errors = new List<ValidationContentError>();
            OnValidate(errors);

            return errors;
        }

        /// <summary>
        /// Validation logic on the page.
        /// </summary>
        /// <param name="errors"></param>
        protected virtual void OnValidate(List<ValidationContentError> errors)
        {
        }

        /// <summary>
        /// Process when the page is deactivated
        /// </summary>
        protected internal virtual void OnDeactivate()
        {
        }

        #region Properties

        /// <summary>
        /// Gets the host acting as parent to this wizard page.
        /// </summary>
        public WizardHost Host { get; internal set; }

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
            SuspendLayout(); 
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            Name = "WizardPage";
            Size = new System.Drawing.Size(640, 480); 
            ResumeLayout(false);
        }

        #endregion
    }
}
