/*
 * Gives scripts a console-like object whose members are exposed under JavaScript names such as
 * log, warn, count and time. Every call formats its arguments with JsFormatter and goes through
 * AddLog. AddLog drops the message unless logging is enabled and the level passes the configured
 * minimum, then wraps it in a ScriptLog tagged with ids from the script context. Counters and
 * running timers are kept per instance, keyed by label, in concurrent dictionaries.
 */
using System.Collections.Concurrent;
using Microsoft.ClearScript;
using SourceCode.JsServiceProvider.Domain;
using SourceCode.JsServiceProvider.Domain.Configuration;
using SourceCode.JsServiceProvider.Domain.Services.Shared;

namespace SourceCode.JsServiceProvider.Clearscript.Services.Bridge;

public class ConsoleBridge
{
    private readonly IJavascriptLogger _javascriptLogger;
    private readonly ScriptSettings _scriptSettings;
    private readonly IScriptContext _scriptContext;
    private readonly ITimerFactory _timerFactory;
    private readonly ConcurrentDictionary<string, ITimer> _timers = new();
    private readonly ConcurrentDictionary<string, int> _counters = new();

    // ReSharper disable once ConvertToPrimaryConstructor
    internal ConsoleBridge(IJavascriptLogger javascriptLogger, 
        ScriptSettings scriptSettings, 
        IScriptContext scriptContext,
        ITimerFactory timerFactory)
    {
        _javascriptLogger = javascriptLogger;
        _scriptSettings = scriptSettings;
        _scriptContext = scriptContext;
        _timerFactory = timerFactory;
    }

    [ScriptMember("log")]
    public void Log(params object?[]? args)
    {
        // The whole args array is formatted as one value. No arguments give an empty string, one
        // argument gives that value's text, and log("a", 1) gives "[a, 1]". Plain log uses the
        // level name message.
        AddLog("message", JsFormatter.ToJsObjectString(args));
    }

    [ScriptMember("warn")]
    public void Warn(params object?[]? args)
    {
        AddLog("warn", JsFormatter.ToJsObjectString(args));
    }

    [ScriptMember("error")]
    public void Error(params object?[]? args)
    {
        AddLog("error", JsFormatter.ToJsObjectString(args));
    }

    [ScriptMember("info")]
    public void Info(params object?[]? args)
    {
        AddLog("info", JsFormatter.ToJsObjectString(args));
    }

    [ScriptMember("debug")]
    public void Debug(params object?[]? args)
    {
        AddLog("debug", JsFormatter.ToJsObjectString(args));
    }

    [ScriptMember("trace")]
    public void Trace(params object?[]? args)
    {
        AddLog("trace", JsFormatter.ToJsObjectString(args));
    }

    [ScriptMember("assert")]
    public void Assert(bool condition, params object?[]? args)
    {
        // A passing condition logs nothing. A null args array gives "Assertion failed: null" and
        // an empty one gives "Assertion failed: console.assert". assert(false, "x", 2) gives
        // "Assertion failed: x 2", because each argument is formatted on its own and joined with
        // spaces, unlike log.
        if (condition) return;

        var message = "Assertion failed: ";
        if (args == null)
        {
            message += "null";
        }
        else if (args.Length == 0)
        {
            message += "console.assert";
        }
        else if (args.Length > 0)
        {
            var argsString = string.Join(" ", args.Select(JsFormatter.ToJsObjectString));
            message += argsString;
        }

        AddLog("error", message);
    }

    [ScriptMember("count")]
    public void Count(string? label = "default")
    {
        // AddOrUpdate makes the first count for a label 1 and adds one per later call, so
        // count("a") twice logs "a: 1" then "a: 2".
        var val = _counters.AddOrUpdate(label!, 1, (_, current) => current + 1);
        AddLog("info", $"{label}: {val}");
    }

    [ScriptMember("countReset")]
    public void CountReset(string? label = "default")
    {
        // Removing the entry, rather than storing zero, makes the next count for that label start
        // again at 1.
        if (_counters.ContainsKey(label!))
        {
            _counters.TryRemove(label!, out _);
            AddLog("info", $"{label}: 0");
        }
        else
        {
            AddLog("warn", $"Count for '{label}' does not exist.");
        }
    }

    [ScriptMember("time")]
    public void Time(string? label = "default")
    {
        // A second time call for a running label only warns; the first timer keeps running.
        if (_timers.ContainsKey(label!))
        {
            AddLog("warn", $"Timer '{label}' already exists.");
            return;
        }
        var t = _timerFactory.Create();
        t.Start();
        _timers.TryAdd(label!, t);
    }

    [ScriptMember("timeEnd")]
    public void TimeEnd(string? label = "default")
    {
        // The timer is removed and stopped. Elapsed milliseconds use invariant culture with three
        // decimals, so 12.3456 ms logs "a: 12.346ms".
        if (_timers.TryRemove(label!, out var sw))
        {
            sw.Stop();
            var elapsedMs = sw.Elapsed.TotalMilliseconds;
            AddLog("info", FormattableString.Invariant($"{label}: {elapsedMs:F3}ms"));
        }
        else
        {
            AddLog("warn", $"Timer '{label}' does not exist.");
        }
    }

    [ScriptMember("timeLog")]
    public void TimeLog(string? label = "default", params object?[]? args)
    {
        // Unlike timeEnd, the timer stays registered and running; extra arguments are formatted as
        // in log and appended after the time.
        if (_timers.TryGetValue(label!, out var sw))
        {
            var elapsedMs = sw.Elapsed.TotalMilliseconds;
            var msg = args!.Length > 0
                ? FormattableString.Invariant($"{label}: {elapsedMs:F3}ms {JsFormatter.ToJsObjectString(args)}")
                : FormattableString.Invariant($"{label}: {elapsedMs:F3}ms");
            AddLog("info", msg);
        }
        else
        {
            AddLog("warn", $"Timer '{label}' does not exist.");
        }
    }

    [ScriptMember("clear")]
    public void Clear()
    {
        // No engine-specific clear API available; log a reset notice.
        AddLog("info", "Console was cleared.");
    }

    // Centralized helper to honor settings and levels
    [NoScriptAccess]
    private void AddLog(string level, string message)
    {
        // Both the enabled flag and the level check must pass; otherwise the message is silently
        // dropped.
        if (_scriptSettings.LoggingSettings.Enabled && JavascriptLogLevel.IsAboveMinimumLevel(level, _scriptSettings.LoggingSettings.MinimumLevel))
        {
            _javascriptLogger.Log(GetScriptLog(level, message));
        }
    }

    [NoScriptAccess]
    private ScriptLog GetScriptLog(string level, string message)
    {
        // Each entry gets a fresh Guid and a local-time timestamp, and the ids are read from the
        // script context at the moment of logging.
        return new ScriptLog
        {
            Id = Guid.NewGuid(),
            ScriptId = _scriptContext.ScriptId,
            EnvironmentId = _scriptContext.EnvironmentId,
            CorrelationId = _scriptContext.CorrelationId,
            Message = message,
            LogLevel = level,
            TimeStamp = DateTime.Now
        };
    }
}
