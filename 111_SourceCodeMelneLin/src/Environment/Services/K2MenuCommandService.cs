/*
 * Builds and shows context menus in three UI toolkits: WPF K2ContextMenu, WinForms
 * ContextMenuStrip and Krypton KryptonContextMenu. GetMenuObject picks the root menu type from the
 * command ID. The Add methods dispatch on the runtime type of the parent they receive and append a
 * separator, a submenu or a command item of that same toolkit. ShowMenu then opens the menu at a
 * point. Command items keep their MenuCommand in Tag, and one click handler per toolkit reads it
 * back and invokes it. GetDesignerHost falls back to the active process item's designer host.
 */
using ComponentFactory.Krypton.Toolkit;
using System;
using System.ComponentModel.Design;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using SourceCode.Framework;
using SourceCode.Framework.Design;
using SourceCode.MelneLin.Environment.Resources;
using SourceCode.MelneLin.Resources;
using SourceCode.Workflow.WizardFramework.Controls;
using System.Windows;
using System.Windows.Controls;
using Image = System.Windows.Controls.Image;

namespace SourceCode.MelneLin.Environment.Services
{
    public class K2MenuCommandService : MenuCommandServiceBase
    {

        #region Constructor

        public K2MenuCommandService()
            : base()
        {

        }

        #endregion

        /// <summary>
        /// The menu layout XML is read from the environment's resource strings.
        /// </summary>
        public override string MenuCommandsXml => Resource.MenuCommandsXml;

        /// <summary>
        /// Only the process designer context menu ID gets a WinForms ContextMenuStrip; every other
        /// ID gets a WPF K2ContextMenu. This method never returns a Krypton menu, and x and y are
        /// ignored here.
        /// </summary>
        public override object GetMenuObject(CommandID menuID, int x, int y)
        {
            if (menuID == StandardCommandIdentifiers.ProcessDesignerCtxMenu)
                return new ContextMenuStrip();

            // The nested initializer sets Source on the menu's existing Resources dictionary
            // instead of assigning a new dictionary, loading it from a relative URI.
            return new K2ContextMenu { Resources = { Source = new System.Uri(Resource2.String_Enviroment_MenuObjUri, UriKind.Relative) } };
        }

        /// <summary>
        /// The three type checks are separate ifs; a menu of none of these types is silently not
        /// shown. Every branch treats x and y as screen coordinates.
        /// </summary>
        public override void ShowMenu(object menu, int x, int y)
        {
            if (menu is K2ContextMenu)
            {
                var contextMenu = (K2ContextMenu)menu;

                // AbsolutePoint places the popup at the offsets measured from the screen's
                // top-left corner rather than relative to a target element; IsOpen is set last so
                // the popup opens at the already-set position.
                contextMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.AbsolutePoint;
                contextMenu.HorizontalOffset = x;
                contextMenu.VerticalOffset = y;
                contextMenu.IsOpen = true;
            }

            if (menu is ContextMenuStrip)
            {
                var cms = menu as ContextMenuStrip;
                cms.Show(x, y);
            }

            if (menu is KryptonContextMenu)
            {
                var kcm = menu as KryptonContextMenu;
                kcm.Show(new System.Drawing.Point(x, y));
            }
        }

        /// <summary>
        /// Appends a separator to parent in parent's own toolkit; a parent of any other type, or
        /// null, is ignored.
        /// </summary>
        public override void AddSeperator(object parent)
        {
            if (parent is K2ContextMenu || parent is K2MenuItem)
            {
                var k2Separator = new K2Separator();

                if (parent is K2ContextMenu)
                    (parent as K2ContextMenu).Items.Add(k2Separator);

                if (parent is K2MenuItem)
                    (parent as K2MenuItem).Items.Add(k2Separator);
            }

            if (parent is ContextMenuStrip || parent is ToolStripMenuItem)
            {
                var separator = new ToolStripSeparator();

                if (parent is ContextMenuStrip)
                    (parent as ContextMenuStrip).Items.Add(separator);

                if (parent is ToolStripMenuItem)
                    (parent as ToolStripMenuItem).DropDown.Items.Add(separator);
            }

            // Krypton parents must hold a KryptonContextMenuItems group at index 0, because
            // children are added into that group. If Items is empty, indexing it throws. If
            // Items[0] is another type, the cast yields null and the Add call throws.
            if (parent is KryptonContextMenu || parent is KryptonContextMenuItem)
            {
                if (parent is KryptonContextMenu)
                    (((parent as KryptonContextMenu).Items[0] as KryptonContextMenuItems).Items as TypedCollection<KryptonContextMenuItemBase>).Add(new KryptonContextMenuSeparator());

                if (parent is KryptonContextMenuItem)
                    (((parent as KryptonContextMenuItem).Items[0] as KryptonContextMenuItems).Items as TypedCollection<KryptonContextMenuItemBase>).Add(new KryptonContextMenuSeparator());
            }
        }

        /// <summary>
        /// Creates a submenu entry with no command and no click handler, and returns it so later
        /// calls can pass it in as a parent. Returns null when parent is none of the handled types,
        /// including null.
        /// </summary>
        public override object AddMenuItem(object parent, MenuCommandServiceMenuLayoutMenuItem menuItem)
        {
            if (parent is K2ContextMenu || parent is K2MenuItem)
            {
                var k2MenuItem = new K2MenuItem();
                k2MenuItem.Header = menuItem.Text;
                // The icon is looked up by resource name. ResourceManager.GetObject gives null for
                // an unknown name, and any exception from the lookup, cast or conversion is
                // swallowed, so the item is still added without an icon.
                if (!string.IsNullOrEmpty(menuItem.ImageResourceName))
                {
                    try
                    {
                        // WPF menu items cannot show a GDI+ bitmap directly, so it goes through
                        // GetImage to become a WPF Image.
                        k2MenuItem.Icon = GetImage((System.Drawing.Bitmap)Resource2.ResourceManager.GetObject(menuItem.ImageResourceName));
                    }
                    catch { }
                }

                if (parent is K2ContextMenu)
                    (parent as K2ContextMenu).Items.Add(k2MenuItem);

                if (parent is K2MenuItem)
                    (parent as K2MenuItem).Items.Add(k2MenuItem);

                return k2MenuItem;
            }

            if (parent is ContextMenuStrip || parent is ToolStripMenuItem)
            {
                var tsmi = new ToolStripMenuItem();
                tsmi.Text = menuItem.Text;
                if (!string.IsNullOrEmpty(menuItem.ImageResourceName))
                {
                    try
                    {
                        tsmi.Image = (System.Drawing.Image)Resource2.ResourceManager.GetObject(menuItem.ImageResourceName);
                    }
                    catch { }
                }

                if (parent is ContextMenuStrip)
                    (parent as ContextMenuStrip).Items.Add(tsmi);

                if (parent is ToolStripMenuItem)
                    (parent as ToolStripMenuItem).DropDown.Items.Add(tsmi); ;

                return tsmi;
            }

            if (parent is KryptonContextMenu || parent is KryptonContextMenuItem)
            {
                var kcmi = new KryptonContextMenuItem();
                // Each Krypton submenu gets its own KryptonContextMenuItems group at index 0,
                // which the Krypton branches read when this item is later a parent.
                kcmi.Items.Add(new KryptonContextMenuItems());
                kcmi.Text = menuItem.Text;
                if (!string.IsNullOrEmpty(menuItem.ImageResourceName))
                {
                    try
                    {
                        kcmi.Image = (System.Drawing.Image)Resource2.ResourceManager.GetObject(menuItem.ImageResourceName);
                    }
                    catch { }
                }

                if (parent is KryptonContextMenu)
                    (((parent as KryptonContextMenu).Items[0] as KryptonContextMenuItems).Items as TypedCollection<KryptonContextMenuItemBase>).Add(kcmi);

                if (parent is KryptonContextMenuItem)
                    (((parent as KryptonContextMenuItem).Items[0] as KryptonContextMenuItems).Items as TypedCollection<KryptonContextMenuItemBase>).Add(kcmi);

                return kcmi;
            }
            return null;
        }

        /// <summary>
        /// Adds a leaf item bound to a MenuCommand and returns nothing. The command goes into Tag,
        /// and its Checked, Enabled and Visible values are copied once here, so later changes on
        /// the command do not update this item. With a null Command the item still gets a click
        /// handler, which then does nothing.
        /// </summary>
        public override void AddCommandItem(object parent, MenuCommandServiceMenuLayoutCommandItem commandItem)
        {
            if (parent is K2ContextMenu || parent is K2MenuItem)
            {
                var k2MenuItem = new K2MenuItem();
                k2MenuItem.Header = commandItem.Text;

                if (commandItem.Command != null)
                {
                    k2MenuItem.Tag = commandItem.Command;
                    k2MenuItem.IsChecked = commandItem.Command.Checked;
                    k2MenuItem.IsEnabled = commandItem.Command.Enabled;

                    // WPF visibility is an enum; a hidden command is Collapsed, so it takes no
                    // space in the menu, rather than Hidden.
                    if (commandItem.Command.Visible)
                        k2MenuItem.Visibility = Visibility.Visible;
                    else
                        k2MenuItem.Visibility = Visibility.Collapsed;
                }

                k2MenuItem.Click += K2MenuItem_Click;

                if (!string.IsNullOrEmpty(commandItem.ImageResourceName))
                {
                    try
                    {
                        k2MenuItem.Icon = GetImage((System.Drawing.Bitmap)Resource2.ResourceManager.GetObject(commandItem.ImageResourceName));
                    }
                    catch { }
                }

                if (parent is K2ContextMenu)
                    (parent as K2ContextMenu).Items.Add(k2MenuItem);

                if (parent is K2MenuItem)
                    (parent as K2MenuItem).Items.Add(k2MenuItem);
            }

            if (parent is ContextMenuStrip || parent is ToolStripMenuItem)
            {
                var tsmi = new ToolStripMenuItem();
                tsmi.Text = commandItem.Text;

                if (commandItem.Command != null)
                {
                    tsmi.Tag = commandItem.Command;
                    tsmi.Checked = commandItem.Command.Checked;
                    tsmi.Enabled = commandItem.Command.Enabled;
                    tsmi.Visible = commandItem.Command.Visible;
                }

                if (!string.IsNullOrEmpty(commandItem.ImageResourceName))
                {
                    try
                    {
                        tsmi.Image = (System.Drawing.Image)Resource2.ResourceManager.GetObject(commandItem.ImageResourceName);
                    }
                    catch { }
                }

                tsmi.Click += ToolStripMenuItem_Click;

                if (parent is ContextMenuStrip)
                    (parent as ContextMenuStrip).Items.Add(tsmi);

                if (parent is ToolStripMenuItem)
                    (parent as ToolStripMenuItem).DropDown.Items.Add(tsmi);
            }

            if (parent is KryptonContextMenu || parent is KryptonContextMenuItem)
            {

                // Unlike AddMenuItem, no KryptonContextMenuItems group is added, so this item
                // cannot later serve as a Krypton parent for the Add methods, which read Items[0].
                var kcmi = new KryptonContextMenuItem();
                kcmi.Text = commandItem.Text;

                if (commandItem.Command != null)
                {
                    kcmi.Tag = commandItem.Command;
                    kcmi.Checked = commandItem.Command.Checked;
                    kcmi.Enabled = commandItem.Command.Enabled;
                    kcmi.Visible = commandItem.Command.Visible;
                }

                if (!string.IsNullOrEmpty(commandItem.ImageResourceName))
                {
                    try
                    {
                        kcmi.Image = (System.Drawing.Image)Resource2.ResourceManager.GetObject(commandItem.ImageResourceName);
                    }
                    catch { }
                }

                kcmi.Click += KryptonContextMenuItem_Click;

                if (parent is KryptonContextMenu)
                    (((parent as KryptonContextMenu).Items[0] as KryptonContextMenuItems).Items as TypedCollection<KryptonContextMenuItemBase>).Add(kcmi);

                if (parent is KryptonContextMenuItem)
                    (((parent as KryptonContextMenuItem).Items[0] as KryptonContextMenuItems).Items as TypedCollection<KryptonContextMenuItemBase>).Add(kcmi);
            }
        }

        /// <summary>
        /// One handler is shared by every K2 command item: sender identifies the clicked item, and
        /// an item whose Tag is not a MenuCommand does nothing.
        /// </summary>
        void K2MenuItem_Click(object sender, RoutedEventArgs e)
        {
            if (sender is K2MenuItem && (sender as K2MenuItem).Tag != null && (sender as K2MenuItem).Tag is MenuCommand)
            {
                var cmd = (sender as K2MenuItem).Tag as MenuCommand;
                cmd.Invoke();
            }
        }

        void ToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (sender is ToolStripMenuItem && (sender as ToolStripMenuItem).Tag != null && (sender as ToolStripMenuItem).Tag is MenuCommand)
            {
                var cmd = (sender as ToolStripMenuItem).Tag as MenuCommand;
                cmd.Invoke();
            }
        }

        void KryptonContextMenuItem_Click(object sender, EventArgs e)
        {
            if (sender is KryptonContextMenuItem && (sender as KryptonContextMenuItem).Tag != null && (sender as KryptonContextMenuItem).Tag is MenuCommand)
            {
                var cmd = (sender as KryptonContextMenuItem).Tag as MenuCommand;
                cmd.Invoke();
            }
        }

        /// <summary>
        /// When the base finds no host and the service is sited, the registered IK2Environment
        /// service must be a K2Environment; any other implementation makes the cast throw
        /// InvalidCastException. A null environment or no active item leaves the result null.
        /// </summary>
        public override IDesignerHost GetDesignerHost()
        {
            var result = base.GetDesignerHost();

            //We need drilldown items that are not part of the main form, such as the Process Visual Designer Scripting tasks.
            if (result == null && Site != null)
            {
                K2Environment environment = (K2Environment)Site.GetService(typeof(IK2Environment));
                // Only a Process root component is asked for a host; any other type is skipped
                // and null is returned.
                if (environment != null && environment.ActiveItem != null && environment.ActiveItem.RootComponent is Workflow.Authoring.Process)
                    result = ((Workflow.Authoring.Process)environment.ActiveItem.RootComponent).GetService(typeof(IDesignerHost)) as IDesignerHost;
            }

            return result;
        }

        /// <summary>
        /// Wraps a GDI+ bitmap in a new WPF Image control for K2MenuItem.Icon, asking CommonMethods
        /// for a PNG-format conversion.
        /// </summary>
        private Image GetImage(System.Drawing.Bitmap image)
        {
            return new Image()
            {
                Source = CommonMethods.CreateBitmapFromSource(image,
                    System.Drawing.Imaging.ImageFormat.Png)
            };
        }
    }
}
