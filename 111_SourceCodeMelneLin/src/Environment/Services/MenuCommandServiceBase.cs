/*
 * Keeps registered menu commands and designer verbs, and builds context menus from a layout XML
 * while derived classes create the actual menu objects. ShowContextMenu gets a menu object, parses
 * the layout, and walks it recursively from the menu's ID. Each element that names a parent
 * becomes a separator, a sub menu or a command item, and verbs are appended at the end. Command
 * lookups check this service first and then the designer host's own menu command service.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;

namespace SourceCode.MelneLin.Environment.Services
{
    /// <summary>
    /// The studio's menu command service. It keeps the commands and verbs that designers register, and builds a
    /// context menu from the menu layout XML (MenuCommands/Commands/Command with an ID, DisplayText, an optional
    /// ImageResourceName and a Parent ParentID and Priority): the commands under the menu's ID, in priority order,
    /// a command with children of its own as a sub menu. A Separator element under Commands with a Parent puts a
    /// separator in that place. The menu objects themselves are made by the derived service.
    /// </summary>
    public abstract class MenuCommandServiceBase : Component, IMenuCommandService
    {
        /// <summary>
        /// Holds at most one command per CommandID, because AddCommand skips any ID that
        /// FindCommand already resolves.
        /// </summary>
        private readonly List<MenuCommand> _commands = new List<MenuCommand>();
        private readonly DesignerVerbCollection _verbs = new DesignerVerbCollection();

        /// <summary>
        /// Parsed again on every ShowContextMenu, so a changed layout takes effect on the next
        /// menu.
        /// </summary>
        public abstract string MenuCommandsXml { get; }

        public abstract object GetMenuObject(CommandID menuID, int x, int y);

        public abstract void ShowMenu(object menu, int x, int y);

        public abstract void AddSeperator(object parent);

        /// <summary>
        /// The returned object becomes the parent for that sub menu's own children.
        /// </summary>
        public abstract object AddMenuItem(object parent, MenuCommandServiceMenuLayoutMenuItem menuItem);

        public abstract void AddCommandItem(object parent, MenuCommandServiceMenuLayoutCommandItem commandItem);

        public virtual IDesignerHost GetDesignerHost()
        {
            // Returns null while the component is not sited, and FindCommand then searches only
            // local commands.
            return Site == null ? null : Site.GetService(typeof(IDesignerHost)) as IDesignerHost;
        }

        public DesignerVerbCollection Verbs
        {
            get { return _verbs; }
        }

        public void AddCommand(MenuCommand command)
        {
            // FindCommand also searches the host's service, so an ID already known there is not
            // added here either.
            if (FindCommand(command.CommandID) == null) _commands.Add(command);
        }

        public void RemoveCommand(MenuCommand command)
        {
            _commands.Remove(command);
        }

        public void AddVerb(DesignerVerb verb)
        {
            if (!_verbs.Contains(verb)) _verbs.Add(verb);
        }

        public void RemoveVerb(DesignerVerb verb)
        {
            _verbs.Remove(verb);
        }

        public MenuCommand FindCommand(CommandID commandID)
        {
            MenuCommand command = _commands.FirstOrDefault(c => c.CommandID.Equals(commandID));
            if (command == null)
            {
                IDesignerHost host = GetDesignerHost();
                IMenuCommandService hostService = host == null ? null : host.GetService(typeof(IMenuCommandService)) as IMenuCommandService;
                // The reference check skips the host's service when that service is this instance,
                // which would otherwise recurse into the same lookup.
                if (hostService != null && hostService != this) command = hostService.FindCommand(commandID);
            }
            return command;
        }

        public bool GlobalInvoke(CommandID commandID)
        {
            MenuCommand command = FindCommand(commandID);
            if (command == null) return false;
            command.Invoke();
            return true;
        }

        public void ShowContextMenu(CommandID menuID, int x, int y)
        {
            object menu = GetMenuObject(menuID, x, y);
            XElement commands = XDocument.Parse(MenuCommandsXml).Root.Element("Commands");
            // Top-level items are the layout elements whose ParentID equals menuID.ID. The menu's
            // Guid is then used to look up each leaf command.
            AddChildren(menu, menuID.Guid, menuID.ID, commands);
            // Verbs always come after the layout items, in the order they were added.
            foreach (DesignerVerb verb in _verbs)
                AddCommandItem(menu, new MenuCommandServiceMenuLayoutCommandItem { Id = verb.CommandID.ID, Text = verb.Text, Command = verb });
            ShowMenu(menu, x, y);
        }

        private void AddChildren(object parent, Guid group, int parentId, XElement commands)
        {
            // An element is included once for each Parent entry naming this ID, so it can appear
            // under several menus. A missing Priority counts as 0, and the stable OrderBy keeps
            // document order for ties: priorities 2, none, 0 give none, 0, 2.
            var children = commands.Elements()
                .SelectMany(e => e.Elements("Parent").Where(p => ParseId((string)p.Attribute("ParentID")) == parentId)
                    .Select(p => new { Element = e, Priority = (int?)p.Attribute("Priority") ?? 0 }))
                .OrderBy(c => c.Priority);
            foreach (var child in children)
            {
                if (child.Element.Name.LocalName == "Separator")
                {
                    AddSeperator(parent);
                    continue;
                }
                int id = ParseId((string)child.Element.Attribute("ID"));
                string text = (string)child.Element.Attribute("DisplayText");
                string image = (string)child.Element.Attribute("ImageResourceName");
                // Any element that names this ID as parent turns it into a sub menu, including one
                // that has only separators under it.
                bool hasChildren = commands.Elements().Any(e => e.Elements("Parent").Any(p => ParseId((string)p.Attribute("ParentID")) == id));
                if (hasChildren)
                {
                    object item = AddMenuItem(parent, new MenuCommandServiceMenuLayoutMenuItem { Id = id, Text = text, ImageResourceName = image });
                    AddChildren(item, group, id, commands);
                }
                else
                {
                    // Looks first for the exact (menu Guid, id) command and then for any local
                    // command with the same numeric ID under any Guid. The result may be null.
                    AddCommandItem(parent, new MenuCommandServiceMenuLayoutCommandItem { Id = id, Text = text, ImageResourceName = image, Command = FindCommand(new CommandID(group, id)) ?? _commands.FirstOrDefault(c => c.CommandID.ID == id) });
                }
            }
        }

        /// <summary>
        /// "0x1F" gives 31 and "12" gives 12. A missing or empty value gives -1, and other text
        /// makes int.Parse throw a FormatException.
        /// </summary>
        private static int ParseId(string id)
        {
            if (string.IsNullOrEmpty(id)) return -1;
            return id.StartsWith("0x", StringComparison.OrdinalIgnoreCase)
                ? int.Parse(id.Substring(2), NumberStyles.HexNumber, CultureInfo.InvariantCulture)
                : int.Parse(id, CultureInfo.InvariantCulture);
        }
    }
}
