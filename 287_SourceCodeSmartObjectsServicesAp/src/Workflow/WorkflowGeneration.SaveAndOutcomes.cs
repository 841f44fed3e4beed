/*
 * Finishes and saves a generated workflow model. LinkActionsWithOutcomes walks each decision step
 * of the definition, copies its parent task's client-event actions into decision outcomes, and
 * then builds a nested if-then-else rule that picks those outcomes from the task's outcomes.
 * SerializeModelProcess turns the shared _modelProcess into JSON and adds the process ID as
 * objectId. SaveWorkflow sends a JSON document to the server through SaveKprx over an opened
 * connection and unlocks the saved process when that succeeds. LinkProcessToCategory attaches a
 * process to a category with one framework method call, and model nodes are matched to definition
 * activities by system name throughout.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SourceCode.Designer.Client;
using SourceCode.Hosting.Client.BaseAPI;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.ConfiguredRules;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Model;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.ConfiguredRules;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.Events.Client;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.Activities.DecisionActivity;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.SmartWizards;
using SourceCode.WebDesigner.Management;

namespace SourceCode.SmartObjects.Services.AppWizard.Workflow
{
    public partial class WorkflowGeneration
    {
        /// <summary>
        /// Registers six mappings on the same wizard definition, one call after another, in the
        /// fixed sequence below.
        /// </summary>
        private void AddSmartObjectWizardMappings(SmartWizardDefinition SmartWizardConfig)
        {
            AddGetSmartObjectMethodsMapping(SmartWizardConfig);
            AddGetMethodTypeMapping(SmartWizardConfig);
            AddGetMethodPropertiesMapping(SmartWizardConfig);
            AddLoadInputsMapping(SmartWizardConfig);
            AddLoadOutputsMapping(SmartWizardConfig);
            AddExecuteMapping(SmartWizardConfig);
        }

        /// <summary>
        /// Serializes with the shared settings and then re-parses into a JObject so an extra
        /// property can be added. JObject.Add throws if the serialized model already has an
        /// objectId property. Formatting.None gives compact single-line JSON.
        /// </summary>
        public string SerializeModelProcess()
        {
            JObject jObject = JObject.Parse(JsonConvert.SerializeObject((object)_modelProcess, _jsonSerializerSettings));
            jObject.Add("objectId", (JToken)_processID);
            return ((JToken)jObject).ToString(Formatting.None, Array.Empty<JsonConverter>());
        }

        /// <summary>
        /// Saves the given JSON under the name applicationName\title, so applicationName "Hr" and
        /// title "Leave" give "Hr\Leave". The same name is used to find the process again for
        /// unlocking. The connection is opened before any client call and is disposed when the
        /// using block ends, after the unlock.
        /// </summary>
        public DeploymentResult SaveWorkflow(
          string host,
          string userName,
          string jsonId,
          string applicationName,
          string title,
          string categoryId,
          string json,
          bool deploy = false)
        {
            BeltaTiaManagementClient designerManagementClient = new BeltaTiaManagementClient();
            string ProcessName = applicationName + "\\" + title;
            using (BaseAPIConnection connection = (BaseAPIConnection)((BaseAPI)designerManagementClient).CreateConnection())
            {
                connection.Open(ConnectionSettings.HostServerConnection.ConnectionString);
                // The server reply is a JSON string, deserialized into DeploymentResult with the
                // same serializer settings used for the model. Its Success flag decides whether
                // the unlock runs, and the result goes back to the caller unchanged.
                DeploymentResult jsonSave = JsonConvert.DeserializeObject<DeploymentResult>(designerManagementClient.SaveKprx(host, userName, 0, jsonId, ProcessName, json, categoryId, true, "", true, true, new Guid(), false, false), _jsonSerializerSettings);
                if (jsonSave.Success)
                    UnlockWorkflow(ProcessName, designerManagementClient);
                return jsonSave;
            }
        }

        /// <summary>
        /// Looks the process up by its full name and releases its lock if it has one. Only the
        /// first match is checked, and an empty result does nothing. The string array is wrapped in
        /// an object array so it reaches the method as one argument instead of being spread out as
        /// params.
        /// </summary>
        public void UnlockWorkflow(string ProcessName, BeltaTiaManagementClient DesignerClient)
        {
            List<ProcessInfo> objectToUnlock = JsonConvert.DeserializeObject<List<ProcessInfo>>(DesignerClient.ExecuteFrameworkMethod(FrameworkMethodInfoConstants.Hosts.SmartForms, FrameworkMethodInfoConstants.Id.Process, FrameworkMethodInfoConstants.ClassId.Processdataservice, FrameworkMethodInfoConstants.Method.GetProcessesPerNames, "", new object[1]
            {
        new string[1] { ProcessName }
            }).ToString().ToString());
            // The unlock passes the process Id and the current LockedBy value, and its returned
            // text is discarded.
            if (objectToUnlock.Count > 0 && objectToUnlock[0].IsLocked)
                DesignerClient.ExecuteFrameworkMethod(FrameworkMethodInfoConstants.Hosts.SmartForms, FrameworkMethodInfoConstants.Id.Process, FrameworkMethodInfoConstants.ClassId.Processdataservice, FrameworkMethodInfoConstants.Method.UnlockProcess, "", new object[2] { objectToUnlock[0].Id, objectToUnlock[0].LockedBy }).ToString();
        }

        /// <summary>
        /// Opens its own connection and calls the framework method with the arguments in this
        /// order: categoryId, processId, processName. The host is given as a literal here, while
        /// the other calls use the constant.
        /// </summary>
        public void LinkProcessToCategory(string categoryId, string processId, string processName)
        {
            BeltaTiaManagementClient designerManagementClient = new BeltaTiaManagementClient();
            using (BaseAPIConnection connection = (BaseAPIConnection)((BaseAPI)designerManagementClient).CreateConnection())
            {
                connection.Open(ConnectionSettings.HostServerConnection.ConnectionString);
                FrameworkMethodInfo frameworkMethodInfo = new FrameworkMethodInfo(new object[3]
                {
          categoryId,
          processId,
          processName
                })
                {
                    Host = "SmartForms",
                    Id = FrameworkMethodInfoConstants.Id.Process,
                    ClassId = FrameworkMethodInfoConstants.ClassId.Processdataservice,
                    Method = FrameworkMethodInfoConstants.Method.LinkProcessToCategory
                };
                designerManagementClient.ExecuteFrameworkMethod((IFrameworkMethodInfo)frameworkMethodInfo);
            }
        }

        /// <summary>
        /// Builds one level of the decision rule. If the client activity's outcome at OutcomeIndex
        /// was chosen, the rule picks the decision outcome at the same index; otherwise it goes on
        /// to the next index. Outcomes are matched by position across the two activities. With 2
        /// decision outcomes, index 0 gives then outcome0, else outcome1. With 3, the else branch
        /// recurses at index 1, which gives then outcome1, else outcome2. In general, the last else
        /// takes the last outcome.
        /// </summary>
        private ConfiguredIfThenElseStatement CreateIfThenElseStatement(
          Activity ClientActivity,
          Activity DecisionActivity,
          int OutcomeIndex)
        {
            DecisionActivityConfiguration activityConfiguration = ((Artefact<ActivityConfiguration, ActivityUI>)DecisionActivity).configuration as DecisionActivityConfiguration;
            ConfiguredIfThenElseStatement thenElseStatement = new ConfiguredIfThenElseStatement();
            ((Component)thenElseStatement).internalId = 1;
            ((ConfiguredStatement)thenElseStatement).directive = "k2-if-then-else-statement";
            ConfiguredComplexLogicalGroupExpression groupExpression = new ConfiguredComplexLogicalGroupExpression();
            ((Component)groupExpression).internalId = thenElseStatement.IfExpressions.Count + 1;
            ((ConfiguredExpression)groupExpression).directive = "k2-group-expression";
            ConfiguredTaskExpression configuredTaskExpression = new ConfiguredTaskExpression();
            ((ConfiguredExpression)configuredTaskExpression).directive = "k2-task-expression";
            ((Component)configuredTaskExpression).internalId = groupExpression.expressions.Count + 1;
            ActivityConfiguration configuration = ((Artefact<ActivityConfiguration, ActivityUI>)ClientActivity).configuration;
            // A reference path that finds nodes and outcomes by internalId. A client node 4 with
            // outcome 7 gives
            // root.nodes[{"internalId":4}].configuration.outcomes[{"internalId":7}].
            configuredTaskExpression.outcomeReference = "root.nodes[{\"internalId\":" + ((Component)ClientActivity).internalId.ToString() + "}].configuration.outcomes[{\"internalId\":" + ((Component)configuration.outcomes[OutcomeIndex]).internalId.ToString() + "}]";
            configuredTaskExpression.activityReference = "root.nodes[{\"internalId\":" + ((Component)ClientActivity).internalId.ToString() + "}]";
            groupExpression.expressions.Add((ConfiguredExpression)configuredTaskExpression);
            ConfiguredOutcomeStatement configuredOutcome1 = new ConfiguredOutcomeStatement();
            ((Component)configuredOutcome1).internalId = thenElseStatement.thenStatements.Count + 1;
            ((ConfiguredStatement)configuredOutcome1).directive = "k2-outcome-statement";
            configuredOutcome1.linkedOutcomeReferences.Add("root.nodes[{\"internalId\":" + ((Component)DecisionActivity).internalId.ToString() + "}].configuration.outcomes[{\"internalId\":" + ((Component)activityConfiguration.outcomes[OutcomeIndex]).internalId.ToString() + "}]");
            // Recursion goes on while at least two outcomes remain after this index, so that the
            // final level can fill its else branch with outcome OutcomeIndex + 1.
            if (OutcomeIndex + 2 < activityConfiguration.outcomes.Count)
            {
                thenElseStatement.elseStatements.Add((ConfiguredStatement)CreateIfThenElseStatement(ClientActivity, DecisionActivity, OutcomeIndex + 1));
            }
            else
            {
                ConfiguredOutcomeStatement configuredOutcome2 = new ConfiguredOutcomeStatement();
                ((Component)configuredOutcome2).internalId = thenElseStatement.elseStatements.Count + 1;
                ((ConfiguredStatement)configuredOutcome2).directive = "k2-outcome-statement";
                configuredOutcome2.linkedOutcomeReferences.Add("root.nodes[{\"internalId\":" + ((Component)DecisionActivity).internalId.ToString() + "}].configuration.outcomes[{\"internalId\":" + ((Component)activityConfiguration.outcomes[OutcomeIndex + 1]).internalId.ToString() + "}]");
                thenElseStatement.elseStatements.Add((ConfiguredStatement)configuredOutcome2);
            }
            thenElseStatement.IfExpressions.Add((ConfiguredExpression)groupExpression);
            thenElseStatement.thenStatements.Add((ConfiguredStatement)configuredOutcome1);
            return thenElseStatement;
        }

        /// <summary>
        /// Adds one decision outcome for each action of the start node's client event, which is the
        /// child found by componentId 30009. This must run before AddOutcomeExpression, because the
        /// rule built there reads these outcomes by index. First throws if either activity has no
        /// model node with its system name.
        /// </summary>
        private void LinkedDecisionOutcomesWithTaskActions(
          ProcessDefinitions.Activity StartActivity,
          ProcessDefinitions.Activity DestinationActivity)
        {
            Activity startNode = _modelProcess.nodes.First((Activity n) => n.systemName == StartActivity.SystemName);
            Activity decisionNode = _modelProcess.nodes.First((Activity n) => n.systemName == DestinationActivity.SystemName);
            Event clientEvent = startNode.children.FirstOrDefault((Event c) => c.componentId == 30009);
            if (clientEvent == null)
                return;
            DecisionActivityConfiguration configuration = ((Artefact<ActivityConfiguration, ActivityUI>)decisionNode).configuration as DecisionActivityConfiguration;
            if (configuration == null)
                return;
            ((ActivityConfiguration)configuration).isDecisionOutcomeCheckBoxChecked = true;
            ((ActivityConfiguration)configuration).outcomesEventReference = "root.nodes[{\"internalId\":" + ((Component)startNode).internalId.ToString() + "}].children[{\"internalId\":" + ((Component)clientEvent).internalId.ToString() + "}]";
            foreach (ClientEventConfigurationAction action in (((Artefact<EventConfiguration, EventUI>)clientEvent).configuration as ClientEventConfiguration).actions)
            {
                // Takes the definition outcome whose ParentOutcome equals the action title. First
                // throws if no outcome of the first event matches.
                ProcessDefinitions.Outcome destinationOutcome = DestinationActivity.events[0].outcomes.First((o => o.ParentOutcome == action.actionTitle));
                Outcome outcome = ModelFactory.CreateObject<Outcome>(ModelFactory.ModelObjects.Outcome);
                outcome.title = outcome.originalTitle = destinationOutcome.Name;
                ((Component)outcome).internalId = ((Component)action).internalId;
                // Links the new outcome to the start node's outcome that has the same title as the
                // action.
                outcome.linkedOutcomeReference = "root.nodes[{\"internalId\":" + ((Component)startNode).internalId.ToString() + "}].configuration.outcomes[{\"internalId\":" + ((Component)((ActivityConfiguration)startNode.configuration).outcomes.First((o => o.title == action.actionTitle))).internalId.ToString() + "}]";
                ((ActivityConfiguration)configuration).outcomes.Add(outcome);
                _outcomeMappings.Add(((NamedObject)decisionNode).systemName + "_" + action.actionTitle, ((Component)outcome).internalId);
                CreateOutcomeReferences(decisionNode, destinationOutcome);
            }
        }

        /// <summary>
        /// Uses the same guards as LinkedDecisionOutcomesWithTaskActions: it needs the start node's
        /// componentId 30009 child and a DecisionActivityConfiguration. It replaces any existing
        /// outcomeRule with a new rule holding one if-then-else chain that starts at outcome 0.
        /// </summary>
        private void AddOutcomeExpression(ProcessDefinitions.Activity StartActivity, ProcessDefinitions.Activity DecisionActivity)
        {
            Activity decisionNode = _modelProcess.nodes.First((Func<Activity, bool>)(a => ((NamedObject)a).systemName == DecisionActivity.SystemName));
            Activity startNode = _modelProcess.nodes.First((Func<Activity, bool>)(a => ((NamedObject)a).systemName == StartActivity.SystemName));
            if (((IEnumerable<Event>)((ArtefactNode<ActivityConfiguration, ActivityUI, Event>)startNode).children).FirstOrDefault((Func<Event, bool>)(c => ((Component)c).componentId == 30009)) == null || !(((Artefact<ActivityConfiguration, ActivityUI>)decisionNode).configuration is DecisionActivityConfiguration configuration))
                return;
            ConfiguredDecisionRule configuredDecisionRule = new ConfiguredDecisionRule();
            ((ConfiguredRule)configuredDecisionRule).statements.Add((ConfiguredStatement)CreateIfThenElseStatement(startNode, decisionNode, 0));
            ((ActivityConfiguration)configuration).outcomeRule = (ConfiguredRule)configuredDecisionRule;
        }

        /// <summary>
        /// Fills in the shared GUID and load method first, then adds the save method and title
        /// property, which only the main SmartObject setting receives.
        /// </summary>
        private void PopulateMainSmartObjectConfig(
          ProcessConfig Config,
          ProcessDefinitions.SmartObjectSetting SmOSetting)
        {
            PopulateSmartObjectConfig(Config, SmOSetting);
            SmOSetting.SaveMethod = Config.MainSmartObjectSaveMethod;
            SmOSetting.TitleProperty = Config.MainSmartObjectTitleField;
        }

        private void PopulateSmartObjectConfig(
          ProcessConfig Config,
          ProcessDefinitions.SmartObjectSetting SmOSetting)
        {
            // Both values come from the main SmartObject fields of the config, and the GUID is
            // stored in its string form.
            SmOSetting.Guid = Config.MainSmartObjectGUID.ToString();
            SmOSetting.LoadMethod = Config.MainSmartObjectLoadMethod;
        }

        /// <summary>
        /// For each activity whose Template is "DecisionStep", the first parent is treated as the
        /// start activity. The outcomes are created first and the rule second, because the rule
        /// refers to the outcomes by index.
        /// </summary>
        private void LinkActionsWithOutcomes(ProcessDefinitions.Process WorkingProcess)
        {
            foreach (ProcessDefinitions.Activity decisionAct in WorkingProcess.activities.Where<ProcessDefinitions.Activity>((Func<ProcessDefinitions.Activity, bool>)(d => d.Template == "DecisionStep")))
            {
                ProcessDefinitions.Activity StartActivity = WorkingProcess.activities.First<ProcessDefinitions.Activity>((Func<ProcessDefinitions.Activity, bool>)(p => p.SystemName == decisionAct.parents[0].Name));
                LinkedDecisionOutcomesWithTaskActions(StartActivity, decisionAct);
                AddOutcomeExpression(StartActivity, decisionAct);
            }
        }
    }
}
