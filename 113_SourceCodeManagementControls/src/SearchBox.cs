/*
 * Provides a search text box with a picture button that switches between search and reset.
 * DeleteMode records which one the button does next: a click in search mode shows the reset icon
 * and adds the text to the autocomplete list, and a click in reset mode clears the box. Typing
 * after a search returns the button to search mode. Both paths raise their own events.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace SourceCode.Management.Controls
{
    public class SearchBox : UserControl
    {
        /// <summary>
        /// True after a search has run, meaning the next click clears the box.
        /// </summary>
        public bool DeleteMode = false;
        /// <summary>
        /// Set while ResetSearch clears the box, so its TextChanged does not flip DeleteMode or
        /// raise SearchTextChanged.
        /// </summary>
        private bool _isResetting = false;

        private IContainer components;
        private TextBox txtSearch;
        private PictureBox btnSearch;

        public SearchBox()
        {
            InitializeComponent();
            txtSearch.AutoCompleteCustomSource = new AutoCompleteStringCollection();
            txtSearch.SizeChanged += txtSearch_SizeChanged;
        }

        private void txtSearch_SizeChanged(object sender, EventArgs e)
        {
            // Keeps the button 20 px inside the text box's right edge; for example, a width of 185
            // puts it at x=165.
            btnSearch.Location = new System.Drawing.Point(txtSearch.Width - 20, btnSearch.Location.Y);
        }

        public event EventHandler SearchClicked;
        private void btnSearch_Click(object sender, EventArgs e)
        {
            if (!DeleteMode)
            {
                btnSearch.Image = Resources.SearchReset;
                // Empty text and text already in the list are not added, so the suggestions hold
                // no duplicates.
                if (!string.IsNullOrEmpty(txtSearch.Text) 
                    && !txtSearch.AutoCompleteCustomSource.Contains(txtSearch.Text))
                {
                    txtSearch.AutoCompleteCustomSource.Add(txtSearch.Text);
                }
            }
            else
            {
                ResetSearch();
            }
            // Both branches flip the mode here; ResetSearch has left DeleteMode unchanged because
            // of _isResetting.
            DeleteMode = !DeleteMode;

            // Fire the onClicked event on this control
            if (SearchClicked != null)
                SearchClicked(sender, e);
        }

        private void ResetSearch()
        {
            _isResetting = true;
            txtSearch.Clear();
            btnSearch.Image = Resources.Search16;
            _isResetting = false;
        }

        public event EventHandler SearchTextChanged;
        private void txtSearch_TextChanged(object sender, EventArgs e)
        {
            if (_isResetting)
            {
                return;
            }

            // Editing the text after a search makes the button a search button again.
            if (DeleteMode)
            {
                btnSearch.Image = Resources.Search16;
                DeleteMode = !DeleteMode;
            }

            // Fire the onChange event on this control
            if (SearchTextChanged != null)
                SearchTextChanged(sender, e);
        }

        public override string Text
        {
            get { return txtSearch.Text; }
            set { txtSearch.Text = value; }
        }

        private void btnSearch_EnabledChanged(object sender, EventArgs e)
        {
            btnSearch.BackColor = btnSearch.Enabled ? SystemColors.Window : SystemColors.Control;
        }

        public void Clear()
        {
            // Acts like a click: it clears the box only when in DeleteMode and otherwise runs a
            // search. It passes null event args.
            btnSearch_Click(this, null);
        }

        private void txtSearch_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyData == Keys.Return)
            {
                // Forcing DeleteMode to false makes Enter always run a search, and the click then
                // sets it to true.
                DeleteMode = false; // btnSearch_Click(...) will automatically switch it
                btnSearch_Click(sender, e);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.txtSearch = new TextBox();
            this.btnSearch = new PictureBox();
            ((ISupportInitialize)(this.btnSearch)).BeginInit();
            this.SuspendLayout();
            //
            // txtSearch
            //
            this.txtSearch.AutoCompleteMode = AutoCompleteMode.Suggest;
            this.txtSearch.AutoCompleteSource = AutoCompleteSource.CustomSource;
            this.txtSearch.BorderStyle = BorderStyle.FixedSingle;
            this.txtSearch.Dock = DockStyle.Fill;
            this.txtSearch.Location = new System.Drawing.Point(0, 0);
            this.txtSearch.Name = "txtSearch";
            this.txtSearch.Size = new Size(185, 20);
            this.txtSearch.TabIndex = 1;
            this.txtSearch.TextChanged += new EventHandler(this.txtSearch_TextChanged);
            this.txtSearch.KeyDown += new KeyEventHandler(this.txtSearch_KeyDown);
            //
            // btnSearch
            //
            this.btnSearch.BackColor = SystemColors.Window;
            this.btnSearch.Cursor = Cursors.Hand;
            this.btnSearch.Image = Resources.Search16;
            this.btnSearch.Location = new System.Drawing.Point(166, 1);
            this.btnSearch.MaximumSize = new Size(18, 18);
            this.btnSearch.Name = "btnSearch";
            this.btnSearch.Size = new Size(18, 18);
            this.btnSearch.SizeMode = PictureBoxSizeMode.CenterImage;
            this.btnSearch.TabIndex = 2;
            this.btnSearch.TabStop = false;
            this.btnSearch.EnabledChanged += new EventHandler(this.btnSearch_EnabledChanged);
            this.btnSearch.Click += new EventHandler(this.btnSearch_Click);
            //
            // SearchBox
            //
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.btnSearch);
            this.Controls.Add(this.txtSearch);
            this.Name = "SearchBox";
            this.Size = new Size(185, 20);
            ((ISupportInitialize)(this.btnSearch)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
