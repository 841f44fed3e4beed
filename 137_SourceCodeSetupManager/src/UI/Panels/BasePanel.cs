/*
 * Base wizard page that the main form activates, finishes and deactivates in turn. ActivatePanel
 * makes the page visible and copies the silent-XML update flag into Global, and FinishPanel clears
 * that flag again. Subclasses override the virtual hooks and can call ContinueIfAuto so that Next
 * is pressed for the user in automatic UI mode. A page can also hand control to a ValidatorPanel:
 * ShowValidatorIfRequired creates and shows it inside the main form, ValidationPanelDone asks
 * whether it is finished, and KillValidator removes it and re-enables navigation.
 */
using System;
using System.Threading;
using System.Windows.Forms;
using SourceCode.Install.Common;
using SourceCode.Install.Logging;

namespace SourceCode.SetupManager.UI.Panels
{
    public class BasePanel : UserControl
    {
        /// <summary>
        /// Counts OutOfMemoryException retries in ActivatePanel; at 0, 1 and 2 another try follows,
        /// and at 3 the program exits.
        /// </summary>
        private int _count;
        protected string _helpIndex;
        protected string _helpTopic;
        /// <summary>
        /// Set when the command line asks to generate silent XML, pushed to
        /// Global.bUpdatesilentXmlDictionary on activation and cleared by FinishPanel.
        /// </summary>
        private bool _updateSilentDictionary;

        /// <summary>
        /// Holds a validator page only while one is shown over this panel; ShowValidatorIfRequired
        /// sets it and KillValidator clears it.
        /// </summary>
        internal ValidatorPanel ValidatorPanel;
        private System.ComponentModel.IContainer components;
        public Label lblHeading;
        public Label lblInfo;
        // ReSharper disable once InconsistentNaming
        public bool Evaluate { get; set; } = true;
        public UILEVEL DialogLevel { get; set; } = UILEVEL.BASIC;

        public BasePanel()
        {
            InitializeComponent();
            Visible = false;
            AwaitingPanelOK = false;
        }

        public string HelpIndex => _helpIndex;

        public int CurrentIndex { get; set; }

        public string HelpTopic => _helpTopic;

        public bool AwaitingPanelOK { get; set; }

        public bool DialogShown { get; set; }

        /// <summary>
        /// Null whenever the parent form is not a Main, including before the panel is added to a
        /// form.
        /// </summary>
        public Main InstallForm => ParentForm as Main;

        /// <summary>
        /// The base version clears the silent-XML flag both on this panel and in Global, marks the
        /// dialog as shown and accepts.
        /// </summary>
        public virtual bool FinishPanel()
        {
            this._updateSilentDictionary = false;
            Global.bUpdatesilentXmlDictionary = false;
            this.DialogShown = true;
            return true;
        }

        public virtual void LocalizePanel()
        {
            // Equal minimum, maximum and actual sizes pin the page at 551 by 370, the same size
            // InitializeComponent sets.
            this.MaximumSize = new System.Drawing.Size(551, 370);
            this.MinimumSize = new System.Drawing.Size(551, 370);
            this.Size = new System.Drawing.Size(551, 370);
        }

        /// <summary>
        /// Only use this on panels that do not require user input once they load
        /// </summary>
        protected void ContinueIfAuto(string spinnerText = "", bool force = false)
        {
            // The non-short-circuit OR lets force advance the page even when automatic UI is off.
            if (Global.AutoUI | force)
            {
                var main = this.ParentForm as Main;
                // These four pages move the first registered panel to the back of the z-order
                // before advancing.
                if (Name.Equals("Actions") || Name.Equals("FinishedPanel") || Name.Equals("InstallProgressPanel") || Name.Equals("ConfigProgressPanel"))
                {
                    (main._panels[0] as BasePanel).SendToBack();
                }
                // Next is enabled before its click handler is called directly, then a busy
                // indicator shows spinnerText.
                main.btnNext.enabled = true;
                main.btnNext_Click_1(this, EventArgs.Empty);
                Global_Setup.ShowBusy(main, "K2 Setup Manager", spinnerText, true, 0);
            }
        }

        public virtual void ActivatePanel()
        {
            Log.WriteIndent("Starting BasePanel.ActivatePanel() - " + Name);
            try
            {
                // Only the GenerateSilentXML command sets the flag; nothing here turns it off, so
                // it stays set until FinishPanel runs.
                if (Global.ScenarioHandler.AppArgs != null && Global.ScenarioHandler.AppArgs.Command == CommandSwitch.GenerateSilentXML)
                    _updateSilentDictionary = true;

                Global.bUpdatesilentXmlDictionary = _updateSilentDictionary;

                if (ParentForm != null)
                    ParentForm.Cursor = Cursors.Default;
                Visible = true;

                // In automatic mode every page but the welcome, progress and finished pages is
                // sent behind the others as it activates.
                if (Global.AutoUI && !Name.Equals("WelcomePanel") && !Name.Equals("InstallProgressPanel") && !Name.Equals("ConfigProgressPanel") && !Name.Equals("FinishedPanel"))
                    SendToBack();

                Refresh();
                Focus();
                DialogShown = true;

                Refresh();
            }
            catch (OutOfMemoryException ex)
            {
                // Each retry waits 100 ms and calls ActivatePanel again; _count belongs to this
                // instance, so all activations of the page share the three retries.
                Log.Write("Caught memory exception, {0}", ex.ToString());
                //Try again 
                if (_count < 3)
                {
                    Thread.Sleep(100);
                    _count++;
                    ActivatePanel();
                }
                else
                {
                    Log.WriteError("System has run out of memory.");
                    Global.MsgBox(ParentForm, "System has run out of memory.  K2 Setup Manager cannot continue, free up some memory and try again.", MsgBoxType.Failure);
                    Program.Exit(false);
                }
            }

            Log.WriteUnindent("Done BasePanel.ActivatePanel() - " + Name);
        }

        public virtual void PanelDeActivate()
        {
            // In automatic mode the welcome page stays visible and is brought to the front instead
            // of being hidden.
            if (Global.AutoUI && Name.Equals("WelcomePanel"))
            {
                Visible = true;
                BringToFront();
                Refresh();
            }
            else
            {
                Visible = false;
                Refresh();
            }
        }

        public virtual void PanelContentPrint()
        {
        }

        public virtual void PanelRefresh()
        {
        }

        public virtual bool PanelOkAction()
        {
            return true;
        }

        /// <summary>
        /// Returns true when there is no validator, or when the validator reports done, in which
        /// case it is removed first; returns false while it still needs work.
        /// </summary>
        public bool ValidationPanelDone()
        {
            if (ValidatorPanel != null)
            {
                if (!ValidatorPanel.PanelDone())
                    return false;

                KillValidator();
            }

            return true;
        }

        public bool ShowValidatorIfRequired()
        {
            // A new validator is built on each call; when LoadAndValidate passes, it is dropped
            // and ValidatorPanel is left null.
            ValidatorPanel = new ValidatorPanel();
            if (!ValidatorPanel.LoadAndValidate())
            {
                Log.Write("Validator action required");
                // A failed validation adds the validator to the wizard area on top of this page,
                // disables Back, keeps Next and Cancel enabled and returns false.
                InstallForm.pnlWizards.Controls.Add(ValidatorPanel);
                ValidatorPanel.ActivatePanel();
                ValidatorPanel.BringToFront();
                ValidatorPanel.Visible = true;

                //Disable navigation options
                InstallForm.btnBack.Enabled = false;
                InstallForm.btnNext.Enabled = true;
                InstallForm.btnCancel.Enabled = true;

                return false;
            }

            Log.Write("Validator action NOT required");
            ValidatorPanel = null;
            return true;
        }

        /// <summary>
        /// Hides and disposes the active validator and restores Back and Cancel, leaving Next as it
        /// is; does nothing when no validator is shown.
        /// </summary>
        internal void KillValidator()
        {
            if (ValidatorPanel != null)
            {
                ValidatorPanel.SendToBack();
                ValidatorPanel.Visible = false;
                ValidatorPanel.Dispose();
                ValidatorPanel = null;

                InstallForm.btnBack.Enabled = true;
                InstallForm.btnCancel.Enabled = true;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the heading and info labels that subclasses restyle in their own
        /// InitializeComponent.
        /// </summary>
        private void InitializeComponent()
        {
            this.lblHeading = new System.Windows.Forms.Label();
            this.lblInfo = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // lblHeading
            // 
            this.lblHeading.AutoSize = true;
            this.lblHeading.BackColor = System.Drawing.Color.Transparent;
            this.lblHeading.Font = new System.Drawing.Font("Verdana", 14.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblHeading.ForeColor = System.Drawing.Color.FromArgb(79, 110, 24);
            this.lblHeading.Location = new System.Drawing.Point(30, 11);
            this.lblHeading.Name = "lblHeading";
            this.lblHeading.Size = new System.Drawing.Size(0, 22);
            this.lblHeading.TabIndex = 10;
            // 
            // lblInfo
            // 
            this.lblInfo.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            this.lblInfo.BackColor = System.Drawing.Color.Transparent;
            this.lblInfo.Font = new System.Drawing.Font("Verdana", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblInfo.Location = new System.Drawing.Point(9, 318);
            this.lblInfo.MaximumSize = new System.Drawing.Size(535, 51);
            this.lblInfo.MinimumSize = new System.Drawing.Size(535, 51);
            this.lblInfo.Name = "lblInfo";
            this.lblInfo.Size = new System.Drawing.Size(535, 51);
            this.lblInfo.TabIndex = 11;
            this.lblInfo.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // BasePanel
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.BackColor = System.Drawing.Color.FromArgb(249, 250, 248);
            this.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.Controls.Add(this.lblInfo);
            this.Controls.Add(this.lblHeading);
            this.DoubleBuffered = true;
            this.Font = new System.Drawing.Font("Verdana", 8.25F);
            this.ForeColor = System.Drawing.Color.FromArgb(51, 63, 76);
            this.Margin = new System.Windows.Forms.Padding(0);
            this.MaximumSize = new System.Drawing.Size(551, 370);
            this.MinimumSize = new System.Drawing.Size(551, 370);
            this.Name = "BasePanel";
            this.Size = new System.Drawing.Size(551, 370);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
