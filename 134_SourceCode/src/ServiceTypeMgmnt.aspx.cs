/*
 * Loads a service type for the management form and copies its fields into public properties. The
 * item is built from the Data query parameter when present, otherwise from an xdata string parsed
 * into a dictionary. GetServiceTypeData runs before any field is read, and the detail fields are
 * filled only when the item reports an update.
 */
using System;
using System.Collections.Generic;
using SourceCode.Management.Plugins.SmartObjects.Services;

public partial class Management_Plugins_SmartObjects_Pages_ServiceTypeMgmnt : BaseForm
{
    public string HostServerPort { get; set; }
    public string HostServerName { get; set; }
    public string BrokerName { get; set; }
    public string ServiceTypeGuid { get; set; }
    public string SystemName { get; set; }
    public string DisplayName { get; set; }
    public string Description { get; set; }
    public string Path { get; set; }
    public string ClassName { get; set; }
    public bool Update { get; set; }

    #region Page Events
    protected void Page_Load(object sender, EventArgs e)
    {
        TransformResourceToJSVar("Generic");
        ServicesTypesItem serviceObj = null;

        if (!string.IsNullOrEmpty(Request.QueryString["Data"]))
        {
            serviceObj = new ServicesTypesItem(Request.QueryString["Name"], Request.QueryString["Data"]);
        }
        else
        {
            Dictionary<string, string> queryString = new Dictionary<string, string>();
            // Pairs are split on '*' and names from values on '!'; the loop stops before the last
            // piece, so "a!1*b!2*" yields "a!1", "b!2" and a trailing "" and only the first two
            // are added. A repeated name makes Dictionary.Add throw ArgumentException.
            string[] queryData = Request.QueryString["xdata"].Split('*');
            for (int i = 0; i < queryData.Length - 1; i++)
            {
                string[] nValue = queryData[i].Split('!');
                queryString.Add(nValue[0], nValue[1]);
            }
            serviceObj = new ServicesTypesItem(Request.QueryString["Name"], queryString);
        }

        serviceObj.GetServiceTypeData();

        this.HostServerName = serviceObj.ServerName;
        this.HostServerPort = serviceObj.ServerPort;

        // if this is an update we need to have the values from the selected node
        if (serviceObj.Update)
        {
            this.ServiceTypeGuid = serviceObj.ServiceTypeGuid;
            this.SystemName = serviceObj.SystemName;
            this.DisplayName = serviceObj.DisplayName;
            this.Description = serviceObj.Description;
            this.Path = serviceObj.Path;
            this.Update = serviceObj.Update;
        }
        else
        {
            // For a new service type only Update is set; the detail properties stay null.
            this.Update = false;
        }
    }
    #endregion
}
