/*
 * Generates a read-only survey list view that shows, for one question, each answer choice with its
 * participant and response date, plus a footer that counts the rows. Create builds the view over
 * the survey reports SmartObject and adds QuestionID and AppNamespace parameters. It points the
 * default list method at GenerateSingleValueReport, relabels, reorders and sizes the columns, then
 * adds a load rule that calls that same method with the view parameters. Order matters: generated
 * events are cleared before the load rule is added, and standards and missing on-change events are
 * applied only after every control and rule exists.
 */
using SourceCode.Forms.Authoring;
using SourceCode.Forms.Authoring.Eventing;
using SourceCode.Forms.Authoring.Filters;
using SourceCode.Forms.Authoring.Styling;
using SourceCode.Forms.Utilities;
using System;
using System.Collections.Generic;
using SourceCode.SmartObjects.Services.AppWizard.Generation.Base;
using SourceCode.SmartObjects.Services.AppWizard.Generation.Survey.Resources;

namespace SourceCode.SmartObjects.Services.AppWizard.Generation.Survey.ListView
{
    class Feedback : ListViewBase
    {
        /// <summary>
        /// Survey reports SmartObject supplied by the caller; its SystemName is the data source
        /// passed to GenerateView.
        /// </summary>
        protected IntermediateSmartObject _smoSurveyReports;

        internal Feedback(AppCreator appCreator, IntermediateSmartObject smoSurveyReports): base(appCreator)
        {
            _smoSurveyReports = smoSurveyReports;
        }

        public override void Create()
        {
            #region Setup

            string objectName = "Feedback";
            string friendlyName = RuleHelper.ConvertToFriendlyName(objectName);
            // The app display name is prefixed only when it differs from the friendly name; when
            // the two are equal, only the friendly name and "List" remain.
            string description = (_iApp.DisplayName != friendlyName ? _iApp.DisplayName + " " : "") + " " + friendlyName + " List";
            // Example: NameSpace "NS" and SystemName "App1" give "NS.App1.ListView.Feedback".
            string fullName = _iApp.NameSpace + "." + _iApp.SystemName + ".ListView." + objectName;
            ViewGenerator buildParameters = new ViewGenerator(SourceCode.Forms.Authoring.ViewType.List, ViewCreationOption.None, null);
            buildParameters.InputProperties.Add("AnswerChoice");
            buildParameters.InputProperties.Add("ResponseDate");
            buildParameters.InputProperties.Add("ParticipantDisplayName");
            // The generated definition is kept in ViewDefinition, and every later step in Create
            // edits it in place.
            ViewDefinition = GenerateView(buildParameters, description, fullName, _smoSurveyReports.SystemName);

            IntermediateAppComponent component = _iApp.GetAppComponent(AppComponentType.AppSurveyOwner);
            IntermediateView definition = SourceCode.SmartObjects.Services.AppWizard.Generation.Base.ViewBase.CreateIntermediateView(ViewDefinition, component);
            // Each parameter is added to the view, and its Guid is recorded under the same name in
            // the intermediate definition, so these names must match those used in the load rule's
            // conditions and mappings.
            definition.ParameterDefinitionIds.Add("QuestionID", ViewDefinition.Parameters.Add("QuestionID", ParameterDataType.Text, "").Guid);
            definition.ParameterDefinitionIds.Add("AppNamespace", ViewDefinition.Parameters.Add("AppNamespace", ParameterDataType.Text, "").Guid);

            #endregion

            SourceCode.SmartObjects.Services.AppWizard.Generation.Base.ListViewBase.SetListViewProperties(ViewDefinition, false, 0);

            // This method name must match the one the load rule runs below; clearing the events
            // next drops any rules GenerateView produced, so the load rule added later replaces
            // them.
            RuleHelper.OverwriteProperty("DefaultMethod", "GenerateSingleValueReport", SourceCode.SmartObjects.Services.AppWizard.Generation.Base.ListViewBase.GetViewControl(ViewDefinition).Properties);
            ViewDefinition.Events.Clear();

            // The header labels are found by control name, so these names depend on how
            // GenerateView labels the AnswerChoice and ParticipantDisplayName properties.
            RuleHelper.OverwriteProperty("Text", "Responses", RuleHelper.GetControl("Answer Choice Label", ViewDefinition.Controls).Properties);
            RuleHelper.OverwriteProperty("Text", "Participant", RuleHelper.GetControl("Participant Display Name Label", ViewDefinition.Controls).Properties);

            GridLayout grid = SourceCode.SmartObjects.Services.AppWizard.Generation.Base.ViewBase.GetBodyGridLayout(ViewDefinition.Canvas);
            // The columns are reordered before the widths are set, so the 60/20/20 split, which
            // totals 100%, applies to their final positions.
            SourceCode.SmartObjects.Services.AppWizard.Generation.Base.ListViewBase.MoveColumn(2, 1, ViewDefinition.Canvas);
            grid.Columns[0].Size = "60%";
            grid.Columns[1].Size = "20%";
            grid.Columns[2].Size = "20%";

            #region Aggregate

            // All three footer controls go into the last cell, at index Columns.Count - 1 = 2
            // here, and read "Total of", the count, then "responses"; each control is added to the
            // view's Controls as well as to the cell.
            GridRow fRow = ControlCreator.AddFooterRow("Aggregate", grid, ViewDefinition.Controls);
            Control fLabelText1 = ControlCreator.CreateLabel("Total Text 1 Label", "Total of ");
            ViewDefinition.Controls.Add(fLabelText1);
            fRow.Cells[grid.Columns.Count - 1].Items.AddControl(fLabelText1);

            // The count is a ListCount expression over the QuestionID field ID; it is registered
            // in the view's Expressions and bound to the bold data label, whose text starts as 0.
            FunctionExpression fxpr = new FunctionExpression("ListCount");
            fxpr.Parameters.Add(new PropertyExpression(PropertyExpressionSourceType.ViewParameter, RuleHelper.GetFieldID(ViewDefinition.Sources, "QuestionID").ToString(), ExpressionType.Guid));
            ControlExpression cxpr = new ControlExpression("Count", fxpr);
            ViewDefinition.Expressions.Add(cxpr);
            Control fLabel = ControlCreator.CreateDataLabel("Total Data Label", true);
            fLabel.Expression = cxpr;
            RuleHelper.OverwriteProperty("Text", "0", fLabel.Properties);
            fLabel.Styles.Add(new Style() { FontWeight = FontWeight.Bold });
            ViewDefinition.Controls.Add(fLabel);
            fRow.Cells[grid.Columns.Count - 1].Items.AddControl(fLabel);

            Control fLabelText2 = ControlCreator.CreateLabel("Total Text 2 Label", " responses");
            ViewDefinition.Controls.Add(fLabelText2);
            fRow.Cells[grid.Columns.Count - 1].Items.AddControl(fLabelText2);
            #endregion

            #region View \ Load

            // The rule's friendly name and definition Guid are recorded in the intermediate
            // definition, alongside the parameter Guids.
            var view_load = RuleHelper.NewUnboundRule(RuleType.View, "viewrule Load", ViewDefinition.Name, ViewDefinition.Guid);
            definition.EventDefinitionIds.Add(view_load.Properties["RuleFriendlyName"], view_load.DefinitionGuid);
            ViewDefinition.Events.Add(view_load);
            // The handler's conditions test whether AppNamespace, InstanceID and QuestionID were
            // supplied, and its action runs the report method.
            var if_create = view_load.Handlers.Add(RuleHelper.NewIfHandler(RuleType.View));
            view_load.Handlers[if_create].Conditions.Add(RuleHelper.IfParameterSpecified(RuleType.View, "AppNamespace"));
            view_load.Handlers[if_create].Conditions.Add(RuleHelper.IfParameterSpecified(RuleType.View, "InstanceID"));
            view_load.Handlers[if_create].Conditions.Add(RuleHelper.IfParameterSpecified(RuleType.View, "QuestionID"));
            ActionCollection if_create_actions = view_load.Handlers[if_create].Actions;

            // InstanceID feeds the method's HeaderID property, while QuestionID and AppNamespace
            // pass through under their own names; the empty second list maps no results back.
            if_create_actions.Add(
                RuleHelper.ExecuteInternalMethod(
                    RuleType.View,
                    "GenerateSingleValueReport",
                    ViewDefinition.Guid,
                    new List<Mapping>()
                    {
                    RuleHelper.CreateBasicMapping(
                        MappingTargetType.InternalProperty, "HeaderID",
                        MappingSourceType.ParameterString, "InstanceID"),
                    RuleHelper.CreateBasicMapping(
                        MappingTargetType.InternalProperty, "QuestionID",
                        MappingSourceType.ParameterString, "QuestionID"),
                    RuleHelper.CreateBasicMapping(
                        MappingTargetType.InternalProperty, "AppNamespace",
                        MappingSourceType.ParameterString, "AppNamespace"),
                    },
                    new List<Mapping>()));
            #endregion

            // Records the view as a read-only standard list under the survey owner component, with
            // an empty string list.
            StoreDetailsNoSmartObject(
                ViewDefinition,
                definition,
                component.AppComponentType,
                ViewType.ListReadonly,
                ViewSubType.ListStandard,
                description,
                fullName,
                objectName,
                new List<string>());

            definition.ObjectName = objectName;

            // These calls run last so they act on every control and rule added above, including
            // the footer labels and the load rule.
            ApplyStandards(false, true, ViewDefinition, definition);
            RuleHelper.AddMissingSystemOnChangeControlEvents(RuleType.View, ViewDefinition.Guid, ViewDefinition.Controls, ViewDefinition.Events);
            // Files the view under the app's Views and Owner categories.
            _iView.Category = _iApp.FormatCategory(new[] { CategoryType.Views, CategoryType.Owner });
        }
    }
}
