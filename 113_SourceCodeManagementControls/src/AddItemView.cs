/*
 * Builds the tree of the add-item dialog by mapping each underlying item to a node class. The base
 * view calls OnCreateNode for every item. A model becomes the root, and type references and
 * complex types are matched against known base types in a fixed order where the first match wins.
 * Visibility is re-evaluated whenever the tree asks whether a node is hidden, and lookups search
 * every node by name and namespace.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SourceCode.ComponentModel;
using SourceCode.ComponentModel.Services;

namespace SourceCode.Management.Controls
{
    /// <summary>
    /// The tree of the add item dialog: the items of the source that the user may check to add to
    /// the package that the model view shows, by category.
    /// </summary>
    public class AddItemView : ViewModel
    {
        public AddItemView(IServiceProvider provider, ModelView modelView, IQueryContext context)
            : base(provider, context, context, false)
        {
            ModelView = modelView;
        }

        /// <summary>
        /// The view of the package the items are added to.
        /// </summary>
        public ModelView ModelView { get; private set; }

        /// <summary>
        /// The nodes of the items with the given name and namespace.
        /// </summary>
        public IEnumerable<AddItemViewNodeBase> FindNodesByNameNamespace(string name, string ns)
        {
            // Only nodes whose item is typed can match, and both tests ignore case. ToList takes a
            // snapshot, so later tree changes do not alter the result.
            return AllNodes.OfType<AddItemViewNodeBase>().Where(x => x.UnderlyingItem is ITypedItem
                && string.Equals(x.UnderlyingItem.Name, name, StringComparison.OrdinalIgnoreCase)
                && string.Equals(((ITypedItem)x.UnderlyingItem).Namespace, ns, StringComparison.OrdinalIgnoreCase)).ToList();
        }

        /// <summary>
        /// True when the node shows a category or a reference to one.
        /// </summary>
        public bool IsCategory(ViewModelNode node)
        {
            // Both real category nodes and category references count, so callers can treat them
            // alike.
            return node is AddItemViewCategoryNode || node is AddItemViewCategoryNodeRef;
        }

        /// <summary>
        /// A node shows while its rules make it visible; they are checked each time the tree asks.
        /// </summary>
        public override bool IsHiddenItem(ViewModelNode node)
        {
            // CheckVisibility runs before Visible is read, so the answer reflects the node's
            // current state and not a stored one.
            node.CheckVisibility();
            return !node.Visible;
        }

        protected override ViewModelNode OnCreateNode(ViewModelNode parentNode, INamedItem underlyingItem)
        {
            // A null item produces no node.
            if (underlyingItem == null)
                return null;
            // Only models, type references and complex types get nodes; every other item type
            // returns null and stays out of the tree.
            switch (underlyingItem.ItemType)
            {
                case ItemTypes.Model:
                    return new AddItemViewRootNode((Model)underlyingItem);
                case ItemTypes.TypeRef:
                    return CreateReferenceNode(parentNode, (TypeRef)underlyingItem);
                case ItemTypes.ComplexType:
                    return CreateTypeNode((ComplexType)underlyingItem);
                default:
                    return null;
            }
        }

        /// <summary>
        /// The checks run in order and the first match wins. "SmartObject" is tested before
        /// "SmartObjectData", so a reference inheriting both becomes a SmartObject reference node.
        /// Unlike CreateTypeNode, there is no association case, so association references go
        /// through the remaining checks.
        /// </summary>
        private static ViewModelNode CreateReferenceNode(ViewModelNode parentNode, TypeRef typeRef)
        {
            if (typeRef.IsInheritedFrom("Category", "urn:SourceCode/Category"))
                return new AddItemViewCategoryNodeRef(typeRef);
            if (typeRef.IsInheritedFrom("ServiceObject", "urn:SourceCode/SmartObjects"))
                return new AddItemViewServiceObjectNodeRef(typeRef);
            if (typeRef.IsInheritedFrom("SmartObject", "urn:SourceCode/SmartObjects"))
                return new AddItemViewSmoNodeRef(typeRef);
            if (typeRef.IsInheritedFrom("SmartObjectData", "urn:SourceCode/SmartObjects"))
                return new AddItemViewSmoDataNodeRef(typeRef);
            if (typeRef.IsInheritedFrom("Workflow", "urn:SourceCode/Workflow"))
                return new AddItemViewWebWorkflowNodeRef(typeRef);
            // The node type depends on the parent. Under a workflow node or workflow reference, a
            // process gets a process reference node. Anywhere else it becomes a generic complex
            // type reference.
            if (typeRef.IsInheritedFrom("Process", "urn:SourceCode/Workflow"))
                return parentNode is AddItemViewWebWorkflowNode || parentNode is AddItemViewWebWorkflowNodeRef
                    ? new AddItemViewProcessNodeRef(typeRef) : new AddItemViewComplexTypeNodeRef(typeRef);
            // Forms and views share one node type.
            if (typeRef.IsInheritedFrom("Form", "urn:SourceCode/SmartForms") || typeRef.IsInheritedFrom("View", "urn:SourceCode/SmartForms"))
                return new AddItemViewSmartFormsNodeRef(typeRef);
            if (typeRef.IsInheritedFrom("Style Profile", "urn:SourceCode/SmartForms"))
                return new AddItemViewStyleProfileNodeRef(typeRef);
            if (typeRef.IsInheritedFrom("Image", "urn:SourceCode/SmartForms"))
                return new AddItemViewImageNodeRef(typeRef);
            if (typeRef.IsInheritedFrom("ValidationPattern", "urn:SourceCode/SmartForms"))
                return new AddItemViewValidationPatternNodeRef(typeRef);
            if (typeRef.IsInheritedFrom("ListSetting", "urn:SourceCode/SharePoint"))
                return new AddItemViewListSettingNodeRef(typeRef);
            if (typeRef.IsInheritedFrom("WorkflowSetting", "urn:SourceCode/SharePoint"))
                return new AddItemViewWorkflowSettingNodeRef(typeRef);
            // Event receivers and event settings share one node type.
            if (typeRef.IsInheritedFrom("EventReceiver", "urn:SourceCode/SharePoint") || typeRef.IsInheritedFrom("EventSetting", "urn:SourceCode/SharePoint"))
                return new AddItemViewEventReceiverSettingNodeRef(typeRef);
            // Unmatched references get a generic node only when their namespace is not a base
            // type; references to base types return null and produce no node.
            if (!UIModelConstants.IsBaseType(typeRef.Namespace))
                return new AddItemViewComplexTypeNodeRef(typeRef);
            return null;
        }

        /// <summary>
        /// Same order of checks as CreateReferenceNode, with an extra association case. That case
        /// is tested before ServiceObject and SmartObject, so an association that also inherits
        /// those still gets an association node.
        /// </summary>
        private static ViewModelNode CreateTypeNode(ComplexType complexType)
        {
            if (complexType.IsInheritedFrom("Category", "urn:SourceCode/Category"))
                return new AddItemViewCategoryNode(complexType);
            if (complexType.IsInheritedFrom("SmartObject Association", "urn:SourceCode/SmartObjects"))
                return new AddItemViewSmoAssNode(complexType);
            if (complexType.IsInheritedFrom("ServiceObject", "urn:SourceCode/SmartObjects"))
                return new AddItemViewServiceObjectNode(complexType);
            if (complexType.IsInheritedFrom("SmartObject", "urn:SourceCode/SmartObjects"))
                return new AddItemViewSmoNode(complexType);
            if (complexType.IsInheritedFrom("SmartObjectData", "urn:SourceCode/SmartObjects"))
                return new AddItemViewSmoDataNode(complexType);
            if (complexType.IsInheritedFrom("Workflow", "urn:SourceCode/Workflow"))
                return new AddItemViewWebWorkflowNode(complexType);
            if (complexType.IsInheritedFrom("Form", "urn:SourceCode/SmartForms") || complexType.IsInheritedFrom("View", "urn:SourceCode/SmartForms"))
                return new AddItemViewSmartFormsNode(complexType);
            if (complexType.IsInheritedFrom("Style Profile", "urn:SourceCode/SmartForms"))
                return new AddItemViewStyleProfileNode(complexType);
            if (complexType.IsInheritedFrom("Image", "urn:SourceCode/SmartForms"))
                return new AddItemViewImageNode(complexType);
            if (complexType.IsInheritedFrom("ValidationPattern", "urn:SourceCode/SmartForms"))
                return new AddItemViewValidationPatternNode(complexType);
            if (complexType.IsInheritedFrom("ListSetting", "urn:SourceCode/SharePoint"))
                return new AddItemViewListSettingNode(complexType);
            if (complexType.IsInheritedFrom("WorkflowSetting", "urn:SourceCode/SharePoint"))
                return new AddItemViewWorkflowSettingNode(complexType);
            if (complexType.IsInheritedFrom("EventReceiver", "urn:SourceCode/SharePoint") || complexType.IsInheritedFrom("EventSetting", "urn:SourceCode/SharePoint"))
                return new AddItemViewEventReceiverSettingNode(complexType);
            // Unlike references, a complex type always gets a node, falling back to the generic
            // one.
            return new AddItemViewComplexTypeNode(complexType);
        }
    }
}
