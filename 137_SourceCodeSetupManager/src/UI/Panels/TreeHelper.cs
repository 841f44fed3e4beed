/*
 * Builds and maintains the component selection tree: each component becomes a node carrying
 * NodeFlags in its Tag, with its child components, unmet dependencies and action targets hung
 * beneath it. The static ComponentTreeNodeLookup maps components to their nodes; it must be
 * created before any node is added, and icon and check logic searches it by node. Checking or
 * unchecking a node pushes the state down to every flagged child and then recomputes the category
 * above it as checked, unchecked, indeterminate or disabled. Icons come from GetCheckedStateIcons,
 * chosen by the node's exact flag combination and the component's installed state.
 */
using SourceCode.Install.Package;
using SourceCode.Install.Package.Actions;
using SourceCode.Install.Package.Actions.IO;
using SourceCode.Install.Package.Components;
using SourceCode.Install.Package.Targets;
using SourceCode.Install.Logging;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using SourceCode.SetupManager.UI.UserControls;

namespace SourceCode.SetupManager.UI.Panels
{
    public class TreeHelper
    {
        /// <summary>
        /// Values are image indexes into the tree's image list, so gaps in the numbering are
        /// deliberate positions, not missing members.
        /// </summary>
        public enum Icons
        {
            Busy = 2,
            Success = 3,
            Error = 4,
            Unchecked = 5,
            Indeterminate = 6,
            Checked = 7,
            Remove = 8,
            Installed = 10,
            Install = 11,
            Required = 12,
            NotInstalled = 13,
            IndeterminateDisabled = 14,
            UncheckedDisabled = 15,
            InstallDisabled = 17,
            CALRELIO = 19,
            NotInstallDisabled = 21,
            CheckedDisabled = 22,
            Pending = 25,
            RemoveDisabled = 26
        }

        /// <summary>
        /// Combined into the Tag of every selectable tree node; the icon lookup matches whole
        /// combinations, not single bits.
        /// </summary>
        [Flags]
        public enum NodeFlags
        {
            None = 0,
            Required = 1,
            Selectable = 2,
            Category = 4,
            Component = 8,
            Execution = 16
        }

        /// <summary>
        /// Shared by every method here; Dictionary.Add throws if the same component is added twice,
        /// so a component can appear in the tree only once until this is reset.
        /// </summary>
        internal static Dictionary<Component, TreeNode> ComponentTreeNodeLookup;

        /// <summary>
        /// Recursively adds a component and its descendants under parentNode, then settles the
        /// check state and icon of the new node and of its parent category.
        /// </summary>
        public static TreeNode AddComponentToTree(Component com, TreeNode parentNode, NodeFlags flags)
        {
            Log.Write($"Component name: {com.Name}");
            TreeNode compNode = new TreeNode(com.DisplayName)
            {
                Name = com.DisplayName,
                Tag = flags | NodeFlags.Component,
                ImageIndex = (int)Icons.InstallDisabled,
                Checked = true,
                NodeFont = new Font(parentNode.NodeFont.FontFamily, parentNode.NodeFont.Size, FontStyle.Regular)
            };

            parentNode.Nodes.Add(compNode);
            // Adding dependencies first makes the dependency header, when present, the first
            // child, ahead of child component nodes.
            AddDependencyInfo(compNode, com);
            // Registration must precede SetNodeCheckedState below, which finds this component by
            // searching the lookup for the node.
            ComponentTreeNodeLookup.Add(com, compNode);

            foreach (Component child in com.ChildComponents)
            {
                // Children inherit the parent's install/remove action before their own subtree is
                // built.
                child.ComponentAction = com.ComponentAction;
                AddComponentToTree(child, compNode, flags);
            }
            compNode.Expand();
            // With unmet dependencies this passes false, so the node ends unchecked; passing true
            // would be refused anyway.
            SetNodeCheckedState(compNode, com.DependenciesMet);
            SetParentNodeCheckState(compNode);
            return compNode;
        }

        /// <summary>
        /// Lists the component's non-file actions under an "Actions" node, one node per target,
        /// with grouped actions expanded recursively.
        /// </summary>
        public static void AddTargetInfo(TreeNode compNode, Component com)
        {
            TreeNode actNode = new TreeNode("Actions")
            {
                ImageIndex = (int)Icons.Success
            };
            compNode.Nodes.Add(actNode);

            foreach (Target t in com.Targets)
            {
                IInstallAction act = t.Action;
                // File and folder copies are left out, so only other kinds of action show.
                if(act is InstallFile || act is InstallFolder) {
                    continue;
                }
               
                TreeNode targetNode = new TreeNode(t.ID)
                {
                    ImageIndex = (int)Icons.Success
                };
                actNode.Nodes.Add(targetNode);

                IInstallActionGroup group = t.Action as IInstallActionGroup;
                if (group != null)
                {
                    AddGroupNode(targetNode, group);
                }
            }
            // Passing false also collapses every child node, so the whole actions subtree starts
            // closed.
            compNode.Collapse(false);
        }

        /// <summary>
        /// Adds a node named by the group's ToString, a leaf for each target of each sub-action,
        /// and nested groups beneath it in the same way.
        /// </summary>
        public static void AddGroupNode(TreeNode parent, IInstallActionGroup group)
        {

            TreeNode groupNode = new TreeNode(group.ToString())
            {
                ImageIndex = (int)Icons.Success
            };
            parent.Nodes.Add(groupNode);

            foreach (IInstallAction act in group.SubActions)
            {
                foreach (Target t in act.Targets)
                {
                    groupNode.Nodes.Add(new TreeNode(t.ID)
                    {
                        ImageIndex = (int)Icons.Success
                    });
                }

                IInstallActionGroup grp = act as IInstallActionGroup;
                if (grp != null)
                {
                    AddGroupNode(groupNode, grp);
                }
            }
        }

        /// <summary>
        /// Lists only unmet dependencies; the header is removed again when none are added, so a
        /// fully satisfied component shows no dependency node.
        /// </summary>
        public static void AddDependencyInfo(TreeNode compNode, Component com)
        {
            TreeNode depNode = new TreeNode("Required Dependencies:")
            {
                ImageIndex = (int)Icons.Success,
                NodeFont = compNode.NodeFont
            };
            compNode.Nodes.Add(depNode);

            foreach (ComponentDependency dep in com.Dependencies)
            {
                if (!dep.Met())
                {
                    PopulateComponentRequirementsNode(dep, depNode);
                }
            }

            depNode.ExpandAll();
            if (!com.DependenciesMet)
            {
                compNode.ExpandAll();
            }

            // A component with unmet dependencies starts unchecked so it cannot be installed as
            // selected.
            compNode.Checked = com.DependenciesMet;

            if (depNode.Nodes.Count == 0)
            {
                compNode.Nodes.Remove(depNode);
            }
        }

        /// <summary>
        /// Adds one dependency and, recursively, only its unmet sub-dependencies, so each branch
        /// ends at requirements still missing.
        /// </summary>
        public static void PopulateComponentRequirementsNode(ComponentDependency dependency, TreeNode parentNode)
        {
            TreeNode depNode = new TreeNode(dependency.FriendlyName)
            {
                Tag = dependency
            };
            parentNode.Nodes.Add(depNode);

            if (!dependency.Met())
            {
                // The parent's icon is overwritten too, so a header takes the state of the last
                // dependency added beneath it.
                depNode.ImageIndex = parentNode.ImageIndex = (int)Icons.Error;
                if (!string.IsNullOrEmpty(dependency.HelpLink) || !string.IsNullOrEmpty(dependency.DownloadLink))
                {
                    // Blue underlined text marks a dependency that has a help or download link;
                    // the font falls back from the parent's font to the tree's, then to the
                    // control default.
                    depNode.NodeFont = new Font((parentNode.NodeFont ?? parentNode.TreeView?.Font ?? Control.DefaultFont).FontFamily, 8, FontStyle.Underline);
                    depNode.ForeColor = Color.Blue;
                }

            }
            else
            {
                depNode.ImageIndex = parentNode.ImageIndex = (int)Icons.Success;
            }

            foreach (ComponentDependency subDependency in dependency.SubDependencies)
            {
                if (!subDependency.Met())
                {
                    PopulateComponentRequirementsNode(subDependency, depNode);
                }
            }
        }

        public static void SetImageIndex(TreeNode node, int index)
        {
            node.ImageIndex = index;
        }

        /// <summary>
        /// Refuses to check a component whose dependencies are unmet, otherwise sets the state and
        /// icon and cascades to children.
        /// </summary>
        public static void SetNodeCheckedState(TreeNode node, bool check)
        {
            Component component = ComponentTreeNodeLookup.FirstOrDefault(kvp => kvp.Value == node).Key;

            if (component != null && !component.DependenciesMet && check)
            {
                return;
            }
            node.Checked = check;

            int checkedStateIcon, uncheckedStateIcon;
            GetCheckedStateIcons(node, out checkedStateIcon, out uncheckedStateIcon);
            SetImageIndex(node, check ? checkedStateIcon : uncheckedStateIcon);

            foreach (TreeNode childNode in node.Nodes)
            {
                // Only nodes with a Tag are visited; the dependency and action header nodes have
                // none, so recursion never reaches their contents.
                if (childNode.Tag != null)
                {
                    SetNodeCheckedState(childNode, check);
                }
            }
            // Only selectable nodes update their category here; AddComponentToTree makes that call
            // itself for the rest.
            if (((NodeFlags)node.Tag).HasFlag(NodeFlags.Selectable))
            {
                SetParentNodeCheckState(node);
            }
        }

        /// <summary>
        /// Despite the local's name, this recomputes the direct parent of node, and only when that
        /// parent is a Category; every sibling must carry NodeFlags in its Tag.
        /// </summary>
        public static void SetParentNodeCheckState(TreeNode node)
        {
            TreeNode grandParentNode = node.Parent;
            if (grandParentNode == null)
            {
                return;
            }
            NodeFlags grandParentFlags = (NodeFlags)grandParentNode.Tag;
            if (!grandParentFlags.HasFlag(NodeFlags.Category))
            {
                return;
            }
            bool checkedFlag = true;
            bool uncheckedFlag = true;
            bool disabledFlag = false;


            // Example: two checked and one unchecked child leave both flags false, giving
            // Indeterminate, or UncheckedDisabled if any child is not selectable. With no children
            // both flags stay true and the parent ends checked.
            foreach (TreeNode childNode in grandParentNode.Nodes)
            {
                if (!((NodeFlags)childNode.Tag).HasFlag(NodeFlags.Selectable))
                {
                    disabledFlag = true;
                }
                checkedFlag &= childNode.Checked;
                uncheckedFlag &= !childNode.Checked;
            }

            grandParentNode.Checked = checkedFlag;

            int checkedIcon, uncheckedIcon;
            GetCheckedStateIcons(grandParentNode, out checkedIcon, out uncheckedIcon);
            if (!checkedFlag && !uncheckedFlag)
            {
                if (disabledFlag)
                {
                    SetImageIndex(grandParentNode, (int)Icons.UncheckedDisabled);
                    grandParentNode.Checked = false;
                    return;
                }
                SetImageIndex(grandParentNode, (int)Icons.Indeterminate);
            }
            else
            {
                SetImageIndex(grandParentNode, grandParentNode.Checked ? checkedIcon : uncheckedIcon);
            }
        }

        /// <summary>
        /// Execution takes precedence and shows Pending for both states; otherwise the switch
        /// matches the exact flag value, so any other combination keeps the two defaults set here.
        /// </summary>
        private static void GetCheckedStateIcons(TreeNode node, out int checkedIcon, out int uncheckedIcon)
        {
            NodeFlags flags = (NodeFlags)node.Tag;

            checkedIcon = (int)Icons.Unchecked;
            uncheckedIcon = (int)Icons.Checked;

            if (flags.HasFlag(NodeFlags.Execution))
            {
                checkedIcon = (int)Icons.Pending;
                uncheckedIcon = (int)Icons.Pending;
                return;
            }
            switch (flags)
            {
                case NodeFlags.Category | NodeFlags.Selectable:
                    checkedIcon = (int)Icons.Checked;
                    uncheckedIcon = (int)Icons.Unchecked;
                    break;
                case NodeFlags.Required | NodeFlags.Category:
                    checkedIcon = (int)Icons.CheckedDisabled;
                    uncheckedIcon = (int)Icons.UncheckedDisabled;
                    break;
                case NodeFlags.Component | NodeFlags.Selectable:
                    // Component cases require the node to be registered in
                    // ComponentTreeNodeLookup; installed components get installed/remove icons,
                    // others install/not-installed ones.
                    Component comp = ComponentTreeNodeLookup.FirstOrDefault(kvp => kvp.Value == node).Key;
                    checkedIcon = comp.Installed ? (int)Icons.Installed : (int)Icons.Install;
                    uncheckedIcon = comp.Installed ? (int)Icons.Remove : (int)Icons.NotInstalled;
                    break;
                // Non-selectable components get the disabled icon set, with or without Required.
                case NodeFlags.Component:
                case NodeFlags.Required | NodeFlags.Component:
                    Component comp2 = ComponentTreeNodeLookup.FirstOrDefault(kvp => kvp.Value == node).Key;
                    checkedIcon = comp2.Installed ? (int)Icons.Required : (int)Icons.InstallDisabled;
                    uncheckedIcon = comp2.Installed ? (int)Icons.RemoveDisabled : (int)Icons.NotInstallDisabled;
                    break;
            }
        }
    }
}
