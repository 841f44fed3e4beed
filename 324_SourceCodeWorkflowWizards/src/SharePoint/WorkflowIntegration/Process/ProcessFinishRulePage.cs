/*
 * A wizard page with one checkbox saying whether the process finish rule should be configured;
 * MustConfigureProcessFinishRule exposes that choice. On each activation, LoadData sets the box
 * and its label depending on whether the definition's process already has a finish rule. Leaving
 * the page and validating it always succeed, and nothing is written back to the definition.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using SourceCode.Workflow.VisualDesigners.WizardHost;
using SourceCode.Workflow.Design.SharePoint.WorkflowIntegration.Process;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Design.Plugins.Wizard;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.WizardFramework;
using SourceCode.Framework;

namespace SourceCode.Workflow.Wizards.SharePoint.WorkflowIntegration.Process
{
    public partial class ProcessFinishRulePage : WizardPage
    {
        public ProcessFinishRulePage(PersistableContainerObject obj)
			: base(obj)
		{
            this.PageHelpIndex = "47002";

            InitializeComponent();
		}

        /// <summary>
        /// IsChecked is nullable and .Value throws when it is null; LoadData always sets it to true
        /// or false first.
        /// </summary>
        public bool MustConfigureProcessFinishRule
        {
            get
            {
                return chkConfigureProcessFinishRule.IsChecked.Value;
            }
        }

        WFIntegrationPropertyWizardDefinition Definition
        {
            get 
            {
                return DataObject as WFIntegrationPropertyWizardDefinition;
            }
        }

        /// <summary>
        /// Text is set up after OnInitialize, from this page's resource strings.
        /// </summary>
        protected override void OnInitialized(EventArgs e)
        {
            OnInitialize();
            InitializeResources();
        }

        protected override bool OnActivate()
        {
            LoadData();
            return true;
        }

        protected override bool OnDeactivate()
        {
            return SaveData();
        }

        protected override bool OnValidate()
        {
            return true;
        }

        internal void LoadData()
        {
            // Example: with no finish rule, the box is checked and labelled to set one; with an
            // existing rule, it stays unchecked and is labelled to regenerate it.
            this.chkConfigureProcessFinishRule.IsChecked = false;
            //if there is no finish rule, then set the checkbox
            if (Definition.Process.FinishRule == null)
            {
                this.chkConfigureProcessFinishRule.IsChecked = true;
                this.chkConfigureProcessFinishRule.Content = Resource.chkFinishRuleSet;
                return;
            }
            this.chkConfigureProcessFinishRule.Content = Resource.chkFinishRuleRegenerate;
        }

        /// <summary>
        /// Returning true lets OnDeactivate allow leaving the page.
        /// </summary>
        internal bool SaveData()
        {
            return true;
        }

        void InitializeResources()
        {
            base.TitleBarContent = Resource.ProceeFinishRuleTitleBarContent;
            base.InfoBarContent = Resource.ProceeFinishRuleInfoBarContent;

            this.lblDescription.Content = Resource.ProceeFinishDescription;
        }
    }
}
