/*
 * A sleep action whose name and action type are fixed, whose runtime-form flag is set once by the
 * constructor, and whose duration stays settable.
 */
using System;

namespace SourceCode.Client.Tasks
{
    /// <summary>Puts a task to sleep for its duration.</summary>
    public class SleepAction : ISleepAction
    {
        public SleepAction(bool requiresRuntimeForm)
        {
            RequiresRuntimeForm = requiresRuntimeForm;
        }

        public string Name => "Sleep";

        public ActionType ActionType => ActionType.Sleep;

        public bool RequiresRuntimeForm { get; private set; }

        public TimeSpan Duration { get; set; }
    }
}
