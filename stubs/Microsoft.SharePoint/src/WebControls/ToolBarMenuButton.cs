// Stand-in for SharePoint's server object model (no registry serves it; SharePoint is a host
// program these machines lack): only the members the SharePoint parts call.
using System.Web.UI;

namespace Microsoft.SharePoint.WebControls
{
    /// <summary>
    /// A tool bar button that opens a menu: its menu anchor and the template holding its items
    /// are made as its child controls.
    /// </summary>
    public class ToolBarMenuButton : Control
    {
        private MenuTemplate _menuTemplate;

        public Menu MenuControl { get; private set; }

        public MenuTemplate MenuTemplateControl
        {
            get
            {
                EnsureChildControls();
                return _menuTemplate;
            }
        }

        protected override void CreateChildControls()
        {
            _menuTemplate = new MenuTemplate { ID = "MenuTemplate" };
            MenuControl = new Menu { ID = "Menu", TemplateId = _menuTemplate.ID };
            Controls.Add(_menuTemplate);
            Controls.Add(MenuControl);
        }
    }
}
