using System;
using Microsoft.Ajax.Utilities;
using System.Web;
using System.Web.Optimization;

namespace SourceCode.Forms.AppFramework
{
    /// <summary>
    /// Extension of the IBundleTransform
    /// <para>
    /// Handles the processing of the bundle being served, setting its content type
    /// </para>
    /// </summary>
    public class CssBundleTransform : IBundleTransform
    {
        private readonly CssSettings _cssSettings;

        /// <summary>
        /// Initializes a new instance of the CssBundleTransform class with the specified settings for the minifier.
        /// </summary>
        /// <param name="cssSettings">Settings to use when minifying.</param>
        public CssBundleTransform(CssSettings cssSettings)
        {
            _cssSettings = cssSettings;
        }

        /// <summary>
        /// IBundleTransform Process function. Sets the ContentType of the respons
        /// </summary>
        /// <param name="context">The BundleContext.</param>
        /// <param name="response">The response that will be served back to the client.</param>
        public void Process(BundleContext context, BundleResponse response)
        {
            if (context == null)
                throw new ArgumentNullException("context");
            if (response == null)
                throw new ArgumentNullException("response");

            // Only the content type is set here; minification is done per item by the item
            // transform.
            response.ContentType = "text/css";
        }
    }
}
