/*
 * Shows a list of WizardPage controls one at a time inside a fixed dialog and moves between them
 * with Back, Next, Finish and Cancel buttons. Initialize must be called before the form is shown:
 * it stores the pages, sizes the form to the largest page and gives each page this form as its
 * Host. OnShown then throws if there are no pages, and otherwise displays the first page. Next and
 * Finish validate the current page, mark each failing control through the ErrorProvider, and move
 * on or close only when the page reports no errors. Marked errors are kept in a shared list so
 * that a later successful step can remove their icons.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace SourceCode.Management.SnapIns.Controls
{
    /// <summary>
    /// A Wizard-like Host that accepts a sequence of WizardPages to display. Unlike a true
    /// Wizards, this host allows a user to step through the pages or to directly open a page.
    /// </summary>
    public class WizardHost : Form
    {
        #region Member Variables

        /// <summary>
        /// Index into _wizardPages of the page on screen. Back and Next move it by one and rely on
        /// the buttons disabled by UpdateButtonStates to keep it within 0 to Count - 1.
        /// </summary>
        private int _currentPageIndex;
        private List<WizardPage> _wizardPages;
        /// <summary>
        /// Every error currently marked on a control, so that ClearErrors can blank each icon. It
        /// grows across failed validations until a successful Next or Finish clears it.
        /// </summary>
        private List<ValidationContentError> _errors;

        #endregion
        #region Constructor

        /// <summary>
        /// Initializes a new WizardHost instance.
        /// </summary>
        public WizardHost()
        {
            InitializeComponent();

            _errors = new List<ValidationContentError>();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Sets the content on the host from the current page.
        /// </summary>
        /// <param name="page"></param>
        private void SetPageContent(WizardPage page)
        {
            // The page's activation hook runs before the page is placed in the panel.
            page.OnActivate();

            // With Title "Setup" and page Text "Options", the title bar reads "Setup - Options". A
            // null Title formats as empty, giving " - Options".
            Text = string.Format("{0} - {1}", Title, page.Text);

            // Clearing the panel removes the previous page without disposing it, so Back can show
            // it again.
            pnlPageHost.Controls.Clear();
            pnlPageHost.Controls.Add(page);

            UpdateButtonStates();
        }

        /// <summary>
        /// Updates buttons states based on the number of pages in the wizard.
        /// </summary>
        private void UpdateButtonStates()
        {
            // With three pages, index 0 enables only Next, index 1 enables Back and Next, and
            // index 2 enables Back and Finish. A single page enables only Finish. Cancel is never
            // changed here.
            if (_wizardPages.Count > 1)
            {
                if (_currentPageIndex == _wizardPages.Count - 1)
                {
                    btnBack.Enabled = true;
                    btnNext.Enabled = false;
                    btnFinish.Enabled = true;
                }
                else if (_currentPageIndex == 0)
                {
                    btnBack.Enabled = false;
                    btnNext.Enabled = true;
                    btnFinish.Enabled = false;
                }
                else
                {
                    btnBack.Enabled = true;
                    btnNext.Enabled = true;
                    btnFinish.Enabled = false;
                }
            }
            else
            {
                btnBack.Enabled = false;
                btnNext.Enabled = false;
                btnFinish.Enabled = true;
            }
        }

        /// <summary>
        /// Clears errors that have been set previously.
        /// </summary>
        private void ClearErrors()
        {
            foreach (ValidationContentError error in _errors)
            {
                // An empty message removes the ErrorProvider icon for that control.
                errProvider.SetError(error.Control, string.Empty);
            }

            _errors.Clear();
        }

        /// <summary>
        /// Validates the page required asking for validation errors.
        /// </summary>
        /// <param name="page"></param>
        /// <returns></returns>
        private bool ValidatePage(WizardPage page)
        {
            // The page's ValidatePage collects whatever its OnValidate override adds. These errors
            // are recorded even when the list is empty, so _errors only grows here.
            List<ValidationContentError> errors = page.ValidatePage();
            _errors.AddRange(errors);

            if (errors.Count > 0)
            {
                foreach (ValidationContentError error in errors)
                {
                    // Padding and alignment are applied before the message, so the icon appears in
                    // its final position.
                    errProvider.SetIconPadding(error.Control, error.Padding);
                    errProvider.SetIconAlignment(error.Control, error.Alignment);
                    errProvider.SetError(error.Control, error.ErrorMessage);
                }

                return false;
            }

            return true;
        }

        /// <summary>
        /// Show an error message.
        /// </summary>
        /// <param name="errorMsg"></param>
        private void ShowError(string errorMsg)
        {
            // The message box is owned by this form and uses the current title bar text as its
            // caption.
            MessageBox.Show(this, errorMsg, Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        /// <summary>
        /// Initializes the host with wizard pages.
        /// </summary>
        /// <param name="pages"></param>
        public void Initialize(List<WizardPage> pages)
        {
            //
            // Always startup at zero
            //
            _currentPageIndex = 0;
            // The caller's list is kept by reference, so later changes to it affect navigation.
            _wizardPages = pages;

            //
            // Size the wizard out to the biggest pages width/height
            //
            if (pages.Count > 0)
            {
                // Pages of 500x300 and 600x250 give a form 620 wide and 384 high. The sizing is
                // skipped for an empty list, which OnShown then rejects.
                int maxWidth = 0;
                int maxHeight = 0;

                foreach (WizardPage page in _wizardPages)
                {
                    if (page.Width > maxWidth)
                    {
                        maxWidth = page.Width;
                    }

                    if (page.Height > maxHeight)
                    {
                        maxHeight = page.Height;
                    }
                }

                Width = maxWidth + 20;
                Height = maxHeight + 84;
            }

            //
            // Allow the Host of the wizard to show feedback on the host
            // such as error messages.
            //
            foreach (WizardPage page in pages)
            {
                // Every page gets its Host here, including pages not yet shown.
                page.Host = this;
            }
        }

        /// <summary>
        /// Process once the form is shown on screen.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);

            // The check happens at show time, so showing the form without calling Initialize, or
            // with an empty list, fails here.
            if ((_wizardPages == null) || ((_wizardPages != null) && (_wizardPages.Count == 0)))
            {
                throw new InvalidOperationException("Cannot launch the WizardHost with no pages.");
            }

            if ((_currentPageIndex >= 0) && (_currentPageIndex < _wizardPages.Count))
            {
                SetPageContent(CurrentPage);
            }
        }

        /// <summary>
        /// Draw an etched line above the button panel placed on the form.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);

            // A dark gray line with a white line one pixel below gives an etched look. It sits 70
            // pixels above the form's bottom edge and runs from x = 12 to 20 pixels short of the
            // right edge, using the outer form size rather than the client size.
            e.Graphics.DrawLine(new Pen(Color.DarkGray), 
                new Point(12, Height - 70), new Point(Width - 20, Height - 70));

            e.Graphics.DrawLine(new Pen(Color.White),
                new Point(12, Height - 69), new Point(Width - 20, Height - 69));
        }

        /// <summary>
        /// Ensures that the etched lined is repainted when the form is sized
        /// by invalidating the control.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);

            // The line positions depend on Width and Height, so without this repaint a resize
            // would leave stale lines.
            Invalidate();
        }

        /// <summary>
        /// Back one page.
        /// </summary>
        private void Back()
        {
            try
            {
                // Going back skips validation, does not call OnDeactivate on the page being left,
                // and leaves any marked errors in place.
                _currentPageIndex--;
                SetPageContent(CurrentPage);
            }
            catch (Exception ex)
            {
                // An exception from a page hook or from navigation is reported and then closes the
                // wizard.
                ShowError(string.Format("An unknown error occurred. Reason - {0}", ex.Message));
                Close();
            }
        }

        /// <summary>
        /// Advance to the next page.
        /// </summary>
        private void Next()
        {
            try
            {
                if (ValidatePage(CurrentPage))
                {
                    ClearErrors();

                    // The page is deactivated before the index moves, while CurrentPage still
                    // refers to the page being left.
                    CurrentPage.OnDeactivate();

                    _currentPageIndex++;
                    SetPageContent(CurrentPage);
                }
            }
            catch (Exception ex)
            {
                ShowError(string.Format("An unknown error occurred. Reason - {0}", ex.Message));
                Close();
            }
        }

        /// <summary>
        /// Finishes the wizard.
        /// </summary>
        private void Finish()
        {
            try
            {
                if (ValidatePage(CurrentPage))
                {
                    // Finish closes only when the current page has no errors. It deactivates that
                    // page before clearing errors, the reverse of the order in Next.
                    CurrentPage.OnDeactivate();
                    ClearErrors();
                    Close();
                }
            }
            catch (Exception ex)
            {
                ShowError(string.Format("An unknown error occurred. Reason - {0}", ex.Message));
                Close();
            }
        }

        /// <summary>
        /// Cancels execution.
        /// </summary>
        private void Cancel()
        {
            // Cancel closes the form without validating or calling OnDeactivate.
            Close();
        }

        #endregion

        #region Events

        private void btnBack_Click(object sender, EventArgs e)
        {
            Back();
        }

        private void btnNext_Click(object sender, EventArgs e)
        {
            Next();
        }

        private void btnFinish_Click(object sender, EventArgs e)
        {
            Finish();
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            Cancel();
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the current page.
        /// </summary>
        private WizardPage CurrentPage
        {
            // There is no range check here, so an out-of-range index throws
            // ArgumentOutOfRangeException, which Back, Next and Finish catch and report.
            get { return _wizardPages[_currentPageIndex]; }
        }

        /// <summary>
        /// Gets or sets the title used in the window title bar.
        /// </summary>
        public string Title { get; set; }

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

        private Button btnBack;
        private Button btnNext;
        private Button btnFinish;
        private Button btnCancel;
        private Panel pnlPageHost;
        private IContainer components;
        /// <summary>
        /// The ErrorProvider is bound to this form and its icons never blink.
        /// </summary>
        private ErrorProvider errProvider;

        private void InitializeComponent()
        {
            components = new Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(WizardHost));
            btnBack = new Button();
            btnNext = new Button();
            btnFinish = new Button();
            btnCancel = new Button();
            pnlPageHost = new Panel();
            errProvider = new ErrorProvider(components);
            ((System.ComponentModel.ISupportInitialize)(errProvider)).BeginInit();
            SuspendLayout();
            // 
            // btnBack
            // 
            btnBack.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            btnBack.Location = new System.Drawing.Point(217, 302);
            btnBack.Name = "btnBack";
            btnBack.Size = new System.Drawing.Size(75, 23);
            btnBack.TabIndex = 7;
            btnBack.Text = "&Back";
            btnBack.UseVisualStyleBackColor = true;
            btnBack.Click += new System.EventHandler(btnBack_Click);
            // 
            // btnNext
            // 
            btnNext.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            btnNext.Location = new System.Drawing.Point(298, 302);
            btnNext.Name = "btnNext";
            btnNext.Size = new System.Drawing.Size(75, 23);
            btnNext.TabIndex = 6;
            btnNext.Text = "&Next";
            btnNext.UseVisualStyleBackColor = true;
            btnNext.Click += new System.EventHandler(btnNext_Click);
            // 
            // btnFinish
            // 
            btnFinish.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            btnFinish.Location = new System.Drawing.Point(379, 302);
            btnFinish.Name = "btnFinish";
            btnFinish.Size = new System.Drawing.Size(75, 23);
            btnFinish.TabIndex = 5;
            btnFinish.Text = "&Finish";
            btnFinish.UseVisualStyleBackColor = true;
            btnFinish.Click += new System.EventHandler(btnFinish_Click);
            // 
            // btnCancel
            // 
            btnCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            btnCancel.Location = new System.Drawing.Point(460, 302);
            btnCancel.Name = "btnCancel";
            btnCancel.Size = new System.Drawing.Size(75, 23);
            btnCancel.TabIndex = 4;
            btnCancel.Text = "&Cancel";
            btnCancel.UseVisualStyleBackColor = true;
            btnCancel.Click += new System.EventHandler(btnCancel_Click);
            // 
            // pnlPageHost
            // 
            pnlPageHost.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            pnlPageHost.BackColor = SystemColors.ActiveBorder;
            pnlPageHost.Location = new System.Drawing.Point(4, 4);
            pnlPageHost.Name = "pnlPageHost";
            pnlPageHost.Size = new System.Drawing.Size(539, 286);
            pnlPageHost.TabIndex = 8;
            // 
            // errProvider
            // 
            errProvider.BlinkStyle = ErrorBlinkStyle.NeverBlink;
            errProvider.ContainerControl = this;
            // 
            // WizardHost
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new System.Drawing.Size(547, 337);
            Controls.Add(pnlPageHost);
            Controls.Add(btnBack);
            Controls.Add(btnNext);
            Controls.Add(btnFinish);
            Controls.Add(btnCancel);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            MaximizeBox = false;
            Name = "WizardHost";
            SizeGripStyle = SizeGripStyle.Hide;
            StartPosition = FormStartPosition.CenterScreen;
            Text = "WizardHost";
            ((System.ComponentModel.ISupportInitialize)(errProvider)).EndInit();
            ResumeLayout(false);
        }

        #endregion
    }
}
