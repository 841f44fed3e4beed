/*
 * Value type pairing a completion flag with an optional exception; being a struct, assigned copies
 * change independently.
 */
#region Using Directives

using System;

#endregion Using Directives

namespace SourceCode.BeltaTia.SignalR
{
    internal struct LoadProgress
    {
        public LoadProgress(bool complete, Exception exception)
        {
            Complete = complete;
            Exception = exception;
        }

        internal bool Complete { get; set; }
        internal Exception Exception { get; set; }
    }
}
