/*
 * Base for content pages that can take themselves out of the wizard flow or put a hidden page back
 * into it. HidePanel removes this page from Main's panel list, moves its entry from
 * Global.DialogList to Global.HiddenDialogList and presses Next, so the wizard moves past it.
 * UnhidePanel does the reverse for a named hidden page, placing it after a given DialogList entry
 * and after this page in the panel list. Both do nothing unless the panel sits in a Main form.
 */
using System;
using System.Collections.Generic;

using System.Windows.Forms;
using SourceCode.Install.Logging;

namespace SourceCode.SetupManager.UI.Panels
{
    public class ContentBasePanel : BasePanel
    {
        private System.ComponentModel.IContainer components;

        public ContentBasePanel()
        {
            InitializeComponent();
            MaximumSize = new System.Drawing.Size(551, 370);
            MinimumSize = new System.Drawing.Size(551, 370);
            Size = new System.Drawing.Size(551, 370);
        }

        protected void HidePanel(string name, int panelIndex = -1)
        {
            var main = ParentForm as Main;
            if (main != null)
            {
                // The active index is stepped back, though not below 0, before this page leaves
                // _panels and the Next click below is made.
                if (main._activePanelIndex > 0) main._activePanelIndex--;
                Visible = false;
                SendToBack();
                main._panels.Remove(this);
                Global.SkipFlag = true;
                DialogShown = true;

                // An earlier hidden entry under the same name is replaced, so the Add below cannot
                // hit a duplicate key; name must still be in DialogList or that lookup throws.
                if (Global.HiddenDialogList.ContainsKey(name))
                {
                    Global.HiddenDialogList.Remove(name);
                    Log.Write("Removed old instance of {0} from hidden dialog list", name);
                }

                Global.HiddenDialogList.Add(name, Global.DialogList[name]);
                Log.Write("Added instance of {0} to hidden dialog list", name);

                Global.DialogList.Remove(name);
                // Next is clicked on the user's behalf, so the wizard moves on from the page just
                // removed.
                main.btnNext_Click_1(this, new EventArgs());

                Log.Write("Panel skipped: {0}", name);
            }
        }

        /// <summary>
        /// Unhides the next panel based on the current panelId and based on the panel object name
        /// </summary>
        /// <param name="currentPanelId">The panelId of the current panel</param>
        protected void UnhidePanel(string unhidePanelName, string currentPanelId, string unhidePanelId)
        {
            // Rebuilds DialogList with the hidden page placed just after the currentPanelId
            // entry; if currentPanelId is absent, nothing is inserted. unhidePanelId must be in
            // HiddenDialogList, or the lookup throws.
            var main = ParentForm as Main;
            // The type name is compared with each panel's Name to find this page; PTA, for
            // example, sets Name to "PTA".
            string panelName = GetType().Name;

            if (main != null)
            {
                int panelIndex = -1;

                int unhidePanelIndex = -1;

                int idx = 0;
                // Finds this page's position and whether the page to unhide is already in _panels;
                // either index stays -1 when not found.
                foreach (BasePanel p in main._panels)
                {
                    if (p.Name == panelName)
                        panelIndex = idx;
                    else if (p.Name == unhidePanelName)
                        unhidePanelIndex = idx;
                    idx++;
                }


                // DialogList is copied entry by entry into a new dictionary so that the hidden
                // page can be added in the middle of the existing order.
                var newPanels = new Dictionary<string, BasePanel>();
                var insertNext = false;
                foreach (var panel in Global.DialogList)
                {
                    newPanels.Add(panel.Key, panel.Value);

                    if (panel.Key == currentPanelId)
                        insertNext = true;

                    if (insertNext)
                    {
                        // The page is added only when DialogList lacks it, so repeated calls
                        // insert it once.
                        if (!Global.DialogList.ContainsKey(unhidePanelId))
                        {
                            var unhidePanel = Global.HiddenDialogList[unhidePanelId];
                            unhidePanel.Parent = Parent;
                            newPanels.Add(unhidePanelId, unhidePanel);

                            // It goes right after this page; if this page was not found,
                            // panelIndex is -1 and the insert lands at index 0.
                            if (unhidePanelIndex == -1)
                                main._panels.Insert(panelIndex + 1, unhidePanel);
                        }
                        insertNext = false;
                    }
                }

                Global.DialogList = newPanels;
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

        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // lblHeading
            // 
            this.lblHeading.Font = new System.Drawing.Font("Verdana", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblHeading.ForeColor = System.Drawing.Color.FromArgb(0, 106, 113);
            this.lblHeading.Location = new System.Drawing.Point(14, 14);
            this.lblHeading.Size = new System.Drawing.Size(164, 25);
            this.lblHeading.Text = "Panel Heading";
            // 
            // ContentBasePanel
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.BackColor = System.Drawing.Color.FromArgb(249, 250, 248);
            this.Font = new System.Drawing.Font("Verdana", 8.25F);
            this.ForeColor = System.Drawing.Color.FromArgb(51, 63, 76);
            this.Name = "ContentBasePanel";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
