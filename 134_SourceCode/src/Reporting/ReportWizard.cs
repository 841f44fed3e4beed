/*
 * Builds a report definition as an XML document from delimited strings that a caller places in the
 * public fields, stores it through SQL Server stored procedures, and links saved reports into a
 * category tree. createReportxml first creates the empty section elements, then runs the build
 * helpers, each of which parses one input string into child elements of its section, and finally
 * inserts, updates or writes the preview copy of the report. updatePreview instead reloads the
 * stored preview XML, rewrites parameter values and row grouping in place, and writes it back. The
 * remaining methods read stored XML or paths, copy reports, register them in categories, and look
 * up names or run filter SQL.
 */
#region Using Directives

using BasePage;
using System;
using System.Data;
using System.Configuration;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Data.SqlClient;
using System.Xml;
using System.Collections;
using ReportingDB;
using SourceCode;
using SourceCode.Categories.Client;
using SourceCode.WorkSpace.Components;

#endregion

namespace Reporting
{
    /// <summary>
    /// Holds the state of one report definition. The public fields are the inputs, reportXML is the
    /// document built from them, and the private XmlNode fields point at its section elements so
    /// the build helpers can append into them.
    /// </summary>
    public class ReportWizard
    {

        #region variable declarations 

            /// <summary>
            /// Root and section elements of reportXML. Only createReportxml assigns them, and every
            /// build helper appends into them, so no helper can run before createReportxml has
            /// created the sections.
            /// </summary>
            private XmlNode ReportNode;
            private XmlNode ReportInfo;
            private XmlNode DataSet;
            private XmlNode ReportDataNode;
            private XmlNode Filters;
            private XmlNode Parameters;
            private XmlNode RowGrouping;
            private XmlNode ColumnGrouping;
            /// <summary>
            /// Scratch slot reused by every createReportNodes overload; after a call it holds only
            /// the last element made.
            /// </summary>
            private XmlNode infoNodes;
            /// <summary>
            /// Receives the bracketed condition text that buildFilter derives from filterCondition.
            /// </summary>
            private XmlNode FilterCondition;
            /// <summary>
            /// Scratch slot reused by both addAttribute overloads for the attribute being attached.
            /// </summary>
            private XmlAttribute rptAttribute;

            /// <summary>
            /// The definition being built. createReportxml adds its root, the save methods send its
            /// OuterXml, and updatePreview replaces it with the stored preview copy.
            /// </summary>
            public XmlDocument reportXML = new XmlDocument();

            public String Name = "";
            public String Description = "";
            /// <summary>
            /// When this is exactly "Matrix", both grouping builders read the second-to-last '~'
            /// record as a list of aggregations instead of as a group.
            /// </summary>
            public String Type = "";
            /// <summary>
            /// Only written into the ReportInfo element; the owner sent on insert comes from
            /// getCurrentUser instead.
            /// </summary>
            public String Owner = "";
            public String reportCreateDate = "";
            public String reportModifiedDate = "";
            public bool publishReport = false;
            /// <summary>
            /// Parsed by buildReportDataSet: '|' records, the first "mode,xPath,object,GUID", later
            /// ones "Name,GUID,Method:Prop,Prop,", with a trailing '|'.
            /// </summary>
            public String dataSet = "";
            /// <summary>
            /// Parsed by buildReportData: one '|'-terminated record per column, each split by '~'
            /// into info, header, body and footer styles, aggregations, drill type, path and drill
            /// parameters.
            /// </summary>
            public String reportData = "";
            /// <summary>
            /// Parsed by buildFilter: '|'-terminated records of comma-separated filter fields.
            /// </summary>
            public String Filter = "";
            /// <summary>
            /// Boolean condition text whose digits buildFilter wraps in square brackets.
            /// </summary>
            public string filterCondition = "";
            /// <summary>
            /// Parsed by buildParameter: '|'-terminated parameter objects, each a '&gt;'-separated
            /// header and parameter list.
            /// </summary>
            public String Parameter = "";
            /// <summary>
            /// Both grouping strings are '~'-terminated records of 13 comma-separated fields; for a
            /// Matrix report an extra record of aggregations sits before the trailing '~'.
            /// </summary>
            public String ReportRowGrouping = "";
            public String ReportColumnGrouping = "";
            /// <summary>
            /// When non-empty, saveReport and updateReport call the RSS procedures and send this
            /// path instead of the XML; saveReportRSS does nothing while it is empty.
            /// </summary>
            public string RSSPath = "";

        #endregion

        #region public functions

            public ReportWizard()
            {
            
            }

            /// <summary>
            /// Passing 0 always takes the insert branch of createReportxml, so the "View" option is
            /// never examined on this path.
            /// </summary>
            public void createReportxmlSave()
            {
                createReportxml(0, "View");
            }

            /// <summary>
            /// Returns the report ID: the new one when rptID is 0, otherwise the one passed in.
            /// ViewOption matters only for an existing report, where "Preview" writes just the
            /// preview copy and any other value updates the stored report.
            /// </summary>
            public int createReportxml(int rptID, string ViewOption)
            {
                //root node Report
                ReportNode = reportXML.CreateNode(XmlNodeType.Element, "Report", "");
                // An XmlDocument accepts only one document element, so this append throws if the
                // same instance has already built a report; each definition needs a fresh object.
                reportXML.AppendChild(ReportNode);

                //ReportInfo - contains Name, Description, Type, Owner, dates and Publish flag
                ReportInfo = reportXML.CreateNode(XmlNodeType.Element, "ReportInfo", "");
                ReportNode.AppendChild(ReportInfo);

                //Report DataSet
                DataSet = reportXML.CreateNode(XmlNodeType.Element, "DataSet", "");
                ReportNode.AppendChild(DataSet);

                //Report Data
                ReportDataNode = reportXML.CreateNode(XmlNodeType.Element, "ReportData", "");
                ReportNode.AppendChild(ReportDataNode);

                //Filter
                Filters = reportXML.CreateNode(XmlNodeType.Element, "Filters", "");
                ReportNode.AppendChild(Filters);

                //Filter Condition
                FilterCondition = reportXML.CreateNode(XmlNodeType.Element, "FilterCondition", "");
                ReportNode.AppendChild(FilterCondition);

                //Parameters
                Parameters = reportXML.CreateNode(XmlNodeType.Element, "Parameters", "");
                ReportNode.AppendChild(Parameters);

                //Row Grouping
                RowGrouping = reportXML.CreateNode(XmlNodeType.Element, "RowGrouping", "");
                ReportNode.AppendChild(RowGrouping);

                //Column Grouping
                ColumnGrouping = reportXML.CreateNode(XmlNodeType.Element, "ColumnGrouping", "");
                // The order of these appends fixes the order of the sections in the output,
                // independently of the order in which the helpers below fill them.
                ReportNode.AppendChild(ColumnGrouping);



                //build helper functions
                buildReportInfo();
                // The helpers run only after every section exists, because they append into the
                // fields set above. A record with too few fields throws IndexOutOfRangeException
                // here, before anything reaches the database.
                buildReportDataSet();
                buildReportData();
                buildFilter();
                buildParameter();
                buildReportGroup();
                buildReportColumnGroup();

                //save Report XML
                if (rptID == 0)
                {
                    // saveReport returns the ID read from the procedure's result, or 0 when it
                    // returns no row.
                    rptID = saveReport();
                }
                else
                {               
                    //save new report info to db
                    if (ViewOption == "Preview")
                    {
                        // Only the preview column is written here; rptID is returned unchanged.
                        SavePreviewReport(rptID);
                    }
                    else
                    {
                        // The ID that updateReport returns is discarded, so the caller gets back
                        // the ID it passed in.
                        updateReport(rptID);
                    }
                }

                return rptID;

            }

            /// <summary>
            /// Turns ReportColumnGrouping into ColumnGroup elements under ColumnGrouping. It uses
            /// the same record layout and aggregation rules as buildReportGroup, which handles row
            /// grouping.
            /// </summary>
            private void buildReportColumnGroup()
            {
                char[] RecordDelim = {'~'};
                char[] AttribDelim = { ',' };
                int i = 0;

                string[] rowGroup = ReportColumnGrouping.Split(RecordDelim);
                string[] parseData;
                string[] parseMatrix;

                XmlNode Column;
                XmlNode StyleElement;

                // Split leaves an empty string after the trailing '~', so Length - 1 counts only
                // the real records. For example, "g1~g2~" splits to three parts and yields two
                // groups.
                int rowGroupCount = rowGroup.Length - 1;

                parseMatrix = rowGroup[0].Split(AttribDelim);
                if (Type == "Matrix")
                {
                    // For a Matrix report, "g1~g2~Sum,Count~" splits to four parts. Index 2
                    // ("Sum,Count") becomes the aggregation list and the group count drops to 2,
                    // so the aggregation record is never treated as a group.
                    parseMatrix = rowGroup[rowGroup.Length - 2].Split(AttribDelim);
                    rowGroupCount = rowGroup.Length - 2;
                }
                

                
                for (i = 0; i < rowGroupCount; i++)
                {
                    Column = reportXML.CreateNode(XmlNodeType.Element, "ColumnGroup", "");
                    ColumnGrouping.AppendChild(Column);

                    // Field positions are 0 Object, 1 GUID, 2 Property, 3 Method, 4 Description,
                    // and 5–12 style values, so every record must carry at least 13
                    // comma-separated fields.
                    parseData = rowGroup[i].ToString().Split(AttribDelim);
                    addAttribute("Property", parseData[2], Column);
                    addAttribute("Object", parseData[0], Column);
                    addAttribute("GUID", parseData[1], Column);
                    addAttribute("Method", parseData[3], Column);
                    addAttribute("Description", parseData[4], Column);

                    if (Type == "Matrix")
                    {
                        // Aggregations pair with groups by position. When there are fewer
                        // aggregations than groups, the later groups get "noAggr"; with "Sum" and
                        // three groups, groups 1 and 2 get "noAggr".
                        if (i > (parseMatrix.Length - 1))
                        {
                            addAttribute("Aggregation", "noAggr", Column);
                        }
                        else
                        {
                            addAttribute("Aggregation", parseMatrix[i], Column);
                        }
                    }
                    else
                    {
                        addAttribute("Aggregation", "noAggr", Column);
                    }

                    // Style attributes come from fields 5 to 12 of the same record, in fixed
                    // positions.
                    StyleElement = reportXML.CreateNode(XmlNodeType.Element, "Style", "");
                    Column.AppendChild(StyleElement);
                    addAttribute("FontWeight", parseData[5], StyleElement);
                    addAttribute("FontStyle", parseData[6], StyleElement);
                    addAttribute("textDecoration", parseData[7], StyleElement);
                    addAttribute("FontSize", parseData[8], StyleElement);
                    addAttribute("FontColor", parseData[9], StyleElement);
                    addAttribute("Font", parseData[10], StyleElement);
                    addAttribute("Align", parseData[11], StyleElement);
                    addAttribute("BGColor", parseData[12], StyleElement);
                }
            }

            /// <summary>
            /// Fills a new local document and leaves the reportXML field alone. If the procedure
            /// returns several rows, the last one wins. With no rows the document stays empty, and
            /// a null or empty value makes LoadXml throw XmlException.
            /// </summary>
            public XmlDocument getReportXML(int ReportId)
            {
                XmlDocument reportXML = new XmlDocument();


                // Every database method opens its own connection from the "LocalSqlServer"
                // connection string and closes it through using, so no connection is shared
                // between calls.
                using (SqlConnection cn = new SqlConnection(ConfigurationManager.ConnectionStrings["LocalSqlServer"].ToString()))
                {
                    using (SqlCommand cmd = new SqlCommand("ReportGetXML", cn))
                    {
                        cmd.CommandType = CommandType.StoredProcedure;
                        cmd.Parameters.AddWithValue("@rptID", ReportId);
                        cn.Open();
                        using (SqlDataReader dr = cmd.ExecuteReader())
                        {
                            while (dr.Read())
                            {
                                reportXML.LoadXml(dr.GetValue(0).ToString());
                            }
                        }

                    }
                }
                return reportXML;
            }
            //rgrouping = rg.text + | + cg.text   
            public void updatePreview(string Grouping, string Parameters, int ReportId)
            {
                // Loads the stored preview XML, overwrites matching parameter values, rebuilds
                // RowGrouping from Grouping ("rowField|colField", each
                // "Object.GUID.Method.Property"), and writes the whole document back to the
                // preview column. An empty Grouping clears the grouping instead of rebuilding it.
                XmlNodeList nodeList;
                XmlAttributeCollection attrCollection;
                XmlNode RowGroup;
                XmlNode RowGroupStyle;

                int i = 0;
                int x = 0;

                string[] parameters;
                string[] parameter;
                char[] ParamSplit = { '|' };
                char[] parSplit = { '~' };

                //get xml from db
                reportXML = getPreviewXML(ReportId);
                // The field itself is replaced here, so after this call any save on the same
                // instance sends the preview document.
                nodeList = reportXML.GetElementsByTagName("Parameter");

                // Parameters takes the form "Name~Value|Name~Value|". Stopping at Length - 1 skips
                // the empty part after the last '|'; for example, "Region~West|Top~10|" applies
                // two updates.
                parameters = Parameters.Split(ParamSplit);
                for (x = 0; x < parameters.Length - 1; x++)
                {
                    parameter = parameters[x].ToString().Split(parSplit);

                    // loop through nodes
                    for (i = 0; i < nodeList.Count; i++)
                    {
                        attrCollection = nodeList.Item(i).Attributes;

                        //check the Name Node
                        if (attrCollection["Name"] != null && attrCollection["Name"].Value.ToString() == parameter[0].ToString())
                        {
                            attrCollection["Value"].Value = parameter[1].ToString();
                        }

                    }
                }

                // An empty Grouping leaves RowGrouping with no children, so the preview shows no
                // row groups.
                if (Grouping == "")
                {
                    XmlNode rowgroup;
                    rowgroup = reportXML.SelectSingleNode("/Report/RowGrouping");
                    rowgroup.RemoveAll();
                }

                if (Grouping != "")
                {
                    XmlNode rowgroup;
                    // Grouping must contain a '|', because groupingFields[1] is read below even
                    // when the column part is empty, as in "Orders.g1.List.Total|".
                    string[] groupingFields = Grouping.Split(ParamSplit);
                    char[] parDelim = { '.' };
                    string[] parsed_fields;
                    ArrayList Aggregations = new ArrayList();
                    rowgroup = reportXML.SelectSingleNode("/Report/RowGrouping");

                    // The existing aggregations are copied out before RemoveAll, so the rebuilt
                    // groups keep the aggregation of the group at the same position.
                    for (i = 0; i < rowgroup.ChildNodes.Count; i++)
                    {
                        Aggregations.Add(rowgroup.ChildNodes[i].Attributes["Aggregation"].Value);
                    }

                    // RemoveAll clears the attributes as well as the children, and the old Style
                    // settings are lost; the rebuilt groups get fixed default styles.
                    rowgroup.RemoveAll();

                    //row grouping
                    parsed_fields = groupingFields[0].ToString().Split(parDelim);
                    //row groups
                    RowGroup = reportXML.CreateNode(XmlNodeType.Element, "RowGroup", "");
                    rowgroup.AppendChild(RowGroup);
                    addAttribute("Property", parsed_fields[3].ToString(), RowGroup);
                    addAttribute("Object", parsed_fields[0].ToString(), RowGroup);
                    addAttribute("Method", parsed_fields[2].ToString(), RowGroup);
                    addAttribute("GUID", parsed_fields[1].ToString(), RowGroup);
                    // The description leaves out the GUID; for example, "Orders.g1.List.Total"
                    // gives "Orders.List.Total".
                    addAttribute("Description", parsed_fields[0].ToString() + "." + parsed_fields[2].ToString() + "." + parsed_fields[3].ToString(), RowGroup);

                    // XmlAttributeCollection.Append replaces an attribute of the same name, so
                    // when an aggregation was saved, the append below overrides this "noAggr"
                    // default.
                    addAttribute("Aggregation", "noAggr", RowGroup);

                    if (Aggregations.Count != 0)
                    {
                        addAttribute("Aggregation", Aggregations[0].ToString(), RowGroup);
                    }

                    RowGroupStyle = reportXML.CreateNode(XmlNodeType.Element, "Style", "");
                    RowGroup.AppendChild(RowGroupStyle);
                    addAttribute("FontWeight", "Bold", RowGroupStyle);
                    addAttribute("FontStyle", "Normal", RowGroupStyle);
                    addAttribute("textDecoration", "None", RowGroupStyle);
                    addAttribute("FontSize", "10pt", RowGroupStyle);
                    addAttribute("FontColor", "Black", RowGroupStyle);
                    addAttribute("Font", "Arial", RowGroupStyle);
                    addAttribute("Align", "Left", RowGroupStyle);
                    addAttribute("BGColor", "#f1f1f1", RowGroupStyle);

                    // The second field is written as another RowGroup under RowGrouping, not under
                    // ColumnGrouping.
                    if (groupingFields[1].ToString() != "")
                    {
                        //column grouping
                        parsed_fields = groupingFields[1].ToString().Split(parDelim);
                        RowGroup = reportXML.CreateNode(XmlNodeType.Element, "RowGroup", "");
                        rowgroup.AppendChild(RowGroup);

                        addAttribute("Property", parsed_fields[3].ToString(), RowGroup);
                        addAttribute("Object", parsed_fields[0].ToString(), RowGroup);
                        addAttribute("Method", parsed_fields[2].ToString(), RowGroup);
                        addAttribute("GUID", parsed_fields[1].ToString(), RowGroup);
                        addAttribute("Description", parsed_fields[0].ToString() + "." + parsed_fields[2].ToString() + "." + parsed_fields[3].ToString(), RowGroup);

                        // The second group takes the second saved aggregation only when at least
                        // two were saved and the first is not "noAggr"; otherwise it gets
                        // "noAggr".
                        if (Aggregations.Count < 2 || Aggregations[0].ToString() == "noAggr")
                        {
                            addAttribute("Aggregation", "noAggr", RowGroup);
                        }
                        else
                        {
                            addAttribute("Aggregation", Aggregations[1].ToString(), RowGroup);
                        }

                        RowGroupStyle = reportXML.CreateNode(XmlNodeType.Element, "Style", "");
                        RowGroup.AppendChild(RowGroupStyle);
                        addAttribute("FontWeight", "Bold", RowGroupStyle);
                        addAttribute("FontStyle", "Normal", RowGroupStyle);
                        addAttribute("textDecoration", "None", RowGroupStyle);
                        addAttribute("FontSize", "10pt", RowGroupStyle);
                        addAttribute("FontColor", "Black", RowGroupStyle);
                        addAttribute("Font", "Arial", RowGroupStyle);
                        addAttribute("Align", "Left", RowGroupStyle);
                        addAttribute("BGColor", "#f1f1f1", RowGroupStyle);

                    }
                }


                // Only the preview copy is rewritten; the stored report XML is not touched.
                using (SqlConnection cn = new SqlConnection(ConfigurationManager.ConnectionStrings["LocalSqlServer"].ToString()))
                {
                    using (SqlCommand cmd = new SqlCommand("ReportUpdatePreviewXML", cn))
                    {
                        cmd.CommandType = CommandType.StoredProcedure;
                        cmd.Parameters.AddWithValue("@ReportID", ReportId);
                        cmd.Parameters.AddWithValue("@reportxml", reportXML.OuterXml);
                        cn.Open();
                        cmd.ExecuteNonQuery();
                    }
                }


            }
            //gets preview xml
            public XmlDocument getPreviewXML(int ReportId)
            {
                // Works like getReportXML but reads the preview copy, returning the last row's XML
                // or an empty document when there is no row.
                XmlDocument reportXML = new XmlDocument();


                using (SqlConnection cn = new SqlConnection(ConfigurationManager.ConnectionStrings["LocalSqlServer"].ToString()))
                {
                    using (SqlCommand cmd = new SqlCommand("ReportGetPreviewXML", cn))
                    {
                        cmd.CommandType = CommandType.StoredProcedure;
                        cmd.Parameters.AddWithValue("@rptID", ReportId);
                        cn.Open();
                        using (SqlDataReader dr = cmd.ExecuteReader())
                        {
                            while (dr.Read())
                            {
                                reportXML.LoadXml(dr.GetValue(0).ToString());
                            }
                        }

                    }
                }
                return reportXML;
            }
            //saves from rss wizard
            public int saveReportRSS()
            {
                // Inserts an RSS-based report only when RSSPath is set. It does not build any XML,
                // and it returns 0 when no path was given.
                int rptID = 0;
                 
                if (RSSPath.Length > 0)
                {
                    rptID = saveReport();
                }
                return rptID;
            }

            /// <summary>
            /// Updates an existing report only when RSSPath is set; otherwise it returns 0 without
            /// calling the database.
            /// </summary>
            public int saveReportRSS(int ReportID)
            {
                int rptID = 0;

                if (RSSPath.Length > 0)
                {
                    rptID = updateReport(ReportID);
                }
                return rptID;
            }

            /// <summary>
            /// Inserts a report. With RSSPath set, it sends the path and AdHoc false; otherwise it
            /// sends reportXML.OuterXml and AdHoc true. It returns the first column of the last
            /// result row as the new ID, or 0 when there is no row.
            /// </summary>
            private int saveReport()
            {
                string strSql = string.Empty;
                int rptID = 0;

                // The same RSSPath test picks both the procedure here and the parameter set below,
                // so the two always agree.
                if (RSSPath.Length > 0)
                {
                    strSql = "ReportSaveFromRSS";
                }
                else
                {
                    strSql = "ReportSaveXML";
                }

                using (SqlConnection cn = new SqlConnection(ConfigurationManager.ConnectionStrings["LocalSqlServer"].ToString()))
                {
                    using (SqlCommand cmd = new SqlCommand(strSql, cn))
                    {

                        cmd.CommandType = CommandType.StoredProcedure;
                        cmd.Parameters.AddWithValue("@rptName", Name.ToString());
                        cmd.Parameters.AddWithValue("@rptDescr", Description.ToString());

                        if (RSSPath.Length > 0)
                        {
                            cmd.Parameters.AddWithValue("@RSSPath", RSSPath);
                        }
                        else
                        {
                            cmd.Parameters.AddWithValue("@reportxml", reportXML.OuterXml);
                        }

                        cmd.Parameters.AddWithValue("@Publish", publishReport);

                        if (RSSPath.Length > 0)
                        {
                            cmd.Parameters.AddWithValue("@AdHoc", false);
                        }
                        else
                        {
                            cmd.Parameters.AddWithValue("@AdHoc", true);
                        }

                        // The stored owner is the name from getCurrentUser, which is "Unknown"
                        // when no user can be resolved, not the Owner field.
                        cmd.Parameters.AddWithValue("@Owner", getCurrentUser());
                        cn.Open();

                        using (SqlDataReader dr = cmd.ExecuteReader())
                        {
                            while (dr.Read())
                            {
                                // Convert.ToInt32 on the text form throws FormatException if the
                                // returned value is not numeric.
                                rptID = Convert.ToInt32(dr.GetValue(0).ToString());
                            }
                        }
                    }
                }
                return rptID;
            }

            /// <summary>
            /// Updates name, description, publish flag and either RSS path or XML for an existing
            /// report, choosing the procedure the same way as saveReport but sending no owner. It
            /// returns the ID from the result row, or the rptID passed in when there is no row.
            /// </summary>
            public int updateReport(int rptID)
            {
                string strSql = string.Empty;

                if (RSSPath.Length > 0)
                {
                    strSql = "ReportUpdateFromRSS";
                }
                else
                {
                    strSql = "ReportUpdateXML";
                }

                using (SqlConnection cn = new SqlConnection(ConfigurationManager.ConnectionStrings["LocalSqlServer"].ToString()))
                {
                    using (SqlCommand cmd = new SqlCommand(strSql, cn))
                    {

                        cmd.CommandType = CommandType.StoredProcedure;
                        cmd.Parameters.AddWithValue("@ReportID", rptID);
                        cmd.Parameters.AddWithValue("@rptName", Name.ToString());
                        cmd.Parameters.AddWithValue("@rptDescr", Description.ToString());

                        if (RSSPath.Length > 0)
                        {
                            cmd.Parameters.AddWithValue("@RSSPath", RSSPath);
                        }
                        else
                        {
                            cmd.Parameters.AddWithValue("@reportxml", reportXML.OuterXml);
                        }

                        cmd.Parameters.AddWithValue("@Publish", publishReport);

                        if (RSSPath.Length > 0)
                        {
                            cmd.Parameters.AddWithValue("@AdHoc", false);
                        }
                        else
                        {
                            cmd.Parameters.AddWithValue("@AdHoc", true);
                        }
                        cn.Open();

                        using (SqlDataReader dr = cmd.ExecuteReader())
                        {
                            while (dr.Read())
                            {
                                rptID = Convert.ToInt32(dr.GetValue(0).ToString());
                            }
                        }
                    }
                }
                return rptID;
            }

            /// <summary>
            /// Returns the membership user name, or "Unknown" when none can be resolved.
            /// </summary>
            public string getCurrentUser()
            {
                string Username = "Unknown";
                try
                {
                    if (Membership.GetUser() != null)
                    {
                        // GetUser(true) resolves the logged-in user and marks the user as online.
                        Username = Membership.GetUser(true).UserName.ToString();
                    }
                    else
                    {
                        // Without a logged-in membership user, the code looks the user up by the
                        // Windows security identifier. If the identity is not a WindowsIdentity,
                        // or no user matches, the cast or dereference throws and the catch below
                        // returns "Unknown".
                        Username = Membership.GetUser(((System.Security.Principal.WindowsIdentity)System.Threading.Thread.CurrentPrincipal.Identity).User).UserName.ToString();
                    }
                }
                catch
                {
                    Username = "Unknown";
                }
               
             
                return Username;

            }

            /// <summary>
            /// Copies a report under ReportName through ReportSaveAs and returns the ID from its
            /// result, or the original rptID when there is no row.
            /// </summary>
            public int SaveReportAs(int rptID, string ReportName, string viewOption)
            {

                using (SqlConnection cn = new SqlConnection(ConfigurationManager.ConnectionStrings["LocalSqlServer"].ToString()))
                {
                    using (SqlCommand cmd = new SqlCommand("ReportSaveAs", cn))
                    {
                        cmd.CommandType = CommandType.StoredProcedure;
                        cmd.Parameters.AddWithValue("@ReportID", rptID);
                        cmd.Parameters.AddWithValue("@rptName", ReportName.ToString());
                        cmd.Parameters.AddWithValue("@viewOption", viewOption.ToString());
                        cn.Open();

                        using (SqlDataReader dr = cmd.ExecuteReader())
                        {
                            while (dr.Read())
                            {
                                rptID = Convert.ToInt32(dr.GetValue(0).ToString());
                            }
                        }
                    }
                }
                return rptID;
            }

            /// <summary>
            /// Reads the second column (index 1) of the last ReportRSSPath row; it returns an empty
            /// string when there is no row.
            /// </summary>
            public string getReportPath(int rptID)
            {
                string Filepath = "";

                using (SqlConnection cn = new SqlConnection(ConfigurationManager.ConnectionStrings["LocalSqlServer"].ToString()))
                {
                    using (SqlCommand cmd = new SqlCommand("ReportRSSPath", cn))
                    {
                        cmd.CommandType = CommandType.StoredProcedure;
                        cmd.Parameters.AddWithValue("@ReportID", rptID);

                        cn.Open();

                        using (SqlDataReader dr = cmd.ExecuteReader())
                        {
                            while (dr.Read())
                            {
                                Filepath = dr.GetValue(1).ToString();
                            }
                        }
                    }
                }
                return Filepath;
            }

            /// <summary>
            /// Writes the current reportXML to the preview column only. It is used by
            /// createReportxml for "Preview" and has the same effect as the final save in
            /// updatePreview.
            /// </summary>
            public void SavePreviewReport(int rptID)
            {


                using (SqlConnection cn = new SqlConnection(ConfigurationManager.ConnectionStrings["LocalSqlServer"].ToString()))
                {
                    using (SqlCommand cmd = new SqlCommand("ReportUpdatePreviewXML", cn))
                    {
                        cmd.CommandType = CommandType.StoredProcedure;
                        cmd.Parameters.AddWithValue("@ReportID", rptID);
                        cmd.Parameters.AddWithValue("@reportxml", reportXML.OuterXml);
                        cn.Open();
                        cmd.ExecuteNonQuery();

                    }
                }
            }

        #endregion

        #region private functions

            /// <summary>
            /// Builds ParameterObject elements. For example,
            /// "Obj~Meth]~g1&gt;p1~String~true~x&gt;|" gives one object (Object Obj, GUID g1,
            /// Method Meth) with one Parameter (Name p1, Type String, Nullable true, Value x).
            /// </summary>
            private void buildParameter()
            {
                //get parameter content
                char[] ParamSplit = { '|' };
                char[] ParamObjSplit = { '>' };
                char[] ObjSplit = { '~' };
                int i = 0;
                int x = 0;
                // The last '|' part is the empty string after the terminator, so the loop stops at
                // Length - 1.
                string[] parameters = Parameter.Split(ParamSplit);

                for (i = 0; i < parameters.Length - 1; i++)
                {
                    string[] records;
                    string[] objDetail;

                    XmlNode ParamObject = reportXML.CreateNode(XmlNodeType.Element, "ParameterObject", "");
                    Parameters.AppendChild(ParamObject);

                    records = parameters[i].ToString().Split(ParamObjSplit);
                    // The header holds Object, Method and GUID in that order, so the GUID is read
                    // from index 2.
                    objDetail = records[0].ToString().Split(ObjSplit);

                    addAttribute("Object", objDetail[0], ParamObject);
                    addAttribute("GUID", objDetail[2], ParamObject);
                    // The ']' characters are stripped from the method name before it is stored.
                    addAttribute("Method", objDetail[1].Replace("]", ""), ParamObject);

                    // Parameter records sit between the first and last '>' parts. Each needs four
                    // '~' fields, and the part after the last '>' is skipped.
                    for (x = 1; x < records.Length - 1; x++)
                    {
                        XmlNode Param = reportXML.CreateNode(XmlNodeType.Element, "Parameter", "");
                        ParamObject.AppendChild(Param);

                        objDetail = records[x].ToString().Split(ObjSplit);
                        addAttribute("Name", objDetail[0], Param);
                        addAttribute("Type", objDetail[1], Param);
                        addAttribute("Nullable", objDetail[2], Param);
                        addAttribute("Value", objDetail[3], Param);

                    }
                }


            }

            //gets row grouping
            private void buildReportGroup()
            {
                //get row grouping content
                char[] RecordDelim = { '~' };
                // Turns ReportRowGrouping into RowGroup elements under RowGrouping. Records must
                // carry 13 fields (0 Object, 1 GUID, 2 Property, 3 Method, 4 Description, 5–12
                // style), and Matrix reports take aggregations from the second-to-last record.
                char[] AttribDelim = {','};
                int i = 0;

                string[] rowGroup = ReportRowGrouping.Split(RecordDelim);
                string[] parseData;
                string[] parseMatrix;

                XmlNode Column;
                XmlNode StyleElement;

                // Length - 1 drops the empty part after the trailing '~'; an empty
                // ReportRowGrouping therefore gives a count of 0 and no groups.
                int rowGroupCount = rowGroup.Length - 1;
                //if type = matrix the aggregations will be at the end, move arrayEnd to exclued aggregations

                parseMatrix = rowGroup[0].Split(AttribDelim);
                if (Type == "Matrix")
                {
                    // For a Matrix report, "g1~Sum~" yields the single group g1 with aggregation
                    // Sum. A Matrix string with no records at all makes the index Length - 2
                    // negative and throws.
                    parseMatrix = rowGroup[rowGroup.Length - 2].Split(AttribDelim);
                    rowGroupCount = rowGroup.Length - 2; 
                }

                //buld row grouping
                for (i = 0; i < rowGroupCount; i++)
                {
                    Column = reportXML.CreateNode(XmlNodeType.Element, "RowGroup", "");
                    RowGrouping.AppendChild(Column);

                    parseData = rowGroup[i].ToString().Split(AttribDelim);
                    addAttribute("Property", parseData[2], Column);
                    addAttribute("Object", parseData[0], Column);
                    addAttribute("GUID", parseData[1], Column);
                    addAttribute("Method", parseData[3], Column);
                    addAttribute("Description", parseData[4], Column);

                    if (Type == "Matrix")
                    {
                        // When there are fewer aggregations than groups, the extra groups get
                        // "noAggr".
                        if (i > (parseMatrix.Length - 1))
                        {
                            addAttribute("Aggregation", "noAggr", Column);
                        }
                        else
                        {
                            addAttribute("Aggregation", parseMatrix[i], Column);
                        }
                    }
                    else
                    {
                        addAttribute("Aggregation", "noAggr", Column);
                    }

                    StyleElement = reportXML.CreateNode(XmlNodeType.Element, "Style", "");
                    Column.AppendChild(StyleElement);
                    addAttribute("FontWeight", parseData[5], StyleElement);
                    addAttribute("FontStyle", parseData[6], StyleElement);
                    addAttribute("textDecoration", parseData[7], StyleElement);
                    addAttribute("FontSize", parseData[8], StyleElement);
                    addAttribute("FontColor", parseData[9], StyleElement);
                    addAttribute("Font", parseData[10], StyleElement);
                    addAttribute("Align", parseData[11], StyleElement);
                    addAttribute("BGColor", parseData[12], StyleElement);
                }
            }
            //gets filters
            private void buildFilter()
            {
                //get filtering
                char[] RecordDelim = { '|' };
                // Builds Filter elements under Filters and the bracketed condition text under
                // FilterCondition.
                char[] AttribDelim = { ',' };
                int i = 0;

                // Here Filter is the input string field; inside the loop, the same name refers to
                // the new XmlNode.
                string[] filters = Filter.Split(RecordDelim);

                for (i = 0; i < filters.Length - 1; i++)
                {
                    XmlNode Filter = reportXML.CreateNode(XmlNodeType.Element, "Filter", "");
                    Filters.AppendChild(Filter);

                    string[] parseData;
                    parseData = filters[i].ToString().Split(AttribDelim);

                    // Field positions are 0 Property, 1 Object, 2 GUID, 3 DataType, 4 Method, 5
                    // Operator and 6 Value, with 7 Interval read only for DateTime.
                    addAttribute("Property", parseData[0], Filter);
                    addAttribute("Object", parseData[1], Filter);
                    addAttribute("GUID", parseData[2], Filter);
                    addAttribute("Method", parseData[4], Filter);
                    addAttribute("DataType", parseData[3], Filter);
                    addAttribute("Operator", parseData[5], Filter);
                    addAttribute("Value", parseData[6], Filter);
                    // Only DateTime filters need an eighth field; other types may omit it.
                    if (parseData[3] == "DateTime")
                    {
                        addAttribute("Interval", parseData[7], Filter);
                    }
                }

                string thisData = filterCondition.ToString();
                string updateData = "";

                // Each digit is wrapped in brackets one at a time. For example, "1 AND 2" becomes
                // "[1] AND [2]", and a two-digit "12" becomes "[1][2]". Brackets added earlier are
                // never rewrapped, because each pass replaces only its own digit.
                for (i = 0; i < 10; i++)
                {
                    updateData = thisData.Replace(i.ToString(), "[" + i.ToString() + "]");
                    thisData = updateData;
                }

                FilterCondition.InnerText = thisData.ToString();
            }

            //process the reportdata
            private void buildReportData()
            {
                //datagrid attrib
                char[] RecordDelim = { '|' };
                // Builds one Column element per '|'-terminated record of reportData, with Style
                // (Header, Body, Footer), Aggregations and drillthrough children.
                char[] AttribDelim = { ',' };
                char[] ColumnDelim = { '~' };
                char[] DrillDelim = { ':' };

                int i = 0;
                int x = 0;

                string[] columns = reportData.Split(RecordDelim);

                for (i = 0; i < columns.Length - 1; i++)
                {
                    // The '~' sections are: 0 column info, 1 header style, 2 body style, 3 footer
                    // style, 4 aggregations, 5 drill type, 6 drill path, and 7 onward drill
                    // parameters. Sections 0 to 6 must always be present.
                    string[] Data = columns[i].Split(ColumnDelim);
                    string[] ReportData;
                    string[] ParseDrill;

                    XmlNode Column = reportXML.CreateNode(XmlNodeType.Element, "Column", "");
                    ReportDataNode.AppendChild(Column);

                    //column info
                    ReportData = Data[0].Split(AttribDelim);
                    // Column info order is Name, Object, GUID, Property, DataType, Method, so
                    // Method is index 5 and DataType index 4.
                    addAttribute("Name", ReportData[0], Column);
                    addAttribute("Object", ReportData[1], Column);
                    addAttribute("GUID", ReportData[2], Column);
                    addAttribute("Property", ReportData[3], Column);
                    addAttribute("Method", ReportData[5], Column);
                    addAttribute("DataType", ReportData[4], Column);

                    // build style tree
                    XmlNode Style = reportXML.CreateNode(XmlNodeType.Element, "Style", "");
                    Column.AppendChild(Style);
                    //build header tree
                    XmlNode Header = reportXML.CreateNode(XmlNodeType.Element, "Header", "");
                    Style.AppendChild(Header);

                    // The header section has nine fields, starting with Width; the body and footer
                    // sections below have eight each, with no width.
                    ReportData = Data[1].Split(AttribDelim);
                    addAttribute("Width", ReportData[0], Header);
                    addAttribute("FontWeight", ReportData[1], Header);
                    addAttribute("FontStyle", ReportData[2], Header);
                    addAttribute("textDecoration", ReportData[3], Header);
                    addAttribute("FontSize", ReportData[4], Header);
                    addAttribute("FontColor", ReportData[5], Header);
                    addAttribute("Font", ReportData[6], Header);
                    addAttribute("Align", ReportData[7], Header);
                    addAttribute("BGColor", ReportData[8], Header);

                    //build body tree
                    Header = reportXML.CreateNode(XmlNodeType.Element, "Body", "");
                    Style.AppendChild(Header);

                    ReportData = Data[2].Split(AttribDelim);
                    addAttribute("FontWeight", ReportData[0], Header);
                    addAttribute("FontStyle", ReportData[1], Header);
                    addAttribute("textDecoration", ReportData[2], Header);
                    addAttribute("FontSize", ReportData[3], Header);
                    addAttribute("FontColor", ReportData[4], Header);
                    addAttribute("Font", ReportData[5], Header);
                    addAttribute("Align", ReportData[6], Header);
                    addAttribute("BGColor", ReportData[7], Header);

                    //build footer tree
                    Header = reportXML.CreateNode(XmlNodeType.Element, "Footer", "");
                    Style.AppendChild(Header);

                    ReportData = Data[3].Split(AttribDelim);
                    addAttribute("FontWeight", ReportData[0], Header);
                    addAttribute("FontStyle", ReportData[1], Header);
                    addAttribute("textDecoration", ReportData[2], Header);
                    addAttribute("FontSize", ReportData[3], Header);
                    addAttribute("FontColor", ReportData[4], Header);
                    addAttribute("Font", ReportData[5], Header);
                    addAttribute("Align", ReportData[6], Header);
                    addAttribute("BGColor", ReportData[7], Header);

                    //build Aggregation tree
                    Header = reportXML.CreateNode(XmlNodeType.Element, "Aggregations", "");
                    Column.AppendChild(Header);

                    ReportData = Data[4].Split(AttribDelim);

                    // A first entry of "noAggr" leaves Aggregations empty. Otherwise every
                    // comma-separated entry becomes one Aggregation element, so "Sum,Avg" gives
                    // two.
                    if (ReportData[0].ToString() != "noAggr")
                    {
                        for (x = 0; x < ReportData.Length; x++)
                        {
                            XmlNode Aggr = reportXML.CreateNode(XmlNodeType.Element, "Aggregation", "");
                            Aggr.InnerText = ReportData[x].ToString();
                            Header.AppendChild(Aggr);

                        }
                    }
                    //build drillthrough tree
                    Header = reportXML.CreateNode(XmlNodeType.Element, "drillthrough", "");
                    // Type and path are attached before the element is appended to the column;
                    // they may be empty strings.
                    addAttribute("type", Data[5], Header);
                    addAttribute("path", Data[6], Header);
                    Column.AppendChild(Header);

                    // Drill parameters exist only beyond section 6. The loop stops at Length - 1,
                    // so the last '~' section is never read as a parameter.
                    if (Data.Length > 7)
                    {
                         XmlNode HeaderDrill;
                        XmlNode Drill = reportXML.CreateNode(XmlNodeType.Element, "Parameters", "");
                        Header.AppendChild(Drill);
                        //build drillthroughpath
                        for (x = 7; x < Data.Length - 1; x++)
                        {

                            ReportData = Data[x].Split(AttribDelim);

                            if (Data.Length != 0)
                            {
                                // Each parameter is "in,out", and each side is ':'-separated. The
                                // in side is "Object:GUID:Method:Property", except for CustomURL,
                                // which uses only its first part.
                                ParseDrill = ReportData[0].Split(DrillDelim);
                                XmlNode DrillThrough = reportXML.CreateNode(XmlNodeType.Element, "Parameter", "");
                                createReportNodes("ParamType", Data[5].ToString(), DrillThrough);
                                Drill.AppendChild(DrillThrough);

                                //build drillthroughpath parameters
                                HeaderDrill = reportXML.CreateNode(XmlNodeType.Element, "In", "");
                                DrillThrough.AppendChild(HeaderDrill);

                                // For CustomURL, the same first part is written as both Url and
                                // ObjectName.
                                if (Data[5].ToString() == "CustomURL")
                                {
                                    createReportNodes("Url", ParseDrill[0].ToString(), HeaderDrill);
                                    createReportNodes("ObjectName", ParseDrill[0].ToString(), HeaderDrill);
                                }
                                else
                                {
                                    createReportNodes("ObjectName", ParseDrill[0].ToString(), HeaderDrill);
                                    createReportNodes("GUID", ParseDrill[1].ToString(), HeaderDrill);
                                    createReportNodes("Method", ParseDrill[2].ToString(), HeaderDrill);
                                    createReportNodes("PropName", ParseDrill[3].ToString(), HeaderDrill);
                                }

                                ParseDrill = ReportData[1].Split(DrillDelim);

                                HeaderDrill = reportXML.CreateNode(XmlNodeType.Element, "Out", "");
                                DrillThrough.AppendChild(HeaderDrill);

                                // An out side with several ':' parts is an object reference; a
                                // single part is stored as a literal Value.
                                if (ParseDrill.Length > 1)
                                {
                                    createReportNodes("ObjectName", ParseDrill[0].ToString(), HeaderDrill);
                                    createReportNodes("GUID", ParseDrill[1].ToString(), HeaderDrill);
                                    createReportNodes("Method", ParseDrill[2].ToString(), HeaderDrill);
                                    createReportNodes("PropName", ParseDrill[3].ToString(), HeaderDrill);
                                }
                                else
                                {
                                    createReportNodes("Value", ParseDrill[0].ToString(), HeaderDrill);
                                }

                            }

                        }
                    }

                }
            }

            /// <summary>
            /// Writes ReportInfo child elements in a fixed order. Empty fields produce empty
            /// elements, and publishReport becomes "True" or "False".
            /// </summary>
            private void buildReportInfo()
            {
                createReportNodes("Name", Name, "ReportInfo");
                createReportNodes("Description", Description, "ReportInfo");
                createReportNodes("Type", Type, "ReportInfo");
                createReportNodes("Owner", Owner, "ReportInfo");
                createReportNodes("CreateDate", reportCreateDate, "ReportInfo");
                createReportNodes("ModifiedDate", reportModifiedDate, "ReportInfo");
                createReportNodes("Publish", publishReport, "ReportInfo");
            }

            /// <summary>
            /// Builds the DataSet section. For example,
            /// "Closest,/a,Obj,g1|Orders,g2,List:Id,Total,|" sets AllRelations false, xPath /a and
            /// the defaults, then adds one Column with Name Orders, GUID g2, Method List and
            /// properties Id and Total.
            /// </summary>
            private void buildReportDataSet()
            {
                char[] RecordDelim = { '|' };
                char[] AttribDelim = { ',' };
                char[] TypeDelim = { ':' };

                int i = 0;
                int x = 0;

                string[] Datasets = dataSet.Split(RecordDelim);
                string[] parsedPath = Datasets[0].ToString().Split(AttribDelim);

                // Only the exact text "Closest" gives AllRelations false; any other first field
                // gives true.
                if (parsedPath[0].ToString() == "Closest")
                {
                    addAttribute("AllRelations", "false", "DataSet");
                }
                else
                {
                    addAttribute("AllRelations", "true", "DataSet");
                }
                addAttribute("xPath", parsedPath[1].ToString(), "DataSet");
                //assing default objectname and GUID for parameter fields
                addAttribute("DefaultObject", parsedPath[2].ToString(), "DataSet");
                addAttribute("DefaultGUID", parsedPath[3].ToString(), "DataSet");

                // Column records start at index 1, because index 0 holds the header, and end
                // before the empty part after the last '|'.
                for (i = 1; i < Datasets.Length - 1; i++)
                {
                    string[] Elements;
                    XmlNode datasetElement = reportXML.CreateNode(XmlNodeType.Element, "Column", "");

                    Elements = Datasets[i].ToString().Split(TypeDelim);
                    parsedPath = Elements[0].ToString().Split(AttribDelim);

                    createReportNodes("Name", parsedPath[0].ToString(), datasetElement);
                    createReportNodes("GUID", parsedPath[1].ToString(), datasetElement);
                    createReportNodes("Method", parsedPath[2].ToString(), datasetElement);

                    XmlNode methodType = reportXML.CreateNode(XmlNodeType.Element, "Properties", "");
                    datasetElement.AppendChild(methodType);

                    parsedPath = Elements[1].ToString().Split(AttribDelim);

                    // Stopping at Length - 1 drops the part after the final comma, so property
                    // lists must end with ','. Without it, the last property is lost.
                    for (x = 0; x < parsedPath.Length - 1; x++)
                    {
                        createReportNodes("Property", parsedPath[x].ToString(), methodType);
                    }
                    DataSet.AppendChild(datasetElement);
                }


            }


            #endregion

            #region helper functions

                /// <summary>
                /// Attaches to DataSet or ReportData by name. Any other attributeType creates the
                /// attribute but attaches it nowhere, and it is dropped silently.
                /// </summary>
                private void addAttribute(string attributeName, string attributeValue, string attributeType)
                {
                    rptAttribute = reportXML.CreateAttribute(attributeName);
                    rptAttribute.Value = attributeValue;

                    switch (attributeType)
                    {
                        case "DataSet":
                            DataSet.Attributes.Append(rptAttribute);
                            break;
                        case "rptData":
                            ReportDataNode.Attributes.Append(rptAttribute);
                            break;
                    }
                }

                /// <summary>
                /// The attribute is created from reportXML, so nodeObj must belong to that
                /// document. Appending a name already present replaces the old value.
                /// </summary>
                private void addAttribute(string attributeName, string attributeValue, XmlNode nodeObj)
                {
                    rptAttribute = reportXML.CreateAttribute(attributeName);
                    rptAttribute.Value = attributeValue;
                    nodeObj.Attributes.Append(rptAttribute);
                }

                /// <summary>
                /// Adds a text element to ReportInfo or DataSet by name; any other nodeType leaves
                /// the element unattached.
                /// </summary>
                private void createReportNodes(string nodeName, string nodeValue, string nodeType)
                {
                    infoNodes = reportXML.CreateNode(XmlNodeType.Element, nodeName.ToString(), "");
                    infoNodes.InnerText = nodeValue.ToString();


                    switch (nodeType)
                    {

                        case "ReportInfo":
                            ReportInfo.AppendChild(infoNodes);
                            break;
                        case "DataSet":
                            DataSet.AppendChild(infoNodes);
                            break;

                    }
                }

                /// <summary>
                /// Adds a text element under any given element of reportXML.
                /// </summary>
                private void createReportNodes(string nodeName, string nodeValue, XmlNode nodeType)
                {
                    infoNodes = reportXML.CreateNode(XmlNodeType.Element, nodeName.ToString(), "");
                    infoNodes.InnerText = nodeValue.ToString();
                    nodeType.AppendChild(infoNodes);
                }

                /// <summary>
                /// The bool is stored as "True" or "False"; only "ReportInfo" attaches the element.
                /// </summary>
                private void createReportNodes(string nodeName, bool nodeValue, string nodeType)
                {
                    infoNodes = reportXML.CreateNode(XmlNodeType.Element, nodeName.ToString(), "");
                    infoNodes.InnerText = nodeValue.ToString();

                    switch (nodeType)
                    {

                        case "ReportInfo":
                            ReportInfo.AppendChild(infoNodes);
                            break;
                    }
                }


                //saves the report to cat tree and the reportid column into db
                public void saveReport(string catID, string viewID, string treeType, string reportName)
                {
                    // Registers a report in a category through CategoryServer. viewID is stored as
                    // data of type ReportID under the category catID of either the public tree or
                    // the user's tree.
                    string Username = "";
                    // With a session, the user key is Session["_globalUser"], which must be set or
                    // ToString throws. Without one, the key is the membership ProviderUserKey, not
                    // the user name used by getCurrentUser.
                    if (System.Web.HttpContext.Current.Session != null)
                    {
                        Username = System.Web.HttpContext.Current.Session["_globalUser"].ToString();
                    }
                    else
                    {
                        if (Membership.GetUser() != null)
                        {
                            Username = Membership.GetUser(true).ProviderUserKey.ToString();
                        }
                        else
                        {
                            Username = Membership.GetUser(((System.Security.Principal.WindowsIdentity)System.Threading.Thread.CurrentPrincipal.Identity).User).ProviderUserKey.ToString();
                        }
                    }

                    CategoryServer cs = null;
                    try
                    {
                        cs = new CategoryServer();
                        cs.CreateConnection();
                        cs.Connection.Open(ConnectionClass.GetConnectionString());

                        CategoryManager categoryManager = new CategoryManager();
                        Category rootCategory = null;

                        // Only the exact text "publicTree" uses the manager built with 1; any
                        // other value uses the current user's tree. catID must parse as an
                        // integer.
                        if (treeType == "publicTree")
                        {
                            categoryManager = cs.GetCategoryManager(1, false);
                            rootCategory = categoryManager.Categories.GetCategoryById(Int32.Parse(catID));
                        }
                        else
                        {
                            categoryManager = cs.GetCategoryManager(Username, false);
                            rootCategory = categoryManager.Categories.GetCategoryById(Int32.Parse(catID));
                        }
                        cs.AddCategoryData(rootCategory, viewID, CategoryServer.dataType.ReportID, reportName);
                    }
                    finally
                    {
                        // This cleanup runs even when the connection or the category lookup
                        // throws, and in that case cs may still be null.
                        ConnectionClass.DisposeOfBaseApi(cs);
                    }

                }

                //find reportID inside cat tree
                public int getReportIDinCategory(string catID, string rptName, string treeName)
                {

                    // Finds all reports with this name and returns the first ID that the category
                    // under catID contains, or 0 when none match.
                    ArrayList rptArr = new ArrayList();
                    bool rptFound = false;
                    int i = 0;
                    int catRptID = 0;

                    //get a list of reports with the same name
                    using (SqlConnection cn = new SqlConnection(ConfigurationManager.ConnectionStrings["LocalSqlServer"].ToString()))
                    {
                        using (SqlCommand cmd = new SqlCommand("GetReportId", cn))
                        {
                            cmd.CommandType = CommandType.StoredProcedure;
                            cmd.Parameters.AddWithValue("@rptName", rptName.ToString());
                            cn.Open();

                            using (SqlDataReader dr = cmd.ExecuteReader())
                            {
                                while (dr.Read())
                                {
                                    rptArr.Add(Convert.ToInt32(dr.GetValue(0).ToString()));

                                }
                            }

                        }
                    }

                    // The category server is contacted only when at least one report has the name.
                    if (rptArr.Count > 0)
                    {

                        CategoryServer cs = null;
                        try
                        {
                            cs = new CategoryServer();
                            cs.CreateConnection();
                            cs.Connection.Open(ConnectionClass.GetConnectionString());

                            CategoryManager categoryManager = new CategoryManager();
                            Category rootCategory = null;

                            // The user key is resolved the same way as in saveReport(catID, ...),
                            // so both methods look in the same tree.
                            string Username = "";
                            if (System.Web.HttpContext.Current.Session != null)
                            {
                                Username = System.Web.HttpContext.Current.Session["_globalUser"].ToString();
                            }
                            else
                            {
                                if (Membership.GetUser() != null)
                                {
                                    Username = Membership.GetUser(true).ProviderUserKey.ToString();
                                }
                                else
                                {
                                    Username = Membership.GetUser(((System.Security.Principal.WindowsIdentity)System.Threading.Thread.CurrentPrincipal.Identity).User).ProviderUserKey.ToString();
                                }
                            }

                            if (treeName == "publicTree")
                            {
                                categoryManager = cs.GetCategoryManager(1, false);
                                rootCategory = categoryManager.Categories.GetCategoryById(Int32.Parse(catID));
                            }
                            else
                            {
                                categoryManager = cs.GetCategoryManager(Username, false);
                                rootCategory = categoryManager.Categories.GetCategoryById(Int32.Parse(catID));
                            }
                            //loop through the array and attempt to find the reportID in the category tree
                            for (i = 0; i < rptArr.Count; i++)
                            {

                                // IDs are tested in the order GetReportId returned them, and the
                                // first hit ends the search.
                                rptFound = cs.FindCategoryData(rootCategory, rptArr[i].ToString());

                                if (rptFound)
                                {
                                    catRptID = Int32.Parse(rptArr[i].ToString());
                                    break;
                                }
                            }
                        }
                        finally
                        {
                            ConnectionClass.DisposeOfBaseApi(cs);
                        }
                    }


                    //return reportid

                    return catRptID;
                }

                //validate report - returns boolean
                public bool validateReport(string catID, string rptName, string treeName)
                {
                    //get report name
                    ArrayList rptArr = new ArrayList();
                    // Gives the same search as getReportIDinCategory but returns only whether a
                    // same-named report exists in the category; with no reports of that name it
                    // returns false.
                    bool rptFound = false;
                    int i = 0;

                    //get a list of reports with the same name
                    using (SqlConnection cn = new SqlConnection(ConfigurationManager.ConnectionStrings["LocalSqlServer"].ToString()))
                    {
                        using (SqlCommand cmd = new SqlCommand("GetReportId", cn))
                        {
                            cmd.CommandType = CommandType.StoredProcedure;
                            cmd.Parameters.AddWithValue("@rptName", rptName.ToString());
                            cn.Open();

                            using (SqlDataReader dr = cmd.ExecuteReader())
                            {
                                while (dr.Read())
                                {
                                    rptArr.Add(Convert.ToInt32(dr.GetValue(0).ToString()));

                                }
                            }

                        }
                    }

                    if (rptArr.Count > 0)
                    {

                        CategoryServer cs = null;
                        try
                        {
                            cs = new CategoryServer();
                            cs.CreateConnection();
                            cs.Connection.Open(ConnectionClass.GetConnectionString());

                            CategoryManager categoryManager = new CategoryManager();
                            Category rootCategory = null;

                            string Username = "";
                            if (System.Web.HttpContext.Current.Session != null)
                            {
                                Username = System.Web.HttpContext.Current.Session["_globalUser"].ToString();
                            }
                            else
                            {
                                if (Membership.GetUser() != null)
                                {
                                    Username = Membership.GetUser(true).ProviderUserKey.ToString();
                                }
                                else
                                {
                                    Username = Membership.GetUser(((System.Security.Principal.WindowsIdentity)System.Threading.Thread.CurrentPrincipal.Identity).User).ProviderUserKey.ToString();
                                }
                            }

                            if (treeName == "publicTree")
                            {
                                categoryManager = cs.GetCategoryManager(1, false);
                                rootCategory = categoryManager.Categories.GetCategoryById(Int32.Parse(catID));
                            }
                            else
                            {
                                categoryManager = cs.GetCategoryManager(Username, false);
                                rootCategory = categoryManager.Categories.GetCategoryById(Int32.Parse(catID));
                            }
                            //loop through the array and attempt to find the reportID in the category tree
                            for (i = 0; i < rptArr.Count; i++)
                            {

                                rptFound = cs.FindCategoryData(rootCategory, rptArr[i].ToString());
                                // Setting i to Count ends the loop while rptFound stays true, so
                                // the first match decides the result.
                                if (rptFound) i = rptArr.Count;
                            }
                        }
                        finally
                        {
                            ConnectionClass.DisposeOfBaseApi(cs);
                        }
                    }


                    //return boolean

                    return rptFound;
                }

                /// <summary>
                /// Runs SQLValue as command text and returns the first column of its last row as
                /// text. It returns an empty string when there are no rows, and the exception
                /// message when execution fails.
                /// </summary>
                public string verifyFilterConditions(string SQLValue)
                {
                    string errorNumber = "";
                    using (SqlConnection cn = new SqlConnection(ConfigurationManager.ConnectionStrings["LocalSqlServer"].ToString()))
                    {
                        using (SqlCommand cmd = new SqlCommand(SQLValue, cn))
                        {
                            cmd.CommandType = CommandType.Text;
                            // The open happens outside the try, so connection failures propagate
                            // to the caller rather than becoming a returned message.
                            cn.Open();
                            try
                            {
                                using (SqlDataReader dr = cmd.ExecuteReader())
                                {
                                    while (dr.Read())
                                    {
                                        errorNumber = dr.GetValue(0).ToString();
                                    }
                                }
                            }

                            catch (Exception ex){

                                errorNumber = ex.Message;
                                
                            }
                        }
                    }

                    return errorNumber;
                }



            
            #endregion


    }
}
