/*
 * Extension helpers for view-model tree nodes. Two methods pass straight to UIModelConstants, one
 * checks an item's root namespace, and FindParentNode walks up the Parent chain. The three
 * IsInCategory overloads use that walk, each testing only the direct parent against its own tree's
 * category classes.
 */
using System;
using SourceCode.ComponentModel;

namespace SourceCode.Management.Controls {
    public static class ViewModelNodeExtensions {
        /// <summary>
        /// The text of the node's item type, as the Type column shows it.
        /// </summary>
        public static string GetItemType(this ViewModelNode node)
        {
            return UIModelConstants.GetItemType(node);
        }

        /// <summary>
        /// The picture of the item's type.
        /// </summary>
        public static System.Drawing.Image GetImage(this INamedItem item, bool checkAbstract)
        {
            return UIModelConstants.GetImage(item, checkAbstract);
        }

        /// <summary>
        /// True only for a typed item or typed item reference whose parsed root namespace exactly
        /// matches one of nine listed roots; any other item gives false.
        /// </summary>
        public static bool CanBeCategorised(this ViewModelNode node) {
            // This branch returns either way, so the reference check below runs only for items
            // that are not TypedItemBase.
            if (node.UnderlyingItem is TypedItemBase) {
                switch (FormalNamespace.Parse(((TypedItemBase)node.UnderlyingItem).Namespace).RootNamespace) {
                    case "urn:SourceCode/SmartForms/Form":
                    case "urn:SourceCode/SmartForms/View":
                    case "urn:SourceCode/SmartObjects/SmartObject":
                    case "urn:SourceCode/WebWorkflows":
                    case "urn:SourceCode/EventBus/Events":
                    case "urn:SourceCode/EnvironmentSettings/Fields":
                    case "urn:SourceCode/SmartForms/ValidationPattern":
                    case "urn:SourceCode/SmartForms/Image":
                    case "urn:SourceCode/Workflows":
                        return true;
                    default:
                        return false;
                }
            }
            if (node.UnderlyingItem is TypedItemRefBase) {
                switch (FormalNamespace.Parse(((TypedItemRefBase)node.UnderlyingItem).Namespace).RootNamespace) {
                    case "urn:SourceCode/SmartForms/Form":
                    case "urn:SourceCode/SmartForms/View":
                    case "urn:SourceCode/SmartObjects/SmartObject":
                    case "urn:SourceCode/WebWorkflows":
                    case "urn:SourceCode/EventBus/Events":
                    case "urn:SourceCode/EnvironmentSettings/Fields":
                    case "urn:SourceCode/SmartForms/ValidationPattern":
                    case "urn:SourceCode/SmartForms/Image":
                    case "urn:SourceCode/Workflows":
                        return true;
                    default:
                        return false;
                }
            }
            return false;
        }

        /// <summary>
        /// Starts at the node's parent, never the node itself, and returns the first ancestor the
        /// predicate accepts, or null. A null predicate throws even when there is no parent.
        /// </summary>
        public static ViewModelNode FindParentNode(this ViewModelNode node, bool recursive, Predicate<ViewModelNode> predicate) {
            if (predicate == null)
                throw new ArgumentNullException("predicate");
            for (ViewModelNode parent = node.Parent; parent != null; parent = parent.Parent) {
                if (predicate(parent))
                    return parent;
                // With recursive false, only the direct parent is tested: a category grandparent
                // under a non-category parent yields null.
                if (!recursive)
                    break;
            }
            return null;
        }

        public static bool IsInCategory(this AddItemViewNodeBase node) {
            // A node counts as in a category only when its direct parent is a category node or
            // category reference; deeper nesting returns false.
            return node.FindParentNode(false, x =>
                x is AddItemViewCategoryNode
                ||
                x is AddItemViewCategoryNodeRef
            ) != null;
        }

        public static bool IsInCategory(this SelectTargetNodeBase node) {
            // Same direct-parent test, with the select-target category classes.
            return node.FindParentNode(false, x =>
                x is SelectTargetCategoryNode
                ||
                x is SelectTargetCategoryNodeRef
            ) != null;
        }

        public static bool IsInCategory(this ViewModelNode node) {
            return node.FindParentNode(false, x =>
                x is CategoryNode
                ||
                x is CategoryNodeRef
            ) != null;
        }

        /// <summary>
        /// Decides by node class alone, except that complex type nodes also need their underlying
        /// ComplexType to inherit from Event in the EventBus namespace.
        /// </summary>
        public static bool CanBeInCategory(this ModelViewNodeBase node) {
            // The && short-circuit means the ComplexType cast runs only for ComplexTypeNode
            // instances.
            if (node is ViewNode
                ||
                node is FormNode
                ||
                node is SmartObjectNode
                ||
                node is WebProcessNode
                ||
                ((node is ComplexTypeNode) && ((ComplexType)node.UnderlyingItem).IsInheritedFrom("Event", "urn:SourceCode/EventBus"))
                ) {
                    return true;
                }
            return false;
        }
    }
}
