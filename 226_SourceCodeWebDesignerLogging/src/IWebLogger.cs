using System;
using System.Runtime.CompilerServices;

namespace SourceCode.WebDesigner.Logging
{
    /// <summary>
    /// What the designer site's template cache logs through (Logger implements it).
    /// </summary>
    public interface IWebLogger
    {
        bool LogException(Exception exception, string message, SessionLogInfo sessionInfo, [CallerMemberName] string messageSource = "");
    }
}
