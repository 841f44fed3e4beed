/*
 * Turns the physical paths of the web application's template pages into relative URLs, which
 * TemplateCacheGenerator keeps in a static field, uses as its per-culture cache keys, and later
 * maps back to files under the application root.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace SourceCode.BeltaTia.TemplateCaching
{
    internal class TemplateFileProvider : ITemplateFileProvider
    {
        /// <summary>
        /// Gets a list of Path to all the aspx / html page 
        /// Directories:
        /// 1. uiComponents
        /// 2. directives
        /// 
        /// Example: uiComponents/controlDataSource/cdsGUI.aspx or directives/K2Explorer/k2Folder.html
        /// 
        /// </summary>
        public IEnumerable<string> GetTemplateFiles()
        {
            List<string> templateFiles = new List<string>();

            // Union drops duplicate paths, and a missing folder under the application root makes
            // this throw.
            IEnumerable<string> files = Directory.EnumerateFiles(System.IO.Path.Combine(System.Web.HttpRuntime.AppDomainAppPath, "uiComponents"), "*.aspx", SearchOption.AllDirectories)
                        .Union(Directory.EnumerateFiles(System.IO.Path.Combine(System.Web.HttpRuntime.AppDomainAppPath, "uiComponents"), "*.html", SearchOption.AllDirectories))
                        .Union(Directory.EnumerateFiles(System.IO.Path.Combine(System.Web.HttpRuntime.AppDomainAppPath, "directives"), "*.aspx", SearchOption.AllDirectories))
                        .Union(Directory.EnumerateFiles(System.IO.Path.Combine(System.Web.HttpRuntime.AppDomainAppPath, "directives"), "*.html", SearchOption.AllDirectories));

            foreach (string file in files)
            {
                string url = file.Replace(System.Web.HttpRuntime.AppDomainAppPath, ""); // translate physical path to js path
                url = url.Replace(@"\", "/");
                // Trimming removes the leading slash that is left when the root path has no
                // trailing separator.
                url = url.Trim('/');
                templateFiles.Add(url);
            }

            return templateFiles;
        }
    }
}
