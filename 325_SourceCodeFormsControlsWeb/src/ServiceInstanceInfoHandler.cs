/*
 * Answers an AJAX request with the text True or False, taken from the useWebkit setting of the
 * service instance behind the PDFConverter SmartObject. ProcessRequest looks up that object,
 * fetches its service instance XML, reads it into a ServiceInstance and converts the setting with
 * bool.Parse. Any exception on the way leaves the flag false. The finally block writes the flag
 * whether or not the lookup worked.
 */
using System;
using System.Web;
using System.Xml;
using SourceCode.Forms.Controls.Web.SDK.Attributes;
using SourceCode.Forms.Controls.Web.SDK.Utilities;
using SourceCode.SmartObjects.Client;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using System.IO;

namespace SourceCode.Forms.Controls.Web
{
    /// <summary>
    /// Summary description for ServiceInstanceInfoHandler
    /// </summary>
	[ClientAjaxHandlerAttribute("ServiceInstanceInfoHandler.handler")]
    internal class ServiceInstanceInfoHandler : IHttpHandler
    {
        public void ProcessRequest(HttpContext context)
        {
            bool webkit = false;
            var ssc = new SmartObjectClientServer();
            try
            {
                try
                {
                    var smo = ConnectionClass.GetSmartObjectManager();
                    var so = smo.GetSmartObjects("PDFConverter");
                    // If no object matches, indexing throws and the response falls back to False.
                    var serviceSO = so.SmartObjects[0];
                    var xml = smo.GetServiceInstance(serviceSO.ServiceInstanceGuid);
                    ServiceInstance si = new ServiceInstance();

                    var settings = new XmlReaderSettings();
                    settings.IgnoreProcessingInstructions = true;
                    settings.ProhibitDtd = true;
                    settings.MaxCharactersFromEntities = 1024;
                    settings.XmlResolver = null;

                    using (TextReader sr = new StringReader(xml))
                    {
                        using (XmlReader xreader = XmlReader.Create(sr, settings))
                        {
                            si.ReadXml(xreader);
                        }
                    }
                    // A value other than true or false (case ignored) makes bool.Parse throw,
                    // which is caught, so the flag stays false.
                    webkit = bool.Parse(si.ServiceConfiguration["useWebkit"].ToString());
                }
                catch (Exception) { }
            }
            finally
            {
                context.Response.Write(webkit.ToString());
            }
        }

        public bool IsReusable
        {
            get
            {
                // Only locals hold request data, so one instance can serve many requests.
                return true;
            }
        }
    }
}
