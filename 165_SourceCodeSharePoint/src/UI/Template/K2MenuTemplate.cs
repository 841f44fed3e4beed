using System;
using System.Web;
using System.Web.UI;
using Microsoft.SharePoint.WebControls;
using SourceCode.SharePoint.WebControls;

namespace SourceCode.SharePoint.UI.Template
{
    /// <summary>
    /// Cell of a menu column: a K2FilterMenu that shows the row's field, with the quick search text
    /// highlighted, and opens the item menu the template id names with the row's tokens.
    /// </summary>
    class K2MenuTemplate : ITemplate
    {
        private string _searchText = string.Empty;

        public string MenuTemplateId { get; set; }

        public MenuTemplate MenuTemplate { get; set; }

        public string DataField { get; set; }

        public string TokenNameAndValueFields { get; set; }

        public string SearchText
        {
            set { _searchText = value ?? string.Empty; }
        }

        void ITemplate.InstantiateIn(Control container)
        {
            K2FilterMenu menu = new K2FilterMenu();
            menu.TokenValues = TokenNameAndValueFields;
            menu.TemplateId = MenuTemplateId;
            menu.DataBinding += new EventHandler(menu_DataBinding);
            container.Controls.Add(menu);
        }

        private void menu_DataBinding(object sender, EventArgs e)
        {
            K2FilterMenu menu = (K2FilterMenu)sender;
            string value = Convert.ToString(K2TemplateValue.Of(menu, DataField));
            if (value.Length > 0)
            {
                menu.innerHTML = Utilities.Utility.Highlight("", HttpUtility.HtmlEncode(_searchText), HttpUtility.HtmlEncode(value))
                    + "<img src=\"/_layouts/images/blank.gif\" border=\"0\" alt=\"Use SHIFT+ENTER to open the menu (new window).\" />";
            }
        }
    }
}
