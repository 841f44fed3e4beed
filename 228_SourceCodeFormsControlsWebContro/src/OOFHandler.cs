/*
 * Receives an AJAX post whose body is a JSON object, deserializes it into a string-keyed
 * dictionary, and passes that dictionary unchanged to the worklist service, which sets
 * out-of-office status for users. No response body is written.
 */
using SourceCode.Forms.Controls.Web.ControlPack.Service;
using SourceCode.Forms.Controls.Web.ControlPack.Service.Filter;
using SourceCode.Forms.Controls.Web.SDK.Attributes;
using System;
using System.Collections.Generic;
using System.Web.SessionState;
using System.Web;
using System.IO;
using System.Web.Script.Serialization;

namespace SourceCode.Forms.Controls.Web.ControlPack
{
    [ClientAjaxHandlerAttribute("OOF.sdk")]
    public class OOFHandler : IHttpHandler
    {
        /// <summary>
        /// True lets one instance serve many requests, which holds because the handler keeps no
        /// per-request fields.
        /// </summary>
        public bool IsReusable
        {
            get
            {
                return true;
            }
        }

        public void ProcessRequest(System.Web.HttpContext context)
        {
            String json = String.Empty;
			// Rewinding the request stream lets the body be read even if something earlier already
			// consumed it.
			HttpContext.Current.Request.InputStream.Position  = 0;
            // Disposing this reader also closes the request input stream.
            using (StreamReader inputStream = new StreamReader(HttpContext.Current.Request.InputStream))
            {
                json = inputStream.ReadToEnd();
            }

            JavaScriptSerializer deserializer = new JavaScriptSerializer();
            Dictionary<string, object> d = deserializer.Deserialize<Dictionary<string, object>>(json);

            InternalWorklistService ws = new Service.InternalWorklistService();
            ws.SetOutOfOfficeStatusForUsers(d);
        }
    }
}
