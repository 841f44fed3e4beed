/*
 * Builds the server-side markup of the navigation control from a NavigationConfiguration. The
 * result is a main menu holding the top bar group, followed by a user section holding the settings
 * groups and the bottom-aligned groups. Groups and items are filled from named templates that the
 * parent Navigation control supplies through GetTemplate and SetToken. The user section is
 * assembled as one HTML string, with child controls rendered to text and stitched in. In design
 * state, groups render as empty divs and sections as null, so only the outer structure appears.
 * The parent's UserMenuEnabled and ShowUserImage settings toggle CSS classes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.Script.Serialization;
using System.IO;
using SourceCode.Forms.Controls.Web.SDK.Attributes;
using System.Linq.Expressions;
using SourceCode.Forms.Controls.Web.ControlPack.Common;
using SourceCode.Forms.Controls.Web.ControlPack.Configuration.Navigation;

namespace SourceCode.Forms.Controls.Web.ControlPack.Rendering.Navigation
{
    public class DefaultNavigationRenderer : INavigationRenderer
    {
        /// <summary>
        /// This is the owning Navigation control, which supplies templates, design state and
        /// user-menu settings. It is set once in the constructor.
        /// </summary>
        private ControlPack.Navigation _parentControl;

        public DefaultNavigationRenderer(ControlPack.Navigation navigationControl)
        {
            _parentControl = navigationControl;
        }

        public Control RenderNavigation(SourceCode.Forms.Controls.Web.ControlPack.Configuration.Navigation.NavigationConfiguration configuration)
        {
            // The main menu is added before the user section, so it comes first in the output.
            HtmlGenericControlInternal mainPanel = new HtmlGenericControlInternal() { TagName = "div" };
            mainPanel.Attributes.Add("class", "navigation-control-container-inner");
            mainPanel.Controls.Add(CreateMainMenu(configuration));
            mainPanel.Controls.Add(CreateUserSection(configuration));
            return mainPanel;
        }

        public Control CreateMainMenu(NavigationConfiguration config)
        {
            PanelInternal mainMenu = new PanelInternal();
            mainMenu.CssClass = "navigation-container main-menu navigation-expand-panel";

            HtmlGenericControlInternal mainMenuScroll = new HtmlGenericControlInternal() { TagName = "div" };
            mainMenuScroll.Attributes.Add("class", "navigation navigation-scrollable");

            // The top bar group is optional. The scrollable div is added in either case, after the
            // top menu, and left empty here.
            if (config.TopBarGroup != null)
            {
                Control topMenu = RenderMenuGroup(config.TopBarGroup);
                mainMenu.Controls.Add(topMenu);
            }

            mainMenu.Controls.Add(mainMenuScroll);

            return mainMenu;
        }
        public Control CreateAppSwitcherLayout()
        {
            PanelInternal appswitcher = new PanelInternal();
            // This builds a hidden app switcher shell: a list container that holds a hidden
            // empty-state div.
            appswitcher.CssClass = "appswitcher-container hidden";

            HtmlGenericControlInternal main = new HtmlGenericControlInternal() { TagName = "div" };
            HtmlGenericControlInternal mainEmpty = new HtmlGenericControlInternal() { TagName = "div" };
            mainEmpty.Attributes.Add("class", "appswitcher-main-empty hidden");
            main.Attributes.Add("class", "appswitcher-main-list");
            main.Controls.Add(mainEmpty);
            appswitcher.Controls.Add(main);
            return appswitcher;
        }

        public Control CreateSettingsMenu(NavigationConfiguration config)
        {
            HtmlGenericControlInternal settingsMenu = new HtmlGenericControlInternal() { TagName = "div" };
            settingsMenu.Attributes.Add("class", "navigation settingsmenu");

            // Groups that are not bottom-aligned go to the settings menu, and bottom-aligned ones
            // go to RenderBottomAlignedSection. Each group therefore lands in exactly one of the
            // two places.
            foreach (var group in config.UserMenuGroups.Where(umg => umg.VerticalAlignment != Controls.Web.ControlPack.Configuration.Navigation.VerticalAlignment.Bottom))
            {
                settingsMenu.Controls.Add(RenderMenuGroup(group));
            }

            return settingsMenu;
        }

        public Control CreateUserSection(NavigationConfiguration config)
        {
            HtmlGenericControlInternal usersection = new HtmlGenericControlInternal() { TagName = "div" };

            string userSectionClass = "navigation-usermenu closed navigation-expand-panel";
            // A disabled user menu is still rendered, with the disabled class added.
            if (!_parentControl.UserMenuEnabled)
            {
                userSectionClass = userSectionClass + " disabled";
            }

            usersection.Attributes.Add("class", userSectionClass);

            Control settingsMenu = CreateSettingsMenu(config);
            // The user section is built as a single InnerHtml string, so the settings menu and the
            // bottom section are rendered to HTML first and inserted as text.
            string settingsMenuRendered = RenderControlToString(settingsMenu);

            Control bottomAlignedMenu = RenderBottomAlignedSection(config.UserMenuGroups.Where(umg => umg.VerticalAlignment == Controls.Web.ControlPack.Configuration.Navigation.VerticalAlignment.Bottom));

            Template replacementsUserMenuHeader = _parentControl.GetTemplate("UserMenuHeader");
            Template replacementsUserMenuFooter = _parentControl.GetTemplate("UserMenuFooter");

            // When ShowUserImage is false, the marker becomes hidden so the header template can
            // hide the picture.
            replacementsUserMenuHeader.SetToken("UserPictureHiddenMarker", !_parentControl.ShowUserImage ? "hidden" : string.Empty);

            replacementsUserMenuFooter.SetToken("UserMenuDisplayBottom", config.UserMenuBottomDisplay);
            // A blank bottom display text adds a class that hides the text part of the footer.
            replacementsUserMenuFooter.SetToken("DisplayTextVisibleMarker", string.IsNullOrWhiteSpace(config.UserMenuBottomDisplay) ? "navigation-usermenu-hide-text" : string.Empty);

            StringBuilder innerHtml = new StringBuilder();
            // The resulting nesting is: the container, the header template, content wrappers
            // around the settings menu, the bottom section, the footer template, and finally the
            // closing div.
            innerHtml.AppendFormat("\t<div class=\"usermenu-container\">");

            innerHtml.Append(replacementsUserMenuHeader.Content);

            innerHtml.AppendFormat("\t\t<div class=\"usermenu-content\">");
            innerHtml.AppendFormat("\t\t\t<div class=\"usermenu-content-container\">");
            innerHtml.AppendFormat("\t\t\t\t<div class=\"usermenu-useroptions-container\">");
            // The rendered menu is passed as a format argument, so any braces in it are not read
            // as format items.
            innerHtml.AppendFormat("\t\t\t\t\t{0}", settingsMenuRendered);
            innerHtml.AppendFormat("\t\t\t\t</div>");
            innerHtml.AppendFormat("\t\t\t</div>");
            innerHtml.AppendFormat("\t\t</div>");

            innerHtml.Append(RenderControlToString(bottomAlignedMenu));

            innerHtml.Append(replacementsUserMenuFooter.Content);

            innerHtml.AppendFormat("\t</div>");

            usersection.InnerHtml = innerHtml.ToString();
            
            return usersection;
        }

        public Control RenderMenuGroup(MenuGroup group)
        {
            HtmlGenericControlInternal groupContainer = new HtmlGenericControlInternal() { TagName = "div" };

            // In design state the group is an empty div with no class or group id.
            if (((SDK.BaseControl)_parentControl).State != Shared.ControlState.Design)
            {
                groupContainer.Attributes.Add("class", "navigation-group");
                groupContainer.Attributes.Add("data-groupid", group.ID);

                StringBuilder innerHtml = new StringBuilder();

                Template replacementsMenuGroupHeader = _parentControl.GetTemplate("MenuGroupHeader");

                replacementsMenuGroupHeader.SetToken("CustomCSSClass", group.CustomCSSClass);
                replacementsMenuGroupHeader.SetToken("DisplayText", group.DisplayText);
                replacementsMenuGroupHeader.SetToken("HiddenClass", group.ShowHeader ? string.Empty : "hidden");

                if (group.ShowHeader)
                {
                    // The header template content is appended as literal text, so braces in it
                    // are kept as they are.
                    innerHtml.Append(replacementsMenuGroupHeader.Content);
                }

                // Item HTML is concatenated in configuration order. Items of other types yield
                // null, which Append adds as nothing.
                foreach (Configuration.Navigation.MenuItem section in group.Items)
                {
                    innerHtml.Append(RenderMenuSection(section));
                }

                groupContainer.InnerHtml = innerHtml.ToString();
            }

            return groupContainer;
        }

        public string RenderMenuSection(Configuration.Navigation.MenuItem section)
        {
            string newHTML = default(string);

            if (((SDK.BaseControl)_parentControl).State != Shared.ControlState.Design)
            {
                // Only TopLink and Clickable items produce markup. Any other type, and design
                // state, return null.
                switch (section.Type)
                {
                    case MenuItemType.TopLink:
                        newHTML = RenderTopLink(section);
                        break;
                    case MenuItemType.Clickable:
                        newHTML = RenderClickableMenuItem(section);
                        break;
                }

            }
            return newHTML;
        }

        public string RenderTopLink(Configuration.Navigation.MenuItem sectionInfo)
        {
            Template replacementsMainHeader = _parentControl.GetTemplate("MainHeader");

            replacementsMainHeader.SetToken("CustomClass", sectionInfo.CustomCSSClass);
            replacementsMainHeader.SetToken("HeaderDisplay", sectionInfo.Display);
            replacementsMainHeader.SetToken("HeaderMenuItemID", sectionInfo.ID);

            // Top links are given an empty navigation URL.
            replacementsMainHeader.SetToken("NavigationUrl", string.Empty);
            replacementsMainHeader.SetToken("ClickMode", sectionInfo.ClickMode.ToString());

            return replacementsMainHeader.Content;
        }

        public string RenderClickableMenuItem(Configuration.Navigation.MenuItem sectionInfo)
        {
            var serializer = new JavaScriptSerializer();

            Template replacementsClickableSection = _parentControl.GetTemplate("ClickableSection");

            replacementsClickableSection.SetToken("MenuItemText", sectionInfo.Display);
            replacementsClickableSection.SetToken("MenuItemTooltip", sectionInfo.Display);
            // Options carries the whole item serialized as JSON.
            replacementsClickableSection.SetToken("Options", serializer.Serialize(sectionInfo));
            replacementsClickableSection.SetToken("DataId", sectionInfo.ID);
            replacementsClickableSection.SetToken("DataEvent", sectionInfo.FireEventNameOnClick);

            // An IsEnabled of null counts as enabled, so only an explicit false adds the disabled
            // marker.
            replacementsClickableSection.SetToken("DisabledMarker", sectionInfo.IsEnabled.GetValueOrDefault(true) ? string.Empty : "disabled");
            replacementsClickableSection.SetToken("HiddenMarker", sectionInfo.Visibility != Visibility.Hide ? string.Empty : "hidden");
            replacementsClickableSection.SetToken("ShowCount", "false");
            replacementsClickableSection.SetToken("TabIndex", "0");

            // NavigateUrl is used only when ControlPackUtil.IsValidWebUrl accepts it; otherwise
            // the URL token is blank.
            var newNavUrl = ControlPackUtil.IsValidWebUrl(sectionInfo.NavigateUrl) ? sectionInfo.NavigateUrl : string.Empty;
            replacementsClickableSection.SetToken("NavigationUrl", newNavUrl);

            replacementsClickableSection.SetToken("ClickMode", sectionInfo.ClickMode.ToString());

            // handle alignment        
            bool isRightAligned = (sectionInfo.IconAlignment == Configuration.Navigation.HorizontalAlignment.Right);
            // The custom class goes to one of two tokens by alignment. A right-aligned icon puts
            // it under CustomCSSClassRightAlign and clears CustomCSSClass, and any other alignment
            // does the reverse.
            replacementsClickableSection.SetToken("AlignmentIndicatorClass", isRightAligned ? "navigation-icon-align-right" : string.Empty);

            replacementsClickableSection.SetToken("CustomCSSClassRightAlign", isRightAligned ? sectionInfo.CustomCSSClass : string.Empty);
            replacementsClickableSection.SetToken("CustomCSSClass", !isRightAligned ? sectionInfo.CustomCSSClass : string.Empty);

            return replacementsClickableSection.Content;
        }

        public Control RenderBottomAlignedSection(IEnumerable<MenuGroup> groups)
        {
            // Bottom groups go into one panel in the order given; an empty sequence leaves the
            // panel empty.
            PanelInternal bottomPanel = new PanelInternal();
            bottomPanel.CssClass = "navigation-bottom-section";

            foreach (var group in groups)
            {
                bottomPanel.Controls.Add(RenderMenuGroup(group));
            }

            return bottomPanel;
        }

        // render a control to string
        private string RenderControlToString(Control control)
        {
            // The writers are disposed before the builder is read, so all rendered output is
            // flushed into it.
            StringBuilder stringBuilder = new StringBuilder();
            using (var sw = new StringWriter(stringBuilder))
            {
                using (var textWriter = new HtmlTextWriter(sw))
                {
                    control.RenderControl(textWriter);
                }
            }
            return stringBuilder.ToString();
        }
    }
}
