/*
 * Enumerates settings containers and also reaches them by position or by Guid, with Count giving
 * how many are held.
 */
#region Using Directives

using System;
using System.Collections;

#endregion

namespace SourceCode.Forms.Runtime
{
    internal interface ISettingsContainerCollection : IEnumerable
    {
        Int32 Count { get; }

        ISettingsContainer this[Int32 index] { get; }

        ISettingsContainer this[Guid guid] { get; }
    }
}
