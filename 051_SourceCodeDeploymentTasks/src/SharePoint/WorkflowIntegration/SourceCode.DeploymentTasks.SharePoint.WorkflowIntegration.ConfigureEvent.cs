/*
 * Assembles a SharePoint workflow feature from an IntegrationObject. It builds start forms and one
 * task form per TaskForms entry, choosing ConfigureASPX or ConfigureInfoPath by FormsTechnology.
 * These go to Features.AddWorkflowFeature together with an empty modification form list. The
 * ConfigureASPX instance is kept in a field, so the entries it logs while building can be merged
 * into this class's DeploymentEventLog afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SourceCode.Workflow.SharePoint.Common;
using SourceCode.Workflow.Common.WorkflowIntegration;
using SourceCode.SharePoint.WebServices;
using SourceCode.DeploymentTasks.SharePoint.Properties;

namespace SourceCode.DeploymentTasks.SharePoint.WorkflowIntegration
{
    public class ConfigureEvent
    {
        /// <summary>
        /// Both helpers are created with each ConfigureEvent, so their logs cover only this
        /// instance's work.
        /// </summary>
        private ConfigureASPX _configASPX = new ConfigureASPX();
        private ConfigureInfoPath _configIP = new ConfigureInfoPath();

        public ConfigureEvent()
        {
            DeploymentEventLog = new DeploymentEventLog();
        }

        #region Configure
        
        /// <summary>
        /// The forms are built before the Features object is opened, so a Publish build that throws
        /// stops before any feature call. The feature counts as formless when the association
        /// source is Default, and the returned GUID comes from AddWorkflowFeature.
        /// </summary>
        public Guid AddFeature(IntegrationObject integration)
        {
            Guid ReturnGuid = Guid.Empty;
            K2SPStartForms objStartForms = BuildStartForms(integration);
            List<K2SPTaskForm> objTaskForms = BuildTaskForms(integration);
            List<K2SPModificationForm> objModificationForms = BuildModificationForms(integration);
            bool blnFormless = integration.AssociationForm.FormsSource == SourceCode.Workflow.Common.WorkflowIntegration.FormsSources.Default;
            using (Features objFeatures = new Features(integration.SiteURL, false))
            {
                objFeatures.SmartObjectServerConnectionString = integration.K2ManagementServerName;
                ReturnGuid = objFeatures.AddWorkflowFeature(integration.WorkflowFullName, blnFormless, integration.AssociationDescription, objStartForms, objTaskForms, objModificationForms,integration.CredCache);
            }
            // Only the ASPX helper's log is merged; it is copied after the feature call, so it
            // covers both start and task form building.
            DeploymentEventLog.Info.AddRange(_configASPX.DeploymentEventLog.Info);
            DeploymentEventLog.Warnings.AddRange(_configASPX.DeploymentEventLog.Warnings);
            DeploymentEventLog.Errors.AddRange(_configASPX.DeploymentEventLog.Errors);
            return ReturnGuid;
        }

        
        #endregion

        private List<K2SPModificationForm> BuildModificationForms(IntegrationObject integration)
        {
            List<K2SPModificationForm> objModificationForms = new List<K2SPModificationForm>();
            return objModificationForms;
        }

        private List<K2SPTaskForm> BuildTaskForms(IntegrationObject integration)
        {
            List<K2SPTaskForm> objTaskForms = new List<K2SPTaskForm>();
            foreach (WorkflowFormEventItem objFormEventItem in integration.TaskForms)
            {
                // FormsTechnology is tested per item, but it belongs to the integration, so every
                // task form uses the same technology.
                if (integration.FormsTechnology == FormsTechnologies.ASPX)
                {
                    objTaskForms.Add(_configASPX.BuildWorkflowASPXTaskForms(integration, objFormEventItem));
                }
                else
                {
                    objTaskForms.Add(_configIP.BuildWorkflowIPTaskForm(integration, objFormEventItem));
                }
            }
            return objTaskForms;
        }

        private K2SPStartForms BuildStartForms(IntegrationObject integration)
        {
            if (integration.FormsTechnology == FormsTechnologies.ASPX)
            {
                return _configASPX.BuildASPXStartForms(integration);
            }
            else
            {
                return _configIP.BuildIPStartForms(integration);
            }
        }

        /// <summary>
        /// Tests are case-insensitive substring checks in order. "SimpleForward" gives 1,
        /// "AdvancedRouting" gives 2 through "advance", and anything else gives -1. A string
        /// containing both "basic" and "simple" gives 0, because basic is checked first, and a null
        /// argument throws.
        /// </summary>
        public static int GetPageCode(string typeOf)
        {
            if (typeOf.ToLower().Contains("basic"))
                return 0;
            else if (typeOf.ToLower().Contains("simple"))
                return 1;
            else if (typeOf.ToLower().Contains("advance"))
                return 2;
            else
                return -1;
        }

        #region Properties

        public DeploymentEventLog DeploymentEventLog { get;set; }

        #endregion
    }

    
}
