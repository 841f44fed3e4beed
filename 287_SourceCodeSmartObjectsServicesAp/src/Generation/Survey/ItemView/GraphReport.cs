/*
 * Builds the survey graph report as an unbound, read-only item view holding three chart controls,
 * each tied to the survey reports SmartObject through its own report method. Create places the
 * charts in a one-cell grid and gives each a SmartObject source and a shared block of display
 * properties. Every chart starts hidden. It then adds view parameters and records the view, and
 * adds one initialize rule per chart that fills that chart through mapped parameters and runs it.
 * A final load rule reads the QuestionType parameter to show one chart and fire its initialize
 * rule.
 */
using System;
using System.Collections.Generic;
using SourceCode.Forms.Authoring;
using SourceCode.Forms.Authoring.Eventing;
using SourceCode.Forms.Authoring.Filters;

namespace SourceCode.SmartObjects.Services.AppWizard.Generation.Survey.ItemView
{
    /// <summary>
    /// Create is the only method and does all the work; the constructor just keeps the SmartObject
    /// for it.
    /// </summary>
    internal class GraphReport : ItemViewBase
    {
        /// <summary>
        /// The SmartObject used throughout Create. Its SystemName backs every chart source, and its
        /// Guid is each chart's association and the target of every list-population call. It is
        /// also set as the intermediate view's SmartObject.
        /// </summary>
        private IntermediateSmartObject _smoSurveyReports;

        #region Constructor

        /// <summary>
        /// Takes the app creator for the base class and the survey reports SmartObject. Nothing is
        /// checked here, so a null SmartObject only throws later, when Create reads its SystemName
        /// or Guid.
        /// </summary>
        internal GraphReport(AppCreator appCreator, IntermediateSmartObject smoSurveyReports)
            : base(appCreator)
        {
            // Kept in a field so that Create can reach it.
            _smoSurveyReports = smoSurveyReports;
        }

        #endregion

        #region Create

        /// <summary>
        /// Order matters here. The charts must exist before the rules that use their Guids, and
        /// each initialize rule must exist before the load rule that runs it by DefinitionGuid. The
        /// ExecutionType loop must come after every action it is meant to change.
        /// </summary>
        public override void Create()
        {
            #region Create Item-Unbound Read-only View

            // This one name is used as the view name, as the converted friendly display name, as
            // the grid control name and as the stored view name, so changing it renames all of
            // them.
            var readOnlyUnboundItemViewName = "GraphReport";

            // The new unbound view is stored in ViewDefinition here, and every later step adds
            // controls, sources, parameters and events onto it.
            ViewDefinition = NewUnboundItemView(readOnlyUnboundItemViewName, RuleHelper.ConvertToFriendlyName(readOnlyUnboundItemViewName));

            //Grid
            var gridControl = ControlCreator.CreateGridControl(readOnlyUnboundItemViewName, 1, 1, ViewDefinition.Controls, ((SectionLayout)ViewDefinition.Canvas.Layout).Body.Items);

            //All That Apply
            var allThatApplyChart = ControlCreator.CreateChart("All That Apply Chart", "column");
            // Only the all-that-apply chart gets a Title value, and the loop later sets
            // TitleVisible to false on every chart.
            RuleHelper.OverwriteProperty("Title", "Responses", allThatApplyChart.Properties);
            // AssociationMethod names the report method the chart reads from. The same method name
            // is passed again to PopulateListControl in this chart's initialize rule, so the two
            // must be changed together.
            RuleHelper.OverwriteProperty("AssociationMethod", "GenerateAllOptionsReport", allThatApplyChart.Properties);

            //Select One and Rating
            var selectOneChart = ControlCreator.CreateChart("Select One Chart", "genericChartType-pie");
            // This pie chart serves select-one questions and two of the rating types, as the
            // second load-rule handler shows.
            RuleHelper.OverwriteProperty("ChartStackType", "genericChartStackType-oneHundred", selectOneChart.Properties);
            // Must match GenerateSingleOptionReport in the select-one initialize rule below.
            RuleHelper.OverwriteProperty("AssociationMethod", "GenerateSingleOptionReport", selectOneChart.Properties);
            // The series settings are set only on this chart, while the loop below sets the
            // category and value axes for all three.
            RuleHelper.OverwriteProperty("SeriesProperty", "AnswerChoice", selectOneChart.Properties);
            // Uses the two-string form, with no second text, unlike the calls in the loop.
            RuleHelper.OverwriteProperty("SeriesDisplayName", "Answer Choice", selectOneChart.Properties);

            //Rating
            var ratingChart = ControlCreator.CreateChart("Rating Chart", "column");
            // This column chart is shown only when QuestionType equals the star rating
            // description. Its method must match GenerateRatingReport in its initialize rule.
            RuleHelper.OverwriteProperty("AssociationMethod", "GenerateRatingReport", ratingChart.Properties);

            //Add controls to grid
            foreach (var chart in new Control[] { allThatApplyChart, selectOneChart, ratingChart })
            {
                // Each chart is added to the view's controls and placed in cell 0,0 of the grid.
                // It gets its own source, cloned from the reports SmartObject and keyed by the
                // chart Guid. All three charts share one cell and are told apart only by their
                // visibility.
                ViewDefinition.Controls.Add(chart);
                ControlCreator.AddControlToGrid(0, 0, chart, gridControl);
                ViewDefinition.Sources.Add(ControlCreator.CloneSource(_smoSurveyReports.SystemName, chart.Guid));

                // The three-string form of OverwriteProperty repeats the value for most settings.
                // Where the texts differ, as for the axis properties below, the third text is the
                // spaced form, such as Answer Choice.
                RuleHelper.OverwriteProperty("TooltipVisible", "true", "true", chart.Properties);
                RuleHelper.OverwriteProperty("ChartPannable", "false", "false", chart.Properties);
                RuleHelper.OverwriteProperty("ChartZoomable", "false", "false", chart.Properties);
                RuleHelper.OverwriteProperty("TitleVisible", "false", "false", chart.Properties);
                RuleHelper.OverwriteProperty("TitleHorizontalAlignment", "center", "center", chart.Properties);
                RuleHelper.OverwriteProperty("TitleVerticalAlignment", "top", "top", chart.Properties);
                RuleHelper.OverwriteProperty("LegendVisible", "true", "true", chart.Properties);
                RuleHelper.OverwriteProperty("LegendPosition", "bottom", "bottom", chart.Properties);
                RuleHelper.OverwriteProperty("LegendHorizontalAlignment", "center", "center", chart.Properties);
                RuleHelper.OverwriteProperty("LegendOrientation", "horizontal", "horizontal", chart.Properties);
                RuleHelper.OverwriteProperty("LegendReverse", "false", "false", chart.Properties);
                RuleHelper.OverwriteProperty("CategoryAxisTitleVisible", "true", "true", chart.Properties);
                RuleHelper.OverwriteProperty("CategoryAxisTitleRotation", "zero", "zero", chart.Properties);
                RuleHelper.OverwriteProperty("CategoryAxisTitlePosition", "center", "center", chart.Properties);
                RuleHelper.OverwriteProperty("CategoryAxisLabelVisible", "true", "true", chart.Properties);
                RuleHelper.OverwriteProperty("CategoryAxisJustified", "false", "false", chart.Properties);
                RuleHelper.OverwriteProperty("CategoryAxisLabelStep", "1", "1", chart.Properties);
                RuleHelper.OverwriteProperty("CategoryAxisLabelRotation", "autorotate", "autorotate", chart.Properties);
                RuleHelper.OverwriteProperty("CategoryAxisMajorGridLinesVisible", "true", "true", chart.Properties);
                RuleHelper.OverwriteProperty("CategoryAxisMinorGridLinesVisible", "true", "true", chart.Properties);
                RuleHelper.OverwriteProperty("CategoryAxisReverse", "false", "false", chart.Properties);
                // The category axis binds to AnswerChoice and the value axis binds to
                // AnswerResponseCount, so every chart plots response counts per answer choice.
                RuleHelper.OverwriteProperty("CategoryAxisProperty", "AnswerChoice", "Answer Choice", chart.Properties);
                RuleHelper.OverwriteProperty("CategoryAxisDisplayName", "Answer Choice", "Answer Choice", chart.Properties);
                RuleHelper.OverwriteProperty("CategoryAxisType", "category", "category", chart.Properties);
                RuleHelper.OverwriteProperty("CategoryAxisLabelFormat", "{0}", "{0}", chart.Properties);
                RuleHelper.OverwriteProperty("CategoryAxisLabelDateFormatDays", "M/d", "M/d", chart.Properties);
                RuleHelper.OverwriteProperty("CategoryAxisLabelDateFormatHours", "HH:mm", "HH:mm", chart.Properties);
                RuleHelper.OverwriteProperty("CategoryAxisLabelDateFormatMonths", "MMM yy", "MMM yy", chart.Properties);
                RuleHelper.OverwriteProperty("CategoryAxisLabelDateFormatWeeks", "M/d", "M/d", chart.Properties);
                RuleHelper.OverwriteProperty("CategoryAxisLabelDateFormatYears", "yyyy", "yyyy", chart.Properties);
                RuleHelper.OverwriteProperty("CategoryAxisMaxDateGroups", "10", "10", chart.Properties);
                RuleHelper.OverwriteProperty("CategoryAxisWeekStartDay", "0", "0", chart.Properties);
                RuleHelper.OverwriteProperty("ValueAxisTitleVisible", "true", "true", chart.Properties);
                RuleHelper.OverwriteProperty("ValueAxisTitleRotation", "zero", "zero", chart.Properties);
                RuleHelper.OverwriteProperty("ValueAxisTitlePosition", "center", "center", chart.Properties);
                RuleHelper.OverwriteProperty("ValueAxisLabelVisible", "true", "true", chart.Properties);
                RuleHelper.OverwriteProperty("ValueAxisLabelStep", "1", "1", chart.Properties);
                RuleHelper.OverwriteProperty("ValueAxisLabelRotation", "autorotate", "autorotate", chart.Properties);
                RuleHelper.OverwriteProperty("ValueAxisMajorGridLinesVisible", "true", "true", chart.Properties);
                RuleHelper.OverwriteProperty("ValueAxisMinorGridLinesVisible", "true", "true", chart.Properties);
                RuleHelper.OverwriteProperty("ValueAxisReverse", "false", "false", chart.Properties);
                RuleHelper.OverwriteProperty("ValueAxisType", "numeric", "numeric", chart.Properties);
                RuleHelper.OverwriteProperty("ValueAxisProperty", "AnswerResponseCount", "Answer Response Count", chart.Properties);
                RuleHelper.OverwriteProperty("ValueAxisDisplayName", "Answer Response Count", "Answer Response Count", chart.Properties);
                RuleHelper.OverwriteProperty("ValueAxisLabelFormat", "{0}", "{0}", chart.Properties);
                RuleHelper.OverwriteProperty("ValueLabelsVisible", "false", "false", chart.Properties);
                RuleHelper.OverwriteProperty("ValueLabelPosition", "insideEnd", "insideEnd", chart.Properties);
                RuleHelper.OverwriteProperty("ValueFriendlyDurations", "false", "false", chart.Properties);
                RuleHelper.OverwriteProperty("ValueInputUnit", "seconds", "seconds", chart.Properties);
                RuleHelper.OverwriteProperty("ValueDisplayUnit", "auto", "auto", chart.Properties);
                // These series, marker and area values are applied the same to all three charts
                // whatever their chart type.
                RuleHelper.OverwriteProperty("SeriesGap", "1.5", "1.5", chart.Properties);
                RuleHelper.OverwriteProperty("SeriesSpacing", "0.4", "0.4", chart.Properties);
                RuleHelper.OverwriteProperty("SeriesMarkersVisible", "false", "false", chart.Properties);
                RuleHelper.OverwriteProperty("SeriesMarkerSize", "6", "6", chart.Properties);
                RuleHelper.OverwriteProperty("SeriesAreaLineVisible", "false", "false", chart.Properties);
                RuleHelper.OverwriteProperty("SeriesAreaLineSize", "2", "2", chart.Properties);
                RuleHelper.OverwriteProperty("SeriesAreaGradientColor", "false", "false", chart.Properties);
                RuleHelper.OverwriteProperty("SeriesAggregate", "max", "max", chart.Properties);
                RuleHelper.OverwriteProperty("HeaderText", "Chart", "Chart", chart.Properties);
                // Every chart gets the same fixed height because they share one grid cell.
                RuleHelper.OverwriteProperty("Height", "275px", "275px", chart.Properties);
                RuleHelper.OverwriteProperty("DataSourceType", "SmartObject", "SmartObject", chart.Properties);
                RuleHelper.OverwriteProperty("HeaderVisible", "false", "false", chart.Properties);
                // IsVisible false hides all three charts at first, and the load rule later shows
                // only the one that matches QuestionType.
                RuleHelper.OverwriteProperty("IsVisible", "false", "false", chart.Properties);
                // Uses the two-string form, so the SmartObject Guid is written as text with no
                // second value.
                RuleHelper.OverwriteProperty("AssociationSO", _smoSurveyReports.Guid.ToString(), chart.Properties);
            }

            // AppSurveyOwner is passed both to CreateIntermediateView and to
            // StoreDetailsNoSmartObject, so both calls use the same component type.
            var itemViewComponentType = AppComponentType.AppSurveyOwner;
            var iView = CreateIntermediateView(ViewDefinition, itemViewComponentType);
            // Links the intermediate view to the reports SmartObject even though the view itself
            // is unbound.
            iView.ISmartObject = _smoSurveyReports;
            // Each Parameters.Add returns the new parameter, and its Guid is recorded under the
            // same name. QuestionType drives the load-rule conditions, while QuestionID and
            // AppNamespace match the source names the report mappings read.
            iView.ParameterDefinitionIds.Add("QuestionID", ViewDefinition.Parameters.Add("QuestionID", ParameterDataType.Text).Guid);
            iView.ParameterDefinitionIds.Add("QuestionType", ViewDefinition.Parameters.Add("QuestionType", ParameterDataType.Text).Guid);
            iView.ParameterDefinitionIds.Add("AppNamespace", ViewDefinition.Parameters.Add("AppNamespace", ParameterDataType.Text).Guid);
            // Stored with ViewType ItemReadonly and ViewSubType ItemStandard, and with an empty
            // list as the last argument.
            StoreDetailsNoSmartObject(ViewDefinition, iView, itemViewComponentType, ViewType.ItemReadonly, ViewSubType.ItemStandard, ViewDefinition.DisplayName, ViewDefinition.Name, readOnlyUnboundItemViewName, new List<string>());

            // The first of three initialize rules with the same shape: an unbound view rule whose
            // name is built from the chart's Name, one If handler, a PopulateListControl action
            // and a Run on the chart.
            var loadRule = RuleHelper.NewUnboundRule(RuleType.View, "Initialize " + allThatApplyChart.Name, ViewDefinition.Name, ViewDefinition.Guid);
            ViewDefinition.Events.Add(loadRule);
            // Handlers.Add returns the new handler's position, and index uses it to reach that
            // handler. The index variable is reused for each later rule.
            var index = loadRule.Handlers.Add(RuleHelper.NewIfHandler(RuleType.View));
            // Actions is held so the population call can be added to this handler's list.
            ActionCollection actions = loadRule.Handlers[index].Actions;

            // The input mappings fill HeaderID from InstanceID and pass QuestionID and
            // AppNamespace through under the same names. The output mapping links the chart Guid
            // to the SmartObject Guid as component properties.
            actions.Add(RuleHelper.PopulateListControl(RuleType.View, allThatApplyChart.Guid, "GenerateAllOptionsReport", _smoSurveyReports.Guid, ViewDefinition.Guid,
                new List<Mapping>()
                {
                    RuleHelper.CreateBasicMapping(MappingTargetType.ControlParameter, "HeaderID", MappingSourceType.ControlParameter, "InstanceID"),
                    RuleHelper.CreateBasicMapping(MappingTargetType.ControlParameter, "QuestionID", MappingSourceType.ControlParameter, "QuestionID"),
                    RuleHelper.CreateBasicMapping(MappingTargetType.ControlParameter, "AppNamespace", MappingSourceType.ControlParameter, "AppNamespace"),
                }, new List<Mapping>()
                {
                            RuleHelper.CreateBasicMapping(MappingTargetType.ComponentProperty, allThatApplyChart.Guid.ToString(), MappingSourceType.ComponentProperty, _smoSurveyReports.Guid.ToString())
                }));

            // Run is added after the population action in the same handler's list.
            loadRule.Handlers[index].Actions.Add(RuleHelper.ExecuteControlMethod(RuleType.View, "Run", allThatApplyChart.Guid, ViewDefinition.Guid));

            // Same pattern for the pie chart, using GenerateSingleOptionReport to match the
            // AssociationMethod set earlier.
            var selectOneLoadRule = RuleHelper.NewUnboundRule(RuleType.View, "Initialize " + selectOneChart.Name, ViewDefinition.Name, ViewDefinition.Guid);
            ViewDefinition.Events.Add(selectOneLoadRule);
            index = selectOneLoadRule.Handlers.Add(RuleHelper.NewIfHandler(RuleType.View));
            // actions now points at the new handler's list, so the next Add goes into this rule
            // and not the previous one.
            actions = selectOneLoadRule.Handlers[index].Actions;

            actions.Add(RuleHelper.PopulateListControl(RuleType.View, selectOneChart.Guid, "GenerateSingleOptionReport", _smoSurveyReports.Guid, ViewDefinition.Guid,
                new List<Mapping>()
                {
                    RuleHelper.CreateBasicMapping(MappingTargetType.ControlParameter, "HeaderID", MappingSourceType.ControlParameter, "InstanceID"),
                    RuleHelper.CreateBasicMapping(MappingTargetType.ControlParameter, "QuestionID", MappingSourceType.ControlParameter, "QuestionID"),
                    RuleHelper.CreateBasicMapping(MappingTargetType.ControlParameter, "AppNamespace", MappingSourceType.ControlParameter, "AppNamespace"),
                },
                new List<Mapping>()
                {
                    RuleHelper.CreateBasicMapping(MappingTargetType.ComponentProperty, selectOneChart.Guid.ToString(), MappingSourceType.ComponentProperty, _smoSurveyReports.Guid.ToString())
                }));

            selectOneLoadRule.Handlers[index].Actions.Add(RuleHelper.ExecuteControlMethod(RuleType.View, "Run", selectOneChart.Guid, ViewDefinition.Guid));

            // Same pattern for the rating chart, using GenerateRatingReport.
            var ratingLoadRule = RuleHelper.NewUnboundRule(RuleType.View, "Initialize " + ratingChart.Name, ViewDefinition.Name, ViewDefinition.Guid);
            ViewDefinition.Events.Add(ratingLoadRule);
            index = ratingLoadRule.Handlers.Add(RuleHelper.NewIfHandler(RuleType.View));
            actions = ratingLoadRule.Handlers[index].Actions;

            actions.Add(RuleHelper.PopulateListControl(RuleType.View, ratingChart.Guid, "GenerateRatingReport", _smoSurveyReports.Guid, ViewDefinition.Guid,
                new List<Mapping>()
                {
                    RuleHelper.CreateBasicMapping(MappingTargetType.ControlParameter, "HeaderID", MappingSourceType.ControlParameter, "InstanceID"),
                    RuleHelper.CreateBasicMapping(MappingTargetType.ControlParameter, "QuestionID", MappingSourceType.ControlParameter, "QuestionID"),
                    RuleHelper.CreateBasicMapping(MappingTargetType.ControlParameter, "AppNamespace", MappingSourceType.ControlParameter, "AppNamespace"),
                },
                new List<Mapping>()
                {
                    RuleHelper.CreateBasicMapping(MappingTargetType.ComponentProperty, ratingChart.Guid.ToString(), MappingSourceType.ComponentProperty, _smoSurveyReports.Guid.ToString())
                }));

            ratingLoadRule.Handlers[index].Actions.Add(RuleHelper.ExecuteControlMethod(RuleType.View, "Run", ratingChart.Guid, ViewDefinition.Guid));

            //a subsequent LOADED rule that will either display the allThatApplyChart or hide it
            var subsequentLoadRule = RuleHelper.NewUnboundRule(RuleType.View, "viewrule Load", ViewDefinition.Name, ViewDefinition.Guid);
            // Of the rules built here, only this one is recorded in EventDefinitionIds, under its
            // RuleFriendlyName. The three initialize rules are reached only through
            // ExecuteAnotherRule below.
            iView.EventDefinitionIds.Add(subsequentLoadRule.Properties["RuleFriendlyName"], subsequentLoadRule.DefinitionGuid);
            ViewDefinition.Events.Add(subsequentLoadRule);
            index = subsequentLoadRule.Handlers.Add(RuleHelper.NewIfHandler(RuleType.View));
            // The first handler matches when QuestionType contains All That Apply. For example,
            // with QuestionType set to All That Apply, it hides the rating and pie charts and runs
            // loadRule to fill and run the column chart. It then shows that chart.
            subsequentLoadRule.Handlers[index].Conditions.Add(RuleHelper.IfAdvancedCondition(RuleType.View,
                new Contains
                {
                    Operand1 = new PropertyExpression(PropertyExpressionSourceType.ViewParameter, "QuestionType"),
                    Operand2 = RuleHelper.StringValueExpression("All That Apply")
                }));

            subsequentLoadRule.Handlers[index].Actions.Add(RuleHelper.ShowOrHideControl(RuleType.View, RuleType.View, ViewDefinition.Guid, false, ratingChart.Guid));
            subsequentLoadRule.Handlers[index].Actions.Add(RuleHelper.ShowOrHideControl(RuleType.View, RuleType.View, ViewDefinition.Guid, false, selectOneChart.Guid));
            // Runs the initialize rule by its DefinitionGuid, which is why loadRule had to be
            // built first.
            subsequentLoadRule.Handlers[index].Actions.Add(RuleHelper.ExecuteAnotherRule(RuleType.View, loadRule.DefinitionGuid));
            subsequentLoadRule.Handlers[index].Actions.Add(RuleHelper.ShowOrHideControl(RuleType.View, RuleType.View, ViewDefinition.Guid, true, allThatApplyChart.Guid));

            // The second handler matches when QuestionType contains Single Value, or equals the
            // GetDescription text of RatingHighLow or of RatingSatisfaction. All of these cases
            // show the pie chart.
            index = subsequentLoadRule.Handlers.Add(RuleHelper.NewIfHandler(RuleType.View));
            subsequentLoadRule.Handlers[index].Conditions.Add(RuleHelper.IfAdvancedCondition(RuleType.View,
                    new Or
                    {
                        Operand1 = new Or
                        {
                            Operand1 = new Contains
                            {
                                Operand1 = new PropertyExpression(PropertyExpressionSourceType.ViewParameter, "QuestionType"),
                                Operand2 = RuleHelper.StringValueExpression("Single Value")
                            },
                            Operand2 = new Equals
                            {
                                Operand1 = new PropertyExpression(PropertyExpressionSourceType.ViewParameter, "QuestionType"),
                                Operand2 = RuleHelper.StringValueExpression(RuleHelper.GetDescription<SurveyControlType>(SurveyControlType.RatingHighLow))
                            }
                        },
                        Operand2 = new Equals
                        {
                            Operand1 = new PropertyExpression(PropertyExpressionSourceType.ViewParameter, "QuestionType"),
                            Operand2 = RuleHelper.StringValueExpression(RuleHelper.GetDescription<SurveyControlType>(SurveyControlType.RatingSatisfaction))
                        }
                    }
            ));

            // In this handler the chart is shown before its initialize rule runs, the reverse of
            // the order in the other two handlers.
            subsequentLoadRule.Handlers[index].Actions.Add(RuleHelper.ShowOrHideControl(RuleType.View, RuleType.View, ViewDefinition.Guid, false, allThatApplyChart.Guid));
            subsequentLoadRule.Handlers[index].Actions.Add(RuleHelper.ShowOrHideControl(RuleType.View, RuleType.View, ViewDefinition.Guid, false, ratingChart.Guid));
            subsequentLoadRule.Handlers[index].Actions.Add(RuleHelper.ShowOrHideControl(RuleType.View, RuleType.View, ViewDefinition.Guid, true, selectOneChart.Guid));
            subsequentLoadRule.Handlers[index].Actions.Add(RuleHelper.ExecuteAnotherRule(RuleType.View, selectOneLoadRule.DefinitionGuid));

            index = subsequentLoadRule.Handlers.Add(RuleHelper.NewIfHandler(RuleType.View));
            // The third handler uses IfParameterHasSpecificValue with the star rating description,
            // so only that rating type reaches the column rating chart.
            subsequentLoadRule.Handlers[index].Conditions.Add(RuleHelper.IfParameterHasSpecificValue(RuleType.View, "QuestionType", RuleHelper.GetDescription<SurveyControlType>(SurveyControlType.RatingStar)));

            subsequentLoadRule.Handlers[index].Actions.Add(RuleHelper.ShowOrHideControl(RuleType.View, RuleType.View, ViewDefinition.Guid, false, allThatApplyChart.Guid));
            subsequentLoadRule.Handlers[index].Actions.Add(RuleHelper.ShowOrHideControl(RuleType.View, RuleType.View, ViewDefinition.Guid, false, selectOneChart.Guid));
            subsequentLoadRule.Handlers[index].Actions.Add(RuleHelper.ExecuteAnotherRule(RuleType.View, ratingLoadRule.DefinitionGuid));
            subsequentLoadRule.Handlers[index].Actions.Add(RuleHelper.ShowOrHideControl(RuleType.View, RuleType.View, ViewDefinition.Guid, true, ratingChart.Guid));

            // Sets InsertBefore on every action in every handler of the load rule, while the
            // initialize rules keep whatever execution type their helpers gave them. The helper
            // call that follows adds system OnChange events for the controls in the view at that
            // point, so it comes after the charts are added.
            foreach (Handler handler in subsequentLoadRule.Handlers)
                foreach (SourceCode.Forms.Authoring.Eventing.Action action in handler.Actions)
                    action.ExecutionType = ActionExecutionType.InsertBefore;

            //add the missing system OnChange events to any controls in this view
            RuleHelper.AddMissingSystemOnChangeControlEvents(RuleType.View, ViewDefinition.Guid, ViewDefinition.Controls, ViewDefinition.Events);

            // Sets the category from the Views and Owner category types.
            _iView.Category = _iApp.FormatCategory(CategoryType.Views, CategoryType.Owner);

            #endregion
        }

        #endregion
    }
}
