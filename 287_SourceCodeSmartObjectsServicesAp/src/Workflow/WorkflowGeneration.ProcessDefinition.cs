/*
 * Builds the web designer workflow model (a K2Process) from an XML process definition that is
 * embedded in the assembly. LoadTemplate chooses a resource for the configured template,
 * substitutes placeholders and deserializes it into a Definitions.Process.
 * InitializeProcessDefinition creates the model with its start node, the AddProcess methods fill
 * the model configuration, and AddLine connects nodes that have already been added. Each Add
 * method also records references as "root...[{"internalId":n}]" path strings in sorted lists keyed
 * by name, and these lists are shared through fields of the partial class. SmartObject ERD lists
 * must be filled before item references are built, because those lookups index them by key.
 */
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Collections;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using Sc = SourceCode.Categories.Client;
using Sfm = SourceCode.Forms.Management;
using Sm = SourceCode.SmartObjects.Management;
using Smo = SourceCode.SmartObjects.Client;
using Svr = SourceCode.HostServerInterfaces;
using Mc = SourceCode.EnvironmentSettings.Client;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Model;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process;
using SourceCode.SmartObjects.Management;
using Wd = SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process;
using Definitions = SourceCode.SmartObjects.Services.AppWizard.ProcessDefinitions;
using Hc = SourceCode.HostClientAPI;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Diagnostics;
using Newtonsoft.Json.Serialization;
using System.Data;

namespace SourceCode.SmartObjects.Services.AppWizard.Workflow
{
    public partial class WorkflowGeneration
    {
        #region Private Methods

        /// <summary>
        /// Both activities are looked up in _modelProcess.nodes by systemName, and First throws if
        /// either is missing. The destination must list exactly one parent named after the start
        /// activity, otherwise Single throws.
        /// </summary>
        private void AddLine(Definitions.Activity StartActivity, Definitions.Activity DestinationActivity, Definitions.Process WorkingProcess)
        {
            Wd.Activity startModelActivity;
            Wd.Activity destinationModelActivity;
            Wd.Line modelLine = ModelFactory.CreateObject<Wd.Line>(ModelFactory.ModelObjects.Line);
            Definitions.Parent parent;

            modelLine.systemName = StartActivity.SystemName + "_To_" + DestinationActivity.SystemName;

            // Names over 128 characters are cut to their first 128 characters. For example, a
            // 140-character "Start_To_Dest" name loses its last 12 characters.
            if (modelLine.systemName.Length > 128)
            {
                modelLine.systemName = modelLine.systemName.Substring(0, 128);
            }

            // Ids are 1-based and sequential while links are only appended here, so with 3
            // existing links the new line gets id 4.
            modelLine.internalId = _modelProcess.links.Count() + 1;
            startModelActivity = _modelProcess.nodes.Where(n => n.systemName == StartActivity.SystemName).First();
            destinationModelActivity = _modelProcess.nodes.Where(n => n.systemName == DestinationActivity.SystemName).First();
            modelLine.fromInternalId = startModelActivity.internalId;
            modelLine.toInternalId = destinationModelActivity.internalId;

            parent = DestinationActivity.parents.Single(p => p.Name == StartActivity.SystemName);
            // Split and decision steps start the line at the port of the outcome matched by the
            // parent's Outcome, searching only the first event. The port id is PortLocation +
            // "Ports_" + PortIndex, so "right" and 2 give "rightPorts_2".
            if (StartActivity.Template == "SplitStep")
            {
                var outcome = StartActivity.events[0].outcomes.First(o => o.Name == DestinationActivity.parents.First(p => p.Name == StartActivity.SystemName).Outcome);

                modelLine.ui.fromPortId = outcome.PortLocation + "Ports_" + outcome.PortIndex;
                modelLine.ui.showLabel = true;
            }
            else if (StartActivity.Template == "DecisionStep")
            {
                var outcome = StartActivity.events[0].outcomes.First(o => o.Name == DestinationActivity.parents.First(p => p.Name == StartActivity.SystemName).Outcome);

                modelLine.ui.fromPortId = outcome.PortLocation + "Ports_" + outcome.PortIndex;
                modelLine.ui.showLabel = true;
                modelLine.title = outcome.Name;

                // The outcome id comes from _outcomeMappings, keyed by the start systemName + "_"
                // + ParentOutcome. If that key is absent, it falls back to the decision
                // configuration outcome whose title equals parent.Outcome, which must be unique
                // for Single.
                string originalOutcome;
                if (_outcomeMappings.ContainsKey(startModelActivity.systemName + "_" + outcome.ParentOutcome))
                {
                    originalOutcome = _outcomeMappings[startModelActivity.systemName + "_" + outcome.ParentOutcome].ToString();

                }
                else
                {
                    originalOutcome = (startModelActivity.configuration as Wd.Activities.DecisionActivity.DecisionActivityConfiguration).outcomes.Single(o => o.title == parent.Outcome).internalId.ToString();

                }
                // Doubled braces are escapes in the interpolated string. Node 3 with outcome 2
                // gives root.nodes[{"internalId":3}].configuration.outcomes[{"internalId":2}].
                modelLine.configuration.associatedOutcomeReference = $"root.nodes[{{\"internalId\":{startModelActivity.internalId}}}].configuration.outcomes[{{\"internalId\":{originalOutcome}}}]";
            }
            else
            {
                // Any other template connects through fixed default bottom and top ports.
                modelLine.ui.fromPortId = "bottomPorts_1";
                modelLine.ui.toPortId = "topPorts_1";
                modelLine.ui.template = "DefaultLine";
            }

            // When the parent has a port location, it replaces toPortId in every branch, including
            // the default "topPorts_1".
            if (parent.PortLocation != null && parent.PortLocation.Length > 0)
            {
                modelLine.ui.toPortId = parent.PortLocation + "Ports_" + parent.PortIndex;
            }

            // Both link references are set before the line is appended. The incoming side receives
            // only the new id, while the outgoing side receives the whole line.
            SetIncomingLinkReference(destinationModelActivity, parent, modelLine.internalId);
            SetOutgoingLinkReference(startModelActivity, modelLine);

            _modelProcess.links.Add(modelLine);
        }


        /// <summary>
        /// The property is get-only, so it can be assigned only in a constructor or an initializer.
        /// </summary>
        private JsonSerializerSettings _jsonSerializerSettings { get; }


        /// <summary>
        /// Replaces the model and the working caches. The start activity's internalId is the
        /// current node count + 1, and _activityCounter is incremented here but not reset.
        /// </summary>
        private void InitializeProcessDefinition()
        {
            _modelProcess = new K2Process();
            _workingSmOs = new Dictionary<string, Smo.SmartObject>();
            _externalSmartWizardFields = new SortedList<string, string>();
            _modelProcess.configuration.processPriority = ProcessPriorityTypes._1;
            _modelProcess.configuration.exceptionSettings.logException = true;
            _modelProcess.title = $@"{_processConfig.ProcessDisplayName}";
            Wd.Activity modelActivity = ModelFactory.CreateActivity<Wd.Activity>(ModelFactory.ModelActivityObjects.StartActivity);
            modelActivity.internalId = _modelProcess.nodes.Count() + 1;
            _modelProcess.nodes.Add(modelActivity);
            _activityCounter++;
        }

        private void AddProcessDataFields(Definitions.Process proc)
        {
            Wd.DataField dataField;
            // The reference list is recreated on every call, which drops earlier entries.
            // SortedList.Add throws ArgumentException when two data fields share a name.
            _dataFieldReferences = new SortedList<string, string>();
            VariantListCollection<Wd.DataField> processDataFields = _modelProcess.configuration.dataFields;

            foreach (Definitions.DataField procDataField in proc.dataFields)
            {
                dataField = new Wd.DataField
                {
                    title = procDataField.Name,
                    onDemand = true,
                    scope = DataFieldScope.ProcessInstance,
                    type = GetWebDesignerDataType(procDataField.Type),
                    audit = false
                };
                // processDataFields is the same collection as configuration.dataFields. The id
                // taken before Add therefore equals the count used after Add at the reference:
                // with 2 existing fields, both give 3.
                dataField.internalId = (_modelProcess.configuration.dataFields.Count()) + 1;


                processDataFields.Add(dataField);
                _dataFieldReferences.Add(procDataField.Name, "root.configuration.dataFields[{\"internalId\":" + _modelProcess.configuration.dataFields.Count() + "}]");
            }
        }

        private void AddProcessReferenceFields(Definitions.Process proc)
        {
            // Recreated on each call. Its keys are SmartObjectName_MethodName, so a second
            // reference to the same object and method makes Add throw.
            _itemReferences = new SortedList<string, string>();
            Wd.ItemReference itemRef;
            foreach (Definitions.ItemReference itemReference in proc.itemReferences)
            {
                // Searches the events of every activity and takes the first one whose Name equals
                // ReferenceEvent. First throws if there is no match.
                Definitions.Event refEvent = proc.activities.SelectMany(p => p.events).First(child => child.Name == itemReference.ReferenceEvent);

                Smo.SmartObject workingSmO = GetSmartObject(Guid.Parse(refEvent.SmODetails.GUID));
                Smo.SmartMethodBase workingSmoMethod = workingSmO.AllMethods.First(m => m.Name == refEvent.SmODetails.MethodName);
                List<string> addedFields = new System.Collections.Generic.List<string>();

                // Collects distinct "Property~Input" entries, with the Contains check skipping
                // repeated mappings. A property mapped twice yields one entry.
                foreach (Definitions.InputMapping inputMapping in refEvent.SmODetails.inputMappings)
                {
                    if (!addedFields.Contains(inputMapping.SmOPropertyName + "~" + "Input"))
                    {
                        addedFields.Add(inputMapping.SmOPropertyName + "~" + "Input");
                    }
                }

                // The ERD for the object and method is registered before the lookups below. Those
                // lookups use the keys "SmartObjectName-MethodName" and the SmartObject name, and
                // the SortedList indexer throws KeyNotFoundException when a key is absent.
                AddSmartObjectERD(workingSmO, workingSmoMethod.Name, addedFields);
                itemRef = ModelFactory.CreateObject<Wd.ItemReference>(ModelFactory.ModelObjects.ItemReference);
                // Like links and data fields, item reference ids are the current count + 1, and
                // the same id is written into the reference path at the end of the loop.
                itemRef.internalId = _modelProcess.configuration.itemReferences.Count() + 1;
                itemRef.title = itemReference.Name;
                itemRef.systemName = workingSmO.Name + "_" + workingSmoMethod.Name;
                itemRef.methodReference = _smoMethodErds[workingSmO.Name + "-" + workingSmoMethod.Name];
                itemRef.smartObjectReference = _smoErds[workingSmO.Name];
                itemRef.type = ItemReferenceItemTypes._1;

                itemRef.referenceControl = "ccReference";
                itemRef.objectNames.Add(workingSmO.Name);
                _modelProcess.configuration.itemReferences.Add(itemRef);
                _itemReferences.Add(itemRef.systemName, "root.configuration.itemReferences[{\"internalId\":" + itemRef.internalId + "}]");
            }
        }

        private Definitions.Process LoadTemplate()
        {
            string templateName;

            // Maps each supported template value to an embedded resource suffix, and any other
            // value throws. Collaboration variants use the "...Collab.xml" resources.
            switch (_processConfig.TemplateToUse)
            {
                case ProcessTemplate.OneStepApproval:
                    templateName = ".ProcessDefinitions.OneStepApproval.xml";
                    break;
                case ProcessTemplate.OneStepReworkApproval:
                    templateName = ".ProcessDefinitions.OneStepApprovalRework.xml";
                    break;
                case ProcessTemplate.TwoStepApproval:
                    templateName = ".ProcessDefinitions.TwoStepApproval.xml";
                    break;
                case ProcessTemplate.TwoStepReworkApproval:
                    templateName = ".ProcessDefinitions.TwoStepApprovalRework.xml";
                    break;
                case ProcessTemplate.Survey:
                    templateName = ".ProcessDefinitions.SurveyWorkflow.xml";
                    break;
                case ProcessTemplate.OneStepCollab:
                    templateName = ".ProcessDefinitions.OneStepApprovalCollab.xml";
                    break;
                case ProcessTemplate.OneStepReworkCollab:
                    templateName = ".ProcessDefinitions.OneStepApprovalReworkCollab.xml";
                    break;
                case ProcessTemplate.TwoStepCollab:
                    templateName = ".ProcessDefinitions.TwoStepApprovalCollab.xml";
                    break;
                case ProcessTemplate.TwoStepReworkCollab:
                    templateName = ".ProcessDefinitions.TwoStepApprovalReworkCollab.xml";
                    break;
                default:
                    throw new Exception("No template available for Template " + _processConfig.TemplateToUse.ToString());
            }

            return LoadTemplate(Constants.AssemblyNamespace + templateName);
        }

        private Definitions.Process LoadTemplate(string templateName)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(Definitions.Process));
            Definitions.Process retVal;
            StringBuilder templateXml;

            // GetManifestResourceStream returns null for an unknown resource name, in which case
            // the StreamReader constructor throws.
            using (Stream stream = GetType().Assembly.GetManifestResourceStream(templateName))
            {
                using (StreamReader reader = new StreamReader(stream))
                {
                    templateXml = new StringBuilder(reader.ReadToEnd());
                }
            }

            // Placeholders are replaced in the raw XML text before deserialization, so substituted
            // values must still leave well-formed XML.
            ReplaceProcessDefinitionPlaceholders(_processConfig, templateXml);

            using (TextReader textReader = new StringReader(templateXml.ToString()))
            {
                retVal = (Definitions.Process)serializer.Deserialize(textReader);
            }
            return retVal;
        }



        /// <summary>
        /// Overwrites the template's names with configured values. An application named "Leave"
        /// gets the display name "Leave Approval".
        /// </summary>
        private void PopulateProccessDefinition(Definitions.Process WorkingProcess)
        {
            WorkingProcess.ApplicationName = _processConfig.ApplicationName;
            WorkingProcess.DisplayName = _processConfig.ApplicationName + " Approval";
            WorkingProcess.SystemName = _processConfig.ProcessSystemName;
        }

        /// <summary>
        /// Resets the three ERD lists and loads the SmartObject for the first setting of type
        /// "Main". First throws if there is none, and Guid.Parse throws on a malformed Guid.
        /// </summary>
        private void AddSmartObjectExternalReferences(Definitions.Process proc)
        {
            _smoErds = new SortedList<string, string>();
            _smoMethodErds = new SortedList<string, string>();
            _smoMethodFieldErds = new SortedList<string, string>();
            List<string> smoFields;

            Definitions.SmartObjectSetting mainSmO = proc.smartObjectSettings.First(s => s.Type == "Main");
            Smo.SmartObject workingSmO = GetSmartObject(Guid.Parse(mainSmO.Guid));
            smoFields = new List<string>();
        }

        #endregion Private Methods


    }
}
