/*
 * Builds the post-deployment registration form and registers it with the app settings component.
 * Create generates a bare form and replaces the default parameters with the administrator's unique
 * and display names. It adds the deployment results and configuration views, plus a close rule
 * that returns to the landing form. The load rule then writes a fixed title and detail into the
 * full form header.
 */
using System;
using SourceCode.Forms.Authoring;
using SourceCode.Forms.Authoring.Eventing;

namespace SourceCode.SmartObjects.Services.AppWizard.Generation.Base.AppForm
{
    internal class Registration : FormBase
    {
        /// <summary>
        /// Create a "Registration Form" Only shows when an App has been designated as a "Deployer", consists of 
        /// reviewing and completing and app registration (like an install shield)
        /// </summary>
        /// <param name="appCreator"></param>
        internal Registration(AppCreator appCreator)
            : base(appCreator)
        {
            _iForm.ObjectName = "AppRegistration";
            // FriendlyObjectName is set explicitly so the display name reads "Registration" rather
            // than the object name.
            _iForm.FriendlyObjectName = "Registration";
            _iForm.FormType = FormType.Registration;
            _iForm.Category = hm.FormatCategory(CategoryType.Administration, CategoryType.Forms);
            _iForm.SystemName = IntermediateForm.FormatSystemName(hm, _iForm.ObjectName);
            _iForm.FriendlyName = IntermediateForm.FormatDisplayName(hm, _iForm.FriendlyObjectName);
            _iForm.ClassType = GetType();
            // Attached to the app settings component, so the form is stored with that component.
            hm.GetAppComponent(AppComponentType.AppSetting).IntermediateForms.Add(_iForm); // correct item not be passed to store this form
        }

        public override void Create()
        {
            FormDefinition = Generate(_iForm.SystemName, _iForm.FriendlyName, new System.Guid[] { });
            // Any parameters Generate created are removed, which leaves AdminUniqueName and
            // AdminDisplayName as the only ones.
            FormDefinition.Parameters.Clear();
            AddParameter(FormDefinition, "AdminUniqueName", ParameterDataType.String, "");
            AddParameter(FormDefinition, "AdminDisplayName", ParameterDataType.String, "");

            AddViewToFormTab("Deployment Results", true, true, 1, hm.GetFrameworkObject(FrameworkType.DeploymentMessage).Guid, FormDefinition.Panels[0], FormDefinition.Guid, FormDefinition.Name, FormDefinition.Controls, FormDefinition.Events);
            // Tab indexes 1 and 2 put deployment results before app configuration.
            AddViewToFormTab("App Configuration", true, true, 2, hm.GetFrameworkObject(FrameworkType.DeployConfig).Guid, FormDefinition.Panels[0], FormDefinition.Guid, FormDefinition.Name, FormDefinition.Controls, FormDefinition.Events);

            #region Add Close if this Form is loaded as a popup easiest to hook into the Header - AA 2.1+ Only
            IntermediateObject fhf = hm.GetFrameworkObject(FrameworkType.FormHeaderFull);
            // The header instance's area-item Guid is the target of the FormTitle and FormDetail
            // mappings in the load rule.
            Guid headerGuid = FormBase.GetAreaItem(FormDefinition.Panels[0].Areas, fhf.Guid).Guid;

            // The close rule is built by hand as an unbound rule named "formrule Close", instead
            // of through AddFormruleClose.
            Event formCloseEvent = RuleHelper.NewUnboundRule(RuleType.Form, "formrule Close", FormDefinition.Name, FormDefinition.Guid);
            FormDefinition.Events.Add(formCloseEvent);
            // Handlers.Add returns the new handler's index, which the next line uses to reach the
            // handler and add the landing-form navigation.
            var formCloseIfHandler = formCloseEvent.Handlers.Add(RuleHelper.NewIfHandler(RuleType.Form));
            formCloseEvent.Handlers[formCloseIfHandler].Actions.Add(RuleHelper.NavigateToForm(RuleType.Form, hm.LandingFormId));
            #endregion

            #region INIT - Step 5
            Event loadEvent = FormruleLoadWithFramework(_iForm.FormType, true, FormDefinition);

            // Reuses the load event's last conditionless handler, or adds one, so the header
            // values are set without any condition.
            Handler eventAction = RuleHelper.GetOrAddLastConditionlessHandler(RuleType.Form, loadEvent);
            eventAction.Actions.Add(RuleHelper.TransferData(RuleType.Form, FormDefinition.Guid, new System.Collections.Generic.List<Mapping>() {
                RuleHelper.CreateValueMapping(MappingTargetType.InstanceConnection, "FormTitle", headerGuid, "Registration"),
                RuleHelper.CreateValueMapping(MappingTargetType.InstanceConnection, "FormDetail", headerGuid, "Post-Deploy Application Registration And Configuration")
            }));
            #endregion
        }
    }
}
