/*
 * Lists the outcomes of an anti-forgery check comparing a supplied cookie and token.
 */
using Microsoft.AspNet.SignalR;
using Newtonsoft.Json;
using SourceCode.BeltaTia.Helpers.Constants;
using SourceCode.WebDesigner.Logging;

namespace SourceCode.BeltaTia
{
    enum AntiXsrfCheckResult
    {
        PASSED,
        COOKIE_NOT_SUPPLIED,
        TOKEN_NOT_SUPPLIED,
        COOKIE_TOKEN_MISMATCH
    }
}
