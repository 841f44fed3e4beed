/*
 * Converts a set-data-fields configuration, a list of mappings from a value expression to a
 * process data field, into a server data event item and back. Deploy turns each mapping that names
 * a data field into a pair of authoring fields. When a ShapesView is present, it also records the
 * data field reference on a shape view item keyed by the mapping's internal id. It then hands the
 * pairs to DataEventItemHandler. Load reverses this for both a DataTransferEventItem and an older
 * DataEventItem, reading the reference back from the shape view item that each mapping's
 * destination points at.
 */
using System;
using System.Collections.Generic;

using SourceCode.WebDesigner.Deployment.K2Process.Events.Data;
using SourceCode.WebDesigner.Framework.ObjectModel.Core;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.ConfiguredSmartFields;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.Events.SetDataFields;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Design.DataEvent;
using SourceCode.Workflow.Design.Shapes;

namespace SourceCode.WebDesigner.Deployment.K2Process.Events.SetDataFields
{
    /// <summary>
    /// Handles the logic for converting to and from <see cref="SetDataFieldsConfiguration"/> and <see cref="DataEventItem"/>.
    /// </summary>
    public class SetDataFieldsEventItemHandler : HandlerBase
    {
        /// <remarks>
        /// There <b>must</b> be a parameterless constructor for late binding.
        /// </remarks>
        public SetDataFieldsEventItemHandler()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SetDataFieldsEventItemHandler"/> class.
        /// </summary>
        /// <param name="controller">A <see cref="ComponentController" /> instance.</param>
        public SetDataFieldsEventItemHandler(ComponentController controller)
            : base(controller)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SetDataFieldsEventItemHandler"/> class.
        /// </summary>
        /// <param name="controller">A <see cref="ComponentController"/> instance.</param>
        /// <param name="view">A <see cref="ShapesView"/> instance.</param>
        /// <param name="processView">A <see cref="ProcessView"/> instance.</param>
        public SetDataFieldsEventItemHandler(ComponentController controller, ShapesView view, ProcessView processView) : base(controller, view, processView)
        {
        }

        /// <summary>
        /// Deploys the specified model process as a server object.
        /// </summary>
        /// <typeparam name="T">The server type.</typeparam>
        /// <param name="modelObject">The model process.</param>
        /// <returns>An instance of the specified type.</returns>
        public override T Deploy<T>(object modelObject)
        {
            // An argument of any other type becomes null here, so the overload below rejects it
            // with ArgumentNullException rather than failing on a cast.
            return (T)this.Deploy(this.Controller, modelObject as SetDataFieldsConfiguration);
        }

        internal object Deploy(ComponentController controller, SetDataFieldsConfiguration modelSetDataFieldsConfiguration)
        {
            if (controller == null)
            {
                throw new ArgumentNullException(nameof(controller));
            }

            if (modelSetDataFieldsConfiguration == null)
            {
                throw new ArgumentNullException(nameof(modelSetDataFieldsConfiguration));
            }

            // Each source field maps to its destination field; Dictionary.Add throws if two
            // mappings produce equal source keys.
            var configuredSmartFields = new Dictionary<SourceCode.Workflow.Authoring.K2Field, SourceCode.Workflow.Authoring.K2Field>();
            foreach (var mapping in modelSetDataFieldsConfiguration.mappings)
            {
                // Mappings without a data field reference are skipped silently, so an incomplete
                // row is left out of the deployed event instead of failing the deployment.
                if (!string.IsNullOrEmpty(mapping.dataFieldReference))
                {
                    var expressionSource = this.CreateAuthoringModel<SourceCode.Workflow.Authoring.K2Field>(mapping.value);
                    var dataFieldModel = this.Controller.ResolveReference<Framework.ObjectModel.Workflow.Process.K2Process.DataField>(mapping.dataFieldReference);
                    // The destination always targets a process-level data field, addressed by the
                    // title of the data field model the reference resolves to, not by the
                    // reference string itself.
                    var expressionDestination = new SourceCode.Workflow.Authoring.K2Field(new K2FieldPart[] { new DataFieldPart("Process", dataFieldModel.title) });
                    if (this.ShapesView != null)
                    {
                        // The shape view item carries the mapping's internal id and the data field
                        // reference so that Load can restore both; without a ShapesView nothing is
                        // stored, and a later load yields mappings that hold only a value.
                        var destinationViewItem = Extensions.AddShapeViewItem(this.ShapesView, "SetDataFieldMappingDestination", expressionDestination, mapping.internalId);
                        // The key written here, nameof(mapping.dataFieldReference), and the key
                        // read back in Load, nameof of the local dataFieldReference, are both the
                        // string "dataFieldReference"; renaming either side breaks the round trip.
                        destinationViewItem?.ShapeSmartFieldData.QuickReferenceCollection.Add(new ShapeItemString(nameof(mapping.dataFieldReference), mapping.dataFieldReference));
                    }

                    configuredSmartFields.Add(expressionSource, expressionDestination);
                }
            }

            // The collected pairs become the server event item through DataEventItemHandler; an
            // empty dictionary is still passed on when no mapping named a data field.
            return new DataEventItemHandler().BuildDataEventItem(configuredSmartFields);
        }

        /// <summary>
        /// Imports the specified handler.
        /// </summary>
        /// <param name="persistableObject">The persistable object.</param>
        /// <returns>The model configuration, or null.</returns>
        /// <exception cref="System.ArgumentNullException">persistableObject</exception>
        protected override object Load(SourceCode.Framework.PersistableObject persistableObject)
        {
            if (persistableObject == null)
            {
                throw new ArgumentNullException(nameof(persistableObject));
            }

            // Legacy items go through LoadLegacy and current items through the branch below; any
            // other persistable type yields null instead of an exception.
            if (persistableObject is DataEventItem dataEventItem)
            {
                return this.LoadLegacy(dataEventItem);
            }
            else if (persistableObject is DataTransferEventItem)
            {
                var dataEventItem2 = (DataTransferEventItem) persistableObject;
                var modelSetDataFieldsConfiguration = new SetDataFieldsConfiguration();
                foreach (var mapping in dataEventItem2.Mappings)
                {
                    // Each server mapping produces exactly one model mapping, in the same order,
                    // whether or not its destination can be matched back to a data field.
                    var expressionSource = this.CreateModelObject<Expression>(mapping.Source, this.ShapesView, this.ProcessView);
                    var configuredSmartFieldMapping = new SetDataFieldMapping();
                    configuredSmartFieldMapping.value = expressionSource;

                    // Unlike LoadLegacy, a missing shapes view does not fail the load; the mapping
                    // keeps only its value.
                    var destinationViewItem = this.ShapesView?.ItemData.GetViewItem<ShapeViewItem>(mapping.Destination);
                    if (destinationViewItem != null)
                    {
                        ShapeItemString dataFieldReference;
                        // The reference and the internal id are restored only when the quick
                        // reference exists; otherwise both keep the values of a new
                        // SetDataFieldMapping.
                        if (destinationViewItem.ShapeSmartFieldData.QuickReferenceCollection.TryGetValue(nameof(dataFieldReference), out dataFieldReference))
                        {
                            configuredSmartFieldMapping.dataFieldReference = dataFieldReference.Value;
                            configuredSmartFieldMapping.internalId = destinationViewItem.InternalId;
                        }
                    }

                    modelSetDataFieldsConfiguration.mappings.Add(configuredSmartFieldMapping);
                }

                return modelSetDataFieldsConfiguration;
            }

            return null;
        }

        /// <summary>
        /// Older-format loader, stricter than the branch in Load: a single source that cannot be
        /// converted, or a missing ShapesView, discards the whole configuration and returns null,
        /// even if earlier mappings converted. An empty mapping collection returns an empty
        /// configuration even with no ShapesView, because that check sits inside the loop.
        /// </summary>
        internal SetDataFieldsConfiguration LoadLegacy(DataEventItem eventItem)
        {
            if (eventItem == null)
            {
                return null;
            }

            var configuredSmartFields = new SetDataFieldsConfiguration();
            foreach (DataMapping mapping in eventItem.MappingCollection)
            {
                Expression expressionSource = this.CreateModelObject<Expression>(mapping.Source, this.ShapesView, this.ProcessView);
                if (expressionSource == null || this.ShapesView == null)
                {
                    return null;
                }

                var configuredSmartFieldMapping = new SetDataFieldMapping();
                configuredSmartFieldMapping.value = expressionSource;

                var destinationViewItem = this.ShapesView.ItemData.GetViewItem<ShapeViewItem>(mapping.Destination);
                if (destinationViewItem != null)
                {
                    ShapeItemString dataFieldReference;
                    if (destinationViewItem.ShapeSmartFieldData.QuickReferenceCollection.TryGetValue(nameof(dataFieldReference), out dataFieldReference))
                    {
                        configuredSmartFieldMapping.dataFieldReference = dataFieldReference.Value;
                        configuredSmartFieldMapping.internalId = destinationViewItem.InternalId;
                    }
                }

                configuredSmartFields.mappings.Add(configuredSmartFieldMapping);
            }

            return configuredSmartFields;
        }
    }
}
