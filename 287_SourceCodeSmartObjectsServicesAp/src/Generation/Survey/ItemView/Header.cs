/*
 * Generates the survey header item view: it builds the view definition, limits the text inputs,
 * and wires one "viewrule Save" rule with two mutually exclusive branches keyed on whether the
 * InstanceID view parameter is set. With an existing ID, the view's own Save method writes the
 * edited fields back. With no ID, a chain of actions creates an app reference record and loads the
 * reference abbreviation setting. It then builds a formatted reference number, creates the header,
 * links the reference record to the new header and re-runs the view's load rule. ViewDefinition
 * and formControl are shared throughout: each control, expression and event added to the
 * definition is also registered by name and Guid on formControl, so later lookups by name can find
 * it.
 */
using System;
using System.Linq;
using SourceCode.Forms.Authoring;
using SourceCode.Forms.Authoring.Eventing;

namespace SourceCode.SmartObjects.Services.AppWizard.Generation.Survey.ItemView
{
    /// <summary>
    /// Item Stand - Survey Header - The header item view that is used to edit the survey's general settings.
    /// </summary>
    class Header : ItemViewBase
    {
        /// <summary>
        /// The constructor for the standard header view
        /// </summary>
        /// <param name="appCreator"></param>
        internal Header(AppCreator appCreator) : base(appCreator)
        {
        }

        /// <summary>
        /// Creation of the standard header view
        /// </summary>
        public override void Create()
        {
            // Passed as the last argument to CreateSurveyHeaderItemViewCore, so the core builder
            // receives false for its submit option.
            const bool useSubmit = false;

            // The "Header" SmartObject supplies the ID column and the FriendlyName compared below;
            // every ObjectProperty mapping in the Save and Create calls targets this object.
            var moSmartObject = _iApp.GetSmartObjectByObjectName("Header");
            // The app display name is prefixed only when it differs from the SmartObject's
            // friendly name; when they match, the title is just the " Header View" literal.
            var title = (_iApp.DisplayName != moSmartObject.FriendlyName ? _iApp.DisplayName + " " : "") +
                        " Header View";
            // Namespace is the app namespace, then its system name, then ".ItemView.Header", and
            // is handed to both the core builder and StoreDetails.
            var nameSpace = _iApp.NameSpace + "." + _iApp.SystemName + ".ItemView.Header";
            ViewDefinition = CreateSurveyHeaderItemViewCore(title, nameSpace, useSubmit);
            // formControl is fetched by the new definition's Guid, so it exists only after the
            // core builder has created the view; its ControlDefinitionIds, ExpressionDefinitionIds
            // and EventDefinitionIds dictionaries are filled alongside the definition below.
            var formControl = _iApp.GetView(ViewDefinition.Guid);

            #region Controls

            // Controls are located by display name in ViewDefinition.Controls, so these names must
            // match what CreateSurveyHeaderItemViewCore created.
            var titleControl = RuleHelper.GetControl("Title Text Box", ViewDefinition.Controls);
            // The MaxLength property value is written as a string, overwriting whatever the core
            // builder set.
            RuleHelper.OverwriteProperty("MaxLength", "60", titleControl.Properties);

            var descriptionControl =
                RuleHelper.GetControl("Description Text Area", ViewDefinition.Controls);
            RuleHelper.OverwriteProperty("MaxLength", "390", descriptionControl.Properties);

            var activateFromDateControl = RuleHelper.GetControl("ActiveFrom Calendar", ViewDefinition.Controls);
            // Only the ActiveFrom calendar and the two Extended controls are registered by name on
            // formControl here; the other controls are used only through their Guids in the
            // mappings below.
            formControl.ControlDefinitionIds.Add(activateFromDateControl.Name, activateFromDateControl.Guid);

            var closeOnDateControl = RuleHelper.GetControl("CloseOn Calendar", ViewDefinition.Controls);

            var extendedCheckbox = RuleHelper.GetControl("Extended Check Box", ViewDefinition.Controls);
            formControl.ControlDefinitionIds.Add(extendedCheckbox.Name, extendedCheckbox.Guid);

            var extendedLabel = RuleHelper.GetControl("Extended Label", ViewDefinition.Controls);
            formControl.ControlDefinitionIds.Add(extendedLabel.Name, extendedLabel.Guid);

            // These three hidden labels carry values between the create-branch actions: the raw
            // reference ID, the abbreviation and the formatted reference built from them.
            var hiddenAppSurveyRefIdControl =
                RuleHelper.GetControl("hidden Raw ReferenceID Data Label", ViewDefinition.Controls);
            var hiddenAppAbbreviationControl =
                RuleHelper.GetControl("hidden AppAbbreviation Data Label", ViewDefinition.Controls);
            var hiddenFormattedAppSurveyRefIdControl =
                RuleHelper.GetControl("hidden Formatted ReferenceID Data Label", ViewDefinition.Controls);
            #endregion

            var componentType = AppComponentType.AppSurveyOwner;
            // Records the view against the AppSurveyOwner component type as a standard item view,
            // before any rules are added.
            StoreDetails(ViewDefinition, formControl, componentType, moSmartObject, ViewType.Item, ViewSubType.ItemStandard, nameSpace);

            // Create the expression that builds the question review link
            ControlExpression preBuiltSurveyRefExpression = ExpressionBuildQuestionReviewLinkExpression();
            // The expression is added to the definition and registered on formControl by its own
            // name; the transfer action further down looks it up on formControl by name.
            ViewDefinition.Expressions.Add(preBuiltSurveyRefExpression);
            formControl.ExpressionDefinitionIds.Add(preBuiltSurveyRefExpression.Name, preBuiltSurveyRefExpression.Guid);

            // The rule is unbound, with a view-level event type, and is named "viewrule Save"; it
            // is registered on formControl under its RuleName property, so it can be located by
            // that name like the "viewrule Load" rule used at the end.
            var iAppRule = RuleHelper.NewUnboundRule(RuleType.View, "viewrule Save", ViewDefinition.Name,
                ViewDefinition.Guid);
            ViewDefinition.Events.Add(iAppRule);
            formControl.EventDefinitionIds.Add(iAppRule.Properties["RuleName"], iAppRule.DefinitionGuid);

            // Saving the master item view
            var saveMainIfHandler = RuleHelper.NewIfHandler(RuleType.View);
            iAppRule.Handlers.Add(saveMainIfHandler);
            // Together with the title condition, this branch runs only for an existing record
            // whose title control has a value; an empty title stops both branches.
            saveMainIfHandler.Conditions.Add(
                RuleHelper.IfParameterSpecified(RuleType.View, "InstanceID"));
            saveMainIfHandler.Conditions.Add(
                RuleHelper.IfControlSpecified(RuleType.View, titleControl.Guid));
            // Calls the view's internal Save method, mapping the ID column from the InstanceID
            // parameter so the existing header row is updated rather than a new one created.
            var saveAction = RuleHelper.ExecuteInternalMethod(RuleType.View, "Save",
                ViewDefinition.Guid);
            // The same five field mappings (ID, Title, Description, ActiveFrom, CloseOn, Extended)
            // are repeated for the Create call below; a new editable field has to be added to
            // both.
            saveAction.Parameters.Add(RuleHelper.CreateBasicMapping(
                MappingTargetType.ObjectProperty,
                moSmartObject.IDColumn,
                MappingSourceType.ViewParameter,
                "InstanceID"));
            saveAction.Parameters.Add(RuleHelper.CreateBasicMapping(
                MappingTargetType.ObjectProperty,
                "Title",
                MappingSourceType.Control,
                titleControl.Guid.ToString()));
            saveAction.Parameters.Add(RuleHelper.CreateBasicMapping(
                MappingTargetType.ObjectProperty,
                "Description",
                MappingSourceType.Control,
                descriptionControl.Guid.ToString()));
            saveAction.Parameters.Add(RuleHelper.CreateBasicMapping(
                MappingTargetType.ObjectProperty,
                "ActiveFrom",
                MappingSourceType.Control,
                activateFromDateControl.Guid.ToString()));
            saveAction.Parameters.Add(RuleHelper.CreateBasicMapping(
                MappingTargetType.ObjectProperty,
                "CloseOn",
                MappingSourceType.Control,
                closeOnDateControl.Guid.ToString()));
            saveAction.Parameters.Add(RuleHelper.CreateBasicMapping(
                MappingTargetType.ObjectProperty,
                "Extended",
                MappingSourceType.Control,
                extendedCheckbox.Guid.ToString()));

            saveMainIfHandler.Actions.Add(saveAction);

            // Saving a new item view - after it has been saved for the first time... and create the surveyreference data
            var saveFirstIfHandler = RuleHelper.NewIfHandler(RuleType.View);
            iAppRule.Handlers.Add(saveFirstIfHandler);
            // This branch is the inverse on InstanceID, so for a given InstanceID state at most
            // one of the two branches applies.
            saveFirstIfHandler.Conditions.Add(
                RuleHelper.IfParameterNotSpecified(RuleType.View, "InstanceID"));
            saveFirstIfHandler.Conditions.Add(
                RuleHelper.IfControlSpecified(RuleType.View, titleControl.Guid));

            const RuleType methodSelection2 = RuleType.View; // FriendlyName="Create"
            const string methodName2 = "Create";
            // Creates a new record on the AppReference SmartObject with no input mappings; its
            // generated AppReferenceID result is written to the hidden raw reference label for the
            // later steps.
            var objectGuid2 = _iApp.GetSmartObjectByType(AppComponentType.AppReference).Guid;

            var mappings2 = new System.Collections.Generic.List<SourceCode.Forms.Authoring.Eventing.Mapping>();
            var inputs2 = new System.Collections.Generic.List<SourceCode.Forms.Authoring.Eventing.Mapping>();

            inputs2.Add(RuleHelper.CreateBasicMapping(
                SourceCode.Forms.Authoring.Eventing.MappingTargetType.Control,
                hiddenAppSurveyRefIdControl.Guid.ToString(),
                SourceCode.Forms.Authoring.Eventing.MappingSourceType.Result,
                "AppReferenceID"));

            var saveSurveyDataAction = RuleHelper.ExecuteSmartObjectMethod(methodSelection2, methodName2, objectGuid2,
                mappings2, inputs2);
            saveFirstIfHandler.Actions.Add(saveSurveyDataAction);

            // Get the App Setting for App Reference Abbreviation
            var appSettingAbbreviationGuid = _iApp.AppSettings
                .FirstOrDefault(s => s.Title == "App Reference Abbreviation").Guid;
            // The App Reference Abbreviation setting's Guid, found by title in the app settings,
            // is used as the key for a Load on the AppSetting SmartObject.
            var appSettingsSmartObject = _iApp.GetSmartObjectByType(AppComponentType.AppSetting);

            const RuleType methodSelection3 = RuleType.View; // FriendlyName="Load"
            const string methodName3 = "Load";
            var objectGuid3 = appSettingsSmartObject.Guid;

            var mappings3 = new System.Collections.Generic.List<SourceCode.Forms.Authoring.Eventing.Mapping>();
            var inputs3 = new System.Collections.Generic.List<SourceCode.Forms.Authoring.Eventing.Mapping>();

            // A value mapping fixes the AppSetting ID column to that setting's Guid string, so the
            // Load always fetches that one setting; its Value result lands in the hidden
            // abbreviation label.
            mappings3.Add(RuleHelper.CreateValueMapping(
                SourceCode.Forms.Authoring.Eventing.MappingTargetType.ObjectProperty,
                appSettingsSmartObject.IDColumn,
                appSettingAbbreviationGuid.ToString()));

            inputs3.Add(RuleHelper.CreateBasicMapping(
                SourceCode.Forms.Authoring.Eventing.MappingTargetType.Control,
                hiddenAppAbbreviationControl.Guid.ToString(),
                SourceCode.Forms.Authoring.Eventing.MappingSourceType.Result,
                "Value"));

            var loadAbbreviationAction = RuleHelper.ExecuteSmartObjectMethod(methodSelection3, methodName3, objectGuid3,
                mappings3, inputs3);
            saveFirstIfHandler.Actions.Add(loadAbbreviationAction);

            // Transfer the formatted reference number into the hidden label
            SourceCode.Forms.Authoring.Eventing.Action action;
            const RuleType methodSelection1 = RuleType.View; // FriendlyName="TransferData"
            var objectGuid1 = formControl.Guid;
            // The source is the control expression registered on formControl as "Build App
            // Reference Number"; that name must already be present in ExpressionDefinitionIds, or
            // this lookup fails while the view is generated.
            var inputs1 = RuleHelper.CreateBasicMapping(
                SourceCode.Forms.Authoring.Eventing.MappingTargetType.Control,
                hiddenFormattedAppSurveyRefIdControl.Guid.ToString(),
                SourceCode.Forms.Authoring.Eventing.MappingSourceType.ControlExpression,
                formControl.ExpressionDefinitionIds["Build App Reference Number"].ToString());

            // TransferData targets this view (formControl.Guid) and writes the expression's value
            // into the hidden formatted-reference label, which the header Create and the reference
            // Save both read.
            action = RuleHelper.TransferData(methodSelection1, objectGuid1, inputs1);
            saveFirstIfHandler.Actions.Add(action);


            // Create the new header record
            var loadAction = RuleHelper.ExecuteInternalMethod(RuleType.View, "Create",
                ViewDefinition.Guid);
            // Invokes the view's internal Create method. It maps the same user fields as the Save
            // branch, plus defaults, audit values and the formatted reference, and it depends on
            // the three preceding actions having filled the hidden labels.
            loadAction.Parameters.Add(RuleHelper.CreateBasicMapping(
                MappingTargetType.ObjectProperty,
                moSmartObject.IDColumn,
                MappingSourceType.ViewParameter,
                "InstanceID"));
            loadAction.Parameters.Add(RuleHelper.CreateBasicMapping(
                MappingTargetType.ObjectProperty,
                "Title",
                MappingSourceType.Control,
                titleControl.Guid.ToString()));
            loadAction.Parameters.Add(RuleHelper.CreateBasicMapping(
                MappingTargetType.ObjectProperty,
                "Description",
                MappingSourceType.Control,
                descriptionControl.Guid.ToString()));
            loadAction.Parameters.Add(RuleHelper.CreateBasicMapping(
                MappingTargetType.ObjectProperty,
                "ActiveFrom",
                MappingSourceType.Control,
                activateFromDateControl.Guid.ToString()));
            loadAction.Parameters.Add(RuleHelper.CreateBasicMapping(
                MappingTargetType.ObjectProperty,
                "CloseOn",
                MappingSourceType.Control,
                closeOnDateControl.Guid.ToString()));
            loadAction.Parameters.Add(RuleHelper.CreateBasicMapping(
                MappingTargetType.ObjectProperty,
                "Extended",
                MappingSourceType.Control,
                extendedCheckbox.Guid.ToString()));

            // Add the default values
            loadAction.Parameters.Add(RuleHelper.CreateIsDeletedMapping(false));
            // Created and Modified audit fields receive identical system values: the current date,
            // the current user's fully qualified name and display name.
            loadAction.Parameters.Add(RuleHelper.CreateBasicMapping(
                MappingTargetType.ObjectProperty,
                "CreatedOn",
                MappingSourceType.SystemVariable,
                SystemVariable.CurrentDate.ToString()));
            loadAction.Parameters.Add(RuleHelper.CreateBasicMapping(
                MappingTargetType.ObjectProperty,
                "CreatedByUniqueName",
                MappingSourceType.SystemVariable,
                SystemVariable.CurrentUserFQN.ToString()));
            loadAction.Parameters.Add(RuleHelper.CreateBasicMapping(
                MappingTargetType.ObjectProperty,
                "CreatedByDisplayName",
                MappingSourceType.SystemVariable,
                SystemVariable.CurrentUserDisplayName.ToString()));
            loadAction.Parameters.Add(RuleHelper.CreateBasicMapping(
                MappingTargetType.ObjectProperty,
                "ModifiedOn",
                MappingSourceType.SystemVariable,
                SystemVariable.CurrentDate.ToString()));
            loadAction.Parameters.Add(RuleHelper.CreateBasicMapping(
                MappingTargetType.ObjectProperty,
                "ModifiedByUniqueName",
                MappingSourceType.SystemVariable,
                SystemVariable.CurrentUserFQN.ToString()));
            loadAction.Parameters.Add(RuleHelper.CreateBasicMapping(
                MappingTargetType.ObjectProperty,
                "ModifiedByDisplayName",
                MappingSourceType.SystemVariable,
                SystemVariable.CurrentUserDisplayName.ToString()));
            // State, Stage and IsSubmitted are taken from view fields found by name in
            // ViewDefinition.Sources rather than from controls, so those fields must exist in the
            // view's source.
            loadAction.Parameters.Add(RuleHelper.CreateBasicMapping(
                MappingTargetType.ObjectProperty,
                "State",
                MappingSourceType.ViewField,
                RuleHelper.GetFieldID(ViewDefinition.Sources, "State").ToString()));
            loadAction.Parameters.Add(RuleHelper.CreateBasicMapping(
                MappingTargetType.ObjectProperty,
                "Stage",
                MappingSourceType.ViewField,
                RuleHelper.GetFieldID(ViewDefinition.Sources, "Stage").ToString()));
            loadAction.Parameters.Add(RuleHelper.CreateBasicMapping(
                MappingTargetType.ObjectProperty,
                "IsSubmitted",
                MappingSourceType.ViewField,
                RuleHelper.GetFieldID(ViewDefinition.Sources, "IsSubmitted").ToString()));
            // ApplicationReference stores the formatted reference from the hidden label, so the
            // transfer action must precede this Create.
            loadAction.Parameters.Add(RuleHelper.CreateBasicMapping(
                MappingTargetType.ObjectProperty,
                "ApplicationReference",
                MappingSourceType.Control,
                hiddenFormattedAppSurveyRefIdControl.Guid.ToString()));

            // Set the HeaderID Results...
            loadAction.Results.Add(RuleHelper.CreateBasicMapping(
                MappingTargetType.ViewParameter,
                "InstanceID",
                MappingSourceType.Result,
                "HeaderID"));

            // Because the Create result maps HeaderID into the InstanceID parameter, the later
            // actions see the new ID, and a later Save from the same view meets the
            // InstanceID-specified condition of the first branch.
            saveFirstIfHandler.Actions.Add(loadAction);

            // Update the SurveyReferenceSmartObject...
            const RuleType methodSelection4 = RuleType.View; // FriendlyName="Save"
            const string methodName4 = "Save";
            var objectGuid4 = _iApp.GetSmartObjectByType(AppComponentType.AppReference)
                .Guid;

            var mappings4 = new System.Collections.Generic.List<SourceCode.Forms.Authoring.Eventing.Mapping>();
            // Updates the AppReference record created earlier, identified by the raw ID in the
            // hidden label. AssociatedID reads InstanceID, which holds the new HeaderID only
            // because this Save follows the header Create.
            mappings4.Add(RuleHelper.CreateBasicMapping(
                MappingTargetType.ObjectProperty,
                "AppReferenceID",
                MappingSourceType.Control,
                hiddenAppSurveyRefIdControl.Guid.ToString()));
            mappings4.Add(RuleHelper.CreateBasicMapping(
                MappingTargetType.ObjectProperty,
                "AssociatedID",
                MappingSourceType.ViewParameter,
                "InstanceID"));
            mappings4.Add(RuleHelper.CreateBasicMapping(
                MappingTargetType.ObjectProperty,
                "Description",
                MappingSourceType.Control,
                hiddenFormattedAppSurveyRefIdControl.Guid.ToString()));

            // Left empty because this Save maps no results back into the view.
            var inputs4 = new System.Collections.Generic.List<SourceCode.Forms.Authoring.Eventing.Mapping>();

            var saveAction2 = RuleHelper.ExecuteSmartObjectMethod(methodSelection4, methodName4, objectGuid4,
                mappings4, inputs4);
            // Next, the rule named "viewrule Load" is looked up in ViewDefinition.Events and
            // executed, so that rule must already exist on the definition when this runs.
            saveFirstIfHandler.Actions.Add(saveAction2);

            // Run the load rule again
            saveFirstIfHandler.Actions.Add(RuleHelper.ExecuteAnotherRule(RuleType.View,
                RuleHelper.GetEventByRuleName("viewrule Load", ViewDefinition.Events).DefinitionGuid));

            // Applied after every control, expression and rule has been added, so the standards
            // act on the complete definition and formControl.
            ApplyStandards(true, false, ViewDefinition, formControl);
            // Runs last among the rule steps so it compares the final control list against the
            // final event list and adds only the on-change events still missing.
            RuleHelper.AddMissingSystemOnChangeControlEvents(RuleType.View, ViewDefinition.Guid,
                ViewDefinition.Controls,
                ViewDefinition.Events);
            // The view's category is formatted from the Views and Owner category types.
            _iView.Category = _iApp.FormatCategory(CategoryType.Views, CategoryType.Owner);

        }
    }
}
