/*
 * Actions keyed by name, with typed shortcuts for the sleep, wake and redirect actions.
 */
using System.Collections.Generic;

namespace SourceCode.Client.Tasks
{
    public interface ITaskActionDictionary : IDictionary<string, ITaskAction>
    {
        ISleepAction SleepAction { get; }

        IWakeAction WakeAction { get; }

        IRedirectAction RedirectAction { get; }
    }
}
