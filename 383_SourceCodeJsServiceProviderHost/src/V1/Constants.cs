/*
 * Version 1 numbers; MajorMinor concatenates them into the string 1.0.
 */
namespace SourceCode.JsServiceProvider.Host.V1;
internal static class Constants
{
    public static class Version
    {
        public const string Major = "1";

        public const string Minor = "0";

        public const string MajorMinor = Major + "." + Minor;
    }
}
