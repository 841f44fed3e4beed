/*
 * Finds a state container by its Guid through a read-only indexer.
 */
#region Using Directives

using System;

#endregion

namespace SourceCode.Forms.Runtime.Eventing
{
    internal interface IStateContainerCollection
    {
        IStateContainer this[Guid guid] { get; }
    }
}
