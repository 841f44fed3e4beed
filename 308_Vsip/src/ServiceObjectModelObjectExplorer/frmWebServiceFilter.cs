/*
 * A modal dialog that edits a web-service FunctionFilter: a filter name, an HTTP URL and a UDDI
 * Directory box that decides the filter type. Load copies the caller's FunctionFilter into the
 * controls. Confirming with a non-blank URL writes the values back, saves through the component
 * repository, stores the returned Id and closes with OK; cancelling closes with Cancel.
 */
using System;
using SourceCode.ServiceObjectModel.Server.Repository.Information;
using SourceCode.ServiceObjectModel.Server.Runtime.Service;
using SourceCode.ServiceObjectModel.Core.Platform;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using Vsip.ServiceObjectModelComposer.Helper;

namespace ServiceObjectModelObjectExplorer
{
    public class frmWebServiceFilter : Form
    {
        private IContainer components;
        private SteepValley.Windows.Forms.ThemedControls.XPTaskPanel xpTaskPanel1;
        private CheckBox cbUDDIDir;
        private Panel panel1;
        private TextBox tbFiltername;
        private Label lbFiltername;
        private PictureBox pictureBox3;
        private PictureBox pictureBox2;
        private TextBox tbHttpUrl;
        private Label lbURL;

        public DestinationDetails DestinationDetails = new DestinationDetails();
        /// <summary>
        /// Filter edited in place; the caller reads the saved values and Id from it after
        /// DialogResult.OK.
        /// </summary>
        public FunctionFilter FunctionFilter = new FunctionFilter();

        public frmWebServiceFilter()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Only the URL is required, tested after trimming. The filter name falls back to the URL
        /// only when the box is exactly empty, so a name of spaces is saved as is. Every
        /// confirmation saves, changed or not.
        /// </summary>
        private void pictureBox3_Click(object sender, EventArgs e)
        {
            if (tbHttpUrl.Text.Trim() != string.Empty)
            {
                // Checked gives type 3 and unchecked type 4; Load checks the box only for type 3.
                this.FunctionFilter.Filtertype = this.cbUDDIDir.Checked ? 3 : 4;
                this.FunctionFilter.Functionname = this.tbHttpUrl.Text;
                this.FunctionFilter.Filtername = this.tbFiltername.Text == string.Empty ? tbHttpUrl.Text : this.tbFiltername.Text;
                SourceCode.ServiceObjectModel.Server.Repository.ServiceObjectModelComponentRepository Repository = new SourceCode.ServiceObjectModel.Server.Repository.ServiceObjectModelComponentRepository();
                this.FunctionFilter.Id = Repository.SaveFunctionFilter(this.FunctionFilter, Win32Api.GetCurrentUser());
                this.DialogResult = DialogResult.OK;
            }
            else
            {
                MessageBox.Show("You have to enter all required fields.", Information.MessageBoxHeader, MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
        }

        /// <summary>
        /// Return runs the confirm handler and Escape the cancel handler.
        /// </summary>
        private void xpTaskBox1_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Return)
            {
                pictureBox3_Click(null, null);
            }
            if (e.KeyCode == Keys.Escape)
            {
                pictureBox2_Click(null, null);
            }
        }

        private void pictureBox2_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.Cancel;
        }

        private void frmWebServiceFilter_Load(object sender, EventArgs e)
        {
            this.tbFiltername.Text = this.FunctionFilter.Filtername == null ? "" : this.FunctionFilter.Filtername;
            this.tbHttpUrl.Text = this.FunctionFilter.Functionname == null ? "" : this.FunctionFilter.Functionname;
            this.cbUDDIDir.Checked = this.FunctionFilter.Filtertype == 3 ? true : false;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmWebServiceFilter));
            this.xpTaskPanel1 = new SteepValley.Windows.Forms.ThemedControls.XPTaskPanel();
            this.cbUDDIDir = new System.Windows.Forms.CheckBox();
            this.panel1 = new System.Windows.Forms.Panel();
            this.tbFiltername = new System.Windows.Forms.TextBox();
            this.lbFiltername = new System.Windows.Forms.Label();
            this.pictureBox3 = new System.Windows.Forms.PictureBox();
            this.pictureBox2 = new System.Windows.Forms.PictureBox();
            this.tbHttpUrl = new System.Windows.Forms.TextBox();
            this.lbURL = new System.Windows.Forms.Label();
            this.xpTaskPanel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox3)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox2)).BeginInit();
            this.SuspendLayout();
            // 
            // xpTaskPanel1
            // 
            this.xpTaskPanel1.AutoScroll = true;
            this.xpTaskPanel1.BackColor = System.Drawing.Color.Transparent;
            this.xpTaskPanel1.Controls.Add(this.cbUDDIDir);
            this.xpTaskPanel1.Controls.Add(this.panel1);
            this.xpTaskPanel1.Controls.Add(this.tbFiltername);
            this.xpTaskPanel1.Controls.Add(this.lbFiltername);
            this.xpTaskPanel1.Controls.Add(this.pictureBox3);
            this.xpTaskPanel1.Controls.Add(this.pictureBox2);
            this.xpTaskPanel1.Controls.Add(this.tbHttpUrl);
            this.xpTaskPanel1.Controls.Add(this.lbURL);
            this.xpTaskPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.xpTaskPanel1.Location = new System.Drawing.Point(0, 0);
            this.xpTaskPanel1.Name = "xpTaskPanel1";
            this.xpTaskPanel1.Padding = new System.Windows.Forms.Padding(8, 0, 8, 8);
            this.xpTaskPanel1.Size = new System.Drawing.Size(489, 179);
            this.xpTaskPanel1.TabIndex = 14;
            // 
            // xpTaskPanel1.ThemeFormat
            // 
            this.xpTaskPanel1.ThemeFormat.BottomColor = System.Drawing.Color.White;
            this.xpTaskPanel1.ThemeFormat.TopColor = System.Drawing.Color.White;
            // 
            // cbUDDIDir
            // 
            this.cbUDDIDir.AutoSize = true;
            this.cbUDDIDir.Location = new System.Drawing.Point(103, 97);
            this.cbUDDIDir.Name = "cbUDDIDir";
            this.cbUDDIDir.Size = new System.Drawing.Size(98, 17);
            this.cbUDDIDir.TabIndex = 33;
            this.cbUDDIDir.Text = "UDDI Directory";
            this.cbUDDIDir.UseVisualStyleBackColor = true;
            // 
            // panel1
            // 
            this.panel1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.panel1.Location = new System.Drawing.Point(21, 62);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(447, 1);
            this.panel1.TabIndex = 32;
            // 
            // tbFiltername
            // 
            this.tbFiltername.Location = new System.Drawing.Point(103, 36);
            this.tbFiltername.Name = "tbFiltername";
            this.tbFiltername.Size = new System.Drawing.Size(361, 20);
            this.tbFiltername.TabIndex = 26;
            // 
            // lbFiltername
            // 
            this.lbFiltername.Location = new System.Drawing.Point(23, 38);
            this.lbFiltername.Name = "lbFiltername";
            this.lbFiltername.Size = new System.Drawing.Size(64, 16);
            this.lbFiltername.TabIndex = 31;
            this.lbFiltername.Text = "Filter Name:";
            // 
            // pictureBox3
            // 
            this.pictureBox3.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.pictureBox3.Cursor = System.Windows.Forms.Cursors.Hand;
            this.pictureBox3.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox3.Image")));
            this.pictureBox3.Location = new System.Drawing.Point(352, 119);
            this.pictureBox3.Name = "pictureBox3";
            this.pictureBox3.Size = new System.Drawing.Size(42, 34);
            this.pictureBox3.TabIndex = 30;
            this.pictureBox3.TabStop = false;
            this.pictureBox3.Click += new System.EventHandler(this.pictureBox3_Click);
            // 
            // pictureBox2
            // 
            this.pictureBox2.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.pictureBox2.Cursor = System.Windows.Forms.Cursors.Hand;
            this.pictureBox2.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox2.Image")));
            this.pictureBox2.Location = new System.Drawing.Point(400, 119);
            this.pictureBox2.Name = "pictureBox2";
            this.pictureBox2.Size = new System.Drawing.Size(64, 34);
            this.pictureBox2.TabIndex = 29;
            this.pictureBox2.TabStop = false;
            this.pictureBox2.Click += new System.EventHandler(this.pictureBox2_Click);
            // 
            // tbHttpUrl
            // 
            this.tbHttpUrl.Location = new System.Drawing.Point(103, 70);
            this.tbHttpUrl.Name = "tbHttpUrl";
            this.tbHttpUrl.Size = new System.Drawing.Size(361, 20);
            this.tbHttpUrl.TabIndex = 27;
            // 
            // lbURL
            // 
            this.lbURL.ForeColor = System.Drawing.SystemColors.ControlText;
            this.lbURL.Location = new System.Drawing.Point(23, 76);
            this.lbURL.Name = "lbURL";
            this.lbURL.Size = new System.Drawing.Size(64, 14);
            this.lbURL.TabIndex = 28;
            this.lbURL.Text = "HTTP URL:";
            // 
            // frmWebServiceFilter
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(489, 179);
            this.Controls.Add(this.xpTaskPanel1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmWebServiceFilter";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Webservice Filter";
            this.Load += new System.EventHandler(this.frmWebServiceFilter_Load);
            this.xpTaskPanel1.ResumeLayout(false);
            this.xpTaskPanel1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox3)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox2)).EndInit();
            this.ResumeLayout(false);

        }
    }
}
