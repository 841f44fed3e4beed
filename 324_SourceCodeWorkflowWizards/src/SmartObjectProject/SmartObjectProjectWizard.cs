using System;
using SourceCode.Framework;
using SourceCode.Configuration;
using System.IO;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Common;
using SourceCode.Workflow.Authoring;
using SourceCode.SmartObjects.Authoring;

namespace SourceCode.Workflow.Wizards.SmartObjectProject
{
    /// <summary>
    /// Smart Object Project Wizard 
    /// </summary>
    [DisplayName("SourceCode.Workflow.Wizards.Properties.Resources", "SmartObjectProjectWizardDisplayName", typeof(SmartObjectProjectWizard))]
    [Description("SourceCode.Workflow.Wizards.Properties.Resources", "SmartObjectProjectWizardDescription", typeof(SmartObjectProjectWizard))]
    [ConfigurationName("SmartObject Project Wizard", LicensedComponentType.DirectoryDesigner)]
    public class SmartObjectProjectWizard : Workflow.WizardFramework.Wizard
    {
        #region Fields
        /// <summary>
        /// Set from the wizard parent on each initialization; used as the target folder and file
        /// list for the new file.
        /// </summary>
        private IProject _defaultProject = null;
        #endregion

        #region Private Methods

        /// <summary>
        /// Wizards the initialize for new execution.
        /// </summary>
        /// <param name="e">The <see cref="SourceCode.Framework.WizardInitializeArgs"/> instance containing the event data.</param>
        void InitializeWizard(WizardInitializeArgs e)
        {
            // Only new and re-executions create a file; the delayed entry points reach here but
            // add nothing unless Status is one of these.
            switch (this.Status)
            {
                case WizardStatus.New:
                case WizardStatus.Executed: 
                    // The file name starts at SmartObject1 and is numbered upwards until it does
                    // not clash with a file already in the project folder.
                    var smartobjectName = "SmartObject1.sodx";
                    // A parent that is not an IProject makes this null and the next line throws.
                    _defaultProject = e.Parent as IProject;
                    for (int i = 2; File.Exists(Path.Combine(_defaultProject.FolderPath, smartobjectName)); i++)
                    {
                        smartobjectName = "SmartObject" + i + ".sodx";
                    }
                    var projFile = _defaultProject.CreateNewFile();
                    projFile.FileName = smartobjectName;
                    projFile.Content = new SmartObjectDefinition();
                    // The empty definition is written to disk before the file joins the project,
                    // so the document service can open it.
                    using(StreamWriter sw = new StreamWriter(Path.Combine(_defaultProject.FolderPath, projFile.FileName)))
                    {
                        projFile.Save(sw);
                        // Content is dropped after saving so the project entry holds only the file
                        // reference, not the in-memory definition.
                        projFile.Content = null;
                    }
                    _defaultProject.Files.Add(projFile);
                    IDocumentService iSvc = _defaultProject.GetService(typeof(IDocumentService)) as IDocumentService;
                    // Without a document service the file is still created and added, just not
                    // opened.
                    if (iSvc != null)
                    {
                        iSvc.ShowWindow(projFile.FullFileName);
                    }
                    break;
             }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Wizards the initialize for new execution.
        /// </summary>
        /// <param name="e">The <see cref="SourceCode.Framework.WizardInitializeArgs"/> instance containing the event data.</param>
        public override void InitializeForNewExecution(WizardInitializeArgs e)
        {
            base.InitializeForNewExecution(e);
            InitializeWizard(e);
        }

        /// <summary>
        /// Wizards the initialize for new delayed execution.
        /// </summary>
        /// <param name="e">The <see cref="SourceCode.Framework.WizardInitializeArgs"/> instance containing the event data.</param>
        public override void InitializeForNewDelayedExecution(WizardInitializeArgs e)
        {
            base.InitializeForNewDelayedExecution(e);
            InitializeWizard(e);
        }

        /// <summary>
        /// Wizards the initialize for delayed execution.
        /// </summary>
        /// <param name="e">The <see cref="SourceCode.Framework.WizardInitializeArgs"/> instance containing the event data.</param>
        public override void InitializeForDelayedExecution(WizardInitializeArgs e)
        {
            base.InitializeForDelayedExecution(e);
            InitializeWizard(e);
        }

        /// <summary>
        /// Wizards the initialize for re-execution.
        /// </summary>
        /// <param name="e">The <see cref="SourceCode.Framework.WizardInitializeArgs"/> instance containing the event data.</param>
        public override void InitializeForReExecution(WizardInitializeArgs e)
        {
            base.InitializeForReExecution(e);
            InitializeWizard(e);
        }

        /// <summary>
        /// Completes this Wizard.
        /// </summary>
        /// <returns>True if complete, otherwise false.</returns>
        public override bool Complete()
        {
            return base.Complete();
        }

        /// <summary>
        /// Call when [finish].
        /// </summary>
        /// <returns></returns>
        protected override bool OnFinish(IWizardHostService host)
        {
            bool result = base.OnFinish(host);
            return result;
        }

        /// <summary>
        /// Called when [cancel].
        /// </summary>
        /// <returns></returns>
        protected override bool OnCancel(IWizardHostService host)
        {
            return base.OnCancel(host);
        }

        /// <summary>
        /// Called when [can configure instance].
        /// </summary>
        /// <param name="parent">The parent.</param>
        /// <returns></returns>
        protected override bool OnCanConfigureInstance(object parent)
        {            
            // Returning false keeps this wizard out of the list for configuring existing
            // instances.
            return false;
        }

        /// <summary>
        /// Called when [save].
        /// </summary>
        /// <param name="content">The content.</param>
        protected override void OnSave(ISerializationInfo content)
        {
            base.OnSave(content);
        }

        /// <summary>
        /// Called when [load].
        /// </summary>
        /// <param name="content">The content.</param>
        protected override void OnLoad(ISerializationInfo content)
        {
            base.OnLoad(content);
        }
        #endregion
    }
}
