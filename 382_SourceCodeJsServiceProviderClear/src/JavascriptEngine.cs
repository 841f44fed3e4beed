/*
 * Runs a user-supplied JavaScript service provider inside a ClearScript V8 engine, letting the
 * host load the script, ask it to describe its schema, and execute its methods. Initialize must
 * run first: it stores the context, settings and token, then GetEngine builds the engine with
 * console, Blob, FormData and XHR helpers and evaluates the bundled resource scripts. Load,
 * Describe and Execute each create a fresh EventLoop bounded by the configured timeout, queue the
 * script call on it and await it. Results come back only through the postSchema and postResult
 * callbacks, which set flags checked once the loop ends. ScriptEngineException raised inside that
 * awaited work is rethrown as JavascriptException carrying only the message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SourceCode.JsServiceProvider.Clearscript.Model;
using Newtonsoft.Json;
using Microsoft.ClearScript;
using Microsoft.ClearScript.V8;
using System.Security.Cryptography.X509Certificates;
using SourceCode.JsServiceProvider.Domain;
using System.Text;
using SourceCode.JsServiceProvider.Clearscript.Services;
using SourceCode.JsServiceProvider.Domain.Models;
using System.Threading;
using System.Net.Http;
using System.Runtime.CompilerServices;
using SourceCode.JsServiceProvider.Clearscript.Services.Events;
using SourceCode.JsServiceProvider.Clearscript.Services.Bridge;
using SourceCode.JsServiceProvider.Domain.Services;
using SourceCode.JsServiceProvider.Clearscript.HostObjects;
using SourceCode.JsServiceProvider.Domain.Configuration;
using SourceCode.JsServiceProvider.Domain.Services.Shared;
using prop = SourceCode.JsServiceProvider.Clearscript.Properties;
using IXhrService = SourceCode.JsServiceProvider.Domain.Services.IXhrService;

namespace SourceCode.JsServiceProvider.Clearscript
{
    public class JavascriptEngine : IDisposable, IJavascriptEngineInternal
    {
        /// <summary>
        /// Built by GetEngine during Initialize and null until then; members that dereference it
        /// without a check require Initialize to have run, while Dispose tolerates null.
        /// </summary>
        private V8ScriptEngine _engine;
        /// <summary>
        /// Constant identifier handed out unchanged by Version.
        /// </summary>
        private readonly Guid _version = Guid.Parse("3fd5bec5-3d65-4bca-92e3-8347fe0dc72e");
        /// <summary>
        /// Supplies the named resource script texts that GetEngine concatenates and evaluates.
        /// </summary>
        private readonly JsResource _jsResource = new JsResource();
        private readonly IXhrService _domainXhrService;
        private readonly IAttachmentStorageService _attachmentStorageService;
        private readonly IJavascriptLogger _javascriptLogger;
        private IScriptContext _scriptContext;
        private ScriptSettings _settings;
        private CancellationToken _token;
        private ConsoleBridge _consoleBridge;
        private ITimerFactory _timerFactory;
        private IBlobService _blobService;
        /// <summary>
        /// Replaced by every Load, Describe and Execute call, so CurrentEventLoop reflects the most
        /// recent one.
        /// </summary>
        private EventLoop _currentEventLoop;
        private HttpClient _httpClient;
        
        public JavascriptEngine(IJavascriptLogger javascriptLogger, IXhrService domainXhrService, IAttachmentStorageService attachmentStorageService, HttpClient httpClient, ITimerFactory timerFactory)
        {
            _javascriptLogger = javascriptLogger;
            _domainXhrService = domainXhrService;
            _httpClient = httpClient;
            _attachmentStorageService = attachmentStorageService;
            _timerFactory = timerFactory;
            // The blob service wraps the same attachment storage that the XHR service later
            // receives.
            _blobService = new BlobService(_attachmentStorageService);
        }

        internal JavascriptEngine(IJavascriptLogger javascriptLogger, IXhrService domainXhrService, IAttachmentStorageService attachmentStorageService, HttpClient httpClient, ITimerFactory timerFactory, IBlobService blobService) :
            this(javascriptLogger, domainXhrService, attachmentStorageService, httpClient, timerFactory)
        {
            // The chained constructor has already built a default BlobService; it is replaced only
            // when a non-null one is injected.
            _blobService = blobService ?? new BlobService(_attachmentStorageService);
        }

        public void Dispose()
        {
            _engine?.Dispose();
        }
        public void Interrupt()
        {
            // Dereferences _engine directly, so it depends on Initialize having created the
            // engine.
            _engine.Interrupt();
        }

        internal V8ScriptEngine Engine
        {
            get { return _engine; }
        }

        internal IBlobService BlobService
        {
            get { return _blobService; }
        }
        
        public EventLoop CurrentEventLoop
        {
            get { return _currentEventLoop; }
        }

        /// <summary>
        /// Reads _settings, _token and _scriptContext, which is why Initialize assigns them before
        /// calling this. Debugging adds AwaitDebuggerAndPauseOnStart, so the engine waits for a
        /// debugger to attach. EnableTaskPromiseConversion makes a returned JavaScript promise
        /// arrive as a Task, which Describe and Execute rely on when they cast the handler result
        /// with "as Task&lt;dynamic&gt;".
        /// </summary>
        internal V8ScriptEngine GetEngine()
        {
            var engine = new V8ScriptEngine(
                  (_settings.Debugging ? V8ScriptEngineFlags.EnableDebugging | V8ScriptEngineFlags.AwaitDebuggerAndPauseOnStart : V8ScriptEngineFlags.None)
                | V8ScriptEngineFlags.HideHostExceptions
                | V8ScriptEngineFlags.EnableDateTimeConversion
                | V8ScriptEngineFlags.EnableTaskPromiseConversion);

            engine.AllowReflection = false;
            if (_settings.MemoryLimit.HasValue)
            {
                // MemoryLimit is applied only when set; otherwise the V8 default heap limit stays
                // in effect.
                engine.MaxRuntimeHeapSize = new UIntPtr(_settings.MemoryLimit.Value);
            }

            // The XHR service gets this instance and the Initialize token, so its requests are
            // tied to the engine being built here.
            var xhrService = new XhrService(this, _domainXhrService, _settings, _httpClient, _attachmentStorageService, _blobService, _token);
            #region Console
            // Also kept in a field, but the script reaches it through the global name "console".
            _consoleBridge = new ConsoleBridge(_javascriptLogger, _settings, _scriptContext, _timerFactory);
            engine.AddHostObject("console", _consoleBridge);
            #endregion
            #region Add asynchronous behaviour
            // Host types and the three delegate globals are registered before the bundled script
            // is evaluated, so they are already defined when that script runs.
            engine.AddHostType("Blob", typeof(Blob));
            engine.AddHostType("FormData", typeof(FormData));
            engine.Script.validateUri = new Func<string, bool>(xhrService.ValidateUri);
            engine.Script.startHttpRequest = new Action<object>(xhrService.StartHttpRequest);
            engine.Script.isAttachmentType = new Func<object, bool>(xhrService.IsAttachmentType);
            #endregion

            // Globals, DOMException and Xhr are joined in that order into a single script,
            // compiled and evaluated once, so whatever they define is present for every user
            // script loaded later.
            var sbGlobals = new StringBuilder();
            sbGlobals.Append(_jsResource.GetResources("Globals"));
            sbGlobals.Append(_jsResource.GetResources("DOMException"));
            sbGlobals.Append(_jsResource.GetResources("Xhr"));
            var script = engine.Compile(sbGlobals.ToString());
            engine.Evaluate(script);

            return engine;
        }

        public Guid Version
        {
            get { return _version; }
        }
        #region Compile/Cache
        Tuple<V8Script, byte[], bool> Compile(string scriptText, byte[] cache)
        {
            // Prefixes without a newline; the fallback overload sees the text already starting
            // with "debugger" and does not add a second prefix.
            if (_settings.Debugging)
            {
                scriptText = "debugger;" + scriptText;
            }
            V8Script compiled;
            var usedCache = false;
            try
            {
                // usedCache reports whether V8 accepted the supplied cache bytes; a null or
                // mismatched cache leaves it false.
                compiled = _engine.Compile(scriptText, V8CacheKind.Code, cache, out usedCache);
            }
            catch (Exception)
            {
                // Any compile failure is replaced by a generic ArgumentException, so the script's
                // syntax error details are not passed on.
                throw new ArgumentException(prop.Resources.ScriptCompilationFailedException);
            }
            if (!usedCache)
            {
                // A rejected cache means a full recompile, which also produces new cache bytes and
                // returns false as the third item, so callers can tell a cache hit from a miss.
                return Compile(scriptText);
            }
            return Tuple.Create(compiled, cache, true);
        }

        Tuple<V8Script, byte[], bool> Compile(string scriptText)
        {
            // The null check on _settings keeps this path from failing on settings, but any
            // exception from the compile call, including one raised while _engine is still null,
            // becomes the ArgumentException below.
            if (_settings != null && _settings.Debugging && !scriptText.StartsWith("debugger"))
            {
                scriptText = "debugger;\n" + scriptText;
            }

            V8Script compiled;
            byte[] cache = null;
            try
            {
                // Compiles and emits a fresh V8 code cache for the text through the out parameter.
                compiled = _engine.Compile(scriptText, V8CacheKind.Code, out cache);
            }
            catch (Exception)
            {
                throw new ArgumentException(prop.Resources.ScriptCompilationFailedException);
            }
            return Tuple.Create(compiled, cache, false);
        }

        /// <summary>
        /// Returns only the code-cache bytes; these can later be passed to Load(script, cache) so
        /// an accepted cache skips full recompilation.
        /// </summary>
        public byte[] Serialize(string scriptText)
        {
            return Compile(scriptText).Item2;
        }
        #endregion
        
        
        internal void Initialize(IScriptContext context, ScriptSettings settings)
        {
            // Uses CancellationToken.None, so the event loops built by Load and Describe are
            // bounded only by the timeout.
            Initialize(context, settings, CancellationToken.None);
        }

        /// <summary>
        /// Assignment order matters: GetEngine reads all three stored values while it builds the
        /// engine.
        /// </summary>
        public void Initialize(IScriptContext context, ScriptSettings settings, CancellationToken token)
        {
            _scriptContext = context;
            _settings = settings;
            _token = token;
            _engine = GetEngine();
        }

        public async Task Load(string script, byte[] cache)
        {
            // Null, empty and whitespace-only scripts are rejected before compiling.
            if (string.IsNullOrWhiteSpace(script))
            {
                throw new JavascriptException(prop.Resources.ScriptContentEmpty);
            }
            // Compile runs outside the try, so its ArgumentException is not converted to
            // JavascriptException.
            var compiled = Compile(script, cache).Item1;

            // Timeout is in milliseconds; for example a setting of 30000 allows the top-level
            // evaluation and any work it queues 30 seconds.
            _currentEventLoop = new EventLoop(this, TimeSpan.FromMilliseconds(_settings.Timeout), _token);
            
            try
            {
                _currentEventLoop.QueueCallback(() =>
                {
                    _engine.Evaluate(compiled); 
                });
                // This will block the flow until the initialization function was called or a failure of any sort occured, or the timeout is reached.
                await _currentEventLoop.ExecuteAsync().ConfigureAwait(false);
            }
            catch (Microsoft.ClearScript.ScriptEngineException engex)
            {
                // Only the message is kept; the script stack trace and inner details are dropped.
                throw new JavascriptException(engex.Message);
            }
        }

        /// <summary>
        /// Same flow as the cached overload, but always compiles from scratch.
        /// </summary>
        public async Task Load(string script)
        {
            if (string.IsNullOrWhiteSpace(script))
            {
                throw new JavascriptException(prop.Resources.ScriptContentEmpty);
            }
            var compiled = Compile(script).Item1;

            _currentEventLoop = new EventLoop(this, TimeSpan.FromMilliseconds(_settings.Timeout), _token);
            
            try
            {
                _currentEventLoop.QueueCallback(() =>
                {
                    _engine.Evaluate(compiled); 
                });
                // This will block the flow until the initialization function was called or a failure of any sort occured, or the timeout is reached.
                await _currentEventLoop.ExecuteAsync().ConfigureAwait(false);
            }
            catch (Microsoft.ClearScript.ScriptEngineException engex)
            {
                throw new JavascriptException(engex.Message);
            }
        }

        public IMetadataModel MetaData()
        {
            // Reads the global variable named metadata that the loaded script is expected to
            // define.
            var result = _engine.Script.metadata;
            MetadataModel metadataResult = new MetadataModel();
            if (result is Undefined)
            {
                throw new JavascriptException(prop.Resources.NoMetadataObjectFoundException);
            }
            // A value that is neither undefined nor an object, such as a string or null, leaves
            // the model empty, so the SystemName check below throws instead.
            if (result is IScriptObject scriptObj)
            {
                metadataResult.FromJavascript(result);
            }

            if (string.IsNullOrWhiteSpace(metadataResult.SystemName))
            {
                throw new JavascriptException(prop.Resources.MetadataSystemNameRequired);
            }
            return metadataResult;
        }

        public IDescribeInputModel CreateDescribeInputModel()
        {
            return new DescribeInputModel();
        }

        /// <summary>
        /// Builds a new engine-owned object instead of passing host collections, so script code
        /// cannot hold references into them. Attachments become objects with a Blob "content" and a
        /// "filename", tuple lists become a nested object keyed by InputName, and other values are
        /// assigned directly. Duplicate input names overwrite earlier ones, so the last one wins.
        /// </summary>
        private object CreateJsObjectFromInput(ExecuteInputModelCollection collection)
        {
            dynamic jsObject = _engine.Evaluate("new Object()");
            collection.Items.ForEach(x =>
            {
                dynamic mappedProperty = x.Value;
                if (x.Value is IAttachmentModel attachment)
                {
                    mappedProperty = _engine.Evaluate("new Object()");
                    mappedProperty["content"] = _blobService.CreateBlob(attachment.Uri.AbsoluteUri);
                    mappedProperty["filename"] = attachment.FileName;
                    jsObject[x.InputName] = mappedProperty;
                }
                else if (x.Value is List<(string InputName, object Value, Types Type)> list)
                {
                    mappedProperty = _engine.Evaluate("new Object()");
                    list.ForEach(a => mappedProperty[a.InputName] = a.Value);
                    jsObject[x.InputName] = mappedProperty;
                }
                else
                {
                    jsObject[x.InputName] = mappedProperty;
                }
            });
            return jsObject;
        }

        /// <summary>
        /// Uses the token from Initialize rather than a per-call token.
        /// </summary>
        public async Task<IServiceModel> Describe(IDescribeInputModel model)
        {
            _currentEventLoop = new EventLoop(this, TimeSpan.FromMilliseconds(_settings.Timeout), _token);

            var schema = new ServiceModel();
            bool postSchemaCalled = false;
            Action<object> postSchemaCallback = (schemaObj) =>
            {
                // The cast throws if the script posts a non-object value. The raw JSON of the
                // posted object is kept next to the parsed model.
                schema.FromJavascript((IScriptObject)schemaObj);
                schema.VerbatimSchema = JsonConvert.SerializeObject(schemaObj);
                postSchemaCalled = true;
            };
            // Installed before ondescribe runs, so the script can call postSchema either
            // synchronously or after awaiting.
            _engine.Script.postSchema = postSchemaCallback;

            // We could have javascript implement this function as async, sync or even not at all.
            var funcOndescribe = _engine.Script.ondescribe;
            // Checked before the try block, so a missing handler throws JavascriptException
            // directly.
            if (funcOndescribe is Undefined)
            {
                throw new JavascriptException(prop.Resources.NoOnDescribeFunctionFoundException);
            }

            try
            {
                // Configuration values are copied one by one into a fresh script object; a later
                // duplicate InputName overwrites an earlier one.
                dynamic jsConfiguration = _engine.Evaluate("new Object()");
                ((ExecuteInputModelCollection)model.Configuration).Items.ForEach(x =>
                {
                    jsConfiguration[x.InputName] = x.Value;
                });
                
                _currentEventLoop.QueueCallback(() =>
                {
                    // There's a REAL possibility that a exception will happen, actually a certainty, because of script blocking.
                    // In order to solve this, we will let the execution cycle go and then we're going to check back, yielding the main thread.
                    var result = _engine.Script.ondescribe(jsConfiguration) as Task<dynamic>;
                    // A synchronous handler yields null here and nothing is enlisted; a promise is
                    // enlisted so the loop waits for it and surfaces its failure through
                    // HandleTaskException.
                    if (result != null)
                    {
                        var awaiter = result.GetAwaiter();
                        _currentEventLoop.EnlistAwaiter(awaiter, HandleTaskException(result));
                    }
                });

                // This will block the flow until the initialization function was called or a failure of any sort occured, or the timeout is reached.
                await _currentEventLoop.ExecuteAsync().ConfigureAwait(false);

                // The loop can finish without the script ever calling postSchema, for example
                // after an early return, so the flag is required.
                if (!postSchemaCalled)
                {
                    throw new JavascriptException(prop.Resources.PostSchemaNotCalled);
                }

                // Set the metadata of the result
                if (schema != null)
                {
                    // Reads the metadata global again, so a script without valid metadata fails
                    // here even after posting a schema.
                    schema.Metadata = MetaData();
                }

                return schema;
            }
            catch (Microsoft.ClearScript.ScriptEngineException engex)
            {
                throw new JavascriptException(engex.Message);
            }
            catch (Exception)
            {
                throw;
            }
        }

        public async Task<IExecuteOutputModelCollection> Execute(IExecuteInputModel model, CancellationToken ct)
        {
            // Unlike Load and Describe, this uses the caller's ct, so cancellation can be
            // requested per execution.
            _currentEventLoop = new EventLoop(this, TimeSpan.FromMilliseconds(_settings.Timeout), ct);
            // Points blob operations at this execution's loop; this assignment must happen before
            // any script code runs.
            _blobService.CurrentEventLoop = _currentEventLoop;
            bool postResultCalled = false;
            var executeResult = new ExecuteOutputModelCollection();
            Action<object> postResultCallback = (resultObj) =>
            {
                // Each postResult call appends its items, so calling it twice accumulates the
                // outputs of both calls instead of replacing them.
                var executeOutputModelCollection = new ExecuteOutputModelCollection(_engine, resultObj);
                foreach (var x in executeOutputModelCollection.Items)
                {
                    executeResult.Items.Add(x);
                }
                postResultCalled = true;
            };
            _engine.Script.postResult = postResultCallback;

            // Send a copy so that references cannot be shared between user space and the engine.
            var jsProperties = CreateJsObjectFromInput((ExecuteInputModelCollection)model.Properties);
            var jsParameters = CreateJsObjectFromInput((ExecuteInputModelCollection)model.Parameters);

            dynamic jsConfiguration = _engine.Evaluate("new Object()");
            ((ExecuteInputModelCollection)model.Configuration).Items.ForEach(x =>
            {
                jsConfiguration[x.InputName] = x.Value;
            });

            // Stays null when no schema is supplied, so the handler receives null as its last
            // argument.
            dynamic jsSchema = null;
            if (!string.IsNullOrEmpty(model.Schema))
            {
                // Exposes a function called "parseJson" to Javascript to be handled there, coming from C#
                _engine.Execute(@"
                function parseJson(json) {
                    return JSON.parse(json);
                }
                ");
                // Parsing happens in the engine, so the handler gets a native JavaScript object
                // rather than a host string.
                jsSchema = _engine.Script.parseJson(model.Schema);
            }

            // We could have javascript implement this function as async, sync or even not at all.
            var funcOnExecute = _engine.Script.onexecute;
            if (funcOnExecute is Undefined)
            {
                // Unlike the other checks, this uses a literal message instead of a resource
                // string.
                throw new JavascriptException("The 'onexecute' method is undefined.");
            }

            try
            {
                _currentEventLoop.QueueCallback(() =>
                {
                    // There's a REAL possibility that a exception will happen, actually a certainty, because of script blocking.
                    // In order to solve this, we will let the execution cycle go and then we're going to check back, yielding the main thread.
                    var result = _engine.Script.onexecute(model.ObjectName, model.MethodName, jsProperties, jsParameters, jsConfiguration, jsSchema) as Task<dynamic>;
                    if (result != null)
                    {
                        var awaiter = result.GetAwaiter();
                        _currentEventLoop.EnlistAwaiter(awaiter, HandleTaskException(result));
                    }
                });

                // This will block the flow until the initialization function was called or a failure of any sort occured, or the timeout is reached.
                await _currentEventLoop.ExecuteAsync().ConfigureAwait(false);

                // Returning or resolving without calling postResult counts as a failure even if
                // the handler completed normally.
                if (!postResultCalled)
                {
                    throw new JavascriptException(prop.Resources.PostResultNotCalled);
                }
                return executeResult;
            }
            catch (Microsoft.ClearScript.ScriptEngineException engex)
            {
                throw new JavascriptException(engex.Message);
            }
            catch (Exception)
            {
                throw;
            }
        }

        public IExecuteInputModel CreateExecuteInputModel()
        {
            return new ExecuteInputModel();
        }

        /// <summary>
        /// Returns the callback the event loop runs for an enlisted awaiter; its loop and awaiter
        /// arguments are ignored. If the task faulted, the predicate passed to Handle throws
        /// instead of returning, so only the first inner exception escapes. It is unwrapped one
        /// more level when that exception is itself an AggregateException with an inner exception;
        /// for example, a fault holding an AggregateException that wraps X throws X.
        /// </summary>
        private Action<EventLoop, TaskAwaiter<object>> HandleTaskException(Task task)
        {
            return (el, tw) =>
            {
                if (task.Exception != null)
                {
                    task.Exception.Handle(e =>
                    {
                        // Grab the inner exception of the aggregate exception to prepare it for the caller/user.
                        if (e is AggregateException && e.InnerException != null)
                            throw e.InnerException;
                        else
                            throw e;
                    });
                }
            };
        }
    }
}
