/*
 * Groups string constants whose values name version entries used elsewhere.
 */
namespace SourceCode.Install.SQL
{
    public static class VersionConstants
    {
        public const string belbera = "VERSION";
        public const string SmartForms = "SF_VERSION";
        public const string SP2013 = "SP2013_VERSION";
    }
}
