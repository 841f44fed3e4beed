/*
 * Answers an AJAX form post whose PageType is "GetClientEvents" by writing an HTML table fragment
 * into the response. GetNotificationEvents builds a three-column DataTable and fills it with
 * placeholder rows. It then wraps the table in a DataSet, binds it to a DataGrid built in code,
 * and renders that grid to a string. During binding, the grid's ItemDataBound handler replaces
 * each data cell's text with a checkbox or a tag that has a numbered id. The ids share the
 * _gridCounter field, which the handler advances once per data row.
 */
using System;
using System.Data;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.IO;

public partial class Profile_PageAjax : System.Web.UI.Page
{
    #region Local Variables

    /// <summary>
    /// Numbers the data rows during binding so each row and its controls get distinct ids; it
    /// starts at 0 for each page instance, so the ids restart on every request.
    /// </summary>
    protected long _gridCounter = 0;

    #endregion

    /// <summary>
    /// Only a posted form whose PageType equals GetClientEvents, compared ignoring case, produces
    /// grid output; a request with no form fields or any other PageType writes nothing from here.
    /// </summary>
    protected void Page_Load(object sender, EventArgs e)
    {
        //Check reuqest.
        if (Request.Form.Count > 0)
        {
            //Which Page Type?
            if (String.Equals(Request.Form["PageType"], "GetClientEvents", StringComparison.InvariantCultureIgnoreCase))
            {
                GetNotificationEvents();
            }
        }
    }

    private void GetNotificationEvents()
    {
        //Fill the Generic DataTable with Generic Columns.
        DataTable dtGeneric = GenNotifyDataTable();

        //Add Notifications to Table.
        AddNotificationsToTable(ref dtGeneric);

        //Gen DataSet and Send back
        String data = GenNotifyDataSet(dtGeneric);
        Response.Write(data);
    }

    private DataTable GenNotifyDataTable()
    {
        DataTable dtNotify = new DataTable();
        // The Boolean column holds the checkbox state; ItemDataBound reads this cell's bound text
        // back with Boolean.Parse, so the value must render as text that parses, such as "False".
        dtNotify.Columns.Add("Notify", Type.GetType("System.Boolean"));
        dtNotify.Columns.Add("Client Event");
        dtNotify.Columns.Add("...");
        return dtNotify;
    }

    private void AddNotificationsToTable(ref DataTable dtNotify)
    {
        // Always adds five rows, unchecked and with empty text, so the ids run from 0 to 4.
        for (int i = 0; i < 5; i++)
        {
            DataRow row = dtNotify.NewRow();
            row[0] = false;
            row[1] = "";
            row[2] = "";
            dtNotify.Rows.Add(row);
        }
    }

    private String GenNotifyDataSet(DataTable dtNotify)
    {
        //Create and fill the DataSet.
        DataSet dsNotify = new DataSet();
        dsNotify.Tables.Add(dtNotify);

        //Set up the DataGrid
        DataGrid dgNotify = new DataGrid();
        // The handler must be attached before DataBind, because it runs for each item while
        // binding happens.
        dgNotify.ItemDataBound += new DataGridItemEventHandler(notifyDataGrid_ItemDataBound);
        dgNotify.AutoGenerateColumns = true;
        dgNotify.ShowFooter = false;
        dgNotify.PagerStyle.Visible = false;
        dgNotify.HeaderStyle.CssClass = "browserBackground tableHeader";
        dgNotify.ItemStyle.CssClass = "normalTableItem";
        dgNotify.AlternatingItemStyle.CssClass = "AlternateRow";
        dgNotify.CellPadding = 5;
        dgNotify.ID = "tbSecurity";
        dgNotify.Width = Unit.Percentage(100);

        //Bind!
        dgNotify.DataSource = dsNotify;
        dgNotify.DataBind();

        //Spit back the result... Cant have Page on stringWriter :(
        StringWriter sw = new StringWriter();
        HtmlTextWriter htmlTW = new HtmlTextWriter(sw);
        // Renders only the grid, so the result is a bare table fragment rather than a whole page.
        dgNotify.RenderControl(htmlTW);
        String result = sw.ToString();

        return result;
    }

    private void notifyDataGrid_ItemDataBound(Object sender, DataGridItemEventArgs e)
    {
        int i = e.Item.Cells.Count;
        DataGridItem item = e.Item;

        if (e.Item.ItemType == ListItemType.Header)
        {
            item.Cells[0].Text = "Notify";
            item.Cells[0].Font.Bold = true;
            item.Cells[0].HorizontalAlign = HorizontalAlign.Center;

            item.Cells[1].Text = "Client Event";
            item.Cells[1].Font.Bold = true;
            item.Cells[1].HorizontalAlign = HorizontalAlign.Center;

            item.Cells[2].Text = "...";
            item.Cells[2].Font.Bold = true;
            item.Cells[2].HorizontalAlign = HorizontalAlign.Center;
        }

        if (e.Item.ItemType == ListItemType.Item ||
            e.Item.ItemType == ListItemType.AlternatingItem ||
            e.Item.ItemType == ListItemType.SelectedItem)
        {
            // The first data row gets the id "row_0", the second "row_1", and so on.
            item.ID = "row_" + _gridCounter;

            HtmlInputCheckBox cb = new HtmlInputCheckBox();
            cb.Attributes.Add("id", "chkNotify_" + _gridCounter);
            item.Cells[0].Controls.Add(cb);
            item.Cells[0].HorizontalAlign = HorizontalAlign.Center;
            item.Cells[0].Width = Unit.Percentage(10.00);
            // The cell still holds its bound text (for example "False"); once a control is added,
            // that control is rendered in place of the text.
            cb.Checked = Boolean.Parse(item.Cells[0].Text);

            HtmlGenericControl txt = new HtmlGenericControl();
            txt.TagName = "div";
            txt.Attributes.Add("id", "clientEvent_" + _gridCounter);
            item.Cells[1].Controls.Add(txt);
            item.Cells[1].HorizontalAlign = HorizontalAlign.Center;
            item.Cells[1].Width = Unit.Percentage(60);
            // The DataGrid renders an empty value as "&nbsp;", so that marker is mapped back to an
            // empty string and the blank rows get empty divs.
            txt.InnerText = item.Cells[1].Text == "&nbsp;" ? String.Empty : item.Cells[1].Text;

            HtmlGenericControl imgX = new HtmlGenericControl();
            imgX.Attributes.Add("id", "x_" + _gridCounter);
            item.Cells[2].Controls.Add(imgX);
            item.Cells[2].HorizontalAlign = HorizontalAlign.Center;
            item.Cells[2].Width = Unit.Percentage(30);
            // No TagName is set on this control, so it keeps the HtmlGenericControl default tag of
            // span.
            imgX.InnerText = item.Cells[2].Text == "&nbsp;" ? String.Empty : item.Cells[2].Text;

            // Advanced only for data items, so the header row does not use up a number.
            _gridCounter++;
        }
    }

    private void SaveNotifySettings()
    {

    }
}
