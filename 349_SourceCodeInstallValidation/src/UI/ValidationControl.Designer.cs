namespace SourceCode.Install.Validation.UI
{
    partial class ValidationControl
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

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.ValidatorPanel = new System.Windows.Forms.Panel();
            this.TitleLabel = new System.Windows.Forms.Label();
            this.ValidatorImage = new System.Windows.Forms.PictureBox();
            this.AnimationTimer = new System.Windows.Forms.Timer(this.components);
            this.ValidatorPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.ValidatorImage)).BeginInit();
            this.SuspendLayout();
            // 
            // ValidatorPanel
            // 
            this.ValidatorPanel.BackColor = System.Drawing.SystemColors.Control;
            this.ValidatorPanel.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.ValidatorPanel.Controls.Add(this.TitleLabel);
            this.ValidatorPanel.Controls.Add(this.ValidatorImage);
            this.ValidatorPanel.Font = new System.Drawing.Font("Verdana", 9F, System.Drawing.FontStyle.Bold);
            this.ValidatorPanel.Location = new System.Drawing.Point(0, 0);
            this.ValidatorPanel.Name = "ValidatorPanel";
            this.ValidatorPanel.Size = new System.Drawing.Size(600, 100);
            this.ValidatorPanel.TabIndex = 2;
            this.ValidatorPanel.UseWaitCursor = true;
            // 
            // TitleLabel
            // 
            this.TitleLabel.AutoSize = true;
            this.TitleLabel.Font = new System.Drawing.Font("Verdana", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.TitleLabel.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(51)))), ((int)(((byte)(63)))), ((int)(((byte)(76)))));
            this.TitleLabel.Location = new System.Drawing.Point(56, 43);
            this.TitleLabel.Name = "TitleLabel";
            this.TitleLabel.Size = new System.Drawing.Size(73, 14);
            this.TitleLabel.TabIndex = 82;
            this.TitleLabel.Text = "Validating";
            this.TitleLabel.UseWaitCursor = true;
            // 
            // ValidatorImage
            // 
            this.ValidatorImage.Image = global::SourceCode.Install.Validation.Properties.Resources.loader;
            this.ValidatorImage.Location = new System.Drawing.Point(10, 30);
            this.ValidatorImage.Name = "ValidatorImage";
            this.ValidatorImage.Size = new System.Drawing.Size(40, 40);
            this.ValidatorImage.TabIndex = 0;
            this.ValidatorImage.TabStop = false;
            this.ValidatorImage.UseWaitCursor = true;
            // 
            // AnimationTimer
            // 
            this.AnimationTimer.Enabled = true;
            this.AnimationTimer.Interval = 400;
            this.AnimationTimer.Tick += new System.EventHandler(this.AnimationTimer_Tick);
            // 
            // ValidationControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.Control;
            this.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.Controls.Add(this.ValidatorPanel);
            this.Name = "ValidationControl";
            this.Size = new System.Drawing.Size(598, 98);
            this.UseWaitCursor = true;
            this.ValidatorPanel.ResumeLayout(false);
            this.ValidatorPanel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.ValidatorImage)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Panel ValidatorPanel;

        private System.Windows.Forms.Label TitleLabel;

        private System.Windows.Forms.PictureBox ValidatorImage;

        private System.Windows.Forms.Timer AnimationTimer;
    }
}
