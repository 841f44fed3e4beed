using Newtonsoft.Json;

using SourceCode.BeltaTia.Proxies;
using SourceCode.WebDesigner.Logging;
using SourceCode.WebDesigner.Management;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Web;
using SourceCode.BeltaTia.Interfaces;


namespace SourceCode.BeltaTia.TemplateCaching
{
    /// <summary>
    /// Class for serialiaing and generating Json Files that contains the template caching.
    /// </summary>
    internal class TemplateCacheGenerator
    {
        #region constructor 

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="appDomainPath"></param>
        public TemplateCacheGenerator(string appDomainPath = null, ITemplateFileProvider provider = null, IHttpServerUtilityProxy server = null, IWebLogger logger = null)
        {
            // Every dependency is optional; a null argument makes the matching property fall back
            // to a default on first use (new provider or proxy, the shared logger,
            // HttpRuntime.AppDomainAppPath).
            this._appDomainPath = appDomainPath;
            this._provider = provider;
            this._serverUtility = server;
            this._logger = logger;
        }

        #endregion

        #region private properties

         
        internal const string Templates_Path = "templates";

        private string _appDomainPath;

        private IWebLogger _logger;

        private IHttpServerUtilityProxy _serverUtility;

        private ITemplateFileProvider _provider;

        private string _templatesPath;

        /// <summary>
        /// Static, so the template file list is read once per AppDomain and shared by every
        /// instance, including instances given a different provider.
        /// </summary>
        private static IEnumerable<string> _templateFiles = null;

        /// <summary>
        /// Static cache keyed by culture name, then by template url. EnsureTemplateCache fills it
        /// and ClearCache empties it for all instances.
        /// </summary>
        private static Dictionary<string, Dictionary<string, TemplateFileItem>> _templateCache = new Dictionary<string, Dictionary<string, TemplateFileItem>>();

        #endregion


        #region private methods
        private ITemplateFileProvider Provider
        {
            get
            {
                if (_provider == null)
                {
                    _provider = new TemplateFileProvider();
                }
                return _provider;
            }
        }

        private IHttpServerUtilityProxy Server
        {
            get
            {
                if (_serverUtility == null)
                {
                    _serverUtility = new HttpServerUtilityProxy();
                }
                return _serverUtility;
            }
        }

        private IWebLogger Logger
        {
            get
            {
                if (_logger == null)
                {
                    // The fallback logger is fetched on every access and never stored in _logger.
                    return WebDesigner.Logging.Logger.GetLogger();
                }
                return _logger;
            }
        }



        /// <summary>
        /// Gets the application AppDomainPath. This is necessary for the mapping of aspx page paths to physical paths
        /// </summary>
        private string AppDomainPath
        {
            get
            {
                if (_appDomainPath == null)
                    return HttpRuntime.AppDomainAppPath;
                return _appDomainPath;
            }
        }


        /// <summary>
        /// Gets the Assembly version param freom the given URL (e.g. /templates/TemplateCache.js?_v=2.0.0.0)
        /// </summary>
        /// <param name="url"></param>
        /// <returns></returns>
        private string GetAssemblyVersion(string url)
        {
            int firstIndex = url.IndexOf("=") + 1;
            if (firstIndex > 0)
                return url.Substring(firstIndex, url.Length - firstIndex);
            else
                return string.Empty;
        }

        /// <summary>
        /// Gets the template path
        /// </summary>
        private string TemplatesPath
        {
            get
            {
                if (_templatesPath == null)
                {
                    // Resolved once per instance through the server proxy, so it maps the virtual
                    // "~/templates/" folder.
                    _templatesPath = Server.MapPath(string.Format("~/{0}/", Templates_Path.Replace('\\', '/')));
                }
                return _templatesPath;
            }
        }

        /// <summary>
        /// Gets the Template File Path (physical path of the template js file, e.g. k2\templates\templates.en-GB.js)
        /// </summary>
        /// <param name="culture"></param>
        /// <returns></returns>
        private string GetTemplateFilePath(string culture)
        {
            // One cache file per culture, e.g. culture "en-GB" gives "templates.en-GB.js" in the
            // templates folder.
            return Path.Combine(TemplatesPath, string.Format("templates.{0}.js", culture)); // Path
        }


        /// <summary>
        /// Gets a list of Path to all the aspx / html page 
        /// Directories:
        /// 1. uiComponents
        /// 2. directives
        /// 
        /// Example: uiComponents/controlDataSource/cdsGUI.aspx or directives/K2Explorer/k2Folder.html
        /// 
        /// </summary>
        private IEnumerable<string> TemplateFiles
        {
            get
            {
                if (_templateFiles == null)
                {
                    _templateFiles = Provider.GetTemplateFiles();
                }
                return _templateFiles;
            }
        }

        #endregion

        #region public methods

        /// <summary>
        /// Checks the cache, if a template is not there, we create the cache
        /// </summary>
        public void EnsureTemplateCache()
        {
            // Loads the static file list before any culture is processed.
            IEnumerable<string> templateFiles = this.TemplateFiles; 
            string[] supportedCulture = Utilities.SupportedCultures.Split(';');

            foreach (string culture in supportedCulture)
            {
                // A culture that is already cached is neither reloaded nor checked against the
                // source files again until ClearCache runs.
                if (!_templateCache.ContainsKey(culture))
                {
                    string jsonTemplatePath = GetTemplateFilePath(culture);

                    // When no JSON file exists for a culture, nothing is cached and none is
                    // generated here; only GenerateTemplates writes the files.
                    if (File.Exists(jsonTemplatePath))
                    {
                        Dictionary<string, TemplateFileItem> templates = null;
                        using (StreamReader r = new StreamReader(jsonTemplatePath))
                        {
                            string json = r.ReadToEnd();
                            templates = JsonConvert.DeserializeObject<Dictionary<string, TemplateFileItem>>(json);
                        }

                        _templateCache[culture] = templates;
                        // Re-renders entries whose source file changed since the JSON was written,
                        // but only in memory; the file on disk is left as it was.
                        EnsureLatestCacheContent(culture);
                    }
                }
            }
        }

        private void SetVersionedUrls(Dictionary<string, TemplateFileItem> templates)
        {
            Dictionary<string, TemplateFileItem> tempStore = new Dictionary<string, TemplateFileItem>();
            foreach (var kvp in templates)
            {
                // Each key gets the version suffix, e.g. "a/b.html" becomes "a/b.html?_v="
                // followed by the assembly file version. A new key that already exists in the
                // dictionary is skipped and is therefore lost after the Clear below.
                var newUrl = string.Format("{0}?_v={1}", kvp.Key, Utilities.AssemblyFileVersion);
                if (!templates.ContainsKey(newUrl))
                {
                    tempStore.Add(newUrl, kvp.Value); // add new key and value to temp store
                }
            }
            templates.Clear(); //remove all the old templates
            foreach (var tempKVP in tempStore)
            {
                templates[tempKVP.Key] = tempKVP.Value; //then add the new keys
            }

        }

        /// <summary>
        /// Ensures the latest cached content. If for instance, the aspx in the cached files are different from the aspx in the template directory, we reserialize
        /// </summary>
        /// <param name="culture"></param>
        private void EnsureLatestCacheContent(string culture)
        {
            var cacheTemplate = _templateCache[culture];
            var newFiles = new List<string>();
            foreach (string url in TemplateFiles)
            {
                string fixedUrl = this.GetFixedPath(url);

                foreach (var tCacheKvp in cacheTemplate)
                {
                    // Substring match, so a cache key carrying a "?_v=" suffix still matches its
                    // plain url, and one url can match several keys.
                    if (tCacheKvp.Key.Contains(url)) //find which aspx in the cachedTemplate correspond to the url of aspx
                    {
                        string md5Hash = null;
                        using (FileStream file = File.OpenRead(fixedUrl))
                        {
                            md5Hash = this.GetHash(file); // Get the md5 hash of the file to cache (change of the aspx is due to culturised content, e.g. (EnvironmentField files in CDS  window)
                        }

                        // The first mismatching key is enough to mark the file stale, so the inner
                        // loop stops there.
                        if (!tCacheKvp.Value.Md5Hash.Equals(md5Hash))
                        {
                            newFiles.Add(url);
                            break;
                        }
                    }
                }
            }


            if (newFiles.Count > 0)
            {
                // GenerateFromFiles keys its results by the plain url, which overwrites or adds
                // those entries next to any versioned keys.
                Dictionary<string, TemplateFileItem> newTCache = this.GenerateFromFiles(newFiles, culture);
                foreach (var newFile in newTCache)
                {
                    cacheTemplate[newFile.Key] = newFile.Value;
                }
                _templateCache[culture] = cacheTemplate;
            }
        }


        /// <summary>
        /// Generates the TemplateCache Files. Inside the TemplateCache files are the following:
        /// MD5 hash of the aspx files, 
        /// the aspx files with the corresponding culturised properties
        /// file name (.js which will be used to identify the cache to use, depending on the language preference of the user, default is k2templates.en-GB.js)
        /// version (version of the cache)
        /// </summary>
        public void GenerateTemplates()
        {
            string[] supportedCulture = Utilities.SupportedCultures.Split(';');
            foreach (string culture in supportedCulture)
            {
                string jsonTemplatePath = GetTemplateFilePath(culture);
                // Every file is rendered again for each culture, because GenerateFromFiles sets
                // the thread UI culture before it renders.
                Dictionary<string, TemplateFileItem> templateCache = this.GenerateFromFiles(this.TemplateFiles, culture);
                if (!Directory.Exists(TemplatesPath))
                {
                    Directory.CreateDirectory(TemplatesPath);
                }

                string json = JsonConvert.SerializeObject(templateCache);

                if (File.Exists(jsonTemplatePath))
                {
                    // The old file is deleted first, so a failed write leaves the culture with no
                    // cache file.
                    File.Delete(jsonTemplatePath);
                }

                using (StreamWriter file = new StreamWriter(jsonTemplatePath))
                {
                    file.Write(json);
                }

            }

        }

        #endregion


        #region internal properties
        /// <summary>
        /// Gets the current template cache
        /// </summary>
        internal static IReadOnlyDictionary<string, Dictionary<string, TemplateFileItem>> TemplateCache
        {
            get
            {
                return _templateCache;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the templates are updated.
        /// The template will be updated, when the the code is compiled (CI). For development, we need to dynamically create the Cache, this is for performance gain
        /// </summary>
        /// 
        internal static bool IsTemplatesUpdated { get; set; }
        #endregion

        #region internal methods
        /// <summary>
        /// Clears the js Cache Templates, incase users customized the template cache
        /// </summary>
        internal void ClearCache()
        {
            // Empties the shared static cache, so the next EnsureTemplateCache reloads every
            // culture from disk.
            _templateCache.Clear();
        }
        #endregion
        #region private methods
        private string GetFixedPath(string url)
        {
            // Template urls use '/', so they are turned into a Windows relative path before being
            // combined with the application root.
            string fixedUrl = url.Replace("/", "\\"); // use windows path
            string aspxPath = Path.Combine(AppDomainPath, fixedUrl);
            return aspxPath.Trim('/');
        }
        private Dictionary<string, TemplateFileItem> GenerateFromFiles(IEnumerable<string> templateFiles, string culture)
        {
            Dictionary<string, TemplateFileItem> templateCache = new Dictionary<string, TemplateFileItem>();

            // Sets the UI culture of the current request thread for this render only; the
            // previous culture is restored afterwards.
            CultureInfo previousUICulture = System.Threading.Thread.CurrentThread.CurrentUICulture;
            System.Threading.Thread.CurrentThread.CurrentUICulture = new CultureInfo(culture);

            try
            {
                foreach (string url in templateFiles)
                {
                    string aspxPath = this.GetFixedPath(url);

                    // HTML files are stored verbatim without running ASP.NET; any url containing
                    // ".html" takes this branch.
                    if (url.Contains(".html"))
                    {
                        using (var reader = new System.IO.StreamReader(aspxPath))
                        {
                            string md5 = this.GetHash(reader.BaseStream);
                            // Hashing reads the stream to its end, so it is rewound before the content
                            // is read.
                            reader.BaseStream.Position = 0; // reset the stream position
                            string fileContent = reader.ReadToEnd();
                            // Line breaks are removed from the content, which is what the cache
                            // serves; the hash is taken from the raw file.
                            templateCache[url] = new TemplateFileItem() { Content = fileContent.Replace(Environment.NewLine, ""), Md5Hash = md5 };
                            continue;
                        }
                    }

                    using (StringWriter txt = new StringWriter())
                    {
                        try
                        {
                            string filePath = url.Insert(0, "~/");
                            // Server.Execute runs the page in the current culture, and the rendered
                            // markup is written to the StringWriter.
                            Server.Execute(filePath, txt, false); // much more efficient that dealing with string, return a StringBuilder instance

                            string md5 = null;
                            using (FileStream file = File.OpenRead(aspxPath))
                            {
                                md5 = this.GetHash(file);
                            }

                            StringBuilder content = txt.GetStringBuilder();
                            content.Replace(Environment.NewLine, "");

                            templateCache[url] = new TemplateFileItem() { Content = content.ToString(), Md5Hash = md5 };

                            continue;
                        }
                        catch (Exception ex)
                        {
                            // A page that fails to render is logged and left out of the result, so for
                            // a stale page the older cached entry stays in place.
                            Logger.LogException(ex, string.Format("Error parsing ASPX file, {0}", url), new SessionLogInfo(), "GenerateFromFiles");
                            continue;
                        }
                    }


                }
            }
            finally
            {
                System.Threading.Thread.CurrentThread.CurrentUICulture = previousUICulture;
            }

            return templateCache;

        }

        /// <summary>
        /// Gets the hash of the file. We can then detect the differences between before (cache) and now (current aspx)
        /// </summary>
        /// <param name="stream"></param>
        /// <returns></returns>
        private string GetHash(Stream stream)
        {
            MD5 md5 = MD5.Create();
            byte[] bHash = md5.ComputeHash(stream);
            // Upper-case hex without separators, 32 characters for an MD5 hash.
            return BitConverter.ToString(bHash).Replace("-", string.Empty); // removes the '-' in the hash
        }
        #endregion
    }
}
