/*
 * Builds the task list page for the current user. It loads the user's stored task list
 * configuration, or builds a default one, and overwrites its server, paging, refresh and label
 * values with the application settings. It saves the configuration back whenever one of those
 * checks changed it. It then loads the user's stored filter XML, falling back to a default
 * status-and-owner filter, and passes both to a TaskListControlPage. That control goes into the
 * placeholder together with a hidden textbox holding the filter XML. The control's SaveSettings
 * and SaveLayout events write changes back to the same "CriteriaXML" and "TaskList" preferences
 * that the next Page_Load reads.
 */
using System;
using System.Configuration;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using SourceCode.WorkSpace.Web;
using SourceCode.WorkSpace.Web.PageFramework;
using SourceCode.Workflow.Client;
using SourceCode.Workflow.Management;
using SourceCode.Workflow.TaskList;
using SourceCode.Workflow.TaskList.Filter;
using SourceCode.Workflow.TaskList.Configuration;
using SourceCode.Workflow.TaskList.Layout;
using SourceCode.Workflow.TaskList.K2Factory;
using SourceCode.Workflow.TaskList.K2Factory.Serializable;
using SourceCode.Workflow.TaskList.Configuration.Styles;
using SourceCode.Workflow.TaskList.Controls;
using SourceCode.Workflow.TaskList.PageCodeBehind;
using SourceCode.Workflow.TaskList.Tables;
using SourceCode.Workflow.TaskList.Tables.Columns;
using SourceCode.WorkSpace.Web.Resources;
using System.Xml;
using NSM = SourceCode.SecurityManagementAPI;
using System.Collections.Generic;
using SourceCode.WorkSpace.Web.HelperClasses;

public partial class Worklist : BaseForm
{  
    /// <summary>
    /// Hidden textbox created once per page instance; Page_Load gives it the ID "FilterTextbox",
    /// fills it with the current filter XML and adds it after the task list control.
    /// </summary>
    private TextBox oTextbox = new TextBox();

    #region Page Events
    protected void Page_Load(object sender, EventArgs e)
    {
        // Qualify IE Browser Version
        HttpBrowserCapabilities browser = Request.Browser;
        string type = String.Empty;
        float version = 0;

        // Determine browser and type
        if (browser.Browser == "IE")
        {
            type = "IE";
            // MinorVersion is the fractional part of the browser version, so an IE 10.0 request
            // yields 10 + 0 = 10 and enters the branch below, while 9.0 yields 9 and does not.
            version = (float)(browser.MajorVersion + browser.MinorVersion);

            if (version == 10) // Override to for compatibility mode to differentiate v10.0 and v10.0 compatibility mode
            {
                // Any X-UA-Compatible header already on the response is removed first, so only the
                // IE=5 value appended next is sent for version 10 requests.
                Response.Headers.Remove("X-UA-Compatible");
                Response.AppendHeader("X-UA-Compatible", "IE=5");
            }
        }

        ClientScriptManager cs = this.Page.ClientScript;
        // Appending Common.FileVersion to each script URL changes that URL whenever the value
        // changes, so browsers fetch the new script instead of reusing a cached copy.
        cs.RegisterClientScriptInclude("PageAjax", "../Script/PageAjax.js?=" + Common.FileVersion);
        cs.RegisterClientScriptInclude("OOBReports", "../OOBReports/Script/OOBReports.js?=" + Common.FileVersion);
		cs.RegisterClientScriptInclude("TaskListUserList", "Script/TaskListUserList.js?=" + Common.FileVersion);
        
        TaskListControlPage tlControl = new TaskListControlPage();
        PageFramework pFramework = new PageFramework();
        SerializableFilter sFilter = new SerializableFilter();
        // SXML first carries the serialized task list configuration and is later overwritten with
        // the filter XML that ends up in the hidden textbox.
        string SXML = "";
        // This ID is given both to the control's StateObjectID and to the hidden textbox, so the
        // two must stay equal.
        string StateObjectID = "FilterTextbox";
        // Set whenever the configuration differs from what is stored; when true, the configuration
        // is serialized back into the "TaskList" preference before the query string is applied.
        bool bUpdateWorklist = false;
        XmlDocument oXmlDoc = new XmlDocument();

        // An empty string means the user has no stored task list preference, which selects the
        // default-configuration branch below.
        string custom_settings = pFramework.UserPreferenceSelectSpecific("TaskList");

        if (custom_settings.Length > 0)
        {
            oXmlDoc.LoadXml(custom_settings);
            // The stored preference is an XML element whose value attribute holds the serialized
            // configuration; a missing child node or attribute here throws.
            SXML = oXmlDoc.ChildNodes[0].Attributes["value"].Value;
        }

        TaskListConfigurationProperties CurrentConfiguration = new TaskListConfigurationProperties();

        if (SXML != "")
        {
            // Each block below replaces a stored value with the matching application setting when
            // they differ, so the settings take precedence over the saved preference, and most of
            // them set bUpdateWorklist so the corrected configuration is written back.
            CurrentConfiguration = TaskListConfigurationProperties.Deserialize(SXML);

            // K2WorklistServer and HostingService are read without a null check, so both must
            // exist in the application settings; the optional keys are guarded by the (object)
            // null tests.
            if (CurrentConfiguration.K2Server != System.Configuration.ConfigurationManager.AppSettings["K2WorklistServer"].ToString())
            {
                bUpdateWorklist = true;
                CurrentConfiguration.K2Server = System.Configuration.ConfigurationManager.AppSettings["K2WorklistServer"].ToString();
            }

            if ((object)System.Configuration.ConfigurationManager.AppSettings["WebServiceServerURL"] != null)
            {
                if (CurrentConfiguration.WebServiceServerURL != System.Configuration.ConfigurationManager.AppSettings["WebServiceServerURL"].ToString())
                {
                    bUpdateWorklist = true;
                    CurrentConfiguration.WebServiceServerURL = System.Configuration.ConfigurationManager.AppSettings["WebServiceServerURL"].ToString();
                }
            }

            if ((object)System.Configuration.ConfigurationManager.AppSettings["K2WorklistRefreshInterval"] != null)
            {
                if (CurrentConfiguration.RefreshInterval != System.Configuration.ConfigurationManager.AppSettings["K2WorklistRefreshInterval"].ToString())
                {
                    bUpdateWorklist = true;
                    CurrentConfiguration.RefreshInterval = System.Configuration.ConfigurationManager.AppSettings["K2WorklistRefreshInterval"].ToString();
                }
            }

            if (CurrentConfiguration.K2HostServerName != System.Configuration.ConfigurationManager.AppSettings["HostingService"].ToString())
            {
                bUpdateWorklist = true;
                CurrentConfiguration.K2HostServerName = System.Configuration.ConfigurationManager.AppSettings["HostingService"].ToString();
            }

            // Convert.ToInt32 on a missing setting returns 0 rather than throwing, so an absent
            // HostingServicePort gives a port of 0.
            if (CurrentConfiguration.K2HostServerPort != System.Convert.ToInt32(System.Configuration.ConfigurationManager.AppSettings["HostingServicePort"]))
            {
                bUpdateWorklist = true;
                CurrentConfiguration.K2HostServerPort = System.Convert.ToInt32(System.Configuration.ConfigurationManager.AppSettings["HostingServicePort"]);
            }

            if ((object)System.Configuration.ConfigurationManager.AppSettings["K2WorklistItemCount"] != null)
            {
                if (CurrentConfiguration.MaximumItems != System.Convert.ToInt32(System.Configuration.ConfigurationManager.AppSettings["K2WorklistItemCount"]))
                {
                    CurrentConfiguration.MaximumItems = System.Convert.ToInt32(System.Configuration.ConfigurationManager.AppSettings["K2WorklistItemCount"]);
                }
            }

            if ((object)System.Configuration.ConfigurationManager.AppSettings["DefaultSecurityLabel"] != null)
            {
                if (CurrentConfiguration.SecurityLabel != System.Configuration.ConfigurationManager.AppSettings["DefaultSecurityLabel"].ToString())
                {
                    bUpdateWorklist = true;
                    CurrentConfiguration.SecurityLabel = System.Configuration.ConfigurationManager.AppSettings["DefaultSecurityLabel"].ToString();
                }
            }

            if ((object)System.Configuration.ConfigurationManager.AppSettings["K2WorklistEnablePaging"] != null)
            {
                // bool.Parse accepts only true or false, ignoring case; any other text throws
                // FormatException.
                if (CurrentConfiguration.EnablePaging != bool.Parse(System.Configuration.ConfigurationManager.AppSettings["K2WorklistEnablePaging"].ToString()))
                {
                    bUpdateWorklist = true;
                    CurrentConfiguration.EnablePaging = bool.Parse(System.Configuration.ConfigurationManager.AppSettings["K2WorklistEnablePaging"].ToString());
                }
                // K2WorklistItemsPerPage is read only when K2WorklistEnablePaging exists and has
                // no check of its own, so the two settings must be present together or ToString on
                // the missing value throws.
                if (CurrentConfiguration.ItemsPerPage != System.Convert.ToInt32(System.Configuration.ConfigurationManager.AppSettings["K2WorklistItemsPerPage"].ToString()))
                {
                    CurrentConfiguration.ItemsPerPage = System.Convert.ToInt32(System.Configuration.ConfigurationManager.AppSettings["K2WorklistItemsPerPage"].ToString());
                }
            }

            // ColSetupCurrent is the preset column list for the stored layout; for every layout
            // other than Custom it replaces the stored columns outright, so only a Custom layout
            // keeps the user's own column list.
            List<ColumnInformation> ColSetupCurrent = TaskListConfigurationProperties.RetrieveColumnSet(CurrentConfiguration.ColumnLayout);

            if (CurrentConfiguration.ColumnLayout != TaskListConfigurationProperties.ColumnSetup.Custom)
            {
                CurrentConfiguration.Columns = ColSetupCurrent;
            }
            // Columns saved without a ServerName take it from the preset entry with the same Name,
            // and a column with no matching name keeps a null ServerName; for example a stored
            // Custom column "ProcessInstance.Folio" with no ServerName gets the ServerName of the
            // "ProcessInstance.Folio" entry in the Custom preset.
            for (int i = 0; i < CurrentConfiguration.Columns.Count; i++)
            {
                if ((object)CurrentConfiguration.Columns[i].ServerName == null)
                {
                    ColumnInformation TempColumn = ColSetupCurrent.Find(delegate(ColumnInformation tempColumn) { return tempColumn.Name == CurrentConfiguration.Columns[i].Name; });
                    if (TempColumn != null)
                    {
                        CurrentConfiguration.Columns[i].ServerName = TempColumn.ServerName;
                    }
                }
            }
        }
        else
        {
            //Default Configurations
            CurrentConfiguration.Columns = TaskListConfigurationProperties.RetrieveColumnSet(TaskListConfigurationProperties.ColumnSetup.Full);
            // Columns start from the Full preset while the layout is recorded as Simple, so later
            // loads, which rebuild every non-Custom layout from its preset, show the Simple set.
            CurrentConfiguration.ColumnLayout = TaskListConfigurationProperties.ColumnSetup.Simple;
            // FindColumn must find this column in the Full preset, because its result is used
            // without a null check.
            CurrentConfiguration.FindColumn("ProcessInstance.Folio").FriendlyName = "Folio";
            CurrentConfiguration.GroupBy = "ProcessInstance.Priority";
            CurrentConfiguration.JavascriptFolderRelativePath = "Script/";
            CurrentConfiguration.ImageFolderRelativePath = "Images/"; 
            CurrentConfiguration.CSSFileRelativePath = "../Styles/";
            CurrentConfiguration.ASPFolderRelativePath = "";
            CurrentConfiguration.OpenInNewWindow = true;
            CurrentConfiguration.AllowLayoutConfig = true;
            // Server, host name and port are copied from the application settings as in the stored
            // branch, and optional keys are applied only when present, so a new configuration
            // starts in line with the settings.
            CurrentConfiguration.K2Server = System.Configuration.ConfigurationManager.AppSettings["K2WorklistServer"].ToString();
            CurrentConfiguration.K2HostServerName = System.Configuration.ConfigurationManager.AppSettings["HostingService"].ToString();
            CurrentConfiguration.K2HostServerPort = System.Convert.ToInt32(System.Configuration.ConfigurationManager.AppSettings["HostingServicePort"]);
            if ((object)System.Configuration.ConfigurationManager.AppSettings["WebServiceServerURL"] != null)
            {
                CurrentConfiguration.WebServiceServerURL = System.Configuration.ConfigurationManager.AppSettings["WebServiceServerURL"].ToString();
            }

            if ((object)System.Configuration.ConfigurationManager.AppSettings["DefaultSecurityLabel"] != null)
            {
                CurrentConfiguration.SecurityLabel = System.Configuration.ConfigurationManager.AppSettings["DefaultSecurityLabel"].ToString();
            }

            if ((object)System.Configuration.ConfigurationManager.AppSettings["K2WorklistItemCount"] != null)
            {
                CurrentConfiguration.MaximumItems = System.Convert.ToInt32(System.Configuration.ConfigurationManager.AppSettings["K2WorklistItemCount"]);
            }

            if ((object)System.Configuration.ConfigurationManager.AppSettings["K2WorklistEnablePaging"] != null)
            {
                CurrentConfiguration.EnablePaging = bool.Parse(System.Configuration.ConfigurationManager.AppSettings["K2WorklistEnablePaging"].ToString());
                CurrentConfiguration.ItemsPerPage = System.Convert.ToInt32(System.Configuration.ConfigurationManager.AppSettings["K2WorklistItemsPerPage"].ToString());
            }

            if ((object)System.Configuration.ConfigurationManager.AppSettings["K2WorklistRefreshInterval"] != null)
            {
                CurrentConfiguration.RefreshInterval = System.Configuration.ConfigurationManager.AppSettings["K2WorklistRefreshInterval"].ToString();
            }
            // Only a new configuration gets this platform and folio ascending sort; a stored
            // configuration keeps the criteria it was saved with.
            CurrentConfiguration.Criteria.Platform = "ASP";
            CurrentConfiguration.Criteria.AddSortField(WCField.ProcessInstanceFolio, WCSortOrder.Ascending);

            CurrentConfiguration.UseTestData = false;
            CurrentConfiguration.Styles = new StyleSet(StyleSet.StylePreset.KBlue);

            // A first visit always saves this default, so later requests and the SaveLayout
            // handler find a stored "TaskList" preference.
            bUpdateWorklist = true;
        }

        // The connection string is recomputed only for a named, non-anonymous member under Forms
        // authentication; other users keep the stored value.
        if (HttpContext.Current.User.Identity.Name.Length > 0)
        {
            MembershipUser current_user = Membership.GetUser(HttpContext.Current.User.Identity.Name, true);
            if (current_user != null)
            {
                WebProfile profile = WebProfile.GetProfile(current_user.UserName);
                if (!profile.IsAnonymous)
                {
                    if (System.Configuration.ConfigurationManager.AppSettings["authenticationMode"] == "Forms")
                    {
                        // K2Server is expected as "host:port": for "server1:5555" the host is
                        // "server1" and the port 5555 is parsed as uint, while a value with no
                        // colon makes strserver[1] throw IndexOutOfRangeException.
                        string[] strserver = CurrentConfiguration.K2Server.Split(':');
                        if (CurrentConfiguration.ConnectionString != ConnectionClass.GetConnectionString(strserver[0].ToString(), uint.Parse(strserver[1])))
                        {
                            bUpdateWorklist = true;
                            CurrentConfiguration.ConnectionString = ConnectionClass.GetConnectionString(strserver[0].ToString(), uint.Parse(strserver[1]));
                        }
                    }
                }
            }
        }

        if (bUpdateWorklist)
        {
            // Saving happens before the query string is applied, so a ManagedUser taken from the
            // SelectedUser parameter lasts only for this request and is not written into the
            // preference.
            pFramework.UserPreferenceUpdateSpecific("TaskList", CurrentConfiguration.Serialize());
        }

        // The parameter's presence alone, even with an empty value, switches the report menu to
        // menuSection_Tree3; only a non-empty value changes the managed user.
        if (Request.QueryString["SelectedUser"] != null)
        {
            if (Request.QueryString["SelectedUser"].ToString() != "")
            {
                CurrentConfiguration.Criteria.ManagedUser = Request.QueryString["SelectedUser"].ToString();
            }
            reportList1.MenuToShow = "menuSection_Tree3";
        }
        else
        {
            reportList1.MenuToShow = "menuSection_Tree1";
        }

        // Filter XML saved by TaskList1_SaveSettings lives under this key and is read back in the
        // same value-attribute form as the "TaskList" preference.
        string custom_criteriaXML = pFramework.UserPreferenceSelectSpecific("CriteriaXML");

        if (custom_criteriaXML.Length > 0)
        {
            XmlDocument oCriteriaXmlDoc = new XmlDocument();
            oCriteriaXmlDoc.LoadXml(custom_criteriaXML);
            string _custom_criteriaXML = oCriteriaXmlDoc.ChildNodes[0].Attributes["value"].Value;
            // A stored filter set with no items is handled like no stored filter, so a saved empty
            // set still shows the default filter below.
            if (_custom_criteriaXML == "<SerializableFilter xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"></SerializableFilter>")
            {
                #region Worklist Item Status Filter, Worklist Item Owner Filter, Default
                // Default filter: items whose status is Available or Open, combined with owner Me
                // or Other, named by the valDefault resource and marked as the default filter,
                // with Counter numbering the four criteria in order.
                SXML = 
				"<SerializableFilter xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\">" +
					"<SerializableFilterItem>" +
						"<FilterCriteria>" +
							"<SerializableFilterCriteriaItem>" +
								"<Field>Worklist Item Status</Field>" +
								"<Compare>Equals</Compare>" +
								"<Logical>And</Logical>" +
								"<FieldValue xsi:type=\"xsd:string\">Available</FieldValue>" +
								"<Counter>1</Counter>" +
								"<Type>2</Type>" +
							"</SerializableFilterCriteriaItem>" +
							"<SerializableFilterCriteriaItem>" +
								"<Field>Worklist Item Status</Field>" +
								"<Compare>Equals</Compare>" +
								"<Logical>Or</Logical>" +
								"<FieldValue xsi:type=\"xsd:string\">Open</FieldValue>" +
								"<Counter>2</Counter>" +
								"<Type>2</Type>" +
							"</SerializableFilterCriteriaItem>" +
							"<SerializableFilterCriteriaItem>" +
								"<Field>Worklist Item Owner</Field>" +
								"<Compare>Equals</Compare>" +
								"<Logical>And</Logical>" +
								"<FieldValue xsi:type=\"xsd:string\">Me</FieldValue>" +
								"<Counter>3</Counter>" +
								"<Type>2</Type>" +
							"</SerializableFilterCriteriaItem>" +
							"<SerializableFilterCriteriaItem>" +
								"<Field>Worklist Item Owner</Field>" +
								"<Compare>Equals</Compare>" +
								"<Logical>Or</Logical>" +
								"<FieldValue xsi:type=\"xsd:string\">Other</FieldValue>" +
								"<Counter>4</Counter>" +
								"<Type>2</Type>" +
							"</SerializableFilterCriteriaItem>" +
						"</FilterCriteria>" +
						"<FilterName>" + Resources.TaskListControl.valDefault + "</FilterName>" +
						"<DefaultFilter>true</DefaultFilter>" +
					"</SerializableFilterItem>" +
				"</SerializableFilter>";
                #endregion
                // SXML, which feeds the hidden textbox, and the string to deserialize now both
                // hold the default filter.
                _custom_criteriaXML = SXML;
            }
            else
            {
                SXML = _custom_criteriaXML;
            }
            sFilter = SerializableFilter.Deserialize(_custom_criteriaXML);
        }
        else
        {
            #region Worklist Item Status Filter, Worklist Item Owner Filter, Default
            SXML =
                "<SerializableFilter xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\">" +
                    "<SerializableFilterItem>" +
                        "<FilterCriteria>" +
                            "<SerializableFilterCriteriaItem>" +
                                "<Field>Worklist Item Status</Field>" +
                                "<Compare>Equals</Compare>" +
                                "<Logical>And</Logical>" +
                                "<FieldValue xsi:type=\"xsd:string\">Available</FieldValue>" +
                                "<Counter>1</Counter>" +
                                "<Type>2</Type>" +
                            "</SerializableFilterCriteriaItem>" +
                            "<SerializableFilterCriteriaItem>" +
                                "<Field>Worklist Item Status</Field>" +
                                "<Compare>Equals</Compare>" +
                                "<Logical>Or</Logical>" +
                                "<FieldValue xsi:type=\"xsd:string\">Open</FieldValue>" +
                                "<Counter>2</Counter>" +
                                "<Type>2</Type>" +
                            "</SerializableFilterCriteriaItem>" +
                            "<SerializableFilterCriteriaItem>" +
                                "<Field>Worklist Item Owner</Field>" +
                                "<Compare>Equals</Compare>" +
                                "<Logical>And</Logical>" +
                                "<FieldValue xsi:type=\"xsd:string\">Me</FieldValue>" +
                                "<Counter>3</Counter>" +
                                "<Type>2</Type>" +
                            "</SerializableFilterCriteriaItem>" +
                            "<SerializableFilterCriteriaItem>" +
                                "<Field>Worklist Item Owner</Field>" +
                                "<Compare>Equals</Compare>" +
                                "<Logical>Or</Logical>" +
                                "<FieldValue xsi:type=\"xsd:string\">Other</FieldValue>" +
                                "<Counter>4</Counter>" +
                                "<Type>2</Type>" +
                            "</SerializableFilterCriteriaItem>" +
                        "</FilterCriteria>" +
                        "<FilterName>" + Resources.TaskListControl.valDefault + "</FilterName>" +
                        "<DefaultFilter>true</DefaultFilter>" +
                    "</SerializableFilterItem>" +
                "</SerializableFilter>";
            #endregion
            // With no stored filter the default XML is used but not saved; it is stored only when
            // the control raises SaveSettings.
            sFilter = SerializableFilter.Deserialize(SXML);
        }

        // The control receives the configuration after the save, so it also sees the per-request
        // ManagedUser.
        tlControl.Configuration = CurrentConfiguration;
        tlControl.StateObjectID = StateObjectID;

        // A null result from Deserialize leaves the control's Filter unassigned rather than
        // setting it to null.
        if (sFilter != null)
        {
            tlControl.Filter = sFilter;
        }

        // Page_Load builds a new control on every request, so these handlers are attached again on
        // each postback before the control joins the placeholder.
        tlControl.SaveSettings += new TaskListControlPage.SaveSettingsEventHandler(TaskList1_SaveSettings);
        tlControl.SaveLayout += new TaskListControlPage.SaveLayoutEventHandler(TaskList1_SaveLayout);

        if (System.Configuration.ConfigurationManager.AppSettings["authenticationMode"] == "Forms")
        {
            tlControl.SessionAlive += new TaskListControlPage.SessionAliveEventHandler(TaskList1_SessionAlive);
        }

        TaskPlaceHolder.Controls.Add(tlControl);

        oTextbox.ID = StateObjectID;
        // The textbox carries the filter XML chosen above, stored or default; display:none only
        // hides it, so it is still rendered and posted with the form.
        oTextbox.Text = SXML;
        oTextbox.Style.Add("display", "none");
        TaskPlaceHolder.Controls.Add(oTextbox);
    }
    #endregion

    /// <summary>
    /// Stores the filter XML the control reports under "CriteriaXML", which the next Page_Load
    /// reads as the user's filters.
    /// </summary>
    private void TaskList1_SaveSettings(object sender, SettingsEventArgs e)
    {
        PageFramework oPageFramework = new PageFramework();
        oPageFramework.UserPreferenceUpdateSpecific("CriteriaXML", e.SettingXML);
    }

    /// <summary>
    /// Rewrites the stored "TaskList" preference with the grouping, columns and layout from the
    /// event and keeps every other stored setting; it writes nothing when no preference exists, a
    /// case Page_Load avoids by saving a default on the first visit.
    /// </summary>
    private void TaskList1_SaveLayout(object sender, LayoutEventArgs e)
    {
        XmlDocument doc = new XmlDocument();
        // e.CustomColumns must be well-formed XML with a Columns root whose Column elements carry
        // ColumnName and ColumnFriendlyName, and it is parsed even when the chosen layout is not
        // Custom.
        doc.LoadXml(e.CustomColumns);

        TaskListConfigurationProperties custom_columns = new TaskListConfigurationProperties();
        string custom_wl_config = "";

        PageFramework pFramework = new PageFramework();

        XmlDocument oXmlDoc = new XmlDocument();

        string custom_settings = pFramework.UserPreferenceSelectSpecific("TaskList");

        if (custom_settings.Length > 0)
        {
            oXmlDoc.LoadXml(custom_settings);
            custom_wl_config = oXmlDoc.ChildNodes[0].Attributes["value"].Value;

            // An empty value attribute leaves custom_columns as a new configuration, so only the
            // layout fields set below are saved with it.
            if (custom_wl_config != "")
            {
                custom_columns = TaskListConfigurationProperties.Deserialize(custom_wl_config);
            }

            if (e.GroupBy.ToString() != "")
            {
                custom_columns.GroupBy = e.GroupBy;
            }
            else
            {
                // An empty GroupBy from the event clears grouping by storing null.
                custom_columns.GroupBy = null;
            }

            // For Custom the saved list follows the order of the Custom preset, keeps only columns
            // named in the event XML and takes their friendly names from it; if the XML lists only
            // "ProcessInstance.Folio" with friendly name "Ref", the saved list is that single
            // column labelled "Ref".
            if (e.ColumnSet.ToString() == "Custom")
            {
                List<ColumnInformation> AdvanceColumnories = new List<ColumnInformation>();
                foreach (ColumnInformation c in TaskListConfigurationProperties.RetrieveColumnSet(TaskListConfigurationProperties.ColumnSetup.Custom))
                {
                    XmlNode ColumnNode = doc.SelectSingleNode("Columns/Column[@ColumnName='" + c.Name + "']");
                    if (ColumnNode != null)
                    {
                        ColumnInformation n = c;
                        // A matched Column element without a ColumnFriendlyName attribute throws
                        // here.
                        n.FriendlyName = ColumnNode.Attributes["ColumnFriendlyName"].Value;
                        AdvanceColumnories.Add(n);
                    }
                }
                custom_columns.Columns = AdvanceColumnories;
            }
            else
            {
                // Any other column set is stored as its preset list, so friendly names sent in the
                // event XML are ignored.
                custom_columns.Columns = TaskListConfigurationProperties.RetrieveColumnSet(TaskListConfigurationProperties.CalculateColumnSetup(e.ColumnSet));
            }

            custom_columns.ColumnLayout = TaskListConfigurationProperties.CalculateColumnSetup(e.ColumnSet);

            pFramework.UserPreferenceUpdateSpecific("TaskList", custom_columns.Serialize());
        }
    }

    /// <summary>
    /// Reports the session as not alive only when a session exists but holds no non-empty
    /// "_globalUser"; with no session at all the result stays true.
    /// </summary>
    private void TaskList1_SessionAlive(object sender, SessionAliveEventArgs e)
    {
        e.IsAlive = true;
        if (System.Web.HttpContext.Current.Session != null)
        {
            if (System.Web.HttpContext.Current.Session["_globalUser"] == null || string.IsNullOrEmpty(System.Web.HttpContext.Current.Session["_globalUser"].ToString()))
            {
                e.IsAlive = false;
            }
        }
    }

    #region Public Properities

    /// <summary>
    /// Resolves the user the page acts for, in rising precedence: the signed-in identity name, then
    /// a non-empty profile CurrentUser, then a non-empty SelectedUser query value. Any exception
    /// returns whatever was resolved before it, which may be the empty string.
    /// </summary>
    public string SelectedUser
    {
        get
        {
            string strUser = "";
            try
            {
                if (System.Web.HttpContext.Current.Session["_globalUser"] == null)
                {
                    // Called only when the session lacks "_globalUser", before the profile is
                    // read.
                    Generic.loadUserAndSessionDetail();
                }

                if (System.Web.HttpContext.Current.Profile["CurrentUser"] != null)
                {
                    if (System.Web.HttpContext.Current.Profile["CurrentUser"].ToString().Length > 0)
                    {
                        strUser = System.Web.HttpContext.Current.Profile["CurrentUser"].ToString();
                    }
                    else
                    {
                        strUser = User.Identity.Name;
                    }
                }
                else
                {
                    strUser = User.Identity.Name;
                }

                if (Request.QueryString["SelectedUser"] != null)
                {
                    if (Request.QueryString["SelectedUser"].ToString() != "")
                    {
                        string UserTemp = Request.QueryString["SelectedUser"].ToString();
                        // Removes every occurrence of the text up to and including the first
                        // colon, so "label:DOMAIN\bob" becomes "DOMAIN\bob"; with no colon IndexOf
                        // gives -1, the text to remove is empty, Replace throws ArgumentException
                        // and the catch returns the profile or identity user instead.
                        strUser = UserTemp.Replace(UserTemp.Substring(0, (UserTemp.IndexOf(":") + 1)), "");
                    }
                }
            }
            catch (Exception)
            {
                return strUser;
            }
            return strUser;
        }
    }
    #endregion
}
