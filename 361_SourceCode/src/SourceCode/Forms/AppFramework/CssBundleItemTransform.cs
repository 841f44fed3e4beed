using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.Optimization;
using Microsoft.Ajax.Utilities;
using System.Text.RegularExpressions;
using System.Web.UI;
using System.Reflection;

namespace SourceCode.Forms.AppFramework
{
    /// <summary>
    /// Extension of the IItemTransform
    /// <para>
    /// Handles all the processing for an embedded resource
    /// </para>
    /// </summary>
    public class CssBundleItemTransform : IItemTransform
    {
        /// <summary>
        /// Group 1 captures the URL inside url(...), without optional surrounding quotes or
        /// whitespace.
        /// </summary>
        private const string CssUrlRegex = @"url[\s]*\([\s]*['""]?([^\'"")]*)['""]?[\s]*\)";

        /// <summary>
        /// IItemTransform Process function. Used to take the Css file and perform any required processing.
        /// </summary>
        /// <param name="includedVirtualPath">The virtual path to the .css file.</param>
        /// <param name="input">The contents of the .css file.</param>
        /// <returns>The processed contents of the .css file.</returns>
        public string Process(string includedVirtualPath, string input)
        {
            try
            {
                // An application at the site root has ApplicationPath "/"; it is emptied to avoid
                // a double slash in the joined paths.
                string appPath = HttpContext.Current.Request.ApplicationPath;
                if (appPath == "/")
                    appPath = string.Empty;

                // Example: app "/app" and "~/Css/a.css" give "/app/Bundles/Css/a.css", then
                // prefixed with the scheme and host.
                string relPath = appPath + "~/Bundles/Css/".Replace("~","") + includedVirtualPath.Substring(includedVirtualPath.LastIndexOf('/') + 1);
                string absPath = appPath + includedVirtualPath.Replace("~", "");

                relPath = HttpContext.Current.Request.Url.GetLeftPart(UriPartial.Authority) + relPath;
                Uri relativeUri = new Uri(relPath, UriKind.Absolute);

                //Convert embedded resource virtualpath to file name
                if (BundleVirtualPathProvider.IsEmbeddedPath(includedVirtualPath))
                {
                    // WebResource tags must be resolved before the path is relabelled, because the
                    // assembly and class are decoded from the original embedded path.
                    input = ReplaceWebResourceStatements(input, BundleVirtualPathProvider.GetEmbeddedResourceAssemblyName(includedVirtualPath), BundleVirtualPathProvider.GetEmbeddedResourceClassName(includedVirtualPath));
                    includedVirtualPath = BundleVirtualPathProvider.GetEmbeddedResourceName(includedVirtualPath) +  " (Embedded resource)";     // set the includedVirtualPath to be the embedded resource name
                }

                //Handle @import processing
                int depth = 200;    // depth is set to something very high in case of recursion, which is unlikely - but to prevent ever-inf loops....
                // Depth caps nested @import expansion at 200 levels.
                input = CombinedResourceHandler.DoCssImports(relativeUri, absPath, input, ref depth); // Must do this before handling URL statements so we can return rel URL based off
                // the abs css URL
                input = CombinedResourceHandler.FixCssUrls(relativeUri, absPath, input);

                // Minification Process
                if (BundlingUtility.UseMinifiedFiles)
                {

                    Minifier min = new Minifier();
                    var outputString = min.MinifyStyleSheet(input, BundlingUtility.MinimisationCssSettings);
                    // On minifier errors the unminified CSS is served with the errors prepended as
                    // a comment, so the bundle still works.
                    if(min.ErrorList.Count > 0)
                        input = GenerateErrorResponse(input, min.ErrorList);
                    else
                        input = outputString;

                    GC.Collect();
                }

                return "/*!\n " + includedVirtualPath + "\n*/\n" + input;
            }
            catch (Exception ex)
            {
                throw new Exception("Unable to process Css bundle for virtualPath :'" + includedVirtualPath + "'", ex);
            }
        }
        internal static string GenerateErrorResponse(string input, IEnumerable<object> errors)
        {
            StringBuilder modifiedInput = new StringBuilder();
            modifiedInput.Append("/* ");
            modifiedInput.Append("MinifyError").Append("\r\n");
            foreach (object err in errors) {
                   modifiedInput.Append(err.ToString()).Append("\r\n");
            }   
            modifiedInput.Append(" */\r\n");
            modifiedInput.Append(input);
            return modifiedInput.ToString();
        }

        /// <summary>
        /// Used to replace WebResource.axd calls with full url links
        /// </summary>
        /// <param name="input">The contents of the Css.</param>
        /// <param name="assemblyName">The name of the Assembly connected to the resource.</param>
        /// <param name="assemblyClassName">The class containing the collection of resources where webresource is stored.</param>
        /// <returns>The contents of the Css where all Webresource instances have been replaced with urls.</returns>
        public static string ReplaceWebResourceStatements(string input, string assemblyName, string assemblyClassName)
        {
            // The bracket class matches any one letter of "WebResource", not the whole word, so
            // other <%= ... %> tags with these characters can match too.
            Match m = Regex.Match(input, @"<%=[\s]*[WebResource][A-Za-z0-9()._""\s\-]*[\s]*(%>)");
            if (m.Success)
            {
                string resourcePath = null;

                Page pageHolder = new Page();
                ClientScriptManager csm = pageHolder.ClientScript;
                // Assembly.Load throws if the assembly cannot be found; that surfaces through the
                // outer catch in Process.
                Type classType = System.Reflection.Assembly.Load(assemblyName).GetType(assemblyClassName);

                while (m.Success)
                {
                    resourcePath = Regex.Match(m.Value, @"""[A-Za-z0-9()._""\s\-]*""").Value.Trim(new char[] { '"' });
                    resourcePath = csm.GetWebResourceUrl(classType, resourcePath);

                    // Replace swaps every copy of the matched text, so repeated identical tags are
                    // all handled on the first pass.
                    input = input.Replace(m.Value, resourcePath);
                    m = m.NextMatch();
                }
            }
            
            return input;
        }
    }
}
