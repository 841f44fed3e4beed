/*
 * Runs a workflow "LoadProcess" step for a form rule. It builds a broker process holding the
 * serial number taken from the action's request parameters, and metadata carrying the method, the
 * allocation flag and an optional shared or managed user. It hands both to the WF execution engine
 * and stores the returned process in ProcessData. Outside condition evaluation it then applies the
 * result mappings: plain mappings are evaluated and written back through FormRuntime and
 * UpdateTarget, and a GetWorkflowActions mapping records the control that lists the actions.
 * Method-to-service-object mappings read the ItemReferences XML field of the stored process, build
 * an ExecuteAction with direct parameters or an Or/And filter, and run it through the action
 * resolver.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.XPath;
using SourceCode.Forms.AppFramework;
using SourceCode.Forms.Client.Eventing;
using SourceCode.Forms.Runtime.Server.Execution.Engines;
using SourceCode.Forms.Runtime.Server.Execution.Results;
using SourceCode.Forms.Runtime.Server.Model;
using SourceCode.Hosting.Exceptions;
using SourceCode.Xml;
using Results = SourceCode.Forms.Runtime.Server.Execution.Results;
using Server = SourceCode.Forms.Runtime.Server.Model;
using WF = SourceCode.Forms.Runtime.Execution;

namespace SourceCode.Forms.Runtime.Server.Execution.Actions
{
    internal class ExecuteWorkflow : BaseAction
    {
        /// <summary>
        /// Set by BuildBrokerProcess and reused by BuildBrokerMetadata as the metadata Value; it is
        /// not assigned when no SerialNumber request parameter exists.
        /// </summary>
        private string                             _serialNumber;
        /// <summary>
        /// Item references parsed from the process XML field. They are loaded on first need and
        /// then reused for every later result mapping handled by this instance.
        /// </summary>
        private List<ItemReferenceModel>           _itemReferences;
        /// <summary>
        /// The action's Method property; only "LoadProcess", in any casing, does any work.
        /// </summary>
        private string                             _methodName;

        internal override BaseResult Execute()
        {
            // Defaults to Success, which is also what comes back when the method is not
            // LoadProcess or no WF engine resolves.
            BaseResult res = new Results.Success();

            _methodName = Action.Properties["Method"];

            if (string.Equals(_methodName, "LoadProcess", StringComparison.InvariantCultureIgnoreCase))
            {
                BaseEngine engine = ExecutionContext.EngineResolver.Resolve(ExecutionEngineType.WF);
                if (engine != null)
                {
                    // BuildBrokerProcess must run first, because it sets _serialNumber, which
                    // BuildBrokerMetadata copies into Value.
                    var process  = BuildBrokerProcess();
                    var metaData = BuildBrokerMetadata();

                    engine.Initialize(process, metaData, ExecutionContext);

                    try
                    {
                        // Results are aligned only when the engine returns normally.
                        // Authentication failures propagate to the caller, while any other
                        // exception from the engine or from alignment becomes an Error result
                        // instead of being thrown.
                        var results = engine.Execute();
                        AlignProcessData(results);
                    }
                    catch (AuthenticationException)
                    {
                        throw;
                    }
                    catch (Exception ex)
                    {
                        res = new Results.Error(ex);
                    }
                }
            }

            return res;
        }

        private WF.BrokerProcess BuildBrokerProcess()
        {
            var res = new WF.BrokerProcess();

            // LastOrDefault means the last Request-targeted parameter named SerialNumber
            // (case-insensitive) wins. With none, the process is returned without a serial number.
            var serialNumberParam = Action.Parameters.LastOrDefault(p => string.Equals(p.Target.TargetID, "SerialNumber", StringComparison.InvariantCultureIgnoreCase) && p.Target.TargetType == MappingTargetType.Request);
            if (serialNumberParam != null)
            {
                _serialNumber = ExecutionData.EvaluateSources(serialNumberParam.Sources, ExecutionContext);
                res.ProcessInstance.SerialNumber = new WF.BrokerComplexItemCollection(_serialNumber);
            }

            return res;
        }

        private WF.WorkflowBrokerMetaData BuildBrokerMetadata()
        {
            // Allocated falls back to the string "false" when the WorkflowAllocate property is
            // absent. Type is fixed to "sn", pairing with Value, which holds the serial number.
            var res = new WF.WorkflowBrokerMetaData
                      {
                          Method    = _methodName,
                          Allocated = Action.Properties["WorkflowAllocate"] ?? "false",
                          Type      = "sn",
                          Value     = _serialNumber
                      };

            if (ExecutionData.FormParameters.Count > 0)
            {
                string sharedUser;
                string manangedUser;

                // SharedUser and ManagedUser are each copied only when the form parameter exists
                // and is non-empty, so an empty value leaves that metadata field unset.
                if (ExecutionData.FormParameters.TryGetValue("SharedUser", out sharedUser) && !string.IsNullOrEmpty(sharedUser))
                {
                    res.SharedUser = sharedUser;
                }

                if (ExecutionData.FormParameters.TryGetValue("ManagedUser", out manangedUser) && !string.IsNullOrEmpty(manangedUser))
                {
                    res.ManagedUser = manangedUser;
                }
            }

            return res;
        }

        /// <summary>
        /// Dispatches each result mapping on its first source, which it assumes exists. Only the
        /// final branch produces broker mappings, which are then written both to the broker objects
        /// and to the form targets.
        /// </summary>
        private void MatchResults(WF.BrokerObjectCollection brokerObjects)
        {
            var mapping = new WF.BrokerMappingCollection();

            foreach (MappingModel resultMapping in Action.Results)
            {
                var source = resultMapping.Sources[0];

                // A GetWorkflowActions function source yields no value; it only records which
                // target control shows the workflow actions.
                if (source.SourceType == MappingSourceType.Xfn && string.Equals(source.SourceID, "GetWorkflowActions", StringComparison.InvariantCultureIgnoreCase))
                {
                    ExecutionData.ProcessData.ActionsControlID = resultMapping.Target.TargetID;
                }
                else if (source.SourceType == MappingSourceType.Method && resultMapping.Target.TargetType == MappingTargetType.ServiceObject)
                {
                    // A Method source mapped to a ServiceObject target executes a SmartObject
                    // method for the matching item reference instead of copying a value.
                    TransformItemReferenceForExecution(resultMapping);
                }
                else
                {
                    // All sources of the mapping are evaluated, not just the first one used for
                    // dispatch.
                    var value = ExecutionData.EvaluateSources(resultMapping.Sources, ExecutionContext);

                    mapping.Add(new WF.BrokerMapping
                                {
                                    TargetID         = resultMapping.Target.TargetID,
                                    TargetType       = resultMapping.Target.TargetType.ToString(),
                                    TargetInstanceID = resultMapping.Target.TargetInstanceGuid,
                                    SourceID         = source.SourceID,
                                    SourceType       = source.SourceType.ToString(),
                                    SourceInstanceID = source.SourceInstanceGuid,
                                    Value            = value
                                });
                }
            }

            if (mapping.Count > 0)
            {
                // The broker objects are updated first, then the form targets, both from the same
                // mapping list in the same order.
                FormRuntime.ReplaceResultset(brokerObjects, mapping, false);

                foreach (var map in mapping)
                {
                    // BrokerMapping holds TargetType as text, so Enum.Parse with ignoreCase turns
                    // it back into the enum, e.g. Property becomes "Property" and then Property
                    // again.
                    ExecutionData.UpdateTarget(new TargetModel
                                               {
                                                   TargetID           = map.TargetID,
                                                   TargetType         = (MappingTargetType)Enum.Parse(typeof (MappingTargetType), map.TargetType, true),
                                                   TargetInstanceGuid = map.TargetInstanceID
                                               },
                                               map.Value);
                }
            }
        }

        private void AlignProcessData(WF.BrokerObjectCollection brokerObjects)
        {
            // The last broker object is taken as the process. If the collection is empty or its
            // last item is not a BrokerProcess, null is stored.
            var process = brokerObjects.LastOrDefault() as WF.BrokerProcess;

            // During condition evaluation the process is kept separately as ConditionProcess and
            // no result mappings run, so BrokerProcess and PreviousActionGuid keep their earlier
            // values.
            if (ExecutionContext.ExecutionState == ExecutionState.Condition)
            {
                ExecutionData.ProcessData.ConditionProcess = process;
            }
            else
            {
                // BrokerProcess must be stored before MatchResults, because item reference loading
                // reads the ItemReferences field from it.
                ExecutionData.ProcessData.BrokerProcess    = process;
                ExecutionData.ProcessData.PreviousActionGuid = Action.Guid;

                MatchResults(brokerObjects);
            }
        }

        /// <summary>
        /// Returns an empty list when there is no stored process, no field named ItemReferences
        /// (case-insensitive), or the field's Value is null. Otherwise it parses the field's inner
        /// XML and reads each itemReferences/itemReference node.
        /// </summary>
        private List<ItemReferenceModel> LoadItemReferencesFromXmlField()
        {
            var res = new List<ItemReferenceModel>();

            if (ExecutionData.ProcessData.BrokerProcess != null)
            {
                var xmlField = ExecutionData.ProcessData.BrokerProcess.ProcessInstance.XMLFields.FirstOrDefault(x => string.Equals(x.Name, "ItemReferences", StringComparison.OrdinalIgnoreCase));
                if (xmlField != null && xmlField.Value != null)
                {
                    var itemReferenceXpr = xmlField.XmlValue.InnerXml.CreateXPathDocument(true);
                    if (itemReferenceXpr != null)
                    {
                        res = ItemReferenceModel.FromCollectionXml(itemReferenceXpr.CreateNavigator().Select("itemReferences/itemReference"));
                    }
                }
            }

            return res;
        }

        private void TransformItemReferenceForExecution(MappingModel resultMapping)
        {
            // The reference is found by the mapping's first source ID, compared case-insensitively
            // under current-culture rules; if several share a name, the last one wins.
            string itemReferenceName = resultMapping.Sources[0].SourceID;

            if (_itemReferences == null)
            {
                _itemReferences = LoadItemReferencesFromXmlField();
            }

            var itemReference = _itemReferences.LastOrDefault(i => string.Equals(i.Name, itemReferenceName, StringComparison.CurrentCultureIgnoreCase));
            if (itemReference != null)
            {
                // Nothing runs unless both the item reference and a buildable action exist.
                // Mappings and any filter are attached to the action before it is executed.
                var itemAction = BuildItemReferenceExecutionAction(resultMapping.Target, itemReference.MethodName);
                if (itemAction != null)
                {
                    BuildItemReferenceMappingsForAction(itemAction, itemReference.Items);
                    ExecuteSmartObjectForItemReference(itemAction);
                }
            }
        }

        /// <summary>
        /// Wraps a literal value as a single-source mapping to the named target, e.g. ("ID", "42",
        /// Property) maps the value 42 to property ID.
        /// </summary>
        private Model.MappingModel BuildExecuteActionParameter(string propertyName, string propertyValue, MappingTargetType type)
        {
            var source = new Model.SourceModel(propertyValue);
            var target = new Model.TargetModel { TargetID = propertyName, TargetType = type };

            return new Model.MappingModel { Target = target, Sources = { source } };
        }

        /// <summary>
        /// Appends an Equals node holding an ObjectProperty Item for the property name and a Value
        /// Item whose SourceValue holds the literal. The literal goes in as a text node, so XML
        /// special characters are escaped.
        /// </summary>
        private void AddPropertyFilter(XmlDocument xdoc, string propertyName, string propertyValue, XmlElement parentNode)
        {
            var property = xdoc.CreateElement("Item");
            property.SetAttribute("SourceType", "ObjectProperty");
            property.SetAttribute("SourceID", propertyName);

            var valueItem = xdoc.CreateElement("Item");
            valueItem.SetAttribute("SourceType", "Value");

            var srcValue = xdoc.CreateElement("SourceValue");
            valueItem.AppendChild(srcValue);

            var propertyValueNode = xdoc.CreateTextNode(propertyValue);
            srcValue.AppendChild(propertyValueNode);

            var equalsNode = xdoc.CreateElement("Equals");
            equalsNode.AppendChild(property);
            equalsNode.AppendChild(valueItem);

            parentNode.AppendChild(equalsNode);
        }

        /// <summary>
        /// Returns null unless all of these hold: methodName is non-empty, TargetID parses as a
        /// guid, a controller has the target's instance guid, and that controller has a field whose
        /// DataSourceGuid equals the parsed guid. The action then carries that field's ObjectID,
        /// the controller's ViewID and the method.
        /// </summary>
        internal Model.ActionModel BuildItemReferenceExecutionAction(Model.TargetModel target, string methodName)
        {
            Model.ActionModel res = null;
            var                dataSourceGuid = Guid.Empty;

            if (!string.IsNullOrEmpty(methodName) && Guid.TryParse(target.TargetID, out dataSourceGuid))
            {
                var instanceId = target.TargetInstanceGuid;
                var control    = ExecutionContext.Controllers.FirstOrDefault(c => c.InstanceGuid == instanceId);

                if (control != null)
                {
                    var field = control.Fields.FirstOrDefault(f => f.DataSourceGuid == dataSourceGuid);
                    if (field != null)
                    {
                        res = new Model.ActionModel { ActionType = ActionType.ExecuteAction, InstanceGuid = instanceId };

                        res.Properties.Add("ObjectID", field.ObjectGuid.ToString());
                        res.Properties.Add("ViewID",   control.Guid.ToString());
                        res.Properties.Add("Method",   methodName);
                    }
                }
            }

            return res;
        }

        private void ExecuteSmartObjectForItemReference(Model.ActionModel action)
        {
            // The resolved action shares this action's ExecutionData and ExecutionContext, so its
            // changes land in the same form data; its returned result is not inspected.
            var baseAction = ExecutionContext.ActionResolver.Resolve(action);

            if (baseAction != null)
            {
                baseAction.Initialize(action, ExecutionData, ExecutionContext);
                baseAction.Execute();
            }
        }

        /// <summary>
        /// Builds a right-nested Or chain with one branch per item and returns the whole document's
        /// XML. Each item's parameters are appended to the caller's list as rule parameters, so a
        /// key repeated across items appears more than once.
        /// </summary>
        internal string BuildItemReferenceFilterMappings(List<ItemReferenceItemModel> items, List<MappingModel> parameters)
        {
            var filterXml = Xml.XmlExtensions.CreateXmlDocument("<Filter></Filter>", true);
            var root = filterXml.DocumentElement;

            var lastParentNode = root;

            var nodeDepth  = 0;
            // Trace for three items A, B and C: A's filters go into Or1 under Filter, B's into Or2
            // under Or1, and C reuses Or2, giving Filter > Or1 > [A, Or2 > [B, C]]. One item gets
            // no Or, and no items leave an empty Filter.
            var parentSize = items.Count - 1;

            foreach (var item in items)
            {
                // If we're adding a Combination Node...
                if (nodeDepth < parentSize)
                {
                    // Add the combination node to the last parent node
                    lastParentNode = AddCombinationClause(filterXml, lastParentNode, "Or");
                }
                
                nodeDepth++;

                // If we have multiple property filters, we need to add a combination node and
                // and add the property nodes to this new node.
                if (item.Properties.Count > 1)
                {
                    // An item with several properties groups them under an And inside the current
                    // Or, so all of them must match; a single property is appended directly.
                    // Reassigning root only picks the node that receives this item's filters,
                    // since the returned XML covers the whole document.
                    root = AddCombinationClause(filterXml, lastParentNode, "And");
                }
                else
                {
                    root = lastParentNode;
                }

                foreach(var property in item.Properties)
                {
                    AddPropertyFilter(filterXml, property.Key, property.Value, root);
                }

                foreach (var parameter in item.Parameters)
                {
                    parameters.Add(BuildExecuteActionParameter(parameter.Key, parameter.Value, MappingTargetType.RuleParameter));
                }
            }

            return filterXml.InnerXml;
        }

        /// <summary>
        /// Appends the new element to the given parent and returns it, so later clauses nest inside
        /// it.
        /// </summary>
        private XmlElement AddCombinationClause(XmlDocument filterDoc, XmlElement lastParentNode, string tagName)
        {
            var newParentNode = filterDoc.CreateElement(tagName);
            lastParentNode.AppendChild(newParentNode);

            return newParentNode;
        }

        /// <summary>
        /// With more than one item, matching is expressed as a Filter property and only rule
        /// parameters become mappings. With exactly one item, its properties map directly to object
        /// properties. With none, nothing is added.
        /// </summary>
        internal void BuildItemReferenceMappingsForAction(Model.ActionModel action, List<ItemReferenceItemModel> items)
        {
            var mappings = new List<Model.MappingModel>();

            if (items.Count > 1)
            {
                action.Properties["Filter"] = BuildItemReferenceFilterMappings(items, mappings);
            }
            else
            {
                var firstItem = items.FirstOrDefault();
                if (firstItem != null)
                {
                    foreach (var prop in firstItem.Properties)
                    {
                        mappings.Add(BuildExecuteActionParameter(prop.Key, prop.Value, MappingTargetType.Property));
                    }

                    foreach (var param in firstItem.Parameters)
                    {
                        mappings.Add(BuildExecuteActionParameter(param.Key, param.Value, MappingTargetType.RuleParameter));
                    }
                }
            }

            // Parameters is replaced only when at least one mapping was built, so otherwise the
            // action keeps its existing list.
            if (mappings.Count > 0)
            {
                action.Parameters = mappings;
            }
        }
    }
}
