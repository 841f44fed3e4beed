using System;
using Microsoft.SharePoint.WebControls;

namespace SourceCode.SharePoint.WebControls
{
    public class SPMenus
    {
        /// <summary>
        /// This overload defaults to a text menu that pops up to the right.
        /// </summary>
        public static Menu CreateNewMenu(string id, string text, string accessKey, string menuTemplateId)
        {
            MenuFormat format = MenuFormat.Text;
            MenuAlignment aligment = MenuAlignment.Right;
            return CreateNewMenu(id, text, accessKey, menuTemplateId, format, aligment);
        }
        public static Menu CreateNewMenu(string id, string text, string accessKey, string menuTemplateId, MenuFormat format, MenuAlignment aligment)
        {
            // Hover styling uses the standard SharePoint menu button classes.
            Menu mainMenu = new Menu() // A new Feature Menu
            {
                ID = id,                                // Id of the new Feaure menu
                TemplateId = menuTemplateId,            // Corresponding Menu Template on which - Control would anchor itself. e.g. ContextMenu on the ASPX PAge
                Text = text,                            // Text to diaplyed.
                MenuFormat = format,                    // Link / Graphics / Text
                MenuAlignment = aligment,               // Left/ Right - where the menu would Pop Up on Hovering
                HoverCellActiveCssClass = "ms-menubuttonactivehover",
                HoverCellInActiveCssClass = "ms-menubuttoninactivehover",
                AccessKey = accessKey                   //"K"
            };
            return mainMenu;
        }
        public static FeatureMenuTemplate CreateFeatureMenuTemplate(string id, string groupId, string location)
        {
            // Icons are always shown in large mode.
            FeatureMenuTemplate mainMenuTmp = new FeatureMenuTemplate  // A new Menu Template to be anchored by the new Feaure menu
            {
                ID = id,                        // Id of the new Menu Template e.g. "K2HomePagenewflow"
                LargeIconMode = true,
                GroupId = groupId,              // "k2Home"
                Location = location             // ActionsMenu / ContextMenu
            };
            return mainMenuTmp;
        }
        public static MenuItemTemplate AddMenuItemTemplateNavigateUrl(string menuId, string text, string description, string imageUrl, string clientOnClickNavigateUrl, int menuGroupId, int sequence)
        {
            // Clicking the item navigates to the given URL, or runs it when it is a javascript:
            // URL.
            MenuItemTemplate mainMenuItem = new MenuItemTemplate  // A New Menu Item Template 
            {
                ID = menuId,                                    // Id of the Menu Item e.g. "K2HomePagenewflow1"
                Text = text,                                    // Text e.g. "Create Net New Flow"
                Description = description,                      // Shows the Tooltip for the Template
                ImageUrl = imageUrl,                            // Image details if to be displayed e.g. "/_layouts/images/16x16MyTasksExt1.gif"
                ClientOnClickNavigateUrl = clientOnClickNavigateUrl,    // e.g. "javascript:K2EntryPage()"
                MenuGroupId = menuGroupId,                            // e.g. "100"
                Sequence = sequence                                           // Index of this menuitem in the specified group
            };
            return mainMenuItem;
        }
        /// <summary>
        /// Adds a menu item template script.
        /// </summary>
        /// <param name="menuId">The menu id.</param>
        /// <param name="text">The text.</param>
        /// <param name="description">The description.</param>
        /// <param name="imageUrl">The image URL.</param>
        /// <param name="clientOnClickScript">The client on click script.</param>
        /// <param name="menuGroupId">The menu group id.</param>
        /// <param name="sequence">The sequence.</param>
        /// <returns></returns>
        public static MenuItemTemplate AddMenuItemTemplateScript(string menuId, string text, string description, string imageUrl, string clientOnClickScript, int menuGroupId, int sequence)
        {
            // Clicking the item runs the given client script. No postback is set up here.
            MenuItemTemplate mainMenuItem = new MenuItemTemplate  // A New Menu Item Template 
            {
                ID = menuId,                                    // Id of the Menu Item e.g. "K2HomePagenewflow1"
                Text = text,                                    // Text e.g. "Create Net New Flow"
                Description = description,                      // Shows the Tooltip for the Template
                ImageUrl = imageUrl,                            // Image details if to be displayed e.g. "/_layouts/images/16x16MyTasksExt1.gif"
                ClientOnClickScript = clientOnClickScript,
                MenuGroupId = menuGroupId,                            // e.g. "100"
                Sequence = sequence                                           // Index of this menuitem in the specified group
            };
            return mainMenuItem;
        }

        /// <summary>
        /// Adds a menu item template script.
        /// </summary>
        /// <param name="menuId">The menu id.</param>
        /// <param name="text">The text.</param>
        /// <param name="description">The description.</param>
        /// <param name="imageUrl">The image URL.</param>
        /// <param name="clientOnClickScript">The client on click script.</param>
        /// <returns></returns>
        public static MenuItemTemplate AddMenuItemTemplateScript(string menuId, string text, string description, string imageUrl, string clientOnClickScript)
        {
            // This overload leaves the group and sequence unset, so the template's own defaults
            // apply.
            MenuItemTemplate mainMenuItem = new MenuItemTemplate  // A New Menu Item Template 
            {
                ID = menuId,                                    // Id of the Menu Item e.g. "K2HomePagenewflow1"
                Text = text,                                    // Text e.g. "Create Net New Flow"
                Description = description,                      // Shows the Tooltip for the Template
                ImageUrl = imageUrl,                            // Image details if to be displayed e.g. "/_layouts/images/16x16MyTasksExt1.gif"
                ClientOnClickScript = clientOnClickScript       //e.g. "SaveCurrent();"
            };
            return mainMenuItem;
        }

        public static MenuItemTemplate AddMenuItemTemplatePostBack(string menuId, string text, string description, string imageUrl, string clientOnClickUsingPostBackEvent, int menuGroupId, int sequence)
        {
            // The postback argument is used as given, with no prefix added.
            MenuItemTemplate mainMenuItem = new MenuItemTemplate  // A New Menu Item Template 
            {
                ID = menuId,                                    // Id of the Menu Item e.g. "K2HomePagenewflow1"
                Text = text,                                    // Text e.g. "Create Net New Flow"
                Description = description,                      // Shows the Tooltip for the Template
                ImageUrl = imageUrl,                            // Image details if to be displayed e.g. "/_layouts/images/16x16MyTasksExt1.gif"
                ClientOnClickUsingPostBackEvent = clientOnClickUsingPostBackEvent,
                MenuGroupId = menuGroupId,                            // e.g. "100"
                Sequence = sequence                                           // Index of this menuitem in the specified group
            };
            return mainMenuItem;
        }
        /// <summary>
        /// Adds the menu item template confirmation.
        /// </summary>
        /// <param name="menuId">The menu id.</param>
        /// <param name="text">The text.</param>
        /// <param name="description">The description.</param>
        /// <param name="imageUrl">The image URL.</param>
        /// <param name="clientOnClickUsingPostBackEvent">The client on click using post back event.</param>
        /// <param name="confirmationMessage">The confirmation message.</param>
        /// <param name="menuGroupId">The menu group id.</param>
        /// <param name="sequence">The sequence.</param>
        /// <returns></returns>
        public static MenuItemTemplate AddMenuItemTemplateConfirmation(string menuId, string text, string description, string imageUrl, string clientOnClickUsingPostBackEvent, string confirmationMessage, int menuGroupId, int sequence)
        {
            MenuItemTemplate menuItem = new MenuItemTemplate  // A New Menu Item Template 
            {
                ID = menuId,                                    // Id of the Menu Item e.g. "K2HomePagenewflow1"
                Text = text,                                    // Text e.g. "Create Net New Flow"
                ImageUrl = imageUrl                             // Image details if to be displayed e.g. "/_layouts/images/16x16MyTasksExt1.gif"
            };
            // UniqueID is read before the item is added to any container, so only the item's own
            // ID is prefixed to the postback argument.
            menuItem.ClientOnClickUsingPostBackEvent = menuItem.UniqueID + clientOnClickUsingPostBackEvent;
            // The user must confirm this message before the postback is sent.
            menuItem.ClientOnClickPostBackConfirmation = confirmationMessage;
            menuItem.MenuGroupId = menuGroupId;                 // e.g. "100"
            menuItem.Sequence = sequence;                       // Index of this menuitem in the specified group
            menuItem.Description = description;
            return menuItem;
        }
    }
}
