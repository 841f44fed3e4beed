/*
 * Wraps the response TextWriter and rewrites HTML as it streams through, so that script and
 * stylesheet references matching the configured URL patterns are replaced by combined URLs. Text
 * is buffered one tag at a time in _builder. Whole script elements, marked style elements and
 * marked elements are held until they can be classified; combinable references are collected into
 * lists, and everything else goes to the inner writer. At </head> the combined stylesheet link and
 * held styles are emitted. At </body> the combined script groups, with their interleaved inline
 * scripts, and the remaining held items are emitted. After </html> all input passes straight
 * through. The URL cache and the pre-request set are static, so every request shares them.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Text;
using System.Threading;
using System.Web;
using System.Xml;
using SourceCode.Forms.Management;
using SourceCode.Forms.Utilities;

namespace SourceCode.Forms.AppFramework
{
    /// <summary>
    /// Detects script/style resources that can be combined together via CombinedResourceHandler,                
    /// and combines them when writing the end of an html request.
    /// It will combine scripts that are written before the body end into their respective places and dynamic styles that are written at the end of head into their placess preserving the order.
    /// Usage:
    /// Script Tag: &lt;script type="text/javascript" src="url" combine="true" preserve-order="true"&gt;&lt;/script&gt;
    /// Link Tag:: &lt;link type="text/css" rel="stylesheet" href="url" combine="true" preserve-order="true" /&gt;
    /// Inline Style Tag: &lt;style type="text/css" combine="true" preserve-order="true">&lt;/style&gt;
    /// </summary>
    public class CombinedResourceWriter : TextWriter
    {
        public static string PreserveOrderAttribute = "preserve-order";
        public static string ExternalJs = "external-js";
        public static string ExternalCss = "external-css";
        /// <summary>
        /// IsCombinable results keyed by the exact URL text, shared by all writers and touched only
        /// under _combinableSync; nothing ever removes an entry.
        /// </summary>
        private static Dictionary<string, bool> _combinableCache = new Dictionary<string, bool>();
        /// <summary>
        /// Combined URLs whose pre-request has completed; access is guarded by locking the set
        /// itself.
        /// </summary>
        private static HashSet<string> _preRequestedUrls = new HashSet<string>();
        private static object _combinableSync = new object();
        private static readonly char[] _quoteAndApos = new[] { '"', '\'' };
        private static readonly char[] _commaAndSemiComma = new[] { ',', ';' };
        /// <summary>
        /// Set once &lt;/html&gt; has been seen; from then on Write forwards each character
        /// unbuffered.
        /// </summary>
        private bool _isFinishing;
        /// <summary>
        /// True while a whole element is being held, so the '&lt;' of its closing tag does not
        /// flush the buffer.
        /// </summary>
        private bool _readFullTag;
        /// <summary>
        /// Entry i holds the non-combinable script elements that followed combined group i; it
        /// always has as many entries as _scriptReferences.
        /// </summary>
        private List<List<string>> _afterScripts;
        /// <summary>
        /// Script elements met before any combinable script; they are written ahead of the first
        /// combined script.
        /// </summary>
        private List<string> _beforeScripts;
        /// <summary>
        /// Entry i holds the decoded URLs combined into script group i; it starts with one empty
        /// group.
        /// </summary>
        private List<List<string>> _scriptReferences;
        private List<string> _cssReferences;
        private StringBuilder _builder;
        private TextWriter _writer;
        private string _webSiteRoot;
        private int _combinedResourceFileIndex;
        /// <summary>
        /// Raised when a non-combinable script follows a group, so the next combinable script opens
        /// a new group and relative order is kept.
        /// </summary>
        private bool _incrementOnNextCombinedFile;
        private List<string> _afterStyles;
        private List<string> _externalCss;
        private List<string> _externalJs;

        public static string[] PathPatterns { get; private set; }
        public static string[] ExcludedPatterns { get; private set; }
        public static bool PreRequestCombinedUrls { get; private set; }

        static CombinedResourceWriter()
        {
            // Both lists are lowercased and split on commas or semicolons with empty entries
            // dropped, e.g. "a.axd;;b.axd" gives two patterns.
            PathPatterns = (ConfigurationManager.AppSettings["Forms.PostRenderCombining.PathPatterns"] ?? "WebResource.axd;ScriptResource.axd").ToLowerInvariant().Split(_commaAndSemiComma, StringSplitOptions.RemoveEmptyEntries);
            ExcludedPatterns = (ConfigurationManager.AppSettings["Forms.PostRenderCombining.ExcludedPatterns"] ?? "").ToLowerInvariant().Split(_commaAndSemiComma, StringSplitOptions.RemoveEmptyEntries);
            // XmlConvert.ToBoolean accepts true, false, 1 and 0; lowercasing lets "True" pass, and
            // any other value makes the static constructor throw.
            PreRequestCombinedUrls = XmlConvert.ToBoolean((ConfigurationManager.AppSettings["Forms.PostRenderCombining.PreRequestCombinedUrls"] ?? "false").ToLowerInvariant());
        }

        /// <summary>
        /// Text of the most recent non-closing tag, used to tell whether a completed &lt;/style&gt;
        /// belongs to a preserve-order style.
        /// </summary>
        private string _currentOpeningTag = "";

        /// <summary>
        /// All output goes to innerWriter; webSiteRoot is prefixed to combined URLs when they are
        /// pre-requested.
        /// </summary>
        public CombinedResourceWriter(TextWriter innerWriter, string webSiteRoot)
        {
            _beforeScripts = new List<string>();
            _scriptReferences = new List<List<string>>();
            _scriptReferences.Add(new List<string>());

            _afterScripts = new List<List<string>>();
            _afterScripts.Add(new List<string>());
            _cssReferences = new List<string>();

            _builder = new StringBuilder();

            _writer = innerWriter;
            _webSiteRoot = webSiteRoot;

            _combinedResourceFileIndex = 0;
            _incrementOnNextCombinedFile = false;

            _afterStyles = new List<string>();
            _externalCss = new List<string>();
            _externalJs = new List<string>();
        }

        /// <summary>
        /// Excluded patterns are tested before path patterns, so a URL matching both is not
        /// combinable; matching is a case-insensitive substring test. Example:
        /// "/ScriptResource.axd?d=1" with the default patterns returns true and is cached. The lock
        /// covers only the cache read and write, so two threads can evaluate the same URL at once
        /// and store the same result.
        /// </summary>
        public static bool IsCombinable(string url)
        {
            bool cached = true;
            bool found = false;

            lock (_combinableSync)
            {
                found = _combinableCache.TryGetValue(url, out cached);
            }

            if (found)
                return cached;

            foreach (string excludedPath in ExcludedPatterns)
            {
                if (url.IndexOf(excludedPath, StringComparison.OrdinalIgnoreCase) != -1)
                {
                    lock (_combinableSync)
                    {
                        _combinableCache[url] = false;
                    }
                    Logging.Instance.WriteToLog(LoggingCategoryType.WebServerSite, nameof(CombinedResourceWriter), nameof(IsCombinable), $"Not combinable Excuded. url={url}", LogType.Debug);
                    return false;
                }
            }
            foreach (string path in PathPatterns)
            {
                if (url.IndexOf(path, StringComparison.OrdinalIgnoreCase) != -1)
                {
                    lock (_combinableSync)
                    {
                        _combinableCache[url] = true;
                    }
                    return true;
                }
            }
            Logging.Instance.WriteToLog(LoggingCategoryType.WebServerSite, nameof(CombinedResourceWriter), nameof(IsCombinable), $"Not combinable. url={url}", LogType.Debug);
            return false;
        }

        /// <summary>
        /// The base TextWriter sends string and array writes through this override one character at
        /// a time, so every parsing decision happens here.
        /// </summary>
        public override void Write(char value)
        {
            if (_isFinishing)
            {
                _writer.Write(value);
                return;
            }

            // A '<' starts a new tag, so plain text gathered since the last '>' is flushed first,
            // unless a whole element is being held.
            if (value == '<')
            {
                //Write the stuff we collected so far to output
                if (!_readFullTag && _builder.Length > 0)
                {
                    var intermediary = _builder.ToString();
                    _writer.Write(intermediary);
                    _builder.Length = 0;
                }

                _builder.Append(value);
            }
            else
            {
                _builder.Append(value);

                if (value == '>')
                {
                    // The buffer runs from the last flushed '<' to this '>', or covers the whole
                    // held element when _readFullTag is set.
                    var tag = _builder.ToString();

                    //Determine openning or closing tag
                    var closingTag = (tag.Length > 1 && tag[1] == '/');
                    if (!closingTag)
                        _currentOpeningTag = tag;

                    // Completed held elements are routed first. Example: "<style preserve-order
                    // ...>a{}</style>" lands in _afterStyles and is written at </head> or </body>.
                    if (tag.EndsWith("</style>", StringComparison.OrdinalIgnoreCase) && isDynamicStyles(_currentOpeningTag))
                    {
                        _afterStyles.Add(tag);
                        tag = string.Empty;
                        _builder.Length = 0;
                        _readFullTag = false;
                    }
                    else if (tag.EndsWith(">") && isExternalCss(tag))
                    {
                        _externalCss.Add(tag);
                        tag = string.Empty;
                        _builder.Length = 0;
                        _readFullTag = false;
                    }
                    else if (tag.EndsWith("</script>") && isExternalJs(tag))
                    {
                        _externalJs.Add(tag);
                        tag = string.Empty;
                        _builder.Length = 0;
                        _readFullTag = false;
                    }
                    else if (tag.StartsWith("<style", StringComparison.OrdinalIgnoreCase) && isDynamicStyles(tag))
                    {
                        _readFullTag = true;
                        tag = string.Empty;
                    }
                    else if (isExternalCss(tag))
                    {
                        _readFullTag = true;
                        tag = string.Empty;
                    }
                    else if (isExternalJs(tag))
                    {
                        _readFullTag = true;
                        tag = string.Empty;
                    }
                    else if (tag.EndsWith("</script>", StringComparison.OrdinalIgnoreCase))
                    {
                        // A complete script element, with a src or inline, is grouped here and not
                        // written now; WriteCombinedBodyScripts writes it or its combined URL at
                        // </body>.
                        AddScriptToCombinedScripts(tag);
                        tag = string.Empty;
                        _builder.Length = 0;
                        _readFullTag = false;
                    }
                    else
                    {
                        if (tag.StartsWith("<script", StringComparison.OrdinalIgnoreCase))
                        {
                            //Don't write to output yet. possible script to be added to combination.
                            _readFullTag = true;
                            tag = string.Empty;
                        }
                        else if (tag.StartsWith("<link", StringComparison.OrdinalIgnoreCase))
                        {
                            // An empty result means the href joined the combined stylesheet;
                            // otherwise the unchanged tag is written below.
                            tag = AddLinkToCombinedStyles(tag);
                        }
                        else if (tag.EndsWith("</head>", StringComparison.OrdinalIgnoreCase))
                        {
                            // These writes precede the </head> text itself, which is written just
                            // below.
                            WriteCombinedHeadStyles();
                            WriteAfterStyles();
                        }
                        else if (tag.EndsWith("</body>", StringComparison.OrdinalIgnoreCase))
                        {
                            // Order before </body>: combined script groups, held styles and
                            // external CSS still pending, then external scripts.
                            WriteCombinedBodyScripts();
                            WriteAfterStyles();
                            writeBeforeBodyEnd();
                        }
                        else if (tag.EndsWith("</html>", StringComparison.OrdinalIgnoreCase))
                        {
                            // The </html> text is still written below; only later characters skip
                            // the buffer.
                            _isFinishing = true;
                        }

                        //Write to output
                        if (!string.IsNullOrEmpty(tag))
                        {
                            _writer.Write(tag);
                            _builder.Length = 0;
                        }
                    }

                    // A closing tag ends the current opening tag, so a later </style> is not
                    // matched against it.
                    if (closingTag)
                        _currentOpeningTag = string.Empty;
                }
            }
        }

        /// <summary>
        /// The 8-character offset skips ` media="`, so the value starts right after the quote.
        /// Example: `&lt;link href="a.axd" media="print"&gt;` yields reference "a.axd@__M:print",
        /// so the media suffix becomes part of the cache key and of the combined entry. Returns an
        /// empty string and clears the buffer when the link was combined.
        /// </summary>
        private string AddLinkToCombinedStyles(string linkTag)
        {
            string media = null;
            var mediaStartingIndex = linkTag.IndexOf(" media", StringComparison.OrdinalIgnoreCase);
            if (mediaStartingIndex != -1)
            {
                //Expected <link media="
                const int prefixLength = 8;
                mediaStartingIndex = mediaStartingIndex + prefixLength;
                // The value ends at the first quote or apostrophe after its start; without one,
                // the attribute is ignored and the tag is written unchanged.
                var mediaEndIndex = linkTag.IndexOfAny(_quoteAndApos, mediaStartingIndex);
                if (mediaEndIndex > 0)
                {
                    media = linkTag.Substring(mediaStartingIndex, mediaEndIndex - mediaStartingIndex);
                }
            }
            var referenceStartIndex = linkTag.IndexOf(" href", StringComparison.OrdinalIgnoreCase);
            if (referenceStartIndex != -1)
            {
                //Expected '<link href="'
                const int prefixLength = 7;
                referenceStartIndex = referenceStartIndex + prefixLength;
                var referenceEndIndex = linkTag.IndexOfAny(_quoteAndApos, referenceStartIndex);
                if (referenceEndIndex > 0)
                {
                    var reference = linkTag.Substring(referenceStartIndex, referenceEndIndex - referenceStartIndex);
                    if (!String.IsNullOrEmpty(media))
                        reference = reference + "@__M:" + media;
                    if (IsCombinable(reference))
                    {
                        // Entities such as &amp; in query strings are decoded before combining;
                        // the combined URL is HTML-encoded again on output.
                        _cssReferences.Add(HttpUtility.HtmlDecode(reference));
                        linkTag = string.Empty;
                        _builder.Length = 0;
                    }
                }
            }
            return linkTag;
        }

        /// <summary>
        /// Example: combinable A, inline X, combinable B. A goes into group 0 and X into
        /// _afterScripts[0], which raises the flag. B then opens group 1. The output becomes
        /// combined 0, X, combined 1.
        /// </summary>
        private void AddScriptToCombinedScripts(string tag)
        {
            var noMatch = false;
            var referenceStartIndex = tag.IndexOf(" src", StringComparison.OrdinalIgnoreCase);
            if (referenceStartIndex != -1)
            {
                //We now expect space between script and src
                const int prefixLength = 6;
                // The 6-character offset skips ` src="`.
                referenceStartIndex = referenceStartIndex + prefixLength;
                var referenceEndIndex = tag.IndexOfAny(_quoteAndApos, referenceStartIndex);
                if (referenceEndIndex > 0)
                {
                    var reference = tag.Substring(referenceStartIndex, referenceEndIndex - referenceStartIndex);
                    if (IsCombinable(reference))
                    {
                        if (_incrementOnNextCombinedFile)
                        {
                            _combinedResourceFileIndex++;
                            _scriptReferences.Add(new List<string>());
                            _afterScripts.Add(new List<string>());
                            _incrementOnNextCombinedFile = false;
                        }

                        _scriptReferences[_combinedResourceFileIndex].Add(HttpUtility.HtmlDecode(reference));
                        noMatch = true;
                    }
                }
            }

            // noMatch is true only when the URL joined a group; otherwise the element is kept
            // verbatim for later output.
            if (!noMatch)
            {
                //Still waiting for our first script to be found so no combination exist yet
                if (_combinedResourceFileIndex == 0 && _scriptReferences[_combinedResourceFileIndex].Count == 0)
                {
                    _beforeScripts.Add(tag);
                }
                else
                {
                    //We already did find a script for combination
                    _afterScripts[_combinedResourceFileIndex].Add(tag);
                    _incrementOnNextCombinedFile = true;
                }
            }
        }

        /// <summary>
        /// Writes a single HTML-encoded link for all collected stylesheet references, built with
        /// the "c" marker, and pre-requests it once when enabled.
        /// </summary>
        private void WriteCombinedHeadStyles()
        {
            var combinedCssUrl = CombinedResourceUtility.GetCombinedResourceUrl(_cssReferences, "c");
            _writer.Write(string.Format("<link type=\"text/css\" rel=\"stylesheet\" href=\"{0}\"/>", HttpUtility.HtmlEncode(combinedCssUrl)));

            if (PreRequestCombinedUrls && !IsPreRequested(combinedCssUrl))
                PreRequestResource(combinedCssUrl);
        }

        /// <summary>
        /// Writes, for each group in order, its combined "j" script and then its trailing scripts;
        /// _beforeScripts precede group 0.
        /// </summary>
        private void WriteCombinedBodyScripts()
        {
            for (var i = 0; i < _scriptReferences.Count; i++)
            {
                if (i == 0)
                {
                    foreach (var tag in _beforeScripts)
                        _writer.WriteLine(tag);
                }

                var combinedJsUrl = CombinedResourceUtility.GetCombinedResourceUrl(_scriptReferences[i], "j");
                _writer.Write(string.Format("<script type=\"text/javascript\" src=\"{0}\"></script>", HttpUtility.HtmlEncode(combinedJsUrl)));

                if (PreRequestCombinedUrls && !IsPreRequested(combinedJsUrl))
                    PreRequestResource(combinedJsUrl);

                foreach (var tag in _afterScripts[i])
                    _writer.WriteLine(tag);
            }
        }
        /// <summary>
        /// Written then cleared, so the second call at &lt;/body&gt; only emits items collected
        /// after &lt;/head&gt;.
        /// </summary>
        private void WriteAfterStyles()
        {
            _afterStyles.ForEach(style => _writer.Write(style));
            _afterStyles.Clear();

            _externalCss.ForEach(link => _writer.Write(link));
            _externalCss.Clear();
        }
        private void writeBeforeBodyEnd()
        {
            _externalJs.ForEach(script => _writer.Write(script));
            _externalJs.Clear();
        }
        /// <summary>
        /// These checks use a case-sensitive prefix and look for the attribute name anywhere in the
        /// buffered text.
        /// </summary>
        private bool isDynamicStyles(string tag)
        {
            return tag.StartsWith("<style")
                && tag.Contains(PreserveOrderAttribute);
        }
        private bool isExternalCss(string tag)
        {
            return tag.StartsWith("<link")
                && tag.Contains(ExternalCss);
        }
        private bool isExternalJs(string tag)
        {
            return tag.StartsWith("<script")
                && tag.Contains(ExternalJs);
        }
        /// <summary>
        /// Fetches the combined URL on a thread-pool thread, using RelativeRootOverride when set,
        /// else the site root. The URL is recorded only after the retrieval returns, so other
        /// requests may queue the same URL in the meantime.
        /// </summary>
        private void PreRequestResource(string combinedUrl)
        {
            ThreadPool.QueueUserWorkItem(x =>
            {
                var response = CombinedResourceUtility.RetrieveResource((CombinedResourceUtility.RelativeRootOverride ?? _webSiteRoot) + combinedUrl);
                lock (_preRequestedUrls)
                {
                    _preRequestedUrls.Add(combinedUrl);
                }
            });
        }

        private static bool IsPreRequested(string url)
        {
            lock (_preRequestedUrls)
            {
                return _preRequestedUrls.Contains(url);
            }
        }

        /// <summary>
        /// Reports the inner writer's encoding, since all output ends up there.
        /// </summary>
        public override Encoding Encoding
        {
            get { return _writer.Encoding; }
        }
    }
}
