#region namespace
namespace SourceCode.SetupManager.UI.Panels
{
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;
    partial class HostServerPanel
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.txtSqlServer = new System.Windows.Forms.TextBox();
            this.lblWP = new System.Windows.Forms.Label();
            this.lbHP = new System.Windows.Forms.Label();
            this.txtWSP = new System.Windows.Forms.TextBox();
            this.lblWorkFlowServerPort = new System.Windows.Forms.Label();
            this.lblHostServerPort = new System.Windows.Forms.Label();
            this.txtHSP = new System.Windows.Forms.TextBox();
            this.lblServerName = new System.Windows.Forms.Label();
            this.txtDiscoveryPort = new System.Windows.Forms.TextBox();
            this.lblDisc = new System.Windows.Forms.Label();
            this.cbSPN = new SourceCode.SetupManager.UI.Controls.SC_SPNcheckbox();
            this.cbService = new System.Windows.Forms.CheckBox();
            this.lblDP = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // lblHeading
            // 
            this.lblHeading.Font = new System.Drawing.Font("Verdana", 12F);
            this.lblHeading.Location = new System.Drawing.Point(20, 23);
            // 
            // lblInfo
            // 
            this.lblInfo.Font = new System.Drawing.Font("Verdana", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblInfo.ForeColor = System.Drawing.Color.FromArgb(51, 63, 76);
            this.lblInfo.Location = new System.Drawing.Point(22, 318);
            this.lblInfo.MaximumSize = new System.Drawing.Size(505, 51);
            this.lblInfo.MinimumSize = new System.Drawing.Size(505, 51);
            this.lblInfo.Size = new System.Drawing.Size(505, 51);
            // 
            // txtSqlServer
            // 
            this.txtSqlServer.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.txtSqlServer.Font = new System.Drawing.Font("Verdana", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.txtSqlServer.ForeColor = System.Drawing.Color.FromArgb(51, 63, 76);
            this.txtSqlServer.Location = new System.Drawing.Point(193, 131);
            this.txtSqlServer.Name = "txtSqlServer";
            this.txtSqlServer.Size = new System.Drawing.Size(330, 22);
            this.txtSqlServer.TabIndex = 4;
            this.txtSqlServer.TextChanged += new System.EventHandler(this.ctrl_TextChanged);
            // 
            // lblWP
            // 
            this.lblWP.AutoSize = true;
            this.lblWP.BackColor = System.Drawing.Color.Firebrick;
            this.lblWP.Font = new System.Drawing.Font("Verdana", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblWP.ForeColor = System.Drawing.Color.FromArgb(51, 63, 76);
            this.lblWP.Location = new System.Drawing.Point(189, 97);
            this.lblWP.MaximumSize = new System.Drawing.Size(3, 22);
            this.lblWP.MinimumSize = new System.Drawing.Size(3, 22);
            this.lblWP.Name = "lblWP";
            this.lblWP.Size = new System.Drawing.Size(3, 22);
            this.lblWP.TabIndex = 65;
            // 
            // lbHP
            // 
            this.lbHP.AutoSize = true;
            this.lbHP.BackColor = System.Drawing.Color.Firebrick;
            this.lbHP.Font = new System.Drawing.Font("Verdana", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lbHP.ForeColor = System.Drawing.Color.FromArgb(51, 63, 76);
            this.lbHP.Location = new System.Drawing.Point(189, 65);
            this.lbHP.MaximumSize = new System.Drawing.Size(3, 22);
            this.lbHP.MinimumSize = new System.Drawing.Size(3, 22);
            this.lbHP.Name = "lbHP";
            this.lbHP.Size = new System.Drawing.Size(3, 22);
            this.lbHP.TabIndex = 64;
            // 
            // txtWSP
            // 
            this.txtWSP.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.txtWSP.Font = new System.Drawing.Font("Verdana", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.txtWSP.ForeColor = System.Drawing.Color.FromArgb(51, 63, 76);
            this.txtWSP.Location = new System.Drawing.Point(193, 97);
            this.txtWSP.Name = "txtWSP";
            this.txtWSP.Size = new System.Drawing.Size(330, 22);
            this.txtWSP.TabIndex = 2;
            // 
            // lblWorkFlowServerPort
            // 
            this.lblWorkFlowServerPort.AutoSize = true;
            this.lblWorkFlowServerPort.BackColor = System.Drawing.Color.Transparent;
            this.lblWorkFlowServerPort.Font = new System.Drawing.Font("Verdana", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblWorkFlowServerPort.ForeColor = System.Drawing.Color.FromArgb(51, 63, 76);
            this.lblWorkFlowServerPort.Location = new System.Drawing.Point(22, 99);
            this.lblWorkFlowServerPort.Name = "lblWorkFlowServerPort";
            this.lblWorkFlowServerPort.Size = new System.Drawing.Size(140, 14);
            this.lblWorkFlowServerPort.TabIndex = 62;
            this.lblWorkFlowServerPort.Text = "Workflow Server Port";
            // 
            // lblHostServerPort
            // 
            this.lblHostServerPort.AutoSize = true;
            this.lblHostServerPort.BackColor = System.Drawing.Color.Transparent;
            this.lblHostServerPort.Font = new System.Drawing.Font("Verdana", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblHostServerPort.ForeColor = System.Drawing.Color.FromArgb(51, 63, 76);
            this.lblHostServerPort.Location = new System.Drawing.Point(22, 66);
            this.lblHostServerPort.Name = "lblHostServerPort";
            this.lblHostServerPort.Size = new System.Drawing.Size(111, 14);
            this.lblHostServerPort.TabIndex = 61;
            this.lblHostServerPort.Text = "Host Server Port";
            // 
            // txtHSP
            // 
            this.txtHSP.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.txtHSP.Font = new System.Drawing.Font("Verdana", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.txtHSP.ForeColor = System.Drawing.Color.FromArgb(51, 63, 76);
            this.txtHSP.Location = new System.Drawing.Point(193, 65);
            this.txtHSP.Name = "txtHSP";
            this.txtHSP.Size = new System.Drawing.Size(330, 22);
            this.txtHSP.TabIndex = 1;
            // 
            // lblServerName
            // 
            this.lblServerName.AutoSize = true;
            this.lblServerName.BackColor = System.Drawing.Color.Transparent;
            this.lblServerName.Font = new System.Drawing.Font("Verdana", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblServerName.ForeColor = System.Drawing.Color.FromArgb(51, 63, 76);
            this.lblServerName.Location = new System.Drawing.Point(22, 132);
            this.lblServerName.MaximumSize = new System.Drawing.Size(150, 14);
            this.lblServerName.MinimumSize = new System.Drawing.Size(150, 14);
            this.lblServerName.Name = "lblServerName";
            this.lblServerName.Size = new System.Drawing.Size(150, 14);
            this.lblServerName.TabIndex = 69;
            this.lblServerName.Text = "Server Name";
            // 
            // txtDiscoveryPort
            // 
            this.txtDiscoveryPort.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.txtDiscoveryPort.Font = new System.Drawing.Font("Verdana", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.txtDiscoveryPort.ForeColor = System.Drawing.Color.FromArgb(51, 63, 76);
            this.txtDiscoveryPort.Location = new System.Drawing.Point(193, 131);
            this.txtDiscoveryPort.Name = "txtDiscoveryPort";
            this.txtDiscoveryPort.Size = new System.Drawing.Size(330, 22);
            this.txtDiscoveryPort.TabIndex = 3;
            // 
            // lblDisc
            // 
            this.lblDisc.AutoSize = true;
            this.lblDisc.BackColor = System.Drawing.Color.Transparent;
            this.lblDisc.Font = new System.Drawing.Font("Verdana", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblDisc.ForeColor = System.Drawing.Color.FromArgb(51, 63, 76);
            this.lblDisc.Location = new System.Drawing.Point(22, 132);
            this.lblDisc.Name = "lblDisc";
            this.lblDisc.Size = new System.Drawing.Size(146, 14);
            this.lblDisc.TabIndex = 72;
            this.lblDisc.Text = "Discovery Service Port";
            // 
            // cbSPN
            // 
            this.cbSPN.AutoSize = true;
            this.cbSPN.BackColor = System.Drawing.Color.FromArgb(249, 250, 248);
            this.cbSPN.Enabled = false;
            this.cbSPN.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.cbSPN.Font = new System.Drawing.Font("Verdana", 9F);
            this.cbSPN.ForeColor = System.Drawing.Color.FromArgb(51, 63, 76);
            this.cbSPN.Location = new System.Drawing.Point(192, 165);
            this.cbSPN.Name = "cbSPN";
            this.cbSPN.Size = new System.Drawing.Size(171, 18);
            this.cbSPN.TabIndex = 6;
            this.cbSPN.Text = "Set K2 Host Server SPN";
            this.cbSPN.UseVisualStyleBackColor = false;
            this.cbSPN.CheckedChanged += new System.EventHandler(this.cbSPN_CheckedChanged);
            // 
            // cbService
            // 
            this.cbService.AutoSize = true;
            this.cbService.BackColor = System.Drawing.Color.FromArgb(249, 250, 248);
            this.cbService.Checked = true;
            this.cbService.CheckState = System.Windows.Forms.CheckState.Checked;
            this.cbService.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.cbService.Font = new System.Drawing.Font("Verdana", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.cbService.ForeColor = System.Drawing.Color.FromArgb(51, 63, 76);
            this.cbService.Location = new System.Drawing.Point(192, 189);
            this.cbService.Name = "cbService";
            this.cbService.Size = new System.Drawing.Size(181, 18);
            this.cbService.TabIndex = 7;
            this.cbService.Text = "Start the K2 Host Service";
            this.cbService.UseVisualStyleBackColor = false;
            this.cbService.Visible = false;
            // 
            // lblDP
            // 
            this.lblDP.AutoSize = true;
            this.lblDP.BackColor = System.Drawing.Color.Firebrick;
            this.lblDP.Font = new System.Drawing.Font("Verdana", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblDP.ForeColor = System.Drawing.Color.FromArgb(51, 63, 76);
            this.lblDP.Location = new System.Drawing.Point(189, 131);
            this.lblDP.MaximumSize = new System.Drawing.Size(3, 22);
            this.lblDP.MinimumSize = new System.Drawing.Size(3, 22);
            this.lblDP.Name = "lblDP";
            this.lblDP.Size = new System.Drawing.Size(3, 22);
            this.lblDP.TabIndex = 73;
            // 
            // HostServerPanel
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.BackColor = System.Drawing.Color.FromArgb(249, 250, 248);
            this.Controls.Add(this.cbSPN);
            this.Controls.Add(this.lblDP);
            this.Controls.Add(this.txtDiscoveryPort);
            this.Controls.Add(this.txtSqlServer);
            this.Controls.Add(this.lblWP);
            this.Controls.Add(this.lbHP);
            this.Controls.Add(this.txtWSP);
            this.Controls.Add(this.lblWorkFlowServerPort);
            this.Controls.Add(this.lblHostServerPort);
            this.Controls.Add(this.txtHSP);
            this.Controls.Add(this.lblServerName);
            this.Controls.Add(this.cbService);
            this.Controls.Add(this.lblDisc);
            this.Name = "HostServerPanel";
            this.Load += new System.EventHandler(this.HostServerPanel_Load);
            this.Controls.SetChildIndex(this.lblDisc, 0);
            this.Controls.SetChildIndex(this.cbService, 0);
            this.Controls.SetChildIndex(this.lblServerName, 0);
            this.Controls.SetChildIndex(this.txtHSP, 0);
            this.Controls.SetChildIndex(this.lblHostServerPort, 0);
            this.Controls.SetChildIndex(this.lblWorkFlowServerPort, 0);
            this.Controls.SetChildIndex(this.txtWSP, 0);
            this.Controls.SetChildIndex(this.lbHP, 0);
            this.Controls.SetChildIndex(this.lblWP, 0);
            this.Controls.SetChildIndex(this.txtSqlServer, 0);
            this.Controls.SetChildIndex(this.txtDiscoveryPort, 0);
            this.Controls.SetChildIndex(this.lblDP, 0);
            this.Controls.SetChildIndex(this.cbSPN, 0);
            this.Controls.SetChildIndex(this.lblHeading, 0);
            this.Controls.SetChildIndex(this.lblInfo, 0);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
        private TextBox txtSqlServer;
        private Label lblWP;
        private Label lbHP;
        private TextBox txtWSP;
        private Label lblWorkFlowServerPort;
        private Label lblHostServerPort;
        private TextBox txtHSP;
        private Label lblServerName;
        private TextBox txtDiscoveryPort;
        private Label lblDisc;
        private CheckBox cbService;
		private Controls.SC_SPNcheckbox cbSPN;
		private Label lblDP;
    }
}
#endregion
