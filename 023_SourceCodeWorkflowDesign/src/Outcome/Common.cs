/*
 * Static helpers for a workflow designer that keep outcome-based routing consistent across an
 * activity, its events and the lines leaving it. They make sure activities and processes carry
 * hidden "Action Result" and "Outcome" data fields, create outcomes from an event's finishing
 * actions and create a default line for each outcome. When actions or outcomes are renamed or
 * removed, they rewrite or strip the matching rule expressions. An outcome refers to an action
 * through a comparison of the Action Result field with the action's name. A line refers to an
 * outcome through its MetaData and through a comparison of the Outcome field with the outcome's
 * name. The validation helpers report empty outcome lists and outcome names that differ between an
 * activity's succeeding rule and its events' succeeding rules.
 */
using System;
using System.Collections.Generic;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design.SimpleRules;
using SourceCode.Workflow.Design.Outcome.Base;
using SourceCode.Configuration;
using SourceCode.Framework.Collections;
using SourceCode.Framework.Design;
using SourceCode.Framework;
using SourceCode.Workflow.Authoring.Design;

namespace SourceCode.Workflow.Design.Outcome
{
    /// <summary>
    /// Every working member is static; an instance carries only the disposed flag handled by the
    /// dispose members at the end of the class.
    /// </summary>
    public class Common : IDisposable
    {
        #region Public Methods

        /// <summary>
        /// Leaves the activity's wizard definition with a property wizard definition of the
        /// requested succeeding-rule kind, adding one if none exists, and drops a definition of the
        /// other kind. A null activity, or an activity without wizard definitions, is left
        /// untouched.
        /// </summary>
        public static void EnsureThatSucceedingRulePropertyDefinitionExists(Activity activity, SucceedingRuleTypes succeedingRuleType)
        {
            try
            {
                if(activity != null)
                {
                    string guid = string.Empty;
                    // Each rule kind maps to a fixed key in the configured property wizards; the
                    // element found under that key is passed to any new definition created below.
                    switch (succeedingRuleType)
                    {
                        case SucceedingRuleTypes.SimpleRuleSucceedingRule:
                            guid = "D432E2E2-E5EC-476a-9647-B30702805FBF";
                            break;
                        case SucceedingRuleTypes.OutcomeSucceedingRule:
                            guid = "C76701EE-F9D5-40f8-AD2B-0E954A21DF3D";
                            break;
                    }

                    bool exists = false;
                    // The configuration lookup runs before the activity's wizard definitions are
                    // checked, so it happens even when nothing will be added.
                    PropertyWizardElement pwElement = ConfigurationManager.PropertyWizards[guid];
                    PropertyWizardDefinition toRemove = null;
                    if (activity.WizardDefinition != null && activity.WizardDefinition.PropertyWizardDefinitions != null)
                    {
                        foreach (PropertyWizardDefinition pWizDef in activity.WizardDefinition.PropertyWizardDefinitions)
                        {
                            switch (succeedingRuleType)
                            {
                                case SucceedingRuleTypes.SimpleRuleSucceedingRule:
                                    if (pWizDef is SimpleRules.SimpleSucceedingRulePropertyWizardDefinition)
                                        exists = true;
                                    // A definition of the opposite kind is only remembered here;
                                    // if several exist, the last one seen is the one removed.
                                    if(pWizDef is OutcomeSucceedingRulePropertyWizardDefinition)
                                        toRemove = pWizDef;
                                    break;
                                case SucceedingRuleTypes.OutcomeSucceedingRule:
                                    if (pWizDef is OutcomeSucceedingRulePropertyWizardDefinition)
                                        exists = true;
                                    if (pWizDef is SimpleRules.SimpleSucceedingRulePropertyWizardDefinition)
                                        toRemove = pWizDef;
                                    break;
                            }
                        }

                        // The definition is added only when the scan found none of the requested
                        // kind, so calling this again does not create duplicates.
                        if (!exists)
                        {
                            switch (succeedingRuleType)
                            {
                                case SucceedingRuleTypes.SimpleRuleSucceedingRule:
                                    activity.WizardDefinition.PropertyWizardDefinitions.Add(new SourceCode.Workflow.Design.SimpleRules.SimpleSucceedingRulePropertyWizardDefinition(pwElement));
                                    break;
                                case SucceedingRuleTypes.OutcomeSucceedingRule:
                                    activity.WizardDefinition.PropertyWizardDefinitions.Add(new OutcomeSucceedingRulePropertyWizardDefinition(pwElement));
                                    break;
                            }
                        }

                        // Removal waits until the foreach has finished, because changing the
                        // collection while it is being enumerated would break the loop.
                        if (toRemove != null)
                        {
                            activity.WizardDefinition.PropertyWizardDefinitions.Remove(toRemove);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Category assigned to every data field created by CreateDataField.
        /// </summary>
        public const string CategoryName = "Outcomes";
        /// <summary>
        /// Name of the destination-scoped field that outcome rules compare with action names; rule
        /// scans find it by this text.
        /// </summary>
        public const string ActionResultDataField = "Action Result";
        /// <summary>
        /// Name of the activity-scoped field that default line rules compare with outcome names.
        /// </summary>
        public const string OutcomeDataField = "Outcome";

        public enum SucceedingRuleTypes
        {
            SimpleRuleSucceedingRule,
            OutcomeSucceedingRule
        }

        /// <summary>
        /// Overload that creates a missing field with a null initial value.
        /// </summary>
        public static void EnsureThatRequiredDataFieldExists(Activity activity, string name, DataTypes datatype, FieldScope fieldscope)
        {
            EnsureThatRequiredDataFieldExists(activity, name, datatype, fieldscope, null);
        }

        public static void EnsureThatRequiredDataFieldExists(Activity activity, string name, DataTypes datatype, FieldScope fieldscope, object initialvalue)
        {
            if (activity != null)
            {
                // The existence check can also change a matching field's scope and OnDemand flag,
                // so an existing field is adjusted rather than duplicated.
                if (!CheckIfDataFieldExists(activity.DataFields, name, fieldscope))
                {
                    activity.DataFields.Add(CreateDataField(name, datatype, fieldscope, initialvalue));
                }
            }
        }

        /// <summary>
        /// Process-level counterpart of the activity overloads; a missing field starts with a null
        /// value.
        /// </summary>
        public static void EnsureThatRequiredDataFieldExists(Process process, string name, DataTypes datatype, FieldScope fieldscope)
        {
            EnsureThatRequiredDataFieldExists(process, name, datatype, fieldscope, null);
        }

        public static void EnsureThatRequiredDataFieldExists(Process process, string name, DataTypes datatype, FieldScope fieldscope, object initialvalue)
        {
            if (process != null)
            {
                if (!CheckIfDataFieldExists(process.DataFields, name, fieldscope))
                {
                    process.DataFields.Add(CreateDataField(name, datatype, fieldscope, initialvalue));
                }
            }
        }

        /// <summary>
        /// Returns true if a field with the given name, compared without regard to case, exists at
        /// a compatible scope. As a side effect it turns OnDemand off on each match and may change
        /// the match's scope. Scopes other than Destination, Activity and Process never match.
        /// </summary>
        public static bool CheckIfDataFieldExists(DataFieldCollection dfCollection, string name, FieldScope fieldscope)
        {
            bool retVal = false;

            foreach (DataField df in dfCollection)
            {
                switch (fieldscope)
                {
                    // Destination and Activity scopes count as the same field, so a request for
                    // either one matches an existing field in either scope.
                    case FieldScope.Destination:
                    case FieldScope.Activity:
                        if (df.Scope == FieldScope.Destination || df.Scope == FieldScope.Activity)
                        {
                            // Names are compared after ToUpper, and the loop does not stop at the
                            // first match, so every matching field is adjusted.
                            if (df.Name.ToUpper() == name.ToUpper())
                            {
                                //give it the correct scope
                                if (df.Scope != fieldscope)
                                {
                                    // Example: an existing Destination field "outcome" checked
                                    // with "Outcome" and Activity scope is switched to Activity
                                    // scope and the method returns true.
                                    df.Scope = fieldscope;
                                }
                                //make sure it is not marked for on demand
                                df.OnDemand = false;
                                retVal = true;
                            }
                        }
                        break;
                    // Process scope needs an exact scope match as well as a name match.
                    case FieldScope.Process:
                        if (df.Scope == fieldscope && df.Name.ToUpper() == name.ToUpper())
                        {
                            //make sure it is not marked for on demand
                            df.OnDemand = false;
                            retVal = true;
                        }
                        break;
                }
            }
            
            return retVal;
        }

        /// <summary>
        /// Fields created here are hidden, not on demand, and filed under the Outcomes category;
        /// the type is given both to the constructor and to the Type property.
        /// </summary>
        public static DataField CreateDataField(string name, DataTypes datatype, FieldScope fieldscope, object initialvalue)
        {
            return new DataField(datatype)
            {
                Name = name,
                Type = datatype,
                Scope = fieldscope,
                Value = initialvalue,
                OnDemand = false,
                Hidden = true,
                Category = CategoryName
            };
        }

        /// <summary>
        /// Ensures that every finishing action of the event has an outcome named after it, and that
        /// this outcome holds a rule expression testing Action Result against that action. The
        /// activity's succeeding rule must already be an OutcomeSucceedingRule, which
        /// SyncActivityAndEventSucceedingRule sets up.
        /// </summary>
        public static void GenerateDefaultOutcomesForActions(Event eventwithactions)
        {
            OutcomeSucceedingRule outcomeSucceedingRule = eventwithactions.Activity.SucceedingRule as OutcomeSucceedingRule;
            foreach (EventAction action in eventwithactions.Actions)
            {
                // Actions whose item is not an OutcomeAction count as finishing actions;
                // OutcomeActions use their own FinishAction flag.
                bool isfinishaction = true;
                if (action.ActionItem is OutcomeAction)
                {
                    isfinishaction = (action.ActionItem as OutcomeAction).FinishAction;
                }
                if (isfinishaction)
                {
                    OutcomeItem outcomeitem = null;
                    // Outcomes are looked up by name, so an existing outcome named after the
                    // action is reused instead of being added again.
                    if (!outcomeSucceedingRule.Outcomes.Contains(action.Name))
                    {
                        outcomeitem = new OutcomeItem();
                        outcomeitem.Name = action.Name;
                        outcomeitem.Description = string.Format("Default Outcome generated originally from the {0} Action.", action.Name);
                        outcomeSucceedingRule.Outcomes.Add(outcomeitem);
                    }
                    else
                    {
                        outcomeitem = outcomeSucceedingRule.Outcomes[action.Name];
                    }

                    // The default expression is appended only when no expression in the outcome
                    // already compares Action Result with this action, which keeps repeated calls
                    // from stacking duplicates.
                    if (ActionNotUsedInOutcome(action, outcomeitem))
                    {
                        outcomeitem.Rule.Expressions.Add(GenerateDefaultRuleExpressionForAction(action));
                    }
                }
            }
        }

        /// <summary>
        /// Creates a default line for each outcome that has no line yet, using the rule's parent as
        /// the starting activity; a null rule does nothing.
        /// </summary>
        public static void GenerateDefaultLinesForOutcomes(OutcomeSucceedingRule outcomeSuccRule)
        {
            if (outcomeSuccRule != null)
            {
                foreach (OutcomeItem outcomeitem in outcomeSuccRule.Outcomes)
                {
                    if (!LineExistsForOutcome(outcomeitem, outcomeSuccRule.Parent as Activity))
                    {
                        GenerateDefaultLineAndRuleForOutcome(outcomeitem, outcomeSuccRule.Parent as Activity);
                    }
                }
            }
        }

        /// <summary>
        /// Builds a line from the activity and adds it to the process. Its rule passes when the
        /// Outcome field equals the outcome's name, and every process view labels it with that
        /// name.
        /// </summary>
        public static DefaultLine GenerateDefaultLineAndRuleForOutcome(OutcomeItem outcomeitem, Activity activity)
        {
            DefaultLine defLine = null;

            //create the default line
            defLine = new DefaultLine();
            defLine.StartActivity = activity;
            // The line name is made unique among the process lines, so it may differ from the
            // outcome name. MetaData keeps the exact outcome name, and the lookup, rename and
            // remove helpers find the line by it.
            defLine.Name = NameGenerationService.GenerateUniqueName(activity.Process.Lines, outcomeitem.Name);
            defLine.MetaData = outcomeitem.Name;

            defLine.Description = string.Format("Default Line generated originally from the {0} Outcome.", outcomeitem.Name);

            // The wizard is marked as executed at creation, using the configured "Default Line
            // Wizard" element.
            defLine.WizardDefinition = new DefaultLineWizardDefinition(ConfigurationManager.Wizards["Default Line Wizard"]);
            defLine.WizardDefinition.Status = WizardStatus.Executed;

            activity.Process.Lines.Add(defLine);


            // Only ProcessView instances carry line layout data; other view types are skipped.
            foreach (View vw in activity.Process.Views)
            {
                if (vw is ProcessView)
                {
                    (vw as ProcessView).LineLayoutData(defLine).Label = outcomeitem.Name;
                }
            }

            // The rule is a single Equal comparison: the Outcome data field on the left and the
            // outcome name as a literal value on the right.
            ComparisonExpression compExpr = new ComparisonExpression();
            K2Field leftK2Field = new K2Field(OutcomeDataFieldPart());
            K2Field rightK2Field = new K2Field(new ValueTypePart(outcomeitem.Name));
            compExpr.Left = new ValueExpression(leftK2Field);
            compExpr.Right = new ValueExpression(rightK2Field);
            compExpr.Operator = ComparisonOperator.Equal;
            SimpleLineRule oRule = new SimpleLineRule();
            oRule.Rule.Expressions.Add(new ExpressionLevelPair(compExpr));
            defLine.LineRule = oRule;
            return defLine;
        }

        /// <summary>
        /// Returns false when any non-operator expression in the outcome's rule compares a part
        /// named Action Result with the action's name through the right side's design-time value.
        /// The break only leaves the inner loop over parts, and later expressions cannot set the
        /// result back to true.
        /// </summary>
        public static bool ActionNotUsedInOutcome(EventAction action, OutcomeItem outcomeitem)
        {
            bool retval = true;
            foreach (ExpressionLevelPair exprLevelPair in outcomeitem.Rule.Expressions)
            {
                if (!(exprLevelPair.Exp is Operator))
                {
                    ComparisonExpression compExpr = exprLevelPair.Exp as ComparisonExpression;
                    foreach (K2FieldPart part in (compExpr.Left as ValueExpression).Value.Parts)
                    {
                        if (part is DataFieldPart && (part as DataFieldPart).Text == ActionResultDataField)
                        {
                            if ((compExpr.Right as ValueExpression).Value.DesignTimeValue == action.Name)
                            {
                                retval = false;
                                break;
                            }
                        }
                    }
                }
            }
            return retval;
        }

        /// <summary>
        /// Returns false as soon as any outcome of the rule refers to the action, and true when no
        /// outcome does, including when there are no outcomes.
        /// </summary>
        public static bool ActionNotUsedInOutcome(EventAction action, OutcomeSucceedingRule outcomeSuccRule)
        {
            bool retVal = true;

            foreach (OutcomeItem outcomeitem in outcomeSuccRule.Outcomes)
            {
                if (!ActionNotUsedInOutcome(action, outcomeitem))
                {
                    retVal = false;
                    break;
                }
            }
            return retVal;
        }

        /// <summary>
        /// Matches a line by its start activity and by the outcome name stored in MetaData, not by
        /// the line's display name.
        /// </summary>
        public static bool LineExistsForOutcome(OutcomeItem outcomeitem, Activity activity)
        {
            bool retVal = false;
            foreach (Line l in activity.Process.Lines)
            {
                if (l.StartActivity == activity && l.MetaData == outcomeitem.Name)
                {
                    retVal = true;
                    break;
                }
            }
            return retVal;
        }

        /// <summary>
        /// The direct cast needs the activity's succeeding rule to be an OutcomeSucceedingRule or
        /// null; only null is skipped. Each outcome rule that compares Action Result with the old
        /// name gets the new name.
        /// </summary>
        public static void UpdateActionNameInOutcomes(string oldActionName, string newActionName, EventAction action)
        {
            OutcomeSucceedingRule outcomeSuccRule = (OutcomeSucceedingRule)action.Event.Activity.SucceedingRule;

            if (outcomeSuccRule != null)
            {
                foreach (OutcomeItem outcome in outcomeSuccRule.Outcomes)
                {
                    UpdateRule(outcome.Rule,  ActionResultDataFieldPart(), oldActionName, newActionName);
                }
            }
        }

        /// <summary>
        /// Deletes, from every outcome, the expressions that compare Action Result with this
        /// action's name, together with the operator rows that joined them.
        /// </summary>
        public static void RemoveActionFromOutcome(EventAction action)
        {
            OutcomeSucceedingRule outcomeSuccRule = (OutcomeSucceedingRule)action.Event.Activity.SucceedingRule;

            if (outcomeSuccRule != null)
            {
                foreach (OutcomeItem outcome in outcomeSuccRule.Outcomes)
                {
                    RemoveRule(outcome.Rule, ActionResultDataFieldPart(), action.Name);
                }
            }
        }

        /// <summary>
        /// Builds a list comparison that passes when All values of the list-valued Action Result
        /// field equal the action's name.
        /// </summary>
        public static ExpressionLevelPair GenerateDefaultRuleExpressionForAction(EventAction action)
        {
            ComparisonExpression compExpr = new ComparisonListExpression();

            DataFieldPart dfPart = ActionResultDataFieldPart();
            // The field part is marked as a list with the All option, and the K2Field wrapping it
            // is marked as a list as well.
            dfPart.IsList = true;
            dfPart.ListOption = FieldListOption.All;
            
            K2Field leftK2Field = new K2Field(dfPart);
            leftK2Field.IsList = true;

            K2Field rightK2Field = new K2Field(new ValueTypePart(action.Name));
            compExpr.Left = new ValueExpression(leftK2Field);
            compExpr.Right = new ValueExpression(rightK2Field);
            compExpr.Operator = ComparisonOperator.Equal;
            ((ComparisonListExpression)compExpr).Count = new ValueExpression(new K2Field());
            ((ComparisonListExpression)compExpr).ListOperator = ListOperator.All;

            // Count is given an empty K2Field, and the expression is returned wrapped in an
            // ExpressionLevelPair, ready to append to a rule.
            return new ExpressionLevelPair(compExpr);
        }

        /// <summary>
        /// A new part is created on each call, so callers such as GetDataFieldPart can change it
        /// without affecting other callers.
        /// </summary>
        public static DataFieldPart ActionResultDataFieldPart()
        {
            return new DataFieldPart(FieldScope.Destination.ToString(), ActionResultDataField, DataTypes.String);
        }

        public static DataFieldPart ActionResultDataFieldPart(object context)
        {
            return GetDataFieldPart(context, ActionResultDataFieldPart());
        }

        /// <summary>
        /// Changes and returns the same part that was passed in. A Destination-scoped part becomes
        /// a list inside succeeding rules, event succeeding rules and line rules, and a single
        /// value in any other context; other scopes are left as they are.
        /// </summary>
        public static DataFieldPart GetDataFieldPart(object context, DataFieldPart inputPart)
        {
            DataFieldPart retVal = inputPart;
            if (retVal.Scope == FieldScope.Destination.ToString())
            {
                if (context is SucceedingRule ||
                    context is EventSucceedingRule ||
                    context is LineRule)
                {
                    retVal.IsList = true;
                }
                else
                {
                    retVal.IsList = false;
                }
            }
            return retVal;
        }

        /// <summary>
        /// The Outcome part has Activity scope, so GetDataFieldPart returns it with its list flag
        /// unchanged.
        /// </summary>
        public static DataFieldPart OutcomeDataFieldPart()
        {
            return new DataFieldPart(FieldScope.Activity.ToString(), OutcomeDataField, DataTypes.String);
        }

        public static DataFieldPart OutcomeDataFieldPart(object context)
        {
            return GetDataFieldPart(context, OutcomeDataFieldPart());
        }

        /// <summary>
        /// Renames and relabels the activity's lines whose MetaData holds the old outcome name,
        /// giving each a unique name built from the new one. The outcome item parameter is not read
        /// here.
        /// </summary>
        public static void UpdateOutcomeNameInLineRules(string oldOutcomeName, string newOutcomeName, OutcomeItem outcomeitem, Activity activity)
        {
            foreach (Line l in activity.Process.Lines)
            {
                if (l.StartActivity == activity)
                {
                    if (l.MetaData == oldOutcomeName)
                    {
                        l.Name = NameGenerationService.GenerateUniqueName(activity.Process.Lines, newOutcomeName);
                        l.MetaData = newOutcomeName;
                        foreach (View vw in activity.Process.Views)
                        {
                            if (vw is ProcessView)
                            {
                                (vw as ProcessView).LineLayoutData(l).Label = newOutcomeName;
                            }
                        }
                    }
                    // Every simple line rule starting at the activity has its Outcome comparisons
                    // rewritten, not only the lines that were renamed, because a line's rule may
                    // test an outcome other than its own.
                    if (l.LineRule is SimpleLineRule)
                    {
                        UpdateRule((l.LineRule as SimpleLineRule).Rule, OutcomeDataFieldPart(), oldOutcomeName, newOutcomeName);
                    }
                }
            }
        }

        /// <summary>
        /// Walks the process lines backwards so that removing a line does not shift the indexes
        /// still to be visited.
        /// </summary>
        public static void RemoveOutcomeFromLines(OutcomeItem outcomeitem, Activity activity)
        {
            for (int i = activity.Process.Lines.Count - 1; i >= 0; i--)
            {
                Line l = activity.Process.Lines[i];
                if (l.StartActivity == activity)
                {
                    // A line tagged with the outcome is deleted outright; other lines from the
                    // same activity only lose the expressions that test for that outcome.
                    if (l.MetaData == outcomeitem.Name)
                    {
                        activity.Process.Lines.Remove(l);
                    }
                    else
                    {
                        if (l.LineRule is SimpleLineRule)
                        {
                            RemoveRule((l.LineRule as SimpleLineRule).Rule, OutcomeDataFieldPart(), outcomeitem.Name);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Applies the value rewrite to each comparison expression in the rule; operator rows and
        /// other expression types are skipped.
        /// </summary>
        private static void UpdateRule(SourceCode.Workflow.Design.SimpleRules.SimpleRule rule, DataFieldPart dfpart, string oldvalue, string newvalue)
        {
            foreach (ExpressionLevelPair exprLevelPair in rule.Expressions)
            {
                if (!(exprLevelPair.Exp is Operator))
                {
                    if (exprLevelPair.Exp is ComparisonExpression)
                    {
                        UpdateRuleComparisonExpression(exprLevelPair.Exp as ComparisonExpression, dfpart, oldvalue, newvalue);
                    }
                }
            }
        }

        /// <summary>
        /// Checks both directions, so the data field may sit on either side and the literal on the
        /// opposite side is updated.
        /// </summary>
        private static void UpdateRuleComparisonExpression(ComparisonExpression compExpr, DataFieldPart dfpart, string oldvalue, string newvalue)
        {
            UpdateRuleValueExpressions(compExpr.Left, compExpr.Right, dfpart, oldvalue, newvalue);
            UpdateRuleValueExpressions(compExpr.Right, compExpr.Left, dfpart, oldvalue, newvalue);
        }

        /// <summary>
        /// When exprA holds the data field part and exprB's design-time value equals the old value,
        /// exprB gets a new K2Field carrying the new value. Parts are matched by Text alone, not by
        /// scope.
        /// </summary>
        private static void UpdateRuleValueExpressions(Expression exprA, Expression exprB, DataFieldPart dfpart, string oldvalue, string newvalue)
        {
            if (exprA is ValueExpression)
            {
                foreach (K2FieldPart part in (exprA as ValueExpression).Value.Parts)
                {
                    if (part is DataFieldPart && (part as DataFieldPart).Text == dfpart.Text)
                    {
                        if (exprB is ValueExpression && (exprB as ValueExpression).Value.DesignTimeValue == oldvalue)
                        {
                            (exprB as ValueExpression).Value = new K2Field(new ValueTypePart(newvalue));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Deletes each comparison whose left side holds the data field and whose right value
        /// matches, together with the operator row before it. It walks backwards so earlier indexes
        /// stay valid.
        /// </summary>
        private static void RemoveRule(SourceCode.Workflow.Design.SimpleRules.SimpleRule rule, DataFieldPart dfpart, string value)
        {
            for (int i = rule.Expressions.Count - 1; i >= 0; i--)
            {
                bool remove = false;
                ExpressionLevelPair exprLevelPair = rule.Expressions[i];
                if (!(exprLevelPair.Exp is Operator))
                {
                    ComparisonExpression compExpr = exprLevelPair.Exp as ComparisonExpression;
                    if (compExpr.Left is ValueExpression)
                    {
                        foreach (K2FieldPart part in (compExpr.Left as ValueExpression).Value.Parts)
                        {
                            if (part is DataFieldPart && (part as DataFieldPart).Text == dfpart.Text)
                            {
                                if ((compExpr.Right as ValueExpression).Value.DesignTimeValue == value)
                                {
                                    remove = true;
                                }
                            }
                        }
                    }
                }
                if (remove)
                {
                    rule.Expressions.Remove(exprLevelPair);
                    // Removing the preceding operator keeps the list alternating. Example: [A,
                    // AND, B] with B matched becomes [A]. If A is matched at index 0 there is
                    // nothing before it, so [AND, B] is left and the step after the loop trims it.
                    if (i > 0)
                    {
                        i--;
                        rule.Expressions.Remove(rule.Expressions[i]);
                    }
                }
            }
            //get rid of invalid operator rows
            if (rule.Expressions.Count > 0 && rule.Expressions[0].Exp is Operator)
            {
                // A rule may not begin with an operator row; this drops the one left when the
                // first comparison was removed.
                rule.Expressions.Remove(rule.Expressions[0]);
            }
        }

        /// <summary>
        /// Makes both the activity and the event use outcome succeeding rules, then replaces the
        /// event's outcomes with clones of the activity's. A null event or an event without an
        /// activity throws.
        /// </summary>
        public static void SyncActivityAndEventSucceedingRule(Event eventtoconfigure)
        {
            if (eventtoconfigure == null)
            {
                throw new Exception("Event not Configured.");
            }
            if (eventtoconfigure.Activity == null)
            {
                throw new Exception("Event not Added to Activity.");
            }
            // A missing rule or a rule of another type is replaced with a new default outcome
            // rule, which discards any previous rule settings.
            if (eventtoconfigure.Activity.SucceedingRule == null)
            {
                eventtoconfigure.Activity.SucceedingRule = new DefaultOutcomeSucceedingRule();
            }
            if (!(eventtoconfigure.Activity.SucceedingRule is OutcomeSucceedingRule))
            {
                eventtoconfigure.Activity.SucceedingRule = new DefaultOutcomeSucceedingRule();
            }
            if (eventtoconfigure.SucceedingRule == null)
            {
                eventtoconfigure.SucceedingRule = new DefaultOutcomeEventSucceedingRule();
            }
            if (!(eventtoconfigure.SucceedingRule is OutcomeEventSucceedingRule))
            {
                eventtoconfigure.SucceedingRule = new DefaultOutcomeEventSucceedingRule();
            }

            // The event's outcomes are removed from the end backwards and each one is disposed, so
            // the list is empty before the copy below.
            for (int i = (eventtoconfigure.SucceedingRule as OutcomeEventSucceedingRule).Outcomes.Count - 1; i >= 0; i--)
            {
                OutcomeItem currOutcomeItem = (eventtoconfigure.SucceedingRule as OutcomeEventSucceedingRule).Outcomes[i];
                (eventtoconfigure.SucceedingRule as OutcomeEventSucceedingRule).Outcomes.Remove(currOutcomeItem);
                if (currOutcomeItem != null)
                {
                    currOutcomeItem.Dispose();
                    currOutcomeItem = null;
                }
            }

            // Clones rather than shared items are added, so the event's outcome items are separate
            // objects from the activity's.
            foreach (OutcomeItem item in (eventtoconfigure.Activity.SucceedingRule as OutcomeSucceedingRule).Outcomes)
            {
                (eventtoconfigure.SucceedingRule as OutcomeEventSucceedingRule).Outcomes.Add(item.Clone<OutcomeItem>());
            }
        }



        /// <summary>
        /// Reports an empty outcome list, then, when the rule belongs to an event, checks that the
        /// event's outcome names match the activity's outcome names.
        /// </summary>
        public static void ValidateOutcomeSucceedingRule(OutcomeEventSucceedingRule eventSucceedingRule, ValidationErrorCollection validateErrorCollection)
        {
            ValidateOutcomesCollection(eventSucceedingRule.Outcomes, validateErrorCollection, eventSucceedingRule);
            
            if (eventSucceedingRule.Parent is Event)
            {
                if ((eventSucceedingRule.Parent as Event).Activity.SucceedingRule is OutcomeSucceedingRule)
                {
                    // When the activity does not use an outcome succeeding rule, the error added
                    // below takes the place of the name comparison.
                    ValidateActivityEventSucceedingRuleInSync((OutcomeSucceedingRule)(eventSucceedingRule.Parent as Event).Activity.SucceedingRule, eventSucceedingRule, validateErrorCollection);
                }
                else 
                {
                    validateErrorCollection.Add(new ValidationError("Event Succeeding Rule is of type OutcomeEventSucceedingRule but Activity Succeeding Rule is not of type OutcomeSucceedingRule!", true, eventSucceedingRule));
                }
            }            
        }

        /// <summary>
        /// Reports an empty outcome list, then compares the outcome names with those of each event
        /// that uses an outcome event succeeding rule.
        /// </summary>
        public static void ValidateOutcomeSucceedingRule(OutcomeSucceedingRule activitySucceedingRule, ValidationErrorCollection validateErrorCollection)
        {
            ValidateOutcomesCollection(activitySucceedingRule.Outcomes, validateErrorCollection, activitySucceedingRule);
            
            if (activitySucceedingRule.Parent is Activity)
            {
                foreach (Event evt in (activitySucceedingRule.Parent as Activity).Events)
                {
                    if (evt.SucceedingRule is OutcomeEventSucceedingRule)
                    {
                        OutcomeEventSucceedingRule evtSummRule = (OutcomeEventSucceedingRule)evt.SucceedingRule;
                        ValidateActivityEventSucceedingRuleInSync(activitySucceedingRule, evtSummRule, validateErrorCollection);
                    }
                    else if (evt.Type == EventTypes.Server)
                    {
                        // Only server events without an outcome event succeeding rule cause an
                        // error; other event types are skipped.
                        validateErrorCollection.Add(new ValidationError("Activity Succeeding Rule is of type OutcomeSucceedingRule but Event Succeeding Rule is not of type OutcomeEventSucceedingRule!", true, activitySucceedingRule));
                    }
                }
            }            
        }

        /// <summary>
        /// Compares outcome names in both directions and adds one error for each name missing on
        /// the other side. Example: activity outcomes {Approve, Reject} against event outcomes
        /// {Approve} gives a single error naming Reject as missing from the event rule.
        /// </summary>
        public static void ValidateActivityEventSucceedingRuleInSync(OutcomeSucceedingRule activitySucceedingRule, OutcomeEventSucceedingRule eventSucceedingRule, ValidationErrorCollection validateErrorCollection)
        {
            foreach (OutcomeItem item in eventSucceedingRule.Outcomes)
            {
                if(!activitySucceedingRule.Outcomes.Contains(item.Name))
                {
                    validateErrorCollection.Add(new ValidationError(string.Format("Outcome {0} in Event Succeeding Rule not found in Activity Succeeding Rule.", item.Name), eventSucceedingRule));
                }
            }

            foreach (OutcomeItem item in activitySucceedingRule.Outcomes)
            {
                if (!eventSucceedingRule.Outcomes.Contains(item.Name))
                {
                    validateErrorCollection.Add(new ValidationError(string.Format("Outcome {0} in Activity Succeeding Rule not found in Event Succeeding Rule.", item.Name), activitySucceedingRule));
                }
            }
        }

        /// <summary>
        /// Only a non-null, empty collection adds the "No Outcome(s) Configured." error; a null
        /// collection or a null error list adds nothing.
        /// </summary>
        public static void ValidateOutcomesCollection(Base.OutcomeCollection outcomes, ValidationErrorCollection validateErrorCollection, PersistableObject owner)
        {
            if (outcomes != null && outcomes.Count == 0 && validateErrorCollection != null)
            {
                validateErrorCollection.Add(new ValidationError("No Outcome(s) Configured.", owner));
            }
        }

        #endregion

        #region Constructors, Destructors....
        /// <summary>
        /// The finalizer runs the disposing hook with false and then sets the disposed flag.
        /// </summary>
        ~Common()
        {
            Dispose(false);
            _isDisposed = true;
        }
        #endregion

        #region Dispose

        private bool _isDisposed;

        #region IDisposable Members
        /// <summary>
        /// A second call returns at once because of the flag; the first call runs the hook with
        /// true and suppresses finalization.
        /// </summary>
        public void Dispose()
        {
            if (_isDisposed)
            {
                return;
            }

            Dispose(true);
            GC.SuppressFinalize(this);

            _isDisposed = true;
        }
        #endregion
        /// <summary>
        /// Empty hook for subclasses that release resources; disposing is true when called through
        /// Dispose and false from the finalizer.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
        }

        /// <summary>
        /// Reports whether Dispose or the finalizer has already run on this instance.
        /// </summary>
        public bool IsDisposed
        {
            get
            {
                return _isDisposed;
            }
        }
        #endregion
    }
}
