/*
 * Serves runtime resources to the browser. The request's method parameter names one or more
 * operations, separated by commas or semicolons, and ProcessRequest hands each one to a builder.
 * The builders return JavaScript for controllers, events or cultures, an embedded SVG sprite
 * sheet, or a custom control's script, style or image file. Every result goes into the
 * HandlerCacheEntry supplied by the base handler, which also carries the content type,
 * cacheability, expiry and last-modified values that each operation sets. Controller, event and
 * culture text is first looked up in Caching.Cache and is built from the forms client only on a
 * miss, then stored back. Operations not recognised here go to ProcessAdditionalMethods, which
 * subclasses override.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Reflection;
using System.Text;
using System.Web;
using SourceCode.Forms.Controls.Web.SDK.CustomControls;
using SourceCode.Forms.Utilities;
using FileInfo = SourceCode.Forms.Management.FileInfo;
using HandlerCacheEntry = SourceCode.Forms.AppFramework.BaseHandler.HandlerCacheEntry;

namespace SourceCode.Forms.Runtime
{
    /// <summary>
    /// Abstract base for the resource handlers. Subclasses add operations by overriding
    /// ProcessAdditionalMethods and can widen the cache key by overriding GetCacheKey.
    /// </summary>
    public abstract class BaseResourcesHandler : AppFramework.BaseHandler
    {
        /// <summary>
        /// Reusable, so one instance may serve several requests. This class declares no fields, and
        /// all per-request state travels in the context and entry passed to each method.
        /// </summary>
        public override bool IsReusable { get; } = true;

        protected override string GetCacheKey(HttpContext context)
        {
            // The key is the text form of the whole query string, prefixed and lowercased, so
            // requests that differ only in letter case share one entry. For example,
            // ?method=GetEvents&ID=x gives rtres_method=getevents&id=x. Posted form fields are not
            // part of the key.
            return string.Concat("rtres_", context.Request.QueryString).ToLowerInvariant();
        }

        protected override void ProcessRequest(HttpContext context, HandlerCacheEntry entry)
        {
            // Default for the script-producing operations. The SVG and custom-control branches
            // overwrite it.
            entry.ContentType = "text/javascript";

            // A single builder collects the output of every requested operation. After each text
            // operation, entry.Content is re-encoded from the whole builder, so it ends up holding
            // all outputs in request order, one per line. For example,
            // method=GetControllers,GetEvents yields the controller script followed by the events
            // script.
            StringBuilder serverToClientScript = new StringBuilder();
            
            // Both separators are accepted, so "GetEvents;GetCultureDetails" and
            // "GetEvents,GetCultureDetails" both give two operations. An empty segment, such as
            // the one a trailing comma produces, falls through to the default branch.
            var methods = context.Request["method"].Split(',', ';');
            foreach (var method in methods)
            {
                // Uppercased with the invariant culture so that operation names match regardless
                // of case.
                var standardMethodName = method.ToUpperInvariant();
                switch (standardMethodName)
                {
                    case "GETCONTROLLERS":
                        serverToClientScript.AppendLine(GetControllers(context, entry));
                        entry.Content = System.Text.Encoding.UTF8.GetBytes(serverToClientScript.ToString());
                        break;
                    case "GETCULTUREDETAILS":
                        serverToClientScript.AppendLine(GetCultureDetails(context, entry));
                        entry.Content = System.Text.Encoding.UTF8.GetBytes(serverToClientScript.ToString());
                        break;
                    case "GETEVENTS":
                        serverToClientScript.AppendLine(GetEvents(context, entry));
                        entry.Content = System.Text.Encoding.UTF8.GetBytes(serverToClientScript.ToString());
                        break;
                    case "GETSVGTEMPLATE":
                        string controlName = context.Request["control"];
                        // The sprite sheet is sent as XML with private cacheability. If it is
                        // combined with script operations, those outputs also sit under this
                        // content type.
                        entry.ContentType = "application/xml";

                        string svgContent = GetSvgTemplate(controlName);

                        entry.Cacheability = System.Web.HttpCacheability.Private;

                        serverToClientScript.AppendLine(svgContent);
                        entry.Content = System.Text.Encoding.UTF8.GetBytes(serverToClientScript.ToString());
                        break;

                    case "GETCUSTOMCONTROLSCRIPTFILE":

                        // The ref arguments let the helper set the content type on both the
                        // response and the entry. A null result still appends a line break,
                        // because StringBuilder.AppendLine(null) writes only the newline.
                        serverToClientScript.AppendLine(GetCustomControlScriptfile(ref context, ref entry));
                        entry.Content = System.Text.Encoding.UTF8.GetBytes(serverToClientScript.ToString());
                        break;
                    case "GETCUSTOMCONTROLSTYLEFILE":

                        serverToClientScript.AppendLine(GetCustomControlStyleFile(ref context, ref entry));
                        entry.Content = System.Text.Encoding.UTF8.GetBytes(serverToClientScript.ToString());
                        break;
                    case "GETCUSTOMCONTROLIMAGEFILE":
                        // Writes raw bytes straight into entry.Content and bypasses the text
                        // builder. A later text operation in the same request would overwrite them
                        // with the builder's contents.
                        GetCustomControlImageFile(ref context, ref entry);
                        break;

                    default:
                        // Receives the operation name in its original case. The base
                        // implementation throws, so any name that no subclass handles fails the
                        // request.
                        serverToClientScript.AppendLine(ProcessAdditionalMethods(method, context, entry));
                        entry.Content = System.Text.Encoding.UTF8.GetBytes(serverToClientScript.ToString());
                        break;
                }
            }
        }

        /// <summary>
        /// Reads its parameters from the form body on POST or from the query string on GET. A
        /// non-empty fileName is looked up by name and takes priority over fileHash, which is
        /// matched against stored hashes. Returns the file decoded as UTF-8, or null when no file
        /// matched or its data is empty.
        /// </summary>
        private string GetCustomControlScriptfile(ref HttpContext context, ref HandlerCacheEntry entry)
        {
            string strContent = null;
            NameValueCollection qsPosted = null;
            switch (context.Request.HttpMethod)
            {
                case "POST":
                    qsPosted = context.Request.Form;
                    break;
                case "GET":
                    qsPosted = context.Request.QueryString;
                    break;
            }

            // Set before the lookup, so it applies whether or not a file is found.
            entry.Cacheability = System.Web.HttpCacheability.Private;
            if (!string.IsNullOrEmpty(qsPosted["fileName"]))
            {
                //Gets controls via Name and its filename
                string controlFileHash = qsPosted["fileName"];
                string controlName = qsPosted["controlName"];

                // "js" is used only when fileName has no extension. For example, "widget" matches
                // a file named widget with a .js extension, while "widget.js" must match the
                // extension exactly.
                FileInfo file = GetCustomControlFileByName(controlName, controlFileHash, "js");
                if (file != null && file.Data != null && file.Data.Length != 0)
                {
                    strContent = System.Text.Encoding.UTF8.GetString(file.Data);
                }
                // The content type is set even when no file was found, in which case the response
                // carries only the empty line.
                context.Response.ContentType = entry.ContentType = "application/javascript";
            }
            else if (!string.IsNullOrEmpty(qsPosted["fileHash"]))
            {
                //Gets controls via Name and its Hash
                string controlFileHash = qsPosted["fileHash"];
                string controlName = qsPosted["controlName"];

                FileInfo file = GetCustomControlFile(controlName, controlFileHash);
                if (file != null && file.Data != null && file.Data.Length != 0)
                {
                    strContent = System.Text.Encoding.UTF8.GetString(file.Data);
                }
                context.Response.ContentType = entry.ContentType = "application/javascript";
            }

            return strContent;
        }

        /// <summary>
        /// Same flow as the script lookup, but it uses the "css" fallback, sets text/css, and acts
        /// only when the controlName key is present in the parameters.
        /// </summary>
        private string GetCustomControlStyleFile(ref HttpContext context, ref HandlerCacheEntry entry)
        {
            string strContent = null;
            NameValueCollection qsPosted = null;
            switch (context.Request.HttpMethod)
            {
                case "POST":
                    qsPosted = context.Request.Form;
                    break;
                case "GET":
                    qsPosted = context.Request.QueryString;
                    break;
            }

            entry.Cacheability = System.Web.HttpCacheability.Private;
            // Checks only that the key exists. An empty controlName still reaches the lookups.
            if (qsPosted["controlName"] != null)
            {
                if (!string.IsNullOrEmpty(qsPosted["fileName"]))
                {
                    //Gets controls via Name and its filename
                    string controlFileHash = qsPosted["fileName"];
                    string controlName = qsPosted["controlName"];

                    FileInfo file = GetCustomControlFileByName(controlName, controlFileHash, "css");
                    if (file != null && file.Data != null && file.Data.Length != 0)
                    {
                        strContent = System.Text.Encoding.UTF8.GetString(file.Data);
                    }
                    context.Response.ContentType = entry.ContentType = "text/css";
                }
                else if (!string.IsNullOrEmpty(qsPosted["fileHash"]))
                {
                    //Gets controls via Name and its Hash
                    string controlFileHash = qsPosted["fileHash"];
                    string controlName = qsPosted["controlName"];

                    FileInfo file = GetCustomControlFile(controlName, controlFileHash);
                    if (file != null && file.Data != null && file.Data.Length != 0)
                    {
                        strContent = System.Text.Encoding.UTF8.GetString(file.Data);
                    }
                    context.Response.ContentType = entry.ContentType = "text/css";
                }
            }
            return strContent;
        }

        /// <summary>
        /// Image counterpart of the script and style lookups. HTTP methods other than GET and POST
        /// return before the entry is touched. When no file matches, entry.Content is left as it
        /// was.
        /// </summary>
        private void GetCustomControlImageFile(ref HttpContext context, ref HandlerCacheEntry entry)
        {
            NameValueCollection qsPosted;
            switch (context.Request.HttpMethod)
            {
                case "POST":
                    qsPosted = context.Request.Form;
                    break;
                case "GET":
                    qsPosted = context.Request.QueryString;
                    break;
                default:
                    return;
            }

            entry.Cacheability = System.Web.HttpCacheability.Private;
            if (qsPosted["controlName"] != null)
            {
                // Getting a control by it's name and fileName

                string controlName = qsPosted["controlName"];
                // Unlike the style lookup, an empty control name ends the request here.
                if (string.IsNullOrEmpty(controlName)) return;

                FileInfo file = null;
                if (!string.IsNullOrEmpty(qsPosted["fileName"]))
                {
                    //Gets controls via Name and its filename
                    string controlFileHash = qsPosted["fileName"];
                    // With an extensionless fileName, any of these image extensions is accepted.
                    // For example, "logo" returns the first file named logo whose extension is
                    // .svg, .png, .jpg, .jpeg, .gif or .ico.
                    file = GetCustomControlFileByName(controlName, controlFileHash, "svg,png,jpg,jpeg,gif,ico");
                }
                else if (!string.IsNullOrEmpty(qsPosted["fileHash"]))
                {
                    //Gets controls via Name and its Hash
                    string controlFileHash = qsPosted["fileHash"];
                    file = GetCustomControlFile(controlName, controlFileHash);
                }
                if (file != null && file.Data != null && file.Data.Length > 0)
                {
                    // For example, ".PNG" becomes "PNG", which GetImageResponseType lowercases and
                    // maps to image/png.
                    var extension = file.Extension.Replace(".", "");
                    context.Response.ContentType = this.GetImageResponseType(extension);
                    entry.ContentType = context.Response.ContentType;
                    entry.Content = file.Data;
                    return;
                }
            }
        }

        /// <summary>
        /// Extension point for operation names the base switch does not know. By default it rejects
        /// them with ArgumentOutOfRangeException naming the method parameter.
        /// </summary>
        protected virtual string ProcessAdditionalMethods(string method, HttpContext context, HandlerCacheEntry entry)
        {
            throw new ArgumentOutOfRangeException(nameof(method));
        }

        #region Methods

        /// <summary>
        /// Splits the culture list on ';' or ',' and has StyleHelper expand it into detailed
        /// culture data. It then emits a script that assigns this data and the time-zone JSON to
        /// two single-quoted JavaScript variables, each escaped for that context. A UTC round-trip
        /// timestamp is written in a comment line, and the whole script sits inside CDATA comment
        /// markers.
        /// </summary>
        protected string BuildCultureDetails(string cultures)
        {
            StyleHelper styleHelper = new StyleHelper();
            string detailedCultures = styleHelper.GetDetailCultures(new List<string>(cultures.Split(';', ',')));
            return string.Format(@"//<![CDATA[
// Generated on {0}
var _runtimeCulturesValue = '{1}';
var _runtimeTimeZones = '{2}';
//]]>", DateTime.UtcNow.ToString("o"), AppFramework.BasePage.EscapeStringForJsVariable(detailedCultures), AppFramework.BasePage.EscapeStringForJsVariable(styleHelper.GetTimeZonesJson()));
        }

        /// <summary>
        /// Loads the definition by ID, as a view or a form according to type (matched
        /// case-insensitively), and has RuntimeXMLDefinition render its controller script.
        /// </summary>
        protected string BuildControllers(Guid id, string type, DateTime modified, string user)
        {
            var fc = ConnectionClass.GetFormsClient();
            Client.IClientObject obj = null;
            switch (type.ToUpperInvariant())
            {
                case "VIEW":
                    {
                        obj = fc.GetView(id);
                        break;
                    }
                case "FORM":
                    {
                        obj = fc.GetForm(id);
                        break;
                    }
            }

            var cntrlXmlDef = new AppFramework.RuntimeXMLDefinition(fc, obj);
            return cntrlXmlDef.BuildControllers(obj);
        }

        /// <summary>
        /// Same loading as BuildControllers, except that a form is fetched together with the
        /// requested state before its event script is rendered.
        /// </summary>
        protected string BuildEvents(Guid id, string state, string type, DateTime modified, string user)
        {
            var fc = ConnectionClass.GetFormsClient();
            Client.IClientObject obj = null;
            switch (type.ToUpperInvariant())
            {
                case "VIEW":
                    {
                        obj = fc.GetView(id);
                        break;
                    }
                case "FORM":
                    {
                        obj = fc.GetForm(id, state);
                        break;
                    }
            }

            var evtXmlDef = new AppFramework.RuntimeXMLDefinition(fc, obj);
            return evtXmlDef.BuildEvents(obj);
        }
        
        /// <summary>
        /// Sets caching headers on the entry, then returns the culture script from Caching.Cache,
        /// keyed by the raw culture list. On a miss the script is built only when the application
        /// connects as the app pool or the user is authenticated. Otherwise the request is
        /// redirected to UserResources.ashx with the same query string.
        /// </summary>
        protected string GetCultureDetails(HttpContext context, HandlerCacheEntry entry)
        {
            string cultures = context.Request["cultures"];

            // Unlike controllers and events, no Modified parameter is read here, so the
            // last-modified value is fixed at DateTime.MinValue.
            entry.LastModified = DateTime.MinValue;
            if (Caching.Cache.CultureDetailsConfiguration.Enabled)
            {
                entry.Expires = Caching.Cache.CultureDetailsConfiguration.AbsoluteExpiration;
                entry.Cacheability = Caching.Cache.CultureDetailsConfiguration.Cacheability;
            }
            else
                entry.Cacheability = System.Web.HttpCacheability.NoCache;

            string cultureDetails = Caching.Cache.GetCultureDetails(cultures);

            if (string.IsNullOrEmpty(cultureDetails))
            {
                if (ConnectionClass.ConnectAsAppPool || context.User.Identity.IsAuthenticated)
                {
                    cultureDetails = BuildCultureDetails(cultures);
                }
                else
                    context.Response.Redirect("UserResources.ashx?" + context.Request.QueryString);

                Caching.Cache.SetCultureDetails(cultures, cultureDetails);
            }

            return cultureDetails;
        }

        protected string GetControllers(HttpContext context, HandlerCacheEntry entry)
        {
            // Throws if ID is not a valid GUID, and long.Parse throws if Modified is missing or
            // not a number. Modified is read as UTC ticks, so Modified=0 gives DateTime.MinValue.
            Guid id = new Guid(context.Request["ID"]);
            string type = context.Request["Type"];
            DateTime modified = new DateTime(long.Parse(context.Request["Modified"]), DateTimeKind.Utc);
            string user = context.Request["User"];

            entry.LastModified = modified;
            if (Caching.Cache.ControllersConfiguration.Enabled)
            {
                entry.Expires = Caching.Cache.ControllersConfiguration.AbsoluteExpiration;
                entry.Cacheability = Caching.Cache.ControllersConfiguration.Cacheability;
            }
            else
                entry.Cacheability = System.Web.HttpCacheability.NoCache;

            // The cached text is keyed on ID, type, modification ticks and user, so a new Modified
            // value misses the cache and triggers a rebuild.
            string controllers = Caching.Cache.GetControllers(id, type, modified, user);

            if (string.IsNullOrEmpty(controllers))
            {
                if (ConnectionClass.ConnectAsAppPool || context.User.Identity.IsAuthenticated)
                {
                    controllers = BuildControllers(id, type, modified, user);
                }
                else
                    context.Response.Redirect("UserResources.ashx?" + context.Request.QueryString);

                Caching.Cache.SetControllers(id, type, modified, user, controllers);
            }

            return controllers;
        }

        /// <summary>
        /// State defaults to an empty string when absent. Cacheability is decided only after the
        /// event script is known, because its content can switch client caching off.
        /// </summary>
        protected string GetEvents(HttpContext context, HandlerCacheEntry entry)
        {
            Guid id = new Guid(context.Request["ID"]);
            string state = context.Request["State"] ?? string.Empty;
            string type = context.Request["Type"];
            DateTime modified = new DateTime(long.Parse(context.Request["Modified"]), DateTimeKind.Utc);
            string user = context.Request["User"];

            string events = Caching.Cache.GetEvents(id, state, type, modified, user);

            if (string.IsNullOrEmpty(events))
            {
                if (ConnectionClass.ConnectAsAppPool || context.User.Identity.IsAuthenticated)
                {
                    events = BuildEvents(id, state, type, modified, user);
                }
                else
                    context.Response.Redirect("UserResources.ashx?" + context.Request.QueryString);

                Caching.Cache.SetEvents(id, state, type, modified, user, events);
            }
            // skips caching if we have server side events defined, server events or start event are defined
            bool hasServerEvent = events.Contains("hasServerEvent");

            entry.LastModified = modified;
            // Any occurrence of the text "hasServerEvent" in the script forces NoCache, whatever
            // the configuration says. The server-side cache entry written above is kept either
            // way.
            if (Caching.Cache.EventsConfiguration.Enabled && !hasServerEvent)
            {
                
                entry.Expires = Caching.Cache.EventsConfiguration.AbsoluteExpiration;
                entry.Cacheability = Caching.Cache.EventsConfiguration.Cacheability;
            }
            else
                entry.Cacheability = System.Web.HttpCacheability.NoCache;

            return events;
        }

        /// <summary>
        /// Maps an extension without its dot, in any case, to a MIME type. Both "ico" and "icon"
        /// map to image/x-icon, any other extension gives application/octet-stream, and null gives
        /// an empty string.
        /// </summary>
        private string GetImageResponseType(string returnType)
        {
            string returnValue = "";

            if (returnType != null)
            {
                switch (returnType.ToLowerInvariant())
                {
                    case "svg":
                        returnValue = "image/svg+xml";
                        break;
                    case "png":
                        returnValue = "image/png";
                        break;
                    case "jpg":
                        returnValue = "image/jpg";
                        break;
                    case "jpeg":
                        returnValue = "image/jpeg";
                        break;
                    case "gif":
                        returnValue = "image/gif";
                        break;
                    case "ico":
                    case "icon":
                        returnValue = "image/x-icon";
                        break;
                    default:
                        returnValue = "application/octet-stream";
                        break;
                }
            }
            return returnValue;
        }

        /// <summary>
        /// Scans every file of the named control type and returns the first whose hash equals
        /// fileHash under ordinal, case-sensitive comparison. Returns null if none matches.
        /// </summary>
        private FileInfo GetCustomControlFile(string controlName, string fileHash)
        {
            ICustomControlRepository cc = new CustomControlRepository();
            Management.ControlTypeInfo controlTypeInfo = cc.GetControlTypeByName(controlName);
            foreach (FileInfo file in cc.GetControlFiles(controlTypeInfo))
            {
                if (file.Hash == fileHash) {
                    return file;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the first of the control's files, in repository order, whose name equals
        /// fileName without its extension, ignoring case. If fileName has an extension, the file's
        /// extension must equal it ignoring case, for example ".png". Otherwise a non-empty
        /// fallback list requires the file's extension, without its dot, to appear in that list.
        /// The list is compared case-sensitively and has duplicates and empty entries removed.
        /// </summary>
        private FileInfo GetCustomControlFileByName(string controlName, string fileName, string fallbackExtensions = "")
        {
            ICustomControlRepository cc = new CustomControlRepository();
            Management.ControlTypeInfo controlTypeInfo = cc.GetControlTypeByName(controlName);
            var controlFiles = cc.GetControlFiles(controlTypeInfo);
            string fileNameWithoutExtension = Path.GetFileNameWithoutExtension(fileName);
            string fileNameExtension = Path.GetExtension(fileName);

            List<string> fallbacks = new List<string>();
            if (!string.IsNullOrEmpty(fallbackExtensions))
            {
                foreach (var extension in fallbackExtensions.Split(';', ','))
                {
                    if (!string.IsNullOrEmpty(extension) && !fallbacks.Contains(extension))
                    {
                        fallbacks.Add(extension);
                    }
                }
            }
            foreach (FileInfo file in controlFiles)
            {
                if (file.Name.Equals(fileNameWithoutExtension, StringComparison.InvariantCultureIgnoreCase))
                {
                    if (!string.IsNullOrEmpty(fileNameExtension))
                    {
                        if (!file.Extension.Equals(fileNameExtension, StringComparison.InvariantCultureIgnoreCase))
                            continue;
                    }
                    else if (fallbacks.Count > 0 && !fallbacks.Contains(file.Extension.Replace(".", "")))
                        continue;
                    return file;
                }
            }
            return null;
        }

        /// <summary>
        /// Maps the four known control names, lowercased, to embedded sprite-sheet resources. Any
        /// other name returns an empty string.
        /// </summary>
        private string GetSvgTemplate(string controlName)
        {
            string svgContent = String.Empty;
            switch (controlName.ToLower())
            {
                case "tree":
                    svgContent = ReadResource("SourceCode.Forms.Styles.Themes._Dynamic.Tree.IconSvgSpriteSheet.svg");
                    break;
                case "paging":
                    svgContent = ReadResource("SourceCode.Forms.Styles.Themes._Dynamic.Paging.PagingSpriteSheet.svg");
                    break;
                case "dialog":
                    svgContent = ReadResource("SourceCode.Forms.Styles.Themes._Dynamic.Dialog.DialogIconSpriteSheet.svg");
                    break;
                case "dropdown":
                    svgContent = ReadResource("SourceCode.Forms.Styles.Themes._Dynamic.Dropdown.IconSvgSpriteSheet.svg");
                    break;
            }

            return svgContent;
        }

        /// <summary>
        /// Reads the named manifest resource of the executing assembly as text. StreamReader
        /// decodes it as UTF-8 unless a byte order mark says otherwise.
        /// </summary>
        private string ReadResource(string name)
        {
            Assembly a = Assembly.GetExecutingAssembly();
            string resName = name;
            using (Stream s = a.GetManifestResourceStream(resName))
            {
                using (StreamReader sr = new StreamReader(s))
                {
                    return sr.ReadToEnd();
                }
            }
        }
        #endregion
    }
}
