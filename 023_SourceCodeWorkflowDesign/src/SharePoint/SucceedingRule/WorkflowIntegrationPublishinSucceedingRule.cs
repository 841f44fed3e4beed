/*
 * Defines a succeeding rule that acts at build time. It adds code files found on disk under the
 * "WorkflowIntegration.PublishingSucceedingRule" key to its code extender. It puts a server
 * connection-string field into the build configuration under "Server" and lists the assemblies the
 * generated code compiles against. This class's save and load overrides do not write or read the
 * Server field, which is built lazily.
 */
using System;
using System.Collections.Generic;
using System.IO;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design.Outcome.Base;

namespace SourceCode.Workflow.Design.SharePoint.SucceedingRule
{
    public class WorkflowIntegrationPublishinSucceedingRule : OutcomeSucceedingRule
    {
        private K2Field _server;

        public WorkflowIntegrationPublishinSucceedingRule()
        {
            Extender = new CodeExtender();
        }

        /// <summary>
        /// Gets the incoming parameter for the rule, which in this case is the server connection string to use
        /// </summary>
        public K2Field Server
        {
            get
            {
                // Created on the first read and cached, so later reads return the same field
                // instead of adding another part.
                if (_server == null)
                {
                    _server = new K2Field(this);

                    // The only part reads the SmartObject environment's server connection string
                    // from the artifact library.
                    _server.Parts.Add(ConfigSettingFactory.CreateField<string>(new K2Field(new K2FieldPart[] { new ArtifactLibraryFieldPart(DesignHelper.GetSmartObjectEnvironmentFieldServerConnectionString()) })));
                }

                return _server;
            }
        }

        protected override void OnSave(SourceCode.Framework.ISerializationInfo content)
        {
            base.OnSave(content);
        }

        protected override void OnLoad(SourceCode.Framework.ISerializationInfo content)
        {
            base.OnLoad(content);
        }

        protected override void PrepareCodeFiles()
        {
            // With no process attached, no files are resolved, but the base preparation still
            // runs.
            if(Extender.Process != null)
            {
                var resolver = new CodeFileResolver(Extender, "WorkflowIntegration.PublishingSucceedingRule");
            
                foreach (CodeFile file in resolver.GetCodeFilesFromDisk())
                {
                    // Files whose names are already registered are skipped, so repeated
                    // preparation adds no duplicates.
                    if (!Extender.CodeFiles.Contains(file.FileName))
                        Extender.CodeFiles.Add(file);
                }
            }

            //Call base implementation after we've loaded everything we need
            base.PrepareCodeFiles();
            
        }

        protected override void PrepareConfigurationForBuild()
        {
            base.PrepareConfigurationForBuild();
            // Set after the base call, so this value replaces any "Server" entry the base may have
            // written.
            Extender.Configuration["Server"] = Server;
        }

        protected override string[] References
        {
            get
            {
                // The two SourceCode assemblies are resolved against the configuration folder,
                // while System.Web.Services.dll is given by its bare name.
                var references = new List<string>
            {
                Path.Combine(SourceCode.Configuration.ConfigurationManager.ConfigurationFolder,
                             "SourceCode.SharePoint.WebServices.Client.dll"),
                Path.Combine(SourceCode.Configuration.ConfigurationManager.ConfigurationFolder,
                             "SourceCode.Workflow.Authoring.dll"), "System.Web.Services.dll"
            };
                return references.ToArray();
            }
        }
    }

}
