/*
 * Builds a ribbon-style menu by appending items, headings and separators, in call order, to
 * ItemsStack, where each item can start disabled or hidden. A separate container beside the items
 * shows child RibbonMenu instances: ShowSubMenu adds and positions one, and HideSubMenu removes
 * it. HideSubMenus resets every item's highlight, clears the sub-menu container and then passes
 * the call on to a menu registered through LinkToMenu.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace Sourcecode.WebDesigner.Designer.Ribbon
{
    public partial class RibbonMenu : UserControl
    {
        public RibbonMenu()
        {
            InitializeComponent();
        }

        internal RibbonMenuItem AddItem(string heading, string description, UserControl icon, MenuItemState state)
        {
            RibbonMenuItem item = new RibbonMenuItem(this, heading, description, icon);
            this.ItemsStack.Children.Add(item);

            // Disable greys the item out and blocks input, Hidden collapses it so it takes no
            // space, and any other state leaves the item as created.
            switch (state)
            {
                case MenuItemState.Disable:
                    item.IsEnabled = false;
                    item.Opacity = 0.5;
                    break;
                case MenuItemState.Hidden:
                    item.Visibility = System.Windows.Visibility.Collapsed;
                    break;
            }


            return item;
        }

        internal void ShowSubMenu(RibbonMenu subMenu)
        {
            // The Contains check lets a sub-menu be shown again without adding it to the container
            // a second time.
            if (!this.SubMenuContainer.Children.Contains(subMenu))
            {
                this.SubMenuContainer.Children.Add(subMenu);
            }

            this.SubMenuContainer.Visibility = System.Windows.Visibility.Visible;
            
            // Forcing a layout pass first gives subMenu a measured ActualHeight, which is still
            // unset for a newly added or just-made-visible element.
            this.UpdateLayout();
            // The negative bottom margin equal to the sub-menu's height cancels its height, so
            // showing it does not make this menu taller.
            this.SubMenuContainer.Margin = new Thickness(271, 0, -271, -subMenu.ActualHeight);


        }

        internal void HideSubMenu(RibbonMenu subMenu)
        {
            this.SubMenuContainer.Children.Remove(subMenu);
            this.SubMenuContainer.Visibility = System.Windows.Visibility.Collapsed;
        }

        /// <summary>
        /// This flag stops the recursion if linked menus form a cycle, for example A linked to B
        /// and B linked to A.
        /// </summary>
        private bool _isHidingSubmenus = false;
        private RibbonMenu _linkedMenu;

        internal void HideSubMenus()
        {
            if (_isHidingSubmenus) return;
            _isHidingSubmenus = true;

            foreach (object child in ItemsStack.Children)
            {
                if (child is RibbonMenuItem)
                {
                    (child as RibbonMenuItem).Unhighlight();
                }
            }

            this.SubMenuContainer.Children.Clear();
            this.SubMenuContainer.Visibility = System.Windows.Visibility.Collapsed;

            if (_linkedMenu != null)
            {
                _linkedMenu.HideSubMenus();
            }

            _isHidingSubmenus = false;
        }

        internal void AddSeparator()
        {
            RibbonMenuSeparator separator = new RibbonMenuSeparator();
            ItemsStack.Children.Add(separator);
        }

        internal void LinkToMenu(RibbonMenu menu)
        {
            _linkedMenu = menu;
        }

        /// <summary>
        /// Like AddItem, but the item is built from a heading alone and is not returned.
        /// </summary>
        internal void AddHeading(string heading, MenuItemState state)
        {
            RibbonMenuItem item = new RibbonMenuItem(this, heading);
            this.ItemsStack.Children.Add(item);

            switch (state)
            {
                case MenuItemState.Disable:
                    item.IsEnabled = false;
                    item.Opacity = 0.5;
                    break;
                case MenuItemState.Hidden:
                    item.Visibility = System.Windows.Visibility.Collapsed;
                    break;
            }

        }

        /// <summary>
        /// Same state handling as AddItem, using the constructor that takes an item number instead
        /// of a description and icon.
        /// </summary>
        internal RibbonMenuItem AddNoIconItem(int itemNumber, string heading, MenuItemState state)
        {
            RibbonMenuItem item = new RibbonMenuItem(this, itemNumber, heading);
            this.ItemsStack.Children.Add(item);

            switch (state)
            {
                case MenuItemState.Disable:
                    item.IsEnabled = false;
                    item.Opacity = 0.5;
                    break;
                case MenuItemState.Hidden:
                    item.Visibility = System.Windows.Visibility.Collapsed;
                    break;
            }


            return item;
        }
    }
}
