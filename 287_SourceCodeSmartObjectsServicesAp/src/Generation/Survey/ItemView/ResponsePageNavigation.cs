/*
 * Generates the survey's participant response page navigation item view: a five-column button and
 * label bar, plus the rules that track how far a participant has got through the survey pages.
 * Create builds the view and its body section, places controls in a grid, and registers the
 * parameters, buttons and save rule on an intermediate view record. A hidden label takes the last
 * saved page from the Participant SmartObject at load, and an expression derives the next page
 * from it. A separate unbound save rule writes that next page back. Create sets ViewDefinition and
 * reads _iApp, so the app's name, namespace, page count and Participant SmartObject must be in
 * place before it runs.
 */
using SourceCode.Forms.Authoring;
using SourceCode.Forms.Authoring.Eventing;
using SourceCode.Forms.Authoring.Filters;
using SourceCode.Forms.Authoring.Styling;
using SourceCode.SmartObjects.Services.AppWizard.Generation.Base;
using System;
using System.Collections.Generic;
using ViewType = SourceCode.Forms.Authoring.ViewType;
using Action = SourceCode.Forms.Authoring.Eventing.Action;
using ResultAction = SourceCode.Forms.Authoring.Eventing.ResultAction;
using ActionCollection = SourceCode.Forms.Authoring.Eventing.ActionCollection;
using Event = SourceCode.Forms.Authoring.Eventing.Event;
using Handler = SourceCode.Forms.Authoring.Eventing.Handler;
using Expression = SourceCode.Forms.Authoring.Filters.Expression;
using FunctionExpression = SourceCode.Forms.Authoring.Filters.FunctionExpression;
using PropertyExpression = SourceCode.Forms.Authoring.Filters.PropertyExpression;
using PropertyExpressionSourceType = SourceCode.Forms.Authoring.Filters.PropertyExpressionSourceType;
using ExpressionType = SourceCode.Forms.Authoring.Filters.ExpressionType;
using SourceCode.Forms.Utilities;


namespace SourceCode.SmartObjects.Services.AppWizard.Generation.Survey.ItemView
{
    /// <summary>
    /// Builds one view definition per call to Create, working through helpers and the
    /// ViewDefinition, _iApp and _iView members of ItemViewBase.
    /// </summary>
    class ResponsePageNavigation : ItemViewBase
    {
        /// <summary>
        /// Passes the app creator to the base class, which supplies _iApp and the generation
        /// helpers.
        /// </summary>
        internal ResponsePageNavigation(AppCreator appCreator) : base(appCreator) { }
        /// <summary>
        /// Each call replaces ViewDefinition, so calling Create twice builds a second view rather
        /// than changing the first.
        /// </summary>
        public override void Create()
        {
            // View Activity
            string ItemViewName = "ResponsePageNavigation";
            // The title is also the view's short title, and it is compared with the app display
            // name so the name does not say it twice.
            string ItemViewTitleName = "Participant Response Page Navigation";
            // Prefixes the app display name unless it equals the title; for example, "Staff
            // Survey" gives "Staff Survey Participant Response Page Navigation View", while an app
            // named exactly like the title gives "Participant Response Page Navigation View".
            string ItemViewDisplayName = (_iApp.DisplayName != ItemViewTitleName ? _iApp.DisplayName + " " : "") + ItemViewTitleName + " View";
            // The full system name has the pattern
            // NameSpace.SystemName.ItemView.ResponsePageNavigation, and it names both the view and
            // its view control.
            string ItemViewNameFull = _iApp.NameSpace + "." + _iApp.SystemName + ".ItemView." + ItemViewName;
            ViewDefinition = new View(ItemViewNameFull, ItemViewTitleName);
            ViewDefinition.DisplayName = ItemViewDisplayName;

            // Setup all types of items and controls that will be used on the view
            Control viewControl = ControlCreator.CreateViewControl(ItemViewNameFull, ItemViewDisplayName);
            // The view control shares the view's Guid so the control and the definition refer to
            // the same object.
            viewControl.SetGuid(ViewDefinition.Guid);
            ViewDefinition.Controls.Add(viewControl);
            ViewDefinition.Canvas.Layout = new SectionLayout();
            // The body section is the only section added to the canvas, and it holds all visible
            // content.
            Section sectionForm = ((SectionLayout)ViewDefinition.Canvas.Layout).Sections.Add(SectionType.Body);
            sectionForm.Layout = new FlowLayout();
            Control sectionFormControl = new Control("Body Section", "Section");
            sectionFormControl.Properties.Add("Type", "Body");
            sectionFormControl.Properties.Add("ControlName", sectionFormControl.Name);
            // The section control takes the section's Guid, which ties the control to the layout
            // section it represents.
            sectionFormControl.SetGuid(sectionForm.Guid);
            ViewDefinition.Controls.Add(sectionFormControl);

            // Create Grid Layout  for controls
            GridLayout navigationGrid = ControlCreator.CreateGridControl(ItemViewName, 5, 1, ViewDefinition.Controls,
                    ((SectionLayout)ViewDefinition.Canvas.Layout).Body.Items);
            // Reads the grid back as the first item of the body flow layout, so the grid must be
            // the first item added there for these casts and column sizes to hit it.
            FlowLayout formLayout = (FlowLayout)sectionForm.Layout;
            ((GridLayout)formLayout.Items[0]).Columns[0].Size = "24.25%";
            ((GridLayout)formLayout.Items[0]).Columns[1].Size = "24.25%";
            ((GridLayout)formLayout.Items[0]).Columns[2].Size = "3%";
            ((GridLayout)formLayout.Items[0]).Columns[3].Size = "24.25%";
            ((GridLayout)formLayout.Items[0]).Columns[4].Size = "24.25%";

            // Create IntermediateView
            AppComponentType componentType = AppComponentType.AppSurveyParticipant; // Participant Table only holds participant level data
            // The intermediate view records parameter, control and event ids by name alongside the
            // view definition.
            IntermediateView intermediateView = CreateIntermediateView(ViewDefinition, componentType);
            // Each parameter is added to the view and its Guid is stored under the same name;
            // ParticipantID, PageIndicator and CurrentPageNumber are all strings that default to
            // empty.
            intermediateView.ParameterDefinitionIds.Add("ParticipantID", ViewDefinition.Parameters.Add("ParticipantID", ParameterDataType.String, "").Guid);
            intermediateView.ParameterDefinitionIds.Add("PageIndicator", ViewDefinition.Parameters.Add("PageIndicator", ParameterDataType.String, "").Guid);
            intermediateView.ParameterDefinitionIds.Add("CurrentPageNumber", ViewDefinition.Parameters.Add("CurrentPageNumber", ParameterDataType.String, "").Guid);
            // Records the view as a read-only standard item view with no SmartObject and an empty
            // list.
            StoreDetailsNoSmartObject(ViewDefinition, intermediateView, componentType, ViewType.ItemReadonly, ViewSubType.ItemStandard,
                ItemViewDisplayName, ItemViewNameFull, ItemViewName, new List<string>());

            // Setup navigation controls
            Control previousButtonControl = ControlCreator.CreateButton("Previous Button", "Previous");
            // Only the four buttons are registered by name on the intermediate view; the labels
            // are referenced only through their Guids inside this method.
            intermediateView.ControlDefinitionIds.Add(previousButtonControl.Name, previousButtonControl.Guid);
            ViewDefinition.Controls.Add(previousButtonControl);
            // Column 0 holds the Previous button, which the load rules relabel "Close" on the
            // first or only page.
            ControlCreator.AddControlToGrid(0, 0, previousButtonControl, navigationGrid);

            // The labels pass true for visible controls, while the three hidden labels pass false;
            // the hidden ones carry values for the expression and rules.
            Control pageTextDataLabel = ControlCreator.CreateDataLabel("Page Text Data Label", true);
            RuleHelper.OverwriteProperty("Text", "Page:", pageTextDataLabel.Properties);
            ViewDefinition.Controls.Add(pageTextDataLabel);
            ControlCreator.AddControlToGrid(1, 0, pageTextDataLabel, navigationGrid);
            // Only cells 1 and 4 get centred alignment; the current page label aligns itself left
            // instead.
            navigationGrid.Rows[0].Cells[1].Styles.Add(new Style { TextAlign = TextAlign.Center });

            // Gets its text at load from the CurrentPageNumber query string value.
            Control currentPageDataLabel = ControlCreator.CreateDataLabel("CurrentPage Data Label", true);
            currentPageDataLabel.Styles.Add(new Style { TextAlign = TextAlign.Left });
            ViewDefinition.Controls.Add(currentPageDataLabel);
            ControlCreator.AddControlToGrid(2, 0, currentPageDataLabel, navigationGrid);

            // Of Text Data Label
            Control ofTotalPagesDataLabel = ControlCreator.CreateDataLabel("OfTotalPages Data Label", true);
            // The total page count is fixed into the label text when the view is generated, not
            // read at runtime.
            RuleHelper.OverwriteProperty("Text", "of     " + _iApp.TotalPages + ".", ofTotalPagesDataLabel.Properties);
            ViewDefinition.Controls.Add(ofTotalPagesDataLabel);
            ControlCreator.AddControlToGrid(3, 0, ofTotalPagesDataLabel, navigationGrid);

            // Holds the last page the participant saved, filled at load from the LastFormSaved
            // field and defaulted to 1 when empty.
            Control hiddenLastSavedDataLabel = ControlCreator.CreateDataLabel("hidden LastSaved Data Label", false);
            ViewDefinition.Controls.Add(hiddenLastSavedDataLabel);
            ControlCreator.AddControlToGrid(3, 0, hiddenLastSavedDataLabel, navigationGrid);

            // Holds the total page count as text so the expression can compare against it as a
            // number.
            Control hiddenMaxPageNumberDataLabel = ControlCreator.CreateDataLabel("hidden MaxPageNumber Data Label", false);
            ViewDefinition.Controls.Add(hiddenMaxPageNumberDataLabel);
            ControlCreator.AddControlToGrid(3, 0, hiddenMaxPageNumberDataLabel, navigationGrid);
            RuleHelper.OverwriteProperty("Text", _iApp.TotalPages.ToString(), hiddenMaxPageNumberDataLabel.Properties);

            // Its value comes only from the Set Page Number expression below.
            Control hiddenNextPageDataLabel = ControlCreator.CreateDataLabel("hidden NextPage Data Label", false);
            ViewDefinition.Controls.Add(hiddenNextPageDataLabel);
            ControlCreator.AddControlToGrid(3, 0, hiddenNextPageDataLabel, navigationGrid);
            navigationGrid.Rows[0].Cells[4].Styles.Add(new Style { TextAlign = TextAlign.Center });

            // The three action buttons all go in column 4 and start invisible.
            Control saveDraftButtonControl = ControlCreator.CreateButton("Save Button", "Save as Draft");
            intermediateView.ControlDefinitionIds.Add(saveDraftButtonControl.Name, saveDraftButtonControl.Guid);
            RuleHelper.OverwriteProperty("IsVisible", "false", saveDraftButtonControl.Properties);
            ViewDefinition.Controls.Add(saveDraftButtonControl);
            ControlCreator.AddControlToGrid(4, 0, saveDraftButtonControl, navigationGrid);

            Control nextButtonControl = ControlCreator.CreateButton("Next Button", "Next");
            intermediateView.ControlDefinitionIds.Add(nextButtonControl.Name, nextButtonControl.Guid);
            RuleHelper.OverwriteProperty("IsVisible", "false", nextButtonControl.Properties);
            ViewDefinition.Controls.Add(nextButtonControl);
            ControlCreator.AddControlToGrid(4, 0, nextButtonControl, navigationGrid);

            // A single-space label placed in column 4 between the Next and Submit buttons.
            Control spacerDataLabel = ControlCreator.CreateDataLabel("Spacer Data Label", true);
            RuleHelper.OverwriteProperty("Text", " ", spacerDataLabel.Properties);
            ViewDefinition.Controls.Add(spacerDataLabel);
            ControlCreator.AddControlToGrid(4, 0, spacerDataLabel, navigationGrid);

            Control submitButtonControl = ControlCreator.CreateButton("Submit Button", "Submit");
            intermediateView.ControlDefinitionIds.Add(submitButtonControl.Name, submitButtonControl.Guid);
            RuleHelper.OverwriteProperty("IsVisible", "false", submitButtonControl.Properties);
            ViewDefinition.Controls.Add(submitButtonControl);
            ControlCreator.AddControlToGrid(4, 0, submitButtonControl, navigationGrid);
            #region Set Page Number Control Expression
            // Builds If(LastSaved < MaxPage, LastSaved + 1, MaxPage), so the next page never goes
            // past the last page.
            FunctionExpression setPageNumFuncIf = new FunctionExpression("If");
            FunctionExpression setPageNumFuncLessThan = new FunctionExpression("LessThan");
            setPageNumFuncIf.Parameters.Add(setPageNumFuncLessThan);
            setPageNumFuncLessThan.Parameters.Add(new PropertyExpression(PropertyExpressionSourceType.Control,
                hiddenLastSavedDataLabel.Guid.ToString(), ExpressionType.Number));
            setPageNumFuncLessThan.Parameters.Add(new PropertyExpression(PropertyExpressionSourceType.Control,
                hiddenMaxPageNumberDataLabel.Guid.ToString(), ExpressionType.Number));
            // Worked example: last saved 2 of 5 gives 3; last saved 5 of 5 fails the test and
            // gives 5.
            FunctionExpression setPageNumFuncPlus = new FunctionExpression("Plus");
            setPageNumFuncIf.Parameters.Add(setPageNumFuncPlus);

            setPageNumFuncPlus.Parameters.Add(new PropertyExpression(PropertyExpressionSourceType.Control,
                hiddenLastSavedDataLabel.Guid.ToString(), ExpressionType.Number));
            // The constant 1 is supplied as a string value expression and added to the number read
            // from the last saved label.
            setPageNumFuncPlus.Parameters.Add(RuleHelper.StringValueExpression("1"));
            setPageNumFuncIf.Parameters.Add(new PropertyExpression(PropertyExpressionSourceType.Control,
                hiddenMaxPageNumberDataLabel.Guid.ToString(), ExpressionType.String));

            // Registering the expression on the view and binding it to the hidden next page label
            // keeps that label recalculated from the other two.
            ControlExpression setPageNumExpression = new ControlExpression("Set Page Number", setPageNumFuncIf);
            ViewDefinition.Expressions.Add(setPageNumExpression);
            hiddenNextPageDataLabel.Expression = setPageNumExpression;
            #endregion
            #region [ViewRule Load] on Save

            // Get Smart Object
            IntermediateSmartObject ParticipantSmartObject = _iApp.GetSmartObjectByObjectName("Participant");
            // An unbound rule does not fire by itself; it runs only through the init event wiring
            // further down.
            Event loadEvent = RuleHelper.NewUnboundRule(RuleType.View, "viewrule Load", ViewDefinition.Name, ViewDefinition.Guid);
            ViewDefinition.Events.Add(loadEvent);

            // First step of the load rule: fetch the participant row and copy its LastFormSaved
            // into the hidden last saved label.
            ActionCollection loadViewCollection = RuleHelper.GetOrAddLastConditionlessHandler(RuleType.View, loadEvent).Actions;
            // The lookup maps the SmartObject's ID column from the same-named query string value,
            // and maps HeaderID from the InstanceID query string value.
            loadViewCollection.Add(RuleHelper.ExecuteSmartObjectMethod(RuleType.View, "GetList", ParticipantSmartObject.Guid,
                    new List<Mapping>() {
                    RuleHelper.CreateBasicMapping(MappingTargetType.Property, ParticipantSmartObject.IDColumn, MappingSourceType.QueryString, ParticipantSmartObject.IDColumn),
                    RuleHelper.CreateBasicMapping(MappingTargetType.Property, "HeaderID", MappingSourceType.QueryString, "InstanceID")},
                    new List<Mapping>() { RuleHelper.CreateBasicMapping(MappingTargetType.Control, hiddenLastSavedDataLabel.Guid.ToString(), MappingSourceType.Field, "LastFormSaved")
                }));

            Handler loadViewResultSuccessHandler = RuleHelper.NewIfHandler(RuleType.View);
            loadEvent.Handlers.Add(loadViewResultSuccessHandler);
            // When GetList returned no value for the label, it is set to 1, so the next page
            // expression starts from page 1 rather than an empty value.
            loadViewResultSuccessHandler.Conditions.Add(RuleHelper.IfControlNotSpecified(RuleType.View,
                hiddenLastSavedDataLabel.Guid));

            loadViewResultSuccessHandler.Actions.Add(
                RuleHelper.TransferData(RuleType.View, ViewDefinition.Guid,
                RuleHelper.CreateValueMapping(MappingTargetType.Control, hiddenLastSavedDataLabel.Guid.ToString(), "1")));
            #endregion
            #region [ViewRule Load] Event Handling

            Handler setPageNumIf = RuleHelper.NewIfHandler(RuleType.View);
            loadEvent.Handlers.Add(setPageNumIf);
            setPageNumIf.Conditions.Add(RuleHelper.IfParameterHasSpecificValue(RuleType.View, "PageIndicator", "Last"));

            // PageIndicator "First" and "Only" both turn the Previous button into a Close button,
            // since there is no earlier page to go back to.
            Handler setFirstPageOnlyNextHandler = RuleHelper.NewIfHandler(RuleType.View);
            loadEvent.Handlers.Add(setFirstPageOnlyNextHandler);
            setFirstPageOnlyNextHandler.Conditions.Add(RuleHelper.IfParameterHasSpecificValue(RuleType.View, "PageIndicator", "First"));

            Mapping closeTextMapping = RuleHelper.CreateValuePathMapping(MappingTargetType.ControlProperty, "Text", "Button", previousButtonControl.Guid.ToString(), "Close");
            setFirstPageOnlyNextHandler.Actions.Add(
                RuleHelper.SetControlProperties(RuleType.View, ViewDefinition.Guid, previousButtonControl.Guid,
                new List<Mapping>() {
                closeTextMapping
                }));

            Handler onlyOnePageHandler = RuleHelper.NewIfHandler(RuleType.View);
            loadEvent.Handlers.Add(onlyOnePageHandler);
            onlyOnePageHandler.Conditions.Add(RuleHelper.IfParameterHasSpecificValue(RuleType.View, "PageIndicator", "Only"));
            // Uses a clone so each SetControlProperties action owns its own mapping instance
            // instead of sharing one object.
            onlyOnePageHandler.Actions.Add(
                RuleHelper.SetControlProperties(RuleType.View, ViewDefinition.Guid, previousButtonControl.Guid,
                new List<Mapping>() {
                closeTextMapping.Clone<Mapping>()
                }));


            // Copies CurrentPageNumber from the query string into the visible page label, using a
            // conditionless handler fetched after the If handlers were added.
            ActionCollection loadActionsCollection =
                RuleHelper.GetOrAddLastConditionlessHandler(RuleType.View, loadEvent).Actions;
            loadActionsCollection.Add(
                RuleHelper.TransferData(RuleType.View, ViewDefinition.Guid,
                RuleHelper.CreateBasicMapping(MappingTargetType.Control, currentPageDataLabel.Guid.ToString(), MappingSourceType.QueryString, "CurrentPageNumber")));
            // Runs the load rule from the view's init event; without this link none of the load
            // logic would run.
            RuleHelper.GetOrAddLastConditionlessHandler(RuleType.View, RuleHelper.GetOrCreateInitEvent(RuleType.View, ViewDefinition.Name, ViewDefinition.Guid, ViewDefinition.Events))
                .Actions.Add(RuleHelper.ExecuteAnotherRule(RuleType.View, loadEvent.DefinitionGuid));
            #endregion
            #region [ViewRule Save] on Save Event

            // The save rule is also unbound and is registered by name on the intermediate view, so
            // it runs only when something invokes it by that reference.
            Event saveEvent = RuleHelper.NewUnboundRule(RuleType.View, "viewrule Save", ViewDefinition.Name, ViewDefinition.Guid);
            ViewDefinition.Events.Add(saveEvent);
            intermediateView.EventDefinitionIds.Add("viewrule Save", saveEvent.DefinitionGuid);

            // Saves only when the next page is not before the last saved page and a participant ID
            // is present; for example, last saved 3 of 5 gives next page 4 and saves 4.
            Handler saveViewIf = RuleHelper.NewIfHandler(RuleType.View);
            saveEvent.Handlers.Add(saveViewIf);

            // Save only when the next page is not before the last saved page and a participant ID was provided.
            saveViewIf.Conditions.Add(RuleHelper.IfAdvancedCondition(RuleType.View, new And(
                new GreaterThanEquals(new PropertyExpression(PropertyExpressionSourceType.Control, hiddenNextPageDataLabel.Guid.ToString(),
                     ExpressionType.Number), new PropertyExpression(PropertyExpressionSourceType.Control, hiddenLastSavedDataLabel.Guid.ToString(),
                     ExpressionType.Number)),
                new IsNotBlank(new PropertyExpression(PropertyExpressionSourceType.Filter, "ParticipantID", ExpressionType.String)))));

            // Writes the next page into LastFormSaved for the row keyed by the query string ID,
            // and maps no outputs back.
            saveViewIf.Actions.Add(
                RuleHelper.ExecuteSmartObjectMethod(RuleType.View, "Save", ParticipantSmartObject.Guid,
                new List<Mapping>() { RuleHelper.CreateBasicMapping(MappingTargetType.Property, ParticipantSmartObject.IDColumn, MappingSourceType.QueryString, ParticipantSmartObject.IDColumn), RuleHelper.CreateBasicMapping(MappingTargetType.Property, "LastFormSaved", MappingSourceType.Control, hiddenNextPageDataLabel.Guid.ToString()) },
                new List<Mapping>() { // No output assignements
                }));

            #endregion
            #region Enable/Disable ctrl on Save

            // Creates a rule that calls AddEnableOrDisableItems with false on all four buttons;
            // every button click runs it.
            Event enableDisableSave = AddEnableOrDisableItems(false, new List<Guid>() { nextButtonControl.Guid, previousButtonControl.Guid, saveDraftButtonControl.Guid, submitButtonControl.Guid }, ViewDefinition.Name, ViewDefinition.Guid);
            ViewDefinition.Events.Add(enableDisableSave);

            List<Control> controls = new List<Control>();
            controls.Add(nextButtonControl);
            controls.Add(previousButtonControl);
            controls.Add(saveDraftButtonControl);
            controls.Add(submitButtonControl);

            // Each button click shows a medium "Not Implemented" error message and then runs the
            // enable/disable rule.
            foreach (Control control in controls)
            {
                Event naviClickEvent = RuleHelper.WhenControlClicked(ViewDefinition.Guid, "When " + control.Name + " is Clicked", control.Guid, control.Name);
                ViewDefinition.Events.Add(naviClickEvent);

                String noImplementSrt = "Not Implemented";
                // The same text serves as caption, message and details, converted into the XML
                // mapping form the message action takes.
                string ErrorCaption = RuleHelper.SourceMappingToXml(noImplementSrt);
                string ErrorMessage = RuleHelper.SourceMappingToXml(noImplementSrt);
                string ErrorDetails = RuleHelper.SourceMappingToXml(new string[] { noImplementSrt });

                int abcIndex = RuleHelper.GetOrAddLastConditionlessHandler(RuleType.View, naviClickEvent).Actions.Add(
                    RuleHelper.ShowMessageRaw(RuleType.Form, RuleHelper.MessageBoxSize.Medium, RuleHelper.MessageBoxType.Error,
                    ErrorCaption, ErrorMessage, ErrorDetails));
                naviClickEvent.Handlers[abcIndex].Actions.Add(RuleHelper.ExecuteAnotherRule(RuleType.View, enableDisableSave.DefinitionGuid));
            }
            #endregion

            // Adds any system on-change control events that the view's controls do not yet have,
            // after all controls and events exist.
            RuleHelper.AddMissingSystemOnChangeControlEvents(RuleType.View, ViewDefinition.Guid, ViewDefinition.Controls, ViewDefinition.Events);

            // Files the generated view under the app's Views and Participant categories.
            _iView.Category = _iApp.FormatCategory(new CategoryType[] { CategoryType.Views, CategoryType.Participant });
        }

    }
}
