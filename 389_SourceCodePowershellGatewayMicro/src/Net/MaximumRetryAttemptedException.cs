/*
 * Exception type that takes only a message and is marked Serializable.
 */
using System;

namespace SourceCode.Powershell.GatewayMicro.Net
{
    [Serializable]
    public class MaximumRetryAttemptedException : Exception
    {
        public MaximumRetryAttemptedException(string message) : base(message)
        {
        }
    }
}
