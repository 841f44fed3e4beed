/*
 * Abstract base for upgraders that stores the VersionManager.Version an upgrader targets; the
 * constructor sets it and the settable VersionNumber exposes it.
 */
using SourceCode.Designer.Client;

namespace SourceCode.BeltaTia.ProcessBase
{
    internal abstract class UpgradeBase : IUpgradeVersioning
    {
        private VersionManager.Version _versionNumber;

        protected UpgradeBase(VersionManager.Version version)
        {
            _versionNumber = version;
        }

        public VersionManager.Version VersionNumber { get => _versionNumber; set => _versionNumber = value; }
    }
}
