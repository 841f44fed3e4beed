/*
 * Holds the settings for generating one workflow process as plain public fields: names, template,
 * form and SmartObject GUIDs with their method and property names, category, approval settings and
 * owner. The WorkflowGeneration part declared here adds no members.
 */
using System;
using System.Collections.Generic;
using SourceCode.Hosting.Client.BaseAPI;
using SourceCode.SmartObjects.Client;
using SourceCode.SmartObjects.Services.AppWizard.ProcessDefinitions;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process;
using System.Linq.Expressions;

namespace SourceCode.SmartObjects.Services.AppWizard.Workflow
{
    public partial class WorkflowGeneration
    {
    }

    public class ProcessConfig
    {
        /// <summary>
        /// Fields left unset keep their defaults: null for the strings and the dictionary,
        /// Guid.Empty for the GUIDs, and 0 for CategoryID.
        /// </summary>
        public ApplicationType AppType;
        public string ProcessDisplayName;
        public string ProcessSystemName;
        public string ApplicationName;
        public string ApplicationSystemName;
        public ProcessTemplate TemplateToUse;
        public Guid OverviewFormID;
        public Guid ReviewFormGUID;
        public Guid MainSmartObjectGUID;
        public string MainSmartObjectLoadMethod;
        public string MainSmartObjectSaveMethod;
        public string MainSmartObjectTitleField;
        public string MainSmartObjectIDPropertySystemName;
        public Guid SettingSmartObjectGUID;
        public string SettingSmartObjectLoadMethod;
        public int CategoryID;
        public Dictionary<string, string> ApprovalConfig;
        public string OwnerFQN;
    }
}
