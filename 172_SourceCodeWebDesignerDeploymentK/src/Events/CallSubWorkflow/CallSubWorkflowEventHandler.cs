/*
 * Converts a call-sub-workflow event in both directions: between the web designer model and the
 * design-time SubProcessEvent shape. On deploy, the handler builds a SubProcessEventItem from the
 * model configuration: sync flag, selected process, originator flag and server connection. It then
 * appends mappings in the order folio, send fields, return fields, and records view items that
 * keep the calling type and item-reference display data when a ShapesView is present. Load walks
 * the same path backwards: it rebuilds the configuration from the item, dispatching each mapping
 * on its exact type and reading the calling type back from the view. It then hands the event's
 * activity to CallSubWorkflowDefaultActivityHandler. FolioFlag is the shared key that keeps the
 * folio entry apart from ordinary send fields on both paths.
 */
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Design.Shapes.View.DataItems;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Policy;
using Shapes = SourceCode.Workflow.Design.Shapes;

namespace SourceCode.WebDesigner.Deployment.K2Process.Events.CallSubWorkflow
{
    public class CallSubWorkflowEventHandler : EventHandlerBase
    {
        /// <summary>
        /// Key under which the folio value sits inside processSendFields. AddFolioMapping picks
        /// only this entry, AddValueMapping skips it, and ResolveFolioMapping writes it back under
        /// the same key. That lets the folio round-trip as a FolioMapping instead of a value
        /// mapping. Any send field whose key equals this string is treated as the folio.
        /// </summary>
        private const string FolioFlag = "09dfaa24-ac04-4827-8082-646bc8918f80";

        // ===================================================
        // Constructors
        // ===================================================

        public CallSubWorkflowEventHandler()
        {
        }

        public CallSubWorkflowEventHandler(WebDesigner.Framework.ObjectModel.Core.ComponentController controller)
            : base(controller)
        {
        }

        /// <summary>
        /// Supplies ShapesView and ProcessView. Without a ShapesView, deploy writes no view items,
        /// and load cannot restore the calling type, item-reference titles, token references or
        /// internal ids.
        /// </summary>
        public CallSubWorkflowEventHandler(WebDesigner.Framework.ObjectModel.Core.ComponentController controller,
            Workflow.Design.ShapesView view, Workflow.Design.ProcessView processView)
            : base(controller, view, processView)
        {
        }

        // ==================================================
        // Functional API
        // ==================================================
        public override T Deploy<T>(object modelObject)
        {
            // modelObject is cast with 'as', so a model of another type arrives as null and the
            // overload below throws ArgumentNullException. The returned SubProcessEvent is cast to
            // T, so T must be a type the shape can be cast to.
            return (T)(object)Deploy(Controller, (modelObject as WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.Events.CallSubWorkflow.CallSubWorkflowEvent));
        }

        internal  object Deploy(
            WebDesigner.Framework.ObjectModel.Core.ComponentController controller,
            WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.Events.CallSubWorkflow.CallSubWorkflowEvent modelCallSubWorkflowEvent)
        {
            if (controller == null)
            {
                throw new ArgumentNullException(nameof(controller));
            }

            if (modelCallSubWorkflowEvent == null)
            {
                throw new ArgumentNullException(nameof(modelCallSubWorkflowEvent));
            }

            // EventItem is built inside this initializer, so SetSubProcessEventItem runs, with all
            // its checks, before any description is applied. The configuration is cast with 'as',
            // so a missing configuration or one of another type ends in ArgumentNullException
            // there.
            var subProcessEvent = new Shapes.SubProcessEvent
            {
                DisplayName = modelCallSubWorkflowEvent.title,
                Name = modelCallSubWorkflowEvent.systemName,
                WizardDefinition =
                    Factory.CreateWizardDefinition("IPC Server Event Wizard", SourceCode.Framework.WizardStatus.Overwrite),
                EventItem =
                    SetSubProcessEventItem(
                        modelCallSubWorkflowEvent.configuration as
                        WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.Events.CallSubWorkflow.
                            CallSubWorkflowEventConfiguration)
            };
            // The description goes onto the finished shape; SetModelCallSubWorkflowEvent reads it
            // back from subProcessEvent.Description on load.
            SetActivityEventDescription(subProcessEvent, modelCallSubWorkflowEvent);
            return subProcessEvent;
        }

        private Shapes.SubProcessEventItem SetSubProcessEventItem(
            WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.Events.CallSubWorkflow.
                CallSubWorkflowEventConfiguration modelCallSubWorkflowEventConfiguration)
        {
            if (modelCallSubWorkflowEventConfiguration == null)
            {
                throw new ArgumentNullException(nameof(modelCallSubWorkflowEventConfiguration));
            }

            var subProcEvtItem = new Shapes.SubProcessEventItem();
            subProcEvtItem.Synchronous = modelCallSubWorkflowEventConfiguration.synchronous;
            // An empty smartFields list on the selected workflow means no process was chosen. The
            // resource-message InvalidOperationException stops the deploy before ProcessName or
            // any mapping is built.
            if (modelCallSubWorkflowEventConfiguration.selectedWorkflow.smartFields.Count == 0)
            {
                throw new InvalidOperationException(Properties.Resource.ex_CallSubWorkflow_NoProcessSelected);
            }

            subProcEvtItem.ProcessName =
                CreateAuthoringModel<Workflow.Authoring.K2Field>(modelCallSubWorkflowEventConfiguration
                    .selectedWorkflow);
            // True for every account text except the server-account literal compared
            // case-insensitively. For example, "k2 server" gives false, while "Originator", an
            // empty string or null gives true, because string.Equals with a null argument returns
            // false.
            subProcEvtItem.Originator = UseOriginator(modelCallSubWorkflowEventConfiguration);
            // The connection string comes from the controller's default workflow-server
            // environment field, not from the model. Load does not read it back.
            subProcEvtItem.ConnectionString =
                SmartFields.EnvironmentFieldHandler.GetDefaultEnvironmentFieldByTypeAsK2Field(
                    Controller, typeof(Workflow.Design.EnvironmentSettings.WorkflowServerField));

            // Mappings are appended in a fixed order: the folio, then send-side value or
            // item-reference mappings, then out-direction return mappings. LoadProcessFields later
            // adds them to the model in the same order.
            AddFolioMapping(subProcEvtItem.Mappings, modelCallSubWorkflowEventConfiguration);
            AddValueMapping(subProcEvtItem.Mappings, modelCallSubWorkflowEventConfiguration);
            AddFieldMapping(subProcEvtItem.Mappings, modelCallSubWorkflowEventConfiguration);

            if (ShapesView != null)
            {
                // The view item is registered for this SubProcessEventItem object, keyed by the
                // configuration's internalId. LoadCallingType later finds it by looking up the
                // same item object.
                var shapeViewItem = ShapesView.AddShapeViewItem("SubProcessEventItem", subProcEvtItem,
                    modelCallSubWorkflowEventConfiguration.internalId);
                SetCallSubWorkflowCallingType(shapeViewItem, modelCallSubWorkflowEventConfiguration);
            }

            return subProcEvtItem;
        }

        internal void SetCallSubWorkflowCallingType(Workflow.Design.ShapeViewItem shapeViewItem,
            WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.Events.CallSubWorkflow.
                CallSubWorkflowEventConfiguration modelCallSubWorkflowEventConfiguration)
        {
            if (modelCallSubWorkflowEventConfiguration == null)
            {
                throw new ArgumentNullException(nameof(modelCallSubWorkflowEventConfiguration));
            }

            if (shapeViewItem == null)
            {
                throw new ArgumentNullException(nameof(shapeViewItem));
            }

            // A fresh data object replaces any ShapeEventItemData already on the view item. A
            // calling type that matches neither case leaves CallingType at this object's default.
            var shapeSubProEventItm = new ShapeSubProcessEventItem();

            switch (modelCallSubWorkflowEventConfiguration.subWorkflowCallType)
            {
                case WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.Events.CallSubWorkflow.
                    CallSubWorkflowCallingType.CallSubProcess:
                    shapeSubProEventItm.CallingType = CallingType.CallSubProcess;
                    break;
                case WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.Events.CallSubWorkflow.
                    CallSubWorkflowCallingType.CallProcessSet:
                    shapeSubProEventItm.CallingType = CallingType.CallProcessSet;
                    break;
            }

            shapeViewItem.ShapeEventItemData = shapeSubProEventItm;
        }

        private bool UseOriginator(
            WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.Events.CallSubWorkflow.
                CallSubWorkflowEventConfiguration configuration)
        {
            return !string.Equals(configuration.account, "K2 Server", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// When no entry carries FolioFlag, FirstOrDefault returns a default pair whose Value is
        /// null, so the null-conditional chain yields null. A null processSendFields also yields
        /// null, and in both cases no FolioMapping is added.
        /// </summary>
        private void AddFolioMapping(Shapes.MappingCollection collection,
            WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.Events.CallSubWorkflow.
                CallSubWorkflowEventConfiguration configuration)
        {
            var folioValue = configuration.processSendFields
                ?.FirstOrDefault(x => x.Key == FolioFlag)
                .Value
                ?.value;

            if (folioValue == null)
            {
                return;
            }

            collection.Add(new Shapes.FolioMapping
            {
                Folio = CreateAuthoringModel<Workflow.Authoring.K2Field>(folioValue)
            });
        }

        private void AddValueMapping(Shapes.MappingCollection collection,
            WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.Events.CallSubWorkflow.
                CallSubWorkflowEventConfiguration configuration)
        {
            // The query is lazy and is enumerated twice, once by Any and once by the loop. The
            // early return only skips the loop when every entry is the folio or the collection is
            // empty.
            var configuredFields = configuration.processSendFields
                .Where(field => field.Key != FolioFlag);

            if (!configuredFields.Any())
            {
                return;
            }

            foreach (var field in configuredFields)
            {
                // Checking for ItemReference, because need to create a "ItemReference" for the variable.
                var dataType = "";
                if (field.Value.value.type != null)
                {
                    // The type is upper-cased so the check ignores case. "ItemRef" becomes
                    // "ITEMREF" and goes to an item-reference mapping. A null type stays "" and
                    // goes to a value mapping, as does any text other than the two spellings
                    // below.
                    dataType = field.Value.value.type.ToUpperInvariant();
                }

                if (dataType == "ITEMREF" || dataType == "ITEMREFERENCE")
                {
                    collection.Add(CreateItemReferenceMapping(field));
                }
                else
                {
                    collection.Add(CreateValueMapping(field));
                }
            }
        }

        internal Shapes.ItemReferenceMapping CreateItemReferenceMapping(
            KeyValuePair<string, WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.Events.SmartWizard.
                PropertyMapperRowValueCollection> field)
        {
            // A default pair has a null key and a null value, so this catches a pair that was
            // never filled in. The empty-list check further down also reports
            // ArgumentNullException, even though the list exists.
            if (field.Equals(default(KeyValuePair<string, Framework.ObjectModel.Workflow.Process.K2Process.Events.SmartWizard.PropertyMapperRowValueCollection>)))
            {
                throw new ArgumentNullException(nameof(field));
            }

            if (field.Value == null)
            {
                throw new ArgumentNullException("Value");
            }

            if (field.Value.value == null)
            {
                throw new ArgumentNullException(nameof(field.Value.value));
            }


            if (field.Value.value.smartFields == null)
            {
                throw new ArgumentNullException(nameof(field.Value.value.smartFields));
            }


            if (!field.Value.value.smartFields.Any())
            {
                throw new ArgumentNullException(nameof(field.Value.value.smartFields));
            }

            // The destination is a plain ValueTypePart built from the key, not the Process
            // DataFieldPart that value mappings use. ResolveItemReferenceMapping reads it back
            // through ValueTypePart.Text.
            var destinationFieldName = field.Key;
            var childDisplayName = field.Value.rowTitleForViewModel;

            // Only the first smart field is used, and only when it is a TextField. Otherwise
            // SourceFieldName is never assigned, and on load a mapping whose source is not a
            // ValueTypePart is skipped.
            var textValue = field.Value.value.smartFields[0] as WebDesigner.Framework.ObjectModel.Workflow.ConfiguredSmartFields.TextField;

            var itemReferenceMapping = new Shapes.ItemReferenceMapping
            {
                DestinationFieldName = new Workflow.Design.ValueTypePart(destinationFieldName)
            };

            // If the text value is null, Source field name is NULL
            if (textValue != null)
            {
                var value = textValue.text;
                var name = textValue.customTitle;
                itemReferenceMapping.SourceFieldName = new Workflow.Design.ValueTypePart(value);

                if (ShapesView != null)
                {
                    // The view item keeps the row title, the text field's internal id, the
                    // original value type and the token reference under the "tokenReference" key.
                    // These four values are exactly what ResolveItemReferenceMapping restores.
                    // Without a ShapesView they are lost on reload.
                    var itemReferenceMappingItem = ShapesView.AddShapeViewItem<ShapeItemReferenceMappingItem>("IPCItemReferenceapping", itemReferenceMapping, textValue.internalId);
                    itemReferenceMappingItem.ChildDisplayName = childDisplayName;
                    itemReferenceMappingItem.ParentValueInternalId = textValue.internalId;
                    itemReferenceMappingItem.ParentValueType = field.Value.value.type;
                    itemReferenceMappingItem.QuickReferenceCollection.Add(new ShapeItemString("tokenReference", field.Value.tokenReference));
                }
            }

            return itemReferenceMapping;
        }

        private Shapes.ValueMapping CreateValueMapping(KeyValuePair<string,
            WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.Events.SmartWizard.PropertyMapperRowValueCollection> field)
        {
            // Every value mapping binds to a Process field named by the key, typed as String and
            // Text whatever the source expression holds. ResolveValueMapping uses DataFieldName as
            // the send-field key on load.
            return new Shapes.ValueMapping
            {
                BindType = Workflow.Design.Shapes.BindFieldTypes.Field,
                FieldType = KO.DataType.Text,
                DestinationFieldName = new Workflow.Design.DataFieldPart("Process", field.Key,
                    Workflow.Authoring.DataTypes.String, Workflow.Design.FieldListOption.ShowContext),
                FieldValue = CreateAuthoringModel<Workflow.Authoring.K2Field>(field.Value.value)
            };
        }

        private void AddFieldMapping(Shapes.MappingCollection collection,
            WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.Events.CallSubWorkflow.
                CallSubWorkflowEventConfiguration configuration)
        {
            if (configuration == null)
            {
                throw new ArgumentNullException(nameof(configuration));
            }

            // Each return field becomes one out-direction FieldMapping. An empty
            // processReturnFields adds nothing.
            foreach (var field in configuration.processReturnFields)
            {
                collection.Add(CreateFieldMapping(field));
            }
        }

        private Shapes.FieldMapping CreateFieldMapping(KeyValuePair<string,
            WebDesigner.Framework.ObjectModel.Core.ConfiguredSmartFields.Expression> field)
        {
            // For example, a return entry "Result" whose expression converts to text "Outcome"
            // gives a destination Process field "Result" and a source Process field "Outcome".
            // ResolveFieldMapping turns that back into processReturnFields["Result"], built from a
            // K2Field holding a ValueTypePart "Outcome".
            return new Shapes.FieldMapping
            {
                BindType = Workflow.Design.Shapes.BindFieldTypes.Field,
                BindDirection = Workflow.Design.Shapes.DataDirections.Out,
                DestinationFieldName = new Workflow.Design.DataFieldPart("Process", field.Key,
                    Workflow.Authoring.DataTypes.String, Workflow.Design.FieldListOption.ShowContext),
                SourceFieldName =
                    new Workflow.Design.DataFieldPart("Process", CreateAuthoringModel<Workflow.Authoring.K2Field>(field.Value).Text,
                        Workflow.Authoring.DataTypes.String, Workflow.Design.FieldListOption.ShowContext)
            };
        }

        protected override object Load(SourceCode.Framework.PersistableObject persistableObject)
        {
            if (persistableObject == null)
            {
                throw new ArgumentNullException(nameof(persistableObject));
            }

            // Any persistable object that is not a SubProcessEvent yields null instead of an
            // exception.
            var subProcessEvent = persistableObject as Workflow.Design.Shapes.SubProcessEvent;
            if (subProcessEvent != null)
            {
                var modelCallSubWorkflowEvent =
                    new WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.Events.CallSubWorkflow.CallSubWorkflowEvent();
                SetModelCallSubWorkflowEvent(subProcessEvent, modelCallSubWorkflowEvent);
                return modelCallSubWorkflowEvent;
            }
            return null;
        }

        internal void SetModelCallSubWorkflowEvent(Workflow.Design.Shapes.SubProcessEvent subProcessEvent,
            WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.Events.CallSubWorkflow.
                CallSubWorkflowEvent modelEvent)
        {
            if (subProcessEvent == null)
            {
                throw new ArgumentNullException(nameof(subProcessEvent));
            }

            if (modelEvent == null)
            {
                throw new ArgumentNullException(nameof(modelEvent));
            }

            // The wizard id is a fixed value set on every loaded model event; nothing in the
            // deploy path reads it.
            modelEvent.wizardId = 3004;
            modelEvent.title = subProcessEvent.DisplayName;
            modelEvent.systemName = subProcessEvent.Name;
            modelEvent.description = subProcessEvent.Description;

            // EventItem is cast with 'as', so an item of another type arrives as null and the next
            // method throws ArgumentNullException.
            SetModelCallSubWorkflowEventConfiguration(
                subProcessEvent.EventItem as Workflow.Design.Shapes.SubProcessEventItem,
                modelEvent);

        }

        internal void SetModelCallSubWorkflowEventConfiguration(
            Workflow.Design.Shapes.SubProcessEventItem subProcEventItem,
            WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.Events.CallSubWorkflow.
                CallSubWorkflowEvent modelEvent)
        {
            if (subProcEventItem == null)
            {
                throw new ArgumentNullException(nameof(subProcEventItem));
            }

            if (modelEvent == null)
            {
                throw new ArgumentNullException(nameof(modelEvent));
            }

            // The configuration is assigned to modelEvent only after all loaders succeed, so an
            // exception part-way leaves modelEvent.configuration as it was.
            var modelConfig = new WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.Events.
                CallSubWorkflow.CallSubWorkflowEventConfiguration
            {
                synchronous = subProcEventItem.Synchronous,
                account = LoadAccountSetting(subProcEventItem)
            };


            // Order is important. Need to load the workflow linked and process fields
            // Will use both to get the correct naming, and Version
            // Both attributes required.
            LoadSelectedWorkflow(subProcEventItem, modelConfig);
            LoadProcessFields(subProcEventItem, modelConfig);
            LoadCallingType(subProcEventItem, modelConfig);
            // The activity handler gets the same controller and views and fills the same
            // modelConfig from the event's activity. This runs after the mappings and calling type
            // are loaded.
            var handler = new CallSubWorkflowDefaultActivityHandler(Controller, ShapesView, ProcessView);
            handler.LoadInternal(subProcEventItem.Event.Activity, modelConfig);
            modelEvent.configuration = modelConfig;
        }


        /// <summary>
        /// Reads the calling type saved by SetCallSubWorkflowCallingType. Without a ShapesView
        /// nothing is read, and the model default is left in place.
        /// </summary>
        internal void LoadCallingType(Workflow.Design.Shapes.SubProcessEventItem subProcessEventItem,
            WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.Events.CallSubWorkflow.
                CallSubWorkflowEventConfiguration modelCallSubWorkflowEventConfiguration)
        {
            // ShapesView being null short-circuits to a null view item, so the method returns
            // without touching the configuration. A calling type matching neither case below also
            // leaves the configuration unchanged.
            var vi = ShapesView?.ItemData.GetViewItem<Workflow.Design.ShapeViewItem>(subProcessEventItem);

            if (vi == null || vi.ShapeEventItemData == null)
            {
                return;
            }

            var sdi = vi.ShapeEventItemData as ShapeSubProcessEventItem;
            if (sdi == null)
            {
                return;
            }

            switch (sdi.CallingType)
            {
                case CallingType.CallSubProcess:
                    modelCallSubWorkflowEventConfiguration.subWorkflowCallType =
                        WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.Events.CallSubWorkflow.
                            CallSubWorkflowCallingType.CallSubProcess;
                    break;
                case CallingType.CallProcessSet:
                    modelCallSubWorkflowEventConfiguration.subWorkflowCallType =
                        WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.Events.CallSubWorkflow.
                            CallSubWorkflowCallingType.CallProcessSet;
                    break;
            }
        }

        /// <summary>
        /// This is the inverse of UseOriginator: false maps back to the server-account literal,
        /// true to "Originator". Any other account text deploys as true, so it reloads as
        /// "Originator".
        /// </summary>
        private string LoadAccountSetting(Workflow.Design.Shapes.SubProcessEventItem subProcEventItem)
        {
            if (subProcEventItem.Originator == false)
            {
                return "K2 Server";
            }

            return "Originator";
        }

        internal void LoadSelectedWorkflow(Workflow.Design.Shapes.SubProcessEventItem subProcEventItem,
            WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.Events.CallSubWorkflow.
                CallSubWorkflowEventConfiguration modelEventConfiguration)
        {
            if (subProcEventItem == null)
            {
                throw new ArgumentNullException(nameof(subProcEventItem));
            }

            if (modelEventConfiguration == null)
            {
                throw new ArgumentNullException(nameof(modelEventConfiguration));
            }

            // Load selected subworkflow the field in Shape
            modelEventConfiguration.selectedWorkflow = CreateModelObject<WebDesigner.Framework.ObjectModel.Core.ConfiguredSmartFields.Expression>(subProcEventItem.ProcessName, ShapesView, ProcessView);
            modelEventConfiguration.selectedWorkflowFullName =
                subProcEventItem.ProcessName.DesignTimeValue;
        }

        internal void LoadProcessFields(Workflow.Design.Shapes.SubProcessEventItem subProcessEventItem,
            WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.Events.CallSubWorkflow.
                CallSubWorkflowEventConfiguration modelEventConfiguration)
        {
            if (subProcessEventItem == null)
            {
                throw new ArgumentNullException(nameof(subProcessEventItem));
            }

            if (modelEventConfiguration == null)
            {
                throw new ArgumentNullException(nameof(modelEventConfiguration));
            }

            // Load data mapping and returnfields
            if (subProcessEventItem.Mappings.Count > 0)
            {
                foreach (var map in subProcessEventItem.Mappings)
                {
                    // The dispatch compares exact runtime types with ==, so an instance of a
                    // subclass of these mapping types matches no branch and is not loaded. At most
                    // one branch fires per mapping.
                    var mappingType = map.GetType();
                    if (mappingType == typeof(Shapes.FolioMapping))
                    {
                        ResolveFolioMapping(map as Shapes.FolioMapping, modelEventConfiguration);
                    }

                    if (mappingType == typeof(Shapes.ValueMapping))
                    {
                        ResolveValueMapping(map as Shapes.ValueMapping, modelEventConfiguration);
                    }

                    if (mappingType == typeof(Shapes.ItemReferenceMapping))
                    {
                        ResolveItemReferenceMapping(map as Shapes.ItemReferenceMapping, modelEventConfiguration);
                    }


                    if (mappingType == typeof(Shapes.FieldMapping))
                    {
                        ResolveFieldMapping(map as Shapes.FieldMapping, modelEventConfiguration);
                    }
                }
            }
        }

        internal void ResolveFolioMapping(Shapes.FolioMapping mapping,
            WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.Events.CallSubWorkflow.
                CallSubWorkflowEventConfiguration modelEventConfiguration)
        {
            if (mapping == null)
            {
                throw new ArgumentNullException(nameof(mapping));
            }

            if (modelEventConfiguration == null)
            {
                throw new ArgumentNullException(nameof(modelEventConfiguration));
            }


            var propertyMapping =
                new WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.Events.SmartWizard.
                    PropertyMapperRowValueCollection
                {
                    value = CreateModelObject<WebDesigner.Framework.ObjectModel.Core.ConfiguredSmartFields.Expression>(mapping.Folio, ShapesView, ProcessView),
                    tokenReference = string.Empty
                };

            // Stored under FolioFlag with an empty token reference, so the next deploy's
            // AddFolioMapping finds it and rebuilds the FolioMapping.
            modelEventConfiguration.processSendFields.Add(FolioFlag, propertyMapping);
        }

        internal void ResolveValueMapping(Shapes.ValueMapping mapping,
            WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.Events.CallSubWorkflow.
                CallSubWorkflowEventConfiguration modelEventConfiguration)
        {
            if (mapping == null)
            {
                throw new ArgumentNullException(nameof(mapping));
            }

            if (modelEventConfiguration == null)
            {
                throw new ArgumentNullException(nameof(modelEventConfiguration));
            }

            // Only a DataFieldPart destination, as CreateValueMapping writes it, is read. Its
            // DataFieldName becomes the send-field key, so a mapping with any other destination
            // part is dropped.
            var textValue = mapping.DestinationFieldName as Workflow.Design.DataFieldPart;
            if (textValue != null)
            {
                var propertyMapping =
                    new WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.Events.SmartWizard.
                        PropertyMapperRowValueCollection
                    {
                        value = CreateModelObject<WebDesigner.Framework.ObjectModel.Core.ConfiguredSmartFields.Expression>(mapping.FieldValue, ShapesView, ProcessView),
                        tokenReference = string.Empty
                    };

                modelEventConfiguration.processSendFields.Add(textValue.DataFieldName, propertyMapping);
            }
        }

        internal void ResolveItemReferenceMapping(Shapes.ItemReferenceMapping mapping, 
            WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.Events.CallSubWorkflow.CallSubWorkflowEventConfiguration modelEventConfiguration)
        { 
            if (mapping == null)
            {throw new ArgumentNullException(nameof(mapping));}

            if (modelEventConfiguration == null)
            { throw new ArgumentNullException(nameof(modelEventConfiguration));}


            // CreateItemReferenceMapping writes the source as a ValueTypePart holding the text
            // field's text. The part is wrapped in a new K2Field here because the Expression
            // conversion takes a K2Field.
            var textValue = mapping.SourceFieldName as Workflow.Design.ValueTypePart;
            if (textValue != null)
            {
                // Create new K2 Field, as EXPRESSION still expects a K2 Field instance
                var sourceField = new Workflow.Authoring.K2Field();
                sourceField.Parts.Add(textValue);

                var sourceValue = CreateModelObject<WebDesigner.Framework.ObjectModel.Core.ConfiguredSmartFields.Expression>(sourceField, ShapesView, ProcessView);

                var propertyMapping = new WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.Events.SmartWizard.
                    PropertyMapperRowValueCollection
                {
                    value = sourceValue,
                    tokenReference = string.Empty
                };

                // Get shape for the Model
                if (ShapesView != null)
                {
                    // The view item is looked up by the mapping object it was registered for in
                    // CreateItemReferenceMapping. If none is found, the row title, token, type and
                    // internal id keep the defaults set above.
                    var mappingItem = ShapesView.ItemData.GetViewItem<ShapeItemReferenceMappingItem>(mapping);
                    if (mappingItem != null)
                    {
                        var childDisplayName = mappingItem.ChildDisplayName;
                        propertyMapping.rowTitleForViewModel = childDisplayName;

                        ShapeItemString tokenReference = null;
                        // Type and internal id are restored only when a token entry exists.
                        // Without one, the value keeps the type produced by CreateModelObject, and
                        // the first smart field keeps its own internal id.
                        if (mappingItem.QuickReferenceCollection.TryGetValue("tokenReference", out tokenReference))
                        {
                            propertyMapping.tokenReference = tokenReference.Value;

                            // Ammend the XMLField type to ItemReference / Item Reference
                            propertyMapping.value.type = mappingItem.ParentValueType;
                            var textField = propertyMapping.value.smartFields[0] as Framework.ObjectModel.Workflow.ConfiguredSmartFields.TextField;
                            textField.internalId = mappingItem.ParentValueInternalId;
                        }
                    }
                }
          

                // The key is the destination ValueTypePart's Text, which matches the send-field
                // key that CreateItemReferenceMapping put into DestinationFieldName.
                modelEventConfiguration.processSendFields.Add(((mapping.DestinationFieldName as Workflow.Design.ValueTypePart).Text), propertyMapping);
            }
        }


        internal void ResolveFieldMapping(Shapes.FieldMapping mapping,
            WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.Events.CallSubWorkflow.
                CallSubWorkflowEventConfiguration modelEventConfiguration)
        {
            if (mapping == null)
            {
                throw new ArgumentNullException(nameof(mapping));
            }

            if (modelEventConfiguration == null)
            {
                throw new ArgumentNullException(nameof(modelEventConfiguration));
            }

            var destField = mapping.DestinationFieldName as Workflow.Design.DataFieldPart;
            var sourceField = mapping.SourceFieldName as Workflow.Design.DataFieldPart;
            // Both parts must be DataFieldParts, as CreateFieldMapping writes them. Otherwise the
            // mapping adds no return field.
            if (destField != null && sourceField != null)
            {
                // The source field name is wrapped in a ValueTypePart inside a new K2Field, so the
                // Expression rebuilt here holds the name as text. The destination DataFieldName
                // becomes the return-field key.
                var configuredField = new Workflow.Authoring.K2Field(new Workflow.Design.ValueTypePart(sourceField.DataFieldName));
                modelEventConfiguration.processReturnFields.Add(destField.DataFieldName,
                    CreateModelObject<WebDesigner.Framework.ObjectModel.Core.ConfiguredSmartFields.Expression>(configuredField, ShapesView, ProcessView));
            }
        }
    }
}
