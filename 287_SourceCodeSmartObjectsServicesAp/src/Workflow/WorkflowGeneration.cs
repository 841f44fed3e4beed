/*
 * Builds a workflow model process from a process definition. AddActivities walks each definition
 * activity, creates a model node whose kind depends on the step template, and gives it a position
 * and a sequential internal id recorded in _acts. It then calls AddEvents and picks the node's UI
 * template and icon from the children that call produced. Client events get their recipients
 * through AddDestinations, which adds originator or item-reference user expressions to the first
 * destination set. Decision activities are set up by SetDecisionConfiguration: it matches the
 * outcome rule text against fixed patterns, may swap in a configuration loaded from JSON, and then
 * binds each outcome to a port. The class is partial, and its lookups such as _modelProcess and
 * _itemReferences must already hold the entries these methods index into.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SourceCode.SmartObjects.Services.AppWizard.Workflow.Helpers;
using System.Collections;
using WDO = SourceCode.WebDesigner.Framework.ObjectModel;
using Newtonsoft.Json;
using SourceCode.SmartObjects.Services.AppWizard.ProcessDefinitions;
using SourceCode.SmartObjects.Services.AppWizard.Helpers;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.ConfiguredSmartFields;
using SourceCode.SmartObjects.Metadata;
using System.IO;
using System.Reflection;
using System.ComponentModel;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.ActivityUIs;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.Events.Client;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.ConfiguredSmartFields;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.ConfiguredRules;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Model;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Collections;

namespace SourceCode.SmartObjects.Services.AppWizard.Workflow
{
    public partial class WorkflowGeneration
    {
        // Private Variables
        private WDO.Workflow.Process.K2Process.K2Process _modelProcess;
        private Guid _processID;
        /// <summary>
        /// Maps each activity's internal id to its system name; AddActivities adds one entry per
        /// activity it creates.
        /// </summary>
        private SortedList<int, string> _acts = new SortedList<int, string>();
        private SortedList<int, string> _lines = new SortedList<int, string>();
        private SortedList<string, int> _externalReferences = new SortedList<string, int>();
        private SortedList<string, string> _externalSmartWizardFields = new SortedList<string, string>();
        private SortedList<string, string> _dataFieldReferences = new SortedList<string, string>();
        /// <summary>
        /// Keyed by smart object name, an underscore and a method name; AddReferenceAsDestination
        /// reads it by indexer, so the key must already exist.
        /// </summary>
        private SortedList<string, string> _itemReferences = new SortedList<string, string>();
        private SortedList<string, string> _smoErds = new SortedList<string, string>();
        private SortedList<string, string> _smoMethodErds = new SortedList<string, string>();
        private SortedList<string, string> _smoMethodFieldErds = new SortedList<string, string>();
        private SortedList<string, int> _outcomeMappings = new SortedList<string, int>();
        private Dictionary<string, SourceCode.SmartObjects.Client.SmartObject> _workingSmOs = new Dictionary<string, SourceCode.SmartObjects.Client.SmartObject>();
        private ProcessConfig _processConfig;
        private int _activityCounter;

        
        /// <summary>
        /// Maps a type name to a model activity kind; any name not listed, including null (a null
        /// string falls to default in a C# switch), yields PlaceHolder.
        /// </summary>
        private ModelFactory.ModelActivityObjects GetActivityType(string ActivityType)
        {
            switch (ActivityType)
            {
                case "Default": return ModelFactory.ModelActivityObjects.EmptyActivity;
                case "Split": return ModelFactory.ModelActivityObjects.SplitActivity;
                case "Start": return ModelFactory.ModelActivityObjects.StartActivity;
                case "Review": return ModelFactory.ModelActivityObjects.ReviewActivity;
                case "MultiStep": return ModelFactory.ModelActivityObjects.MultiStep;
                default: return ModelFactory.ModelActivityObjects.PlaceHolder;
            }
        }

        // Generate Activities and Events
        private void AddActivities(ProcessDefinitions.Process Definition)
        {
            // First throws InvalidOperationException when no smart object setting has Type "Main",
            // so every definition passed in needs one.
            var mainSmartObject = Definition.smartObjectSettings.First(x => x.Type == "Main");

            foreach (ProcessDefinitions.Activity WorkingActivity in Definition.activities)
            {
                WDO.Workflow.Process.K2Process.Activity NewActivity;

                // Only these four templates get a dedicated node kind; every other template value,
                // including null, produces an empty activity that its events later fill.
                switch (WorkingActivity.Template)
                {
                    case "DecisionStep":
                        NewActivity = ModelFactory.CreateActivity<WDO.Workflow.Process.K2Process.Activity>(ModelFactory.ModelActivityObjects.DecisionActivity);
                        break;
                    case "EndStep":
                        NewActivity = ModelFactory.CreateActivity<WDO.Workflow.Process.K2Process.Activity>(ModelFactory.ModelActivityObjects.EndActivity);
                        break;
                    case "TimerStep":
                        NewActivity = ModelFactory.CreateActivity<WDO.Workflow.Process.K2Process.Activity>(ModelFactory.ModelActivityObjects.Timer);
                        break;
                    case "SplitStep":
                        NewActivity = ModelFactory.CreateActivity<WDO.Workflow.Process.K2Process.Activity>(ModelFactory.ModelActivityObjects.SplitActivity);
                        break;
                    default:
                        NewActivity = ModelFactory.CreateActivity<WDO.Workflow.Process.K2Process.Activity>(ModelFactory.ModelActivityObjects.EmptyActivity);
                        break;
                }


                // Setup up the default values for the Activity
                NewActivity.title = WorkingActivity.DisplayName;
                NewActivity.systemName = WorkingActivity.SystemName;


                NewActivity.ui.x = WorkingActivity.PositionX;
                NewActivity.ui.y = WorkingActivity.PositionY;

                // Ids are one-based and follow the node count: with three nodes already in the
                // process the new activity gets 4. The node is only added at the end of the loop,
                // so the count stays the same while AddEvents runs and events see this same id.
                NewActivity.internalId = _modelProcess.nodes.Count + 1;

                // Assign icon
                NewActivity.ui.icon = WorkingActivity.Icon;

                // SortedList.Add throws ArgumentException if this id is already present.
                _acts.Add(NewActivity.internalId, NewActivity.systemName);

                // Add events to the newly created activity
                AddEvents(NewActivity, WorkingActivity, Definition);

                // The template is chosen after AddEvents because it depends on how many child
                // events were attached: two or more give MultiStep, exactly one gives DefaultStep.
                // With none, a template the factory already set is kept, and only an empty
                // template becomes PlaceholderStep.
                if (NewActivity.children.Count > 1)
                {
                    NewActivity.ui.template = "MultiStep";
                }
                else if (NewActivity.children.Count == 1)
                {
                    NewActivity.ui.template = "DefaultStep";
                }
                else if (NewActivity.ui.template == string.Empty)
                {
                    NewActivity.ui.template = "PlaceholderStep";
                }

                // Check if there is an icon on the event
                if (NewActivity.ui.icon == null || NewActivity.ui.icon.Length == 0)
                {
                    // An activity with no icon of its own borrows the first child event's icon;
                    // with no children it keeps the empty or null icon.
                    if (NewActivity.children.Count > 0)
                    {
                        NewActivity.ui.icon = ((WDO.Workflow.Process.K2Process.Event)NewActivity.children[0]).ui.icon;
                    }
                }


                // Adding the node here raises the count by one, so the next activity's internal id
                // is one higher.
                _modelProcess.nodes.Add(NewActivity);
            }
        }

        
        /// <summary>
        /// Destinations are handled in list order, one per entry. SmO throws at once. Static and
        /// any unlisted type add nothing. Repeated Originator or Reference entries each add a
        /// separate expression.
        /// </summary>
        private void AddDestinations(WDO.Workflow.Process.K2Process.Events.Client.ClientEvent WorkingEvent, ProcessDefinitions.Event EventDefinition, ProcessDefinitions.Process MainProcess)
        {
            foreach (ProcessDefinitions.Destination Dest in EventDefinition.destinations)
            {
                switch (Dest.Type)
                {
                    case "SmO":
                        throw new Exception("SmartObjects not allowed for Destinations yet");
                    case "Originator":
                        AddOriginatorAsDestination(WorkingEvent, EventDefinition);
                        break;
                    case "Reference":
                        AddReferenceAsDestination(WorkingEvent, EventDefinition, Dest, MainProcess);
                        break;
                    case "Static":
                        break;
                }
            }
        }

        private void AddOriginatorAsDestination(WDO.Workflow.Process.K2Process.Events.Client.ClientEvent WorkingEvent, ProcessDefinitions.Event EventDefinition)
        {
            // A fixed, non-dynamic user expression holding only the originator field; its
            // internalId is always 1.
            WDO.Core.ConfiguredSmartFields.Expression NewExp = new WDO.Core.ConfiguredSmartFields.Expression() { internalId = 1, type = "User", isDynamic = false };
            WDO.Workflow.ConfiguredSmartFields.WorkflowContextField OriginatorField = ModelFactory.CreateObject<WDO.Workflow.ConfiguredSmartFields.WorkflowContextField>(ModelFactory.ModelObjects.Originator);
            NewExp.smartFields.Add(OriginatorField);
            // Always appends to destination set index 0, so the event's configuration must already
            // contain at least one destination set.
            WorkingEvent.configuration.destinationSets[0].destinationItems.Add(NewExp);
        }

        private void AddReferenceAsDestination(WDO.Workflow.Process.K2Process.Events.Client.ClientEvent WorkingEvent, ProcessDefinitions.Event EventDefinition, ProcessDefinitions.Destination Dest, ProcessDefinitions.Process MainProcess)
        {
            // Unlike the originator expression, this one is marked dynamic because its value comes
            // from an item reference field.
            var NewExp = new WDO.Core.ConfiguredSmartFields.Expression() { internalId = 1, type = "User", isDynamic = true };
            // The given destination's ReferenceEvent is used. First throws if no event in the
            // process carries that name.
            var SourceEvent = MainProcess.activities.SelectMany(a => a.events).First(e => e.Name == Dest.ReferenceEvent);
            // The referenced event is the source of the smart object GUID and method name used for
            // both lookups below.
            WDO.Workflow.ConfiguredSmartFields.ItemReferenceField ItemReference = ModelFactory.CreateObject<WDO.Workflow.ConfiguredSmartFields.ItemReferenceField>(ModelFactory.ModelObjects.ItemReferenceSmartField);

            var refSmartObject = GetSmartObject(SourceEvent.SmODetails.GUID);

            // The key joins the smart object name and method name with an underscore, for example
            // Task and Create give "Task_Create". A missing key throws KeyNotFoundException.
            ItemReference.itemReferenceDefinitionReference = this._itemReferences[refSmartObject.Name + "_" + SourceEvent.SmODetails.MethodName];
            // Points the reference at the UniqueName return field of the source event's smart
            // object method.
            ItemReference.smartObjectPropertyReference = this.GetSmartObjectMethodFieldERD(refSmartObject, SourceEvent.SmODetails.MethodName, "UniqueName", ExternalReferenceFieldType.Return);

            ItemReference.customItemReferenceTitle = SourceEvent.Name;
            ItemReference.title = "UniqueName";
            // NewExp was just created with no smart fields, so this id is always 1.
            ItemReference.internalId = NewExp.smartFields.Count + 1;

            NewExp.smartFields.Add(ItemReference);

            // Exception logging is switched on for the event whenever a reference destination is
            // added.
            WorkingEvent.configuration.exceptionSettings.logException = true;

            WorkingEvent.configuration.destinationSets[0].destinationItems.Add(NewExp);
        }

        private void CreateOutcomeReferences(WDO.Workflow.Process.K2Process.Activity WorkingActivity, ProcessDefinitions.Outcome Outcome)
        {
            // Get the right port collection to add the outcome port to. Corrects which direction the line goes out and where it connects.
            VariantListCollection<ArtefactNodePort> Ports;
            // The port side decides which edge of the node the outcome line leaves from. Any value
            // other than the four lower-case names throws, so matching is case-sensitive.
            switch (Outcome.PortLocation)
            {
                case "top":
                    Ports = WorkingActivity.ui.topPorts;
                    break;
                case "left":
                    Ports = WorkingActivity.ui.leftPorts;
                    break;
                case "right":
                    Ports = WorkingActivity.ui.rightPorts;
                    break;
                case "bottom":
                    Ports = WorkingActivity.ui.bottomPorts;
                    break;
                default:
                    throw new Exception("Invalid Port Type Supplied");
            }
            
            
            // Only create a port if its mapped to an outcome
            WDO.Workflow.Process.K2Process.Outcome Oc = WorkingActivity.configuration.outcomes.FirstOrDefault(o => o.title == Outcome.Name);
            // A port is bound only when the activity's configuration already has an outcome whose
            // title exactly matches the definition's outcome name; otherwise the outcome is
            // skipped without error.
            if (Oc != null)
            {
                // int.Parse throws FormatException on a non-numeric index, and the index must lie
                // within the chosen port collection. For activity id 4 and outcome id 2 the
                // reference is
                // root.nodes[{"internalId":4}].configuration.outcomes[{"internalId":2}].
                Ports[int.Parse(Outcome.PortIndex)].outcomeReference =
                       "root.nodes[{\"internalId\":" + WorkingActivity.internalId.ToString() + "}].configuration.outcomes[{\"internalId\":" + Oc.internalId.ToString() + "}]";
            }

        }

        
        private void SetDecisionConfiguration(WDO.Workflow.Process.K2Process.Activity WorkingActivity, ProcessDefinitions.Event Event, ProcessDefinitions.Process MainProcess)
        {
            // The if-statement is compared as exact text against six known patterns. A null rule
            // or an unmatched statement leaves the activity's configuration unchanged.
            if (Event.OutcomeRule != null)
            {
                if (Event.OutcomeRule.IfStatement == "InlineFunction:Length(Reference:CloseOn)_gt_Text:0")
                {
                    this.CreateInlineFunctionCheckForCloseOn(WorkingActivity, Event, MainProcess);
                }
                else if (Event.OutcomeRule.IfStatement == "InlineFunction:Length(Reference:ActiveFrom)_gt_Text:0")
                {
                    this.CreateInlineFunctionCheckForActiveFrom(WorkingActivity, Event, MainProcess);
                }
                else if (Event.OutcomeRule.IfStatement == "Reference:ActiveFrom_lte_InlineFunction:Now")
                {
                    this.CreateInlineFunctionCheckForActiveFromPast(WorkingActivity, Event, MainProcess);
                }
                else if (Event.OutcomeRule.IfStatement == "Reference:Extended_eq_InlineFunction:True")
                {
                    this.CreateInlineFunctionExtendedCheck(WorkingActivity, Event, MainProcess);
                }
                else if (Event.OutcomeRule.IfStatement == "Reference:CloseOn_lt_Reference:CompletedOn")
                {
                    this.CreateCloseDateCheck(WorkingActivity, Event, MainProcess);
                }
                else if (Event.OutcomeRule.IfStatement == "Reference:ApprovalStatus_gt_Text:Add")
                {
                    this.CreateCollabActionCheck(WorkingActivity, Event, MainProcess);
                }
            }

            // Ports are bound after any configuration swap above, because CreateOutcomeReferences
            // looks up outcomes in WorkingActivity.configuration; binding first would search the
            // old outcomes.
            foreach (ProcessDefinitions.Outcome Out in Event.outcomes)
            {
                CreateOutcomeReferences(WorkingActivity, Out);
            }
        }

        
        /// <summary>
        /// Loads the approval status decision template from an embedded JSON resource and inserts
        /// the activity's internal id. It then points every item reference on the left side of the
        /// rule's conditions at the ApprovalStatus return field of the main smart object's load
        /// method, and replaces the activity configuration with the result.
        /// </summary>
        private void CreateCollabActionCheck(WDO.Workflow.Process.K2Process.Activity WorkingActivity, ProcessDefinitions.Event Event, ProcessDefinitions.Process MainProcess)
        {
            // GetManifestResourceStream returns null when no resource has that name, and the
            // StreamReader constructor then throws ArgumentNullException.
            using (
                    Stream myStream = typeof(ModelFactory).Assembly.GetManifestResourceStream(Constants.AssemblyNamespace + ".JsonDefinitions.ApprovalStatusDecision.json")
                )
                {
                    using (StreamReader reader = new StreamReader(myStream))
                    {
                        string resource = reader.ReadToEnd();
                        var ComponentController = new WDO.Core.ComponentController();
                        // The placeholder is replaced in the raw text before deserialising, so
                        // every occurrence of _ActIntID_ in the template takes this activity's id,
                        // for example 4.
                        var NewConfiguration = ComponentController.LoadFromJson<WDO.Workflow.Process.K2Process.Activities.DecisionActivity.DecisionActivityConfiguration>(resource.Replace("_ActIntID_", WorkingActivity.internalId.ToString()));

                        // First throws if the definition has no smart object setting of type Main.
                        var MainSmartObject = MainProcess.smartObjectSettings.First(s => s.Type == "Main");
                        var Main_Smartobject = this.GetSmartObject(MainSmartObject.Guid);
                        var smf = this.GetSmartObjectMethodFieldERD(Main_Smartobject, MainSmartObject.LoadMethod, "ApprovalStatus", ExternalReferenceFieldType.Return);


                        foreach (ConfiguredIfThenElseStatement ruleStep in NewConfiguration.outcomeRule.statements)
                        {
                            foreach (ConfiguredComplexLogicalGroupExpression ifexp in ruleStep.IfExpressions)
                            {
                                foreach (ConfiguredSimpleExpression exp in ifexp.expressions)
                                {
                                    // The typed foreach casts each smart field, so a left-side
                                    // field that is not an ItemReferenceField throws
                                    // InvalidCastException.
                                    foreach (WDO.Workflow.ConfiguredSmartFields.ItemReferenceField sf in exp.leftExpression.value.smartFields)
                                    {
                                        sf.smartObjectPropertyReference = this.GetSmartObjectMethodFieldERD(Main_Smartobject, MainSmartObject.LoadMethod, "ApprovalStatus", ExternalReferenceFieldType.Return);
                                    }
                                }
                            }
                        }


                        // The loaded configuration replaces the one the factory created as a
                        // whole, including its outcomes, which the port binding in
                        // SetDecisionConfiguration then reads.
                        WorkingActivity.configuration = NewConfiguration;
                    }
                }
        }
    }
}
