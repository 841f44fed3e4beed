/*
 * Shows and edits the members of one role. Page_Load decodes the server and role from the xdata
 * query value and registers Add, Remove and Save buttons. It then gives FilterCriteriaBar1 the
 * member grid HTML built by AddFirstList. AddFirstList loads the user's saved filters, takes the
 * default filter or a fresh one, settles the sort column, and fetches one page of role members
 * through UserRoleManagement. It renders that page as HTML and also fills the role name,
 * description and dynamic fields. Any failure ends in a redirect to GenericError.aspx with the
 * encoded message.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Web;
using SourceCode.WorkSpace.Web.Filtering;
using SourceCode.WorkSpace.Web.BOL;

public partial class Management_Plugins_HostServer_Pages_Queues : System.Web.UI.Page
{
    private string _hostServerName;
    private string _hostServerPort;
    private string _domain;
    private string _roleName;
    private string _roleDesc;
    private string _roleGuid;

    public string RoleGuid
    {
        get { return _roleGuid; }
        set { _roleGuid = value; }
    }

    public string RoleDesc
    {
        get { return _roleDesc; }
        set { _roleDesc = value; }
    }
    public string RoleName
    {
        get { return _roleName; }
        set { _roleName = value; }
    }
    public string Domain
    {
        get { return _domain; }
        set { _domain = value; }
    }
    public string HostServerPort
    {
        get { return _hostServerPort; }
        set { _hostServerPort = value; }
    }
    public string HostServerName
    {
        get { return _hostServerName; }
        set { _hostServerName = value; }
    }

    protected void Page_Load(object sender, EventArgs e)
    {
        Dictionary<string, string> dict = Management.DeserializeQueryString(Request.QueryString["xdata"]);

        HostServerName = dict["HostServerName"];
        HostServerPort = dict["HostServerPort"];
        // Role details are read only when the dictionary holds more than three entries, and then
        // RoleName, RoleDesc and RoleGuid must all be there. For example, with five entries (host
        // name, port, role name, description, GUID) all three are read. With two or three entries
        // they become empty strings.
        if (dict.Count > 3)
        {
            RoleName = dict["RoleName"];
            RoleDesc = dict["RoleDesc"];
            RoleGuid = dict["RoleGuid"];
        }
        else
        {
            RoleName = "";
            RoleDesc = "";
            RoleGuid = "";
        }

        // The bar takes parallel lists with one entry per button in each list. Remove starts
        // disabled, while Add and Save start enabled.
        TopButtonBar1._ID.Add("btnAdd");
        TopButtonBar1.Image.Add("../../../../Images/add.gif");
        TopButtonBar1.Label.Add(Resources.Management.btnAddRoleItem);
        TopButtonBar1.OnClick.Add("javascript:ShowAddUsers('');");
        TopButtonBar1.Disabled.Add("");
        TopButtonBar1.IsSearch.Add(false);
        TopButtonBar1._ID.Add("btnRemove");
        TopButtonBar1.Image.Add("../../../../Images/delete.gif");
        TopButtonBar1.Label.Add(Resources.Management.btnRemoveRoleItem);
        TopButtonBar1.OnClick.Add("javascript:RemoveRoleUsers();");
        TopButtonBar1.Disabled.Add("disabled");
        TopButtonBar1.IsSearch.Add(false);
        TopButtonBar1._ID.Add("btnSave");
        TopButtonBar1.Image.Add("../../../../Images/save.gif");
        TopButtonBar1.Label.Add(Resources.Management.btnSave);
        TopButtonBar1.OnClick.Add("javascript:CreateDeltaRole();");
        TopButtonBar1.Disabled.Add("");
        TopButtonBar1.IsSearch.Add(false);

        try
        {
            FilterCriteriaBar1.UniquePage = FilterCriteriaBar1.UniqueID;
            hdnUniquePage.Value = FilterCriteriaBar1.UniqueID;

            FilterCriteriaBar1.Table = UserRoleAccess.WorkspaceTable;
            FilterCriteriaBar1.DivHeight = "expression(document.documentElement.clientHeight - 220)";
            FilterCriteriaBar1.HelpID = "35501";
            string strFilterList = AddFirstList();

            if (strFilterList != "")
                FilterCriteriaBar1.FilterHTML = strFilterList;
        }
        catch (Exception ex)
        {
            // The message is encoded with EncodeText.Encode64 before it goes into the ErrorMessage
            // query value. Errors from AddFirstList arrive here already prefixed with "Could not
            // load the grid: ".
            Response.Redirect("~/GenericError.aspx?ErrorMessage=" + EncodeText.Encode64("Error: " + ex.Message));
        }
    }
    /// <summary>
    /// Returns the grid HTML. Along the way it sets the bar's query XML, filter options, page size,
    /// sort column and total pages, and fills the role name, description and dynamic fields.
    /// </summary>
    private string AddFirstList()
    {
        int defaultFilterID = -1;
        string criteriaCollectionXML = UserPreferences.GetUserPreferenceXML(UserRoleAccess.ListName);
        CriteriaCollection queryCriteria = null;
        CriteriaFilter filter = null;

        // An empty preference string gives an empty CriteriaCollection. That collection is
        // serialized back, so the bar always receives query XML.
        if (criteriaCollectionXML != string.Empty)
        {
            queryCriteria = CriteriaCollection.DeserializeQueryCollection(criteriaCollectionXML);
            FilterCriteriaBar1.QueryXML = criteriaCollectionXML;
        }
        else
        {
            //query null, create empty object
            queryCriteria = new CriteriaCollection();
            FilterCriteriaBar1.QueryXML = queryCriteria.SerializeQueryCollection();
        }

        // "(None)" with value -1 is always the first option. Each saved filter follows with its
        // GUID as its value, and a filter marked as default is preselected. If several are marked,
        // the last one's GUID is the one used.
        FilterCriteriaBar1.AddFilterItem(new System.Web.UI.WebControls.ListItem("(None)", "-1"));
        //go through filters, add to select, default if found
        foreach (CriteriaFilter thisFilter in queryCriteria)
        {
            System.Web.UI.WebControls.ListItem listItem = new System.Web.UI.WebControls.ListItem(thisFilter.QueryName, thisFilter.GUID.ToString());
            if (thisFilter.DefaultFilter) { listItem.Selected = true; defaultFilterID = thisFilter.GUID; }
            FilterCriteriaBar1.AddFilterItem(listItem);
        }

        // Only a GUID of 1 or more counts as a default. For example, a saved default with GUID 7
        // is loaded through FindQueryByGuid(7). Without one, a new CriteriaFilter with its lists
        // set up is used.
        if (defaultFilterID >= 1)
            filter = queryCriteria.FindQueryByGuid(defaultFilterID);
        else
        {
            filter = new CriteriaFilter();
            filter.SetLists();
        }

        try
        {
            int totalPages = 0;
            int pageSize = 0;
            pageSize = TopQueryBuilder.GetUserPageSize();
            filter.PageSize = pageSize;
            // The first load always shows page index 0, with the page size taken from the user's
            // settings.
            filter.PageIndex = 0;
            FilterCriteriaBar1.PageSize = pageSize;

            //must assign an ORDER BY for the UI and actual filter object
            string orderBy = string.Empty;
            string sortDir = string.Empty;
            // With several ORDER BY entries, the loop keeps only the last one for the bar, while
            // the filter keeps all of them. Name ASC followed by Type DESC shows Type DESC.
            if (filter.OrderByCollection.Count > 0)
            {
                foreach (OrderBy order in filter.OrderByCollection)
                {
                    orderBy = order.ColumnName;
                    sortDir = order.SortDirection;
                }
            }
            else
            {
                // Without saved ordering, the first column flagged IsDefaultOrder is sorted
                // ascending on both the filter and the bar. If no column is flagged, both sort
                // strings stay empty.
                foreach (CriteriaColumn column in UserRoleAccess.WorkspaceTable.Columns)
                {
                    if (column.IsDefaultOrder)
                    {
                        filter.ORDER_BY(column, "ASC");
                        orderBy = column.Name;
                        sortDir = "ASC";
                        break;
                    }
                }

            }

            FilterCriteriaBar1.OrderBy = orderBy;
            FilterCriteriaBar1.SortDirection = sortDir;
            DataTable dt = null;
            string roleDesc;
            bool isDynamicRole;

            // Besides the table, GetUserRoleDataTable returns the page count, the role description
            // stored on the server and the dynamic flag through out parameters. It is also given
            // the localized user, group, include and exclude labels.
            using (UserRoleManagement db = new UserRoleManagement(HostServerName, HostServerPort))
            {
                string includeType = GetGlobalResourceObject("Management", "ddInclude").ToString();
                string groupsType = GetGlobalResourceObject("Management", "typeGroup").ToString();
                string excludeType = GetGlobalResourceObject("Management", "ddExclude").ToString();
                string usersType = GetGlobalResourceObject("Management", "typeUser").ToString();
                dt = db.GetUserRoleDataTable(RoleName, out totalPages, out roleDesc, out isDynamicRole, db.CreateRoleCriteriaFilter(filter, orderBy, sortDir), usersType, includeType, excludeType, groupsType);
            }

            FilterCriteriaBar1.TotalPages = totalPages;
            string filterData = string.Empty;

            try
            {
                //Build Pretty Filtering HTML
                filterData = FilterToFilterConvertion.BuildDataGrid(dt, UserRoleAccess.WorkspaceTable, "", "", filter, totalPages, "../../../../", FunctionColumn.Check, UserRoleAccess.CheckFunction, true, 0, 0);

                // When no rows are rendered, the message depends on whether regular filter
                // conditions are set: Filter_Empty_Items when they are, Filter_No_Items when they
                // are not.
                if (filterData == "" && filter.RegularFilterCollection.Count > 0)
                    filterData = "<br />&nbsp; " + Resources.Management.Filter_Empty_Items;
                else if (filterData == "")
                    filterData = "<br />&nbsp; " + Resources.Management.Filter_No_Items;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
            //labels
            if (RoleName != "")
                    txtRoleName.Value = RoleName;

            // This block runs even when BuildDataGrid throws. The description field shows the
            // server's description, not the RoleDesc from the query value. An empty name or
            // description leaves its field unchanged.
            if (roleDesc != "")
                    txtRoleDesc.Value = roleDesc;

                chkDynamic.Checked = isDynamicRole;

                // HtmlAttributeEncode escapes quotes and ampersands, so a role name such as a"b
                // cannot close the value attribute early.
                filterData += "<input type=\"hidden\" id=\"roleName\" value=\"" + HttpUtility.HtmlAttributeEncode(RoleName) + "\" />";
                filterData += "<input type=\"hidden\" id=\"roleDesc\" value=\"" + HttpUtility.HtmlAttributeEncode(roleDesc) + "\" />";
                filterData += "<input type=\"hidden\" id=\"isDynamicRole\" value=\"" + isDynamicRole.ToString() + "\" />";
            }

            // The hidden inputs reach the caller only when the grid was built. If BuildDataGrid
            // threw, the exception continues past the finally block.
            return filterData;
        }
        catch (Exception ex)
        {
            // Any failure is thrown again with "Could not load the grid: " in front of its
            // message, and Page_Load turns it into the error redirect.
            throw new Exception("Could not load the grid: " + ex.Message);
        }
    }

    protected override void OnPreInit(EventArgs e)
    {
        Response.CacheControl = "no-cache";
        Response.AddHeader("Pragma", "no-cache");
        Response.Expires = -1;
        Response.Cache.SetNoStore();
        Response.Cache.SetNoServerCaching();
        base.OnPreInit(e);
    }
}
