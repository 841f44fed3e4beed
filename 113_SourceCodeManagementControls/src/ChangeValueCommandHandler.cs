/*
 * Handles a change-value command for a property node shown under a member reference in a model
 * tree. The query handler enables and shows the command based on the single selected property node
 * and the item that the reference links to. The execute handler opens an edit dialog and writes
 * the new value inside a model changeset, then synchronizes the session. It then resets the linked
 * node if a system-name or unique property changed, and re-analyses that node's item. Both
 * handlers read the selection service and the tree's selected nodes, so the service provider must
 * be the tree control.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Linq;
using System.Windows;
using System.Windows.Forms;
using SourceCode.ComponentModel;
using SourceCode.ComponentModel.Design;
using SourceCode.ComponentModel.Localization;
using SourceCode.Deployment.Management;
using SourceCode.Management.Controls.Framework;
using SourceCode.Management.Controls.Tree;
using SourceCode.SmartObjects.Client;
using Element = System.Xml.Linq.XElement;
using Attribute = System.Xml.Linq.XAttribute;
using System.Text.RegularExpressions;

namespace SourceCode.Management.Controls
{
    /// <summary>
    /// Defines one command and answers both its query and its execute events from the current tree
    /// selection.
    /// </summary>
    public class ChangeValueCommandHandler : CommandHandlerBase
    {
        public ChangeValueCommandHandler() { }

        protected override IEnumerable<DefineCommand> CreateDefinedCommands()
        {
            return new[] { new DefineCommand(StandardCommandId.ChangeValue) };
        }

        protected override void OnQueryCommand(object sender, CommandEventArgs e)
        {
            IServiceProvider provider = this.ServiceProvider;
            MenuCommand command = e.MenuCommand;

            // Events for any other command id are left unhandled.
            if (command.CommandID.Equals(UICommands.ChangeValue))
            {
                IList<ViewModelNode> node = provider.GetRequiredService<ISelectionService>().GetSelectedItemsOfType<ViewModelNode>();

                // Exactly one selected view node is required, and it must be a property value
                // node; a multi-selection or any other node type falls through to hiding the
                // command.
                if (node.Count == 1 && node[0] is PropertyViewPropertyNode)
                {
                    // The provider is cast to the tree control to read its own selected nodes,
                    // whose tags are model view nodes; the first of these is treated as the
                    // primary item.
                    var selectedNodes = (provider as ModelTreeControl).TreeView.SelectedNodes.Select(x => x.Tag).Cast<ModelViewNodeBase>();
                    ModelViewNodeBase primaryItemSelected = selectedNodes.FirstOrDefault();

                    if (primaryItemSelected != null && primaryItemSelected is MemberRefNode)
                    {
                        // The permission check runs against the node that the reference points at,
                        // not against the reference itself.
                        primaryItemSelected = ((MemberRefNode)primaryItemSelected).LinkedNode;

                        if (IsChangeValueAllowed(primaryItemSelected, node))
                        {
                            command.Enabled = true;
                            command.Visible = true;
                            e.Handled = true;
                            return;
                        }
                    }
                }

                // Every path that does not return earlier disables and hides the command and still
                // marks the event handled.
                command.Enabled = false;
                command.Visible = false;
                e.Handled = true;

            }
        }

        protected override void OnExecuteCommand(object sender, CommandEventArgs e)
        {
            IServiceProvider provider = ServiceProvider;

            if (e.MenuCommand.CommandID.Equals(UICommands.ChangeValue))
            {
                 IList<ViewModelNode> node = provider.GetRequiredService<ISelectionService>().GetSelectedItemsOfType<ViewModelNode>();
                // This accepts any property view node, which is broader than the query check,
                // while EditValue acts only on property value nodes.
                if (node.Count == 1 && node[0] is PropertyViewNodeBase)
                {
                    var selectedNodes = (provider as ModelTreeControl).TreeView.SelectedNodes.Select(x => x.Tag).Cast<ModelViewNodeBase>();
                    var primaryItemSelected = selectedNodes.FirstOrDefault();

                    // A primary node that is not a reference is used as it is.
                    if (primaryItemSelected != null && primaryItemSelected is MemberRefNode)
                    {
                        primaryItemSelected = ((MemberRefNode)primaryItemSelected).LinkedNode;
                    }

                    PropertyViewNodeBase selected = ((PropertyViewNodeBase)node[0]);

                    // Follow-up work runs only when EditValue reports that a changed value was
                    // committed.
                    if (EditValue(provider, selected))
                    {
                        // Changing the system name or a unique property can alter the item's
                        // identity, so the linked node is reset before analysis.
                        if ((selected is PropertyViewPropertyNameNode && selected.Name.Equals(Resources.SystemName)) || ((Property)selected.UnderlyingItem).Unique)
                        {
                            primaryItemSelected.Reset();
                        }
                        AnalyseCommandHandler.AnalyseItem(primaryItemSelected.Model, (ITypedItem)primaryItemSelected.UnderlyingItem, null);
                    }

                }
            }
        }
        /// <summary>
        /// Returns true only when all of these hold: the item is not missing from the first model,
        /// and the property is not read-only. The item must also not inherit from any of the four
        /// listed base types, and the property must be neither unique nor the system name. For
        /// example, a unique property on an ordinary item yields false.
        /// </summary>
        public bool IsChangeValueAllowed(ModelViewNodeBase primaryItemSelected, IList<ViewModelNode> node)
        {
            bool retVal = false;
            ITypedItem typedItem = (ITypedItem)primaryItemSelected.UnderlyingItem;
            // A null comparison result counts as not missing.
            if (primaryItemSelected == null ||
                primaryItemSelected.ComparisonResult?.Resolution != ConflictResolution.MissingInFirstModel)
            {
                var valueContainer = node[0].UnderlyingItem as IValueContainer;
                // A node whose item is not a value container skips the read-only test.
                if (valueContainer == null || valueContainer.ModifierAttributes != AssignableModifiers.ReadOnly)

                    if (!typedItem.IsInheritedFrom("Category", "urn:SourceCode/Category")
                        && !typedItem.IsInheritedFrom("ServiceObject", "urn:SourceCode/SmartObjects")
                        && !typedItem.IsInheritedFrom("Workflow", "urn:SourceCode/Workflow")
                        && !typedItem.IsInheritedFrom("Process", "urn:SourceCode/Workflow"))
                    {
                        var currentProp = (PropertyViewNodeBase)node[0];
                        if (((Property)currentProp.UnderlyingItem).Unique || currentProp.Name == Resources.SystemName)
                        {
                            retVal = false;
                        }
                        else
                        {
                            retVal = true;
                        }
                    }
            }
            return retVal;
        }

        /// <summary>
        /// Returns true only when the user confirms the dialog with a value that differs from the
        /// current one and a model is found to commit to; cancelling, an unchanged value or no
        /// model all give false.
        /// </summary>
        bool EditValue(IServiceProvider provider, PropertyViewNodeBase node)
        {

            if (node is PropertyViewPropertyNode)
            {
                PropertyViewPropertyNode propertyValue = (PropertyViewPropertyNode)node;
                Property property = (Property)propertyValue.UnderlyingItem;

                using (IDialogHostService host = UIManagerService.CreateDialog(provider))
                {
                    host.CalculateSize = true;
                    host.Page = new DeployEditValue(propertyValue);
                    host.BorderStyle = FormBorderStyle.FixedDialog;
                    if (host.ShowDialog() == DialogResult.OK)
                    {
                        object newPropertyValue = ((DeployEditValue)host.Page).NewValue;

                        property.Value.GetValueRefFromReference();
                        // An equal value leaves nothing to change, so no changeset is opened.
                        if (propertyValue.Value.IsEqual(newPropertyValue))
                            return false;

                        IModel model = ((IModelItem)node.UnderlyingItem).Model;
                        // Falls back to the linked node's model when the property's own item has
                        // none.
                        if (model == null)
                        {
                            model = ((IModelItem)node.LinkedNode.UnderlyingItem).Model;
                        }


                        // For SmartObject items, the system name may contain only ASCII letters,
                        // digits and underscores.
                        if (node.LinkedNode != null && ((TypedItemBase)node.LinkedNode.UnderlyingItem).Namespace.Equals("urn:SourceCode/SmartObjects/SmartObject")
                            && node.Name.Equals(Resources.SystemName, StringComparison.OrdinalIgnoreCase))
                        {
                            // Stripping every allowed character leaves only the offending ones, so
                            // "my-name!" leaves "-!", which is what the exception message reports.
                            string invalidText = Regex.Replace(newPropertyValue.ToString(), "[0-9a-zA-Z_]", "");
                            if (invalidText != "")
                                throw new ArgumentException(string.Format(Resources.ErrorInvalidValue, invalidText.ToString()));
                        }

                        if (model != null)
                        {
                            Session session = provider.GetService<Session>();
                            using (IModelChangeset changeset = model.CreateChangeset(string.Format("Changing Property {0} Value", node.Name)))
                            {
                                // A variable reference is replaced by a plain value carrying the
                                // referenced value's data type instead of being assigned through
                                // the node.
                                if (property.Value is VariableRef)
                                {
                                    DataType valueType = ((VariableRef)property.Value).GetValueRefFromReference().DataType;
                                    property.Value = new ValueRef(valueType, newPropertyValue);
                                }
                                else
                                    propertyValue.Value = newPropertyValue;
                                // The commit runs before the using block disposes the changeset.
                                changeset.Commit();
                            }
                            // The session is synchronized only after the changeset has closed, so
                            // the synchronization follows the committed change.
                            session.Synchronize();
                            return true;
                        }
                    }
                }
            }
            return false;
        }

    }
}
