using System;
using SourceCode.Management.Controls.Framework;

namespace SourceCode.Management.Controls
{
    [SourceCode.Management.Controls.Framework.UIResizeOverride]
    public partial class DeployEditValue : System.Windows.Forms.UserControl
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;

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
            this.lblCurrentValue = new System.Windows.Forms.Label();
            this.txtCurrentValue = new System.Windows.Forms.TextBox();
            this.lblNewValue = new System.Windows.Forms.Label();
            this.pnlBoolean = new System.Windows.Forms.Panel();
            this.rdoNo = new System.Windows.Forms.RadioButton();
            this.rdoYes = new System.Windows.Forms.RadioButton();
            this.pnlCalendar = new System.Windows.Forms.Panel();
            this.emptyDateTimeCheckBox = new System.Windows.Forms.CheckBox();
            this.dateTimePicker1 = new System.Windows.Forms.DateTimePicker();
            this.pnlTextbox = new System.Windows.Forms.Panel();
            this.btnNewGuid = new System.Windows.Forms.Button();
            this.txtNewValue = new System.Windows.Forms.TextBox();
            this.pnlBoolean.SuspendLayout();
            this.pnlCalendar.SuspendLayout();
            this.pnlTextbox.SuspendLayout();
            this.SuspendLayout();
            // 
            // lblCurrentValue
            // 
            this.lblCurrentValue.AutoSize = true;
            this.lblCurrentValue.Location = new System.Drawing.Point(6, 6);
            this.lblCurrentValue.Name = "lblCurrentValue";
            this.lblCurrentValue.Size = new System.Drawing.Size(77, 13);
            this.lblCurrentValue.TabIndex = 0;
            this.lblCurrentValue.Text = "Current Value:";
            // 
            // txtCurrentValue
            // 
            this.txtCurrentValue.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.txtCurrentValue.Location = new System.Drawing.Point(103, 6);
            this.txtCurrentValue.Name = "txtCurrentValue";
            this.txtCurrentValue.ReadOnly = true;
            this.txtCurrentValue.Size = new System.Drawing.Size(268, 14);
            this.txtCurrentValue.TabIndex = 1;
            this.txtCurrentValue.TabStop = false;
            // 
            // lblNewValue
            // 
            this.lblNewValue.AutoSize = true;
            this.lblNewValue.Location = new System.Drawing.Point(6, 42);
            this.lblNewValue.Name = "lblNewValue";
            this.lblNewValue.Size = new System.Drawing.Size(61, 13);
            this.lblNewValue.TabIndex = 2;
            this.lblNewValue.Text = "New Value:";
            // 
            // pnlBoolean
            // 
            this.pnlBoolean.Controls.Add(this.rdoNo);
            this.pnlBoolean.Controls.Add(this.rdoYes);
            this.pnlBoolean.Location = new System.Drawing.Point(100, 36);
            this.pnlBoolean.Name = "pnlBoolean";
            this.pnlBoolean.Size = new System.Drawing.Size(361, 41);
            this.pnlBoolean.TabIndex = 3;
            this.pnlBoolean.Visible = false;
            // 
            // rdoNo
            // 
            this.rdoNo.AutoSize = true;
            this.rdoNo.Location = new System.Drawing.Point(49, 0);
            this.rdoNo.Name = "rdoNo";
            this.rdoNo.Size = new System.Drawing.Size(50, 17);
            this.rdoNo.TabIndex = 1;
            this.rdoNo.TabStop = true;
            this.rdoNo.Text = "False";
            this.rdoNo.UseVisualStyleBackColor = true;
            // 
            // rdoYes
            // 
            this.rdoYes.AutoSize = true;
            this.rdoYes.Location = new System.Drawing.Point(0, 0);
            this.rdoYes.Name = "rdoYes";
            this.rdoYes.Size = new System.Drawing.Size(47, 17);
            this.rdoYes.TabIndex = 0;
            this.rdoYes.TabStop = true;
            this.rdoYes.Text = "True";
            this.rdoYes.UseVisualStyleBackColor = true;
            // 
            // pnlCalendar
            // 
            this.pnlCalendar.Controls.Add(this.emptyDateTimeCheckBox);
            this.pnlCalendar.Controls.Add(this.dateTimePicker1);
            this.pnlCalendar.Location = new System.Drawing.Point(100, 36);
            this.pnlCalendar.Name = "pnlCalendar";
            this.pnlCalendar.Size = new System.Drawing.Size(360, 41);
            this.pnlCalendar.TabIndex = 4;
            this.pnlCalendar.Visible = false;
            // 
            // emptyDateTimeCheckBox
            // 
            this.emptyDateTimeCheckBox.AutoSize = true;
            this.emptyDateTimeCheckBox.Location = new System.Drawing.Point(3, 3);
            this.emptyDateTimeCheckBox.Name = "emptyDateTimeCheckBox";
            this.emptyDateTimeCheckBox.Size = new System.Drawing.Size(82, 17);
            this.emptyDateTimeCheckBox.TabIndex = 3;
            this.emptyDateTimeCheckBox.Text = "Empty Date";
            this.emptyDateTimeCheckBox.UseVisualStyleBackColor = true;
            this.emptyDateTimeCheckBox.CheckedChanged += new System.EventHandler(this.emptyDateTimeCheckBox_CheckedChanged);
            // 
            // dateTimePicker1
            // 
            this.dateTimePicker1.Format = System.Windows.Forms.DateTimePickerFormat.Short;
            this.dateTimePicker1.Location = new System.Drawing.Point(91, 0);
            this.dateTimePicker1.Name = "dateTimePicker1";
            this.dateTimePicker1.Size = new System.Drawing.Size(116, 21);
            this.dateTimePicker1.TabIndex = 0;
            // 
            // pnlTextbox
            // 
            this.pnlTextbox.Controls.Add(this.btnNewGuid);
            this.pnlTextbox.Controls.Add(this.txtNewValue);
            this.pnlTextbox.Location = new System.Drawing.Point(100, 36);
            this.pnlTextbox.Name = "pnlTextbox";
            this.pnlTextbox.Size = new System.Drawing.Size(360, 41);
            this.pnlTextbox.TabIndex = 5;
            this.pnlTextbox.TabStop = true;
            this.pnlTextbox.Visible = false;
            // 
            // btnNewGuid
            // 
            this.btnNewGuid.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.btnNewGuid.Location = new System.Drawing.Point(282, 1);
            this.btnNewGuid.Name = "btnNewGuid";
            this.btnNewGuid.Size = new System.Drawing.Size(75, 23);
            this.btnNewGuid.TabIndex = 1;
            this.btnNewGuid.Text = "New GUID";
            this.btnNewGuid.UseVisualStyleBackColor = true;
            this.btnNewGuid.Visible = false;
            this.btnNewGuid.Click += new System.EventHandler(this.btnNewGuid_Click);
            // 
            // txtNewValue
            // 
            this.txtNewValue.Location = new System.Drawing.Point(3, 1);
            this.txtNewValue.Name = "txtNewValue";
            this.txtNewValue.Size = new System.Drawing.Size(268, 21);
            this.txtNewValue.TabIndex = 0;
            this.txtNewValue.TextChanged += new System.EventHandler(this.txtNewValue_TextChanged);
            // 
            // DeployEditValue
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.lblNewValue);
            this.Controls.Add(this.txtCurrentValue);
            this.Controls.Add(this.lblCurrentValue);
            this.Controls.Add(this.pnlCalendar);
            this.Controls.Add(this.pnlBoolean);
            this.Controls.Add(this.pnlTextbox);
            this.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Name = "DeployEditValue";
            this.Size = new System.Drawing.Size(464, 80);
            this.pnlBoolean.ResumeLayout(false);
            this.pnlBoolean.PerformLayout();
            this.pnlCalendar.ResumeLayout(false);
            this.pnlCalendar.PerformLayout();
            this.pnlTextbox.ResumeLayout(false);
            this.pnlTextbox.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label lblCurrentValue;
        private System.Windows.Forms.TextBox txtCurrentValue;
        private System.Windows.Forms.Label lblNewValue;
        private System.Windows.Forms.Panel pnlBoolean;
        private System.Windows.Forms.RadioButton rdoNo;
        private System.Windows.Forms.RadioButton rdoYes;
        private System.Windows.Forms.Panel pnlCalendar;
        private System.Windows.Forms.DateTimePicker dateTimePicker1;
        private System.Windows.Forms.Panel pnlTextbox;
        private System.Windows.Forms.Button btnNewGuid;
        private System.Windows.Forms.TextBox txtNewValue;
        public enum EditValueType
        {
            Boolean = 0,
            Calendar = 1,
            Textbox = 2,
            TextboxGuid = 3
        }
        private System.Windows.Forms.CheckBox emptyDateTimeCheckBox;
    }
}
