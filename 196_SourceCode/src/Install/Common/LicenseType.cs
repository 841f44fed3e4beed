using SourceCode.Install.Common.Classes;

namespace SourceCode.Install.Common
{
    /// <summary>
    /// The licence types a product configuration is compared with, each by its string value.
    /// </summary>
    public enum LicenseType
    {
        [StringValue("BLACKJAX")]
        BLACKJAX,
        [StringValue("K2belbera")]
        K2belbera,
        [StringValue("SP2013")]
        SP2013,
        [StringValue("k2belberaDocs")]
        k2belberaDocs,
        [StringValue("Runtime")]
        Runtime,
        [StringValue("SmartForms")]
        SmartForms
    }
}
