/*
 * Generates the item view for one workflow step of an app component: an Item view over the smart
 * object whose ObjectName equals the step's system name, showing only UniqueName as a picker. The
 * constructor only stores the component and step, and all work happens in Create. Two hidden data
 * labels drive the rules: one holds the row ID found for the InstanceID parameter, and the other
 * stays empty so that a required border shows on the picker. The init rule looks up the row by
 * InstanceID and, if one is found, runs the view's Load rule. The Save rule saves when the ID
 * label is filled and creates otherwise, then re-runs the init rule after a create.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SourceCode.Forms.Authoring;
using SourceCode.Forms.Authoring.Eventing;
using SourceCode.Forms.Authoring.Filters;
using SourceCode.Forms.Authoring.Styling;
using SourceCode.Forms.Utilities;
using SourceCode.SmartObjects.Authoring;
using System.Xml.Serialization;
using SourceCode.SmartObjects.Services.AppWizard.Generation.Base.SmartObject;
using SourceCode.SmartObjects.Services.AppWizard.Debugging;
using Action = SourceCode.Forms.Authoring.Eventing.Action;

namespace SourceCode.SmartObjects.Services.AppWizard.Generation.Base.ItemView
{
    class RuntimeWorkflowStep : ItemViewBase
    {
        /// <summary>
        /// Set once by the constructor and read only in Create.
        /// </summary>
        protected IntermediateAppComponent _iAppComponent;
        protected IntermediateWorkflowStep _step;

        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="appCreator">reference to the main app creator object so we can access certain methods/properties</param>
        /// <param name="iAppComponent">the app component that this item view components belong to</param>
        /// <param name="step">the workflow step that we need to generate an item view for</param>
        internal RuntimeWorkflowStep(AppCreator appCreator, IntermediateAppComponent iAppComponent, IntermediateWorkflowStep step) : base(appCreator)
        {
            _iAppComponent = iAppComponent;
            _step = step;
        }

        public override void Create()
        {
            // find the smartobject
            IntermediateSmartObject iSmartObject = _iAppComponent.IntermediateSmartObjects.FirstOrDefault(ismo => ismo.ObjectName == _step.SystemName);
            // The app display name is prefixed only when it differs from the object's friendly
            // name: app "Leave" with object "Manager Approval" gives "Leave Manager Approval
            // View", while object "Leave" gives "Leave View".
            string viewName = ((hn.DisplayName != iSmartObject.FriendlyName) ? hn.DisplayName + " " : "") + iSmartObject.FriendlyName + " View";
            // Matches of Constants.RegexWhiteSpace are removed from the friendly name, so "Manager
            // Approval" becomes "...ItemView.ManagerApproval".
            string viewSystemName = hn.NameSpace + "." + hn.SystemName + ".ItemView." + Constants.RegexWhiteSpace.Replace(iSmartObject.FriendlyName, "");
            
            // view generator
            ViewGenerator viewGenerator = new ViewGenerator(SourceCode.Forms.Authoring.ViewType.Item, ViewCreationOption.ShowLocalViewAsColumn, null);

            // Only "UniqueName" is opted in, and this has to come before GenerateView so the
            // generator is configured when the view is built.
            OptInProperties(viewGenerator, iSmartObject, new []{ "UniqueName" });
            ViewDefinition = GenerateView(viewGenerator, viewName, viewSystemName, iSmartObject.SystemName);

            // Set the UniqueName label text:
            RuleHelper.OverwriteProperty("Text", "Name", RuleHelper.GetControl("UniqueName Label", ViewDefinition.Controls).Properties);

            // The title below labels this view's area item as "Workflow Approver".
            IntermediateView iView = CreateIntermediateView(ViewDefinition, _iAppComponent);
            iView.AreaItemControlTitle = "Workflow Approver";

            #region Modify Layout

            // Both hidden labels are placed in cell 0,0 of this body grid.
            GridLayout bodyGridLayout = GetBodyGridLayout(ViewDefinition.Canvas);

            //Create a datalabel to store the IntermediateView.UniqueName Column:
            Control dataLabel = ControlCreator.CreateDataLabel("hidden " + iView.ObjectName + " Data Label", false);
            ViewDefinition.Controls.Add(dataLabel);
            // This label receives the ID column value found by the init rule, and whether it is
            // empty or filled later decides between Save and Create.
            ControlCreator.AddControlToGrid(0, 0, dataLabel, bodyGridLayout);

            //Create a datalabel used by the required style condition:
            Control styleRequiredLabel = ControlCreator.CreateDataLabel("hidden " + "StyleRequired" + " Data Label", false);
            ViewDefinition.Controls.Add(styleRequiredLabel);
            // No rule in this method writes to this label, so it stays blank and the IsBlank
            // condition below keeps the required style active.
            ControlCreator.AddControlToGrid(0, 0, styleRequiredLabel, bodyGridLayout);
            #endregion
            AppComponentType appComponentType = _iAppComponent.AppComponentType;
            // store details
            StoreDetails(ViewDefinition, iView, appComponentType, iSmartObject, ViewType.Item, ViewSubType.WorkflowStep, viewSystemName);
            //get the unique name picker
            var uniqueNamePicker = UniqueNameToPicker(ViewDefinition, iView);

            // The picker's DisplayName field is used if it exists, otherwise FriendlyName; that
            // field is then the source for the DisplayName mapping in both Save and Create.
            var idPropertyField = uniqueNamePicker.Fields.Cast<SourceCode.Forms.Authoring.Field>().FirstOrDefault(field => field.Name == "DisplayName");
            if (idPropertyField == null) idPropertyField = uniqueNamePicker.Fields.Cast<SourceCode.Forms.Authoring.Field>().FirstOrDefault(field => field.Name == "FriendlyName");

            // Make *all* of the controls in this view required:
            iView.ValidationGroup = RuleHelper.NewValidationGroup(RuleHelper.GetValidationControls(ViewDefinition.Controls), iView.RequiredControlIds);
            #region Add Required Style to controls:
            // The picker's plain styles are cleared so that the conditional "Style Required"
            // border, applied while the StyleRequired label is blank, is its only styling.
            Control uniquenNamePickerControl = RuleHelper.GetControl("UniqueName AddEdit Picker", ViewDefinition.Controls);
            uniquenNamePickerControl.Styles.Clear();
            ConditionalStyle styleRequired = new ConditionalStyle();
            styleRequired.Name = "Style Required";
            uniquenNamePickerControl.ConditionalStyles.Add(styleRequired);
            styleRequired.Condition = new IsBlank(new PropertyExpression(PropertyExpressionSourceType.Control, styleRequiredLabel.Guid.ToString(), ExpressionType.PropertyValue));
            ViewBase.StyleRequiredBorder(RuleHelper.GetDefaultStyle(styleRequired.Styles));
            #endregion

            #region View Load Rule
            // View Load rule
            SourceCode.Forms.Authoring.Eventing.Event eventLoadWrapper = RuleHelper.NewUnboundRule(RuleType.View, "viewrule Load", ViewDefinition.Name, ViewDefinition.Guid);
            // The definition Guid is stored under "viewrule Load" so the init rule can trigger
            // this rule through that key further down; this has to happen before that lookup.
            iView.EventDefinitionIds.Add("viewrule Load", eventLoadWrapper.DefinitionGuid);
            ViewDefinition.Events.Add(eventLoadWrapper);

            // view load rule
            Handler ifViewLoad = RuleHelper.NewIfHandler(RuleType.View);
            eventLoadWrapper.Handlers.Add(ifViewLoad);

            // load item if parameter was specified
            Action getAction = RuleHelper.ExecuteInternalMethod(RuleType.View, "Load", ViewDefinition.Guid);
            // Load takes the ID column value from the hidden data label.
            getAction.Parameters.Add(RuleHelper.CreateBasicMapping(MappingTargetType.SmartObjectProperty, iView.IDColumnName, MappingSourceType.Control, dataLabel.Guid.ToString()));
            ifViewLoad.Actions.Add(getAction);
            #endregion
            #region Get Rule
            // An existing init event is reused if there is one, and its first handler receives the
            // InstanceID condition and the GetList.
            SourceCode.Forms.Authoring.Eventing.Event getRule = RuleHelper.GetOrCreateInitEvent(RuleType.View, ViewDefinition.Name, ViewDefinition.Guid, ViewDefinition.Events);
            Action getConcreteObject;

            getRule.Handlers[0].Conditions.Add(RuleHelper.IfParameterSpecified(RuleType.View, "InstanceID"));
            // GetList is filtered by the InstanceID parameter and the IsDeleted mapping, and the
            // ID column of the result is written into the hidden data label.
            getConcreteObject = RuleHelper.ExecuteInternalMethod(RuleType.View, "GetList", iView.Guid);
            getConcreteObject.Parameters.Add(RuleHelper.CreateBasicMapping(MappingTargetType.SmartObjectProperty, "InstanceID", MappingSourceType.ViewParameter, "InstanceID"));
            getConcreteObject.Parameters.Add(RuleHelper.CreateIsDeletedMapping());

            getConcreteObject.Results.Add(RuleHelper.CreateBasicMapping(MappingTargetType.Control, dataLabel.Guid.ToString(), MappingSourceType.SmartObjectProperty, iView.IDColumnName));

            getRule.Handlers[0].Actions.Add(getConcreteObject);

            // once the item is found, run the load rule
            Handler ifItemFound = RuleHelper.NewIfHandler(RuleType.View);
            // This second handler runs the Load rule only when GetList filled the label, so when
            // no row is found, Load is skipped.
            getRule.Handlers.Add(ifItemFound);
            ifItemFound.Conditions.Add(RuleHelper.IfControlSpecified(RuleType.View, dataLabel.Guid));
            ifItemFound.Actions.Add(RuleHelper.ExecuteAnotherRule(RuleType.View, iView.EventDefinitionIds["viewrule Load"]));
            #endregion
            #region Save Rule
            //Check to see if there is a current value in the current UniqueName field that needs to be updated:
            // save rule: If ViewParameter(InstanceID) is not blank Then
            SourceCode.Forms.Authoring.Eventing.Event saveRule = RuleHelper.NewUnboundRule(RuleType.View, "viewrule Save", iView.SystemName, iView.Guid);
            // Keyed by the rule's RuleFriendlyName property rather than a literal.
            iView.EventDefinitionIds.Add(saveRule.Properties["RuleFriendlyName"], saveRule.DefinitionGuid);
            ViewDefinition.Events.Add(saveRule);

            Handler ifHandler = RuleHelper.NewIfHandler(RuleType.View);
            saveRule.Handlers.Add(ifHandler);

            //If ViewParameter(InstanceID) is not Blank
            ifHandler.Conditions.Add(RuleHelper.IfParameterSpecified(RuleType.View, "InstanceID"));
            // An InstanceID with a filled ID label means the row already exists, so this branch
            // saves.
            ifHandler.Conditions.Add(RuleHelper.IfControlSpecified(RuleType.View, dataLabel.Guid));

            // Save
            Action saveAction = RuleHelper.ExecuteInternalMethod(RuleType.View, "Save", iView.Guid);
            ifHandler.Actions.Add(saveAction);


            // After the standard mappings are added, only the first mapping targeting DisplayName
            // is removed and replaced with one sourced from the picker field.
            AddSaveMethodMappings(ViewDefinition.Source.Fields, iView.ParameterDefinitionIds, saveAction.Parameters);
            Mapping UniqueNameMapping = saveAction.Parameters.Cast<Mapping>().FirstOrDefault(m => m.TargetID == "DisplayName");
            if (UniqueNameMapping != null) saveAction.Parameters.Remove(UniqueNameMapping);
            saveAction.Parameters.Add(RuleHelper.CreateBasicMapping(MappingTargetType.SmartObjectProperty, "DisplayName", MappingSourceType.Field, idPropertyField.Guid.ToString()));

            #endregion
            #region Create Rule
            //else:
            Handler elseActionIfHandler = RuleHelper.NewIfHandler(RuleType.View);
            saveRule.Handlers.Add(elseActionIfHandler);
            // An InstanceID with an empty ID label means no row exists yet, so this branch creates
            // one.
            elseActionIfHandler.Conditions.Add(RuleHelper.IfParameterSpecified(RuleType.View, "InstanceID"));
            elseActionIfHandler.Conditions.Add(RuleHelper.IfControlNotSpecified(RuleType.View, dataLabel.Guid));

            Action createAction = RuleHelper.ExecuteInternalMethod(RuleType.View, "Create", iView.Guid);
            elseActionIfHandler.Actions.Add(createAction);

            AddCreateMethodMappings(ViewDefinition.Source.Fields, iView.ParameterDefinitionIds, createAction.Parameters, createAction.Results, iView.IDColumnName);

            // The new row's ID is written into the label, so the next save takes the Save branch.
            createAction.Results.Add(RuleHelper.CreateBasicMapping(MappingTargetType.Control, dataLabel.Guid.ToString(), MappingSourceType.SmartObjectProperty, iView.IDColumnName));
            Mapping UniqueNameMappingCreate = createAction.Parameters.Cast<Mapping>().FirstOrDefault(m => m.TargetID == "DisplayName");
            if (UniqueNameMappingCreate != null) createAction.Parameters.Remove(UniqueNameMappingCreate);

            createAction.Parameters.Add(RuleHelper.CreateBasicMapping(MappingTargetType.SmartObjectProperty, "DisplayName", MappingSourceType.Field, idPropertyField.Guid.ToString()));

            // The init rule is run again after the create; it finds the row by InstanceID and then
            // triggers Load.
            elseActionIfHandler.Actions.Add(RuleHelper.ExecuteAnotherRule(RuleType.View, getRule.DefinitionGuid));
            #endregion
            
            //Finally, set what the relative size of the component is:
            bodyGridLayout.Columns[0].Size = "25%";
            // Sets a 25%/75% split between the first two body columns, so the grid must have at
            // least two.
            bodyGridLayout.Columns[1].Size = "75%";
            #region Apply Standards



            ApplyStandards(true, false, ViewDefinition, iView);
            #endregion
            
            // Called after every control has been added, so the hidden labels and the picker are
            // included.
            RuleHelper.AddMissingSystemOnChangeControlEvents(RuleType.View, ViewDefinition.Guid, ViewDefinition.Controls, ViewDefinition.Events);
            // update the category field for this intermediateview
            _iView.Category = hn.Category + @"\Administration\Views";
        }

    }
}
