/*
 * Keeps the designer's shape view data in step with the web designer model during deployment. Each
 * public method looks up the view item already mapped to a persistable object in a ShapesView, or
 * creates one named after the object's Guid. The update overloads then copy layout data onto that
 * item from an outcome, artefact link, activity or event model. The private Internal helpers
 * report through addItem whether the item is new, and callers append it to ItemData only in that
 * case. So calling an overload twice for the same object updates one item instead of adding a
 * second. A null ShapesView makes every public method do nothing, returning null or default where
 * it returns anything.
 */
using SourceCode.Framework;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Model;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process;
using Outcome = SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.Outcome;

namespace SourceCode.WebDesigner.Deployment.K2Process
{
    public static partial class Extensions
    {
        /// <summary>
        /// Outcome overload: only ShapeOutcomeReferenceData is written, so any artifact UI data
        /// already on an existing item is left as it was.
        /// </summary>
        public static void AddUpdateShapeViewItem(this ShapesView shapesView, string displayName, PersistableObject persitableObject, int internalId, Outcome modelOutcome)
        {
            if (shapesView != null)
            {
                bool addItem = false;
                // addItem comes back true only when no item for persitableObject was found in
                // ItemData and a fresh one was built.
                var shapeViewItem = AddUpdateShapeViewItemInternal(displayName, shapesView, persitableObject, internalId, out addItem);
                // The outcome setter replaces the quick reference collection, so each update on
                // an existing item leaves a single set of four entries.
                shapeViewItem.SetShapeViewItem(modelOutcome);

                // Appending only new items keeps repeated calls from duplicating an entry: the
                // first call for an object creates and adds, and the second finds the item and
                // only overwrites its data.
                if (addItem)
                {
                    shapesView.ItemData.Add(shapeViewItem);
                }
            }
        }
        /// <summary>
        /// Link overload: copies label, port and path data but not Location, so an existing item's
        /// location is kept.
        /// </summary>
        public static void AddUpdateShapeViewItem(this ShapesView shapesView, string displayName, PersistableObject persitableObject, int internalId, WebDesigner.Framework.ObjectModel.Workflow.Process.ArtefactLinkUI modelArtefactLinkUI)
        {
            if (shapesView != null)
            {
                bool addItem = false;
                var shapeViewItem = AddUpdateShapeViewItemInternal(displayName, shapesView, persitableObject, internalId, out addItem);
                shapeViewItem.SetShapeViewItem(modelArtefactLinkUI);

                if (addItem)
                {
                    shapesView.ItemData.Add(shapeViewItem);
                }
            }
        }
        /// <summary>
        /// Unlike the other update overloads this one returns the item, or null when shapesView is
        /// null, so callers can keep working with the activity's view item.
        /// </summary>
        public static ShapeViewItem AddUpdateShapeViewItem(this ShapesView shapesView, string displayName, PersistableObject persitableObject, int internalId, ActivityUI modleActivityUI)
        {
            if (shapesView != null)
            {
                bool addItem = false;
                var shapeViewItem = AddUpdateShapeViewItemInternal(displayName, shapesView, persitableObject, internalId, out addItem);
                // Ports are replaced, not appended, so updating an existing item keeps a single
                // copy of its ports.
                shapeViewItem.SetShapeViewItem(modleActivityUI);

                if (addItem)
                {
                    shapesView.ItemData.Add(shapeViewItem);
                }

                return shapeViewItem;
            }

            return null;
        }
        /// <summary>
        /// Event overload: only icon, template and component id are copied, and other UI data on an
        /// existing item stays unchanged.
        /// </summary>
        public static void AddUpdateShapeViewItem(this ShapesView shapesView, string displayName, PersistableObject persitableObject, int internalId, EventUI modelEventUI)
        {
            if (shapesView != null)
            {
                bool addItem = false;
                var shapeViewItem = AddUpdateShapeViewItemInternal(displayName, shapesView, persitableObject, internalId, out addItem);
                shapeViewItem.SetShapeViewItem(modelEventUI);

                if (addItem)
                {
                    shapesView.ItemData.Add(shapeViewItem);
                }
            }
        }
        /// <summary>
        /// Finds or creates the item without copying any designer data into it.
        /// </summary>
        /// <summary>
        /// For objects that have no internal id of their own in the designer model.
        /// </summary>
        public static ShapeViewItem AddShapeViewItem(this ShapesView shapesView, string displayName, PersistableObject persitableObject)
        {
            return AddShapeViewItem(shapesView, displayName, persitableObject, 0);
        }

        /// <summary>
        /// Same find-or-create as the update overloads but with no model data, so a found item is
        /// returned unchanged. Returns null when shapesView is null.
        /// </summary>
        public static ShapeViewItem AddShapeViewItem(this ShapesView shapesView, string displayName, PersistableObject persitableObject, int internalId)
        {
            if (shapesView != null)
            {
                bool addItem = false;
                var shapeViewItem = AddUpdateShapeViewItemInternal(displayName, shapesView, persitableObject, internalId, out addItem);
                if (addItem)
                {
                    shapesView.ItemData.Add(shapeViewItem);
                }

                return shapeViewItem;
            }

            return null;
        }
        /// <summary>
        /// Generic form for other ShapeItemBase types. T needs a public (string, PersistableObject,
        /// int) constructor, otherwise Activator.CreateInstance throws MissingMethodException when
        /// a new item has to be built.
        /// </summary>
        public static T AddShapeViewItem<T>(this ShapesView shapesView, string displayName, PersistableObject persitableObject, int internalId) where T : ShapeItemBase
        {
            if (shapesView != null)
            {
                bool addItem = false;
                var shapeViewItem = AddUpdateShapeViewItemInternal<T>(displayName, shapesView, persitableObject, internalId, out addItem);
                if (addItem)
                {
                    shapesView.ItemData.Add(shapeViewItem);
                }

                return shapeViewItem;
            }

            // default(T) is null here, since T must be a reference type for the Internal helper to
            // return null.
            return default(T);
        }

        /// <summary>
        /// Copies an activity's position, look and label settings, then rebuilds each of the four
        /// side port collections from the model's matching port list.
        /// </summary>
        private static void SetShapeViewItem(this ShapeViewItem viewItem, WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.ActivityUI modelActivityUI)
        {
            viewItem.ShapeArtifactUIData.Location = new System.Drawing.Point(modelActivityUI.x, modelActivityUI.y);
            viewItem.ShapeArtifactUIData.Color = modelActivityUI.color;
            viewItem.ShapeArtifactUIData.Icon = modelActivityUI.icon;
            viewItem.ShapeArtifactUIData.Template = modelActivityUI.template;
            viewItem.ShapeArtifactUIData.LabelLocation = new System.Drawing.Point(modelActivityUI.labelX, modelActivityUI.labelY);
            viewItem.ShapeArtifactUIData.ComponentId = modelActivityUI.componentId;
            viewItem.ShapeArtifactUIData.ShowLabel = modelActivityUI.showLabel;

            // Each call clears the target before adding, so the item ends with exactly the model's
            // ports on that side: two top ports in the model give two TopPortsData entries however
            // often this runs.
            SetShapeViewItemPortsData(viewItem.ShapeArtifactUIData.TopPortsData, modelActivityUI.topPorts);
            SetShapeViewItemPortsData(viewItem.ShapeArtifactUIData.LeftPortsData, modelActivityUI.leftPorts);
            SetShapeViewItemPortsData(viewItem.ShapeArtifactUIData.BottomPortsData, modelActivityUI.bottomPorts);
            SetShapeViewItemPortsData(viewItem.ShapeArtifactUIData.RightPortsData, modelActivityUI.rightPorts);
        }
        /// <summary>
        /// Link data covers the port ids the link joins, its path and its label placement, with the
        /// custom flags copied next to the path and label offset values they go with.
        /// </summary>
        private static void SetShapeViewItem(this ShapeViewItem viewItem, WebDesigner.Framework.ObjectModel.Workflow.Process.ArtefactLinkUI modelArtefactLinkUI)
        {
            viewItem.ShapeArtifactUIData.Color = modelArtefactLinkUI.color;
            viewItem.ShapeArtifactUIData.Template = modelArtefactLinkUI.template;
            viewItem.ShapeArtifactUIData.LabelLocation = new System.Drawing.Point(modelArtefactLinkUI.labelX, modelArtefactLinkUI.labelY);
            viewItem.ShapeArtifactUIData.LabelOffset = new System.Drawing.Point(modelArtefactLinkUI.labelOffsetX, modelArtefactLinkUI.labelOffsetY);
            viewItem.ShapeArtifactUIData.CustomLabelOffset = modelArtefactLinkUI.customLabelOffset;
            viewItem.ShapeArtifactUIData.ComponentId = modelArtefactLinkUI.componentId;
            viewItem.ShapeArtifactUIData.ShowLabel = modelArtefactLinkUI.showLabel;
            viewItem.ShapeArtifactUIData.FromPortId = modelArtefactLinkUI.fromPortId;
            viewItem.ShapeArtifactUIData.ToPortId = modelArtefactLinkUI.toPortId;
            viewItem.ShapeArtifactUIData.Path = modelArtefactLinkUI.path;
            viewItem.ShapeArtifactUIData.CustomPath = modelArtefactLinkUI.customPath;
        }
        /// <summary>
        /// Replaces the target collection's contents with the model ports. The target must not be
        /// null; a null model list makes the foreach throw NullReferenceException.
        /// </summary>
        private static void SetShapeViewItemPortsData(ShapePortDataCollection shapePortsData, WebDesigner.Framework.ObjectModel.Core.Collections.VariantListCollection<WebDesigner.Framework.ObjectModel.Workflow.Process.ArtefactNodePort> modelArtefactNodePorts)
        {
            if (shapePortsData == null)
            {
                throw new System.ArgumentNullException("shapePortsData");
            }
            shapePortsData.Clear();
            foreach (var modelPortData in modelArtefactNodePorts)
            {
                var portData = SetShapeViewItemPortData(modelPortData);
                shapePortsData.Add(portData);
            }
        }
        /// <summary>
        /// Builds a new ShapePort from one model port, with link references wrapped as
        /// ShapeItemString entries in the same order. A null incoming or outgoing list makes its
        /// foreach throw.
        /// </summary>
        private static ShapePort SetShapeViewItemPortData(WebDesigner.Framework.ObjectModel.Workflow.Process.ArtefactNodePort modelArtefactNodePorts)
        {
            if (modelArtefactNodePorts == null)
            {
                throw new System.ArgumentNullException("modelArtefactNodePorts");
            }

            var port = new ShapePort();
            port.InternalId = modelArtefactNodePorts.internalId;
            port.PortId = modelArtefactNodePorts.portId;
            port.HideLabel = modelArtefactNodePorts.hideLabel;
            foreach (var item in modelArtefactNodePorts.incomingLinkReferences)
            {
                port.IncomingLinkReferences.Add(new ShapeItemString(item));
            }
            foreach (var item in modelArtefactNodePorts.outgoingLinkReferences)
            {
                port.OutgoingLinkReferences.Add(new ShapeItemString(item));
            }
            // The outcome reference is stored as a quick reference entry keyed "outcomeReference"
            // on the new port.
            port.QuickReferenceCollection.Add(new ShapeItemString("outcomeReference", modelArtefactNodePorts.outcomeReference));
            port.ShowLabel = modelArtefactNodePorts.showLabel;
            port.Label = modelArtefactNodePorts.label;
            port.LabelLocation = new System.Drawing.Point(modelArtefactNodePorts.labelX, modelArtefactNodePorts.labelY);
            port.LabelRightAligned = modelArtefactNodePorts.labelRightAligned;

            return port;
        }
        /// <summary>
        /// Writes the outcome's four references as named quick reference entries, plus its custom
        /// title flag and internal id.
        /// </summary>
        private static void SetShapeViewItem(this ShapeViewItem viewItem, Outcome modelOutcome)
        {
            viewItem.ShapeOutcomeReferenceData.QuickReferenceCollection.Clear();
            viewItem.ShapeOutcomeReferenceData.QuickReferenceCollection.Add(new ShapeItemString("linkedActionReference", modelOutcome.linkedActionReference));
            viewItem.ShapeOutcomeReferenceData.QuickReferenceCollection.Add(new ShapeItemString("linkedOutcomeReference", modelOutcome.linkedOutcomeReference));
            viewItem.ShapeOutcomeReferenceData.QuickReferenceCollection.Add(new ShapeItemString("outcomeRuleReference", modelOutcome.outcomeRuleReference));
            viewItem.ShapeOutcomeReferenceData.QuickReferenceCollection.Add(new ShapeItemString("eventConfigurationReference", modelOutcome.eventConfigurationReference));
            viewItem.ShapeOutcomeReferenceData.IsCustomTitle = modelOutcome.isCustomTitle;
            viewItem.ShapeOutcomeReferenceData.InternalId = modelOutcome.internalId;
        }
        private static void SetShapeViewItem(this ShapeViewItem viewItem, EventUI modelEventUI)
        {
            viewItem.ShapeArtifactUIData.Icon = modelEventUI.icon;
            viewItem.ShapeArtifactUIData.Template = modelEventUI.template;
            viewItem.ShapeArtifactUIData.ComponentId = modelEventUI.componentId;
        }

        /// <summary>
        /// Builds a ShapeViewItem from the three constructor values and names it with the object's
        /// Guid in its default hyphenated form, the same naming the generic path uses.
        /// </summary>
        private static ShapeViewItem CreateShapeViewBaseItem(string displayName, PersistableObject persitableObject, int internalId)
        {
            var shapeViewItem = new ShapeViewItem(displayName, persitableObject, internalId);

            shapeViewItem.Name = persitableObject.Guid.ToString();

            return shapeViewItem;
        }

        /// <summary>
        /// Returns null when shapesView is null, and addItem then stays false. Callers add the item
        /// to ItemData themselves only when addItem is true.
        /// </summary>
        /// <summary>
        /// The same lookup for other view item types: an item not yet mapped to the object is
        /// created through T's (displayName, persistable object, internal id) constructor.
        /// </summary>
        private static T AddUpdateShapeViewItemInternal<T>(string displayName, ShapesView shapesView, PersistableObject persitableObject, int internalId, out bool addItem) where T : ShapeItemBase
        {
            addItem = false;
            if (shapesView == null)
            {
                return null;
            }
            T item = shapesView.ItemData.GetViewItem<T>(persitableObject);
            if (item == null)
            {
                // The three arguments are passed by position, so T's constructor must take them in
                // this order.
                item = (T)System.Activator.CreateInstance(typeof(T), displayName, persitableObject, internalId);
                item.Name = persitableObject.Guid.ToString();
                addItem = true;
            }
            return item;
        }

        private static ShapeViewItem AddUpdateShapeViewItemInternal(string displayName, ShapesView shapesView, PersistableObject persitableObject, int internalId, out bool addItem)
        {
            addItem = false;
            if (shapesView != null)
            {
                ShapeViewItem item = null;

                // displayName and internalId are used only to build a new item; they are not
                // applied to an item found here.
                item = shapesView.ItemData.GetViewItem<ShapeViewItem>(persitableObject);
                if (item == null)
                {
                    item = CreateShapeViewBaseItem(displayName, persitableObject, internalId);
                    addItem = true;
                }

                return item;
            }
            return null;
        }
    }
}
