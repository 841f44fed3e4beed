namespace SourceCode.Management.Controls
{
    partial class MapServiceInstance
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
            this.deploymentIntentHost = new System.Windows.Forms.Integration.ElementHost();
            this.deploymentIntentControl = new SourceCode.Management.Controls.DeploymentIntentControl();
            this.learnMoreHost = new System.Windows.Forms.Integration.ElementHost();
            this.learnMoreControl = new SourceCode.Management.Controls.LearnMoreControl();
            this.serviceInstanceHost = new System.Windows.Forms.Integration.ElementHost();
            this.mapServicesInstanceControl = new SourceCode.Management.Controls.MapServiceInstanceControl();
            this.SuspendLayout();
            // 
            // deploymentIntentHost
            // 
            this.deploymentIntentHost.AccessibleDescription = "deploymentIntentHost";
            this.deploymentIntentHost.AccessibleName = "deploymentIntentHost";
            this.deploymentIntentHost.Dock = System.Windows.Forms.DockStyle.Top;
            this.deploymentIntentHost.Location = new System.Drawing.Point(0, 0);
            this.deploymentIntentHost.Name = "deploymentIntentHost";
            this.deploymentIntentHost.Size = new System.Drawing.Size(897, 72);
            this.deploymentIntentHost.TabIndex = 2;
            this.deploymentIntentHost.Text = "deploymentIntentHost";
            this.deploymentIntentHost.Child = this.deploymentIntentControl;
            // 
            // learnMoreHost
            // 
            this.learnMoreHost.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.learnMoreHost.AutoSize = true;
            this.learnMoreHost.Location = new System.Drawing.Point(0, 69);
            this.learnMoreHost.MinimumSize = new System.Drawing.Size(897, 30);
            this.learnMoreHost.Name = "learnMoreHost";
            this.learnMoreHost.Size = new System.Drawing.Size(897, 30);
            this.learnMoreHost.TabIndex = 1;
            this.learnMoreHost.Text = "elementHost1";
            this.learnMoreHost.Child = this.learnMoreControl;
            // 
            // serviceInstanceHost
            // 
            this.serviceInstanceHost.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.serviceInstanceHost.Location = new System.Drawing.Point(2, 115);
            this.serviceInstanceHost.Name = "serviceInstanceHost";
            this.serviceInstanceHost.Size = new System.Drawing.Size(894, 472);
            this.serviceInstanceHost.TabIndex = 0;
            this.serviceInstanceHost.Text = "elementHost";
            this.serviceInstanceHost.Child = this.mapServicesInstanceControl;
            // 
            // MapServiceInstance
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.deploymentIntentHost);
            this.Controls.Add(this.learnMoreHost);
            this.Controls.Add(this.serviceInstanceHost);
            this.Name = "MapServiceInstance";
            this.Size = new System.Drawing.Size(897, 590);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.Integration.ElementHost serviceInstanceHost;
        private SourceCode.Management.Controls.MapServiceInstanceControl mapServicesInstanceControl;
        private System.Windows.Forms.Integration.ElementHost learnMoreHost;
        private LearnMoreControl learnMoreControl;
        private System.Windows.Forms.Integration.ElementHost deploymentIntentHost;
        private SourceCode.Management.Controls.DeploymentIntentControl deploymentIntentControl;
    }
}
