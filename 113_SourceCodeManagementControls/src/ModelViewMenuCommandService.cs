/*
 * Builds the model tree's context menu from the commands registered here. AddCommand and
 * RemoveCommand keep a local list alongside the base registrations, and ShowContextMenu builds a
 * fresh ContextMenuStrip from it. Visible commands are nested by their ParentCommand property,
 * sorted by group and then priority, with separators between groups. The menu shows only between
 * Activate and Deactivate.
 */
using System;
using System.ComponentModel.Design;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace SourceCode.Management.Controls
{
    /// <summary>
    /// The model tree's menu command service: it keeps the commands that the command handlers
    /// define, and shows the visible ones as the tree's context menu, in the order of their groups.
    /// </summary>
    internal class ModelViewMenuCommandService : MenuCommandService
    {
        private readonly ModelTreeControl _control;
        private ContextMenuStrip _menu;
        private bool _active;
        /// <summary>
        /// Only this list is read when building menus, and it keeps commands in the order they were
        /// added.
        /// </summary>
        private readonly System.Collections.Generic.List<MenuCommand> _commands = new System.Collections.Generic.List<MenuCommand>();

        public ModelViewMenuCommandService(ModelTreeControl control) : base(control)
        {
            _control = control;
        }

        /// <summary>
        /// True while the context menu shows.
        /// </summary>
        public bool Visible
        {
            get { return _menu != null && _menu.Visible; }
        }

        /// <summary>
        /// The screen bounds of the context menu last shown.
        /// </summary>
        public Rectangle Bounds
        {
            // Reports the last menu's bounds even after it closes; it is empty only before any
            // menu has been built.
            get { return _menu == null ? Rectangle.Empty : _menu.Bounds; }
        }

        public void Activate()
        {
            _active = true;
        }

        public void Deactivate()
        {
            // Hides before deactivating, so no menu stays open once showing is disabled.
            Hide();
            _active = false;
        }

        public void Hide()
        {
            if (_menu != null)
                _menu.Close();
        }

        /// <summary>
        /// Shows the visible top-level commands, with their child commands as submenus.
        /// </summary>
        public override void ShowContextMenu(CommandID menuID, int x, int y)
        {
            // While inactive, requests are ignored and any earlier menu is left as it is.
            if (!_active)
                return;
            // The previous strip is disposed before a new one replaces it.
            if (_menu != null)
                _menu.Dispose();
            _menu = new ContextMenuStrip();
            AddItems(_menu.Items, null);
            // A menu with no visible commands is not shown at all.
            if (_menu.Items.Count > 0)
                _menu.Show(_control, _control.PointToClient(new Point(x, y)));
        }

        private void AddItems(ToolStripItemCollection items, CommandID parent)
        {
            int? lastGroup = null;
            // Filters a snapshot to visible commands whose ParentCommand equals the parent, where
            // null selects top-level commands. They are sorted by group, ascending, then by
            // priority, descending.
            foreach (var command in _commands.ToList().Where(c => c.Visible && Equals(c.Properties["ParentCommand"], parent))
                .OrderBy(c => GroupOf(c)).ThenByDescending(c => PriorityOf(c)))
            {
                // A separator goes in wherever the group changes: groups 1, 1, 2 give two items, a
                // separator, then one item.
                if (lastGroup.HasValue && lastGroup != GroupOf(command))
                    items.Add(new ToolStripSeparator());
                lastGroup = GroupOf(command);
                var item = new ToolStripMenuItem((string)command.Properties["Text"], (Image)command.Properties["Image"]);
                item.Enabled = command.Enabled;
                item.Checked = command.Checked;
                item.ToolTipText = (string)command.Properties["ToolTipText"];
                // Each menu item's Click handler invokes its own command.
                var current = command;
                item.Click += (sender, e) => current.Invoke();
                // Recurses with this command's ID as the parent. Where no visible child exists,
                // the item's drop-down stays empty.
                AddItems(item.DropDownItems, command.CommandID);
                items.Add(item);
            }
        }

        public override void AddCommand(MenuCommand command)
        {
            // The base registers first, so if it throws, the local list is left unchanged.
            base.AddCommand(command);
            _commands.Add(command);
        }

        public override void RemoveCommand(MenuCommand command)
        {
            base.RemoveCommand(command);
            _commands.Remove(command);
        }

        private static int GroupOf(MenuCommand command)
        {
            // A command without a DefineCommand in DefinedCommand sorts as group 0, and as
            // priority 0 in PriorityOf.
            var defined = command.Properties["DefinedCommand"] as DefineCommand;
            return defined == null ? 0 : defined.CommandGroup;
        }

        private static int PriorityOf(MenuCommand command)
        {
            var defined = command.Properties["DefinedCommand"] as DefineCommand;
            return defined == null ? 0 : defined.Priority;
        }
    }
}
