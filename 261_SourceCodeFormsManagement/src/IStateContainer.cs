/*
 * Describes an internal item, identified by a Guid, that exposes a StateCollection.
 */
using System;

namespace SourceCode.Forms.Management
{
    internal interface IStateContainer
    {
        #region Properties

        Guid Guid
        {
            get;
        }

        StateCollection States
        {
            get;
        }

        #endregion Properties
    }
}
