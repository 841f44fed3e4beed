using System.ComponentModel;

namespace SourceCode.Licensing
{
    /// <summary>
    /// Different Flags used to determine the Type of License provided.
    /// NB: Order is Hardcoded within Host Server -> SourceCode.HostServer.Security.License - Never re-order!
    /// </summary>
    public enum LicenseMode : int
    {
        /// <summary>
        /// NOTE: This mode is not used any longer - this only refers toK2Fixed Old edition.
        /// </summary>
        [Description("Fixed Internal License")]
        K2FIXED = 0,
        /// <summary>
        /// User or Per Core Licensing Mode 
        /// </summary>
        [Description("User Based License")]
        K2USER = 1,
        /// <summary>
        /// Server Based Licensing Mode
        /// </summary>
        [Description("Server Based License")]
        K2SERVER = 2,
    }

    /// <summary>
    /// Bit flags stored in one byte, so options can be combined with bitwise OR. Each value is a
    /// single bit, so all eight bits are taken: 0x01 through 0x80. NONE (0x00) means no bit is set.
    /// </summary>
    public enum LicenseOptions : byte
    {
        /// <summary>
        /// Not Defined
        /// </summary>
        [Description("None")]
        NONE = 0x00,
        /// <summary>
        /// Bit 0 (0x01) is the only named option; the other bits are reserved.
        /// </summary>
        [Description("Offline")]
        OFFLINE = 0x01,
        /// <summary>
        /// Reserved bits still hold their positions. Reusing or renumbering them changes how stored
        /// values are read.
        /// </summary>
        [Description("Reserved2")]
        RESERVED2 = 0x02,
        [Description("Reserved3")]
        RESERVED3 = 0x04,
        [Description("Reserved4")]
        RESERVED4 = 0x08,
        [Description("Reserved5")]
        RESERVED5 = 0x10,
        [Description("Reserved6")]
        RESERVED6 = 0x20,
        [Description("Reserved7")]
        RESERVED7 = 0x40,
        /// <summary>
        /// 0x80 is the highest bit a byte can hold, so there is no room for another flag without
        /// widening the type.
        /// </summary>
        [Description("Reserved8")]
        RESERVED8 = 0x80,
    }

    /// <summary>
    /// Defines the valid CALRELIO Suite Product Licenses.
    /// </summary>
    public enum LicenseProduct : int
    {
        /// <summary>
        /// No product; the value a new K2License starts with.
        /// </summary>
        [Description("None")]
        NONE = -1,
        /// <summary>
        /// CALRELIO Mobile
        /// </summary>
        [Description("CALRELIO Mobile")]
        K2MOBILE = 0,
        /// <summary>
        /// CALRELIO Blackpoint SDK
        /// </summary>
        [Description("CALRELIO blackpoint")]
        K2BLACKPOINT = (LicenseProduct.K2MOBILE + (1 << 4)),
        /// <summary>
        /// SmartForms / Blackjax
        /// </summary>
        [Description("CALRELIO SmartForms")] 
        K2BLACKJAX = (LicenseProduct.K2BLACKPOINT + (1 << 4)),
        /// <summary>
        /// CALRELIO belbera
        /// </summary>
        [Description("CALRELIO belbera")]
        K2BELBERA = (LicenseProduct.K2BLACKJAX + (1 << 4)),
        /// <summary>
        /// CALRELIO Connect
        /// </summary>
        [Description("CALRELIO connect")]
        K2CONNECT = (LicenseProduct.K2BELBERA + (1 << 4)),
        /// <summary>
        /// CALRELIO Five
        /// </summary>
        [Description("CALRELIO Five")]
        K2Five = (LicenseProduct.K2CONNECT + (1 << 4)),
        /// <summary>
        /// CALRELIO Desktop
        /// </summary>
        [Description("CALRELIO Desktop")]
        K2Desktop = (LicenseProduct.K2Five + (1 << 4)),
        /// <summary>
        /// CALRELIO Server
        /// </summary>
        [Description("CALRELIO Server")]
        K2Server = (LicenseProduct.K2Desktop + (1 << 4)),
        /// <summary>
        /// CALRELIO Server for AlwaysOn
        /// </summary>
        [Description("CALRELIO Server AlwaysOn")]
        K2Server_AlwaysOn = (LicenseProduct.K2Server + (1 << 4)),
    }

    /// <summary>
    /// Defines available license types.
    /// </summary>
    public enum LicenseType : int
    {
        /// <summary>
        /// No license type; the value a new K2License starts with.
        /// </summary>
        [Description("None")]
        NONE = -1,
        /// <summary>
        /// Evaluation License
        /// </summary>
        [Description("Evaluation")]
        EVALUATION = 0,
        /// <summary>
        /// Development License
        /// </summary>
        [Description("Development Server")]
        DEVELOPER = 1,
        /// <summary>
        /// Standby License
        /// </summary>
        [Description("Standby Server")]
        STANDBY = 2,
        /// <summary>
        /// Software License
        /// </summary>
        [Description("Software")]
        SOFTWARE = 3,
        /// <summary>
        /// Internet Connector
        /// </summary>
        [Description("Internet Connector")]
        INTERNET = 4,
        /// <summary>
        /// Named User License
        /// </summary>
        [Description("NUL Server")]
        NAMEDUSER = 5,
        /// <summary>
        /// Partner License
        /// </summary>
        [Description("Partner Software")] 
        PARTNER = 6,
        /// <summary>
        /// Runtime License
        /// </summary>
        [Description("Runtime")]
        RUNTIME = 7,
        /// <summary>
        /// Reset Validation Count
        /// </summary>
        [Description("Reset Validation Count")]
        RESETVALIDATIONCOUNT = 8,
        /// <summary>
        /// Production License
        /// </summary>
        [Description("Production Server")]
        PRODUCTION = 9,
        /// <summary>
        /// Staging License
        /// </summary>
        [Description("Staging Server")]
        STAGING = 10,

        /// <summary>
        /// Enterprise Edition License
        /// </summary>
        [Description("Enterprise Edition")]
        ENTERPRISE = 11,

        /// <summary>
        /// Team Edition License
        /// </summary>
        [Description("Team Edition")]
        TEAM = 12,

        /// <summary>
        /// Standard Edition License
        /// </summary>
        [Description("Standard Edition")]
        STANDARD = 13,

        /// <summary>
        /// Subscription Type License
        /// </summary>
        [Description("Subscription")]
        SUBSCRIPTION = 14
    }
}
