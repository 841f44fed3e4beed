using System;
using System.Collections.Generic;

namespace SourceCode.Forms.Design.Upgrading
{
    internal partial class UpgradeUtility
    {
        /// <summary>
        /// Upper-case Guids of system forms and views saved without their system flag, which the version 29 step must
        /// treat as system definitions and the version 30 step repairs. This build knows of none.
        /// </summary>
        private static readonly HashSet<string> _upgradeToVersion29BrokenSystemFormGuids = new HashSet<string>(StringComparer.Ordinal);
        private static readonly HashSet<string> _upgradeToVersion29BrokenSystemViewGuids = new HashSet<string>(StringComparer.Ordinal);
    }
}
