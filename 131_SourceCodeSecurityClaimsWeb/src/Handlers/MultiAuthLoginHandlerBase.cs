/*
 * Serves a multi-auth login page and its AJAX calls. Requests for .ashx paths go to AJAXCall and
 * are answered as JSON. Any other path renders page content, and the CSS and script URLs of every
 * WebResource declared on the handler's assembly are spliced into it at marker comments.
 * Subclasses supply the markup by overriding RenderMultiAuthLoginPage and calling the base, and
 * subclasses other than MultiAuthLoginHandler also get the embedded MultiAuth.js script. The
 * resource lists are rebuilt on every render and stored on the instance, so the handler is not
 * reusable.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Web;
using System.Web.UI;

namespace SourceCode.Security.Claims.Web.Handlers
{
    /// <summary>
    /// Base for MultiAuthLoginHandler.
    /// </summary>
    public abstract class MultiAuthLoginHandlerBase : IHttpHandler
    {
        #region Members

        private const string _jsonContentType = "application/json";
        private const string _cssContentType = "text/css";
        private const string _scriptContentType = "text/javascript";
        private List<string> _cssWebResources;
        private List<string> _scriptWebResources;

        #endregion

        #region IHttpHandler Members

        /// <summary>
        /// Checks if the handler can be re-used
        /// </summary>
        public bool IsReusable => false;

        /// <summary>
        /// Called to process the http request.
        /// </summary>
        /// <param name="context"></param>
        public virtual void ProcessRequest(HttpContext context)
        {
            // The extension comparison is case-sensitive, so a path ending in .ASHX is rendered as
            // a page rather than handled as AJAX.
            if (VirtualPathUtility.GetExtension(context.Request.FilePath).Equals(".ashx"))
            {
                HandleAjaxRequest(context);
                return;
            }

            // Empty content holds no markers, so the page written is empty unless a subclass
            // supplies markup.
            RenderMultiAuthLoginPage(context, string.Empty);
        }

        /// <summary>
        /// Handles AJAX requests within the multi auth login page.
        /// </summary>
        /// <param name="context"></param>
        public virtual void HandleAjaxRequest(HttpContext context)
        {
            var content = string.Empty;
            var ajaxCall = new AJAXCall();
            // AJAXCall produces the out content, and whatever it produces is sent as
            // application/json.
            ajaxCall.ProcessRequest(context, out content, false);
            K2AuthenticationHandlerFactory.WriteResponse(context, content, _jsonContentType);
        }

        #endregion

        private void LoadWebResources()
        {
            _cssWebResources = new List<string>();
            _scriptWebResources = new List<string>();

            // GetType returns the runtime subclass, so resources are read from the assembly that
            // declares the subclass, which is not necessarily this one.
            var us = GetType();
            var assembly = us.Assembly;

            // create a page to retrieve the webresource path official way
            var p = new Page();

            // get all the web resource attribute on AssemblyInfo.cs
            var resources = Attribute.GetCustomAttributes(assembly).Where(x => x.GetType().Equals(typeof(WebResourceAttribute))).ToList().Cast<WebResourceAttribute>();
            // Resources with any other content type, such as images, are skipped.
            foreach (var resource in resources)
            {
                if (resource.ContentType.Equals(_cssContentType))
                    _cssWebResources.Add(p.ClientScript.GetWebResourceUrl(us, resource.WebResource));
                if (resource.ContentType.Equals(_scriptContentType))
                    _scriptWebResources.Add(p.ClientScript.GetWebResourceUrl(us, resource.WebResource));
            }
        }

        private string AddCssWebResources(string content)
        {
            _cssWebResources.ForEach(x =>
            {
                // The marker is put back after each link, so each later entry lands after the
                // earlier ones and the attribute order is kept. Content without the marker comes
                // back unchanged.
                content = content.Replace("<!--[Links.css]-->", "<link rel=\"stylesheet\" type=\"text/css\" href=\"" + x + "\" />" + " <!--[Links.css]-->");
            });
            return content;
        }

        private string AddScriptWebResources(string content)
        {
            _scriptWebResources.ForEach(x =>
            {
                content = content.Replace("<!--[Scripts.js]-->", "<script type=\"text/javascript\" src=\"" + x + "\"></script>" + " <!--[Scripts.js]-->");
            });
            return content;
        }

        private string AddBaseScript(string content)
        {
            // Adding the base FBA Handler Script, this is an embedded resource
            // This should only happen for the Login Extension.

            var p = new Page();
            var baseScript = p.ClientScript.GetWebResourceUrl(typeof(MultiAuthLoginHandlerBase), "SourceCode.Security.Claims.Web.EmbeddedPages.Scripts.MultiAuth.js");
            // Runs after AddScriptWebResources, so this script lands after the assembly's own
            // scripts in the page.
            return content.Replace("<!--[Scripts.js]-->", "<script type=\"text/javascript\" src=\"" + baseScript + "\"></script>" + " <!--[Scripts.js]-->");
        }

        /// <summary>
        /// Renders a MultiAuth Login Page.
        /// </summary>
        /// <param name="context"></param>
        /// <param name="content"></param>
        public virtual void RenderMultiAuthLoginPage(HttpContext context, string content)
        {
            // Must run first, because the Add methods read the lists it creates and would throw on
            // null otherwise.
            LoadWebResources();

            content = AddCssWebResources(content);
            content = AddScriptWebResources(content);

            if (!GetType().Equals(typeof(MultiAuthLoginHandler)))
            {
                content = AddBaseScript(content);
            }

            // Keeps whatever content type the response already has.
            K2AuthenticationHandlerFactory.WriteResponse(context, content, context.Response.ContentType);
        }
    }
}
