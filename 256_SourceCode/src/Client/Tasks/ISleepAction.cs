/*
 * A task action that carries a settable sleep duration as a TimeSpan.
 */
using System;

namespace SourceCode.Client.Tasks
{
    public interface ISleepAction : ITaskAction
    {
        TimeSpan Duration { get; set; }
    }
}
