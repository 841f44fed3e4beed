/*
 * Reads a service instance's name and server details from the query string on the first request,
 * then builds the page header and the top button bar on every request. The base64 Name value and
 * the xdata value feed a ServicesInstanceItem. Its service type GUID, plus the server name, port
 * and broker taken from xdata, are copied into public properties. The viewType parameter picks the
 * header layout, and MakeButtons fills the button bar's parallel lists.
 */
using System;
using System.Collections.Generic;
using System.Web.UI;
using Resources;
using SourceCode.Management.Plugins.SmartObjects.Services;

public partial class Management_Plugins_SmartObjects_Pages_ServiceInstanceList : Page
{
    public string HostServerPort { get; set; }
    public string HostServerName { get; set; }
    public string ServiceTypeGuid { get; set; }
    public string Name { get; set; }
    public string Broker { get; set; }
    public string Xdata { get; set; }

    protected void Page_Load(object sender, EventArgs e)
    {
        // The query string is parsed only on the first request; postbacks skip this block.
        if (!Page.IsPostBack)
        {
            string encodedName = EncodeText.Decode64(Request.QueryString["Name"]);
            string encodedXdata = Request.QueryString["xdata"];

            ServicesInstanceItem serviceObj = null;

            Dictionary<string, string> newData = new Dictionary<string, string>();

            // The keys "broker", "HostServerName" and "HostServerPort" are read through the
            // indexer below, so an xdata value lacking any of them throws KeyNotFoundException.
            newData = Management.DeserializeQueryString(Request.QueryString["xdata"]);
            serviceObj = new ServicesInstanceItem(encodedName, newData);

            ServicesData serverData = new ServicesData(newData["broker"]);

            this.HostServerName = newData["HostServerName"];
            this.HostServerPort = newData["HostServerPort"];
            this.Broker = newData["broker"];
            this.ServiceTypeGuid = serviceObj.ServiceTypeGuid;
            this.Name = encodedName;
            // Xdata keeps the raw query-string value, not the deserialized dictionary.
            this.Xdata = encodedXdata;
        }

        // set the header label
        if (Request.QueryString["viewType"] == "Functional")
        {
            // A Functional view leads with server:port, e.g. "srv:5555 > SmartObjects > Services >
            // Service Instance > X"; each query-string value is HTML-encoded so it renders as
            // text.
            this.lblHeader.Text = Server.HtmlEncode(this.HostServerName) + ":" +
                                  Server.HtmlEncode(this.HostServerPort) +
                                  " > SmartObjects > Services > Service Instance > " + Server.HtmlEncode(this.Name);
        }
        else
        {
            this.lblHeader.Text = "SmartObjects > " +
                                  string.Format("{0}:{1}", Server.HtmlEncode(this.HostServerName), Server.HtmlEncode(this.HostServerPort)) +
                                  " > Services > Service Instance > " + Server.HtmlEncode(this.Name);
        }
        MakeButtons();
    }

    /// <summary>
    /// Each button appends one entry to each of six lists on TopButtonBar1, so entries sharing an
    /// index describe one button, and all six Add calls per button must stay together and in the
    /// same order. Only the first button starts enabled, through its empty Disabled value.
    /// </summary>
    private void MakeButtons()
    {
        this.TopButtonBar1._ID.Add("buttonx");
        this.TopButtonBar1.Disabled.Add("");
        this.TopButtonBar1.OnClick.Add("javascript:showServiceInstancePopup();");
        this.TopButtonBar1.Image.Add("../../../../Images/add.gif");
        this.TopButtonBar1.Label.Add(BrokerManagement.btnNew);
        this.TopButtonBar1.IsSearch.Add(false);

        this.TopButtonBar1._ID.Add("btnUpdate");
        this.TopButtonBar1.Disabled.Add("disabled");
        this.TopButtonBar1.OnClick.Add("javascript:UpdateServiceInstance();");
        this.TopButtonBar1.Image.Add("../../../../Images/edit.gif");
        this.TopButtonBar1.Label.Add(BrokerManagement.btnModify);
        this.TopButtonBar1.IsSearch.Add(false);

        this.TopButtonBar1._ID.Add("btnCache");
        this.TopButtonBar1.Disabled.Add("disabled");
        this.TopButtonBar1.OnClick.Add("javascript:CacheCredentials();");
        this.TopButtonBar1.Image.Add("../../../../Images/credentials.gif");
        this.TopButtonBar1.Label.Add(BrokerManagement.btnCacheCredentials);
        this.TopButtonBar1.IsSearch.Add(false);

        this.TopButtonBar1._ID.Add("btnDelete");
        this.TopButtonBar1.Disabled.Add("disabled");
        this.TopButtonBar1.OnClick.Add("javascript:DeleteServiceInstance();");
        this.TopButtonBar1.Image.Add("../../../../Images/delete.gif");
        this.TopButtonBar1.Label.Add(BrokerManagement.btnDelete);
        this.TopButtonBar1.IsSearch.Add(false);
    }
}
