/*
 * Generates a "Submit for Approval" app. CreateSmartObjects builds the smart objects through the
 * DataApproval SmartObjectCreator. CreateFormsAndViews then deploys every view and form in a fixed
 * order, driven by the primary, secondary, lookup and workflow components and by the
 * IsDraftEnabled and IsCommentEnabled flags. Several items are deployed with DeployNew early and
 * get a second Update and Deploy later, once the items after them exist. Each Create* helper loops
 * over one collection of intermediate smart objects, views or workflow steps and deploys one
 * generated item per entry, so an empty collection deploys nothing.
 */
using SourceCode.Forms.Authoring;
using SourceCode.SmartObjects.Authoring;
using SourceCode.SmartObjects.Services.AppWizard.Generation.Base;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow;
using SourceCode.SmartObjects.Services.AppWizard.Generation.DataApproval.ListView;
using SourceCode.SmartObjects.Services.AppWizard.Generation.DataApproval.AppForm;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Linq;
using SourceCode.SmartObjects.Services.AppWizard.Generation.DataApproval.ItemView;
using System;
using SourceCode.SmartObjects.Services.AppWizard.Generation.Base.ItemView;
using SourceCode.SmartObjects.Services.AppWizard.Generation.Base.AppForm;
using SourceCode.SmartObjects.Services.AppWizard.Generation.Base.ListView;


namespace SourceCode.SmartObjects.Services.AppWizard.Generation.DataApproval
{
    /// <summary>
    /// Specialises IntermediateApp: generation happens in the two overrides, which call the
    /// per-component helpers further down.
    /// </summary>
    class DataApprovalApp : IntermediateApp
    {
        public DataApprovalApp()
            : base()
        {
            AppTypeDisplayName = "Submit for Approval";
            base.ApplicationTypeId = Constants.MasterDetailAppTypeID;
        }

        override public void ParseAppSpecificDetails(XmlAppObject xmlAppObject)
        {
            // Nothing specific to DataApproval
        }

        /// <summary>
        /// Order matters here: schema-based intermediate smart objects come first, then the header
        /// lookup, base creation, standard objects and app-specific objects, and lookup defaults
        /// are populated after all of them.
        /// </summary>
        public override void CreateSmartObjects(AppCreator appCreator)
        {
            SmartObjectCreator soCreator = new SmartObjectCreator(appCreator);
            soCreator.CreateSchemaIntermediateSmartObjects(this, xmlApp);

            // The AppPrimary header object is looked up after the schema step has run and before
            // the base and standard creators run.
            HeaderSmartObject = GetSmartObjectByType(AppComponentType.AppPrimary);

            base.CreateSmartObjects(appCreator);
            soCreator.CreateStandardSmartObjects(this);
            soCreator.CreateAppSpecificSmartObjects(this);

            // Dispose is called after the last creator call and before
            // PopulateLookupDefaultValues.
            soCreator.Dispose();

            //must stay as the last Create
            PopulateLookupDefaultValues();
        }

        /// <summary>
        /// This to be overridden to create Forms and Views for App
        /// </summary>
        /// <param name="appCreator"></param>
        public override void CreateFormsAndViews(AppCreator appCreator)
        {
            //Must do first, apps lookup ids
            ListView.Landing landing = new ListView.Landing(appCreator); //form and view must be deployed last
            // The behaviour, status bar and navigation bar item views are deployed before any data
            // view; the navigation bar is updated and deployed again at the very end.
            Base.ItemView.FormBehaviour formBehaviour = new Base.ItemView.FormBehaviour(appCreator);
            formBehaviour.DeployNew();
            Base.ItemView.StatusBar statusBar = new Base.ItemView.StatusBar(appCreator);
            statusBar.DeployNew();
            ItemView.NavigationBar navigationBar = new ItemView.NavigationBar(appCreator);
            navigationBar.DeployNew();

            Base.ListView.Administrator Administration = new Base.ListView.Administrator(appCreator);
            Administration.DeployNew();
            Base.ListView.AppSetting AppSetting = new Base.ListView.AppSetting(appCreator);
            AppSetting.DeployNew();

            //Editable List Views
            CreateLookupEditableListViews(appCreator);
            // Only design-time workflow steps get editable lists here; runtime steps get item
            // views in the next call.
            CreateWorkflowStepEditableListViews(appCreator);

            //Views and Forms for Approver Role
            CreateRuntimeWorkflowStepItemViews(appCreator);

            //Views and Forms for App AppComponent
            IntermediateAppComponent appSmartObjectComponent = GetAppComponent(AppComponentType.AppPrimary);
            // The primary component gets item views, read-only item views and read-only forms, but
            // no update forms or list views, unlike the secondary component below.
            CreateItemViews(appCreator, appSmartObjectComponent);            
            // CreateReadOnlyForms reads the component's IntermediateViews when it runs, so it only
            // finds views recorded by the calls before it.
            CreateReadOnlyItemViews(appCreator, appSmartObjectComponent);
            CreateReadOnlyForms(appCreator, appSmartObjectComponent);

            //Views and Forms for AppSecondary AppComponent
            IntermediateAppComponent secondaryAppSmartObjectComponent = GetAppComponent(AppComponentType.AppSecondary);

            CreateItemViews(appCreator, secondaryAppSmartObjectComponent);            
            // Delete item views, one per secondary smart object, and the Delete form are only
            // deployed when drafts are enabled.
            if (IsDraftEnabled)
            {
                CreateDeleteItemViews(appCreator);
                AppForm.Delete deleteForm = new AppForm.Delete(appCreator);
                deleteForm.DeployNew();
            }

            // Only the secondary component gets update forms in this method.
            CreateUpdateForms(appCreator, secondaryAppSmartObjectComponent);
            CreateReadOnlyItemViews(appCreator, secondaryAppSmartObjectComponent);
            CreateReadOnlyForms(appCreator, secondaryAppSmartObjectComponent);
            CreateListViews(appCreator, secondaryAppSmartObjectComponent);
            CreateReadOnlyListViews(appCreator, secondaryAppSmartObjectComponent);

            // With comments disabled, none of these five comment views and forms are deployed, and
            // the review forms and ReviewQuery below skip their second Update and Deploy.
            if (IsCommentEnabled)
            {
                Base.ItemView.ReadOnlyComment readOnlyComment = new Base.ItemView.ReadOnlyComment(appCreator);
                readOnlyComment.DeployNew();

                Base.AppForm.ReadOnlyComment readOnlyCommentForm = new Base.AppForm.ReadOnlyComment(appCreator);
                readOnlyCommentForm.DeployNew();

                Base.ListView.Comment comment = new Base.ListView.Comment(appCreator);
                comment.DeployNew();

                Base.ItemView.Comment comment2 = new Base.ItemView.Comment(appCreator);
                comment2.DeployNew();

                Base.ItemView.CommentSpecific commentSpecific = new Base.ItemView.CommentSpecific(appCreator);
                commentSpecific.DeployNew();
            }

            AppForm.AppOverview processOverview = new AppForm.AppOverview(appCreator);
            processOverview.DeployNew();

            // The landing list was constructed at the start of the method but is only deployed
            // here, after the overview form.
            landing.DeployNew();

            AppForm.Submit submit = new AppForm.Submit(appCreator);
            submit.DeployNew();

            if (IsDraftEnabled)
            {
                //Draft View is deployed to after Submittime because of the Reference column hyperlink
                ListView.LandingDraft draftView = new ListView.LandingDraft(appCreator);
                draftView.DeployNew();
            }

            AppForm.Landing submissionForm = new AppForm.Landing(appCreator);
            // The landing form uses DeployWithUpdate; the Submit form deployed just above is then
            // updated and deployed a second time, after the landing form and draft list exist.
            submissionForm.DeployWithUpdate();
            submit.Update();
            submit.Deploy();

            //Review Forms
            CreateReviewForms(appCreator);

            //ReviewQuery
            if(this.Workflow.WorkflowType == WorkflowType.OneStepRework
                || (this.Workflow.WorkflowType == WorkflowType.TwoStepRework && this.Workflow.Steps.Count>0))
            {
                // Reached for OneStepRework whatever the step count, and for TwoStepRework only
                // with at least one step; for example, TwoStepRework with zero steps deploys no
                // ReviewQuery form.
                AppForm.ReviewQuery reviewQuery = new AppForm.ReviewQuery(appCreator);
                reviewQuery.DeployNew();
                if (IsCommentEnabled)
                {
                    reviewQuery.Update();
                    reviewQuery.Deploy();
                }
            }

            Base.AppForm.ProcessOverview processOverview2 = new Base.AppForm.ProcessOverview(appCreator);
            processOverview2.DeployNew();

            // For Reporting Dashboard
            Base.ItemView.ReportDashboard reportItemView = new Base.ItemView.ReportDashboard(appCreator, new List<string[]> { });
            // The report dashboard item view is given an empty list of string arrays.
            reportItemView.DeployNew();

            Base.AppForm.ReportDashboard reportDashboard = new Base.AppForm.ReportDashboard(appCreator);
            reportDashboard.DeployNew();

            AppForm.Administration administration = new AppForm.Administration(appCreator);
            administration.DeployNew();

            Base.ItemView.DeploymentConfiguration deployment = new Base.ItemView.DeploymentConfiguration(appCreator);
            // The deployment configuration item view uses DeployWithUpdate, as the landing form
            // does.
            deployment.DeployWithUpdate();

            Base.AppForm.Registration registration = new Base.AppForm.Registration(appCreator);
            registration.DeployNew();
            // This second update and deploy of the navigation bar comes after every other form and
            // view in this method.
            navigationBar.Update();
            navigationBar.Deploy();
        }

        /// <summary>
        /// Deploys one ReadOnly form for each ItemStandardReadOnly view currently in the component.
        /// </summary>
        protected void CreateReadOnlyForms(AppCreator appCreator, IntermediateAppComponent iAppComponent)
        {
            foreach (IntermediateView iView in iAppComponent.IntermediateViews.Where(view => view.ViewSubType == ViewSubType.ItemStandardReadOnly))
            {
                AppForm.ReadOnly readonlyForm = new AppForm.ReadOnly(appCreator, iAppComponent, iView);
                readonlyForm.DeployNew();
            }
        }

        /// <summary>
        /// Deploys one Update form for each view whose subtype is ItemStandard or ItemPrimary;
        /// views of any other subtype get none.
        /// </summary>
        protected void CreateUpdateForms(AppCreator appCreator, IntermediateAppComponent iAppComponent)
        {
            foreach (IntermediateView iView in iAppComponent.IntermediateViews.Where(view => view.ViewSubType == ViewSubType.ItemStandard || view.ViewSubType == ViewSubType.ItemPrimary))
            {
                AppForm.Update updateForm = new AppForm.Update(appCreator, iAppComponent, iView);
                updateForm.DeployNew();
            }
        }

        /// <summary>
        /// Deploys one Review form per workflow step, passing the zero-based index; for example,
        /// three steps give forms for positions 0, 1 and 2. Steps are read from
        /// appCreator.IApp.Workflow rather than this.Workflow.
        /// </summary>
        protected void CreateReviewForms(AppCreator appCreator)
        {
            for (int stepPos = 0; stepPos < appCreator.IApp.Workflow.Steps.Count; stepPos++)
            {
                AppForm.Review reviewForm = new AppForm.Review(appCreator, stepPos);
                reviewForm.DeployNew();
                if (IsCommentEnabled)
                {
                    reviewForm.Update();
                    reviewForm.Deploy();
                }
            }
        }

        /// <summary>
        /// Deploys one PrimarySecondary item view per intermediate smart object;
        /// CreateFormsAndViews calls it for both the primary and the secondary component.
        /// </summary>
        public void CreateItemViews(AppCreator appCreator, IntermediateAppComponent iAppComponent)
        {
            //Data Views
            foreach (IntermediateSmartObject iSmartObject in iAppComponent.IntermediateSmartObjects)
            {
                ItemView.PrimarySecondary itemView = new ItemView.PrimarySecondary(appCreator, iAppComponent, iSmartObject);
                itemView.DeployNew();
            }
        }

        /// <summary>
        /// Deploys one read-only PrimarySecondary item view per intermediate smart object of the
        /// given component.
        /// </summary>
        public void CreateReadOnlyItemViews(AppCreator appCreator, IntermediateAppComponent iAppComponent)
        {
            //Data Views
            foreach (IntermediateSmartObject iSmartObject in iAppComponent.IntermediateSmartObjects)
            {
                ItemView.ReadOnlyPrimarySecondary itemView = new ItemView.ReadOnlyPrimarySecondary(appCreator, iAppComponent, iSmartObject);
                itemView.DeployNew();
            }
        }

        /// <summary>
        /// Takes no component argument and always uses the AppSecondary component's smart objects.
        /// </summary>
        public void CreateDeleteItemViews(AppCreator appCreator)
        {
            //Data Views
            foreach (IntermediateSmartObject iSmartObject in GetAppComponent(AppComponentType.AppSecondary).IntermediateSmartObjects)
            {
                ItemView.Delete deleteForm = new ItemView.Delete(appCreator, iSmartObject);
                deleteForm.DeployNew();
            }
        }

        public void CreateRuntimeWorkflowStepItemViews(AppCreator appCreator)
        {
            // FirstOrDefault yields null when no AppWorkflow component exists, and that null is
            // passed on to each RuntimeWorkflowStep view.
            IntermediateAppComponent iAppSmartObjectComponent = AppComponents.FirstOrDefault(iac => iac.AppComponentType == AppComponentType.AppWorkflow);
            foreach (IntermediateWorkflowStep iStep in this.Workflow.Steps.Where(s => s.Type == WorkflowStepType.Runtime))
            {
                Base.ItemView.RuntimeWorkflowStep itemView = new Base.ItemView.RuntimeWorkflowStep(appCreator, iAppSmartObjectComponent, iStep);
                itemView.DeployNew();
            }
        }

        /// <summary>
        /// Deploys one editable PrimarySecondary list view per smart object; only the secondary
        /// component is passed in here.
        /// </summary>
        public void CreateListViews(AppCreator appCreator, IntermediateAppComponent iAppComponent)
        {
            //Data Views
            foreach (IntermediateSmartObject iSmartObject in iAppComponent.IntermediateSmartObjects)
            {
                ListView.PrimarySecondary listView = new ListView.PrimarySecondary(appCreator, iAppComponent, iSmartObject);
                listView.DeployNew();
            }
        }

        /// <summary>
        /// Deploys one read-only PrimarySecondary list view per smart object of the given
        /// component.
        /// </summary>
        public void CreateReadOnlyListViews(AppCreator appCreator, IntermediateAppComponent iAppComponent)
        {
            //Data Views
            foreach (IntermediateSmartObject iSmartObject in iAppComponent.IntermediateSmartObjects)
            {
                ListView.ReadOnlyPrimarySecondary listView = new ListView.ReadOnlyPrimarySecondary(appCreator, iAppComponent, iSmartObject);
                listView.DeployNew();
            }
        }

        public void CreateWorkflowStepEditableListViews(AppCreator appCreator)
        {
            IntermediateAppComponent iAppComponent = GetAppComponent(AppComponentType.AppWorkflow);
            // Nothing is deployed when Workflow is null or has no steps; otherwise one
            // WorkflowStep editable list is deployed per DesignTime step.
            if (this.Workflow != null && this.Workflow.Steps.Count > 0)
            {
                foreach (IntermediateWorkflowStep iWorkflowStep in this.Workflow.Steps.Where(s => s.Type == WorkflowStepType.DesignTime))
                {
                    Base.ListView.WorkflowStep workflowStepEditableList = new Base.ListView.WorkflowStep(appCreator, iAppComponent, iWorkflowStep);
                    workflowStepEditableList.DeployNew();
                }
            }
        }

        public void CreateLookupEditableListViews(AppCreator appCreator)
        {
            //Editable List Views
            IntermediateAppComponent iAppComponent = GetAppComponent(AppComponentType.AppLookup);
            // Deploys one editable Lookup list per smart object in the AppLookup component.
            foreach (IntermediateSmartObject iSmartObject in iAppComponent.IntermediateSmartObjects)
            {
                Base.ListView.Lookup lookupEditableList = new Base.ListView.Lookup(appCreator, iAppComponent, iSmartObject);
                lookupEditableList.DeployNew();
            }
        }
    }
}
