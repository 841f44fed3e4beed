/*
 * A status strip control that shows a status label and hosts a zoom track bar and a view button,
 * which it hands out through properties. Text written through Wait or Message, and any other
 * change to the label text, passes through UpdateStatusText. That method replaces empty text with
 * "Ready" and switches to the wait cursor during a Wait set. Wait raises _isWaiting only for the
 * span of its own call, and both setters repaint at once with Refresh.
 */
namespace SourceCode.MelneLin
{
    using System;
    using System.Windows.Forms;

    public class ctlStatusBar : UserControl, IDisposable
    {
        #region Dim Variables

        private bool _isWaiting;
        private bool _disposed;

        #endregion Dim Variables

        #region Methods

        /// <summary>
        /// The placeholder text is cleared before the handler is attached, so construction leaves
        /// the label empty instead of turning it into "Ready".
        /// </summary>
        public ctlStatusBar()
        {
            this.InitializeComponent();
            this.lblStatus.Text = string.Empty;
            this.lblStatus.TextChanged += new EventHandler(this.lblStatus_TextChanged);
        }

        public string Wait
        {
            set
            {
                this._isWaiting = true;
                this.lblStatus.Text = value;
                this.UpdateStatusText();
                this.lblStatus.Refresh();
                this.pnlStatusBar.Refresh();
                this._isWaiting = false;
            }
        }

        public string Message
        {
            set
            {
                this._isWaiting = false;
                this.lblStatus.Text = value;
                this.UpdateStatusText();
                this.lblStatus.Refresh();
                this.pnlStatusBar.Refresh();
            }
        }

        /// <summary>
        /// This setter and DocumentViewButton's setter only swap the field; the controls that
        /// InitializeComponent placed on pnlStatusBar are not replaced.
        /// </summary>
        public ctlTrackBar TrackBar
        {
            get { return this.ctlTrackBar1; }
            set { this.ctlTrackBar1 = value; }
        }
        public ComponentFactory.Krypton.Toolkit.KryptonButton DocumentViewButton
        {
            get
            {
                return this.chkProcessView;
            }
            set
            {
                this.chkProcessView = value;
            }
        }

        private void lblStatus_TextChanged(object sender, EventArgs e)
        {
            this.UpdateStatusText();
        }

        /// <summary>
        /// Returns at once for "Ready". Replacing empty text with "Ready" raises TextChanged again,
        /// and that nested call stops at this first check.
        /// </summary>
        private void UpdateStatusText()
        {
            if (this.lblStatus.Text.Equals("Ready")) return;
            if (this.lblStatus.Text == string.Empty) this.lblStatus.Text = "Ready";

            // The wait cursor is set only while Wait is running; Message leaves the cursor as it
            // is.
            if (this._isWaiting == true)
            {
                if (this.lblStatus.Text == string.Empty)
                {
                    Cursor.Current = Cursors.Default;
                }
                else
                {
                    Cursor.Current = Cursors.WaitCursor;
                }
            }
        }
            #endregion Methods

        #region Controls

        private System.ComponentModel.IContainer components;
        private ComponentFactory.Krypton.Toolkit.KryptonPanel pnlStatusBar;
        private ComponentFactory.Krypton.Toolkit.KryptonLabel lblStatus;
        private ctlTrackBar ctlTrackBar1;
        private ComponentFactory.Krypton.Toolkit.KryptonBorderEdge kryptonBorderEdge1;
        private ComponentFactory.Krypton.Toolkit.KryptonButton chkProcessView;

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Disposes the designer components container only when disposing is true, then always
        /// passes on to the base class.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!this._disposed)
            {
                if (disposing && this.components != null)
                {
                    this.components.Dispose();
                }
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Places the label at the left and anchors the track bar and view button top-right. The
        /// track bar's Value of 50 goes through ctlTrackBar's mapping, (100 - 50) * -2 = -100,
        /// which puts the slider at its minimum.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ctlStatusBar));
            this.pnlStatusBar = new ComponentFactory.Krypton.Toolkit.KryptonPanel();
            this.chkProcessView = new ComponentFactory.Krypton.Toolkit.KryptonButton();
            this.kryptonBorderEdge1 = new ComponentFactory.Krypton.Toolkit.KryptonBorderEdge();
            this.ctlTrackBar1 = new ctlTrackBar();
            this.lblStatus = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            ((System.ComponentModel.ISupportInitialize)(this.pnlStatusBar)).BeginInit();
            this.pnlStatusBar.SuspendLayout();
            this.SuspendLayout();
            // 
            // pnlStatusBar
            // 
            this.pnlStatusBar.Controls.Add(this.chkProcessView);
            this.pnlStatusBar.Controls.Add(this.kryptonBorderEdge1);
            this.pnlStatusBar.Controls.Add(this.ctlTrackBar1);
            this.pnlStatusBar.Controls.Add(this.lblStatus);
            this.pnlStatusBar.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlStatusBar.Location = new System.Drawing.Point(0, 0);
            this.pnlStatusBar.Name = "pnlStatusBar";
            this.pnlStatusBar.PanelBackStyle = ComponentFactory.Krypton.Toolkit.PaletteBackStyle.FormClient;
            this.pnlStatusBar.Size = new System.Drawing.Size(572, 27);
            this.pnlStatusBar.TabIndex = 0;
            // 
            // chkProcessView
            // 
            this.chkProcessView.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.chkProcessView.ButtonStyle = ComponentFactory.Krypton.Toolkit.ButtonStyle.LowProfile;
            this.chkProcessView.Location = new System.Drawing.Point(379, 5);
            this.chkProcessView.Name = "chkProcessView";
            this.chkProcessView.Size = new System.Drawing.Size(20, 18);
            this.chkProcessView.StateCommon.Border.DrawBorders = ((ComponentFactory.Krypton.Toolkit.PaletteDrawBorders)((((ComponentFactory.Krypton.Toolkit.PaletteDrawBorders.Top | ComponentFactory.Krypton.Toolkit.PaletteDrawBorders.Bottom)
                        | ComponentFactory.Krypton.Toolkit.PaletteDrawBorders.Left)
                        | ComponentFactory.Krypton.Toolkit.PaletteDrawBorders.Right)));
            this.chkProcessView.StateCommon.Border.Rounding = 0;
            this.chkProcessView.StateCommon.Content.Padding = new System.Windows.Forms.Padding(0);
            this.chkProcessView.TabIndex = 23;
            this.chkProcessView.Values.Image = ((System.Drawing.Image)(resources.GetObject("chkProcessView.Values.Image")));
            this.chkProcessView.Values.Text = "";
            // 
            // kryptonBorderEdge1
            // 
            this.kryptonBorderEdge1.Dock = System.Windows.Forms.DockStyle.Top;
            this.kryptonBorderEdge1.Location = new System.Drawing.Point(0, 0);
            this.kryptonBorderEdge1.Name = "kryptonBorderEdge1";
            this.kryptonBorderEdge1.Size = new System.Drawing.Size(572, 1);
            this.kryptonBorderEdge1.Text = "kryptonBorderEdge1";
            // 
            // ctlTrackBar1
            // 
            this.ctlTrackBar1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.ctlTrackBar1.ApplicationManager = null;
            this.ctlTrackBar1.BackColor = System.Drawing.Color.Transparent;
            this.ctlTrackBar1.Location = new System.Drawing.Point(400, 4);
            this.ctlTrackBar1.Name = "ctlTrackBar1";
            this.ctlTrackBar1.Size = new System.Drawing.Size(172, 19);
            this.ctlTrackBar1.TabIndex = 1;
            this.ctlTrackBar1.Value = 50;
            // 
            // lblStatus
            // 
            this.lblStatus.Location = new System.Drawing.Point(3, 4);
            this.lblStatus.Name = "lblStatus";
            this.lblStatus.Size = new System.Drawing.Size(51, 20);
            this.lblStatus.TabIndex = 0;
            this.lblStatus.Values.Text = "{Status}";
            // 
            // ctlStatusBar
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.Transparent;
            this.Controls.Add(this.pnlStatusBar);
            this.Name = "ctlStatusBar";
            this.Size = new System.Drawing.Size(572, 27);
            ((System.ComponentModel.ISupportInitialize)(this.pnlStatusBar)).EndInit();
            this.pnlStatusBar.ResumeLayout(false);
            this.pnlStatusBar.PerformLayout();
            this.ResumeLayout(false);

        }
        #endregion
    }
}
