/*
 * Streams a file held in a SmartObject property to the browser as a download. On load it fills the
 * session user if absent and impersonates the Windows caller unless forms authentication is set.
 * It then runs the object's Download method with query-string inputs and writes the named file
 * property's decoded bytes as an attachment. The finally block undoes any impersonation whatever
 * happens.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;

using System.Security.Principal;

namespace SourceCode.WorkSpace.Web.Management.Plugins.Licensing.Pages
{
    public class PDFDownload : System.Web.UI.Page
    {
        protected HtmlForm form1;

        protected void Page_Load(object sender, EventArgs e)
        {
            SourceCode.SmartObjects.Client.SmartObjectClientServer _SOC;
            _SOC = new SourceCode.SmartObjects.Client.SmartObjectClientServer();


            WindowsImpersonationContext ctxt = null;

            // Calls the shared loader only when no session user is set yet.
            if (Session["_globalUser"] == null)
            {
                Generic.loadUserAndSessionDetail();
            }

            try
            {
                // Any setting other than "Forms", including a missing one, runs the request under
                // the caller's Windows identity.
                if (System.Configuration.ConfigurationManager.AppSettings["authenticationMode"] != "Forms")
                {
                    ctxt = Impersonate();
                }


                using (SourceCode.Hosting.Client.BaseAPI.BaseAPIConnection _conn = _SOC.CreateConnection())
                {
                    _conn.Open(ConnectionClass.GetConnectionString());

                    SourceCode.SmartObjects.Client.SmartObject smoFileDownload;
                    // The query string supplies the SmartObject id; a missing or malformed _SOID
                    // makes the Guid constructor throw.
                    smoFileDownload = _SOC.GetSmartObject(new Guid(Request.QueryString["_SOID"]));
                    smoFileDownload.MethodToExecute = "Download";
                    smoFileDownload.Methods["Download"].InputProperties["UserName"].Value = Request.QueryString["UserName"];
                    smoFileDownload.Methods["Download"].InputProperties["Ascending"].Value = Request.QueryString["Ascending"];
                    smoFileDownload.Methods["Download"].InputProperties["Sort"].Value = Request.QueryString["Sort"];

                    SourceCode.SmartObjects.Client.SmartObject smoFile = _SOC.ExecuteScalar(smoFileDownload);
                    // _ReturnProperty names the returned property that holds the file; the cast
                    // below throws if it is not a file property.
                    SourceCode.SmartObjects.Client.SmartProperty p = smoFile.Properties[Request.QueryString["_ReturnProperty"]];

                    SourceCode.SmartObjects.Client.SmartFileProperty file = (SourceCode.SmartObjects.Client.SmartFileProperty)p;

                    // File content arrives as Base64 text and is decoded to raw bytes here.
                    byte[] filebytes = Convert.FromBase64String(file.Content);


                    if (filebytes != null)
                    {
                        // A generic binary type with an attachment disposition makes the browser
                        // save the file under its stored name.
                        string MIMEtype = "application/octet-stream";
                        string filename = file.FileName;
                        Response.ContentType = MIMEtype.ToString();
                        Response.AddHeader("Content-Disposition", "attachment; filename=" + filename);
                        Response.OutputStream.Write(filebytes, 0, filebytes.Length);
                    }
                    else
                    {
                        Response.Write("window.close();");
                    }
                }




            }
            finally
            {
                if (ctxt != null) ctxt.Undo();
            }
            
        }

        private WindowsImpersonationContext Impersonate()
        {
            // The cast requires a Windows identity and throws InvalidCastException for any other
            // identity type.
            IIdentity userIdentity = HttpContext.Current.User.Identity;
            WindowsIdentity winIdentity = (WindowsIdentity)userIdentity;
            return winIdentity.Impersonate();
        }


    





    }
}
