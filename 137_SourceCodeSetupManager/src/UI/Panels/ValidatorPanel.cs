/*
 * Wizard panel that gathers extra input needed by the selected components' validators.
 * LoadAndValidate refreshes the variable store, then adds an input control to LayoutPanel for
 * every validator whose condition holds but which fails. FinishPanel checks those validators again
 * in list order and commits each one that passes, stopping at the first failure. PanelDone wraps
 * FinishPanel and hides the panel on success.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using SourceCode.Install.VariableStore;
using SourceCode.Install.Package.Components;
using SourceCode.Install.Validation;
using System.Drawing;
using SourceCode.Configuration.Checklist;
using SourceCode.Install.Logging;
using SourceCode.Install.Package;
using SourceCode.Install.Package.Actions;

namespace SourceCode.SetupManager.UI.Panels
{
    public class ValidatorPanel : ContentBasePanel
    {
        /// <summary>
        /// Read by ActivatePanel to skip reloading.
        /// </summary>
        public bool Loaded;

        public bool PopupMode = false;
        private System.ComponentModel.IContainer components;
        private FlowLayoutPanel LayoutPanel;
        /// <summary>
        /// Starts true so that the first activation always offers auto-continue.
        /// </summary>
        private bool _skip = true;
        public List<IValidator> validators = new List<IValidator>();

        public ValidatorPanel()
        {
            this.InitializeComponent();
            this.LocalizePanel();
        }

        public override void ActivatePanel()
        {
            base.ActivatePanel();
            bool loaded = false;
            if (!this.Loaded) loaded = LoadAndValidate();
            // After the first activation, auto-continue is offered only when every validator
            // passed.
            if (_skip || loaded)   
            {
                ContinueIfAuto("Component Validation", loaded);
                _skip = false;
            }
        }

      
        /// <summary>
        /// Returns true when no validator failed; an empty panel means nothing needs input.
        /// </summary>
        public bool LoadAndValidate()
        {
            bool result = true;
            // Global configuration is applied first and machine variables second.
            Store.Update(new VariableCollection(Global.ConfigVariables));
            Store.Update(new VariableCollection(Config.GetVariablesFromMachineVariable()));

            LayoutPanel.Controls.Clear();
            validators.Clear();
            
            foreach (Component comp in ComponentManager.InstallPackageComponents.Keys)
            {
                Log.Write($"Checking: {comp.Name}");
                // Components with no install/remove action contribute no validators.
                if(comp.ComponentAction == ComponentAction.None)
                {
                    Log.Write("Skip.");
                    continue;
                }

                foreach(IValidator v in comp.Validators)
                {
                    Log.Write($"Validator: {v.InputType} - {v.OutputVariable}");
                    // Tokens are resolved before the condition is tested and validation runs.
                    v.Tokenize();
                    if(PackageHelper.ConditionValid(v.Condition) && !v.Validate())
                    {
                        Log.Write("Add Validator");
                        validators.Add(v);
                        LayoutPanel.Controls.Add(ValidatorUILookup.GetUserControlFor(v));
                        result = false;
                    }
                    Log.Write("Validator skipped.");
                }
            }
            return result;
        }

        /// <summary>
        /// Validators before a failing one have already committed; their changes remain when false
        /// is returned.
        /// </summary>
        public override bool FinishPanel()
        {
            foreach (IValidator v in validators)
            {
                if (v.Validate())
                {
                    v.Commit();
                }
                else
                {
                    MsgBox.Show(this.ParentForm, v.Message, MsgBoxType.Failure);
                    return false;
                }
            }
            return true;
        }

        public override void LocalizePanel()
        {
        }

        /// <summary>
        /// On success the panel is sent behind its siblings and hidden; on failure it stays
        /// visible.
        /// </summary>
        public bool PanelDone()
        {
            if (FinishPanel())
            {
                this.SendToBack();
                this.Visible = false;
            }
            else
            {
                return false;
            }
            return true;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.LayoutPanel = new FlowLayoutPanel();
            this.SuspendLayout();
            // 
            // lblHeading
            // 
            this.lblHeading.Font = new Font("Verdana", 12F);
            this.lblHeading.Location = new Point(18, 23);
            this.lblHeading.Size = new Size(219, 18);
            this.lblHeading.Text = "Additional Input Required";
            // 
            // lblInfo
            // 
            this.lblInfo.Font = new Font("Verdana", 8.25F);
            this.lblInfo.ForeColor = Color.FromArgb(51, 63, 76);
            this.lblInfo.Location = new Point(22, 319);
            this.lblInfo.MaximumSize = new Size(520, 51);
            this.lblInfo.MinimumSize = new Size(500, 51);
            this.lblInfo.Size = new Size(510, 51);
            // 
            // LayoutPanel
            // 
            this.LayoutPanel.AutoScroll = true;
            this.LayoutPanel.Location = new Point(15, 64);
            this.LayoutPanel.Name = "LayoutPanel";
            this.LayoutPanel.Size = new Size(520, 250);
            this.LayoutPanel.TabIndex = 12;
            // 
            // ValidatorPanel
            // 
            this.AutoScaleMode = AutoScaleMode.None;
            this.BackColor = Color.FromArgb(249, 250, 248);
            this.Controls.Add(this.LayoutPanel);
            this.Name = "ValidatorPanel";
            this.Controls.SetChildIndex(this.lblInfo, 0);
            this.Controls.SetChildIndex(this.lblHeading, 0);
            this.Controls.SetChildIndex(this.LayoutPanel, 0);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
