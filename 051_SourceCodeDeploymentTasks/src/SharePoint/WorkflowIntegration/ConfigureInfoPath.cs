/*
 * Builds the InfoPath start-form and task-form descriptors for a SharePoint workflow integration
 * from an IntegrationObject. As part of each build it registers the matching form templates on the
 * target site. Each builder fills its descriptor first and then registers, so a registration
 * failure throws before any descriptor is returned. Registration opens one FormsServices for
 * integration.SiteURL, disposes it afterwards, and rethrows the first failure as an Exception that
 * names the form.
 */
using System;
using SourceCode.Workflow.Common.WorkflowIntegration;
using SourceCode.Workflow.SharePoint.Common;
using SourceCode.SharePoint.WebServices;


namespace SourceCode.DeploymentTasks.SharePoint.WorkflowIntegration
{
    public class ConfigureInfoPath
    {
        /// <summary>
        /// AssociationForm and InstantiationForm must be non-null. Each default page comes from
        /// passing the name of the form's DefaultFormType enum value to ConfigureEvent.GetPageCode.
        /// </summary>
        public K2SPStartForms BuildIPStartForms(IntegrationObject integration)
        {

            K2SPStartForms spStartForms = new K2SPStartForms();
            spStartForms.FormsType = SPFormTypes.InfoPath;
            spStartForms.AssociationFormName = integration.AssociationForm.Name;
            spStartForms.AssociationFormURN = integration.AssociationForm.URN;
            spStartForms.AssociationFormPath = integration.AssociationForm.PagePath;
            spStartForms.AssociationFormDefaultPage = ConfigureEvent.GetPageCode(integration.AssociationForm.DefaultFormType.ToString());
            spStartForms.InstantiationFormName = integration.InstantiationForm.Name;
            spStartForms.InstantiationFormURN = integration.InstantiationForm.URN;
            spStartForms.InstantiationFormPath = integration.InstantiationForm.PagePath;
            spStartForms.InstantiationFormDefaultPage = ConfigureEvent.GetPageCode(integration.InstantiationForm.DefaultFormType.ToString());

            // If a template fails to register here, the caller gets the wrapped exception and no
            // descriptor.
            CheckToRegisterStartForms(integration);

            return spStartForms;
        }

        /// <summary>
        /// TaskForm only feeds the returned descriptor. The registration call afterwards registers
        /// every form in integration.TaskForms, so each call registers the whole list again.
        /// </summary>
        public K2SPTaskForm BuildWorkflowIPTaskForm(IntegrationObject integration, WorkflowFormEventItem TaskForm)
        {

            K2SPTaskForm spTaskForms = new K2SPTaskForm();
            spTaskForms.FormType = SPFormTypes.InfoPath;
            spTaskForms.TaskType = TaskForm.TaskType;

            // A non-default source keeps the form's own name and URN and leaves
            // TaskFormDefaultPage unset. The default source sends an empty name and URN and sets
            // only the page code.
            if (TaskForm.FormsSource != FormsSources.Default)
            {
                spTaskForms.TaskFormName = TaskForm.Name;
                spTaskForms.TaskFormURN = TaskForm.URN;
            }
            else
            {
                spTaskForms.TaskFormName = "";
                spTaskForms.TaskFormURN = "";
                spTaskForms.TaskFormDefaultPage = ConfigureEvent.GetPageCode(TaskForm.DefaultFormType.ToString());
            }

            CheckToRegisterTaskForms(integration);

            return spTaskForms;

        }

        public K2SPModificationForm BuildWorkflowIPModForms()
        {

            return null;
        }

        /// <summary>
        /// Runs only when the association form's source is not Default, and that one check also
        /// gates the instantiation form, whose own FormsSource is not read. Each form is then
        /// registered only if FormsTechnology is InfoPath and its PagePath is not empty.
        /// </summary>
        public void CheckToRegisterStartForms(IntegrationObject integration)
        {

            if(integration.AssociationForm.FormsSource != FormsSources.Default)
            {
                FormsServices forms = new FormsServices(integration.SiteURL);

                using (forms)
                {
                    if (integration.FormsTechnology == FormsTechnologies.InfoPath && integration.AssociationForm.PagePath != string.Empty)
                    {
                        try
                        {
                            forms.RegisterTemplate(integration.AssociationForm.PagePath, integration.AssociationForm.URN, integration.FeatureID, integration.CredCache);
                        }
                        catch (Exception e)
                        {
                            // Replace fills only the "{0}" token, so other braces in the resource
                            // text stay as they are.
                            throw new Exception(Resource.errorRegisteringFormTemplate.Replace("{0}", integration.AssociationForm.Name), e);
                        }
                    }

                    // Not reached if the association template fails, because that failure is
                    // thrown out of the method.
                    if (integration.FormsTechnology == FormsTechnologies.InfoPath && integration.InstantiationForm.PagePath != string.Empty)
                    {
                        try
                        {
                            forms.RegisterTemplate(integration.InstantiationForm.PagePath, integration.InstantiationForm.URN, integration.FeatureID, integration.CredCache);
                        }
                        catch (Exception e)
                        {
                            throw new Exception(Resource.errorRegisteringFormTemplate.Replace("{0}", integration.InstantiationForm.Name), e);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Registers every task form with a non-empty PagePath, with no FormsSource or
        /// FormsTechnology check. TaskForms must be non-null, and the first failure ends the loop
        /// and leaves later forms unregistered.
        /// </summary>
        internal void CheckToRegisterTaskForms(IntegrationObject integration)
        {
            FormsServices forms = new FormsServices(integration.SiteURL);

            using (forms)
            {
                foreach (WorkflowFormEventItem TaskForm in integration.TaskForms)
                {
                    if (TaskForm.PagePath != "")
                    {
                        try
                        {
                            forms.RegisterTemplate(TaskForm.PagePath, TaskForm.URN, integration.FeatureID, integration.CredCache);
                        }
                        catch (Exception e)
                        {
                            throw new Exception(Resource.errorRegisteringFormTemplate.Replace("{0}", TaskForm.Name), e);
                        }
                    }
                }
            }
        }
    }
}
