namespace SourceCode.Install.Validation.UI
{
    partial class WinFormsConnectionStringParameterValidator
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(WinFormsConnectionStringParameterValidator));
            this.TitleLabel = new System.Windows.Forms.Label();
            this.MessageLabel = new System.Windows.Forms.Label();
            this.ToolTip = new System.Windows.Forms.ToolTip(this.components);
            this.confirmCheckbox = new System.Windows.Forms.CheckBox();
            this.SuspendLayout();
            // 
            // TitleLabel
            // 
            this.TitleLabel.AutoSize = true;
            this.TitleLabel.Font = new System.Drawing.Font("Verdana", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.TitleLabel.ForeColor = System.Drawing.Color.FromArgb(51, 63, 76);
            this.TitleLabel.Location = new System.Drawing.Point(0, 3);
            this.TitleLabel.Name = "TitleLabel";
            this.TitleLabel.Size = new System.Drawing.Size(240, 14);
            this.TitleLabel.TabIndex = 4;
            this.TitleLabel.Text = "Database Connection String Invalid";
            // 
            // MessageLabel
            // 
            this.MessageLabel.AutoSize = true;
            this.MessageLabel.Font = new System.Drawing.Font("Verdana", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.MessageLabel.ForeColor = System.Drawing.Color.FromArgb(51, 63, 76);
            this.MessageLabel.Location = new System.Drawing.Point(0, 26);
            this.MessageLabel.MaximumSize = new System.Drawing.Size(370, 60);
            this.MessageLabel.MinimumSize = new System.Drawing.Size(370, 15);
            this.MessageLabel.Name = "MessageLabel";
            this.MessageLabel.Size = new System.Drawing.Size(370, 60);
            this.MessageLabel.TabIndex = 6;
            this.MessageLabel.Text = resources.GetString("MessageLabel.Text");
            // 
            // confirmCheckbox
            // 
            this.confirmCheckbox.AutoSize = true;
            this.confirmCheckbox.Font = new System.Drawing.Font("Verdana", 9F);
            this.confirmCheckbox.Location = new System.Drawing.Point(1, 94);
            this.confirmCheckbox.Name = "confirmCheckbox";
            this.confirmCheckbox.Size = new System.Drawing.Size(283, 18);
            this.confirmCheckbox.TabIndex = 7;
            this.confirmCheckbox.Text = "Allow the installer to modify connections.";
            this.confirmCheckbox.UseVisualStyleBackColor = true;
            this.confirmCheckbox.CheckedChanged += new System.EventHandler(this.confirmCheckbox_CheckedChanged);
            // 
            // WinFormsConnectionStringParameterValidator
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.confirmCheckbox);
            this.Controls.Add(this.MessageLabel);
            this.Controls.Add(this.TitleLabel);
            this.Name = "WinFormsConnectionStringParameterValidator";
            this.Size = new System.Drawing.Size(383, 115);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label TitleLabel;
        public System.Windows.Forms.Label MessageLabel;
        public System.Windows.Forms.ToolTip ToolTip;
        private System.Windows.Forms.CheckBox confirmCheckbox;
    }
}
