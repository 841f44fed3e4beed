/*
 * Returns one XML data field of a workflow item as the whole response body. The query string
 * supplies the server, platform, serial number and field name, a FieldType flag parsed as a
 * Boolean, and OriginalDestinations. K2ROMWrapper.GetSpecificXMLDatafield receives two strings by
 * reference, one for the data and one for an optional stylesheet. When the stylesheet string is
 * not empty it is applied to the data and its output is written instead; otherwise the content
 * type is chosen from the data itself.
 */
using System;
using System.IO;
using System.Web;
using System.Web.Security;
using System.Xml;
using System.Xml.XPath;
using System.Xml.Xsl;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;


using SourceCode.Workflow.TaskList;
using SourceCode.Workflow.TaskList.K2Factory;
using SourceCode.Workflow.TaskList.Configuration;

namespace SourceCode.Workflow.TaskList.PageCodeBehind
{
    public partial class TaskListXMLView : System.Web.UI.Page
    {

        protected void Page_Load(object sender, EventArgs e)
        {
            TaskListConfigurationProperties conProp = new TaskListConfigurationProperties();

            //Set up the config proerties object
            conProp.K2Server = Request.QueryString["Server"].ToString();
            conProp.Criteria.Platform = Request.QueryString["Platform"].ToString();

            string theXMLData = "";
            string theAssignemnts = "";

            K2ROMWrapper.GetSpecificXMLDatafield(Request.QueryString["SerialNumber"].ToString(),
                conProp.K2Server, conProp,
                Request.QueryString["DataFieldName"].ToString(),
                Convert.ToBoolean(Request.QueryString["FieldType"].ToString()),
                ref theXMLData, ref theAssignemnts, Request.QueryString["OriginalDestinations"].ToString());

            XmlDocument xd = new XmlDocument();
            // With a null resolver, loading the field's XML fetches no external entities or DTDs
            // it references; the stylesheet reader below is set up the same way.
            xd.XmlResolver = null;
            xd.LoadXml(theXMLData);

            if (theAssignemnts != "")
            {
                using (MemoryStream ms = new MemoryStream())
                {
                    using (StringReader tr = new StringReader(theAssignemnts))
                    {
                        XmlTextReader xr = new XmlTextReader(tr);
                        xr.XmlResolver = null;

                        XsltArgumentList xa = new XsltArgumentList();
                        XslCompiledTransform ct = new XslCompiledTransform();

                        ct.Load(xr);
                        ct.Transform(xd, xa, ms);
                        // Transform leaves the stream positioned at its end, so it is rewound
                        // before the output is read back as text.
                        ms.Position = 0;
                        using (StreamReader sr = new StreamReader(ms))
                        {
                            theXMLData = sr.ReadToEnd();
                            sr.Close();
                        }

                        tr.Close();
                    }
                    ms.Close();
                }
            }
            else
            {
                // A processing instruction named mso-infoPathSolution selects the
                // application/ms-infopath.xml type, and any other document is sent as text/xml.
                // The transformed branch sets no content type here.
                string xpath = @"processing-instruction(""mso-infoPathSolution"")";
                if (xd.SelectSingleNode(xpath) != null)
                {
                    Response.ContentType = "application/ms-infopath.xml";
                }
                else
                {
                    Response.ContentType = "text/xml";
                }
            }
            Response.Clear();
            Response.Write(theXMLData);
        }
    }
}
