/*
 * Signals that a script run was cancelled, using a resource string as its message.
 */
using System;
using SourceCode.JsServiceProvider.Clearscript.Properties;

namespace SourceCode.JsServiceProvider.Clearscript;

public class ScriptCancelledException : Exception
{
    public ScriptCancelledException()
        : base(Resources.ScriptExecutionCancelled)
    {
    }
}
