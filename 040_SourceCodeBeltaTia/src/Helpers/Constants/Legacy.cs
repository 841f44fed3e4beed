/*
 * Holds the relative path of a JSON file in a services folder.
 */
namespace SourceCode.BeltaTia.Helpers.Constants
{
    public static class Legacy
    {
        public const string ServicesFilePath = @"services\legacy.json";
    }
}
