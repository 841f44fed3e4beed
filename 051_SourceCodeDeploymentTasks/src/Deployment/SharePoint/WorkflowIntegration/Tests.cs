/*
 * Runs two checks against the workflow integration object given at construction. AddFeatureTest
 * builds the start form and then every task form. It picks the ASPX or InfoPath builders from the
 * integration's forms technology, and returns false as soon as a builder returns null.
 * AssociateWorkflowTest opens the site at the integration's URL and runs its validity check with
 * the given credentials. It then returns true whatever that check reports.
 */
using HWF = SourceCode.Workflow.SharePoint.Common;
using SWFI = SourceCode.Workflow.Common.WorkflowIntegration;

namespace SourceCode.DeploymentTasks.Deployment.SharePoint.WorkflowIntegration
{
    public class Tests
    {
        private SourceCode.DeploymentTasks.SharePoint.WorkflowIntegration.IntegrationObject _integration;
        private bool _testMode;

        public Tests(SourceCode.DeploymentTasks.SharePoint.WorkflowIntegration.IntegrationObject integration, bool testMode)
        {
            _integration = integration;
            _testMode = testMode;
        }

        public bool AddFeatureTest()
        {
            SourceCode.DeploymentTasks.SharePoint.WorkflowIntegration.ConfigureASPX configASPX = new SourceCode.DeploymentTasks.SharePoint.WorkflowIntegration.ConfigureASPX();
            SourceCode.DeploymentTasks.SharePoint.WorkflowIntegration.ConfigureInfoPath configInfoPath = new SourceCode.DeploymentTasks.SharePoint.WorkflowIntegration.ConfigureInfoPath();
            // Any technology other than ASPX takes the InfoPath path, for the start form and for
            // each task form.
            if (_integration.FormsTechnology == SWFI.FormsTechnologies.ASPX)
            {
                // Only a null result counts as failure; the form object that was built is not
                // kept.
                var start = configASPX.BuildASPXStartForms(_integration);
                if (start == null)
                    return false;
            }
            else
            {
                var start = configInfoPath.BuildIPStartForms(_integration);
                if (start == null)
                    return false;
            }

            // Task forms are built only after the start form succeeded. A null for any task form
            // stops the loop, so later task forms are not built.
            foreach (SWFI.WorkflowFormEventItem taskForm in _integration.TaskForms)
            {
                if (_integration.FormsTechnology == SWFI.FormsTechnologies.ASPX)
                {
                    var ptask = configASPX.BuildWorkflowASPXTaskForms(_integration, taskForm);
                    if (ptask == null)
                        return false;
                }
                else
                {
                    var ptask =  configInfoPath.BuildWorkflowIPTaskForm(_integration, taskForm);
                    if (ptask == null)
                        return false;
                }
            }

            // This is also reached when TaskForms is empty, as long as the start form was built.
            return true;
        }

        public bool AssociateWorkflowTest(System.Net.CredentialCache credCache)
        {
            // The Sites object is disposed when the using statement ends, right after the single
            // IsValid call, whose result is not read.
            using (var site = new HWF.Sites(_integration.SiteURL))
                site.IsValid(credCache, false);
            return true;
        }
    }
}
