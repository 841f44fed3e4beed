using System.Windows.Forms;
namespace SourceCode.Workflow.Wizards.Notification
{
    partial class PreviewMessage
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.lblTitle = new System.Windows.Forms.Label();
            this.pnlFormContent = new System.Windows.Forms.Panel();
            this.WebBrowser = new System.Windows.Forms.WebBrowser();
            this.pnlInfoBar = new System.Windows.Forms.Panel();
            this.btnClose = new System.Windows.Forms.Button();
            this.pnlTitle = new System.Windows.Forms.Panel();
            this.pnlClose = new System.Windows.Forms.Panel();
            this.pnlShadow1 = new System.Windows.Forms.Panel();
            this.pnlShadow2 = new System.Windows.Forms.Panel();
            this.pnlShadow3 = new System.Windows.Forms.Panel();
            this.pnlFormBorder = new System.Windows.Forms.Panel();
            this.pnlFormContent.SuspendLayout();
            this.pnlInfoBar.SuspendLayout();
            this.pnlTitle.SuspendLayout();
            this.pnlShadow1.SuspendLayout();
            this.pnlShadow2.SuspendLayout();
            this.pnlShadow3.SuspendLayout();
            this.pnlFormBorder.SuspendLayout();
            this.SuspendLayout();
            // 
            // lblTitle
            // 
            this.lblTitle.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            |System.Windows.Forms.AnchorStyles.Left)
            |System.Windows.Forms.AnchorStyles.Right)));
            this.lblTitle.Font = new System.Drawing.Font("Tahoma", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblTitle.ForeColor = System.Drawing.Color.White;
            this.lblTitle.Location = new System.Drawing.Point(6, 5);
            this.lblTitle.Margin = new System.Windows.Forms.Padding(3, 0, 20, 0);
            this.lblTitle.Name = "lblTitle";
            this.lblTitle.Size = new System.Drawing.Size(528, 23);
            this.lblTitle.TabIndex = 1;
            this.lblTitle.Text = "*Preview Message";
            this.lblTitle.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // pnlFormContent
            // 
            this.pnlFormContent.BackColor = System.Drawing.Color.White;
            this.pnlFormContent.BackgroundImage = SourceCode.Workflow.Wizards.Resources.MsgImage;
            this.pnlFormContent.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.pnlFormContent.Controls.Add(this.WebBrowser);
            this.pnlFormContent.Controls.Add(this.pnlInfoBar);
            this.pnlFormContent.Controls.Add(this.pnlTitle);
            this.pnlFormContent.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlFormContent.Location = new System.Drawing.Point(2, 2);
            this.pnlFormContent.Margin = new System.Windows.Forms.Padding(0);
            this.pnlFormContent.Name = "pnlFormContent";
            this.pnlFormContent.Padding = new System.Windows.Forms.Padding(3);
            this.pnlFormContent.Size = new System.Drawing.Size(570, 460);
            this.pnlFormContent.TabIndex = 0;
            // 
            // WebBrowser
            // 
            this.WebBrowser.Dock = System.Windows.Forms.DockStyle.Fill;
            this.WebBrowser.Location = new System.Drawing.Point(3, 36);
            this.WebBrowser.MinimumSize = new System.Drawing.Size(20, 20);
            this.WebBrowser.Name = "WebBrowser";
            this.WebBrowser.Size = new System.Drawing.Size(564, 387);
            this.WebBrowser.TabIndex = 4;
            // 
            // pnlInfoBar
            // 
            this.pnlInfoBar.BackColor = System.Drawing.Color.Transparent;
            this.pnlInfoBar.Controls.Add(this.btnClose);
            this.pnlInfoBar.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.pnlInfoBar.Location = new System.Drawing.Point(3, 423);
            this.pnlInfoBar.Name = "pnlInfoBar";
            this.pnlInfoBar.Size = new System.Drawing.Size(564, 34);
            this.pnlInfoBar.TabIndex = 3;
            // 
            // btnClose
            // 
            this.btnClose.BackgroundImage = SourceCode.Workflow.Wizards.Resources.whole_but;
            this.btnClose.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.btnClose.Cursor = System.Windows.Forms.Cursors.Hand;
            this.btnClose.FlatAppearance.BorderSize = 0;
            this.btnClose.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnClose.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Bold);
            this.btnClose.ForeColor = System.Drawing.Color.White;
            this.btnClose.Location = new System.Drawing.Point(485, 4);
            this.btnClose.Margin = new System.Windows.Forms.Padding(2,3,2,3);
            this.btnClose.Name = "btnClose";
            this.btnClose.Size = new System.Drawing.Size(76, 29);
            this.btnClose.TabIndex = 0;
            this.btnClose.Text = "*Close";
            this.btnClose.UseVisualStyleBackColor = false;
            this.btnClose.Click += new System.EventHandler(this.btnClose_Click);
            // 
            // pnlTitle
            // 
            this.pnlTitle.BackColor = System.Drawing.Color.Transparent;
            this.pnlTitle.Controls.Add(this.lblTitle);
            this.pnlTitle.Controls.Add(this.pnlClose);
            this.pnlTitle.Dock = System.Windows.Forms.DockStyle.Top;
            this.pnlTitle.Location = new System.Drawing.Point(3, 3);
            this.pnlTitle.Margin = new System.Windows.Forms.Padding(0);
            this.pnlTitle.Name = "pnlTitle";
            this.pnlTitle.Padding = new System.Windows.Forms.Padding(1);
            this.pnlTitle.Size = new System.Drawing.Size(564, 33);
            this.pnlTitle.TabIndex = 2;
            // 
            // pnlClose
            // 
            this.pnlClose.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            |System.Windows.Forms.AnchorStyles.Right)));
            this.pnlClose.BackgroundImage = SourceCode.Workflow.Wizards.Resources.btnCloseWindow;
            this.pnlClose.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.pnlClose.Cursor = System.Windows.Forms.Cursors.Hand;
            this.pnlClose.Location = new System.Drawing.Point(540, 9);
            this.pnlClose.Margin = new System.Windows.Forms.Padding(0);
            this.pnlClose.Name = "pnlClose";
            this.pnlClose.Size = new System.Drawing.Size(19, 19);
            this.pnlClose.TabIndex = 0;
            this.pnlClose.Click += new System.EventHandler(this.pnlClose_Click);
            // 
            // pnlShadow1
            // 
            this.pnlShadow1.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(236)))), ((int)(((byte)(236)))), ((int)(((byte)(236)))));
            this.pnlShadow1.Controls.Add(this.pnlShadow2);
            this.pnlShadow1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlShadow1.Location = new System.Drawing.Point(0, 0);
            this.pnlShadow1.Margin = new System.Windows.Forms.Padding(0);
            this.pnlShadow1.Name = "pnlShadow1";
            this.pnlShadow1.Padding = new System.Windows.Forms.Padding(1);
            this.pnlShadow1.Size = new System.Drawing.Size(580, 470);
            this.pnlShadow1.TabIndex = 1;
            // 
            // pnlShadow2
            // 
            this.pnlShadow2.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(228)))), ((int)(((byte)(228)))), ((int)(((byte)(228)))));
            this.pnlShadow2.Controls.Add(this.pnlShadow3);
            this.pnlShadow2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlShadow2.Location = new System.Drawing.Point(1, 1);
            this.pnlShadow2.Margin = new System.Windows.Forms.Padding(0);
            this.pnlShadow2.Name = "pnlShadow2";
            this.pnlShadow2.Padding = new System.Windows.Forms.Padding(1);
            this.pnlShadow2.Size = new System.Drawing.Size(578, 468);
            this.pnlShadow2.TabIndex = 0;
            // 
            // pnlShadow3
            // 
            this.pnlShadow3.BackColor = System.Drawing.Color.Gainsboro;
            this.pnlShadow3.Controls.Add(this.pnlFormBorder);
            this.pnlShadow3.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlShadow3.Location = new System.Drawing.Point(1, 1);
            this.pnlShadow3.Margin = new System.Windows.Forms.Padding(0);
            this.pnlShadow3.Name = "pnlShadow3";
            this.pnlShadow3.Padding = new System.Windows.Forms.Padding(1);
            this.pnlShadow3.Size = new System.Drawing.Size(576, 466);
            this.pnlShadow3.TabIndex = 0;
            // 
            // pnlFormBorder
            // 
            this.pnlFormBorder.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(181)))), ((int)(((byte)(178)))), ((int)(((byte)(181)))));
            this.pnlFormBorder.Controls.Add(this.pnlFormContent);
            this.pnlFormBorder.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlFormBorder.Location = new System.Drawing.Point(1, 1);
            this.pnlFormBorder.Margin = new System.Windows.Forms.Padding(0);
            this.pnlFormBorder.Name = "pnlFormBorder";
            this.pnlFormBorder.Padding = new System.Windows.Forms.Padding(2);
            this.pnlFormBorder.Size = new System.Drawing.Size(574, 464);
            this.pnlFormBorder.TabIndex = 0;
            // 
            // PreviewMessage
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(64)))), ((int)(((byte)(0)))));
            this.BackgroundImage = SourceCode.Workflow.Wizards.Resources.MsgImage;
            this.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.ClientSize = new System.Drawing.Size(580, 470);
            this.ControlBox = false;
            this.Controls.Add(this.pnlShadow1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Name = "PreviewMessage";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "*Preview Message";
            this.pnlFormContent.ResumeLayout(false);
            this.pnlInfoBar.ResumeLayout(false);
            this.pnlTitle.ResumeLayout(false);
            this.pnlShadow1.ResumeLayout(false);
            this.pnlShadow2.ResumeLayout(false);
            this.pnlShadow3.ResumeLayout(false);
            this.pnlFormBorder.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        public Label lblTitle;
        private Panel pnlFormContent;
        public Panel pnlInfoBar;
        private Panel pnlTitle;
        private Panel pnlClose;
        private Panel pnlShadow1;
        private Panel pnlShadow2;
        private Panel pnlShadow3;
        private Panel pnlFormBorder;
        private WebBrowser WebBrowser;
        private Button btnClose;

    }
}
