/*
 * Serves the report wizard's AJAX posts. Page_Load reads the form field Task, runs exactly one
 * handler and writes the StringBuilder that handler returns as the whole response body. The
 * handlers read further form fields and query one of three sources: the SmartObject server (host
 * and port from app settings), the LocalSqlServer database, or the report server's web services.
 * Each returns delimited plain text that the calling script splits on characters such as '|', ':',
 * '~' and ','. Many handlers catch their own exceptions and return "xError:" plus the message
 * instead of throwing. _defaultMethod is the one piece of shared state: getMethods writes it and
 * getObjProperties reads it, so describeObj must discover the main object's methods before it
 * fetches that object's properties.
 */
using System;
using System.Configuration;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Net;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.Services.Protocols;
using System.Xml;
using System.Xml.Xsl;

using System.Xml.XPath;
using System.Net.NetworkInformation;
using System.Net.Sockets;

using SourceCode.Security.UserRoleManager.Management;
using SourceCode.Data.SmartObjectsClient;
using SourceCode.Hosting.Client.BaseAPI;
using SourceCode.HostClientAPI;
using SourceCode.Categories.Client;
using SourceCode.SmartObjects.Services.Management;
using rptService = global::SourceCode.WorkSpace.Web.rptService;
using rptExService = global::SourceCode.WorkSpace.Web.rptExService;


public partial class ReportDesigner_ReportWizard_AjaxCall : System.Web.UI.Page
{
    #region variables
    /// <summary>
    /// Holds the method name that getObjProperties queries. It starts from the posted Method field
    /// on every request and is overwritten by getMethods whenever a discovered method is of type
    /// DefaultList.
    /// </summary>
    private string _defaultMethod;
    #endregion
    #region "page load"
    protected void Page_Load(object sender, System.EventArgs e)
    {
        StringBuilder sb = new StringBuilder();
        // Seeded before dispatch so that tasks which never call getMethods (such as GetProperties)
        // still have a method to query. If the field is absent this is null, and the Replace call
        // in getObjProperties then throws, which that method's catch returns as an xError reply.
        _defaultMethod = Request.Form["Method"];
        // There is no default case, so a missing or unrecognised Task leaves sb empty and the
        // response body is empty.
        switch (Request.Form["Task"])
        {
            case "relatedData":
                //returns all properties of main level object
                //returns methods associated to object
                //called from Report - Step 1
                sb = describeObj();
                break;
            case "GetProperties":
                //returns all properties of object
                //called from report - Step 1
                sb = getObjProperties();
                break;
            case "GetPropertiesList":
                //returns all properties of object
                //called from report - Step 1
                sb = GetPropertiesList();
                break;
            case "buildXML":
                sb = buildXML();
                break;
            case "getDefaultView":
                sb = getDefaultView();
                break;
            case "getParameters":
                sb = getParameters();
                break;
            case "SaveAs":
                sb = reportSaveAs();
                break;
            case "getMethodParameters":
                sb = getMethodParameters();
                break;
            case "SaveFromRSS":
                sb = reportSaveFromRSS();
                break;
            case "validateReportInCategory":
                sb = validateReportInCategory();
                break;
            case "listReportsFromRSS":
                sb = buildReportListFromRSS();
                break;
            case "SaveRerun":
                sb = SaveRerun();
                break;
            case "ValidateJumpToURL":
                sb = validateURL();
                break;
            case "ParseFilter":
                sb = parseFilterValues();
                break;

            case "CheckForIntegratedMode":
                sb = checkForIntegratedMode();
                break;
        }
        // Every handler returns a StringBuilder, so the response is always plain text and never a
        // serialized object.
        Response.Write(sb.ToString());
    }
    #endregion
    /// <summary>
    /// Re-runs a report preview from the posted group list, parameter list and report id. Nothing
    /// is caught here, so a missing field (ToString on null) or a failure inside updatePreview
    /// propagates out of the page instead of producing a text reply.
    /// </summary>
    private StringBuilder SaveRerun()
    {
        StringBuilder _sb = new StringBuilder();
        Reporting.ReportWizard _rw = new Reporting.ReportWizard();

        _rw.updatePreview(Request.Form["grpList"].ToString(),
                          Request.Form["ParamList"].ToString(),
                          Convert.ToInt32(Request.Form["ReportId"]));
        // The reply is this fixed text whenever updatePreview returns without throwing; it carries
        // no result from that call.
        _sb.Append("Sucess");

        return _sb;
    }
    #region "getMethodParameters"
    /// <summary>
    /// This function gets all the parameters required to execute a method of a SmartObject
    /// </summary>
    /// <returns></returns>
    private StringBuilder getMethodParameters()
    {
        // Builds one block per requested method, shaped "object~method~third>" followed by one
        // "a~b~c~d~>" entry per input parameter, with each block closed by '|'.
        StringBuilder _SB = new StringBuilder();
        string[] _methods, _items;
        char[] _delimiters = { '|' };
        char[] _itemDel = { '~' };
        int i = 0;

        // methodData holds '|'-separated entries, each made of '~'-separated fields: object,
        // method, and a third value that is echoed back. The loop stops one short of the array
        // length because a trailing '|' leaves an empty last element; for example, "A~m~x|B~n~y|"
        // splits into three parts and two are processed.
        _methods = Request.Form["methodData"].ToString().Split(_delimiters);

        for (i = 0; i < (_methods.Length - 1); i++)
        {
            _items = _methods[i].Split(_itemDel);

            #region grabbing details from SmartObject Server
            DataRow[] foundRows = null;
            try
            {
                int n = 0;
                using (DataTable dt = new DataTable())
                {
                    using (var _objConnection = new SourceCode.Data.SmartObjectsClient.SOConnection(ConnectionClass.GetConnectionString(ConfigurationManager.AppSettings["HostingService"].ToString(), Convert.ToUInt32(ConfigurationManager.AppSettings["HostingServicePort"]))))
                    {
                        using (SourceCode.Data.SmartObjectsClient.SOCommand _objCommand = new SourceCode.Data.SmartObjectsClient.SOCommand(SourceCode.Data.SmartObjectsClient.SOCommand.SOCommandType.SOProcedure.ToString(), _objConnection))
                        {
                            // The server is asked for the parameters of "object.method", with
                            // every ']' stripped from the method part, so "m]" becomes "m".
                            _objCommand.Parameters.Add(new SourceCode.Data.SmartObjectsClient.SOParameter("@method", _items[0] + "." + _items[1].Replace("]", "")));
                            _objCommand.CommandType = System.Data.CommandType.StoredProcedure;

                            using (SourceCode.Data.SmartObjectsClient.SODataReader theReader = _objCommand.ExecuteReader())
                            {
                                dt.Load(theReader);
                            }
                        }
                        _objConnection.Close();
                    }
                    foundRows = new DataRow[dt.Rows.Count];
                    // Only rows whose PropertyDirection is IN are kept, sorted by PropertyName.
                    // The array allocated on the previous line is discarded because Select returns
                    // its own array.
                    foundRows = dt.Select("PropertyDirection ='IN'", "PropertyName Asc");
                }
                // A method with no input parameters adds nothing to the reply, not even its header
                // or a '|'.
                if (foundRows.Length == 0)
                {
                    _SB.Append("");
                }
                else
                {
                    for (n = 0; n < foundRows.Length; n++)
                    {
                        // The header is written only once, before the first parameter, so it
                        // precedes that method's parameter entries.
                        if (n == 0)
                        {
                            _SB.Append(_items[0] + "~");
                            _SB.Append(_items[1].Replace("]", "") + "~");
                            _SB.Append(_items[2] + ">");
                        }

                        // Each parameter contributes the values of columns 3, 9, 12 and 4, in that
                        // order, each followed by '~', with the last one closed by "~>". For
                        // example, a single parameter gives "A~m~x>v3~v9~v12~v4~>|".
                        _SB.Append(foundRows[n].ItemArray.GetValue(3).ToString() + "~");
                        _SB.Append(foundRows[n].ItemArray.GetValue(9).ToString() + "~");
                        _SB.Append(foundRows[n].ItemArray.GetValue(12).ToString() + "~");
                        _SB.Append(foundRows[n].ItemArray.GetValue(4).ToString() + "~>");
                    }
                    _SB.Append("|");
                }
            }
            catch (Exception ex)
            {
                Logging.WriteToLog(Logging.CategoryType.ReportDesigner, "ObjectDiscovery", "getMethodParameters", ex.Message, Logging.LogType.Error);
                // An error throws away everything built so far and replaces it with the xError
                // text. The loop still continues, though, so blocks for the remaining methods are
                // appended after the error message.
                _SB = new StringBuilder();
                _SB.Remove(0, _SB.Length);
                _SB.Append("xError:" + ex.Message);
            }
            finally
            {
                if (foundRows != null)
                {
                    for (int ii = 0; ii < foundRows.Length; ii++)
                    {
                        foundRows[ii] = null;
                    }
                }
                foundRows = null;
            }
            #endregion
        }
        return _SB;
    }
    #endregion
    #region "GetDataType"
    /// <summary>
    /// This function returns a string representation of an int value
    /// </summary>
    /// <param name="EnumVal"></param>
    /// <returns></returns>
    private string GetDataType(string EnumVal)
    {
        // Any value other than "2" to "6", including null, falls through to the default "Text".
        string _returnValue = "Text";

        switch (EnumVal)
        {
            case "2":
                _returnValue = "Number";
                break;
            case "3":
                _returnValue = "Decimal";
                break;
            case "4":
                _returnValue = "AutoNumber";
                break;
            case "5":
                _returnValue = "YesNo";
                break;
            case "6":
                _returnValue = "DateTime";
                break;
            default:
                break;
        }

        return _returnValue;
    }
    #endregion
    #region "reportSaveAs"
    /// <summary>
    /// This function saves a report as a new name
    /// </summary>
    /// <returns></returns>
    private StringBuilder reportSaveAs()
    {
        int _reID = 0;
        Reporting.ReportWizard _rw = new Reporting.ReportWizard();
        StringBuilder _SB = new StringBuilder();
        bool _exists = false;

        // A CatID of "0" means no category was chosen. In that case the name check is skipped and
        // _exists stays false.
        if (Request.Form["CatID"].ToString() != "0")
        {
            _exists = _rw.validateReport(Request.Form["CatID"].ToString(), Request.Form["ReportName"].ToString(),
                             Request.Form["TreeType"].ToString());
        }

        //if there are none of the names equal to each other
        if (!_exists)
        {
            // With CatID "0" nothing is saved at all, so the reply is 0. The reply is also 0 when
            // the name already exists in the category.
            if (Request.Form["CatID"].ToString() != "0")
            {
                // SaveReportAs is given the source ReportId, the new name and the view option, and
                // it returns the new report's id. saveReport then files that id under the chosen
                // category with the new name.
                _reID = _rw.SaveReportAs(Convert.ToInt32(Request.Form["ReportId"]), Request.Form["ReportName"], Request.Form["viewOption"]);
                _rw.saveReport(Request.Form["CatID"].ToString(), _reID.ToString(), Request.Form["TreeType"].ToString(),
                Request.Form["ReportName"].ToString());
            }
        }

        // The reply is the new report id, or 0 when nothing was saved.
        return _SB.Append(_reID);
    }
    #endregion
    #region "getParameters"
    /// <summary>
    /// This function gets the parameters from the report dataset
    /// This function builds a string that can be read by the calling javascript
    /// before passing the report dataset
    /// </summary>
    /// <returns></returns>
    private StringBuilder getParameters()
    {
        StringBuilder _SB = new StringBuilder();
        XmlDocument _doc = new XmlDocument();

        // Loads the stored report definition for the posted ReportId. If the stored value is
        // empty, a skeleton with no Column elements is loaded instead, and the reply is empty.
        _doc = getDataSet();
        XmlNodeList _subNodeList;
        #region loopParameters
        // Matches Column elements at any depth. Each one becomes "name,guid,method:" followed by
        // its parameter values and a closing '|'. A Column that lacks a Name, GUID or Method child
        // makes SelectSingleNode return null, and the exception escapes this method uncaught.
        XmlNodeList _xNodeList = _doc.SelectNodes("//Column");

        foreach (XmlNode _x in _xNodeList)
        {
            //name of property
            _SB.Append(_x.SelectSingleNode("Name").InnerText.ToString() + ",");

            //guid of soobject
            _SB.Append(_x.SelectSingleNode("GUID").InnerText.ToString() + ",");

            //name of method
            _SB.Append(_x.SelectSingleNode("Method").InnerText.ToString() + ":");

            //parameters
            _subNodeList = _x.ChildNodes[3].ChildNodes;

            //builds a string of all the parameters
            foreach (XmlNode _y in _subNodeList)
            {
                // The parameters are read positionally from the fourth child of the Column, not by
                // element name. Each value is followed by a comma, which gives, for example,
                // "Amount,{guid},List:p1,p2,|".
                _SB.Append(_y.InnerText.ToString() + ",");
            }

            _SB.Append("|");
        }
        #endregion
        return _SB;
    }
    #endregion
    #region "getDataSet"
    /// <summary>
    /// This function gets the report dataset from the database
    /// </summary>
    /// <returns>XmlDocument</returns>
    private XmlDocument getDataSet()
    {
        var _doc = new XmlDocument();
        // Reads from the LocalSqlServer database through the ReportDataSet stored procedure, keyed
        // by the posted ReportId.
        using (var _objConn = new SqlConnection(ConfigurationManager.ConnectionStrings["LocalSqlServer"].ToString()))
        {
            using (var _objCommand = new SqlCommand("ReportDataSet", _objConn))
            {
                _objCommand.Parameters.AddWithValue("@ReportID", Request.Form["ReportId"]);
                _objCommand.CommandType = System.Data.CommandType.StoredProcedure;
                _objConn.Open();
                using (var _objReader = _objCommand.ExecuteReader())
                {
                    // Every row reloads the same document, so when several rows come back the last
                    // one wins. When no rows come back, the document stays empty and callers find
                    // no nodes in it.
                    while (_objReader.Read())
                    {
                        if (_objReader.GetValue(0).ToString() == "")
                        {
                            // A row with an empty definition gets a minimal Tabular report
                            // skeleton, so callers always receive a parseable document.
                            _doc.LoadXml("<Report><ReportInfo><Type>Tabular</Type></ReportInfo></Report>");
                        }
                        else
                        {
                            _doc.LoadXml(_objReader.GetValue(0).ToString());
                        }
                    }
                    _objReader.Close();
                }
                _objConn.Close();
            }
        }
        return _doc;
    }
    #endregion
    #region "getDefaultView"
    /// <summary>
    /// This function retrievs all the parameters of the default method that calls all it's properties
    /// </summary>
    /// <returns>StringBuilder</returns>
    private StringBuilder getDefaultView()
    {
        #region Database Connection
        StringBuilder _SB = new StringBuilder();
        using (var _objConn = new SqlConnection(ConfigurationManager.ConnectionStrings["LocalSqlServer"].ToString()))
        {
            using (var _objCommand = new SqlCommand("ReportDefaultView", _objConn))
            {
                // The default view is looked up by the posted SmartObject GUID through the
                // ReportDefaultView stored procedure.
                _objCommand.Parameters.AddWithValue("@SOGUID", Request.Form["SOGUID"].ToString());
                _objCommand.CommandType = System.Data.CommandType.StoredProcedure;
                _objConn.Open();
                using (SqlDataReader _objReader = _objCommand.ExecuteReader())
                {
                    while (_objReader.Read())
                    {
                        // Each row contributes its first column followed by ':'. buildParameters
                        // adds no text, but it parses the second column as XML, so a malformed or
                        // empty value there throws out of this method, because nothing here
                        // catches it.
                        _SB.Append(_objReader.GetValue(0).ToString() + ":");
                        _SB.Append(buildParameters(_objReader.GetValue(1).ToString()));
                    }
                    _objReader.Close();
                }
            }
            _objConn.Close();
        }
        #endregion
        return _SB;
    }
    #endregion
    #region "buildParameters"
    /// <summary>
    /// This function loads the parameter xml of the default method
    /// and returns an empty string
    /// </summary>
    /// <param name="ParamItems"></param>
    /// <returns></returns>
    private string buildParameters(string ParamItems)
    {
        string returnValue = "";
        XmlDocument doc = new XmlDocument();
        // LoadXml throws XmlException for malformed input and for an empty string, because there
        // is no root element.
        doc.LoadXml(ParamItems);
        return returnValue;
    }
    #endregion
    #region "reportSave"
    /// <summary>
    /// This function saves the content of the report to the database and to the categories on the RHS
    /// </summary>
    /// <returns>StringBuilder</returns>
    private StringBuilder buildXML()
    {
        bool _exists = false;
        int _reportID = 0;
        Reporting.ReportWizard _rw = new Reporting.ReportWizard();
        StringBuilder _returnValue = new StringBuilder();

        // The same rule as in reportSaveAs applies: the duplicate-name check only happens when a
        // real category (not "0") was posted.
        if (Request.Form["CatID"].ToString() != "0")
        {
            _exists = _rw.validateReport(Request.Form["CatID"].ToString(), Request.Form["ReportName"].ToString(),
                                        Request.Form["TreeType"].ToString());
        }

        // When the name is already taken in the category, nothing is written and the reply is 0.
        if (!_exists)
        {
            // Every ToString call below throws if the matching form field was not posted, so the
            // client must send all of these fields.
            _rw.Name = Request.Form["ReportName"].ToString();
            _rw.Owner =  "";
            _rw.publishReport = true;
            _rw.Type =  Request.Form["ReportType"].ToString();
            // Both dates are today's date at midnight, converted to text in the server's current
            // culture.
            _rw.reportCreateDate = DateTime.Today.ToString();
            _rw.reportModifiedDate = DateTime.Today.ToString();
            _rw.Description = Request.Form["ReportDescr"].ToString();
            _rw.dataSet = Request.Form["Dataset"].ToString();
            _rw.reportData = Request.Form["ReportData"].ToString();
            _rw.Filter = Request.Form["Filter"].ToString();
            _rw.filterCondition = Request.Form["FilterCondition"].ToString();
            _rw.Parameter = Request.Form["Parameter"].ToString();
            _rw.ReportRowGrouping = Request.Form["RowGrouping"].ToString();
            _rw.ReportColumnGrouping = Request.Form["ColumnGrouping"].ToString();

            _reportID = Convert.ToInt32(Request.Form["ReportID"]);
            bool newReport = false;

            // The flag is set when a nonzero ReportID was posted, meaning an existing report is
            // being updated. It later triggers the category rename.
            if (_reportID != 0)
            {
                newReport = true;
            }

            // createReportxml receives the posted id (0 or existing) and returns the id that is
            // actually used for the category link and for the reply.
            _reportID = _rw.createReportxml(_reportID, Request.Form["viewOption"].ToString());

            if (Request.Form["CatID"].ToString() != "0")
            {
                _rw.saveReport(Request.Form["CatID"].ToString(), _reportID.ToString(), Request.Form["TreeType"].ToString(),
                _rw.Name);
            }

            // For an existing report filed in a category, the category entry's display name is
            // updated so it matches the possibly changed report name.
            if (newReport)
            {
                if (Request.Form["CatID"].ToString() != "0")
                {
                    CategoryServer _objCategoryServer = null;
                    try
                    {

                        // The connection must be opened before UpdateCategoryDataName is called.
                        // The finally block releases the category server even if opening or
                        // updating fails.
                        _objCategoryServer = new CategoryServer();
                        _objCategoryServer.CreateConnection();
                        _objCategoryServer.Connection.Open(ConnectionClass.GetConnectionString());

                        int _number = _objCategoryServer.UpdateCategoryDataName(_reportID.ToString(), _rw.Name,
                            CategoryServer.dataType.Report);
                    }
                    finally
                    {
                        ConnectionClass.DisposeOfBaseApi(_objCategoryServer);
                    }

                    
                }
            }
        }

        // The reply is the saved report's id, or 0 when the name already existed.
        return _returnValue.Append(_reportID);
    }
    #endregion    
    #region "Object Discovery"
    #region "describeObj"
    /// <summary>
    /// This function compiles a delimited string of the methods and properties
    /// of the main object and of its related objects
    /// </summary>
    /// <returns>StringBuilder</returns>
    private StringBuilder describeObj()
    {
        StringBuilder _SB = new StringBuilder();
        StringBuilder _sbReturn = new StringBuilder();

        SourceCode.Data.SmartObjectsClient.SOCommand _objCommand = null;
        try
        {
            int _i = 0;

            // Each call opens its own SmartObject connection, built from the HostingService and
            // HostingServicePort app settings. A missing port setting converts to 0.
            using (var _objConnection = new SourceCode.Data.SmartObjectsClient.SOConnection(ConnectionClass.GetConnectionString(ConfigurationManager.AppSettings["HostingService"].ToString(), Convert.ToUInt32(ConfigurationManager.AppSettings["HostingServicePort"]))))
            {
                // With level "All", the GetAllRelatedObjects procedure is used with a bound
                // parameter. Otherwise, an exec text is built with @Levels=0, and single quotes in
                // mainObj are doubled so the value stays inside its SQL string literal.
                if (Request.Form["level"].ToString() == "All")
                {
                    _objCommand = new SourceCode.Data.SmartObjectsClient.SOCommand("GetAllRelatedObjects", _objConnection);
                    _objCommand.Parameters.Add(new SourceCode.Data.SmartObjectsClient.SOParameter("@object",
                        Request.Form["mainObj"].ToString()));
                }
                else
                {
                    _objCommand = new SourceCode.Data.SmartObjectsClient.SOCommand("exec GetRelatedObjects @Object = '" +
                        Request.Form["mainObj"].ToString().Replace("'", "''") + "', @Levels=0", _objConnection);
                }
                // Both branches run as stored procedures. The command is created conditionally
                // outside a using block, so the finally below disposes of it.
                _objCommand.CommandType = System.Data.CommandType.StoredProcedure;

                #region getting methods
                using (DataTable dt = new DataTable())
                {
                    using (SourceCode.Data.SmartObjectsClient.SODataAdapter theAdapter = new SourceCode.Data.SmartObjectsClient.SODataAdapter(_objCommand))
                    {
                        theAdapter.Fill(dt);
                    }
                    DataRow[] foundRows;
                    foundRows = new DataRow[dt.Rows.Count];
                    // The related objects are sorted by ObjectName, so the blocks in the reply
                    // come out in name order.
                    foundRows = dt.Select("", "ObjectName Asc");

                    // The first block is for the main object: "methods:properties|". getMethods
                    // has to run first because it sets _defaultMethod, which getObjProperties then
                    // reads. Later getMethods calls for related objects may overwrite
                    // _defaultMethod again, but only after it has already been used.
                    _SB.Append(getMethods(Request.Form["mainObj"].ToString()) + ":");
                    _SB.Append(getObjProperties().ToString());
                    _SB.Append("|");

                    //appends only the guids and name for each related schema to be returned
                    string _GetMe = "";
                    List<Guid> guids = new List<Guid>();
                    for (_i = 0; _i < foundRows.Length; _i++)
                    {
                        // Column 3 must hold a GUID string. Any other value throws
                        // FormatException, and the whole reply becomes an xError.
                        Guid g = new Guid(foundRows[_i].ItemArray[3].ToString());
                        // A row is skipped as a duplicate only when its GUID was already seen and
                        // its column 4 is non-empty. Rows with an empty column 4 are processed
                        // again even when their GUID repeats.
                        if (guids.Count > 0 && !string.IsNullOrEmpty(foundRows[_i].ItemArray[4].ToString()) && guids.Contains(g))
                        {
                            continue;
                        }
                        // An object whose method discovery returns nothing is left out of the
                        // reply. An xError string from getMethods is not empty, so it is appended
                        // like a normal method list.
                        _GetMe = getMethods(foundRows[_i].ItemArray[3].ToString());
                        if (_GetMe != "")
                        {
                            _SB.Append(_GetMe + ":");
                            // Each related object block reads "methods:name:guid|". For example,
                            // "List~DefaultList,:Orders:{guid}|".
                            _SB.Append(foundRows[_i].ItemArray[2].ToString() + ":" + foundRows[_i].ItemArray[3].ToString());
                            _SB.Append("|");
                        }

                        guids.Add(g);
                    }
                }


                #endregion

            }
        }
        catch (Exception ex)
        {
            Logging.WriteToLog(Logging.CategoryType.ReportDesigner, "ObjectDiscovery", "describeObj", ex.Message, Logging.LogType.Error);
            // Any failure discards the partly built reply and returns only the xError text.
            _SB = new StringBuilder();
            _SB.Remove(0, _SB.Length);
            _SB.Append("xError:" + ex.Message);
        }
        finally
        {
            if(_objCommand != null)
                _objCommand.Dispose();
        }
        return _SB;
    }
    #endregion
    #region "getMethods"
    /// <summary>
    /// This function returns all the methods of an SmartObject
    /// </summary>
    /// <param name="soObjectName"></param>
    /// <returns></returns>
    private string getMethods(string soObjectName)
    {
        StringBuilder _SB = new StringBuilder();

        try
        {
            using (var _objConnection = new SourceCode.Data.SmartObjectsClient.SOConnection(ConnectionClass.GetConnectionString(ConfigurationManager.AppSettings["HostingService"].ToString(), Convert.ToUInt32(ConfigurationManager.AppSettings["HostingServicePort"]))))
            {
                using (SourceCode.Data.SmartObjectsClient.SOCommand _objCommand = _objConnection.CreateCommand())
                {
                    char[] _delimiters = { '.' };
                    // Uses the client's method-discovery system command for the given object,
                    // which can be a name or a GUID string, instead of a named procedure.
                    _objCommand.SystemCommand = SourceCode.Data.SmartObjectsClient.SOCommand.SOCommandType.SODiscoverMethods;
                    _objCommand.Parameters.Add(new SourceCode.Data.SmartObjectsClient.SOParameter("@object", soObjectName));

                    _objCommand.CommandType = System.Data.CommandType.StoredProcedure;
                    string[] _itemTmp;

                    using (SourceCode.Data.SmartObjectsClient.SODataReader objReader = _objCommand.ExecuteReader())
                    {
                        while (objReader.Read())
                        {
                            // Column 2 is split on '.'. The second part, with ']' removed, is the
                            // method name, so "A.B]" yields "B". A value without a '.' makes index
                            // 1 throw, and the reply becomes xError.
                            _itemTmp = objReader.GetValue(2).ToString().Split(_delimiters);
                            // Each method is written as "name~type," with a trailing comma, so the
                            // list always ends in ','.
                            _SB.Append(_itemTmp[1].ToString().Replace("]", "") + "~" + objReader.GetValue(3).ToString() + ",");

                            // When several methods are of type DefaultList, the last one read
                            // wins.
                            if (objReader.GetValue(3).ToString() == "DefaultList")
                            {
                                _defaultMethod = _itemTmp[1].ToString().Replace("]", "");
                            }
                        }
                        objReader.Close();
                    }
                }
                _objConnection.Close();
            }
        }
        catch (Exception ex)
        {
            Logging.WriteToLog(Logging.CategoryType.ReportDesigner, "ObjectDiscovery", "getMethods", ex.Message, Logging.LogType.Error);
            // An error replaces the partial list with the xError text, and the caller treats that
            // text as the method list.
            _SB = new StringBuilder();
            _SB.Remove(0, _SB.Length);
            _SB.Append("xError:" + ex.Message);
        }

        return _SB.ToString();
    }
    #endregion
    #region "GetPropertiesList"
    /// <summary>
    /// This function gathers a list of properties from all the related entities of the main entity
    /// </summary>
    /// <returns>StringBuilder</returns>
    private StringBuilder GetPropertiesList()
    {
        StringBuilder _SB = new StringBuilder();
        try
        {
            int i = 0;
            int m = 0;
            char[] _null = { ':' };
            char[] _null1 = { '~' };
            // ObjectList holds ':'-separated "object~method" pairs. The last element is skipped
            // because the string ends with ':', so "A~m:B~n:" processes A and B.
            string[] splitXML = Request.Form["ObjectList"].ToString().Split(_null);
            string[] innerXML;

            for (m = 0; m < (splitXML.Length - 1); m++)
            {
                innerXML = splitXML[m].Split(_null1);
                DataRow[] foundRows = null;
                using (var _objConnection = new SourceCode.Data.SmartObjectsClient.SOConnection(ConnectionClass.GetConnectionString(ConfigurationManager.AppSettings["HostingService"].ToString(), Convert.ToUInt32(ConfigurationManager.AppSettings["HostingServicePort"])))) 
                {
                    using (SourceCode.Data.SmartObjectsClient.SOCommand _objCommand = new SourceCode.Data.SmartObjectsClient.SOCommand(SourceCode.Data.SmartObjectsClient.SOCommand.SOCommandType.SOProcedure.ToString(), _objConnection)) 
                    {
                        // Every pair is queried separately on its own connection, as
                        // "object.method" with ']' stripped from the method part.
                        _objCommand.Parameters.Add(new SourceCode.Data.SmartObjectsClient.SOParameter("@method", innerXML[0] + "." + innerXML[1].Replace("]", "")));
                        _objCommand.CommandType = System.Data.CommandType.StoredProcedure;
                        using (DataTable dt = new DataTable()) 
                        {
                            using (SourceCode.Data.SmartObjectsClient.SODataAdapter theAdapter = new SourceCode.Data.SmartObjectsClient.SODataAdapter(_objCommand)) 
                            {
                                theAdapter.Fill(dt);
                            }
                            foundRows = new DataRow[dt.Rows.Count];
                            // Only output properties are kept (direction OUT or IN/OUT), sorted by
                            // PropertyName.
                            foundRows = dt.Select("PropertyDirection ='OUT' or PropertyDirection ='IN/OUT'", "PropertyName Asc");
                        }
                    }
                    _objConnection.Close();
                }

                // Each property becomes "object,v3,v9,v4:". The '|' after the loop is added even
                // when an object has no output properties, so the number of '|'-separated blocks
                // matches the number of pairs processed.
                for (i = 0; i < foundRows.Length; i++)
                {
                    _SB.Append(innerXML[0] + ",");
                    _SB.Append(foundRows[i].ItemArray.GetValue(3).ToString() + ",");
                    _SB.Append(foundRows[i].ItemArray.GetValue(9).ToString() + ",");
                    _SB.Append(foundRows[i].ItemArray.GetValue(4).ToString() + ":");
                }
                _SB.Append("|");
            }
        }
        catch (Exception ex)
        {
            // The try surrounds the whole loop, so the first failure stops processing and the
            // reply is only the xError text.
            Logging.WriteToLog(Logging.CategoryType.ReportDesigner, "ObjectDiscovery", "GetPropertyList", ex.Message, Logging.LogType.Error);
            _SB = new StringBuilder();
            _SB.Remove(0, _SB.Length);
            _SB.Append("xError:" + ex.Message);
        }
        return _SB;
    }
    #endregion
    #region getObjProperties
    /// <summary>
    /// This function compiles a delimited string containing the properties of an SmartObject
    /// </summary>
    /// <returns>StringBuilder</returns>
    private StringBuilder getObjProperties()
    {
        StringBuilder _SB = new StringBuilder();

        try
        {
            int i = 0;
            DataRow[] foundRows  = null;
            
            using (var _objConnection = new SourceCode.Data.SmartObjectsClient.SOConnection(ConnectionClass.GetConnectionString(ConfigurationManager.AppSettings["HostingService"].ToString(), Convert.ToUInt32(ConfigurationManager.AppSettings["HostingServicePort"]))))
            {
                using(SourceCode.Data.SmartObjectsClient.SOCommand _objCommand = new SourceCode.Data.SmartObjectsClient.SOCommand(SourceCode.Data.SmartObjectsClient.SOCommand.SOCommandType.SOProcedure.ToString(), _objConnection))
                {
                    // Queries the main object with _defaultMethod, which is either the posted
                    // Method or the last DefaultList method that getMethods found on this request.
                    _objCommand.Parameters.Add(new SourceCode.Data.SmartObjectsClient.SOParameter("@method", Request.Form["mainObj"].ToString() + "." + _defaultMethod.Replace("]", "")));

                    _objCommand.CommandType = System.Data.CommandType.StoredProcedure;
                    
                    using (DataTable dt = new DataTable())
                    {
                        using (SourceCode.Data.SmartObjectsClient.SODataAdapter theAdapter = new SourceCode.Data.SmartObjectsClient.SODataAdapter(_objCommand))
                        {
                            theAdapter.Fill(dt);
                        }
                        foundRows = new DataRow[dt.Rows.Count];
                        // As in GetPropertiesList, only OUT and IN/OUT properties are kept, sorted
                        // by PropertyName.
                        foundRows = dt.Select("PropertyDirection ='OUT' or PropertyDirection ='IN/OUT'", "PropertyName Asc");
                    }
                }
                _objConnection.Close();
            }
            for (i = 0; i < foundRows.Length; i++)
            {
                // The object name is lower-cased here, so these entries do not carry the object
                // name exactly as it was posted.
                _SB.Append(Request.Form["mainObj"].ToString().ToLower() + ",");
                _SB.Append(foundRows[i].ItemArray.GetValue(3).ToString() + ",");
                _SB.Append(foundRows[i].ItemArray.GetValue(9).ToString() + ",");
                // ':' inside column 4 is replaced with '_' because ':' ends each entry, and
                // describeObj also uses ':' to separate the methods from the properties. For
                // example, "a:b" becomes "a_b".
                _SB.Append(foundRows[i].ItemArray.GetValue(4).ToString().Replace(":", "_") + ":");
            }
        }
        catch (Exception ex)
        {
            Logging.WriteToLog(Logging.CategoryType.ReportDesigner, "ObjectDiscovery", "getObjProperties", ex.Message, Logging.LogType.Error);
            _SB = new StringBuilder();
            _SB.Remove(0, _SB.Length);
            _SB.Append("xError:" + ex.Message);
        }
        return _SB;
    }
    #endregion
    #endregion
    #region "reportSaveFromRSS"
    /// <summary>
    /// This function saves all the reports that are checked, from the previous screen.
    /// </summary>
    /// <returns></returns>
    private StringBuilder reportSaveFromRSS()
    {
        bool _exists = false;
        int _reportID = 0;
        Reporting.ReportWizard _rw = new Reporting.ReportWizard();
        StringBuilder _returnValue = new StringBuilder();
        string _Reports = Request.Form["ReportsXML"];
        XmlDocument _xDoc = new XmlDocument();
        // With no resolver, the parser does not fetch external DTDs or entities referenced by the
        // posted XML.
        _xDoc.XmlResolver = null;
        _xDoc.LoadXml(_Reports);

        // The posted text must begin directly with the container element, and each child of it
        // describes one report. A non-element child makes the 'as' cast return null, and
        // GetAttribute then throws.
        for (int i = 0; i < _xDoc.FirstChild.ChildNodes.Count; i++)
        {
            XmlElement id = _xDoc.FirstChild.ChildNodes[i] as XmlElement;
            string _catID = id.GetAttribute("categoryID");
            string _name = id.GetAttribute("reportName");
            string _descr = id.GetAttribute("reportDescription");
            string _path = id.GetAttribute("reportPath");

            // Both values are reset for each report because the same ReportWizard instance and the
            // same variables are reused across iterations.
            _exists = false;
            _reportID = 0;
            // A categoryID of "0" always takes the new-report path, because no name check is made.
            if (_catID != "0")
            {
                _exists = _rw.validateReport(_catID, _name, Request.Form["TreeType"].ToString());
            }
            if (!_exists)
            {
                _rw.Name = _name;
                _rw.Owner =  "";
                _rw.publishReport = true;
                _rw.reportCreateDate = DateTime.Today.ToString();
                _rw.reportModifiedDate = DateTime.Today.ToString();
                _rw.Description = _descr;
                _rw.RSSPath = _path;

                // saveReportRSS without an id creates a new report that points to the
                // report-server path and returns its id.
                _reportID = _rw.saveReportRSS();

                if (_catID != "0")
                {
                    _rw.saveReport(_catID, _reportID.ToString(), Request.Form["TreeType"].ToString(),
                    _name);
                }
                // Each saved report adds "id|" to the reply, in the order of the XML.
                _returnValue.Append((_reportID) + "|");
            }

            else
            {
                _rw.Name = _name;
                _rw.Owner =  "";
                _rw.publishReport = true;
                _rw.reportCreateDate = DateTime.Today.ToString();
                _rw.reportModifiedDate = DateTime.Today.ToString();
                _rw.Description = _descr;
                _rw.RSSPath = _path;
                // The name is already taken, so the existing report's id is looked up and that
                // report is overwritten with the new path and description.
                _reportID = _rw.getReportIDinCategory(_catID, _name, Request.Form["TreeType"].ToString());

                // If the lookup does not find a positive id, nothing is appended. The reply can
                // therefore list fewer ids than the number of reports posted.
                if (_reportID > 0)
                {
                    _reportID = _rw.saveReportRSS(_reportID);

                    _returnValue.Append((_reportID) + "|");
                }
            }
        }


        return _returnValue;
    }
    #endregion
    #region "validateReportInCategory"
    /// <summary>
    /// This function validates whether a reportName already exists in a given category
    /// </summary>
    /// <returns>StringBuilder</returns>
    public StringBuilder validateReportInCategory()
    {
        bool _return = false;
        StringBuilder _SB = new StringBuilder();
        string _CatID = Request.Form["CatID"];
        string _RepName = Request.Form["reportName"];
        Reporting.ReportWizard _rw = new Reporting.ReportWizard();

        // A CatID of "0" skips the lookup, so the reply is "false".
        if (_CatID != "0")
        {
            _return = _rw.validateReport(_CatID, _RepName, Request.Form["TreeType"].ToString());            
        }

        // The lower-cased reply is either "true" or "false".
        return _SB.Append(_return.ToString().ToLower());
    }
    #endregion
    #region "buildReportListFromRSS"
    /// <summary>
    /// This function builds a list of reports from the report server
    /// </summary>
    /// <returns>string</returns>
    private StringBuilder buildReportListFromRSS()
    {
        StringBuilder _SB = new StringBuilder();

        try
        {
            rptService.ReportingService2005 _rsAGQuery = new rptService.ReportingService2005();
            rptExService.ReportExecutionService _rpexQuery = new rptExService.ReportExecutionService();

            // Both proxies authenticate with the credentials of the identity the page is running
            // under.
            _rsAGQuery.Credentials = System.Net.CredentialCache.DefaultCredentials;
            _rpexQuery.Credentials = System.Net.CredentialCache.DefaultCredentials;

            // The endpoints are built from the ReportServer app setting. An unusable value
            // surfaces as UriFormatException and is answered below with a fixed message.
            _rsAGQuery.Url = ConfigurationManager.AppSettings["ReportServer"].ToString() + "/ReportService2005.asmx";
            _rpexQuery.Url = ConfigurationManager.AppSettings["ReportServer"].ToString() + "/ReportExecution2005.asmx";

            rptService.CatalogItem[] catalogItems = new rptService.CatalogItem[0];

            // Fetches every catalog item under the root in one recursive call. The tree below is
            // then built from this flat list.
            catalogItems = _rsAGQuery.ListChildren(@"/", true);

            string _str = "";

            _str = "<categories>";
            // The root filter is the empty string because a top-level folder such as "/Sales" has
            // the text before its last '/' as its parent, which is "".
            _str += buildChildCategories(catalogItems, "", 0);
            _str += "</categories>";

            XmlDocument xDoc = new XmlDocument();
            XsltArgumentList xArgs = new XsltArgumentList();

            // These parameters feed the ServicesTree stylesheet: pixel indents and widths,
            // localized alt texts, the tree id and the relative image path.
            xArgs.AddParam("ImgIndent", "", 25);
            xArgs.AddParam("imgIncrement", "", 25);
            xArgs.AddParam("nameIncrement", "", 25);
            xArgs.AddParam("nameWidth", "", 87);
            xArgs.AddParam("childNameWidth", "", 83);
            xArgs.AddParam("callType", "", "root");
            xArgs.AddParam("treeID", "", "treeID");
            xArgs.AddParam("loc_expandCat", "", Resources.SmartObjects.expandCatAlt);
            xArgs.AddParam("loc_collapseCat", "", Resources.SmartObjects.collapseCatAlt);
            xArgs.AddParam("loc_selectSO", "", Resources.SmartObjects.selectSOAlt);
            xArgs.AddParam("imagePath", "", "../");

            xDoc.LoadXml(_str);

            // A stylesheet failure is logged inside WriteXslToString and yields an empty string,
            // so the reply can be empty without an error message.
            _str = WriteXslToString(xDoc, typeof(global::SourceCode.WorkSpace.Web.Xslt.ServicesTree), xArgs);

            _rsAGQuery.Dispose();
            _rpexQuery.Dispose();

            return _SB.Append(_str);
        }
        catch (System.Web.Services.Protocols.SoapException SoapEx)
        {
            // SOAP faults from the report server carry an ErrorCode element in the report-server
            // namespace inside Detail. The rsOperationNotSupportedSharePointMode code gets a fixed
            // explanatory message, and any other fault returns the SOAP message.
            XmlNamespaceManager xmlnsManager = new XmlNamespaceManager(SoapEx.Detail.OwnerDocument.NameTable);
            xmlnsManager.AddNamespace("rs", "http://www.microsoft.com/sql/reportingservices");

            XmlNode detailNode = SoapEx.Detail.SelectSingleNode("rs:ErrorCode", xmlnsManager);
            if (detailNode != null && detailNode.InnerText == "rsOperationNotSupportedSharePointMode")
                return _SB.Append("Import from Reporting Services is not supported on a report server that is configured to run in SharePoint integrated mode.");

            return _SB.Append(SoapEx.Message);
        }
        catch (System.UriFormatException)
        {
            return _SB.Append("Either K2 Reports has not been installed or the installation has not been configured correctly, please refer to your administrator.");
        }
        catch (Exception ex)
        {
            return _SB.Append(ex.Message);
        }
    }
    #endregion
    #region "buildChildCategories"
    /// <summary>
    /// This function recursively builds the child categories.
    /// </summary>
    /// <param name="items"> The catalogItems List of all categories and reports </param>
    /// <param name="currentName">The Path of the Current Category</param>
    /// <returns></returns>
    private string buildChildCategories(rptService.CatalogItem[] items, string currentName, int i)
    {
        string returnValue = "";
        string _st = "";
        string name = "";

        foreach (rptService.CatalogItem ci in items)
        {
            if (ci.Type == rptService.ItemTypeEnum.Folder)
            {
                // The parent path is everything before the last '/', so "/A/B" has the parent
                // "/A". Only folders directly under currentName are emitted at this level.
                if (ci.Path.Substring(0, ci.Path.LastIndexOf('/')) == currentName)
                {
                    // A hidden folder is skipped together with everything beneath it, because
                    // recursion only continues through folders that are emitted.
                    if (ci.Hidden == false)
                    {
                        _st = ci.Path;
                        name = _st.Substring(_st.LastIndexOf('/') + 1);
                        // wizard always contains hidden category and this is not required -> lets not include it
                        if (!(string.Equals(name, "hidden", StringComparison.OrdinalIgnoreCase)))
                        {
                            // The folder name is escaped before it is placed in attributes and
                            // text. It serves as both the name and the id, so ids are unique only
                            // among sibling folders.
                            string xmlName = System.Security.SecurityElement.Escape(name);
                            returnValue += "<category name=\"" + xmlName + "\" id=\"" + xmlName + "\">";
                            returnValue += "<metadata>";
                            returnValue += "<display><displayname>" + xmlName + "</displayname></display>";
                            returnValue += "</metadata>";
                            // The recursion rescans the whole item list at every level. Subfolders
                            // are emitted before the folder's own reports.
                            returnValue += buildChildCategories(items, _st, i);
                            returnValue += "<objects>";
                            returnValue += buildChildReports(items, _st, i);
                            returnValue += "</objects>";
                            returnValue += "</category>";
                        }
                    }
                }
            }
        }
        return returnValue;
    }
    #endregion
    #region "buildChildReports"
    /// <summary>
    /// This function builds the list of all reports in a category.
    /// </summary>
    /// <param name="items"></param>
    /// <param name="currentName"></param>
    /// <returns></returns>
    private string buildChildReports(rptService.CatalogItem[] items, string currentName, int i)
    {
        string returnValue = "";
        foreach (rptService.CatalogItem ci in items)
        {
            if (ci.Type == rptService.ItemTypeEnum.Report)
            {
                if (!(ci.Hidden))
                {
                    // Only reports whose parent path equals currentName are included, so each
                    // report appears under exactly one folder.
                    if (ci.Path.Substring(0, ci.Path.LastIndexOf('/')) == currentName)
                    {
                        // i is passed by value, so numbering restarts in every folder. Called with
                        // 0, the reports in a folder get ids 1, 2, 3, and these ids are unique
                        // only within that folder.
                        i++;
                        // The name, path and description are escaped because they are placed
                        // inside quoted XML attributes and text.
                        returnValue += "<object objectname=\"" + System.Security.SecurityElement.Escape(ci.Name) + "\" id=\"" + i.ToString() + "\" path=\"" + System.Security.SecurityElement.Escape(ci.Path) + "\" description=\"" + System.Security.SecurityElement.Escape(ci.Description) + "\">";
                        returnValue += "<metadata>";
                        returnValue += "<display><displayname>" + System.Security.SecurityElement.Escape(ci.Name) + "</displayname></display>";
                        returnValue += "</metadata>";
                        returnValue += "</object>";
                    }
                }
            }
        }
        return returnValue;
    }
    #endregion
    #region "WriteXslToString"
    /// <summary>
    /// This function applies the xsl to a xml doc
    /// </summary>
    /// <param name="xdoc"></param>
    /// <param name="xsltType"></param>
    /// <returns></returns>
    string WriteXslToString(XmlDocument xdoc, Type xsltType, XsltArgumentList arguments)
    {
        StringBuilder sb = new StringBuilder();
        try
        {
            XslCompiledTransform _objTransform = new XslCompiledTransform();
            // The stylesheet is loaded from a compiled type rather than from a file.
            _objTransform.Load(xsltType);
            StringWriter _sw = new StringWriter(sb);
            _objTransform.Transform(xdoc, arguments, _sw);
            _sw.Flush();
        }
        catch (Exception ex)
        {
            // Errors are logged under the PageDesigner category and are not rethrown. The caller
            // receives whatever had been written before the failure, usually an empty string.
            Logging.WriteToLog(Logging.CategoryType.PageDesigner, "ReportWizard_AjaxCall", "WriteXslToString", ex.Message, Logging.LogType.Error);
        }
        return sb.ToString();
    }
    #endregion
    #region "validateURL"
    /// <summary>
    /// This function sees if a URL is valid, this is to do with the Jump to URL
    /// </summary>
    /// <returns></returns>
    private StringBuilder validateURL()
    {
        string _url = Request.Form["URL"];
        bool _valid = false;
        StringBuilder _SB = new StringBuilder();

        try
        {
            // A URL that is null or malformed throws and is caught by the outer catch. A scheme
            // that is not HTTP makes the 'as' cast return null, the next line throws, and the same
            // catch applies. All of these cases reply "false".
            HttpWebRequest _request = WebRequest.Create(_url) as HttpWebRequest;
            _request.UseDefaultCredentials = true;
            HttpWebResponse _response = null;
            try
            {
                // GetResponse throws WebException for connection failures and for error statuses
                // such as 404 or 500, and any such exception ends the call with "false".
                _response = _request.GetResponse() as HttpWebResponse;
            }
            catch (WebException)
            {
                _SB.Append(_valid.ToString().ToLower());
                return _SB;
            }
            // Redirects are followed by default, so the final status is what gets checked. Only
            // 200 counts as valid, so a 204, for example, still replies "false".
            if (_response.StatusCode == HttpStatusCode.OK)
            {
                _valid = true;
            }
        }
        catch
        {
            _valid = false;
        }
        // The reply is always lower-case "true" or "false".
        _SB.Append(_valid.ToString().ToLower());
        return _SB;
    }
    #endregion
    #region "FilterAppearsValid"
    /// <summary>
    /// This function determines if a filter statement contains any SQL Injection attempt, 
    /// only filters that can be used to filter these results are input
    /// </summary>
    /// <returns></returns>
    private bool FilterAppearsValid(string filter)
    {
        // The whole string must be built only from the words AND, OR and NOT (in any case),
        // digits, parentheses and whitespace. "1 and (2 OR 3)" matches, while "1=1" fails because
        // of '='. An empty string fails because at least one token is required.
        Regex re = new Regex(@"^(AND|OR|NOT|[0-9()\s])+$", RegexOptions.Compiled | RegexOptions.IgnoreCase);
        return re.IsMatch(filter);
    }
    #endregion
    #region "parseFilterValues"
    /// <summary>
    /// This function will be called to parse the filter values, and ensure a valid
    /// filter has been inputted
    /// </summary>
    /// <returns></returns>
    private StringBuilder parseFilterValues()
    {
        Reporting.ReportWizard _objReportWiz = new Reporting.ReportWizard();
        string _filCond = Request.Form["filterCond"];
        string _valid = String.Empty;
        StringBuilder _SB = new StringBuilder();

        //SQL Injection injected protection
        if (FilterAppearsValid(_filCond))
        {
            // counter comes from the client. A missing or non-numeric value makes int.Parse throw,
            // and nothing here catches it.
            int _counter = int.Parse(Request.Form["counter"]);
            string _query = "select * from ReportFilterConditionParse where ";
            string _replaceString = "";
            // Every condition number from 1 to counter-1 that appears in the text is rewritten as
            // a comparison of that column with itself. For example, "1 AND 2" with counter 3
            // becomes "[1] = [1] AND [2] = [2]", so the database only needs to accept the shape of
            // the expression.
            for (int i = 1; i < _counter; i++)
            {
                if (_filCond.ToString().Contains(i.ToString()))
                {
                    _replaceString = _filCond.Replace(i.ToString(), "[" + i.ToString() + "] = [" + i.ToString() + "]");
                    _filCond = _replaceString;
                }
            }
            _query += _filCond;

            // The rewritten WHERE clause is run against ReportFilterConditionParse. An empty
            // return value from verifyFilterConditions is treated as success.
            _valid = _objReportWiz.verifyFilterConditions(_query);
        }
        else
        {
            // Text that fails the pattern check is never sent to the database, and the reply is
            // the localized SpecifyValidFilter message.
            _valid = (string)GetGlobalResourceObject("ReportWizard", "SpecifyValidFilter");
        }

        // The reply is therefore either "true" or a message that explains why the filter was
        // rejected.
        if (_valid.Length == 0)
        {
            _valid = "true";
        }

        _SB.Append(_valid);
        return _SB;
    }
    #endregion

    #region "checkForIntegratedMode"

    private StringBuilder checkForIntegratedMode()
    {
        StringBuilder _sb = new StringBuilder();
        try
        {
            rptService.ReportingService2005 _rsAGQuery = new rptService.ReportingService2005();
            _rsAGQuery.Credentials = System.Net.CredentialCache.DefaultCredentials;
            _rsAGQuery.Url = ConfigurationManager.AppSettings["ReportServer"].ToString() + "/ReportService2005.asmx";
            rptService.CatalogItem[] catalogItems = new rptService.CatalogItem[0];
            // Listing the catalog is used only as a probe. If it succeeds, the reply is empty,
            // which means the server is usable.
            catalogItems = _rsAGQuery.ListChildren(@"/", true);
            return _sb;
        }
        catch (System.Web.Services.Protocols.SoapException SoapEx)
        {
            XmlNamespaceManager xmlnsManager = new XmlNamespaceManager(SoapEx.Detail.OwnerDocument.NameTable);
            xmlnsManager.AddNamespace("rs", "http://www.microsoft.com/sql/reportingservices");

            // The server's own message is preferred. When the error code is
            // rsOperationNotSupportedSharePointMode, a localized ReportDesigner message is
            // returned instead.
            XmlNode detailMessageNode = SoapEx.Detail.SelectSingleNode("rs:Message", xmlnsManager);
            XmlNode detailErrorNode = SoapEx.Detail.SelectSingleNode("rs:ErrorCode", xmlnsManager);

            if (detailMessageNode != null && !string.IsNullOrEmpty(detailMessageNode.InnerText))
            {
                if (detailErrorNode != null && detailErrorNode.InnerText == "rsOperationNotSupportedSharePointMode")
                    return _sb.Append(GetGlobalResourceObject("ReportDesigner", "locReportDesignerCheckIntegratedModeErrorMessage"));
                return _sb.Append(detailMessageNode.InnerText);
            }
            // When the fault detail has no message element, the reply falls back to the SOAP
            // exception's message.
            return _sb.Append(SoapEx.Message);
        }
        catch (System.UriFormatException)
        {
            // A malformed ReportServer setting produces the same fixed installation message as in
            // buildReportListFromRSS.
            return _sb.Append("Either K2 Reports has not been installed or the installation has not been configured correctly, please refer to your administrator.");
        }
        catch (Exception ex)
        {
            return _sb.Append(ex.Message);
        }
    }

    #endregion
}
