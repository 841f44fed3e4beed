/*
 * Toolbar menu button for switching views: items are appended to the inherited menu template as
 * links that replace only the query string. Child-control creation then sets the menu's hover
 * styles and arrow image.
 */
using System.Web;
using System.Web.UI;
using System.Security.Permissions;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.Security;

namespace SourceCode.SharePoint.WebControls
{
    [SharePointPermissionAttribute(SecurityAction.LinkDemand, ObjectModel=true),
    SharePointPermissionAttribute(SecurityAction.InheritanceDemand, ObjectModel=true),
    AspNetHostingPermissionAttribute(SecurityAction.LinkDemand, Level=AspNetHostingPermissionLevel.Minimal), 
    AspNetHostingPermissionAttribute(SecurityAction.InheritanceDemand, Level=AspNetHostingPermissionLevel.Minimal)]
    public class CustomViewSelectorMenu : ToolBarMenuButton
    {
        /// <summary>
        /// All items share group 100, so sequence alone orders them. For example, urlParameters
        /// "View=2" navigates to "?View=2" on the current path.
        /// </summary>
        private void AddViewMenuItem(string text, string urlParameters, int sequence)
        {
            MenuItemTemplate item = new MenuItemTemplate();
            item.MenuGroupId = 100;
            item.Sequence = sequence;
            item.Text = text;
            item.ClientOnClickNavigateUrl = "?" + urlParameters;
            item.UseShortId = true;
            this.MenuTemplateControl.Controls.Add(item);
        }

        [SharePointPermissionAttribute(SecurityAction.Demand, ObjectModel=true)]
        protected override void CreateChildControls()
        {
            // The base builds the menu first, and the lines below then set its CSS classes and
            // show a blank image where the dropdown arrow would be.
            base.CreateChildControls();
            MenuControl.HoverCellActiveCssClass = "ms-viewselectorhover";
            MenuControl.HoverCellInActiveCssClass = "ms-viewselector";
            MenuControl.ArrowImageUrl = "/_layouts/images/blank.gif";
        }         
    }
}
