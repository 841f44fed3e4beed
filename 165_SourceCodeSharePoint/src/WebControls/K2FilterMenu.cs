/*
 * Renders a SharePoint-style drop-down menu trigger: a one-row table whose first cell holds a link
 * and whose second holds a hidden down-arrow image, wired through client-side MMU_ script
 * attributes to a menu element found by the template id. The table and link exist from
 * construction, so property setters write straight onto the link. OnLoad then builds the markup
 * and adds it to the control's children. When bound inside a GridViewRow, OnDataBinding copies row
 * field values into a token attribute on the link and writes the hidden and disabled item lists
 * again.
 */
using System;
using System.Data;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.Security;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.WebPartPages;



namespace SourceCode.SharePoint.WebControls
{
    public class K2FilterMenu : Control
    {
         
        /// <summary>
        /// Created in the constructor and filled with its row and cells in CreatedCustomMenu; its
        /// id and script attributes derive from ClientID.
        /// </summary>
        private System.Web.UI.WebControls.Table table;
        /// <summary>
        /// The menu link, shared by the innerHTML, HiddenMenuItems and DisabledMenuItems setters,
        /// CreatedCustomMenu and AddTokenNames, so every attribute they set lands on this one
        /// rendered element.
        /// </summary>
        private System.Web.UI.HtmlControls.HtmlAnchor a;

        /// <summary>
        /// Comma-separated name=Field pairs read by AddTokenNames, e.g. "ID=ItemId,Title=Name".
        /// </summary>
        private string _tokenNameAndValueFields;
        /// <summary>
        /// Built into the table and link script attributes when CreatedCustomMenu runs in OnLoad,
        /// so it must be set before then; it is empty by default.
        /// </summary>
        private string _templateId = string.Empty;
        private string _hiddenMenuItems = string.Empty;
        private string _disabledMenuItems = string.Empty;

        public K2FilterMenu()
        {

            table = new System.Web.UI.WebControls.Table();
            
            a = new System.Web.UI.HtmlControls.HtmlAnchor();
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // The markup is built here rather than in CreateChildControls, so ClientID and
            // _templateId are read at load time.
            Controls.Add(CreatedCustomMenu());
        }

        protected override void CreateChildControls()
        {
            base.CreateChildControls();
        }

        public string TokenValues
        {
            get { return _tokenNameAndValueFields; }
            set { _tokenNameAndValueFields = value; }
        }

        public string TemplateId
        {
            set { _templateId = value; }
        }

        public string innerHTML
        {
            set { a.InnerHtml = value; }
        }

        public string HiddenMenuItems
        {
            set
            {
                _hiddenMenuItems = value;
                // Writes the list onto the link at once; OnDataBinding writes the stored copy
                // again for rows in a grid.
                if (a.Attributes["menuitemshidden"] == null)
                    a.Attributes.Add("menuitemshidden", value);
                else
                    a.Attributes["menuitemshidden"] = value;


            }
        }

        public string DisabledMenuItems
        {
            set
            {
                _disabledMenuItems = value;
                if (a.Attributes["menuitemsdisabled"] == null)
                    a.Attributes.Add("menuitemsdisabled", value);
                else
                    a.Attributes["menuitemsdisabled"] = value;
            }
        }

        /// <summary>
        /// Creates the Custom Menu control for the SharePoint cell
        /// </summary>
        private HtmlGenericControl CreatedCustomMenu()
        {
            HtmlGenericControl span = new HtmlGenericControl();
            span.TagName = "span";
            span.Attributes.Add("title", "Open Menu");

            table.Height = Unit.Percentage(100);
            table.Width = Unit.Percentage(100);
            table.CellSpacing = 0;
            table.CellSpacing = 0;
            // The table id is ClientID plus _t and the arrow cell id is ClientID plus _ti, while
            // the link takes ClientID itself, which the foa and onclick scripts pass to
            // MMU_GetMenuFromClientId.
            table.Attributes.Add("id", ClientID + "_t");
            table.Attributes.Add("class", "ms-unselectedtitle");
            table.Attributes.Add("foa", "MMU_GetMenuFromClientId('" + ClientID + "')");
            table.Attributes.Add("onmouseover", "MMU_EcbTableMouseOverOut(this, true)");
            table.Attributes.Add("hoveractive", "ms-selectedtitle");
            // Clicking anywhere on the table opens the menu element whose id is _templateId, tied
            // to this control's link.
            table.Attributes.Add("onclick", "MMU_Open(byid('" + _templateId + "'), MMU_GetMenuFromClientId('" + ClientID + "'),event,true, null, 0);");
            // A right-click runs the same click handler and returns false to suppress the
            // browser's context menu.
            table.Attributes.Add("oncontextmenu", "this.click(); return false;");
            table.Attributes.Add("menuformat", "ArrowOnHover");
            table.Attributes.Add("downarrowtitle", "Open Menu");
            
            a.HRef = "#";
            a.Attributes.Add("id", ClientID);
            // Returning false keeps the '#' href from navigating; the table's onclick opens the
            // menu instead.
            a.Attributes.Add("onclick", "javascript:return false;");
            a.Attributes.Add("onfocus", "MMU_EcbLinkOnFocusBlur(byid('" + _templateId + "'),this,true);");
            a.Attributes.Add("onkeydown", "return MMU_HandleArrowOnHoverKeyDown(byid('" + _templateId + "'),this,event);");
            a.Attributes.Add("serverclientid", ClientID);

            table.Rows.Add(new TableRow());
            table.Rows[0].Cells.Add(new TableCell());
            table.Rows[0].Cells[0].Width = Unit.Percentage(100);
            table.Rows[0].Cells[0].Attributes.Add("class", "ms-vb");

            // Cell 0 holds the link at full width; cell 1 is the arrow image cell, styled hidden,
            // matching menuformat ArrowOnHover.
            table.Rows[0].Cells[0].Controls.Add(a);
            table.Rows[0].Cells.Add(new TableCell());
            table.Rows[0].Cells[1].Attributes.Add("class", "ms-menuimagecell");
            table.Rows[0].Cells[1].Style.Add("visibility", "hidden");
            table.Rows[0].Cells[1].Controls.Add(new HtmlImage());
            table.Rows[0].Cells[1].Attributes.Add("id", ClientID + "_ti");
            ((HtmlImage)table.Rows[0].Cells[1].Controls[0]).Src = "/_layouts/images/downarrw.gif";
            ((HtmlImage)table.Rows[0].Cells[1].Controls[0]).Width = 13;

            span.Controls.Add(table);
            

            return span;

        }

        /// <summary>
        /// Builds the menutokenvalues attribute by looking up each named column in the bound row.
        /// Example: spec "ID=ItemId,Title=Name" with ItemId 5 and Name "Doc" yields
        /// "ID=5,Title=Doc". Empty entries from doubled commas are dropped, and a null or empty
        /// spec adds nothing.
        /// </summary>
        private void AddTokenNames(DataRowView DRV)
        {
            if (!string.IsNullOrEmpty(_tokenNameAndValueFields))
            {
                // A spec with neither a comma nor an '=' adds no token attribute.
                if (_tokenNameAndValueFields.Contains(",") || _tokenNameAndValueFields.Contains("="))
                {
                    string[] tokenFields = _tokenNameAndValueFields.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                   
                    
                    string token = string.Empty;
                    // Tracks the first pair so that only later pairs get a leading comma.
                    bool first = true;

                    foreach (string c in tokenFields)
                    {
                        // tokenObject[0] is the token name written out; tokenObject[1] is the
                        // column read from the row.
                        string[] tokenObject = c.Split(new char[] { '=' }, StringSplitOptions.RemoveEmptyEntries);

                        if (first)
                        {
                            token += tokenObject[0] + "=" + DRV[tokenObject[1]].ToString();
                            first = false;
                        }
                        else
                        {
                            token += "," + tokenObject[0] + "=" + DRV[tokenObject[1]].ToString();
                        }
                    }
                    a.Attributes.Add("menutokenvalues", token);
                }
            }
        }

        protected override void OnDataBinding(EventArgs e)
        {
            base.OnDataBinding(e);
            // Outside a GridViewRow no tokens are added, and the item lists stay as the setters
            // left them.
            if (NamingContainer is GridViewRow)
            {
                GridViewRow row = (GridViewRow)NamingContainer;

                // The row's DataItem is cast to DataRowView, so the grid must be bound to a
                // DataTable or DataView source.
                AddTokenNames((DataRowView)row.DataItem);

                a.Attributes.Add("menuitemsdisabled", _disabledMenuItems);
                a.Attributes.Add("menuitemshidden", _hiddenMenuItems);
            }
        }
    }
}
