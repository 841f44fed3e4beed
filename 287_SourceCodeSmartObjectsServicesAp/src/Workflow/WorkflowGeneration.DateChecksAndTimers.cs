/*
 * Builds workflow-designer configuration for decision, timer and split activities, and sends each
 * event of an activity definition to the method that configures it. The decision builders load a
 * DecisionActivityConfiguration from an embedded JSON resource, call GetSmartObjectMethodFieldERD
 * for return fields of the load method of the process's "Main" SmartObject, point outcome rule
 * references at the working activity's node by its internalId, and then replace the activity's
 * configuration. SetTimerConfiguration and SetSplitConfiguration instead change the configuration
 * already on the activity, so that activity must already carry the matching configuration type.
 * AddEvents picks the handler from the lower-cased event type.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SourceCode.Framework.Serialization;
using SourceCode.HostClientAPI;
using SourceCode.SmartObjects.Client;
using SourceCode.SmartObjects.Services.Management;
using SourceCode.SmartObjects.Services.Management.Batch;
using SourceCode.WebDesigner.Framework.ObjectModel.Core;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.ConfiguredRules;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Model;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.ConfiguredRules;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.Events.Client;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.Activities;
using SourceCode.SmartObjects.Services.AppWizard.ProcessDefinitions;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.Activities.EventActivity;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.Activities.DecisionActivity;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.Activities.MilestoneActivity;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.Activities.SplitActivity;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.Events;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.Activities.TimerActivity;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.Conditions.ValueConditions;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.ConfiguredSmartFields;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.ConfiguredSmartObjects;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.Events.SmartObject;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.Events.Generic.ClientOperations;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Helpers;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Collections;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Entities;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Validation;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Entities;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.ComponentSettings;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.Events.Client.Actions;
using SourceCode.Data.SmartObjectsClient;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.ExternalReferences;
using SourceCode.SmartObjects.Authoring;
using SourceCode.SmartObjects.Services.Management.SoType;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.Conditions.ValueConditions.ValueTypes;
using Activity = SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.Activity;
using Event = SourceCode.SmartObjects.Services.AppWizard.ProcessDefinitions.Event;
using Outcome = SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.Outcome;


namespace SourceCode.SmartObjects.Services.AppWizard.Workflow
{
    public partial class WorkflowGeneration
    {
        /// <summary>
        /// Builds the decision that compares the planned completion data, using the
        /// CheckPlannedCompletionDate template and the CompletedOn and CloseOn return fields of the
        /// Main SmartObject's load method.
        /// </summary>
        private void CreateCloseDateCheck(Activity WorkingActivity, Event Event, SourceCode.SmartObjects.Services.AppWizard.ProcessDefinitions.Process MainProcess)
        {

            // A new ComponentController is created on each call and is used here only to
            // deserialize the template JSON into a typed configuration.
            ComponentController Ctrl = new ComponentController();
            DecisionActivityConfiguration activityConfig;
            // The resource is read from the assembly that holds ModelFactory, under
            // Constants.AssemblyNamespace plus ".JsonDefinitions."; if no resource has that name
            // the stream is null and the StreamReader constructor throws ArgumentNullException.
            using (Stream reader = typeof(ModelFactory).Assembly.GetManifestResourceStream(Constants.AssemblyNamespace + $".JsonDefinitions.CheckPlannedCompletionDate.json"))
            using (StreamReader streamReader = new StreamReader(reader))
                activityConfig = Ctrl.LoadFromJson<DecisionActivityConfiguration>(streamReader.ReadToEnd());

            // First throws InvalidOperationException when no SmartObject setting has Type exactly
            // "Main", because the string comparison is case-sensitive.
            var SmO = MainProcess.smartObjectSettings.First(s => s.Type == "Main");
            var SO = GetSmartObject(SmO.Guid);
            // Both fields come from the same load method and use
            // ExternalReferenceFieldType.Return.
            GetSmartObjectMethodFieldERD(SO, SmO.LoadMethod, "CompletedOn", ExternalReferenceFieldType.Return);
            GetSmartObjectMethodFieldERD(SO, SmO.LoadMethod, "CloseOn", ExternalReferenceFieldType.Return);

            // Doubled braces in the interpolated string emit literal braces, so internalId 5 gives
            // root.nodes[{"internalId":5}].configuration.outcomeRule. Only the first outcome is
            // changed; any further outcomes keep the reference stored in the template.
            activityConfig.outcomes[0].outcomeRuleReference = $"root.nodes[{{\"internalId\":{WorkingActivity.internalId}}}].configuration.outcomeRule";

            ConfiguredIfThenElseStatement conditionStatement = activityConfig.outcomeRule.statements[0] as ConfiguredIfThenElseStatement;

            // Assigning the loaded template replaces whatever configuration the activity held
            // before, so this must run after any step that set that configuration.
            WorkingActivity.configuration = activityConfig;
        }

        /// <summary>
        /// Follows the same steps as CreateCloseDateCheck, but with the CheckExtension template and
        /// only the Extended return field.
        /// </summary>
        private void CreateInlineFunctionExtendedCheck(Activity WorkingActivity, Event Event, SourceCode.SmartObjects.Services.AppWizard.ProcessDefinitions.Process MainProcess)
        {

            ComponentController Ctrl = new ComponentController();
            DecisionActivityConfiguration activityConfig;
            using (Stream reader = typeof(ModelFactory).Assembly.GetManifestResourceStream(Constants.AssemblyNamespace + $".JsonDefinitions.CheckExtension.json"))
            using (StreamReader streamReader = new StreamReader(reader))
                activityConfig = Ctrl.LoadFromJson<DecisionActivityConfiguration>(streamReader.ReadToEnd());

            var SmO = MainProcess.smartObjectSettings.First(s => s.Type == "Main");
            var SO = GetSmartObject(SmO.Guid);
            GetSmartObjectMethodFieldERD(SO, SmO.LoadMethod, "Extended", ExternalReferenceFieldType.Return);

            activityConfig.outcomes[0].outcomeRuleReference = $"root.nodes[{{\"internalId\":{WorkingActivity.internalId}}}].configuration.outcomeRule";

            ConfiguredIfThenElseStatement conditionStatement = activityConfig.outcomeRule.statements[0] as ConfiguredIfThenElseStatement;

            WorkingActivity.configuration = activityConfig;
        }

        /// <summary>
        /// Uses the CheckActiveDatePast template with the ActiveFrom field; it differs from
        /// CreateInlineFunctionCheckForActiveFrom only in the template it loads.
        /// </summary>
        private void CreateInlineFunctionCheckForActiveFromPast(Activity WorkingActivity, Event Event, SourceCode.SmartObjects.Services.AppWizard.ProcessDefinitions.Process MainProcess)
        {

            ComponentController Ctrl = new ComponentController();
            DecisionActivityConfiguration activityConfig;
            using (Stream reader = typeof(ModelFactory).Assembly.GetManifestResourceStream(Constants.AssemblyNamespace + $".JsonDefinitions.CheckActiveDatePast.json"))
            using (StreamReader streamReader = new StreamReader(reader))
                activityConfig = Ctrl.LoadFromJson<DecisionActivityConfiguration>(streamReader.ReadToEnd());

            var SmO = MainProcess.smartObjectSettings.First(s => s.Type == "Main");
            var SO = GetSmartObject(SmO.Guid);
            GetSmartObjectMethodFieldERD(SO, SmO.LoadMethod, "ActiveFrom", ExternalReferenceFieldType.Return);

            activityConfig.outcomes[0].outcomeRuleReference = $"root.nodes[{{\"internalId\":{WorkingActivity.internalId}}}].configuration.outcomeRule";

            ConfiguredIfThenElseStatement conditionStatement = activityConfig.outcomeRule.statements[0] as ConfiguredIfThenElseStatement;

            WorkingActivity.configuration = activityConfig;
        }

        /// <summary>
        /// Uses the CheckActiveDate template with the same ActiveFrom field as the past-date
        /// variant.
        /// </summary>
        private void CreateInlineFunctionCheckForActiveFrom(Activity WorkingActivity, Event Event, SourceCode.SmartObjects.Services.AppWizard.ProcessDefinitions.Process MainProcess)
        {

            ComponentController Ctrl = new ComponentController();
            DecisionActivityConfiguration activityConfig;
            using (Stream reader = typeof(ModelFactory).Assembly.GetManifestResourceStream(Constants.AssemblyNamespace + $".JsonDefinitions.CheckActiveDate.json"))
            using (StreamReader streamReader = new StreamReader(reader))
                activityConfig = Ctrl.LoadFromJson<DecisionActivityConfiguration>(streamReader.ReadToEnd());

            var SmO = MainProcess.smartObjectSettings.First(s => s.Type == "Main");
            var SO = GetSmartObject(SmO.Guid);
            GetSmartObjectMethodFieldERD(SO, SmO.LoadMethod, "ActiveFrom", ExternalReferenceFieldType.Return);

            activityConfig.outcomes[0].outcomeRuleReference = $"root.nodes[{{\"internalId\":{WorkingActivity.internalId}}}].configuration.outcomeRule";

            ConfiguredIfThenElseStatement conditionStatement = activityConfig.outcomeRule.statements[0] as ConfiguredIfThenElseStatement;

            WorkingActivity.configuration = activityConfig;
        }

        /// <summary>
        /// Builds the CloseOn decision from the CloseDateDecision template. Unlike the other
        /// builders, it gives every outcome the rule reference and rewrites both branches of the
        /// first if/then/else statement so that they point at this node's outcomes.
        /// </summary>
        private void CreateInlineFunctionCheckForCloseOn(Activity WorkingActivity, Event Event, SourceCode.SmartObjects.Services.AppWizard.ProcessDefinitions.Process MainProcess)
        {

            ComponentController Ctrl = new ComponentController();
            DecisionActivityConfiguration activityConfig;
            using (Stream reader = typeof(ModelFactory).Assembly.GetManifestResourceStream(Constants.AssemblyNamespace + $".JsonDefinitions.CloseDateDecision.json"))
            using (StreamReader streamReader = new StreamReader(reader))
                activityConfig = Ctrl.LoadFromJson<DecisionActivityConfiguration>(streamReader.ReadToEnd());

            var SmO = MainProcess.smartObjectSettings.First(s => s.Type == "Main");
            var SO = GetSmartObject(SmO.Guid);
            GetSmartObjectMethodFieldERD(SO, SmO.LoadMethod, "CloseOn", ExternalReferenceFieldType.Return);

            // Every outcome of this template gets the reference to this node's outcomeRule, not
            // just the first.
            foreach (Outcome O in activityConfig.outcomes)
            {
                O.outcomeRuleReference = $"root.nodes[{{\"internalId\":{WorkingActivity.internalId}}}].configuration.outcomeRule";
            }

            // The as cast yields null if the template's first statement is not an if/then/else,
            // and then the thenStatements access below throws NullReferenceException.
            ConfiguredIfThenElseStatement conditionStatement = activityConfig.outcomeRule.statements[0] as ConfiguredIfThenElseStatement;

            var IfOutcome = conditionStatement.thenStatements[0] as ConfiguredOutcomeStatement;
            // The then branch is tied to the outcome with internalId 1. selectedItems key and
            // linkedOutcomeReferences are both set so that the two stay the same, and the template
            // must hold outcomes with internalIds 1 and 2.
            IfOutcome.selectedItems[0].key = $"root.nodes[{{\"internalId\":{WorkingActivity.internalId}}}].configuration.outcomes[{{\"internalId\":1}}]";
            IfOutcome.linkedOutcomeReferences[0] = $"root.nodes[{{\"internalId\":{WorkingActivity.internalId}}}].configuration.outcomes[{{\"internalId\":1}}]";

            var ElseOutcome = conditionStatement.elseStatements[0] as ConfiguredOutcomeStatement;
            // The else branch is tied to the outcome with internalId 2, using the same node path
            // as the then branch.
            ElseOutcome.selectedItems[0].key = $"root.nodes[{{\"internalId\":{WorkingActivity.internalId}}}].configuration.outcomes[{{\"internalId\":2}}]";
            ElseOutcome.linkedOutcomeReferences[0] = $"root.nodes[{{\"internalId\":{WorkingActivity.internalId}}}].configuration.outcomes[{{\"internalId\":2}}]";

            WorkingActivity.configuration = activityConfig;
        }

        /// <summary>
        /// Changes the timer configuration already on the activity in place; if the activity's
        /// configuration is not a TimerActivityConfiguration, the cast yields null and the first
        /// assignment throws.
        /// </summary>
        private void SetTimerConfiguration(Activity WorkingActivity, Event Event, SourceCode.SmartObjects.Services.AppWizard.ProcessDefinitions.Process MainProcess)
        {
            TimerActivityConfiguration TimerConfiguration = WorkingActivity.configuration as TimerActivityConfiguration;
            TimerConfiguration.priority = ActivityPriorityTypes.Normal;
            TimerConfiguration.decisionOptionType = DecisionOptionType.List;

            // Only the "SpecificDate" wait type is handled; any other WaitFor value, including a
            // period of time, ends in an exception.
            if (Event.TimerConfig.WaitFor == "SpecificDate")
            {
                // For a specific date the deadline is set to redirect, noDeadline and dateChecked
                // are both set to true, and it is restricted to working hours.
                TimerConfiguration.deadline.actionType = DeadlineActionType.RedirectTo;
                TimerConfiguration.deadline.noDeadline = true;
                TimerConfiguration.deadline.dateChecked = true;
                TimerConfiguration.deadline.withinWorkingHoursOnly = true;

                // A "Reference" date takes its value from a property of another event's
                // SmartObject; any other Type throws.
                if (Event.TimerConfig.SpecificDateConfig.Type == "Reference")
                {
                    // Searches the events of all activities in the process and takes the first
                    // whose Name matches, so when names repeat the earliest activity and event
                    // win. A name with no match leaves RefEvent null.
                    var RefEvent = MainProcess.activities.SelectMany(a => a.events).FirstOrDefault(e => e.Name == Event.TimerConfig.SpecificDateConfig.ReferenceEvent);
                    // Passes the referenced event's SmartObject details, the named property and
                    // the deadline's specificDate smartFields collection to
                    // AddReferenceFieldToCollection.
                    AddReferenceFieldToCollection(RefEvent.SmODetails, TimerConfiguration.deadline.specificDate.smartFields, Event.TimerConfig.SpecificDateConfig.PropertyName);
                }
                else
                {
                    throw new Exception("Timer config from SmartObject not implemented yet");
                }
            }
            else
            {
                throw new Exception("Period of Time not implemented yet for a Timer Activity");
            }

        }

        /// <summary>
        /// Events are handled in the order they are defined, and each one changes the same working
        /// activity, so later events can build on or override changes made by earlier ones.
        /// </summary>
        private void AddEvents(Activity WorkingActivity, SourceCode.SmartObjects.Services.AppWizard.ProcessDefinitions.Activity ActivityDef, SourceCode.SmartObjects.Services.AppWizard.ProcessDefinitions.Process MainProcess)
        {
            foreach (var Event in ActivityDef.events)
            {

                // Lower-casing makes the match case-insensitive, so "Timer" and "TIMER" both reach
                // SetTimerConfiguration.
                switch (Event.Type.ToLower())
                {
                    case "smo":
                        AddSmartObjectEvent(WorkingActivity, Event);
                        break;

                    case "client":
                        AddClientEvent(WorkingActivity, Event, MainProcess);
                        break;

                    case "mail":
                        AddEmailEvent(WorkingActivity, Event, MainProcess);
                        break;

                    case "setfolio":
                        AddSetFolioEvent(WorkingActivity, Event);
                        break;

                    case "reference":
                        AddReferenceEvent(WorkingActivity, Event);
                        break;

                    case "timer":
                        SetTimerConfiguration(WorkingActivity, Event, MainProcess);
                        break;

                    case "split":
                        SetSplitConfiguration(WorkingActivity, Event);
                        break;

                    case "decision":
                        SetDecisionConfiguration(WorkingActivity, Event, MainProcess);
                        break;

                    // Event types not listed above are skipped without error.
                    default:
                        break;
                }
            }

        }

        /// <summary>
        /// Appends one outcome to the split's existing outcomes for each outcome in the event
        /// definition, and links each one through SetOutcomeReference.
        /// </summary>
        private void SetSplitConfiguration(Activity WorkingActivity, Event Event)
        {
            SplitActivityConfiguration activityConf = WorkingActivity.configuration as SplitActivityConfiguration;
            foreach (var Outcome in Event.outcomes)
            {
                var Outcomes = activityConf.outcomes;
                var NewO = new SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.Outcome()
                {
                    title = Outcome.Name,
                };
                // The new internalId is the current count plus one. With two existing outcomes the
                // new one gets 3, and after the Add the count passed below is also 3, so
                // SetOutcomeReference receives the new outcome's internalId. This holds only if
                // the existing ids run 1..n.
                NewO.internalId = activityConf.outcomes.Count + 1;
                // The new outcome is created with no action rule.
                NewO.actionRule = null;
                Outcomes.Add(NewO);
                SetOutcomeReference(WorkingActivity, Outcome, activityConf.outcomes.Count);
            }
            // The deadline is set once after the loop: redirect action, no deadline email action,
            // noDeadline set to true, and working hours only.
            activityConf.deadline.actionType = DeadlineActionType.RedirectTo;
            activityConf.deadline.deadlineEmailAction = null;
            activityConf.deadline.noDeadline = true;
            activityConf.deadline.withinWorkingHoursOnly = true;
        }

        /// <summary>
        /// Points the first smart field of the client event's custom form URL at the RuntimeURL
        /// external reference definition. It needs a ClientEventConfiguration whose form is a
        /// CustomForm with an EnvironmentField at index 0; otherwise a cast yields null and the
        /// line throws.
        /// </summary>
        private void UpdateExternalReferences(ClientEvent workingEvent)
        {
            (((workingEvent.configuration as ClientEventConfiguration).formConfiguration as CustomForm).url.smartFields[0] as EnvironmentField).environmentFieldReference = $"root.externalReferenceDefinitions[{{\"internalId\":{_externalReferences["RuntimeURL"]}}}]";
        }
    }
}
