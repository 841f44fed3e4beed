/*
 * Deploys one workflow integration to a SharePoint site in a fixed order. Execute first picks a
 * form-technology code. When the association form is generated or comes from a file, it adds a
 * feature through ConfigureEvent and merges that step's log into its own. It then associates the
 * workflow with a list, library or content type. Last, it adds an entry carrying the new
 * association ID to the list named by hiddenListTitle. Failing steps are rethrown as an Exception
 * with a resource message, except SOAP faults that AssociateWorkflow maps to specific errors. The
 * formTechnology field carries the code from Execute into AssociateWorkflow.
 */
using System;
using System.Xml;
using System.Web;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Collections.Generic;

using SourceCode.Workflow.Common.WorkflowIntegration;
using SourceCode.Workflow.SharePoint.Common;
using SourceCode.DeploymentTasks.Deployment.SharePoint.WorkflowIntegration;

namespace SourceCode.DeploymentTasks.SharePoint.WorkflowIntegration
{
    class WorkflowIntegrationService
    {
        const string hiddenListTitle = "Workflow Integration"; 

        // SharePoint K2 Feature Exceptions
        const string _errorCodeFeatureNotFoundOnTargetSite = "77AAF8B1-B817-4904-B203-3D6119C05A28";
        /// <summary>
        /// Both codes are compared with the ErrorNumber in a SOAP fault's detail, and Execute also
        /// parses the first one as the starting FeatureID.
        /// </summary>
        const string _errorCodeListNotFoundOnTargetSite = "B8F36422-367D-49f3-AE11-F7D76B51D251";

        /// <summary>
        /// Empty unless FormsTechnology is ASPX or InfoPath. As an instance field, it keeps the
        /// previous Execute's value when a later call matches neither. For example, ASPX gives
        /// "FILE" with a File source, "GENERATE" with Generate and "ASPX" with Default, while
        /// InfoPath gives "IP".
        /// </summary>
        string formTechnology = string.Empty;
        private DeploymentEventLog _deploymentEventLog;
        public WorkflowIntegrationService()
        {
            _deploymentEventLog = new DeploymentEventLog();
        }
        /// <summary>
        /// Returns true on success and throws on any failure, so it never returns false.
        /// </summary>
        public bool Execute(IntegrationObject integration, bool testMode, bool createDependancies)
        {
            Tests test = new Tests(integration, testMode);


            if (integration.FormsTechnology == FormsTechnologies.ASPX)
            {
                integration.FeatureID = new Guid(_errorCodeFeatureNotFoundOnTargetSite);
                formTechnology = "ASPX";

                // Set the forms technology correctly.
                if (integration.AssociationForm.FormsSource == FormsSources.File)
                {
                    formTechnology = "FILE";
                }
                // Set the forms technology correctly.
                if (integration.AssociationForm.FormsSource == FormsSources.Generate)
                {
                    formTechnology = "GENERATE";
                }
            }
            if (integration.FormsTechnology == FormsTechnologies.InfoPath)
            {
                integration.FeatureID = new Guid(_errorCodeFeatureNotFoundOnTargetSite);
                formTechnology = "IP";
            }

            // Depends only on the association form's source, not on the technology. When this
            // runs, the returned feature ID replaces the one set above.
            if (integration.AssociationForm.FormsSource == FormsSources.Generate || integration.AssociationForm.FormsSource == FormsSources.File)
            {
                // Register the form assets 
                try
                {
                    ConfigureEvent configureFeature = new ConfigureEvent();
                    integration.FeatureID = configureFeature.AddFeature(integration);

                    // Entries are merged only after AddFeature returns; if it throws, the entries
                    // it logged are not copied.
                    _deploymentEventLog.Info.AddRange(configureFeature.DeploymentEventLog.Info);
                    _deploymentEventLog.Warnings.AddRange(configureFeature.DeploymentEventLog.Warnings);
                    _deploymentEventLog.Errors.AddRange(configureFeature.DeploymentEventLog.Errors);
                }
                catch (Exception ex)
                {
                    throw new Exception(Resource.errorAddingFeatureToFarm, ex);
                }
            }

            // Must come before the list entry, because it sets integration.AssociationID, which
            // the entry records.
            AssociateWorkflow(integration);

            // Create a K2 Workflow Entry in the hidden list 
            try
            {
                using (SourceCode.Workflow.SharePoint.Common.WorkflowIntegration workflowIntegration = new SourceCode.Workflow.SharePoint.Common.WorkflowIntegration(integration.SiteURL))
                {
                    workflowIntegration.SmartObjectServerConnectionString = integration.K2ManagementServerName;
                    // The association ID is written in "D" format, 32 hex digits in hyphenated
                    // groups, after a leading comma.
                    workflowIntegration.AddK2WorkflowListItem(integration.SiteURL, integration.WorkflowFullName, integration.K2ServerName,
                        integration.K2ManagementServerName, hiddenListTitle, integration.WebServicesSiteURL,
                        integration.Folio,string.Empty, "," + integration.AssociationID.ToString("D"), integration.MetaData,
                        formTechnology, integration.SetUserPermissionsOnStart, integration.CredCache);
                }
            }
            catch (Exception ex)
            {
                throw new Exception(Resource.errorCreateWorkflowListItem, ex);
            }

            return true;
        }

        /// <summary>
        /// Stores the Guid returned by the association call in integration.AssociationID, which
        /// Execute then records.
        /// </summary>
        private void AssociateWorkflow(IntegrationObject integration)
        {
            try
            {
                WorkflowAssociations workflowAssociations = new WorkflowAssociations(integration.SiteURL);
                workflowAssociations.SmartObjectServerConnectionString = integration.K2ManagementServerName;

                // The connection string is set before the using block on the same instance. The
                // block disposes that instance even when association throws, before the catch
                // runs.
                using (workflowAssociations)
                {
                    if (integration.TargetType == TargetTypes.List || integration.TargetType == TargetTypes.Library)
                    {
                        integration.AssociationID = workflowAssociations.AssociateWorkflowWithList(integration.FeatureID,
                            integration.AssociatedList.Name, integration.TaskList.Title, integration.HistoryList.Title,
                            integration.AssociationName, integration.WorkflowFullName, formTechnology, integration.StartOptions, integration.CredCache);
                    }
                    else
                    {
                        integration.AssociationID = workflowAssociations.AssociateWorkflowWithContentType(integration.FeatureID,
                            integration.AssociatedContentType.Name, integration.TaskList.Title, integration.HistoryList.Title,
                            integration.AssociationName, integration.WorkflowFullName, formTechnology, integration.UpdateSiteAndListContentTypes,
                            integration.StartOptions, integration.CredCache);
                    }
                }
            }
            catch (Exception ex)
            {
                // Only a SOAP fault whose detail holds a non-empty Error/ErrorNumber equal to one
                // of the two codes becomes a specific exception. That exception stores the code
                // under Data["ErrorCode"] for callers to test and has no inner exception. Other
                // faults fall through to the generic wrap.
                if (ex is SoapException)
                {
                    XmlNode detail = ((SoapException)ex).Detail;
                    if (detail.SelectSingleNode("Error/ErrorNumber") != null)
                    {
                        string errorNumber = detail.SelectSingleNode("Error/ErrorNumber").InnerText;
                        if (!String.IsNullOrEmpty(errorNumber))
                        {
                            if (errorNumber.Equals(_errorCodeFeatureNotFoundOnTargetSite))
                            {
                                Exception e = new Exception(Resource.errorK2WorkflowFeatureMissing);
                                e.Data.Add("ErrorCode", _errorCodeFeatureNotFoundOnTargetSite);

                                throw e;
                            }

                            if (errorNumber.Equals(_errorCodeListNotFoundOnTargetSite))
                            {
                                Exception e = new Exception(String.Format(Resource.errorListNotExist, integration.AssociatedList.Name));
                                e.Data.Add("ErrorCode", _errorCodeListNotFoundOnTargetSite);
                                
                                throw e;
                            }
                        }
                    }
                }
                // Only TargetType.List selects the list message; Library and content-type targets
                // both get the content-type message.
                if (integration.TargetType == TargetTypes.List)
                {
                    throw new Exception(Resource.errorAssociateWithList, ex);
                }

                throw new Exception(Resource.errorAssociateWithContentType, ex);
            }
        }

        /// <summary>
        /// Replacing the log before Execute sends the merged feature entries to the new instance.
        /// </summary>
        public DeploymentEventLog DeploymentEventLog
        {
            set
            {
                _deploymentEventLog = value;
            }
            get
            {
                return _deploymentEventLog;
            }
        }
    }
}
