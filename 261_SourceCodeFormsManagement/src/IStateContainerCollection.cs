/*
 * Describes an internal collection that returns an IStateContainer by its Guid through a read-only
 * indexer.
 */
using System;

namespace SourceCode.Forms.Management
{
    internal interface IStateContainerCollection
    {
        #region Properties

        IStateContainer this[Guid guid]
        {
            get;
        }

        #endregion Properties
    }
}
