/*
 * A WinForms user control that is the shared base for the setup wizard's pages. It fixes the size
 * at 551x370, adds a heading label and an info label, and offers virtual hooks (ActivatePanel,
 * PanelDeActivate, FinishPanel, PanelOkAction) for the hosting Main form to call as pages change.
 * ActivatePanel shows the page and copies the silent-XML flag into Global, and FinishPanel clears
 * it again. When Global.AutoUI is on, most pages are sent behind the others, and ContinueIfAuto
 * calls the host's Next handler itself.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using SourceCode.Install.Common;
using SourceCode.Install.Common.Classes;

namespace SourceCode.SetupManager.Panels
{
	public class BasePanel : UserControl
	{
		#region Constructors

		/// <summary>
		/// Pages start hidden and not awaiting confirmation; ActivatePanel makes them visible.
		/// </summary>
		public BasePanel()
		{
			InitializeComponent();
			Visible = false;
			AwaitingPanelOK = false;
		}

		#endregion

		#region Methods

		/// <summary>
		/// Clears the silent-dictionary flag both here and in Global, so later steps stop recording
		/// into the silent XML dictionary. The base version always returns true.
		/// </summary>
		public virtual bool FinishPanel()
		{
			_updateSilentDictionary = false;
			Global.bUpdatesilentXmlDictionary = false;
			DialogShown = true;
			return true;
		}

		/// <summary>
		/// Reapplies the fixed 551x370 size.
		/// </summary>
		protected virtual void LocalizePanel()
		{
			MaximumSize = new Size(551, 370);
			MinimumSize = new Size(551, 370);
			Size = new Size(551, 370);
		}

		#endregion

		#region Properties

		/// <summary>
		/// Null when the parent form is not a Main.
		/// </summary>
		public Main InstallForm => ParentForm as Main;

		/// <summary>
		/// Does nothing unless AutoUI is on. Otherwise it enables Next and calls its click handler
		/// directly, then shows the busy spinner with spinnerText. For Actions, FinishedPanel and
		/// the two progress pages, the host's first panel is first sent to the back.
		/// </summary>
		protected void ContinueIfAuto(string spinnerText = "")
		{
			if (Global.AutoUI)
			{
				var form = ParentForm as Panels.Main;
				if (Name.Equals("Actions") || Name.Equals("FinishedPanel") ||
				    Name.Equals("InstallProgressPanel") || Name.Equals("ConfigProgressPanel"))
				{
					(form._panels[0] as BasePanel).SendToBack();
				}
				form.btnNext.enabled = true;
				form.btnNext_Click_1(this, EventArgs.Empty);
				Global_Setup.ShowBusy(form, "K2 Setup Manager", spinnerText, true);
			}
		}
		/// <summary>
		/// Counts out-of-memory retries for this instance across all its activations.
		/// </summary>
		private int _count = 0;
		/// <summary>
		/// Once the app runs with the GenerateSilentXML command, _updateSilentDictionary stays true
		/// until FinishPanel clears it.
		/// </summary>
		public virtual void ActivatePanel()
		{
			SC_Trace.WriteIndent("Starting BasePanel.ActivatePanel() - " + Name);
			try
			{
				if (Global.ScenarioHandler.AppArgs != null && Global.ScenarioHandler.AppArgs.Command == CommandSwitch.GenerateSilentXML)
				{
					_updateSilentDictionary = true;
				}

				Global.bUpdatesilentXmlDictionary = _updateSilentDictionary;

				ParentForm.Cursor = Cursors.Default;
				Visible = true;

				// In auto mode only the welcome, progress and finished pages stay in front; every
				// other page is pushed behind them.
				if (Global.AutoUI && !Name.Equals("WelcomePanel") && !Name.Equals("InstallProgressPanel") &&
				    !Name.Equals("ConfigProgressPanel") && !Name.Equals("FinishedPanel"))
				{
					SendToBack();
				}

				Refresh();
				Focus();
				DialogShown = true;
				Refresh();
			}
			catch (OutOfMemoryException ex)
			{
				// Waits 100 ms and retries activation; after three retries it reports the failure
				// and exits the program.
				SC_Trace.Write("Caught memory exception, {0}", ex.ToString());
				if (_count < 3)
				{
					Thread.Sleep(100);
					_count++;
					ActivatePanel();
				}
				else
				{
					SC_Trace.WriteError("System has run out of memory.");
					Global.MsgBox(ParentForm, "System has run out of memory.  K2 Setup Manager cannot continue, free up some memory and try again.", MsgBoxType.Failure);
					Program.Exit(false);
				}
			}
			SC_Trace.WriteUnindent("Done BasePanel.ActivatePanel() - " + Name);
		}

		public virtual void PanelDeActivate()
		{
			// In auto mode the welcome page stays visible and on top when deactivated instead of
			// hiding.
			if (Global.AutoUI && Name.Equals("WelcomePanel"))
			{
				Visible = true;
				BringToFront();
				Refresh();
				return;
			}
			Visible = false;
			Refresh();
		}

		public virtual void PanelContentPrint()
		{
		}

		public virtual void PanelRefresh()
		{
		}

		/// <summary>
		/// Base version always accepts; derived pages override this to validate input.
		/// </summary>
		public virtual bool PanelOkAction()
		{
			return true;
		}

		#endregion

		#region UI Component Methods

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

		private void InitializeComponent()
		{
			lblHeading = new Label();
			lblInfo = new Label();
			SuspendLayout();
			// 
			// lblHeading
			// 
			lblHeading.AutoSize = true;
			lblHeading.BackColor = Color.Transparent;
			lblHeading.Font = new Font("Verdana", 14.25F, FontStyle.Bold, GraphicsUnit.Point, 0);
			lblHeading.ForeColor = Color.FromArgb(79, 110, 24);
			lblHeading.Location = new Point(30, 11);
			lblHeading.Name = "lblHeading";
			lblHeading.Size = new Size(0, 22);
			lblHeading.TabIndex = 10;
			// 
			// lblInfo
			// 
			lblInfo.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Left)));
			lblInfo.BackColor = Color.Transparent;
			lblInfo.Font = new Font("Verdana", 9F, FontStyle.Regular, GraphicsUnit.Point, 0);
			lblInfo.Location = new Point(9, 318);
			lblInfo.MaximumSize = new Size(535, 51);
			lblInfo.MinimumSize = new Size(535, 51);
			lblInfo.Name = "lblInfo";
			lblInfo.Size = new Size(535, 51);
			lblInfo.TabIndex = 11;
			lblInfo.TextAlign = ContentAlignment.MiddleLeft;
			// 
			// BasePanel
			// 
			AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
			BackColor = Color.FromArgb(249, 250, 248);
			BackgroundImageLayout = ImageLayout.None;
			Controls.Add(lblInfo);
			Controls.Add(lblHeading);
			DoubleBuffered = true;
			Font = new Font("Verdana", 8.25F);
			ForeColor = Color.FromArgb(51, 63, 76);
			Margin = new System.Windows.Forms.Padding(0);
			MaximumSize = new Size(551, 370);
			MinimumSize = new Size(551, 370);
			Name = "BasePanel";
			Size = new Size(551, 370);
			ResumeLayout(false);
			PerformLayout();
		}

		#endregion

		#region Fields

		private bool _updateSilentDictionary;
		protected string _helpIndex;
		protected string _helpTopic;
		/// <summary>
		/// Defaults to true.
		/// </summary>
		private bool evaluate = true;
		private bool dialogShown;
		UILEVEL _dialogLevel = UILEVEL.UIL_NORMAL;
		private IContainer components;
		public Label lblHeading;
		public Label lblInfo;

		#endregion

		#region Properties

		public string HelpIndex => _helpIndex;

		public int CurrentIndex { get; set; }

		public string HelpTopic => _helpTopic;

		public bool AwaitingPanelOK { get; set; }

		public bool Evaluate
		{
			get
			{
				return evaluate;
			}
			set
			{
				evaluate = value;
			}
		}

		public bool DialogShown
		{
			get
			{
				return dialogShown;
			}
			set
			{
				dialogShown = value;
			}
		}

		public UILEVEL DialogLevel
		{
			get
			{
				return _dialogLevel;
			}
			set
			{
				_dialogLevel = value;
			}
		}

		#endregion
	}
}
