/*
 * Rewrites resource references in HTML or CSS text so that they point at local copies.
 * ProcessStream reads one character at a time, offering each to the URL matchers until one starts
 * capturing. Captured URL text is left out of the output, and a WebRequestTask is started for it
 * along with its output position. After the input is read, the tasks are awaited from last to
 * first, and each result, or the original URL on failure, is inserted at its position.
 * ProcessHtmlString wraps this with timing, logging and optional output files whose switches come
 * from application settings.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading.Tasks;

namespace SourceCode.SmartObjects.Services.PdfConverter
{
    class ResourceParser : ParseHierarchy
    {

        /// <summary>
        /// _tasks and _webRequestTasks are parallel lists. The same index refers to the task and
        /// the request object for one captured URL.
        /// </summary>
        protected List<IResourceUrlMatcher> _resourceMatches;
        private List<Task<string>> _tasks;
        private List<WebRequestTask> _webRequestTasks;
        private bool _capturing;
        private string _currentTimeStamp;
        protected static bool _logTimeTaken;
        protected static bool _logHtmlOutput;
        protected static bool _logResourceDictionary;

        static ResourceParser()
        {
            try
            {
                // A missing setting counts as "true". A value that cannot be parsed turns all
                // three logs on in the catch block.
                _logTimeTaken = bool.Parse(System.Configuration.ConfigurationManager.AppSettings["SourceCode.SmartObjects.Services.PdfConverter.Serialization.LogTimeTaken"] ?? "true");
                _logHtmlOutput = bool.Parse(System.Configuration.ConfigurationManager.AppSettings["SourceCode.SmartObjects.Services.PdfConverter.Serialization.LogHtmlOutput"] ?? "true");
                _logResourceDictionary = bool.Parse(System.Configuration.ConfigurationManager.AppSettings["SourceCode.SmartObjects.Services.PdfConverter.Serialization.LogResourceDictionary"] ?? "true");
            }
            catch
            {
                _logTimeTaken = true;
                _logHtmlOutput = true;
                _logResourceDictionary = true;

            }
            _rnd = new Random();
        }

        /// <summary>
        /// Shared generator that supplies the random part of each instance's time stamp.
        /// </summary>
        static Random _rnd;

        private StringBuilder _replacedHtml = new StringBuilder();
        private Stopwatch _timer = new Stopwatch();


        public ResourceParser()
        {
            _resourceMatches = new List<IResourceUrlMatcher>();

            List<IMatchPattern> matchPatterns = new List<IMatchPattern>();
            matchPatterns.Add(new IncludePattern("<LINK".ToCharArray()));
            matchPatterns.Add(new IncludeExcludePattern(new IncludePattern("HREF=".ToCharArray()), new IncludePattern(">".ToCharArray())));


            _resourceMatches.Add(new ResourceUrlMatcher(matchPatterns));

            matchPatterns = new List<IMatchPattern>();
            matchPatterns.Add(new IncludePattern("<IMG".ToCharArray()));
            matchPatterns.Add(new IncludeExcludePattern(new IncludePattern("SRC=".ToCharArray()), new IncludePattern(">".ToCharArray())));


            _resourceMatches.Add(new ResourceUrlMatcher(matchPatterns));

            matchPatterns = new List<IMatchPattern>();
            matchPatterns.Add(new IncludePattern("@IMPORTURL(".ToCharArray()));


            _resourceMatches.Add(new ResourceUrlMatcher(matchPatterns));

            // The time stamp adds a random 0 to 98 after the milliseconds, so log files of parsers
            // created in the same millisecond will probably not collide. It names the log, output
            // and dictionary files.
            _currentTimeStamp = DateTime.Now.ToString("yyyyMMddHHmmssfff", CultureInfo.InvariantCulture) + "_" + _rnd.Next(0, 99) + "_";
            MessageLogger = new MessageLogger(_currentTimeStamp);
        }


        /// <summary>
        /// This constructor creates no MessageLogger, so the caller has to assign one, as CssTask
        /// does.
        /// </summary>
        public ResourceParser(List<IResourceUrlMatcher> matches)
        {
            _resourceMatches = matches;
        }

        public bool IncludeLastCapture { get; set; }

        public MessageLogger MessageLogger { get; set; }
        public bool CleanIFrames { get; set; }

        /// <summary>
        /// Overridable factory, so a derived parser can supply its own request task type.
        /// </summary>
        protected virtual WebRequestTask CreateWebRequestTask()
        {
            return new WebRequestTask();
        }

        /// <summary>
        /// Returns the rewritten text. It can run again on the same instance because all per-run
        /// state is reset here. The reader is disposed when the method returns.
        /// </summary>
        public StringBuilder ProcessStream(TextReader passedReader, Uri baseUri)
        {
            _capturing = false;
            IResourceUrlMatcher currentMatcher = null;
            _replacedHtml = new StringBuilder();
            _tasks = new List<Task<string>>();
            _webRequestTasks = new List<WebRequestTask>();
            using (TextReader reader = passedReader)
            {

                int next = reader.Read();
                while (next != -1)
                {
                    char character = (char)next;
                    if (!_capturing)
                    {
                        // Whitespace is never offered to the matchers but is still copied to the
                        // output, so "href =" matches "HREF=".
                        if (!char.IsWhiteSpace(character))
                        {
                            char upperCharacter = char.ToUpperInvariant(character);
                            foreach (IResourceUrlMatcher resourceMatch in _resourceMatches)
                            {
                                // The position passed is the output index just past the current
                                // character. Example: for <img src="a.png">, when '=' is checked
                                // the output holds 8 characters, so the position is 9, which is
                                // where "a.png" stood once its quotes are removed.
                                _capturing = resourceMatch.CheckForMatch(upperCharacter, _replacedHtml.Length + 1);

                                // The first matcher that starts capturing wins. Matchers after it
                                // in the list do not see this character.
                                if (_capturing)
                                {
                                    currentMatcher = resourceMatch;
                                    break;
                                }

                            }
                        }
                        _replacedHtml.Append(character);

                    }
                    else
                    {
                        // While capturing, characters are not written to the output, so the URL
                        // and its quotes disappear and leave a gap to be filled at StartPosition.
                        _capturing = currentMatcher.Capture(character);
                        if (!_capturing)
                        {
                            // The character that ended the capture is written back only when
                            // IncludeLastCapture is set. CSS parsing keeps ')' this way, while the
                            // closing quote of an HTML attribute is dropped.
                            if (IncludeLastCapture)
                            {
                                _replacedHtml.Append(character);
                            }

                            // An empty capture starts no request, so nothing is ever inserted at
                            // its position.
                            if (currentMatcher.ResourceUrl.Length > 0)
                            {
                                WebRequestTask task = CreateWebRequestTask();
                                task.Parent = this;
                                task.MessageLogger = MessageLogger;
                                _webRequestTasks.Add(task);
                                _tasks.Add(task.ProcessUrl(currentMatcher.ResourceUrl.ToString(), baseUri, currentMatcher.StartPosition));
                            }

                            // All matchers are reset after a capture, so partial matches from
                            // before it cannot carry over.
                            foreach (IResourceUrlMatcher resourceMatch in _resourceMatches)
                            {
                                resourceMatch.Reset();
                            }
                            currentMatcher = null;

                        }
                    }
                    next = reader.Read();
                }

            }
            // Inserting from the last position to the first keeps earlier positions valid.
            // Example: with inserts at 9 and 40, inserting at 40 first leaves index 9 unchanged.
            for (int index = _tasks.Count - 1; index >= 0; index--)
            {
                bool hadException = false;
                try
                {
                    Trace.WriteLine(_tasks[index].Status + " " + _webRequestTasks[index].OriginalUrl + " " + _webRequestTasks[index].CurrentUrl);

                    // Reading Result blocks until the request finishes, and a failed task throws
                    // AggregateException here.
                    string result = _tasks[index].Result;
                }
                catch (AggregateException e)
                {
                    StringBuilder logMessage = new StringBuilder();
                    logMessage.AppendFormat("Error Processing resource:{1}{0}", Environment.NewLine, _webRequestTasks[index].CurrentUrl);
                    logMessage.AppendFormat("Original URL:{1}{0}", Environment.NewLine, _webRequestTasks[index].OriginalUrl);

                    // The innermost exception's message is logged.
                    Exception innermostException = e.InnerException;
                    while (innermostException.InnerException != null)
                    {
                        innermostException = innermostException.InnerException;
                    }

                    logMessage.AppendFormat("Error Message:{0}{1}{0}", Environment.NewLine, innermostException.Message);

                    MessageLogger.Log(logMessage);

                    // On failure the original URL is put back in quotes, so the output still
                    // refers to the remote resource.
                    _replacedHtml.Insert(_webRequestTasks[index].StartIndex, "\"" + _webRequestTasks[index].OriginalUrl + "\"");

                    hadException = true;

                    // After the hook runs, the loop skips the success branch for this index.
                    OnParseException(e, _tasks[index], _webRequestTasks[index]);
                    continue;
                }
                if (!hadException)
                {
                    if (_tasks[index].IsCompleted && !_tasks[index].IsFaulted)
                    {
                        // A completed result, in the shown tasks a quoted file URI, is inserted
                        // where the URL stood.
                        _replacedHtml.Insert(_webRequestTasks[index].StartIndex, _tasks[index].Result);
                    }
                    else
                    {
                        _replacedHtml.Insert(_webRequestTasks[index].StartIndex, "\"" + _webRequestTasks[index].OriginalUrl + "\"");
                    }
                }
            }

            return _replacedHtml;
        }


        /// <summary>
        /// Removes the failed URL from the static WebRequestTask.CachedResources, so that later
        /// lookups of the same URL do not reuse the failed task.
        /// </summary>
        protected virtual void OnParseException(AggregateException aggregateException, Task<string> task, WebRequestTask webRequestTask)
        {
            Task<string> existingTask;
            WebRequestTask.CachedResources.TryRemove(webRequestTask.OriginalUrl, out existingTask);
        }

        /// <summary>
        /// Public entry point. baseUrl must be absolute or the Uri constructor throws, and it is
        /// passed to each request task together with the URL text.
        /// </summary>
        public string ProcessHtmlString(string htmlString, string baseUrl)
        {
            OnParseBegin();
            Uri uriToProcess = new Uri(baseUrl, UriKind.Absolute);
            StringBuilder parsedHtml;
            using (TextReader reader = new StringReader(htmlString))
            {
                parsedHtml = ProcessStream(reader, uriToProcess);
            }

            return OnParseComplete(parsedHtml);
        }

        /// <summary>
        /// OnParseBegin and OnParseComplete bracket a parse. The Stopwatch only runs when time
        /// logging is on.
        /// </summary>
        protected virtual void OnParseBegin()
        {
            if (_logTimeTaken)
            {
                _timer.Start();
            }
        }
        /// <summary>
        /// Finishes a parse. It stops the timer, runs CleanAllIframes on the builder when
        /// CleanIFrames is set, logs the time, and flushes the log. Depending on settings it also
        /// starts background writes of the output HTML and of a CSV listing the shared resource
        /// cache. The string it returns is the text taken from the builder after the iframe step.
        /// </summary>
        protected virtual string OnParseComplete(StringBuilder parsedResult)
        {
            if (_logTimeTaken)
            {
                _timer.Stop();

            }

            if (CleanIFrames)
            {
                K2PdfConverter.CleanAllIframes(parsedResult);
            }

            string result = parsedResult.ToString();
            if (_logTimeTaken)
            {

                MessageLogger.Log(string.Format(CultureInfo.InvariantCulture, "Time taken: {0}ms", _timer.ElapsedMilliseconds.ToString(CultureInfo.InvariantCulture)));
            }

            // Writes any log text still in the buffer, since Log only flushes after more than 1024
            // pending characters.
            MessageLogger.FlushContent();

            if (_logHtmlOutput)
            {
                string outputLogFileName = BaseWebProcessingTask.LogFilePath + _currentTimeStamp + "PDFConversionOutput" + ".html";

                if (File.Exists(outputLogFileName))
                {
                    File.Delete(outputLogFileName);
                }

                // The HTML copy is written on a pool task, so the result returns without waiting
                // for disk.
                Task.Factory.StartNew(() => File.WriteAllText(outputLogFileName, result));
            }

            if (_logResourceDictionary)
            {
                StringBuilder dictionaryContents = new StringBuilder();
                foreach (KeyValuePair<string, Task<string>> keyValuePair in WebRequestTask.CachedResources)
                {
                    // Each cache entry becomes one CSV line: the URL, then the task's result if it
                    // ran to completion, or otherwise its status name.
                    dictionaryContents.AppendFormat("{0},{1}{2}", keyValuePair.Key, keyValuePair.Value.Status == TaskStatus.RanToCompletion ? keyValuePair.Value.Result : keyValuePair.Value.Status.ToString(), Environment.NewLine);
                }
                string outputDictionaryFileName = BaseWebProcessingTask.LogFilePath + _currentTimeStamp + "PDFConversionDictionary" + ".csv";

                if (File.Exists(outputDictionaryFileName))
                {
                    File.Delete(outputDictionaryFileName);
                }

                Task.Factory.StartNew(() => File.WriteAllText(outputDictionaryFileName, dictionaryContents.ToString()));
            }

            return result;
        }
    }
}
