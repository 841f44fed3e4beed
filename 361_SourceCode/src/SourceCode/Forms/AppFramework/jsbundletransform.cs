/*
 * Whole-bundle transform for JsBundle that rejects a null context or response and otherwise leaves
 * the content as the item transforms produced it.
 */
using System;
using System.Web.Optimization;
using Microsoft.Ajax.Utilities;

namespace SourceCode.Forms.AppFramework
{
    /// <summary>
    /// Sets the JavaScript content type on the bundle response.
    /// </summary>
    public class JsBundleTransform : IBundleTransform
    {
        private readonly CodeSettings _codeSettings;

        public JsBundleTransform(CodeSettings codeSettings)
        {            
            _codeSettings = codeSettings;
        }

        public void Process(BundleContext context, BundleResponse response)
        {
            if (context == null)
            {
                throw new ArgumentNullException("context");
            }

            if (response == null)
            {
                throw new ArgumentNullException("response");
            }

            // Only the content type is set; the bundle content is not changed here.
            response.ContentType = "text/javascript";
        }
    }
}
