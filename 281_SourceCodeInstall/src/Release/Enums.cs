/*
 * Declares four enums of named constants for releases, product types, components and install-state
 * checks; none sets explicit values, so each enum numbers its members from zero in declaration
 * order.
 */
namespace SourceCode.Install.Release
{
    /// <summary>
    /// The numbering follows declaration order only, so K2_469_NOVA is 2 and K2_469 is 3; inserting
    /// a member shifts the value of every later one.
    /// </summary>
    public enum ReleaseId
    {
        K2_467,
        K2_468,
        K2_469_NOVA,
        K2_469,
        K2_4610,
        K2_4610_1,
        K2_4611,
        LP_469,
        LP_4610,
        LP_4611,
        K2_Appit_14,
        K2_4_7,
        K2_4_7R1,
        K2_4_7R2,
        K2_4_7R3,
        K2_4_7_1,
        K2_4_7_2,
        K2_4_7_3,
        K2_4_7_4,
        K2_5_0000_0001_0,
        K2_5_0000_0002_0,
        K2_5_0000_0003_0,
        K2_5_0000_1000_0,
        K2_5_1000_1000_0,
        K2_5_0001_1000_0,
        K2_5_0001_1000_1,
    }

    public enum ProductType
    {
        BelbeRa,
        SmartForms,
        ControlPack,
        K2ForSharePoint,
        /// <summary>
        /// All is 4 and LanguagePack is 5, so All is not the last member.
        /// </summary>
        All,
        LanguagePack
    }

    public enum ComponentType
    {
        // BP Components
        CORE,
        /// <summary>
        /// The numbering runs on across the group comments without restarting: CORE is 0 and SERVER
        /// is 1, and CLIENT_PD is 16 after CONFIGURATION at 15.
        /// </summary>
        SERVER,
        STUDIO,
        VS2010,
        VS2012,
        VS2013,
        VS2015,
        MELNELIN,
        MOSS,
        WEBDESIGNER,
        MOSS2010,
        WEBDESIGNER2010,
        MOSS2013,
        WORKSPACE,
        REPORTS,
        CONFIGURATION,

        // SF Components
        CLIENT_PD,
        SERVER_SF,
        WEB_SF,
        RUNTIME_SF,
        SHAREPOINT_SF,
        CLIENT_SF,
        CONFIGURATION_SF,

        // CP Components
        CP_SERVER,
        CP_DESIGNER,
        CP_RUNTIME,
        CP_SETUP,

        // SP 2015 Components
        SP15_SERVER,
        SP15_WEB,
        SP15_SMARTFORMS,
        SP15_CLIENT,
        SP15_SETUP,

        // Language Packs
        LP_AFRIKAANS,
        LP_GERMAN,
        LP_FRENCH,
        LP_SIMCHIN,
        LP_TRADCHIN,
        LP_HEBREW,
        LP_ITALIAN,
        LP_SPANISH,
        LP_PORTUGUESE,
        LP_CZECH,
    }

    public enum InstallStateCheck
    {
        /// <summary>
        /// None is 4, so default(InstallStateCheck) is GuidOnly, not None.
        /// </summary>
        GuidOnly,
        NamePartOnly,
        GuidAndNamePart,
        NamePartWithVersion,
        None,
        VersionOnly
    }
}
