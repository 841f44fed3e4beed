/*
 * Handles two commands on a model tree page. ShowVariables opens the Variables dialog for the
 * tree's model, and AssignVariable turns the selected property into a variable and assigns it
 * back. The query step decides visibility and enablement from the tree's contents or from the
 * single selected property node. The execute step dispatches by command id to the private method
 * for that command. A deployment flag, set only by the second constructor, is passed to each
 * Variables dialog and keeps AssignVariable hidden.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Linq;
using System.Windows.Forms;
using SourceCode.ComponentModel;
using SourceCode.ComponentModel.Services;
using SourceCode.Management.Controls.Framework;

namespace SourceCode.Management.Controls
{
    /// <summary>
    /// Variables Command handler
    /// </summary>
    /// <remarks>
    /// Command Handler for Manage Variables and Assigning Variable
    /// </remarks>
    public class VariablesCommandHandler : CommandHandlerBase
    {
        /// <summary>
        /// False unless the deployment constructor is used. When true, AssignVariable stays hidden
        /// and each Variables dialog is opened with it set.
        /// </summary>
        private bool _isDeployment;
        /// <summary>
        /// Initializes a new instance of the <see cref="VariablesCommandHandler"/> class.
        /// </summary>
        public VariablesCommandHandler()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="VariablesCommandHandler"/> class.
        /// </summary>
        /// <param name="isDeployment">Indicates if this is a Deployment</param>
        public VariablesCommandHandler(bool isDeployment)
             : this()
        {
            _isDeployment = isDeployment;
        }

        /// <summary>
        /// Creates the command ids required by this handler
        /// </summary>
        protected override IEnumerable<DefineCommand> CreateDefinedCommands()
        {
            // Both ids route to this handler, and the query and execute methods tell them apart by
            // CommandID.
            return new DefineCommand[]
            {
                new DefineCommand(StandardCommandId.ShowVariables),
                new DefineCommand(StandardCommandId.AssignVariable)
            };
        }

        /// <summary>
        /// Handles the querying of the command and when complete, sets the MenuCommand.Visible and MenuCommand.Enabled flags
        /// </summary>
        protected override void OnQueryCommand(object sender, CommandEventArgs e)
        {
            IServiceProvider provider = ServiceProvider;
            MenuCommand command = e.MenuCommand;

            // ShowVariables is enabled only when the tree has rows and either no compare context
            // is set or the model already contains a Variable. Visibility follows enablement.
            if (command.CommandID.Equals(UICommands.ShowVariables))
            {
                ModelTreeControl modelControl = provider.GetRequiredService<IDialogHostService>().Page as ModelTreeControl;
                Model model = (Model)((ViewModel)modelControl.TreeView.Model).QueryContext;
                command.Enabled = modelControl.TreeView.RowCount > 0 && (((ViewModel)modelControl.TreeView.Model).CompareContext == null || model.OfType<Variable>().Any());
                command.Visible = command.Enabled;
                e.Handled = true;
                return;
            }
            else if (command.CommandID.Equals(UICommands.AssignVariable))
            {
                IList<ViewModelNode> nodes = provider.GetRequiredService<ISelectionService>().GetSelectedItemsOfType<ViewModelNode>();

                // AssignVariable needs exactly one selected node and is never offered in
                // deployment mode.
                if (nodes.Count == 1 && !_isDeployment)
                {
                    Property prop = nodes[0].UnderlyingItem as Property;
                    // The node must be a property view node but not the name node, and must wrap a
                    // Property. That property must not be read-only, not already hold a
                    // VariableRef, not be unique and not have the Rights data type. If any test
                    // fails, the command is hidden.
                    if (!(nodes[0] is PropertyViewPropertyNameNode) && nodes[0] is PropertyViewNodeBase && prop != null &&
                        prop.ModifierAttributes != AssignableModifiers.Readonly && (prop.Value is VariableRef == false) &&
                        !prop.Unique && prop.ReturnType.DataType != DataType.Rights)
                    {
                        command.Enabled = true;
                        command.Visible = true;
                        e.Handled = true;
                        return;
                    }
                }
                // Both outcomes for AssignVariable mark the query handled. For other command ids,
                // Handled is left as it was.
                command.Enabled = false;
                command.Visible = false;
                e.Handled = true;
            }
        }

        /// <summary>
        /// Handles the execution of the command and when complete sets the CommandEventHandler.Handled property.
        /// Note that CommandEventHandler.Handled will throw when requested to be false.  Ensure the command is only
        /// settable to true to cause the chain of events to cancel
        /// </summary>
        protected override void OnExecuteCommand(object sender, CommandEventArgs e)
        {
            IServiceProvider provider = ServiceProvider;
            MenuCommand command = e.MenuCommand;

            // Ids other than the two defined ones are ignored. Neither branch sets Handled.
            if (command.CommandID != UICommands.ShowVariables &&
                command.CommandID != UICommands.AssignVariable)
                return;

            if (command.CommandID == UICommands.ShowVariables)
            {
                this.ShowVariables(provider);
            }
            else if (command.CommandID == UICommands.AssignVariable)
            {
                this.AssignVariable(provider);
            }
        }

        /// <summary>
        /// Opens the Variables dialog over the tree's model and uses the page's help id when the
        /// form has none. On OK it pushes the tree's current selection back into the selection
        /// service. Whatever the result, it marks the variables as seen. If the form requests a
        /// reload, it refreshes the root node while the spinner is shown.
        /// </summary>
        private void ShowVariables(IServiceProvider provider)
        {
            IDialogHostService host = provider.GetRequiredService<IDialogHostService>();
            ModelTreeControl tree = host.Page as ModelTreeControl;
            IQueryContext context = ((ViewModel)tree.TreeView.Model).QueryContext;
            ISelectionService selectionService = provider.GetRequiredService<ISelectionService>();
            ViewModel model = tree.GetService<ViewModel>();
            using (IDialogHostService dialog = UIManagerService.CreateDialog(provider))
            {
                Variables form = new Variables((Model)context, false, this._isDeployment);
                if (form.HelpID == 0)
                    form.HelpID = host.Page.HelpID;

                dialog.Page = form;
                if (dialog.ShowDialog(tree.FindForm()) == DialogResult.OK)
                {
                    selectionService.SetSelectedComponents(tree.TreeView.SelectedNodes.Select(x => x.Tag).ToArray());
                }
                tree.VariablesSeen = true;

                if (form.ReloadModel)
                {
                    tree.TreeView.SpinnerActive = true;
                    model.RootNode.Refresh();
                    tree.TreeView.SpinnerActive = false;
                }
            }
        }

        /// <summary>
        /// Builds a candidate variable named after the selected item in the ModelVariables
        /// namespace, using the item's return type and a value reference taken from its current
        /// value. The Variables dialog then lets the user confirm it or pick another. On OK,
        /// assigning the selected variable to the container is queued as background work only when
        /// the task manager is available; otherwise nothing is assigned. Focus then returns to the
        /// tree.
        /// </summary>
        private void AssignVariable(IServiceProvider provider)
        {
            IList<ViewModelNode> nodes = provider.GetRequiredService<ISelectionService>().GetSelectedItemsOfType<ViewModelNode>();
            IDialogHostService host = provider.GetRequiredService<IDialogHostService>();
            ModelTreeControl tree = host.Page as ModelTreeControl;
            IQueryContext context = tree.ViewModel.QueryContext;

            if (nodes.Count == 1)
            {
                IValueContainer container = nodes[0].UnderlyingItem as IValueContainer;
                using (IDialogHostService dialog = UIManagerService.CreateDialog(provider))
                {
                    // Only items that are both value containers and typed items get a variable.
                    // For any other item the dialog is created but never shown.
                    if (container is ITypedItem)
                    {
                        Variable newVar = new Variable(((ITypedItem)container).Name, "urn:SourceCode/ModelVariables", container.ReturnType, container.Value.GetValueRefFromReference());

                        Variables variablesForm = new Variables((Model)context, newVar, this._isDeployment);
                        variablesForm.HelpID = host.Page.HelpID;
                        dialog.Page = variablesForm;
                        if (dialog.ShowDialog(tree.FindForm()) == DialogResult.OK)
                        {
                            IAsyncTaskManagerService asyncTaskManager = provider.GetService<IAsyncTaskManagerService>();
                            if (asyncTaskManager != null && asyncTaskManager.IsAvailable)
                            {
                                asyncTaskManager.Enqueue(QueuePriority.Normal, Resources.AssigningVariable, () =>
                                {
                                    // The dialog's selected variable is read when the queued work
                                    // runs, replacing the candidate. It is then converted to a
                                    // VariableRef and stored as the container's value.
                                    newVar = variablesForm.SelectedVariable;
                                    container.Value = (VariableRef)newVar;
                                });
                            }
                        }
                    }
                }
            }

            tree.TreeView.Focus();
        }
    }
}
