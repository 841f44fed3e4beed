/*
 * Per-file transform for JavaScript bundles. For files served from embedded resources, it replaces
 * server-tag web resource expressions with real URLs and relabels the path. It then minifies
 * unless minification is off or the file already ends in .min.js, and finally prefixes a comment
 * naming the source. Minifier errors keep the unminified text behind an error comment, and any
 * exception is rethrown with the path attached.
 */
using Microsoft.Ajax.Utilities;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.Optimization;
using System.Web.UI;
namespace SourceCode.Forms.AppFramework
{
    public class JsBundleItemTransform : IItemTransform
    {
        public string Process(string includedVirtualPath, string input)
        {
            try
            {
                var isAlreadyMinified = false;

                if (includedVirtualPath.EndsWith(".min.js", StringComparison.OrdinalIgnoreCase))
                    isAlreadyMinified = true;

                if (BundleVirtualPathProvider.IsEmbeddedPath(includedVirtualPath))
                {
                    // Matches text from "<%=" to "%>" made only of letters, digits, parentheses,
                    // dots, underscores, quotes, hyphens and whitespace.
                    var match = Regex.Match(input, @"<%=[\s]*[WebResource][A-Za-z0-9()._""\s\-]*[\s]*(%>)");
                
                    if (match.Success)
                    {
                        string resDestination = null;
                        Page p = new Page();
                        var cScript = p.ClientScript;                        
                        // The assembly and class used for GetWebResourceUrl are decoded from the
                        // embedded virtual path built by JsBundle.IncludeEmbedded.
                        var resourceClassType = System.Reflection.Assembly.Load(BundleVirtualPathProvider.GetEmbeddedResourceAssemblyName(includedVirtualPath)).GetType(BundleVirtualPathProvider.GetEmbeddedResourceClassName(includedVirtualPath));

                        for (; match.Success; match = match.NextMatch())
                        {
                            // The first double-quoted run is taken as the resource name, stripped
                            // of quotes and apostrophes; Replace then swaps every identical
                            // occurrence in the file.
                            resDestination = Regex.Match(match.Value, @"""[A-Za-z0-9()._""\s\-]*""").Value.Trim(new char[] { '"' }).Trim(new char[] { '\'' });
                            resDestination = cScript.GetWebResourceUrl(resourceClassType, resDestination);
                            input = input.Replace(match.Value, resDestination);
                        }
                    }

                    includedVirtualPath = BundleVirtualPathProvider.GetEmbeddedResourceName(includedVirtualPath) + " (Embedded resource)";
                }

                if (BundlingUtility.UseMinifiedFiles && !isAlreadyMinified)
                {                
                    var minifier = new Minifier();
                    var content = minifier.MinifyJavaScript(input, BundlingUtility.MinimisationCodeSettings);
                
                    // With errors, the result is the original input led by the error comment, not
                    // a partial minification.
                    if (minifier.ErrorList.Count > 0)
                    {
                        input = GenerateErrorResponse(input, minifier.ErrorList);

                    }
                    else
                    {
                        input = content;
                    }
                    GC.Collect();                   
                }
                return $"/*!\n {includedVirtualPath}\n*/\n{input}";                
            }
            catch (Exception ex)
            {
                throw new  Exception($"Unable to process JS bundle for virtualPath :'{includedVirtualPath}'",ex) ;
            }
        }

        internal static string GenerateErrorResponse(string input, IEnumerable<object> errors) 
        {
            var sb = new StringBuilder();
            sb.Append("/* ");
            sb.Append("MinifyError\r\n");
            foreach (var e in errors)
            {
                sb.Append(e.ToString()).Append("\r\n");
            }
            sb.Append(" */\r\n");
            sb.Append(input);
            return sb.ToString();
        }
    }
}
