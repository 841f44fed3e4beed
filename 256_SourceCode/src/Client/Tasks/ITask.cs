/*
 * A task that raises Changed events, with its actions, identifier, title, priority, creator and
 * dates. ActionToExecute is settable to choose an action, and DueDate and WakeDate may be null.
 */
using SourceCode.Client.Identities;
using System;

namespace SourceCode.Client.Tasks
{
    public interface ITask : IRepositoryItem
    {
        ITaskActionDictionary Actions { get; }

        string Identifier { get; }

        string Title { get; set; }

        ITaskAction ActionToExecute { get; set; }

        int Priority { get; set; }

        DateTime CreationDate { get; }

        IUser Creator { get; }

        DateTime? DueDate { get; }

        DateTime? WakeDate { get; }
    }
}
