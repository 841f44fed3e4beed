/*
 * Base for content pages. It restyles the heading and provides the steps that drop a page from the
 * wizard flow or put it back. HidePanel and UnhidePanel keep three collections in step: the host
 * Main's _panels list, Global.DialogList (shown dialogs by id) and Global.HiddenDialogList
 * (removed dialogs kept for restoring).
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using SourceCode.Install.Common.Classes;

namespace SourceCode.SetupManager.Panels
{
	public class ContentBasePanel : BasePanel
	{
		#region Constructors

		public ContentBasePanel()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
			MaximumSize = new Size(551, 370);
			MinimumSize = new Size(551, 370);
			Size = new Size(551, 370);
		}

		#endregion

		#region Methods

		/// <summary>
		/// Does nothing unless hosted by Main. The active index is decremented first because
		/// removing the current panel shifts later ones down. For example, index 4 becomes 3, and
		/// the Next click then lands on the panel that followed this one. The DialogList entry
		/// under name replaces any older hidden entry.
		/// </summary>
		protected void HidePanel(string name, int panelIndex = -1)
		{
			var main = ParentForm as Main;

			if (main != null)
			{
				if (main._activePanelIndex > 0)
					main._activePanelIndex--;

				Visible = false;
				SendToBack();
				main._panels.Remove(this);
				Global.SkipFlag = true;
				DialogShown = true;

				if(Global.HiddenDialogList.ContainsKey(name))
				{
					Global.HiddenDialogList.Remove(name);
					SC_Trace.Write("Removed old instance of {0} from hidden dialog list", name);
				}
				Global.HiddenDialogList.Add(name, Global.DialogList[name]);
				SC_Trace.Write("Added instance of {0} to hidden dialog list", name);

				Global.DialogList.Remove(name);

				main.btnNext_Click_1(this, new EventArgs());

				SC_Trace.Write("Panel skipped: {0}", name);
			}
		}

		/// <summary>
		/// Panels are matched by Name against this page's type name. If the list is [A, Cur, B],
		/// the hidden X is inserted at currentIndex + 1 = 2, giving [A, Cur, X, B], but only if no
		/// panel named unhidePanelName is already present.
		/// </summary>
		protected void UnhidePanel(string unhidePanelName, string currentPanelId, string unhidePanelId)
		{
			var main = ParentForm as Main;

			string currentPanelName = GetType().Name;
			if (main != null)
			{
				int currentIndex = -1;
				int unhidePanelIndex = -1;
				int k = 0;

				foreach(BasePanel panel in main._panels)
				{
					if(panel.Name == currentPanelName)
						currentIndex = k;
					else if(panel.Name == unhidePanelName)
						unhidePanelIndex = k;
					k++;
				}

				// A new dictionary is built because DialogList cannot be changed while it is being
				// enumerated.
				var temp = new Dictionary<string, BasePanel>();
				bool flag = false;

				// The hidden entry goes just after currentPanelId's entry. If currentPanelId is
				// absent, nothing is added.
				foreach(var dialog in Global.DialogList)
				{
					temp.Add(dialog.Key, dialog.Value);

					if(dialog.Key == currentPanelId)
						flag = true;

					if(flag)
					{
						if(!Global.DialogList.ContainsKey(unhidePanelId))
						{
							var unhide = Global.HiddenDialogList[unhidePanelId];
							// The restored page gets this page's parent so it displays in the same
							// container.
							unhide.Parent = Parent;
							temp.Add(unhidePanelId, unhide);
							if(unhidePanelIndex == -1)
								main._panels.Insert(currentIndex +1, unhide);
						}
						flag = false;
					}
				}
				Global.DialogList = temp;
			}
		}

		#endregion

		#region Windows Forms Designer generated code

		private IContainer components;

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Overrides only the inherited heading's font, colour, position, size and placeholder
		/// text.
		/// </summary>
		private void InitializeComponent()
		{
			SuspendLayout();
			// 
			// lblHeading
			// 
			lblHeading.Font = new Font("Verdana", 12F, FontStyle.Regular, GraphicsUnit.Point, 0);
			lblHeading.ForeColor = Color.FromArgb(0, 106, 113);
			lblHeading.Location = new Point(14, 14);
			lblHeading.Size = new Size(164, 25);
			lblHeading.Text = @"Panel Heading";
			// 
			// ContentBasePanel
			// 
			AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
			BackColor = Color.FromArgb(249, 250, 248);
			Font = new Font("Verdana", 8.25F);
			ForeColor = Color.FromArgb(51, 63, 76);
			Name = "ContentBasePanel";
			ResumeLayout(false);
			PerformLayout();

		}
		#endregion
	}

}
