/*
 * Code-behind for the report wizard page. It checks the user's permission, registers the wizard
 * scripts, builds the publish panel and the seven-step tree, and in edit mode loads a report's
 * XML. Each XML section is flattened into a delimited string and stored in a hidden field for the
 * client scripts. Within a string, "~" separates values, ":" or ">" separates groups of values,
 * and "|" ends each record. getRptDataSet sets the defaultObject field as a side effect, and
 * Page_Load reads that field afterwards, so the order of the getter calls matters. Category ids
 * come from the category server and fall back to "0" on any failure.
 */
using System;
using System.Text;
using System.Data;

using System.Configuration;
using System.Security.Principal;

using System.Web;
using System.Web.Caching;
using System.Web.Configuration;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Web.Script.Serialization;
using System.Web.Security;
using System.Xml;
using System.Xml.Xsl;
using System.Xml.XPath;

using Microsoft.Reporting.WebForms;
using Microsoft.XmlDiffPatch;
using wizardControls;
using SourceCode.SmartObjects.Services.Management.SvcMgmt4004;
using SourceCode.SmartObjects.Services.Management.SvcMgmtSmartObject;
using SourceCode.SmartObjects.Authoring;
using SourceCode.SmartObjects.Management;
using SourceCode.SmartObjects.Client;
using SourceCode.Categories.Client;
using SourceCode.Data.SmartObjectsClient;
using ReportingServices;
 
public partial class ReportDesigner_ReportWizard_WizardPage : BaseForm {
    /// <summary>
    /// Set only inside getRptDataSet's loop. It stays Guid.Empty when the DataSet has no child
    /// nodes or no report was loaded, and Page_Load then writes "0" to the hidden fields.
    /// </summary>
    Guid defaultObject;
    protected override void OnPreInit(EventArgs e)
    {
        // These three settings stop browsers and proxies from reusing a cached copy, so each visit
        // reloads the current report state.
        Response.CacheControl = "no-cache";
        Response.AddHeader("Pragma", "no-cache");
        Response.Expires = -1;
        TransformResourceToJSVar("ReportWizard",true)
;
    }
    protected void Page_Load(object sender, EventArgs e) {
        SourceCode.WorkSpace.Web.ApplicationFramework.ApplicationFramework objAF = new SourceCode.WorkSpace.Web.ApplicationFramework.ApplicationFramework();
        bool permitted = false;
        try {
            // A missing session user causes a NullReferenceException here. It is caught and
            // logged, permitted stays false, and the user is redirected.
            permitted = objAF.ActionVerifyPermissions(Session["_globalUser"].ToString(),
                "","../ReportDesigner/ReportLandingPage.aspx");
        }
        catch(Exception ex) {
            Logging.WriteToLog(Logging.CategoryType.Application,"Report Landing","Verify Permissions",ex.Message, Logging.LogType.Error);
        }
        finally {
            objAF=null;
        }
        if (!permitted) {
            // Passing true ends the response, so nothing below runs for a user without permission.
            Response.Redirect("../../Error.aspx", true);
        }
        ClientScriptManager CSM = this.Page.ClientScript;
        Reporting.ReportWizard objReportwizard = new Reporting.ReportWizard();
        // Appending FileVersion to each script URL changes the URL whenever the version changes,
        // so browsers fetch the new script instead of a cached copy.
        CSM.RegisterClientScriptInclude("WizardScript", "../../Script/ReportWizard.js?v=" + SourceCode.WorkSpace.Web.Common.FileVersion);
        CSM.RegisterClientScriptInclude("Generic", "../../Script/Generic.js?v=" + SourceCode.WorkSpace.Web.Common.FileVersion);
        CSM.RegisterClientScriptInclude("Calendar", "../../Script/ReportCalendar.js?v=" + SourceCode.WorkSpace.Web.Common.FileVersion);
        CSM.RegisterClientScriptInclude("DateFunctions", "../../Script/DateScript.js?v=" + SourceCode.WorkSpace.Web.Common.FileVersion);
        CSM.RegisterClientScriptInclude("Toolbar", "../../Script/ReportDesignerToolbar.js?v=" + SourceCode.WorkSpace.Web.Common.FileVersion);
        CSM.RegisterClientScriptInclude("format", "../../Script/ReportFormat.js?v=" + SourceCode.WorkSpace.Web.Common.FileVersion);
        FinYearMonth.Value = System.Configuration.ConfigurationManager.AppSettings["FinYearMonth"].ToString();
        // The step tree and publish panel are built on every request, before and independent of
        // whether a report is being edited.
        LoadStepWizard();
        string filterText;
		filterText = "";
        // A ReportId means an existing report is edited or previewed. Without one, every hidden
        // field is reset to empty or "0".
        if (Request.QueryString["ReportId"] != null) {
            XmlDocument XMLReportDoc = new XmlDocument();
            if (Request.QueryString["viewOption"] != null) {
                // Only the exact value "Preview" loads the preview XML. Any other viewOption, or
                // none, loads the saved report XML. Convert.ToInt32 throws FormatException for a
                // non-numeric id.
                if (Request.QueryString["viewOption"] == "Preview") {
                     XMLReportDoc = objReportwizard.getPreviewXML(Convert.ToInt32(Request.QueryString["ReportId"]));
                }
                else
                {
                    XMLReportDoc = objReportwizard.getReportXML(Convert.ToInt32(Request.QueryString["ReportId"]));
                }

            }
            else {
                XMLReportDoc = objReportwizard.getReportXML(Convert.ToInt32(Request.QueryString["ReportId"]));
            }
                // Each getter indexes the node list at [0], so the Report element must contain
                // every one of these sections.
                ReportInfo.Value = getRptInfo(XMLReportDoc.SelectNodes("Report/ReportInfo"));
                // This must run before the defaultObject check below, because this call is what
                // assigns defaultObject.
                RptDataset.Value = getRptDataSet(XMLReportDoc.SelectNodes("Report/DataSet"));
                RptData.Value = getReportData(XMLReportDoc.SelectNodes("Report/ReportData"));
                RptRowGroupData.Value = getReportRowData(XMLReportDoc.SelectNodes("Report/RowGrouping"));
                RptColumnGroups.Value= getReportColummnData(XMLReportDoc.SelectNodes("Report/ColumnGrouping"));
                // The brackets are stripped in two passes. For example, "[A] AND [B]" becomes "A
                // AND B".
                filterText = XMLReportDoc.SelectSingleNode("Report/FilterCondition").InnerText.Replace("[", "");
                FilterCondition.Value = filterText.Replace("]", "");
                RptFilter.Value = getFilter(XMLReportDoc.SelectNodes("Report/Filters"));
                RptParameter.Value = getParameter(XMLReportDoc.SelectNodes("Report/Parameters"));
                ReportID.Value = Request.QueryString["ReportId"];
                ReportCategoryID.Value = GetObjectCategory(Request.QueryString["ReportId"].ToString(), "Report");
                    // "0" is the shared marker for "no default object", and it matches
                    // GetObjectCategory's failure value.
                    if (defaultObject == Guid.Empty){
                        DefaultObjectGUID.Value = "0";
                        DefaultObjectCategory.Value = "0";
                    }
                    else {
                        DefaultObjectGUID.Value = defaultObject.ToString();
                        DefaultObjectCategory.Value = GetObjectCategory(defaultObject.ToString(), "SmartObject");
                    }
            if (Request.QueryString["Step"] != null)
                CurrentStep.Value = Request.QueryString["Step"];
        }
        else {
            ReportID.Value = "0";
            ReportInfo.Value = "";
            RptDataset.Value = "";
            RptData.Value = "";
            FilterCondition.Value = "";
            RptFilter.Value = "";
            RptParameter.Value = "";
            DefaultObjectGUID.Value = "0";
            DefaultObjectCategory.Value = "0";
        }
    }
    /// <summary>
    /// Each ColumnGroup becomes "Object~GUID~Property~Description:" followed by eight Style values
    /// and ":", then "Aggregation:|". For example,
    /// "O~g~P~D:bold~normal~none~10~#000~Arial~Left~#fff:Sum:|".
    /// </summary>
    private string getReportColummnData(XmlNodeList xmldoc) {
        Int32 p = 0;
        StringBuilder h = new StringBuilder();
        XmlNodeList colgroupNode;
        colgroupNode = xmldoc[0].SelectNodes("ColumnGroup");
        XmlAttributeCollection attcoll;
        XmlNode cnode;
        string aggr = "";
        for (p = 0; p < colgroupNode.Count; p++) {
            attcoll = colgroupNode[p].Attributes;
            h.Append(attcoll["Object"].Value + "~" + attcoll["GUID"].Value + "~" + attcoll["Property"].Value + "~" + attcoll["Description"].Value + ":");
                // Unlike the row groups, the Aggregation attribute is required here; if it is
                // absent, reading .Value throws.
                aggr = attcoll["Aggregation"].Value;
            cnode = colgroupNode[p].SelectSingleNode("Style");
            attcoll = cnode.Attributes;
            h.Append(attcoll["FontWeight"].Value + "~" + attcoll["FontStyle"].Value + "~" + attcoll["textDecoration"].Value + "~" + attcoll["FontSize"].Value + "~" + attcoll["FontColor"].Value + "~" + attcoll["Font"].Value + "~" + attcoll["Align"].Value + "~" + attcoll["BGColor"].Value + ":");
            h.Append(aggr + ":");
            h.Append("|");
        }
        return h.ToString();
    }
    /// <summary>
    /// Writes a header record "AllRelations~xPath~DefaultObject~DefaultGUID|". Then, for each child
    /// SmartObject node, it writes "Name~GUID~Method:" and the text of each property followed by
    /// "~", ending with "|". Two properties A and B give "A~B~|".
    /// </summary>
    private string getRptDataSet(XmlNodeList xmldoc) {
        
        StringBuilder dataset = new StringBuilder();
        int i = 0;
        int j = 0;
        dataset.Append(xmldoc[0].Attributes["AllRelations"].Value + "~" + xmldoc[0].Attributes["xPath"].Value + "~" + xmldoc[0].Attributes["DefaultObject"].Value + "~" + xmldoc[0].Attributes["DefaultGUID"].Value + "|");
            for (i = 0; i < xmldoc[0].ChildNodes.Count; i++) {
                XmlNode SOnode = xmldoc[0].ChildNodes[i];
                XmlNode PropSONode = xmldoc[0].ChildNodes[i].SelectNodes("Properties")[0];
                dataset.Append(SOnode.SelectSingleNode("Name").InnerText + "~" + SOnode.SelectSingleNode("GUID").InnerText + "~" + SOnode.SelectSingleNode("Method").InnerText + ":");
                    // Parsed again on every child node, always from the same DataSet attribute.
                    // new Guid throws FormatException when DefaultGUID is not in GUID format.
                    defaultObject = new Guid(xmldoc[0].Attributes["DefaultGUID"].Value);
                for (j = 0; j < PropSONode.ChildNodes.Count; j++) {
                    if (j == PropSONode.ChildNodes.Count)
                        dataset.Append(PropSONode.ChildNodes[j].InnerText);
                    else
                        dataset.Append(PropSONode.ChildNodes[j].InnerText + "~");
                }
                dataset.Append("|");
            }
        return dataset.ToString();
    }
    private string getRptInfo(XmlNodeList xmldoc) {
        // Returns "Name~Description~Type" as one flat string with no record terminator.
        return (xmldoc[0].SelectSingleNode("Name").InnerText + "~" + xmldoc[0].SelectSingleNode("Description ").InnerText + "~" + xmldoc[0].SelectSingleNode("Type").InnerText);
    }
    /// <summary>
    /// Each ParameterObject becomes "Object~Method~GUID&gt;" followed by one
    /// "Name~Type~Nullable~~Value&gt;" per Parameter, then "|". The doubled "~" leaves an empty
    /// field between Nullable and Value.
    /// </summary>
    private string getParameter(XmlNodeList xmldoc) {
        StringBuilder parameter = new StringBuilder();
        int i = 0;
        int j = 0;
        XmlAttributeCollection attColl;
        XmlNodeList parameterObject = xmldoc[0].SelectNodes("ParameterObject");
        for (i = 0; i < parameterObject.Count; i++) {
            XmlNodeList paraObj = parameterObject[i].SelectNodes("Parameter");
            attColl = parameterObject[i].Attributes;
            parameter.Append(attColl["Object"].Value + "~" + attColl["Method"].Value + "~" + attColl["GUID"].Value + ">");
            for (j = 0; j < paraObj.Count; j++) {
                attColl = paraObj[j].Attributes;
                parameter.Append(attColl["Name"].Value + "~" + attColl["Type"].Value + "~" + attColl["Nullable"].Value + "~" + "~" + attColl["Value"].Value + ">");
            }
            parameter.Append("|");
        }
        return parameter.ToString();
    }
    /// <summary>
    /// Has the same layout as the column groups, except that "&gt;" follows the identity and style
    /// groups and Aggregation is optional.
    /// </summary>
    private string getReportRowData(XmlNodeList xmldoc) {
        Int32 p = 0;
        StringBuilder h = new StringBuilder();
        XmlNodeList rowgroupNode;
        rowgroupNode = xmldoc[0].SelectNodes("RowGroup");
        XmlAttributeCollection attcoll;
        XmlNode cnode;
        string aggr ="noAggr";
        for (p = 0; p < rowgroupNode.Count; p++) {
            attcoll = rowgroupNode[p].Attributes;
            h.Append(attcoll["Object"].Value + "~" + attcoll["GUID"].Value + "~" + attcoll["Property"].Value + "~" + attcoll["Description"].Value + ">");
            // When Aggregation is absent, the indexer returns null and the exception is swallowed.
            // aggr then keeps the previous group's value, or "noAggr" for the first group.
            try {
                aggr = attcoll["Aggregation"].Value;
            }
            catch (Exception) {

            }
            cnode = rowgroupNode[p].SelectSingleNode("Style");
            attcoll = cnode.Attributes;
            h.Append(attcoll["FontWeight"].Value + "~" + attcoll["FontStyle"].Value + "~" + attcoll["textDecoration"].Value + "~" + attcoll["FontSize"].Value + "~" + attcoll["FontColor"].Value + "~" + attcoll["Font"].Value + "~" + attcoll["Align"].Value + "~" + attcoll["BGColor"].Value + ">");
            h.Append(aggr + ":");
            h.Append("|");
        }
        return h.ToString();
    }
    /// <summary>
    /// Each Column becomes "Object~GUID~Property~Method~DataType~Name:", then the header style
    /// (Width plus eight values), body style and footer style each ending in ":". Aggregations and
    /// ":" follow, then the drillthrough part and "|". Every style node and the
    /// drillthrough/Parameters path must exist.
    /// </summary>
    private string getReportData(XmlNodeList xmldoc) {
        Int32 i,j = 0;
        StringBuilder reportData = new StringBuilder();
        XmlNodeList Nodes;
        Nodes = xmldoc[0].SelectNodes("Column");
        for (i = 0; i < Nodes.Count; i++)
        {
            XmlAttributeCollection attColl;
            attColl = Nodes[i].Attributes;
            reportData.Append(attColl["Object"].Value + "~" + attColl["GUID"].Value + "~" + attColl["Property"].Value + "~" + attColl["Method"].Value + "~" + attColl["DataType"].Value + "~" + attColl["Name"].Value + ":");
            XmlNode styleNode = Nodes[i].SelectSingleNode("Style/Header");
            attColl = styleNode.Attributes;
            reportData.Append(attColl["Width"].Value + "~" + attColl["FontWeight"].Value + "~" + attColl["FontStyle"].Value + "~" + attColl["textDecoration"].Value + "~" + attColl["FontSize"].Value + "~" + attColl["FontColor"].Value + "~" + attColl["Font"].Value + "~" + attColl["Align"].Value + "~" + attColl["BGColor"].Value + ":");
            styleNode = Nodes[i].SelectSingleNode("Style/Body");
            attColl = styleNode.Attributes;
            reportData.Append(attColl["FontWeight"].Value + "~" + attColl["FontStyle"].Value + "~" + attColl["textDecoration"].Value + "~" + attColl["FontSize"].Value + "~" + attColl["FontColor"].Value + "~" + attColl["Font"].Value + "~" + attColl["Align"].Value + "~" + attColl["BGColor"].Value + ":");
            styleNode = Nodes[i].SelectSingleNode("Style/Footer");
            attColl = styleNode.Attributes;
            reportData.Append(attColl["FontWeight"].Value + "~" + attColl["FontStyle"].Value + "~" + attColl["textDecoration"].Value + "~" + attColl["FontSize"].Value + "~" + attColl["FontColor"].Value + "~" + attColl["Font"].Value + "~" + attColl["Align"].Value + "~" + attColl["BGColor"].Value + ":");
            // The bound is Count - 1, so the last Aggregation entry is not written. With Sum, Avg,
            // Count it writes "Sum~Avg~".
            for (j = 0; j < Nodes[i].SelectSingleNode("Aggregations").SelectNodes("Aggregation").Count - 1; j++) {
                reportData.Append(Nodes[i].SelectSingleNode("Aggregations").SelectNodes("Aggregation")[j].InnerText + "~");
            }                
            reportData.Append(":");
            string type = "";
            string objname = "";
            string objeguid = "";
            string objemeth = "";
            string objeprop = "";
            string customUrl = "";

            string outobjname = "";
            string outobjeguid = "";
            string outobjemeth = "";
            string outobjeprop = "";

            string outvalue = "";
            string url = "";
            type = Nodes[i].SelectSingleNode("drillthrough").Attributes["type"].Value;
            url = Nodes[i].SelectSingleNode("drillthrough").Attributes["path"].Value;
            // With no drillthrough parameters, a single "type~encodedPath~~" entry is written.
            if (Nodes[i].SelectSingleNode("drillthrough").SelectSingleNode("Parameters").SelectNodes("Parameter").Count==0)
            {
                reportData.Append(type + "~");
                // Encoding the path turns characters such as ":" and "|" into escapes, so they
                // cannot be mistaken for the delimiters.
                reportData.Append(System.Web.HttpUtility.UrlEncode(url) + "~");
                reportData.Append("~");

            }
            // Each parameter repeats "type~encodedPath~", then the In fields, the Out fields and a
            // closing "~". Types other than "Report" and "CustomURL" write no In fields.
            for (int p = 0; p < Nodes[i].SelectSingleNode("drillthrough").SelectSingleNode("Parameters").SelectNodes("Parameter").Count; p++) {                
                reportData.Append(type + "~");
                reportData.Append(System.Web.HttpUtility.UrlEncode(url) + "~");
                // For "Report", the In fields are "ObjectName~GUID~Method~PropName,".
                if (type == "Report") {
                    objname = Nodes[i].SelectSingleNode("drillthrough").SelectSingleNode("Parameters").SelectNodes("Parameter")[p].SelectSingleNode("In").SelectSingleNode("ObjectName").InnerText;
                    objeguid = Nodes[i].SelectSingleNode("drillthrough").SelectSingleNode("Parameters").SelectNodes("Parameter")[p].SelectSingleNode("In").SelectSingleNode("GUID").InnerText;
                    objemeth = Nodes[i].SelectSingleNode("drillthrough").SelectSingleNode("Parameters").SelectNodes("Parameter")[p].SelectSingleNode("In").SelectSingleNode("Method").InnerText;
                    objeprop = Nodes[i].SelectSingleNode("drillthrough").SelectSingleNode("Parameters").SelectNodes("Parameter")[p].SelectSingleNode("In").SelectSingleNode("PropName").InnerText;
                    reportData.Append(objname + "~");
                    reportData.Append(objeguid + "~");
                    reportData.Append(objemeth + "~");
                    reportData.Append(objeprop + ",");
                }
                // For "CustomURL", the In fields are "ObjectName~Url,".
                if (type == "CustomURL")
                {
                    objname = Nodes[i].SelectSingleNode("drillthrough").SelectSingleNode("Parameters").SelectNodes("Parameter")[p].SelectSingleNode("In").SelectSingleNode("ObjectName").InnerText;
                    customUrl = Nodes[i].SelectSingleNode("drillthrough").SelectSingleNode("Parameters").SelectNodes("Parameter")[p].SelectSingleNode("In").SelectSingleNode("Url").InnerText;                   
                    reportData.Append(objname + "~");                  
                    reportData.Append(customUrl + ",");
                }
                // An Out ObjectName means the value comes from another object's property, written
                // as four "~"-terminated fields. Otherwise the literal Out Value is written.
                if (Nodes[i].SelectSingleNode("drillthrough").SelectSingleNode("Parameters").SelectNodes("Parameter")[p].SelectSingleNode("Out").SelectSingleNode("ObjectName") != null)
                {
                    outobjname = Nodes[i].SelectSingleNode("drillthrough").SelectSingleNode("Parameters").SelectNodes("Parameter")[p].SelectSingleNode("Out").SelectSingleNode("ObjectName").InnerText;
                    outobjeguid = Nodes[i].SelectSingleNode("drillthrough").SelectSingleNode("Parameters").SelectNodes("Parameter")[p].SelectSingleNode("Out").SelectSingleNode("GUID").InnerText;
                    outobjemeth = Nodes[i].SelectSingleNode("drillthrough").SelectSingleNode("Parameters").SelectNodes("Parameter")[p].SelectSingleNode("Out").SelectSingleNode("Method").InnerText;
                    outobjeprop = Nodes[i].SelectSingleNode("drillthrough").SelectSingleNode("Parameters").SelectNodes("Parameter")[p].SelectSingleNode("Out").SelectSingleNode("PropName").InnerText;
                    reportData.Append(outobjname + "~");
                    reportData.Append(outobjeguid + "~");
                    reportData.Append(outobjemeth + "~");
                    reportData.Append(outobjeprop + "~");
                }
                else
                {
                    outvalue = Nodes[i].SelectSingleNode("drillthrough").SelectSingleNode("Parameters").SelectNodes("Parameter")[p].SelectSingleNode("Out").SelectSingleNode("Value").InnerText;
                    reportData.Append(outvalue + "~");                
                }
                 // With a Report-type parameter, an entry reads
                 // "Report~path~O~g~M~P,O2~g2~M2~P2~~".
                 reportData.Append("~");
                
              }
            reportData.Append("|");
        }
        return reportData.ToString();
    }
    /// <summary>
    /// Each Filter becomes "Object~GUID~Property~DataType~Operator~Value", with "~Interval" added
    /// only when DataType is exactly "DateTime", then "|".
    /// </summary>
    private string getFilter(XmlNodeList xmldoc) {
        StringBuilder filter = new StringBuilder();
        int pos = 0;
        for (pos = 0; pos < xmldoc[0].SelectNodes("Filter").Count; pos++) {
            XmlAttributeCollection attColl = xmldoc[0].SelectNodes("Filter")[pos].Attributes;
            filter.Append(attColl["Object"].Value + "~" + attColl["GUID"].Value + "~" + attColl["Property"].Value + "~" + attColl["DataType"].Value + "~" + attColl["Operator"].Value + "~" + attColl["Value"].Value);
            if (attColl["DataType"].Value == "DateTime")
                filter.Append("~" + attColl["Interval"].Value);
            filter.Append("|");
        }
        return filter.ToString();
    }
    private void LoadStepWizard()
    {
        HtmlTableCell TableDetailCell = new HtmlTableCell();
        HtmlImage PublishImage = new HtmlImage();
        HtmlTable Table1 = new HtmlTable();
        HtmlTableRow TableRow = new HtmlTableRow();
        string disabled = "";
         // An empty ReportServer setting switches the publish image and the three CSS classes to
         // their "_disabled" variants.
         if(ConfigurationManager.AppSettings["ReportServer"].ToString()=="" )
                disabled="_disabled";
        PublishImage.Src  = "../../Images/ReportWizard/PublishMyReport"+disabled+".gif";
        TableDetailCell.Controls.Add(PublishImage);
        PublishRow.Controls.Add(TableDetailCell);

        HtmlTableCell TableDetailCell1 = new HtmlTableCell();
        TableDetailCell1.Style.Add("Width", "100%");
        TableDetailCell1.Style.Add("VerticalAlign", "Top");
        // Only the enabled state gets the hand cursor and the SaveReportPopup click handler, so
        // the disabled panel does nothing when clicked.
        if (disabled == "")
        {
            TableDetailCell1.Style.Add("Cursor", "hand");
            TableDetailCell1.Attributes.Add("onclick", "SaveReportPopup('true')");
        }
        TableDetailCell1.Align = "Left";

        Table1.CellPadding = 0;
        Table1.CellSpacing = 0;

        //Row 1
        TableDetailCell = new HtmlTableCell();
        TableDetailCell.Attributes.Add("Class", "wizardTypeHeading" + disabled);
        TableDetailCell.Style.Add("Width", "100%");
        TableDetailCell.Align = "Left";
          // The heading, description and link texts come from the ReportWizard global resources; a
          // missing key makes ToString throw.
          TableDetailCell.InnerText = GetGlobalResourceObject("ReportWizard","PublishReport").ToString();
        TableRow.Controls.Add(TableDetailCell);
        Table1.Controls.Add(TableRow);

        //Row 2
        TableRow = new HtmlTableRow();
        TableDetailCell = new HtmlTableCell();
        TableDetailCell.Attributes.Add("Class", "wizardTypeDesc" + disabled);
         TableDetailCell.InnerText = GetGlobalResourceObject("ReportWizard","PublishReportDesc").ToString();
        TableRow.Controls.Add(TableDetailCell);
        Table1.Controls.Add(TableRow);
        //Row 3
        TableRow = new HtmlTableRow();
        TableDetailCell = new HtmlTableCell();
        TableDetailCell.Attributes.Add("Class", "wizardLink" + disabled);
        TableDetailCell.InnerText = GetGlobalResourceObject("ReportWizard","ClickHere").ToString();
      
        TableRow.Controls.Add(TableDetailCell);
        Table1.Controls.Add(TableRow);

        TableDetailCell1.Controls.Add(Table1);
        PublishRow.Controls.Add(TableDetailCell1);
        

        // The step tree is configured with its image and script paths and a fixed header, and then
        // receives the node XML.
        string xml = buildxml();
        StepTree1.PathOfImages = "../../Images/StepTree";
        StepTree1.PathOfWizardJs = "../../Script";
        StepTree1.PathOfCornerImages = "../../Images/";
        StepTree1.HeaderText = "Report Designer";
        StepTree1.Xml = xml;


    }
    private string buildxml()
    {
        string nodeString;
        nodeString = "";
        nodeString = @"<xml>";
        // The steps are numbered 1 to 7 through n. DataLayout (3) is the only node without an
        // onclick, so it cannot be opened directly from the tree.
        nodeString = nodeString + "<node id=\"Layout\" n=\"1\"" + " onclick=\"wizardClick(this)\">"+Resources.ReportWizard.WizStepTitleReportInfoType+"</node>";
        nodeString = nodeString + "<node id=\"DataSource\" n=\"2\"" + " onclick=\"wizardClick(this)\">" + Resources.ReportWizard.WizStepTitleDataSource + "</node>";
        nodeString = nodeString + "<node id=\"DataLayout\" n=\"3\">" + Resources.ReportWizard.WizStepTitleDataLayout + "</node>";
        nodeString = nodeString + "<node id=\"Aggregation\" n=\"4\"" + " onclick=\"wizardClick(this)\">" + Resources.ReportWizard.WizStepTitleSummarize + "</node>";
        nodeString = nodeString + "<node id=\"Filter\" n=\"5\"" + " onclick=\"wizardClick(this)\">" + Resources.ReportWizard.WizStepTitleFilter + "</node>";
        nodeString = nodeString + "<node id=\"Format\" n=\"6\"" + " onclick=\"wizardClick(this)\">" + Resources.ReportWizard.WizStepTitleStyle + "</node>";
        nodeString = nodeString + "<node id=\"Finish\" n=\"7\"" + " onclick=\"wizardClick(this)\">" + Resources.ReportWizard.WizStepTitleFinish + "</node>";
        nodeString += "</xml>";

        return nodeString;
    }   

    /// <summary>
    /// Returns the category id as a string for a report or SmartObject GUID; any other objectType
    /// is looked up as a SmartObject. Any failure yields "0", and the finally block hands the
    /// server object to DisposeOfBaseApi even when creation failed.
    /// </summary>
    private string GetObjectCategory(string ObjectGuid, string objectType)
    {
        string returnStr ="0";
        CategoryServer objCatServer = null;
        try
        {
            objCatServer = new CategoryServer();
            objCatServer.CreateConnection();
            objCatServer.Connection.Open((string) ConnectionClass.GetConnectionString());
            if (objectType == "Report")
                returnStr = objCatServer.GetCategoryDataById(ObjectGuid.ToString(), CategoryServer.dataType.Report).ToString();
            else
                returnStr = objCatServer.GetCategoryDataById(ObjectGuid.ToString(), CategoryServer.dataType.SmartObject).ToString();
        }
        catch (Exception)
        {
            returnStr = "0";
        }
        finally
        {
            ConnectionClass.DisposeOfBaseApi(objCatServer);
        }
        return returnStr;
    }

}
