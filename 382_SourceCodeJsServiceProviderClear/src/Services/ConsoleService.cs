/*
 * Forwards console messages from scripts to the JavaScript logger, tagged with the injected script
 * context. This happens only when script settings enable logging, and the level text is first
 * turned into a LogLevel.
 */
using Microsoft.Extensions.Logging;
using SourceCode.JsServiceProvider.Domain;
using SourceCode.JsServiceProvider.Domain.Configuration;

namespace SourceCode.JsServiceProvider.Clearscript.Services;

public interface IConsoleService
{
    void LogCallback(string level, string message);
}

public class ConsoleService : IConsoleService
{
    private readonly IJavascriptLogger _javascriptLogger;
    private readonly ScriptSettings _scriptSettings;
    private readonly IScriptContext _scriptContext;

    public ConsoleService(IJavascriptLogger javascriptLogger, ScriptSettings scriptSettings, IScriptContext scriptContext)
    {
        _javascriptLogger = javascriptLogger;
        _scriptSettings = scriptSettings;
        _scriptContext = scriptContext;
    }

    public void LogCallback(string level, string message)
    {
        // When logging is off, the message is dropped and the level text is never mapped.
        if (_scriptSettings.Logging)
        {
            _javascriptLogger.Log(GetLogLevel(level), _scriptContext, message);
        }
    }

    private LogLevel GetLogLevel(string level)
    {
        // Matching is exact and case-sensitive, so "WARN", "log" or a null level all fall to the
        // default, Information.
        switch (level)
        {
            case "debug": return LogLevel.Debug;
            case "info": return LogLevel.Information;
            case "warn": return LogLevel.Warning;
            case "error": return LogLevel.Error;
            default: return LogLevel.Information;
        }
    }
}
