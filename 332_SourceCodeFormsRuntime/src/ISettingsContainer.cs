/*
 * Pairs a collection of settings with the Guid of its owner.
 */
using System;

namespace SourceCode.Forms.Runtime
{
    internal interface ISettingsContainer
    {
        SettingCollection Settings { get; }

        Guid Guid { get; }
    }
}
