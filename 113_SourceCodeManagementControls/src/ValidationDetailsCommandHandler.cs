using System.Collections.Generic;
using System.ComponentModel.Design;
using SourceCode.ComponentModel;
using SourceCode.Management.Controls.Framework;

namespace SourceCode.Management.Controls
{
    /// <summary>
    /// ValidationDetails Command handler
    /// </summary>
    public class ValidationDetailsCommandHandler : CommandHandlerBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ValidationDetailsCommandHandler"/> class.
        /// </summary>
        public ValidationDetailsCommandHandler()
        { }

        /// <summary>
        /// Creates the command ids required by this handler
        /// </summary>
        protected override IEnumerable<DefineCommand> CreateDefinedCommands()
        {
            return new DefineCommand[] { new DefineCommand(StandardCommandId.Configure, 0) };
        }

        /// <summary>
        /// Handles the querying of the command and when complete, sets the MenuCommand.Visible and MenuCommand.Enabled flags
        /// </summary>
        protected override void OnQueryCommand(object sender, CommandEventArgs e)
        {
            // Hidden in all cases; the command is reachable only when enabled elsewhere by its id.
            e.MenuCommand.Visible = false;
            e.MenuCommand.Enabled = false;
            IList<ViewModelNode> items = this.ServiceProvider.GetRequiredService<ISelectionService>().GetSelectedItemsOfType<ViewModelNode>();
            if (items.Count == 1)
            {
                ViewModelNode node = (ViewModelNode)items[0];
                // Disabled for nodes showing the conflict-ready image and for nodes with no
                // details text.
                e.MenuCommand.Enabled = (node.StatusImage != UIModelConstants.ConflictReadyImage) && !string.IsNullOrEmpty(node.StatusDetails);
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
            IUIFrameworkService uiService = this.ServiceProvider.GetRequiredService<IUIFrameworkService>();
            IList<ViewModelNode> items = this.ServiceProvider.GetRequiredService<ISelectionService>().GetSelectedItemsOfType<ViewModelNode>();
            if (items.Count == 1)
            {
                ViewModelNode node = (ViewModelNode)items[0];
                // Rechecked here because the selection may differ from when the query ran.
                if (!string.IsNullOrEmpty(node.StatusDetails))
                {
                    uiService.ShowError(Resources.ValidationDetails, node.Status, node.StatusDetails);
                    e.Handled = true;
                }
            }
        }
    }
}
