/*
 * Serves a file named by the "file" query string, from a folder set in app settings, as a
 * download. Page_Load checks the name, then WriteRequestedDocumentToResponse reads the whole file
 * into memory through GetFileAsByteArray. It then writes the bytes to a cleared, buffered
 * response.
 */
using System;
using System.Configuration;
using System.IO;
using System.Web;

namespace SourceCode.WebDesigner.WebForms
{
    /// <summary>
    /// Page that outputs documents to be consumed by the browser client.
    /// </summary>
    public partial class DownloadPage : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            var filename = Request.QueryString["file"];
            // GetInvalidFileNameChars includes the path separators, so a value such as "sub/a.pdf"
            // is rejected here.
            if (string.IsNullOrEmpty(filename) || filename.IndexOfAny(Path.GetInvalidFileNameChars()) != -1)
            {
                throw new HttpRequestValidationException(Resources.WebWorkflow.Download_Parameter_Exception);
            }
            WriteRequestedDocumentToResponse(filename);
        }

        private byte[] GetFileAsByteArray(string fileName)
        {
            FileStream objFileStream = File.Open(Path.Combine(ConfigurationManager.AppSettings["K2WebOutputPath"], fileName), FileMode.Open, FileAccess.Read);
            // Convert.ToInt32 throws OverflowException for a file longer than Int32.MaxValue
            // bytes.
            int intLength = Convert.ToInt32(objFileStream.Length);
            byte[] buffer = new byte[objFileStream.Length];
            objFileStream.Read(buffer, 0, intLength);
            objFileStream.Close();
            return buffer;
        }

        private void WriteRequestedDocumentToResponse(string filename)
        {
            // FileInfo is used only for Name, which sets the attachment file name in the header.
            FileInfo info = new FileInfo(filename);
            byte[] filecontent = GetFileAsByteArray(Path.Combine(ConfigurationManager.AppSettings["K2WebOutputPath"], filename));
            Response.ClearContent();
            Response.ClearHeaders();
            Response.Buffer = true;
            Response.ContentType = "application/x-msdownload";
            Response.AppendHeader("content-disposition", "attachment; filename=\"" + info.Name + "\"");
            Response.AppendHeader("Pragma", "public");
            Response.BinaryWrite(filecontent);
            // End sends the buffered output and stops the rest of the page lifecycle.
            Response.End();
        }
    }
}
