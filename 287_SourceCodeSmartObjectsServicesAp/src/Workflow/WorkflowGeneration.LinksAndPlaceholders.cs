/*
 * Helpers for WorkflowGeneration that connect a generated process model and fill in its templates.
 * The port helpers write JSON-path-style reference strings into an activity's top, left, right or
 * bottom port list, linking ports to outcomes and links. The field helpers build
 * SmartObject-backed fields and item reference fields from SmODetails. They share the dictionaries
 * _smoMethodErds and _smoMethodFieldErds, keyed as "SmartObjectName-Method" and
 * "SmartObjectName-Method-inputs-Property" or "-returns-Property". The placeholder helpers rewrite
 * [{...}] tokens in a process definition held in a StringBuilder. They read approval settings from
 * _processConfig, not from the Config that is passed in.
 */
#pragma warning disable CS8604 // Possible null reference argument.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using SourceCode.Data.SmartObjectsClient;
using SourceCode.SmartObjects.Client;
using SourceCode.SmartObjects.Management;
using SourceCode.WebDesigner.Framework.ObjectModel.Core;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Collections;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.ConfiguredSmartFields;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Model;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.ConfiguredSmartFields;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process;
using ReferenceField = SourceCode.WebDesigner.Framework.ObjectModel.Core.ExternalReferenceDefinitions.SmartObjectPropertyField;
using static SourceCode.SmartObjects.Services.AppWizard.ProcessDefinitions;

namespace SourceCode.SmartObjects.Services.AppWizard.Workflow
{
    public partial class WorkflowGeneration
    {
        /// <summary>
        /// Picks the port list named by Outcome.PortLocation and uses the parsed PortIndex as the
        /// index into it. The outcome reference is set only while the port has none, so the first
        /// outcome written to a port stays. Example: activity internalId 3 and outcome 2 give
        /// root.nodes[{"internalId":3}].configuration.outcomes[{"internalId":2}]; the doubled
        /// braces in the interpolated string become literal braces.
        /// </summary>
        private void SetOutcomeReference(Activity WorkingActivity, ProcessDefinitions.Outcome Outcome, int OutcomeInternalID)
        {
            string PortType = Outcome.PortLocation;
            // int.Parse throws on a null or non-numeric index, so a malformed outcome stops
            // generation here.
            int PortID = int.Parse(Outcome.PortIndex);

            // The match ignores case, so "Top" and "TOP" select the same list; any other side
            // throws.
            switch (PortType.ToLower())
            {
                case "top":
                    if (WorkingActivity.ui.topPorts[PortID].outcomeReference == null || WorkingActivity.ui.topPorts[PortID].outcomeReference.Length == 0)
                    {
                        WorkingActivity.ui.topPorts[PortID].outcomeReference = $"root.nodes[{{\"internalId\":{WorkingActivity.internalId.ToString()}}}].configuration.outcomes[{{\"internalId\":{OutcomeInternalID.ToString()}}}]";
                    }
                    break;
                case "left":
                    if (WorkingActivity.ui.leftPorts[PortID].outcomeReference == null || WorkingActivity.ui.leftPorts[PortID].outcomeReference.Length == 0)
                    {
                        WorkingActivity.ui.leftPorts[PortID].outcomeReference = $"root.nodes[{{\"internalId\":{WorkingActivity.internalId.ToString()}}}].configuration.outcomes[{{\"internalId\":{OutcomeInternalID.ToString()}}}]";
                    }
                    break;
                case "right":
                    if (WorkingActivity.ui.rightPorts[PortID].outcomeReference == null || WorkingActivity.ui.rightPorts[PortID].outcomeReference.Length == 0)
                    {
                        WorkingActivity.ui.rightPorts[PortID].outcomeReference = $"root.nodes[{{\"internalId\":{WorkingActivity.internalId.ToString()}}}].configuration.outcomes[{{\"internalId\":{OutcomeInternalID.ToString()}}}]";
                    }
                    break;
                case "bottom":
                    if (WorkingActivity.ui.bottomPorts[PortID].outcomeReference == null || WorkingActivity.ui.bottomPorts[PortID].outcomeReference.Length == 0)
                    {
                        WorkingActivity.ui.bottomPorts[PortID].outcomeReference = $"root.nodes[{{\"internalId\":{WorkingActivity.internalId.ToString()}}}].configuration.outcomes[{{\"internalId\":{OutcomeInternalID.ToString()}}}]";
                    }
                    break;
                default:
                    throw new Exception("Invalid Port Type Supplied");
            }
        }

        /// <summary>
        /// Finds the source port by taking fromPortId apart. For example, "rightPorts_2" gives the
        /// side "right" from the text before "Ports" and the index 2 from the text after "_". A
        /// port gets at most one outgoing link reference; later lines from the same port are
        /// ignored.
        /// </summary>
        private void SetOutgoingLinkReference(Activity WorkingActivity, Line WorkingLine)
        {
            // If "Ports" is absent, IndexOf returns -1 and Substring(0, -1) throws
            // ArgumentOutOfRangeException.
            string PortType = WorkingLine.ui.fromPortId.Substring(0, WorkingLine.ui.fromPortId.IndexOf("Ports"));
            // If "_" is absent, IndexOf returns -1 and the +1 makes it 0, so the whole id reaches
            // int.Parse and throws FormatException.
            int PortID = int.Parse(WorkingLine.ui.fromPortId.Substring(WorkingLine.ui.fromPortId.IndexOf("_") + 1));

            switch (PortType.ToLower())
            {
                case "top":
                    if (WorkingActivity.ui.topPorts[PortID].outgoingLinkReferences.Count() == 0)
                    {
                        WorkingActivity.ui.topPorts[PortID].outgoingLinkReferences.Add($"root.links[{{\"internalId\":{WorkingLine.internalId}}}]");
                    }
                    break;
                case "left":
                    if (WorkingActivity.ui.leftPorts[PortID].outgoingLinkReferences.Count() == 0)
                    {
                        WorkingActivity.ui.leftPorts[PortID].outgoingLinkReferences.Add($"root.links[{{\"internalId\":{WorkingLine.internalId}}}]");
                    }
                    break;
                case "right":
                    if (WorkingActivity.ui.rightPorts[PortID].outgoingLinkReferences.Count() == 0)
                    {
                        WorkingActivity.ui.rightPorts[PortID].outgoingLinkReferences.Add($"root.links[{{\"internalId\":{WorkingLine.internalId}}}]");
                    }
                    break;
                case "bottom":
                    if (WorkingActivity.ui.bottomPorts[PortID].outgoingLinkReferences.Count() == 0)
                    {
                        WorkingActivity.ui.bottomPorts[PortID].outgoingLinkReferences.Add($"root.links[{{\"internalId\":{WorkingLine.internalId}}}]");
                    }
                    break;
                default:
                    throw new Exception("Invalid Port Type Supplied");
            }
        }

        /// <summary>
        /// Attaches an incoming link to the port named by the parent step. A missing or empty
        /// PortLocation falls back to "top", and a null PortIndex falls back to index 1.
        /// </summary>
        private void SetIncomingLinkReference(Activity WorkingActivity, Parent Parent, int LineInternalID)
        {
            VariantListCollection<ArtefactNodePort> PortCollection;
            string PortLocation;
            int PortID = 1;

            if (Parent.PortLocation != null && Parent.PortLocation.Length > 0)
            {
                PortLocation = Parent.PortLocation;
            }
            else
            {
                PortLocation = "top";
            }

            // Only null falls back to 1; an empty string still reaches int.Parse and throws.
            if (Parent.PortIndex != null)
            {
                PortID = int.Parse(Parent.PortIndex);
            }

            switch (PortLocation.ToLower())
            {
                case "top":
                    PortCollection = WorkingActivity.ui.topPorts;
                    break;
                case "left":
                    PortCollection = WorkingActivity.ui.leftPorts;
                    break;
                case "right":
                    PortCollection = WorkingActivity.ui.rightPorts;
                    break;
                case "bottom":
                    PortCollection = WorkingActivity.ui.bottomPorts;
                    break;
                default:
                    throw new Exception("Invalid Port Type Supplied");
            }

            // Unlike the outgoing case, this always appends, so one port can collect several
            // incoming links, and repeated calls add repeated entries.
            PortCollection[PortID].incomingLinkReferences.Add($"root.links[{{\"internalId\":{LineInternalID}}}]");
        }

        /// <summary>
        /// Overload for callers that already know the side and index; it applies no defaults.
        /// </summary>
        private void SetIncomingLinkReference(Activity WorkingActivity, string PortType, int PortID, int LineInternalID)
        {
            VariantListCollection<ArtefactNodePort> PortCollection;

            switch (PortType.ToLower())
            {
                case "top":
                    PortCollection = WorkingActivity.ui.topPorts;
                    break;
                case "left":
                    PortCollection = WorkingActivity.ui.leftPorts;
                    break;
                case "right":
                    PortCollection = WorkingActivity.ui.rightPorts;
                    break;
                case "bottom":
                    PortCollection = WorkingActivity.ui.bottomPorts;
                    break;
                default:
                    throw new Exception("Invalid Port Type Supplied");
            }

            PortCollection[PortID].incomingLinkReferences.Add($"root.links[{{\"internalId\":{LineInternalID}}}]");
        }

        /// <summary>
        /// Lowercases only the first character, so "Text" becomes "text" and "DateTime" becomes
        /// "dateTime". An empty name throws on TypeName[0].
        /// </summary>
        private String GetFormattedTypeName(string TypeName)
        {
            return char.ToLowerInvariant(TypeName[0]) + TypeName.Substring(1);
        }

        /// <summary>
        /// Builds a SmartObject smart field whose method returns the property in the first output
        /// mapping; an empty outputMappings list throws at index 0. The method object reuses the
        /// field's method and property reference strings. Each input mapping becomes an input
        /// property whose value is a single text field holding the literal InputValue.Value.
        /// </summary>
        private SmartObjectField CreateConfigureSmartObjectField(SmODetails SmartObjectDetails)
        {
            SmartObject objSmartObject = GetSmartObject(SmartObjectDetails.GUID);
            SmartObjectField newSmartObjectField = ModelFactory.CreateObject<SmartObjectField>(ModelFactory.ModelObjects.SmartObjectSmartField);

            newSmartObjectField.externalReference = GetSmartObjectERD(objSmartObject, "", null);
            newSmartObjectField.methodReference = GetSmartObjectMethodERD(objSmartObject, SmartObjectDetails.MethodName, null);
            newSmartObjectField.propertyReference = GetSmartObjectMethodFieldERD(objSmartObject, SmartObjectDetails.MethodName, SmartObjectDetails.outputMappings[0].SmOPropertyName, ExternalReferenceFieldType.Return);

            newSmartObjectField.method.externalReference = newSmartObjectField.methodReference;
            newSmartObjectField.method.returnProperty.externalReference = newSmartObjectField.propertyReference;

            foreach (InputMapping Input in SmartObjectDetails.inputMappings)
            {
                SmartObjectFieldProperty newInput = new SmartObjectFieldProperty()
                {
                    externalReference = GetSmartObjectMethodFieldERD(objSmartObject, SmartObjectDetails.MethodName, Input.SmOPropertyName, ExternalReferenceFieldType.Input)
                };

                // The id is taken before Add, so successive inputs get 1, 2, 3.
                newInput.internalId = newSmartObjectField.method.inputProperties.Count + 1;

                TextField newInputValue = ModelFactory.CreateObject<TextField>(ModelFactory.ModelObjects.Text, Input.InputValue.Value);
                // Numbered within this input's own value list, not across inputs.
                newInputValue.internalId = newInput.value.smartFields.Count + 1;

                newInput.value.smartFields.Add(newInputValue);
                newSmartObjectField.method.inputProperties.Add(newInput);
            }

            return newSmartObjectField;
        }

        /// <summary>
        /// Searches categories by the SmartObject's display name, then keeps the result whose Data
        /// matches the SmartObject GUID, ignoring case. Display names need not be unique, so the
        /// GUID decides; First throws InvalidOperationException when nothing matches.
        /// </summary>
        private int GetSmartObjectCategoryID(SmartObject WorkingSmartObject)
        {
            var allSmartObjectCategories = ConnectionSettings.CategoryServer.SearchCategoriesAndData(WorkingSmartObject.Metadata.DisplayName, 1, 2000);
            Debugging.DebugOutput debug = new Debugging.DebugOutput();

            debug.WriteStringToDebugLog(Debugging.ArtifactType.Artefact_SMO, WorkingSmartObject.Metadata.DisplayName, "GetSmartObjectCategoryID", "WorkingSmartObject.Metadata.DisplayName");

            return allSmartObjectCategories.First(t => t.Data.Equals(WorkingSmartObject.Guid.ToString(), System.StringComparison.CurrentCultureIgnoreCase)).Category.Id;
        }

        /// <summary>
        /// Adds an item-reference field for one returned property. For SmartObject "Order", method
        /// "Load" and property "Total", the ERD key is "Order-Load-returns-Total", while the item
        /// reference key is "Order_Load" with an underscore. If the ERD is not yet registered, it
        /// is requested through AddSmartObjectERD. The dictionary lookup below then expects the key
        /// to exist; otherwise the indexer throws KeyNotFoundException.
        /// </summary>
        private void AddReferenceFieldToCollection(SmODetails SmartObjectDetails, VariantListCollection<ConfiguredSmartField> CollectionToAddTo, string PropertyName)
        {
            ItemReferenceField referenceField = ModelFactory.CreateObject<ItemReferenceField>(ModelFactory.ModelObjects.ItemReferenceSmartField);
            SmartObject workingSmo = GetSmartObject(Guid.Parse(SmartObjectDetails.GUID));

            if (!_smoMethodFieldErds.ContainsKey(workingSmo.Name + "-" + SmartObjectDetails.MethodName + "-returns-" + PropertyName))
            {
                List<String> references = new List<string>();
                // Uses the "Name~Kind" form that AddSmartObjectMethodFieldERD splits on '~'.
                references.Add(PropertyName + "~Returns");
                AddSmartObjectERD(workingSmo, SmartObjectDetails.MethodName, references);
            }

            // Ids are count+1 within the target collection, giving 1-based sequential numbering.
            referenceField.internalId = CollectionToAddTo.Count + 1;
            referenceField.title = workingSmo.Properties[PropertyName].Metadata.DisplayName;
            referenceField.itemReferenceDefinitionReference = _itemReferences[workingSmo.Name + "_" + SmartObjectDetails.MethodName];
            referenceField.smartObjectPropertyReference = _smoMethodFieldErds[workingSmo.Name + "-" + SmartObjectDetails.MethodName + "-returns-" + PropertyName];

            // The item reference must already exist in _modelProcess under
            // "SmartObjectName_Method"; First throws if it does not.
            ItemReference refKey = _modelProcess.configuration.itemReferences.First(r => r.systemName == workingSmo.Name + "_" + SmartObjectDetails.MethodName);
            referenceField.customItemReferenceTitle = refKey.title;
            CollectionToAddTo.Add(referenceField);
        }

        /// <summary>
        /// StringBuilder.Replace changes every occurrence in place, so the caller's builder holds
        /// the result. Approval tokens are handled only for apps that are not surveys.
        /// </summary>
        private void ReplaceProcessDefinitionPlaceholders(ProcessConfig Config, StringBuilder ProcessDefinition)
        {
            ProcessDefinition.Replace("[{ApplicationName}]", Config.ApplicationName);
            ProcessDefinition.Replace("[{MainSmOGUID}]", Config.MainSmartObjectGUID.ToString());
            ProcessDefinition.Replace("[{MainSmOLoadMethod}]", Config.MainSmartObjectLoadMethod);
            ProcessDefinition.Replace("[{MainSmOSaveMethod}]", Config.MainSmartObjectSaveMethod);
            ProcessDefinition.Replace("[{MainSmOTitlePropertyName}]", Config.MainSmartObjectTitleField);
            ProcessDefinition.Replace("[{SettingsSmOGUID}]", Config.SettingSmartObjectGUID.ToString());
            ProcessDefinition.Replace("[{SettingsSmOLoadMethod}]", Config.SettingSmartObjectLoadMethod);
            ProcessDefinition.Replace("[{AppSystemName}]", Config.ApplicationSystemName);
            ProcessDefinition.Replace("[{MainSmOIDProperty}]", Config.MainSmartObjectIDPropertySystemName);
            ProcessDefinition.Replace("[{ReviewFormGUID}]", Config.ReviewFormGUID.ToString());
            if (Config.AppType != ApplicationType.Survey)
            {
                ReplaceApprovalConfigs(ProcessDefinition);
            }
        }

        /// <summary>
        /// For each approval step set to "DesignTime", cuts the text from its start marker through
        /// the end of its end marker before filling GUIDs. Example: a start marker at 100 and an
        /// end marker at 180 with length 20 give lastIndex 200, so 100 characters are removed. A
        /// missing start marker yields -1 and makes Remove throw.
        /// </summary>
        private void ReplaceApprovalConfigs(StringBuilder ProcessDefinition)
        {
            int startIndexToRemove, lastIndex;

            if (_processConfig.ApprovalConfig["ApprovalType1"] == "DesignTime")
            {
                startIndexToRemove = ProcessDefinition.ToString().IndexOf(_approval1InstanceIDStartString);
                lastIndex = ProcessDefinition.ToString().IndexOf(_approval1InstanceIDEndString) + _approval1InstanceIDEndString.Length;
                ProcessDefinition.Remove(startIndexToRemove, lastIndex - startIndexToRemove);
            }

            ProcessDefinition.Replace("[{Approval1SmOGUID}]", _processConfig.ApprovalConfig["ApproversSmO1"]);
            ProcessDefinition.Replace("[{ReviewFormGUID1}]", _processConfig.ApprovalConfig["ApprovalFormGUID1"]);

            // Depends on the enum's name: TwoStepReworkApproval contains "Rework" and gets the
            // rework form GUID, other templates do not.
            if (_processConfig.TemplateToUse.ToString().Contains("Rework"))
            {
                ProcessDefinition.Replace("[{ReworkFormGUID}]", _processConfig.ApprovalConfig["ReworkFormGUID"]);
            }

            // Only the two-step templates have a second approver. For Survey and every other
            // template, [{Approval2SmOGUID}] and [{ReviewFormGUID2}] are left untouched.
            switch (_processConfig.TemplateToUse)
            {
                case ProcessTemplate.TwoStepApproval:
                case ProcessTemplate.TwoStepReworkApproval:
                    if (_processConfig.ApprovalConfig["ApprovalType2"] == "DesignTime")
                    {
                        startIndexToRemove = ProcessDefinition.ToString().IndexOf(_approval2InstanceIDStartString);
                        lastIndex = ProcessDefinition.ToString().IndexOf(_approval2InstanceIDEndString) + _approval2InstanceIDEndString.Length;
                        ProcessDefinition.Remove(startIndexToRemove, lastIndex - startIndexToRemove);
                    }

                    ProcessDefinition.Replace("[{Approval2SmOGUID}]", _processConfig.ApprovalConfig["ApproversSmO2"]);
                    ProcessDefinition.Replace("[{ReviewFormGUID2}]", _processConfig.ApprovalConfig["ApprovalFormGUID2"]);
                    break;
                case ProcessTemplate.Survey:
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Registers each requested method field in the method ERD and records its reference path
        /// in _smoMethodFieldErds. The path extends the method's path taken from _smoMethodErds, so
        /// that key must already exist. Example: if method path P gets a second input "Id", the key
        /// "Order-Load-inputs-Id" maps to P + .inputs[{"internalId":2}]. Fields already present by
        /// system name (ignoring case) are skipped.
        /// </summary>
        private void AddSmartObjectMethodFieldERD(SmartObject SmartObj, List<String> FieldNames, SourceCode.WebDesigner.Framework.ObjectModel.Core.ExternalReferenceDefinitions.SmartObjectMethodField MethodField)
        {
            foreach (String fieldName in FieldNames)
            {
                // Each entry must contain '~'; without it, fieldInfo[1] is out of range. Any kind
                // other than "Input", such as "Returns", is treated as a return field.
                string[] fieldInfo = fieldName.Split('~');
                ReferenceField ERDProperty;

                if (fieldInfo[1] == "Input")
                {
                    ERDProperty = MethodField.inputs.FirstOrDefault(x => x.systemName.Equals(fieldInfo[0], StringComparison.OrdinalIgnoreCase));
                }
                else
                {
                    ERDProperty = MethodField.returns.FirstOrDefault(x => x.systemName.Equals(fieldInfo[0], StringComparison.OrdinalIgnoreCase));
                }

                // New fields copy their name, display name, description and camel-cased type from
                // the SmartObject property.
                if (ERDProperty == null)
                {
                    SmartProperty objProp = SmartObj.Properties[fieldInfo[0]];
                    ERDProperty = new ReferenceField();
                    ERDProperty.systemName = objProp.Name;
                    ERDProperty.displayName = objProp.Metadata.DisplayName;
                    ERDProperty.type = GetFormattedTypeName(objProp.Type.ToString());
                    ERDProperty.description = objProp.Metadata.Description;
                    if (fieldInfo[1] == "Input")
                    {
                        // The id is count+1 taken before Add, so it matches the field's position
                        // in the inputs list when numbering starts at 1.
                        ERDProperty.internalId = (MethodField.inputs.Count) + 1;
                        MethodField.inputs.Add(ERDProperty);
                        // Dictionary.Add throws if this key is already registered, so each method
                        // field is recorded only once.
                        _smoMethodFieldErds.Add(SmartObj.Name + "-" + MethodField.systemName + "-inputs-" + fieldInfo[0], $"{_smoMethodErds[SmartObj.Name + "-" + MethodField.systemName]}{$".inputs[{{\"internalId\":{ERDProperty.internalId}}}]"}");
                    }
                    else
                    {
                        ERDProperty.internalId = (MethodField.returns.Count) + 1;
                        MethodField.returns.Add(ERDProperty);
                        _smoMethodFieldErds.Add(SmartObj.Name + "-" + MethodField.systemName + "-returns-" + fieldInfo[0], $"{_smoMethodErds[SmartObj.Name + "-" + MethodField.systemName]}{".returns[{\"internalId\":" + ERDProperty.internalId + "}]"}");
                    }
                }
            }
        }
    }
}
#pragma warning restore CS8604 // Possible null reference argument.
