using System;

namespace SourceCode.Install.Common
{
    /// <summary>
    /// Set CustomInstall flag.
    /// </summary>
    public enum CustomInstallLevel
    {
        /// <summary>
        /// level not set or invalid
        /// </summary>
        Unknown = 0,
        /// <summary>
        /// if any of the files the components install has been modified, mark it as a "custom" install.
        /// </summary>
        TreatModifyAsCustomInstall = 1
        /// <summary>
        /// if any components that is dependant on this component has been marked as a custom install, mark it as a "custom" install as well.
        /// </summary>
        , TreatDependantAsCustomInstall = 2

        /// <summary>
        /// if the parent of this component has been marked as a "custom" install, mark this component as a "custom" install as well.
        /// </summary>
        , TreatParentAsCustomInstall = 4

        /// <summary>
        /// component in which the "...isnot installed" dependency update methods are triggered will be seen as custom install if user has installed without this component.
        /// </summary>
        /// <remarks>
        ///  0    0    4    6    TreatOrphanedComponentAsOk : ignore the dependency so the component is considered OK for this install  
        /// </remarks>
        , TreatOrphanedComponentAsOk = 6

    }

    /// <summary>
    /// DTC Security settings
    /// </summary>
    [Flags]
    public enum DTCFLAGS
    {
        /// <summary>
        /// Single-bit values meant to be combined; the Flags attribute lets ToString list every set
        /// member.
        /// </summary>
        INCOMMINGAUTH = 0x1
            , NETWORKACCESS = 0x2
            , ALLOWREMOTECLIENTS = 0x4
            , ALLOWTRANSACTIONS = 0x8
            , ALLOWINBOUND = 0x10
            , ALLOWOUTBOUND = 0x20
    }
}
