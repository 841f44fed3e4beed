/*
 * Builds a capture item view for one intermediate SmartObject of an approval app component and
 * wires its init, load and save rules. Create generates the view definition and an intermediate
 * view, then branches on the component type. The primary branch adds hidden data labels, a
 * reference-number expression, a load rule and a save rule that also records a formatted
 * reference. The secondary branch adds a load rule and a save rule that updates or creates
 * depending on which parameters are set. The primary save rule finds the hidden labels and the
 * expression by name in the intermediate view's id dictionaries, so
 * AddPrimaryViewDataLabelsAndExpression must run before AddPrimaryItemViewSaveRule.
 */
using SourceCode.Forms.Authoring;
using SourceCode.Forms.Authoring.Eventing;
using SourceCode.Forms.Authoring.Filters;
using SourceCode.Forms.Utilities;
using SourceCode.SmartObjects.Authoring;
using SourceCode.SmartObjects.Services.AppWizard.Generation.Base;
using System.Collections.Generic;
using System.Linq;

namespace SourceCode.SmartObjects.Services.AppWizard.Generation.DataApproval.ItemView
{
    /// <summary>
    /// Item view generator for both AppPrimary and AppSecondary components; the component's
    /// AppComponentType decides which rules Create adds.
    /// </summary>
    class PrimarySecondary : ItemViewBase
    {
        /// <summary>
        /// SmartObject the view is bound to; it supplies the friendly name, system name and ID
        /// column used throughout Create.
        /// </summary>
        protected IntermediateSmartObject _iSmartObject;
        /// <summary>
        /// Component that owns the view; its AppComponentType selects the primary or secondary
        /// branch in Create.
        /// </summary>
        protected IntermediateAppComponent _iAppComponent;

        internal PrimarySecondary(AppCreator appCreator, IntermediateAppComponent iAppComponent, IntermediateSmartObject iSmartObject) : base(appCreator)
        {
            _iAppComponent = iAppComponent;
            _iSmartObject = iSmartObject;
        }

        public override void Create()
        {
            // The display name is prefixed only when it differs from the friendly name:
            // DisplayName "Expenses" and FriendlyName "Line Item" give "Expenses Line Item View",
            // while two equal names give just "Line Item View".
            var viewName = (hn.DisplayName != _iSmartObject.FriendlyName ? hn.DisplayName + " " : "") + _iSmartObject.FriendlyName + " View";
            // System name is hn.NameSpace, hn.SystemName, "ItemView" and the friendly name with
            // every Constants.RegexWhiteSpace match removed, joined by dots; for example "Line
            // Item" becomes the last segment "LineItem".
            var viewSysName = hn.NameSpace + "." + hn.SystemName + ".ItemView." + Constants.RegexWhiteSpace.Replace(_iSmartObject.FriendlyName, "");
            ViewGenerator viewGen = new ViewGenerator(SourceCode.Forms.Authoring.ViewType.Capture, ViewCreationOption.SubmitActions, null);
            // Runs before GenerateView because the generator is consumed there; exclusions added
            // afterwards would not affect the generated controls.
            ExcludeInternalProperties(viewGen, _iSmartObject);
            ViewDefinition = GenerateView(viewGen, viewName, viewSysName, _iSmartObject.SystemName);
            // Description controls are added to the generated controls and canvas before the
            // intermediate view is built, so they are included when its ids are recorded.
            AddDescriptionControls(_iSmartObject, ViewDefinition.Controls, ViewDefinition.Canvas);
            // The intermediate view holds the name-to-Guid dictionaries (controls, parameters,
            // events, expressions) that the rule-building code below looks up by name.
            IntermediateView iView = ViewBase.CreateIntermediateView(ViewDefinition, _iAppComponent);
            AppComponentType compType = _iAppComponent.AppComponentType;
            // Only AppPrimary and AppSecondary are handled here; any other component type skips
            // StoreDetails and the extra parameters.
            switch (compType)
            {
                case AppComponentType.AppPrimary:
                    // Primary items are stored with the ItemPrimary subtype and get no view
                    // parameters here.
                    StoreDetails(ViewDefinition, iView, compType, _iSmartObject, Base.ViewType.Item, ViewSubType.ItemPrimary, viewSysName);
                    break;

                case AppComponentType.AppSecondary:
                    // Secondary items are stored with the ItemStandard subtype and also receive
                    // parent-relative parameters.
                    StoreDetails(ViewDefinition, iView, compType, _iSmartObject, Base.ViewType.Item, ViewSubType.ItemStandard, viewSysName);
                    AddRelativeParameters(ViewDefinition, compType, iView, _iSmartObject);
                    // Adds a Number view parameter named after the ID column and records its Guid
                    // under that name; the secondary save rule tests whether this parameter is set
                    // to choose between Save and Create.
                    iView.ParameterDefinitionIds.Add(_iSmartObject.IDColumn, ViewDefinition.Parameters.Add(_iSmartObject.IDColumn, ParameterDataType.Number, "").Guid);
                    break;
            }
            // The validation group combines the controls that take validation with the ids of the
            // required controls.
            iView.ValidationGroup = RuleHelper.NewValidationGroup(RuleHelper.GetValidationControls(ViewDefinition.Controls), iView.RequiredControlIds);
            // Fetches the view's init event or creates one, so the loops below and the load-rule
            // wiring have a rule to attach to.
            Event initEvent = RuleHelper.GetOrCreateInitEvent(RuleType.View, ViewDefinition.Name, ViewDefinition.Guid, ViewDefinition.Events);

            // For every action in every init handler, checks each lookup SmartObject: if the
            // action targets the control bound to that lookup's ID column, the list is sorted
            // ascending by SortBy and an IsDeleted=false parameter mapping is added. The key check
            // comes first so the indexer is never used for a column that has no control.
            foreach (Handler handler in initEvent.Handlers)
                foreach (Action action in handler.Actions)
                    foreach (var intSmo in hn.GetAppComponent(AppComponentType.AppLookup).IntermediateSmartObjects)
                        if (iView.ControlDefinitionIds.Keys.Contains(intSmo.IDColumn) && action.ControlGuid == iView.ControlDefinitionIds[intSmo.IDColumn])
                        {
                            RuleHelper.SortBy(action.Properties, PropertyExpressionSourceType.VIEW, "SortBy", SourceCode.Forms.Authoring.Filters.SortDirection.ASC);
                            action.Parameters.Add(RuleHelper.CreateIsDeletedMapping(false));
                        }

            if (compType == AppComponentType.AppPrimary)
            {
                //Hidden Data Labels
                AddPrimaryViewDataLabelsAndExpression(ViewDefinition, _iSmartObject, iView);

                //Item View Load Rule
                Event loadRule = AddItemViewLoadRule(iView, compType);
                // The load rule must be added to the view's events before the init rule references
                // it by DefinitionGuid.
                ViewDefinition.Events.Add(loadRule);
                // Assumes AddItemViewLoadRule returns a rule whose first handler has at least one
                // action; result mappings are appended to that action.
                Action loadMethod = loadRule.Handlers[0].Actions[0];
                // Field-bound controls receive their field's value. The one unbound control whose
                // ControlName property is "hidden formatted referenceid Data Label" receives the
                // ApplicationReference field, which depends on the hidden labels being added
                // earlier in this branch.
                foreach (SourceCode.Forms.Authoring.Control c in ViewDefinition.Controls)
                {
                    if (c.Field != null)
                        loadMethod.Results.Add(RuleHelper.CreateBasicMapping(MappingTargetType.CONTROL, c.Guid.ToString(), MappingSourceType.FIELD, c.Field.FieldName));
                    // app reference
                    else if (c.Properties.Cast<Property>().Any(prop => prop.Name == "ControlName" && prop.Value == "hidden formatted referenceid Data Label"))
                        loadMethod.Results.Add(RuleHelper.CreateBasicMapping(MappingTargetType.CONTROL, c.Guid.ToString(), MappingSourceType.FIELD, "ApplicationReference"));
                }

                // Appends an "execute rule" action to the last handler of the init event that has
                // no conditions, so the load rule runs when the view initialises.
                RuleHelper.GetOrAddLastConditionlessHandler(RuleType.View, initEvent).Actions.Add(RuleHelper.ExecuteAnotherRule(RuleType.View, loadRule.DefinitionGuid));

                //Item View Save Rule
                ViewDefinition.Events.Add(AddPrimaryItemViewSaveRule(ViewDefinition, iView, compType));
            }
            else if (compType == AppComponentType.AppSecondary)
            {
                //Item View Load Rule
                Event loadRule = AddItemViewLoadRule(iView, compType);
                ViewDefinition.Events.Add(loadRule);


                // The load rule is chained into the first init handler only when one exists;
                // otherwise it is added to the view but not called from init.
                if (initEvent != null && initEvent.Handlers.Count > 0)
                    RuleHelper.ExecuteAnotherRule(RuleType.View, loadRule.DefinitionGuid, initEvent.Handlers[0]);
                
                // Secondary save rule with two conditional handlers. For example, with parent
                // mapping "OrderID" and ID column "LineID": if both are set, Save runs; if OrderID
                // is set and LineID is not, Create runs; if OrderID is missing, neither runs.
                Event saveRuleMain = RuleHelper.NewUnboundRule(RuleType.View, "viewrule Save", iView.SystemName, iView.Guid);
                ViewDefinition.Events.Add(saveRuleMain);
                // Registered under "viewrule Save" so other generated rules can find it by name.
                iView.EventDefinitionIds.Add("viewrule Save", saveRuleMain.DefinitionGuid);
                int handlerIndex = saveRuleMain.Handlers.Add(RuleHelper.NewIfHandler(RuleType.View));

                foreach (string obj in iView.ParentObjectMappingNames)
                    saveRuleMain.Handlers[handlerIndex].Conditions.Add(RuleHelper.IfParameterSpecified(RuleType.View, obj));
                // The update handler also requires the ID parameter, which marks an existing
                // record.
                saveRuleMain.Handlers[handlerIndex].Conditions.Add(RuleHelper.IfParameterSpecified(RuleType.View, iView.IDColumnName));

                // The internal Save method targets this view's definition Guid; its parameter
                // mappings are filled from the matching source below.
                Action saveMethod = RuleHelper.ExecuteInternalMethod(RuleType.View, "Save", ViewDefinition.Guid);
                saveRuleMain.Handlers[handlerIndex].Actions.Add(saveMethod);

                // Only the foreground source bound to this SmartObject supplies fields, so
                // background or related sources add no mappings.
                foreach (Source source in ViewDefinition.Sources)
                    if (source.SourceID == iView.ISmartObject.Guid.ToString() && source.ContextType == ViewSourceContextType.Foreground)
                        AddSaveMethodMappings(source.Fields, iView.ParameterDefinitionIds, saveMethod.Parameters);

                // The second handler is the create path: the same parent conditions, but the ID
                // parameter must be unset.
                handlerIndex = saveRuleMain.Handlers.Add(RuleHelper.NewIfHandler(RuleType.View));
                foreach (string obj in iView.ParentObjectMappingNames)
                    saveRuleMain.Handlers[handlerIndex].Conditions.Add(RuleHelper.IfParameterSpecified(RuleType.View, obj));
                saveRuleMain.Handlers[handlerIndex].Conditions.Add(RuleHelper.IfParameterNotSpecified(RuleType.View, iView.IDColumnName));
                #region Create
                Action createMethod = RuleHelper.ExecuteInternalMethod(RuleType.View, "Create", ViewDefinition.Guid);
                saveRuleMain.Handlers[handlerIndex].Actions.Add(createMethod);

                foreach (Source source in ViewDefinition.Sources)
                    if (source.SourceID == iView.ISmartObject.Guid.ToString() && source.ContextType == ViewSourceContextType.Foreground)
                        AddCreateMethodMappings(source.Fields, iView.ParameterDefinitionIds, createMethod.Parameters, createMethod.Results, iView.IDColumnName);
                #endregion
            }

            // Sets the body grid to a 25/75 split, presumably label column then input column; this
            // assumes the grid has at least two columns.
            GridLayout iGridLayout = ViewBase.GetBodyGridLayout(ViewDefinition.Canvas);
            iGridLayout.Columns[0].Size = "25%";
            iGridLayout.Columns[1].Size = "75%";

            //Finish
            ApplyStandards(true, false, ViewDefinition, iView);
            // Runs after every control, including the hidden labels, has been added, so each
            // control that lacks a system on-change event gets one.
            RuleHelper.AddMissingSystemOnChangeControlEvents(RuleType.View, ViewDefinition.Guid, ViewDefinition.Controls, ViewDefinition.Events);
            // Places the view under the app's Views category as a backslash-separated path.
            iView.Category = hn.Category + @"\Views";
        }

        /// <summary>
        /// Adds three hidden text data labels and an expression that builds the formatted reference
        /// number. The raw id label receives the number created by the reference SmartObject. The
        /// abbreviation label receives the setting value. The formatted label receives the
        /// expression result, which the save and load rules read and write.
        /// </summary>
        protected static void AddPrimaryViewDataLabelsAndExpression(View GeneratedItemView, IntermediateSmartObject intermediateSmartObject, IntermediateView intermediateView)
        {
            Control hiddenReferenceId = new Control();
            hiddenReferenceId.Name = "hidden raw referenceid Data Label";
            hiddenReferenceId.Type = "DataLabel";
            hiddenReferenceId.Properties.Add("ControlName", "hidden raw referenceid Data Label");
            hiddenReferenceId.Properties.Add("DataType", "Text");
            hiddenReferenceId.Properties.Add("LiteralVal", "false");
            hiddenReferenceId.Properties.Add("Width", "60");
            hiddenReferenceId.Properties.Add("IsVisible", "false");
            // The control names double as dictionary keys; the save rule and Create's load loop
            // rely on these exact strings.
            intermediateView.ControlDefinitionIds.Add("hidden raw referenceid Data Label", hiddenReferenceId.Guid);

            Control hiddenAppAbbreviation = new Control();
            hiddenAppAbbreviation.Name = "hidden app abbreviation Data Label";
            hiddenAppAbbreviation.Type = "DataLabel";
            hiddenAppAbbreviation.Properties.Add("ControlName", "hidden app abbreviation Data Label");
            hiddenAppAbbreviation.Properties.Add("DataType", "Text");
            hiddenAppAbbreviation.Properties.Add("LiteralVal", "false");
            hiddenAppAbbreviation.Properties.Add("Width", "60");
            hiddenAppAbbreviation.Properties.Add("IsVisible", "false");
            intermediateView.ControlDefinitionIds.Add("hidden app abbreviation Data Label", hiddenAppAbbreviation.Guid);

            Control hiddenAppReferenceNumber = new Control();
            hiddenAppReferenceNumber.Name = "hidden formatted referenceid Data Label";
            hiddenAppReferenceNumber.Type = "DataLabel";
            hiddenAppReferenceNumber.Properties.Add("ControlName", "hidden formatted referenceid Data Label");
            hiddenAppReferenceNumber.Properties.Add("DataType", "Text");
            hiddenAppReferenceNumber.Properties.Add("LiteralVal", "false");
            hiddenAppReferenceNumber.Properties.Add("Width", "60");
            hiddenAppReferenceNumber.Properties.Add("IsVisible", "false");
            intermediateView.ControlDefinitionIds.Add("hidden formatted referenceid Data Label", hiddenAppReferenceNumber.Guid);

            // Controls are added to the view's control collection and also placed on the canvas
            // below; both steps are needed for them to be part of the view layout.
            GeneratedItemView.Controls.Add(hiddenReferenceId);
            GeneratedItemView.Controls.Add(hiddenAppAbbreviation);
            GeneratedItemView.Controls.Add(hiddenAppReferenceNumber);
            // Uses the first standard section. First throws if there is none, and the casts assume
            // the layout is section > flow > grid > flow.
            Section standardSection = ((SectionLayout)GeneratedItemView.Canvas.Layout).Sections.Cast<Section>().First(sec => sec.SectionType == SectionType.StandardSection);
            // Reaches the flow inside the first cell of the first row of the grid held by the
            // section's first flow item; the hidden labels are appended there.
            FlowItemCollection items = ((FlowLayout)((GridLayout)(standardSection.Layout as FlowLayout).Items[0].Layout).Rows[0].Cells[0].Layout).Items;
            items.AddControl(hiddenReferenceId);
            items.AddControl(hiddenAppAbbreviation);
            items.AddControl(hiddenAppReferenceNumber);

            // The expression is Concatenate(abbreviation, "-", PadLeft(rawId, "0", "7")).
            // Abbreviation "EXP" and raw id "42" would give "EXP-0000042", the id padded with
            // zeros to seven characters.
            FunctionExpression expressionFunction = new FunctionExpression("Concatenate");
            expressionFunction.Parameters.Add(new PropertyExpression(PropertyExpressionSourceType.CONTROL, hiddenAppAbbreviation.Guid.ToString()));
            expressionFunction.Parameters.Add(RuleHelper.StringValueExpression("-"));
            FunctionExpression subFunction = new FunctionExpression("PadLeft");
            expressionFunction.Parameters.Add(subFunction);
            subFunction.Parameters.Add(new PropertyExpression(PropertyExpressionSourceType.CONTROL, hiddenReferenceId.Guid.ToString()));
            subFunction.Parameters.Add(RuleHelper.StringValueExpression("0"));
            subFunction.Parameters.Add(RuleHelper.StringValueExpression("7"));
            ControlExpression control = new ControlExpression("Build App Reference Number", expressionFunction);
            GeneratedItemView.Expressions.Add(control);
            // Registered as "Build App Reference Number" so the save rule's transfer action can
            // target this expression's Guid.
            intermediateView.ExpressionDefinitionIds.Add("Build App Reference Number", control.Guid);
        }

        /// <summary>
        /// Builds the primary save rule with two handlers keyed on the InstanceID parameter: update
        /// when it is set, create when it is not. It returns the rule without adding it to the
        /// view; the caller does that.
        /// </summary>
        protected Event AddPrimaryItemViewSaveRule(View generatedItemView, IntermediateView iView, AppComponentType appCompType)
        {
            Event saveRule = RuleHelper.NewUnboundRule(RuleType.View, "viewrule Save", generatedItemView.Name, generatedItemView.Guid);
            #region Update
            int addAt = saveRule.Handlers.Add(RuleHelper.NewIfHandler(RuleType.View));
            // An existing record is identified by the InstanceID view parameter being specified.
            saveRule.Handlers[addAt].Conditions.Add(RuleHelper.IfParameterSpecified(RuleType.View, "InstanceID"));
            Action updateMethod = RuleHelper.ExecuteInternalMethod(RuleType.View, "Save", iView.Guid);
            saveRule.Handlers[addAt].Actions.Add(updateMethod);
            // Update mappings come only from fields of the foreground source bound to this
            // SmartObject.
            foreach (Source source in generatedItemView.Sources)
                if (source.SourceID == iView.ISmartObject.Guid.ToString() && source.ContextType == ViewSourceContextType.Foreground)
                    foreach (Field field in source.Fields)
                        switch (field.FieldName)
                        {
                            // Modified-by and modified-on fields take the current user and current
                            // date system values, not the field contents.
                            case Constants.ModifiedByUniqueName:
                                updateMethod.Parameters.Add(RuleHelper.CreateBasicMapping(MappingTargetType.PARAMETER, field.FieldName, MappingSourceType.CONSTANT, SystemVariable.CurrentUserFQN.ToString()));
                                break;
                            case Constants.ModifiedByDisplayName:
                                updateMethod.Parameters.Add(RuleHelper.CreateBasicMapping(MappingTargetType.PARAMETER, field.FieldName, MappingSourceType.CONSTANT, SystemVariable.CurrentUserDisplayName.ToString()));
                                break;
                            case Constants.ModifiedOn:
                                updateMethod.Parameters.Add(RuleHelper.CreateBasicMapping(MappingTargetType.PARAMETER, field.FieldName, MappingSourceType.CONSTANT, SystemVariable.CurrentDate.ToString()));
                                break;
                            // Status and workflow fields pass their current view-field values
                            // through unchanged.
                            case Constants.State:
                            case Constants.Stage:
                            case Constants.IsSubmitted:
                            case Constants.IsDeleted:
                            case Constants.ApprovalStatus:
                            case Constants.PendingApproval:
                                updateMethod.Parameters.Add(RuleHelper.CreateBasicMapping(MappingTargetType.PARAMETER, field.FieldName, MappingSourceType.VIEWFIELD, field.Guid.ToString()));
                                break;
                            default:
                                // Internal fields are skipped. The ID column takes the InstanceID
                                // parameter, and other fields take their view-field values.
                                if (!IsInternal(field.FieldName))
                                    if(field.FieldName == iView.IDColumnName)
                                        updateMethod.Parameters.Add(RuleHelper.CreateBasicMapping(MappingTargetType.PARAMETER, field.FieldName, MappingSourceType.METHOD, "InstanceID"));
                                    else
                                        updateMethod.Parameters.Add(RuleHelper.CreateBasicMapping(MappingTargetType.PARAMETER, field.FieldName, MappingSourceType.VIEWFIELD, field.Guid.ToString()));
                                break;
                        }
            #endregion
            #region Create
            // Create path: runs only when InstanceID is not specified.
            addAt = saveRule.Handlers.Add(RuleHelper.NewIfHandler(RuleType.View));
            saveRule.Handlers[addAt].Conditions.Add(RuleHelper.IfParameterNotSpecified(RuleType.View, "InstanceID"));
            Action createMethod = RuleHelper.ExecuteInternalMethod(RuleType.View, "Create", iView.Guid);
            foreach (Source source in generatedItemView.Sources)
                if (source.SourceID == iView.ISmartObject.Guid.ToString() && source.ContextType == ViewSourceContextType.Foreground)
                    foreach (Field field in source.Fields)
                        switch (field.FieldName)
                        {
                            // Both created and modified audit fields are stamped with the current
                            // user and date when a record is created.
                            case Constants.CreatedByUniqueName:
                            case Constants.ModifiedByUniqueName:
                                createMethod.Parameters.Add(RuleHelper.CreateBasicMapping(MappingTargetType.PARAMETER, field.FieldName, MappingSourceType.CONSTANT, SystemVariable.CurrentUserFQN.ToString()));
                                break;
                            case Constants.CreatedByDisplayName:
                            case Constants.ModifiedByDisplayName:
                                createMethod.Parameters.Add(RuleHelper.CreateBasicMapping(MappingTargetType.PARAMETER, field.FieldName, MappingSourceType.CONSTANT, SystemVariable.CurrentUserDisplayName.ToString()));
                                break;
                            case Constants.CreatedOn:
                            case Constants.ModifiedOn:
                                createMethod.Parameters.Add(RuleHelper.CreateBasicMapping(MappingTargetType.PARAMETER, field.FieldName, MappingSourceType.CONSTANT, SystemVariable.CurrentDate.ToString()));
                                break;
                            // ApplicationReference is read from the formatted label, which the
                            // transfer action fills earlier in this handler.
                            case "ApplicationReference":
                                createMethod.Parameters.Add(RuleHelper.CreateBasicMapping(MappingTargetType.PARAMETER, field.FieldName, MappingSourceType.CONTROL, iView.ControlDefinitionIds["hidden formatted referenceid Data Label"].ToString()));
                                break;
                            case Constants.IsDeleted:
                                // New records always start with IsDeleted set to false.
                                createMethod.Parameters.Add(RuleHelper.CreateIsDeletedMapping(false));
                                break;
                            case Constants.State:
                            case Constants.Stage:
                            case Constants.IsSubmitted:
                            case Constants.ApprovalStatus:
                            case Constants.PendingApproval:
                                createMethod.Parameters.Add(RuleHelper.CreateBasicMapping(MappingTargetType.PARAMETER, field.FieldName, MappingSourceType.VIEWFIELD, field.Guid.ToString()));
                                break;
                            default:
                                // The ID column and hn.GetPrimaryIdName() are excluded from create
                                // inputs, along with internal fields.
                                if (!IsInternal(field.FieldName) && field.FieldName != iView.IDColumnName && field.FieldName != hn.GetPrimaryIdName())
                                    createMethod.Parameters.Add(RuleHelper.CreateBasicMapping(MappingTargetType.PARAMETER, field.FieldName, MappingSourceType.VIEWFIELD, field.Guid.ToString()));
                                break;
                        }
            // The created record's ID column value is written back to the InstanceID parameter;
            // the reference-record Save below reads it as AssociatedID.
            createMethod.Results.Add(RuleHelper.CreateBasicMapping(MappingTargetType.METHOD, "InstanceID", MappingSourceType.FIELD, iView.IDColumnName));

            #region References SmartObject gen number stuff
            // Calls Create on the reference SmartObject and maps its AppReferenceID into the raw
            // id label.
            Action generateAppReferenceNumberMethod = RuleHelper.ExecuteSmartObjectMethod(RuleType.View, "Create", hn.GetSmartObjectByType(AppComponentType.AppReference).Guid, new List<Mapping>(), new List<Mapping> { RuleHelper.CreateBasicMapping(MappingTargetType.CONTROL, iView.ControlDefinitionIds["hidden raw referenceid Data Label"].ToString(), MappingSourceType.FIELD, "AppReferenceID") });
            // Finds the app setting titled "App Reference Abbreviation" and uses its Guid as the
            // key for the setting Load below.
            System.Guid appReferenceAbbreviationGuid = hn.AppSettings.FirstOrDefault(s => s.Title == "App Reference Abbreviation").Guid;
            IntermediateSmartObject iSmartObjectSetting = hn.GetSmartObjectByType(AppComponentType.AppSetting);
            // Loads that setting record and puts its Value into the abbreviation label.
            Action getAppReferenceAbbreviationMethod = RuleHelper.ExecuteSmartObjectMethod(RuleType.View, "Load", iSmartObjectSetting.Guid, new List<Mapping> { RuleHelper.CreateValueMapping(MappingTargetType.PARAMETER, iSmartObjectSetting.IDColumn, appReferenceAbbreviationGuid.ToString()) }, new List<Mapping> { RuleHelper.CreateBasicMapping(MappingTargetType.CONTROL, iView.ControlDefinitionIds["hidden app abbreviation Data Label"].ToString(), MappingSourceType.FIELD, "Value") });
            // Evaluates the reference-number expression into the formatted label, which combines
            // the two labels filled above.
            Action transferAbbreviationControlToParam = RuleHelper.TransferData(RuleType.View, iView.Guid, RuleHelper.CreateBasicMapping(MappingTargetType.CONTROL, iView.ControlDefinitionIds["hidden formatted referenceid Data Label"].ToString(), MappingSourceType.EXPRESSION, iView.ExpressionDefinitionIds["Build App Reference Number"].ToString()));
            // Saves the reference record with the raw id, the new item's InstanceID as
            // AssociatedID, and the formatted label as Description.
            Action saveAppReferenceRecordMethod = RuleHelper.ExecuteSmartObjectMethod(RuleType.View, "Save", hn.GetSmartObjectByType(AppComponentType.AppReference).Guid, new List<Mapping> { RuleHelper.CreateBasicMapping(MappingTargetType.PARAMETER, "AppReferenceID", MappingSourceType.CONTROL, iView.ControlDefinitionIds["hidden raw referenceid Data Label"].ToString()), RuleHelper.CreateBasicMapping(MappingTargetType.PARAMETER, "AssociatedID", MappingSourceType.METHOD, "InstanceID"), RuleHelper.CreateBasicMapping(MappingTargetType.PARAMETER, "Description", MappingSourceType.CONTROL, iView.ControlDefinitionIds["hidden formatted referenceid Data Label"].ToString()) }, new List<Mapping>());

            // The order matters. Create reference, load abbreviation, build the formatted number,
            // create the item (which reads the formatted number), then save the reference (which
            // needs the InstanceID the item Create returns). Moving any step earlier would map
            // empty values.
            saveRule.Handlers[addAt].Actions.Add(generateAppReferenceNumberMethod);
            saveRule.Handlers[addAt].Actions.Add(getAppReferenceAbbreviationMethod);
            saveRule.Handlers[addAt].Actions.Add(transferAbbreviationControlToParam);
            saveRule.Handlers[addAt].Actions.Add(createMethod);
            saveRule.Handlers[addAt].Actions.Add(saveAppReferenceRecordMethod);
            #endregion
            #endregion
            // Registers the rule's DefinitionGuid under the rule's own RuleName property.
            iView.EventDefinitionIds.Add(saveRule.Properties["RuleName"], saveRule.DefinitionGuid);
            return saveRule;
        }
    }
}
