/*
 * Marks an item that raises a Changed event carrying ChangeEventArgs.
 */
using System;

namespace SourceCode.Client
{
    public interface IRepositoryItem
    {
        event EventHandler<ChangeEventArgs> Changed;
    }
}
