/*
 * Bundles script files from the site root into one JSON array of strings, each entry being a
 * file's text followed by CRLF. A dict parameter names a package file: a JSON object mapping file
 * names to sort keys, whose files are added in ascending key order. A list parameter names a JSON
 * array of files, each of which is either a script or, if it ends in .json, such a package. Names
 * containing ../ or ..\ are rejected with 400 and a missing file gives 404. A request with neither
 * parameter gets an empty array.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.Configuration;
using System.Linq;
using Newtonsoft.Json;
using SourceCode.Hosting.Client.BaseAPI;
using SourceCode.SmartObjects.Client;

namespace SourceCode.BeltaTia.WebServices
{
    public class PackageHandler : IHttpHandler
    {
        /// <summary>
        /// Matches two dots followed by either kind of slash, so "../a.js" and "..\a.js" are
        /// refused while "a..b.js" is allowed.
        /// </summary>
        private static readonly Regex PathTraversalRegEx = new Regex(@"\.\.(\\|/)", RegexOptions.Compiled | RegexOptions.CultureInvariant);

        public bool IsReusable
        {
            // The handler can be reused across requests because its only field is the static
            // regex.
            get { return true; }
        }

        public void ProcessRequest(HttpContext context)
        {
            var scripts = new List<string>();
            context.Response.Cache.SetCacheability(HttpCacheability.Public);
            context.Response.Cache.SetMaxAge(new TimeSpan(1, 0, 0));

            // Any If-Modified-Since header, whatever its date, is answered with 304 and no body.
            // Otherwise Last-Modified is set to the current time, so a client that sends back the
            // value it was given always gets a 304.
            var requestIfModifiedSince = context.Request.Headers.Get("If-Modified-Since");
            if (string.IsNullOrEmpty(requestIfModifiedSince))
                context.Response.Cache.SetLastModified(DateTime.Now);
            else
            {
                context.Response.StatusCode = 304;
                return;
            }

            //OLD approach - slows down designer load because it loads a lot of modules
            if (context.Request.Params["dict"] != null)
                ProcessPackage(ref scripts, context.Request.Params["dict"]);
            //NEW approach - populates the scripts from a simple list (fits my style of coding)
            else if (context.Request.Params["list"] != null)
            {
                var listName = context.Request.Params["list"];
                if (DoesFileNameContainPathTraversalCharacters(listName))
                {
                    throw new HttpException(400, $"Invalid list '{listName}'");
                }

                //Open the list and get all modules
                var fileList = JsonConvert.DeserializeObject<List<string>>(File.ReadAllText(HttpContext.Current.Server.MapPath("~/") + listName));

                //Populate the script contents into the scripts list (based on much simpler design then ordering them, not that needed)
                foreach (var file in fileList) ProcessFile(ref scripts, file);
            }

            context.Response.Output.Write(JsonConvert.SerializeObject(scripts));
        }

        internal void ProcessFile(ref List<string> scripts, string fileName)
        {
            if (DoesFileNameContainPathTraversalCharacters(fileName))
            {
                throw new HttpException(400, $"Invalid fileName '{fileName}'");
            }

            //Check if the file exists
            // Some files will be actual scripts, one of them will actually be another list
            if (File.Exists(HttpContext.Current.Server.MapPath("~/") + fileName))
            {
                // A .json entry is read as a name-to-order package, not as another list, and its
                // files are added at this point in the list in key order.
                if (fileName.EndsWith(".json", StringComparison.InvariantCultureIgnoreCase)) ProcessPackage(ref scripts, fileName);
                else scripts.Add(File.ReadAllText(HttpContext.Current.Server.MapPath("~/") + fileName) + "\r\n");
            }
            else
                throw new HttpException(404, "--script package not found--'" + fileName + "'");
        }

        internal void ProcessPackage(ref List<string> scripts, string packageName)
        {
            if (DoesFileNameContainPathTraversalCharacters(packageName))
            {
                throw new HttpException(400, $"Invalid package name '{packageName}'");
            }

            if (File.Exists(HttpContext.Current.Server.MapPath("~/") + "/" + packageName))
            {
                var items = JsonConvert.DeserializeObject<Dictionary<string, int>>(File.ReadAllText(HttpContext.Current.Server.MapPath("~/") + "/" + packageName));
                // For example, {"a.js":2,"b.js":1} adds b.js and then a.js. Entries here are
                // always read as plain text, so a .json name inside a package is added as-is
                // rather than expanded.
                foreach (var item in items.OrderBy(tmp => tmp.Value))
                {
                    if (DoesFileNameContainPathTraversalCharacters(item.Key))
                    {
                        throw new HttpException(400, $"Invalid filename '{item.Key}'");
                    }

                    scripts.Add(File.ReadAllText(HttpContext.Current.Server.MapPath("~/") + "/" + item.Key) + "\r\n");
                }
            }
            else
                throw new HttpException(404, "--script package not found--'" + packageName + "'");
        }

        private bool DoesFileNameContainPathTraversalCharacters(string fileName)
        {
            // A null, empty or blank name throws ArgumentNullException instead of returning false,
            // so it surfaces as a server error rather than a 400.
            if (string.IsNullOrWhiteSpace(fileName)) throw new ArgumentNullException(nameof(fileName));

            return PathTraversalRegEx.IsMatch(fileName);
        }
    }
}
