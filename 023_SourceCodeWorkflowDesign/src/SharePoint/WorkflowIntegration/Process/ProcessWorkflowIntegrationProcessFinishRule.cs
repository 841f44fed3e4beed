/*
 * Prepares a process finish rule for SharePoint workflow integration before build. Before a build,
 * it merges code files read from disk under the "WorkflowIntegration.ProcessFinishRule" key into
 * the extender, adding only names not already listed. It then stores a lazily built Server field
 * in the extender configuration. References gives the assemblies the generated code needs.
 */
using SourceCode.Framework;
using SourceCode.Workflow.Authoring;
using System.Collections.Generic;
using System.Linq;

namespace SourceCode.Workflow.Design.SharePoint.WorkflowIntegration.Process
{
    public class ProcessWorkflowIntegrationProcessFinishRule : Authoring.ProcessFinishRule
    {
        /// <summary>
        /// Backing field for Server; it stays null until the property is first read.
        /// </summary>
        private K2Field _server;

        #region Constructor

        public ProcessWorkflowIntegrationProcessFinishRule()
        {
            // The extender is created here so the build overrides below always have one to fill.
            Extender = new CodeExtender();            
        }

        #endregion

        #region Properties

        public K2Field Server
        {
            get
            {
                // The field is built once, so later reads return the same instance and any edits
                // to it persist.
                if (_server == null)
                {
                    _server = new K2Field(this);
                    // The single part is a string config setting wrapping an artifact library part
                    // for the SmartObject environment server connection string.
                    _server.Parts.Add(ConfigSettingFactory.CreateField<string>(new K2Field(new K2FieldPart[] { new ArtifactLibraryFieldPart(DesignHelper.GetSmartObjectEnvironmentFieldServerConnectionString()) })));
                }

                return _server;
            }
        }

        #endregion

        #region PersistableContainerObject Overrides

        protected override void OnLoad(ISerializationInfo content)
        {
            base.OnLoad(content);          
        }

        protected override void OnSave(ISerializationInfo content)
        {
            base.OnSave(content);
        }

        #endregion

        #region ProcessFinishRule Overrides

        /// <summary>
        /// Three assemblies are resolved against the configuration folder; System.Web.Services.dll
        /// is given by bare name.
        /// </summary>
        protected override string[] References
        {
            get
            {
                return new List<string>()
                {
                    System.IO.Path.Combine(SourceCode.Configuration.ConfigurationManager.ConfigurationFolder, "SourceCode.SharePoint.WebServices.Client.dll"),
                    System.IO.Path.Combine(SourceCode.Configuration.ConfigurationManager.ConfigurationFolder, "SourceCode.Workflow.Common.dll"),
                    System.IO.Path.Combine(SourceCode.Configuration.ConfigurationManager.ConfigurationFolder, "SourceCode.Workflow.Authoring.dll"),
                    "System.Web.Services.dll"
                }.ToArray();
            }
        }              

        protected override void PrepareConfigurationForBuild()
        {
            base.PrepareConfigurationForBuild();

            // Code files are merged only when a process is attached.
            if (Extender.Process != null)
            {
                var files = new CodeFileResolver(Extender, "WorkflowIntegration.ProcessFinishRule").GetCodeFilesFromDisk();
                foreach (var file in files)
                {
                    // Checking by file name keeps repeated prepares from adding the same file
                    // twice.
                    if (!Extender.CodeFiles.Contains(file.FileName))
                    {
                        Extender.CodeFiles.Add(file);
                    }
                }
            }

            // Server is stored even when no process is attached.
            Extender.Configuration["Server"] = Server;
        }

        protected override void PrepareCodeFiles()
        {
            base.PrepareCodeFiles();

            // This is the same merge as in PrepareConfigurationForBuild, so whichever runs second
            // finds the files already present.
            if (Extender.Process != null)
            {
                var files = new CodeFileResolver(Extender, "WorkflowIntegration.ProcessFinishRule").GetCodeFilesFromDisk();
                foreach (var file in files)
                {
                    if (!Extender.CodeFiles.Contains(file.FileName))
                    {
                        Extender.CodeFiles.Add(file);
                    }
                }
            }
        }

        #endregion
    }
}
