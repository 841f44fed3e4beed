/*
 * Shows a modal dialog with Name and Value boxes; Add stores the value as a text variable whose
 * name is upper-cased and wrapped in brackets.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using SourceCode.Install.VariableStore;

namespace SourceCode.SetupManager.UI
{
	public class AddVariableBox : Form
	{
		readonly Form _parent;

		public static void Show()
		{
			var msgForm = new AddVariableBox();
			msgForm.InitializeComponent();
			msgForm.StartPosition = FormStartPosition.CenterParent;
			msgForm.TopMost = true;
			msgForm.ShowDialog();
		}

		void InitializeComponent()
		{
			this.text1 = new SourceCode.SetupManager.Presentation.Text();
			this.NameTextBox = new System.Windows.Forms.TextBox();
			this.ValueTextBox = new System.Windows.Forms.TextBox();
			this.label1 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.OkButton = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// text1
			// 
			this.text1.AutoSize = true;
			this.text1.Font = new System.Drawing.Font("Verdana", 8.25F);
			this.text1.IsBold = false;
			this.text1.Location = new System.Drawing.Point(90, 56);
			this.text1.Name = "text1";
			this.text1.Size = new System.Drawing.Size(36, 13);
			this.text1.TabIndex = 0;
			this.text1.Text = "text1";
			// 
			// NameTextBox
			// 
			this.NameTextBox.Location = new System.Drawing.Point(80, 15);
			this.NameTextBox.Name = "NameTextBox";
			this.NameTextBox.Size = new System.Drawing.Size(192, 20);
			this.NameTextBox.TabIndex = 1;
			// 
			// ValueTextBox
			// 
			this.ValueTextBox.Location = new System.Drawing.Point(80, 39);
			this.ValueTextBox.Name = "ValueTextBox";
			this.ValueTextBox.Size = new System.Drawing.Size(192, 20);
			this.ValueTextBox.TabIndex = 2;
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(12, 18);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(35, 13);
			this.label1.TabIndex = 3;
			this.label1.Text = "Name";
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.Location = new System.Drawing.Point(12, 42);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(34, 13);
			this.label2.TabIndex = 4;
			this.label2.Text = "Value";
			// 
			// OkButton
			// 
			this.OkButton.Location = new System.Drawing.Point(197, 65);
			this.OkButton.Name = "OkButton";
			this.OkButton.Size = new System.Drawing.Size(75, 23);
			this.OkButton.TabIndex = 5;
			this.OkButton.Text = "Add";
			this.OkButton.UseVisualStyleBackColor = true;
			this.OkButton.Click += new System.EventHandler(this.OkButton_Click);
			// 
			// AddVariableBox
			// 
			this.ClientSize = new System.Drawing.Size(284, 96);
			this.Controls.Add(this.OkButton);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.ValueTextBox);
			this.Controls.Add(this.NameTextBox);
			this.Controls.Add(this.text1);
			this.Name = "AddVariableBox";
			this.ResumeLayout(false);
			this.PerformLayout();
		}

        SourceCode.SetupManager.Presentation.Text text1;
        TextBox NameTextBox;
        TextBox ValueTextBox;
        Label label1;
        Label label2;
        Button OkButton;

        private void OkButton_Click(object sender, EventArgs e)
		{
			// "myvar" and "[myvar]" both become "[MYVAR]". The dialog stays open after Add, so
			// several variables can be entered in one visit.
			Store.SetVariable($"[{this.NameTextBox.Text.ToUpper().Trim(new char[] { '[', ']' } ) }]", this.ValueTextBox.Text);
		}
	}
}
