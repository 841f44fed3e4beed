/*
 * Loads, repairs and saves one identity's task-list configuration, and loads a saved worklist
 * filter, through a PageFramework store. Each store record is XML whose first element carries the
 * payload in a value attribute. The two-argument constructor reads the record keyed by
 * IdentityList. A stored configuration is deserialized and then overwritten from application
 * settings; a missing or empty one is replaced by defaults built from the same settings. Either
 * path may write the result back. SaveUserPreference applies layout changes from the UI and saves
 * them, and SetFilterValue fills CriteriaXMLValue and oFilter from a separate record or a built-in
 * default. CurrentConfiguration, oFilter and oPageFramework are created on first read.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls; 
using System.Configuration;

using SourceCode.Hosting.Client.BaseAPI;
using SourceCode.Workflow.TaskList.PageCodeBehind;
using SourceCode.WorkSpace.Web.PageFramework;
using SourceCode.Workflow.TaskList.K2Factory.Serializable;
using SourceCode.Workflow.TaskList.Configuration;

/// <summary>
/// Methods for setting and retrieving user preferences
/// </summary>
[Serializable]
public class UserPreferences : IDisposable 
{
    #region Protected Methods - Dispose

    /// <summary>
    /// Explicit implementation that releases nothing; it is reachable only through an IDisposable
    /// reference.
    /// </summary>
    void IDisposable.Dispose()
    {
    }

    #endregion
    #region Class variables

    /// <summary>
    /// Backing field for oPageFramework; it stays null until first read or set.
    /// </summary>
    private PageFramework _PageFramework = null;

    #endregion

    #region Private Methods - properties
    /// <summary>
    /// Created on first get, so a store assigned through the setter before any other call is used
    /// instead of a new PageFramework.
    /// </summary>
    public PageFramework oPageFramework 
    {
        get
        {
            if (_PageFramework == null)
            {
                _PageFramework = new PageFramework();
            }
            return _PageFramework;
        }
        set 
        {
            _PageFramework = value;
        }
    }

    #endregion

    #region Private methods

    /// <summary>
    /// Returns the raw record stored under IdentityList; GetUserPreference treats an empty string
    /// as no record.
    /// </summary>
    private string GetPageFrameWork()
    {
        return oPageFramework.UserPreferenceSelectSpecific(IdentityList);
    }

    /// <summary>
    /// Writes the serialized form of the whole CurrentConfiguration under IdentityList; every save
    /// in this class goes through here.
    /// </summary>
    private void UpdatePageFrameWork()
    {
        oPageFramework.UserPreferenceUpdateSpecific(IdentityList, CurrentConfiguration.Serialize());
    }

    /// <summary>
    /// Fills CurrentConfiguration for IdentityList. A stored configuration is reconciled with
    /// application settings and rewritten only when a tracked setting differed; an absent or empty
    /// one is built from defaults and always saved.
    /// </summary>
    private void GetUserPreference()
    {
        string identityPreferencesString = GetPageFrameWork();
        System.Xml.XmlDocument xmlDoc = new System.Xml.XmlDocument();
        //retireve the value by each identity, pass in xml
        if (identityPreferencesString.Length > 0)
        {
            // The value attribute of the record's first child node holds the serialized
            // configuration; a record without that attribute makes the next line throw.
            xmlDoc.LoadXml(identityPreferencesString);
            userSettings = xmlDoc.ChildNodes[0].Attributes["value"].Value;
        }

        // userSettings stays string.Empty when no record exists or its value is empty, which
        // selects the defaults branch below.
        if (userSettings != "")
        {
            //Retrieve all the preferences by deSerialization
            CurrentConfiguration = TaskListConfigurationProperties.Deserialize(userSettings);

            // Set when a stored value differs from the application settings for K2WorklistServer,
            // WebServiceServerURL, K2WorklistRefreshInterval, HostingService, HostingServicePort,
            // DefaultSecurityLabel or K2WorklistEnablePaging; the settings always win.
            // K2WorklistServer and HostingService are read with ToString and no null check, so
            // both must be configured.
            bool blnAppSettingsChanged = false;

            //Validate the configuration values with the K2Config file
                if (CurrentConfiguration.K2Server != ConfigurationManager.AppSettings["K2WorklistServer"].ToString())
                {
                    blnAppSettingsChanged = true;
                    CurrentConfiguration.K2Server = ConfigurationManager.AppSettings["K2WorklistServer"].ToString();
                }

            if (ConfigurationManager.AppSettings["WebServiceServerURL"] != null)
            {
                if (CurrentConfiguration.WebServiceServerURL != ConfigurationManager.AppSettings["WebServiceServerURL"].ToString())
                {
                    blnAppSettingsChanged = true;
                    CurrentConfiguration.WebServiceServerURL = ConfigurationManager.AppSettings["WebServiceServerURL"].ToString();
                }
            }

            //Validate the configuration values with the K2Config file
            if (ConfigurationManager.AppSettings["K2WorklistRefreshInterval"] != null)
            {
                if (CurrentConfiguration.RefreshInterval != ConfigurationManager.AppSettings["K2WorklistRefreshInterval"].ToString())
                {
                    blnAppSettingsChanged = true;
                    CurrentConfiguration.RefreshInterval = ConfigurationManager.AppSettings["K2WorklistRefreshInterval"].ToString();
                }
            }

            //Validate the configuration values with the K2Config file
                if (CurrentConfiguration.K2HostServerName != ConfigurationManager.AppSettings["HostingService"].ToString())
                {
                    blnAppSettingsChanged = true;
                    CurrentConfiguration.K2HostServerName = ConfigurationManager.AppSettings["HostingService"].ToString();
                }

            //Validate the configuration values with the K2Config file
                if (CurrentConfiguration.K2HostServerPort != Convert.ToInt32(ConfigurationManager.AppSettings["HostingServicePort"]))
                {
                    // A missing HostingServicePort converts to 0 through Convert.ToInt32, so the
                    // stored port is then overwritten with 0.
                    blnAppSettingsChanged = true;
                    CurrentConfiguration.K2HostServerPort = Convert.ToInt32(ConfigurationManager.AppSettings["HostingServicePort"]);
                }

            //Validate the configuration values with the K2Config file
            if (ConfigurationManager.AppSettings["K2WorklistItemCount"] != null)
            {
                // MaximumItems is corrected without setting the flag: if it is the only
                // difference, the corrected value stays in memory and is not written back.
                if (CurrentConfiguration.MaximumItems != Convert.ToInt32(ConfigurationManager.AppSettings["K2WorklistItemCount"]))
                {
                    CurrentConfiguration.MaximumItems = Convert.ToInt32(ConfigurationManager.AppSettings["K2WorklistItemCount"]);
                }
            }

            //Validate the configuration values with the K2Config file
            if (ConfigurationManager.AppSettings["DefaultSecurityLabel"] != null)
            {
                if (CurrentConfiguration.SecurityLabel != ConfigurationManager.AppSettings["DefaultSecurityLabel"].ToString())
                {
                    blnAppSettingsChanged = true;
                    CurrentConfiguration.SecurityLabel = ConfigurationManager.AppSettings["DefaultSecurityLabel"].ToString();
                }
            }

            //Validate the configuration values with the K2Config file
            if (ConfigurationManager.AppSettings["K2WorklistEnablePaging"] != null)
            {
                // bool.Parse accepts only True or False, in any letter case and with surrounding
                // spaces; any other text throws.
                if (CurrentConfiguration.EnablePaging != bool.Parse(ConfigurationManager.AppSettings["K2WorklistEnablePaging"].ToString()))
                {
                    blnAppSettingsChanged = true;
                    CurrentConfiguration.EnablePaging = bool.Parse(ConfigurationManager.AppSettings["K2WorklistEnablePaging"].ToString());
                }
                // Read only when K2WorklistEnablePaging exists, and K2WorklistItemsPerPage must
                // then exist too because ToString is called on it. As with MaximumItems, a change
                // here alone is not saved.
                if (CurrentConfiguration.ItemsPerPage != Convert.ToInt32(ConfigurationManager.AppSettings["K2WorklistItemsPerPage"].ToString()))
                {
                    CurrentConfiguration.ItemsPerPage = Convert.ToInt32(ConfigurationManager.AppSettings["K2WorklistItemsPerPage"].ToString());
                }
            }

            //Ensure that we have all the columns available - in case a new field has been added.
            List<SourceCode.Workflow.TaskList.Tables.Columns.ColumnInformation> milsiNewColumnSet = TaskListConfigurationProperties.RetrieveColumnSet(CurrentConfiguration.ColumnLayout);
            // Columns saved before ServerName existed are filled in by name from the current
            // column set. If a name is no longer in that set, its ServerName is left unset.
            for (int i = 0; i < CurrentConfiguration.Columns.Count; i++)
            {
                if ((CurrentConfiguration.Columns[i].ServerName) == null)
                {
                    // The lookup is by Name against the column set of the stored ColumnLayout, and
                    // Find takes the first match.
                    SourceCode.Workflow.TaskList.Tables.Columns.ColumnInformation objColumnInformation = milsiNewColumnSet.Find((SourceCode.Workflow.TaskList.Tables.Columns.ColumnInformation tempColumn) => { return tempColumn.Name == CurrentConfiguration.Columns[i].Name; });
                    if (objColumnInformation != null)
                    {
                        CurrentConfiguration.Columns[i].ServerName = objColumnInformation.ServerName;
                    }
                }
            }

            // Writes back only when an application setting replaced a stored value, so an
            // unchanged record is not rewritten on every load.
            if (blnAppSettingsChanged)
            {
                UpdatePageFrameWork();
            }
        }
        else //No instance of the user preferences found
        {
            // Default layout: the Simple column set grouped by process instance priority, relative
            // paths for scripts, images, styles and pages, items opening in a new window, and
            // layout changes allowed.
            CurrentConfiguration.Columns = TaskListConfigurationProperties.RetrieveColumnSet(TaskListConfigurationProperties.ColumnSetup.Simple);
            CurrentConfiguration.ColumnLayout = TaskListConfigurationProperties.ColumnSetup.Simple;
            CurrentConfiguration.GroupBy = "ProcessInstance.Priority";
            CurrentConfiguration.JavascriptFolderRelativePath = "Script/";
            CurrentConfiguration.ImageFolderRelativePath = "Images/";
            CurrentConfiguration.CSSFileRelativePath = "../Styles/";
            CurrentConfiguration.ASPFolderRelativePath = "";
            CurrentConfiguration.OpenInNewWindow = true;
            CurrentConfiguration.AllowLayoutConfig = true;

            //Set the configuration values from the K2Config file
                CurrentConfiguration.K2Server = ConfigurationManager.AppSettings["K2WorklistServer"].ToString();
                // As in the stored branch, these settings and K2WorklistServer have no null check;
                // a missing HostingServicePort gives port 0.
                CurrentConfiguration.K2HostServerName = ConfigurationManager.AppSettings["HostingService"].ToString();
                CurrentConfiguration.K2HostServerPort = Convert.ToInt32(ConfigurationManager.AppSettings["HostingServicePort"]);

            //Set the configuration values from the K2Config file
            if (ConfigurationManager.AppSettings["WebServiceServerURL"] != null)
            {
                CurrentConfiguration.WebServiceServerURL = ConfigurationManager.AppSettings["WebServiceServerURL"].ToString();
            }


            //Set the configuration values from the K2Config file
            if (ConfigurationManager.AppSettings["DefaultSecurityLabel"] != null)
            {
                CurrentConfiguration.SecurityLabel = ConfigurationManager.AppSettings["DefaultSecurityLabel"].ToString();
            }

            //Set the configuration values from the K2Config file
            if (ConfigurationManager.AppSettings["K2WorklistItemCount"] != null)
            {
                CurrentConfiguration.MaximumItems = Convert.ToInt32(ConfigurationManager.AppSettings["K2WorklistItemCount"]);
            }

            //Set the configuration values from the K2Config file
            if (ConfigurationManager.AppSettings["K2WorklistEnablePaging"] != null)
            {
                // Whenever K2WorklistEnablePaging is set, K2WorklistItemsPerPage must be set too.
                CurrentConfiguration.EnablePaging = bool.Parse(ConfigurationManager.AppSettings["K2WorklistEnablePaging"].ToString());
                CurrentConfiguration.ItemsPerPage = Convert.ToInt32(ConfigurationManager.AppSettings["K2WorklistItemsPerPage"].ToString());
            }

            //Set the configuration values from the K2Config file
            if (ConfigurationManager.AppSettings["K2WorklistRefreshInterval"] != null)
            {
                CurrentConfiguration.RefreshInterval = ConfigurationManager.AppSettings["K2WorklistRefreshInterval"].ToString();
            }

            CurrentConfiguration.Criteria.Platform = "ASP";

            // A connection string is stored only for non-anonymous users under Forms
            // authentication; otherwise this code sets none.
            if (!_IsAnonymous)
            {
                if (ConfigurationManager.AppSettings["authenticationMode"] == "Forms")
                {
                    // K2Server must be in host:port form: "srv:5252" gives host "srv" and port
                    // 5252. A value without a colon makes index 1 throw, and a non-numeric port
                    // makes uint.Parse throw.
                    string[] arrStrHostNameAndPort = CurrentConfiguration.K2Server.Split(':');                    
                    CurrentConfiguration.ConnectionString = ConnectionClass.GetConnectionString(arrStrHostNameAndPort[0].ToString(), uint.Parse(arrStrHostNameAndPort[1]));
                }
            }

            // Defaults sort by workflow folio ascending, use live data and apply the Simple style
            // preset.
            CurrentConfiguration.Criteria.AddSortField(SourceCode.Workflow.Client.WCField.FolioWF, SourceCode.Workflow.Client.WCSortOrder.Ascending);
            CurrentConfiguration.UseTestData = false;
            CurrentConfiguration.Styles = new SourceCode.Workflow.TaskList.Configuration.Styles.StyleSet(SourceCode.Workflow.TaskList.Configuration.Styles.StyleSet.StylePreset.Simple);
            
            // The default configuration is always saved, so the next load for this identity takes
            // the stored branch.
            UpdatePageFrameWork();
        }
    }

    #endregion
    #region "Constructors"
    /// <summary>
    /// Only the defaults branch reads this; true skips building a Forms connection string.
    /// </summary>
    private bool _IsAnonymous = false;
    /// <summary>
    /// Stores the key without loading anything. SaveUserPreference and SetFilterValue read the
    /// store themselves, so they still work after this constructor.
    /// </summary>
    public UserPreferences(string searchField)
    {
        IdentityList = searchField;
    }
    /// <summary>
    /// Loads or builds the configuration at once, which may write to the store.
    /// </summary>
    public UserPreferences(string searchField, bool IsAnonymous)
    {
        IdentityList = searchField;
        _IsAnonymous = IsAnonymous;
        GetUserPreference();
    }
    #endregion
    #region Public properties 
    private string _identityList = string.Empty;
    /// <summary>
    /// Key of the configuration record in the PageFramework store; only the constructors set it.
    /// </summary>
    private string IdentityList
    {
        get { return _identityList; }
        set { _identityList = value; }
    }
    //Configuration contains the user preferences changed so that each instance can retireve it in every post back.
    private TaskListConfigurationProperties _currentConfiguration = null;
    /// <summary>
    /// Never returns null: a null backing field is replaced by a new
    /// TaskListConfigurationProperties on read, so assigning null resets it to a fresh instance.
    /// </summary>
    public TaskListConfigurationProperties CurrentConfiguration
    {
        get
        {
            if (_currentConfiguration == null)
            {
                _currentConfiguration = new TaskListConfigurationProperties();
            }
            return _currentConfiguration;
        }
        set { _currentConfiguration = value; }
    }

    #endregion
    #region User preferences

    /// <summary>
    /// Serialized configuration read by GetUserPreference; only that method sets or reads it, and
    /// it is never cleared.
    /// </summary>
    private string userSettings = string.Empty;

    //This Method saves the User Preferences changed in the UI to AS backend
    public void SaveUserPreference(ref LayoutEventArgs e)
    {
        System.Xml.XmlDocument xd = new System.Xml.XmlDocument();

        // CustomColumns is parsed first, so it must be well-formed XML even when the column set is
        // not Custom; otherwise LoadXml throws and nothing is saved.
        xd.LoadXml(e.CustomColumns);

        string identityPreferencesString = "";
        System.Xml.XmlDocument xmlDoc = new System.Xml.XmlDocument();

        //retireve the value by each identity, pass in xml
        string appObjectString = oPageFramework.UserPreferenceSelectSpecific(IdentityList);
        // Changes are applied and saved only when a record already exists for IdentityList; with
        // no record the call does nothing.
        if (appObjectString.Length > 0)
        {
            xmlDoc.LoadXml(appObjectString);
            identityPreferencesString = xmlDoc.ChildNodes[0].Attributes["value"].Value;
            // When the stored value is empty, the in-memory CurrentConfiguration is kept and
            // updated instead.
            if (identityPreferencesString != "")
            {
                //Retrieve all the preferences by deSerialization
                CurrentConfiguration = TaskListConfigurationProperties.Deserialize(identityPreferencesString);
            }

            //Passes events variables to TaskList variables
            if (e.GroupBy.ToString() != "")
            {
                CurrentConfiguration.GroupBy = e.GroupBy;
            }
            else
            {
                // An empty GroupBy clears grouping by storing null rather than an empty string.
                CurrentConfiguration.GroupBy = null;
            }

            // For Custom, the result keeps the order of the Custom column set and only the columns
            // named in CustomColumns. For example <Columns><Column ColumnName="A"
            // ColumnFriendlyName="B"/></Columns> yields just column A with FriendlyName B. Each
            // matching Column must carry ColumnFriendlyName.
            if (e.ColumnSet.ToString() == "Custom")
            {
                List<SourceCode.Workflow.TaskList.Tables.Columns.ColumnInformation> milsiColumns = new List<SourceCode.Workflow.TaskList.Tables.Columns.ColumnInformation>();
                foreach (SourceCode.Workflow.TaskList.Tables.Columns.ColumnInformation objColumn in TaskListConfigurationProperties.RetrieveColumnSet(TaskListConfigurationProperties.ColumnSetup.Custom))
                {
                    XmlNode oNode = xd.SelectSingleNode("Columns/Column[@ColumnName='" + objColumn.Name + "']");
                    if (oNode != null)
                    {
                        SourceCode.Workflow.TaskList.Tables.Columns.ColumnInformation objNewTimeColumn = objColumn;
                        objNewTimeColumn.FriendlyName = oNode.Attributes["ColumnFriendlyName"].Value;
                        milsiColumns.Add(objNewTimeColumn);
                    }
                }
                CurrentConfiguration.Columns = milsiColumns;
            }
            else
            {
                // Any other value maps to its predefined column set through CalculateColumnSetup,
                // and custom friendly names are not applied.
                CurrentConfiguration.Columns = TaskListConfigurationProperties.RetrieveColumnSet(TaskListConfigurationProperties.CalculateColumnSetup(e.ColumnSet));
            }

            //Add new column set
            CurrentConfiguration.ColumnLayout = TaskListConfigurationProperties.CalculateColumnSetup(e.ColumnSet);

            // Saved whenever a record existed, even if nothing in the event differs from what was
            // stored.
            UpdatePageFrameWork();
        }
    }

    #endregion

    #region Filter

    /// <summary>
    /// Last filter XML chosen by SetFilterValue; empty until that method runs.
    /// </summary>
    private string _criteriaXMLValue = "";

    /// <summary>
    /// Reads the record keyed by FilterField, not IdentityList. An empty stored filter element and
    /// a missing record both fall back to the same default filter. That filter has one item, named
    /// from the TaskListControl resource valDefault and marked as default, with four criteria on
    /// worklist item status and owner. The default is kept in memory only; this method never writes
    /// to the store.
    /// </summary>
    public void SetFilterValue(string FilterField)
    {
        string identityPreferencesString = oPageFramework.UserPreferenceSelectSpecific(FilterField);
        if (identityPreferencesString.Length > 0)
        {
            System.Xml.XmlDocument xmlDoc = new System.Xml.XmlDocument();

            xmlDoc.LoadXml(identityPreferencesString);
            string temString = xmlDoc.ChildNodes[0].Attributes["value"].Value;


            // Only this exact text counts as an empty filter; any difference in whitespace or
            // attribute order makes the stored text be used as it is.
            if (temString == "<SerializableFilter xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"></SerializableFilter>")
            {


                // Identical to the XML used below when no record exists; the two must be changed
                // together.
                CriteriaXMLValue = "<SerializableFilter xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><SerializableFilterItem><FilterCriteria><SerializableFilterCriteriaItem><Field>Worklist Item Status</Field><Compare>Equals</Compare><Logical>And</Logical><FieldValue xsi:type=\"xsd:string\">Available</FieldValue><Counter>1</Counter><Type>2</Type></SerializableFilterCriteriaItem><SerializableFilterCriteriaItem><Field>Worklist Item Status</Field><Compare>Equals</Compare><Logical>Or</Logical><FieldValue xsi:type=\"xsd:string\">Open</FieldValue><Counter>2</Counter><Type>2</Type></SerializableFilterCriteriaItem><SerializableFilterCriteriaItem><Field>Worklist Item Owner</Field><Compare>Equals</Compare><Logical>And</Logical><FieldValue xsi:type=\"xsd:string\">Me</FieldValue><Counter>3</Counter><Type>2</Type></SerializableFilterCriteriaItem><SerializableFilterCriteriaItem><Field>Worklist Item Owner</Field><Compare>Equals</Compare><Logical>Or</Logical><FieldValue xsi:type=\"xsd:string\">Other</FieldValue><Counter>4</Counter><Type>2</Type></SerializableFilterCriteriaItem></FilterCriteria><FilterName>" + Resources.TaskListControl.valDefault + "</FilterName><DefaultFilter>true</DefaultFilter></SerializableFilterItem></SerializableFilter>";
            }
            else
            {
                // Any other stored text is passed to Deserialize unchanged.
                CriteriaXMLValue = temString;
            }
            //now finally we retrieve our data
            oFilter = SerializableFilter.Deserialize(CriteriaXMLValue);


        }
        else
        {
            CriteriaXMLValue = "<SerializableFilter xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><SerializableFilterItem><FilterCriteria><SerializableFilterCriteriaItem><Field>Worklist Item Status</Field><Compare>Equals</Compare><Logical>And</Logical><FieldValue xsi:type=\"xsd:string\">Available</FieldValue><Counter>1</Counter><Type>2</Type></SerializableFilterCriteriaItem><SerializableFilterCriteriaItem><Field>Worklist Item Status</Field><Compare>Equals</Compare><Logical>Or</Logical><FieldValue xsi:type=\"xsd:string\">Open</FieldValue><Counter>2</Counter><Type>2</Type></SerializableFilterCriteriaItem><SerializableFilterCriteriaItem><Field>Worklist Item Owner</Field><Compare>Equals</Compare><Logical>And</Logical><FieldValue xsi:type=\"xsd:string\">Me</FieldValue><Counter>3</Counter><Type>2</Type></SerializableFilterCriteriaItem><SerializableFilterCriteriaItem><Field>Worklist Item Owner</Field><Compare>Equals</Compare><Logical>Or</Logical><FieldValue xsi:type=\"xsd:string\">Other</FieldValue><Counter>4</Counter><Type>2</Type></SerializableFilterCriteriaItem></FilterCriteria><FilterName>" + Resources.TaskListControl.valDefault + "</FilterName><DefaultFilter>true</DefaultFilter></SerializableFilterItem></SerializableFilter>";

            oFilter = SerializableFilter.Deserialize(CriteriaXMLValue);
        }
    }


    /// <summary>
    /// Set by SetFilterValue together with oFilter; assigning it directly does not update oFilter.
    /// </summary>
    public string CriteriaXMLValue
    {
        get { return _criteriaXMLValue; }
        set { _criteriaXMLValue = value; }
    }

    private SerializableFilter _oFilter = null;

    /// <summary>
    /// Never null on read: a new SerializableFilter replaces a null backing field.
    /// </summary>
    public SourceCode.Workflow.TaskList.K2Factory.Serializable.SerializableFilter oFilter
    {
        get {
            if (_oFilter == null)
            {
                _oFilter = new SerializableFilter();
            }
            return _oFilter; }
        set { _oFilter = value; }
    }

    #endregion

    /// <summary>
    /// Static variant that uses its own new PageFramework. It returns the value attribute of the
    /// record's first child, or an empty string when nothing is stored under ListName; nothing is
    /// deserialized.
    /// </summary>
    public static string GetUserPreferenceXML(string ListName)
    {
        string identityPreferencesString = string.Empty;

        PageFramework oPageFramework = new PageFramework();
        string appObjectString = oPageFramework.UserPreferenceSelectSpecific(ListName);
        if (appObjectString != string.Empty)
        {
            System.Xml.XmlDocument xmlDoc = new System.Xml.XmlDocument();
            

            //retireve the value by each identity, pass in xml
                xmlDoc.LoadXml(appObjectString);
                identityPreferencesString = xmlDoc.ChildNodes[0].Attributes["value"].Value;
        }
        return identityPreferencesString;
    }
}
