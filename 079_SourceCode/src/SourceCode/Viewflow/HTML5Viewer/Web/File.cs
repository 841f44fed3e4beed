/*
 * Serves a file download through an IHttpHandler. ProcessRequest copies every query-string value
 * and then every form value into _SOInputProperties under upper-cased keys, then calls ExecuteSO
 * with the context. A key matching "ID" in any casing also sets the id, return property and
 * control type fields to the constants. FlushFileToClient writes a stream to the response as an
 * attachment. State lives in instance fields for the length of one request.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Web;
using SourceCode.Workflow.Client;
using System.Xml.XPath;

namespace SourceCode.Viewflow.HTML5Viewer.Web
{
    public partial class File : IHttpHandler
    {
        #region ConstantsForFileActInfo

        private const string CONST_IDPARAM = "ID";
        private const string CONST_SOID = "159e7ade-a2fa-4713-8d03-884cc8305108";
        private const string CONST_RETPROPERTY = "File";
        private const string CONST_CTRLTYPE = "file";

        #endregion ConstantsForFileActInfo

        /// <summary>
        /// NameValueCollection.Add appends rather than replaces, so a name sent in both the query
        /// string and the form keeps both values, the query-string value first.
        /// </summary>
        NameValueCollection _SOInputProperties = new NameValueCollection();
        private string _SOID;
        private string _ReturnProperty;
        private string _controlType;

        public void ProcessRequest(HttpContext context)
        {
            setRequestVariables(context.Request.QueryString);
            // Form values are read second, after the query-string values.
            setRequestVariables(context.Request.Form);

            ExecuteSO(context);
        }

        public bool IsReusable
        {
            // False because the input collection and the fields are filled per request; a reused
            // instance would carry the previous request's values.
            get { return false; }
        }

        private void setRequestVariables(NameValueCollection Collection)
        {
            foreach (string s in Collection)
            {
                switch (s.ToUpperInvariant())
                {
                    case CONST_IDPARAM:
                        _SOInputProperties.Add(s.ToUpper(), Collection[s]);
                        _SOID = CONST_SOID;
                        _ReturnProperty = CONST_RETPROPERTY;
                        _controlType = CONST_CTRLTYPE;
                        break;
                    default:
                        _SOInputProperties.Add(s.ToUpper(), Collection[s]);
                        break;
                }
            }
        }


            protected void FlushFileToClient(Stream stream, string fileName, HttpContext context)
        {
            long numRemainingBytes = stream.Length;
            // Reads are capped at 5000 bytes. For example, a 12000-byte stream is read as 5000,
            // 5000 and then 2000, because the last Read returns only what is left.
            int count = (numRemainingBytes < 5000) ? (int)numRemainingBytes : 5000;
            byte[] buffer = new byte[numRemainingBytes];

            context.Response.Clear();
            context.Response.ClearContent();
            context.Response.BufferOutput = true;

            // Removes every character that is invalid in a file name. On Windows, for example,
            // "a/b:c.txt" becomes "abc.txt".
            fileName = System.IO.Path.GetInvalidFileNameChars().Aggregate(fileName, (current, c) => current.Replace(c.ToString(), string.Empty));

            // Sends both a quoted plain filename and a UTF-8 percent-encoded filename* form.
            // Internet Explorer below version 9 gets only the percent-encoded name, unquoted.
            string headerFileName = "attachment; filename=\"" + fileName + "\"; filename*=UTF-8''" + Uri.EscapeDataString(fileName);
            if (context.Request.Browser.Browser == "IE" && context.Request.Browser.MajorVersion < 9)
            {
                headerFileName = "attachment; filename=" + Uri.EscapeDataString(fileName);
            }

            context.Response.AddHeader("Content-Disposition", headerFileName);
            context.Response.AddHeader("Content-Length", stream.Length.ToString());
            context.Response.ContentType = "application/octet-stream";

            // The loop also stops once the client has disconnected, so no further reads or writes
            // happen for a dropped download.
            while (numRemainingBytes > 0 && context.Response.IsClientConnected)
            {
                int length = stream.Read(buffer, 0, count);
                context.Response.OutputStream.Write(buffer, 0, length);

                numRemainingBytes -= length;
            }
        }
    }

    
}
