/*
 * Generates a read-only survey list view for an attachment question, listing each response's
 * answer choice, attachment, participant and response date, with a footer that counts the rows.
 * Create builds the view over the survey reports SmartObject and adds QuestionID and AppNamespace
 * parameters. It points the default list method at the attachment report method, relabels,
 * reorders and sizes four columns, then adds a load rule that calls that same method with the view
 * parameters. Generated events are cleared before the load rule is added, and standards and
 * missing on-change events are applied only once every control and rule exists.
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
    class FileReport : ListViewBase
    {
        /// <summary>
        /// Survey reports SmartObject supplied by the caller; its SystemName is the data source the
        /// list view is generated from.
        /// </summary>
        protected IntermediateSmartObject _smoSurveyReports;

        internal FileReport(AppCreator appCreator, IntermediateSmartObject smoSurveyReports): base(appCreator)
        {
            _smoSurveyReports = smoSurveyReports;
        }

        public override void Create()
        {
            #region Setup

            string objectName = "FileReport";
            string friendlyName = RuleHelper.ConvertToFriendlyName(objectName);
            // The app display name is dropped from the prefix when it equals the friendly name;
            // otherwise it is followed by the friendly name and "List".
            string description = (_iApp.DisplayName != friendlyName ? _iApp.DisplayName + " " : "") + " " + friendlyName + " List";
            // Example: NameSpace "NS" and SystemName "App1" give "NS.App1.ListView.FileReport".
            string fullName = _iApp.NameSpace + "." + _iApp.SystemName + ".ListView." + objectName;
            ViewGenerator buildParameters = new ViewGenerator(SourceCode.Forms.Authoring.ViewType.List, ViewCreationOption.None, null);
            buildParameters.InputProperties.Add("AnswerChoice");
            buildParameters.InputProperties.Add("Attachment");
            buildParameters.InputProperties.Add("ResponseDate");
            buildParameters.InputProperties.Add("ParticipantDisplayName");
            // Four input properties are listed here, including Attachment, so the body grid below
            // is sized for four columns.
            ViewDefinition = GenerateView(buildParameters, description, fullName, _smoSurveyReports.SystemName);

            IntermediateAppComponent component = _iApp.GetAppComponent(AppComponentType.AppSurveyOwner);
            IntermediateView definition = SourceCode.SmartObjects.Services.AppWizard.Generation.Base.ViewBase.CreateIntermediateView(ViewDefinition, component);
            // Each parameter's Guid is stored under its name in the intermediate definition; the
            // load rule below refers to these same names.
            definition.ParameterDefinitionIds.Add("QuestionID", ViewDefinition.Parameters.Add("QuestionID", ParameterDataType.Text, "").Guid);
            definition.ParameterDefinitionIds.Add("AppNamespace", ViewDefinition.Parameters.Add("AppNamespace", ParameterDataType.Text, "").Guid);

            #endregion

            SourceCode.SmartObjects.Services.AppWizard.Generation.Base.ListViewBase.SetListViewProperties(ViewDefinition, false, 0);

            // A single variable feeds both the default list method and the load rule's internal
            // method call, so the two names cannot drift apart.
            string newMethodName = "Generate_Report_for_Attachment_Question";
            RuleHelper.OverwriteProperty("DefaultMethod", newMethodName, SourceCode.SmartObjects.Services.AppWizard.Generation.Base.ListViewBase.GetViewControl(ViewDefinition).Properties);
            // Removes the rules GenerateView produced, so the load rule added below replaces them.
            ViewDefinition.Events.Clear();

            // The header labels are looked up by control name, so these names must match what
            // GenerateView created for the answer and participant properties.
            RuleHelper.OverwriteProperty("Text", "Responses", RuleHelper.GetControl("Answer Choice Label", ViewDefinition.Controls).Properties);
            RuleHelper.OverwriteProperty("Text", "Participant", RuleHelper.GetControl("Participant Display Name Label", ViewDefinition.Controls).Properties);

            GridLayout grid = SourceCode.SmartObjects.Services.AppWizard.Generation.Base.ViewBase.GetBodyGridLayout(ViewDefinition.Canvas);
            // Both moves take index 3, so the second acts on the column order left by the first;
            // the widths are set only afterwards, and 30+30+20+20 totals 100%.
            SourceCode.SmartObjects.Services.AppWizard.Generation.Base.ListViewBase.MoveColumn(3, 1, ViewDefinition.Canvas);
            SourceCode.SmartObjects.Services.AppWizard.Generation.Base.ListViewBase.MoveColumn(3, 2, ViewDefinition.Canvas);
            grid.Columns[0].Size = "30%";
            grid.Columns[1].Size = "30%";
            grid.Columns[2].Size = "20%";
            grid.Columns[3].Size = "20%";

            #region Aggregate

            // With four columns, Columns.Count - 1 = 3, so the "Total of" text, the count and
            // "responses" all sit in the last footer cell; each control is also added to the
            // view's Controls.
            GridRow fRow = ControlCreator.AddFooterRow("Aggregate", grid, ViewDefinition.Controls);
            Control fLabelText1 = ControlCreator.CreateLabel("Total Text 1 Label", "Total of ");
            ViewDefinition.Controls.Add(fLabelText1);
            fRow.Cells[grid.Columns.Count - 1].Items.AddControl(fLabelText1);

            // ListCount runs over the QuestionID field ID; the expression is registered in the
            // view's Expressions and bound to the bold data label, which shows 0 as its initial
            // text.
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
            // definition, next to the parameter Guids.
            var view_load = RuleHelper.NewUnboundRule(RuleType.View, "viewrule Load", ViewDefinition.Name, ViewDefinition.Guid);
            definition.EventDefinitionIds.Add(view_load.Properties["RuleFriendlyName"], view_load.DefinitionGuid);
            ViewDefinition.Events.Add(view_load);
            // The handler's conditions test whether AppNamespace, InstanceID and QuestionID were
            // supplied before its action calls the attachment report method.
            var if_create = view_load.Handlers.Add(RuleHelper.NewIfHandler(RuleType.View));
            view_load.Handlers[if_create].Conditions.Add(RuleHelper.IfParameterSpecified(RuleType.View, "AppNamespace"));
            view_load.Handlers[if_create].Conditions.Add(RuleHelper.IfParameterSpecified(RuleType.View, "InstanceID"));
            view_load.Handlers[if_create].Conditions.Add(RuleHelper.IfParameterSpecified(RuleType.View, "QuestionID"));
            ActionCollection if_create_actions = view_load.Handlers[if_create].Actions;

            // InstanceID maps to the method's HeaderID property, and QuestionID and AppNamespace
            // map to properties of the same name; no output mappings are given.
            if_create_actions.Add(
                RuleHelper.ExecuteInternalMethod(
                    RuleType.View,
                    newMethodName,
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

            // Stores the view as a read-only standard list under the survey owner component,
            // passing an empty string list.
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

            // Applied after every control and rule above exists, so the footer labels and the load
            // rule are included.
            ApplyStandards(false, true, ViewDefinition, definition);
            RuleHelper.AddMissingSystemOnChangeControlEvents(RuleType.View, ViewDefinition.Guid, ViewDefinition.Controls, ViewDefinition.Events);
            // Categorises the view under the app's Views and Owner categories.
            _iView.Category = _iApp.FormatCategory(new[] { CategoryType.Views, CategoryType.Owner });
        }
    }
}
