/*
 * Defines four named categories as integer-backed enum values.
 */
namespace SourceCode.Install.Common
{
    public enum ComponentCategory
    {
        Core,
        Server,
        Web,
        /// <summary>
        /// Set explicitly, so no member has 3; Core, Server and Web are 0 to 2.
        /// </summary>
        Client = 4,
    }
}
