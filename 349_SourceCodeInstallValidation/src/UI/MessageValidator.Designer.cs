namespace SourceCode.Install.Validation.UI
{
    partial class MessageValidator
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
            this.MessageLabel = new System.Windows.Forms.Label();
            this.ToolTip = new System.Windows.Forms.ToolTip(this.components);
            this.TitleLabel = new System.Windows.Forms.Label();
            this.BottomLabel = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // MessageLabel
            // 
            this.MessageLabel.AutoSize = true;
            this.MessageLabel.Font = new System.Drawing.Font("Verdana", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.MessageLabel.ForeColor = System.Drawing.Color.FromArgb(51, 63, 76);
            this.MessageLabel.Location = new System.Drawing.Point(10, 30);
            this.MessageLabel.MaximumSize = new System.Drawing.Size(360, 50);
            this.MessageLabel.MinimumSize = new System.Drawing.Size(360, 50);
            this.MessageLabel.Name = "MessageLabel";
            this.MessageLabel.Size = new System.Drawing.Size(360, 50);
            this.MessageLabel.TabIndex = 6;
            this.MessageLabel.Text = "This is the message. This is the message.  This is the message. This is the messa" +
    "ge. ";
            // 
            // TitleLabel
            // 
            this.TitleLabel.AutoSize = true;
            this.TitleLabel.Font = new System.Drawing.Font("Verdana", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.TitleLabel.ForeColor = System.Drawing.Color.FromArgb(0, 106, 113);
            this.TitleLabel.Location = new System.Drawing.Point(0, 0);
            this.TitleLabel.MaximumSize = new System.Drawing.Size(370, 20);
            this.TitleLabel.MinimumSize = new System.Drawing.Size(370, 20);
            this.TitleLabel.Name = "TitleLabel";
            this.TitleLabel.Size = new System.Drawing.Size(370, 20);
            this.TitleLabel.TabIndex = 7;
            this.TitleLabel.Text = "This is the title";
            // 
            // BottomLabel
            // 
            this.BottomLabel.AutoSize = true;
            this.BottomLabel.Font = new System.Drawing.Font("Verdana", 9F, System.Drawing.FontStyle.Italic);
            this.BottomLabel.ForeColor = System.Drawing.Color.FromArgb(51, 63, 76);
            this.BottomLabel.Location = new System.Drawing.Point(10, 80);
            this.BottomLabel.MaximumSize = new System.Drawing.Size(360, 20);
            this.BottomLabel.MinimumSize = new System.Drawing.Size(360, 20);
            this.BottomLabel.Name = "BottomLabel";
            this.BottomLabel.Size = new System.Drawing.Size(360, 20);
            this.BottomLabel.TabIndex = 8;
            this.BottomLabel.Text = "This is the extra message. ";
            // 
            // MessageValidator
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.BottomLabel);
            this.Controls.Add(this.TitleLabel);
            this.Controls.Add(this.MessageLabel);
            this.Name = "MessageValidator";
            this.Size = new System.Drawing.Size(370, 105);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        public System.Windows.Forms.Label MessageLabel;
        public System.Windows.Forms.ToolTip ToolTip;
        public System.Windows.Forms.Label TitleLabel;
        public System.Windows.Forms.Label BottomLabel;
    }
}
