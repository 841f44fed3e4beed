/*
 * Outcome action that adds the approve action code files to a Windows workflow extender and puts a
 * Server field into the extender's build configuration. The constructor sets the extender.
 * PrepareCodeFiles gathers files from disk before running the base step.
 * PrepareConfigurationForBuild runs the base step first and then writes Server.
 */
using System;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design.Outcome.Base;
using SourceCode.Framework;
using SourceCode.Framework.Deployment;

namespace SourceCode.Workflow.Design.SharePoint.WorkflowIntegration.Client.SucceedingRule
{
    public class PublishingApproveAction : OutcomeAction
    {
        #region Private Fields

        private K2Field _server;

        #endregion

        #region Constructor

        public PublishingApproveAction()
        {
            Extender = new WindowsWorkflowExtender();
        }

        #endregion

        #region Public Properties

        public K2Field Server
        {
            get
            {
                // Built on first read from the environment server connection string and reused
                // afterwards; OnLoad and OnSave here do not read or write it.
                if (_server == null)
                {
                    _server = new K2Field(this);
                    _server.Parts.Add(ConfigSettingFactory.CreateField<string>(new K2Field(new K2FieldPart[] { new ArtifactLibraryFieldPart(DesignHelper.GetSmartObjectEnvironmentFieldServerConnectionString()) })));
                }

                return _server;
            }
        }

        #endregion

        #region Override Methods

        protected override void OnLoad(ISerializationInfo content)
        {
            base.OnLoad(content);
        }

        protected override void OnSave(ISerializationInfo content)
        {
            base.OnSave(content);
        }

        protected override void PrepareCodeFiles()
        {
            if (Extender != null)
            {
                // Reads the files under the approve actions folder for this extender.
                foreach (CodeFile file in new CodeFileResolver(Extender, "WorkflowIntegration.SharePointEventItem\\Actions\\Approve").GetCodeFilesFromDisk())
                {
                    // Files whose name the extender already holds are skipped, so repeated calls
                    // add no duplicates.
                    if(!Extender.CodeFiles.Contains(file.FileName))
                        Extender.CodeFiles.Add(file);
                }
            }

            base.PrepareCodeFiles();
        }

        protected override void PrepareConfigurationForBuild()
        {
            base.PrepareConfigurationForBuild();
            // Assigned after the base call, so this value replaces any Server entry the base step
            // may have written.
            Extender.Configuration["Server"] = Server;
        }

        protected override void OnPrepareForDeployment(DeploymentPackage package)
        {
            base.OnPrepareForDeployment(package);
        }

        #endregion
    }
}
