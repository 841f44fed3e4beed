/*
 * Default succeeding rule for the workflow integration client. It uses a code extender, loads the
 * client succeeding rule code files from disk when that extender has a process, and writes a
 * lazily built Server field into the build configuration after the base step. References lists the
 * assemblies the generated code is compiled against: two from the configuration folder plus
 * System.Web.Services.dll.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design.Outcome.Base;
using SourceCode.Framework;
using System.IO;
using SourceCode.Configuration;

namespace SourceCode.Workflow.Design.SharePoint.WorkflowIntegration.Client.SucceedingRule
{
    public class WorkflowIntegrationDefaultSucceedingRule : OutcomeSucceedingRule
    {
        #region Private Fields

        private K2Field _server;

        #endregion

        #region Constructor

        public WorkflowIntegrationDefaultSucceedingRule()
        {
            Extender = new CodeExtender();
        }

        #endregion

        #region Public Properties

        public K2Field Server
        {
            get
            {
                // Built on first read from the environment server connection string and kept for
                // later reads.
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

        protected override void OnSave(ISerializationInfo content)
        {
            base.OnSave(content);
        }

        protected override void OnLoad(ISerializationInfo content)
        {
            base.OnLoad(content);
        }

        protected override void PrepareCodeFiles()
        {
            // Guards on the extender's process rather than the extender, which the constructor
            // sets; with no process, no files are gathered but the base step still runs.
            if (Extender.Process != null)
            {
                foreach (CodeFile file in new CodeFileResolver(Extender, "WorkflowIntegration.ClientSucceedingRule").GetCodeFilesFromDisk())
                {
                    // Files already present by name are not added again.
                    if (!Extender.CodeFiles.Contains(file.FileName))
                        Extender.CodeFiles.Add(file);

                }
            }

            base.PrepareCodeFiles();
        }

        protected override void PrepareConfigurationForBuild()
        {
            base.PrepareConfigurationForBuild();
            // Set after the base call, so it overrides any Server entry the base step wrote.
            Extender.Configuration["Server"] = Server;
        }

        protected override string[] References
        {
            get 
            {
                // The first two paths are combined with the configuration folder; the web services
                // assembly is named alone. A new list and array are built on every read.
                List<string> result = new List<string>()
                {
                    Path.Combine(ConfigurationManager.ConfigurationFolder, "SourceCode.SharePoint.WebServices.Client.dll"),
                    Path.Combine(ConfigurationManager.ConfigurationFolder, "SourceCode.Workflow.Authoring.dll"),
                    "System.Web.Services.dll",
                    
                };

                return result.ToArray(); 
            }
        }

        #endregion

    }
}
