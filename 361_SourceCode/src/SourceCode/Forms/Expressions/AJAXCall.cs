/*
 * HTTP handler that answers AJAX requests with XML. The action comes from the form field on POST
 * and from the query string otherwise. Only "getfunctions" produces content. It fetches the
 * function list from the forms manager, writes the raw list and an XSLT-rendered tree into a
 * FunctionsData element, then localizes the names through ExpressionTranslations. An unknown
 * action gets an empty body, and any exception is turned into error XML with status 500. Every
 * response goes out as uncached text/xml.
 */
using System;
using System.Text;
using System.Web;
using System.Xml;
using System.Xml.Xsl;
using System.Web.Script.Serialization;
using System.Security.Principal;
using SourceCode.Data.SmartObjectsClient;
using SourceCode.Forms.AppFramework;
using SourceCode.Forms.Authoring;
using SourceCode.Forms.Controls.Web.SDK.Attributes;
using SourceCode.Forms.Management;
using SourceCode.Forms.Utilities;
using SourceCode.Hosting.Client.BaseAPI;
using SourceCode.SmartObjects.Management;
using SourceCode.SmartObjects.Authoring;
using SourceCode.SmartObjects.Client;
using SourceCode.SmartObjects.Services.Management;
using SourceCode.Workflow.Management.Criteria;
using SourceCode.WebDesigner.Management;

namespace SourceCode.Forms.Expressions
{
    /// <summary>
    /// AJAXMethodhandler will send back an Xml string to the AJAX Call in response to specific action url queries
    /// </summary>
    [ValidateAntiXSRFToken]
    public class AJAXCall : IHttpHandler
    {
        /// <summary>
        /// Static, so each constructor call replaces the provider that all instances and requests
        /// share.
        /// </summary>
        private static IResourceProvider _resourceProvider;
        public AJAXCall()
        {
            _resourceProvider = new ResourceProvider();
        }

        public AJAXCall(IResourceProvider provider)
        {
            _resourceProvider = provider;
        }

        public void ProcessRequest(HttpContext context)
        {
            string responseText = String.Empty;

            try
            {
                // get the incoming request
                string Action;
                if (context.Request.HttpMethod == "POST")
                {
                    Action = context.Request.Form["action"] ?? string.Empty;
                }
                else
                {
                    Action = context.Request.QueryString["action"] ?? string.Empty;
                }

                switch (Action)
                {
                    case "getfunctions":
                        responseText = GetFunctionsData(context);
                        break;
                }
            }
            catch (Exception ex)
            {
                responseText = ExceptionHandler.BuildError(ex);
                context.Response.StatusCode = 500;
            }
            finally
            {
                // Runs on both the success and the error path, so error responses are also sent as
                // uncached text/xml.
                context.Response.ContentType = "text/xml";
                context.Response.Cache.SetCacheability(HttpCacheability.NoCache);
                context.Response.Write(responseText);
            }
        }

        /// <summary>
        /// Gets the data for the functions.
        /// </summary>
        public string GetFunctionsData(HttpContext context)
        {
            StringBuilder resultBuilder = new StringBuilder();

            using (XmlWriter xw = XmlHelper.CreateXmlWriter(resultBuilder))
            {
                FormsManager manager = ConnectionClass.GetFormsManager();
                
                xw.WriteStartElement("FunctionsData");
                var functionsXml = manager.GetFunctions().Functions.ToXml();
                xw.WriteRaw(functionsXml);
                // convert result to output through XSLT
                XsltArgumentList args = new XsltArgumentList();
                
                args.AddParam("ParameterText", "", Resources.ExpressionBuilder.ParametersTooltipLabel);
                args.AddParam("ReturnTypeText", "", Resources.ExpressionBuilder.ReturnTypeTooltipLabel);
                args.AddParam("AnyTypeText", "", Resources.ExpressionBuilder.AnyTypeTooltipText);
                // MapPath resolves FunctionsTree.xslt relative to the current request. The three
                // tooltip labels reach the stylesheet as XSLT parameters.
                string functionResult = XmlHelper.TransformToString(functionsXml, context.Server.MapPath("FunctionsTree.xslt"), args);
                xw.WriteRaw(functionResult);
                xw.WriteEndElement();
                ConnectionClass.Cleanup(manager);
            }
            // Called after the using block ends, so the writer has flushed the whole document into
            // resultBuilder before it is parsed.
            return ExpressionTranslations.ExpressionTranslation(resultBuilder.ToString(), _resourceProvider);
        }

        /// <summary>
        /// Returning false makes ASP.NET create a new handler for each request, and each
        /// construction resets the static resource provider.
        /// </summary>
        public bool IsReusable
        {
            get { return false; }
        }
    }
}
