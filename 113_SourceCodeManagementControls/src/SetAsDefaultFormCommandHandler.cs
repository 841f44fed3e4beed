using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Linq;
using SourceCode.ComponentModel;
using SourceCode.Management.Controls.Framework;

namespace SourceCode.Management.Controls
{
    /// <summary>
    /// SetAsDefaultForm Command handler
    /// </summary>
    public class SetAsDefaultFormCommandHandler : CommandHandlerBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SetAsDefaultFormCommandHandler"/> class.
        /// </summary>
        public SetAsDefaultFormCommandHandler()
        { }

        /// <summary>
        /// Creates the command ids required by this handler
        /// </summary>
        protected override IEnumerable<DefineCommand> CreateDefinedCommands()
        {
            return new DefineCommand[] { new DefineCommand(StandardCommandId.SetAsDefault) };
        }

        /// <summary>
        /// Handles the querying of the command and when complete, sets the MenuCommand.Visible and MenuCommand.Enabled flags
        /// </summary>
        protected override void OnQueryCommand(object sender, CommandEventArgs e)
        {
            IServiceProvider sp = ServiceProvider;
            MenuCommand command = e.MenuCommand;

            List<ViewModelNode> selectedNodes = sp.GetRequiredService<ISelectionService>().GetSelectedComponents().Cast<ViewModelNode>().ToList();

            // Enabled only for a single selection that is a form or a reference linked to a form.
            if (selectedNodes.Count == 1)
            {
                ViewModelNode node = selectedNodes.First();
                if (node is FormNode)
                {
                    command.Enabled = true;
                    e.Handled = true;
                    return;
                }
                else if (node is MemberRefNode && ((MemberRefNode)node).LinkedNode != null && ((MemberRefNode)node).LinkedNode is FormNode)
                {
                    command.Enabled = true;
                    e.Handled = true;
                    return;
                }
            }

            // Handled stays false so other handlers in the chain may still claim the command.
            command.Enabled = false;
            e.Handled = false;
        }

        /// <summary>
        /// Handles the execution of the command and when complete sets the CommandEventHandler.Handled property.
        /// Note that CommandEventHandler.Handled will throw when requested to be false.  Ensure the command is only
        /// settable to true to cause the chain of events to cancel
        /// </summary>
        protected override void OnExecuteCommand(object sender, CommandEventArgs e)
        {
            IServiceProvider sp = ServiceProvider;
            List<ViewModelNode> selectedNodes = sp.GetRequiredService<ISelectionService>().GetSelectedComponents().Cast<ViewModelNode>().ToList();

            if (selectedNodes.Count == 1)
            {
                ViewModelNode node = selectedNodes.First();
                // Cast throws if the node's model is not a ModelView.
                ModelView view = (ModelView)node.Model;
                if (node is FormNode || node is ViewNode)
                {
                    // Acts as a toggle: choosing the current default clears it, and a node whose
                    // item is not a ComplexType also clears the default.
                    if (view.DefaultNode != node && node.UnderlyingItem is ComplexType)
                        view.DefaultNode = node;
                    else
                        view.DefaultNode = null;

                    e.Handled = true;
                }
                else if ((node is MemberRefNode && ((MemberRefNode)node).LinkedNode != null && ((MemberRefNode)node).LinkedNode is FormNode) ||
                         (node is MemberRefNode && ((MemberRefNode)node).LinkedNode != null && ((MemberRefNode)node).LinkedNode is ViewNode))
                {
                    ModelViewNodeBase linkedNode = ((MemberRefNode)node).LinkedNode;
                    if (view.DefaultNode != linkedNode && linkedNode.UnderlyingItem is ComplexType)
                        view.DefaultNode = linkedNode;
                    else
                        view.DefaultNode = null;

                    e.Handled = true;
                }

                // Refreshes even when neither branch applied, so the node always redraws after
                // execution.
                node.Refresh();
            }
        }
    }
}
