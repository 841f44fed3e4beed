using System;

namespace SourceCode.Client
{
    /// <summary>
    /// Carries the pending change a repository item raises its Changed event with.
    /// </summary>
    public class ChangeEventArgs : EventArgs
    {
        public ChangeEventArgs(IRepositoryChange change)
        {
            Change = change;
        }

        public IRepositoryChange Change { get; private set; }
    }
}
