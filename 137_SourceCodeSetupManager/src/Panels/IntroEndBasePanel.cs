/*
 * Base for the wizard's intro and end pages. It keeps BasePanel's fixed size but moves the heading
 * down to y 105, lower than content pages place it.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace SourceCode.SetupManager.Panels
{
	public class IntroEndBasePanel : BasePanel
	{
		#region Constructors

		public IntroEndBasePanel()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
			MaximumSize = new Size(551, 370);
			MinimumSize = new Size(551, 370);
			Size = new Size(551, 370);
		}

		#endregion

		#region UI Component Methods

		private IContainer components;

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if( components != null )
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		/// <summary>
		/// Adjusts only the heading's position and margin set by BasePanel.
		/// </summary>
		private void InitializeComponent()
		{
			SuspendLayout();
			// 
			// lblHeading
			// 
			lblHeading.Location = new Point(30, 105);
			lblHeading.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
			// 
			// IntroEndBasePanel
			// 
			AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
			BackColor = Color.FromArgb(249, 250, 248);
			Font = new Font("Verdana", 8.25F);
			ForeColor = Color.FromArgb(51, 63, 76);
			Name = "IntroEndBasePanel";
			ResumeLayout(false);
			PerformLayout();
		}
		#endregion
	}
}
