/*
 * Wraps the IIS directoryBrowse section, mapping its enabled and showFlags attributes to typed
 * properties through the base indexer.
 */
using Microsoft.Web.Administration;

public class DirectoryBrowseSection : ConfigurationSection
{
    public static string SectionName = "system.webServer/directoryBrowse";

    public bool Enabled
    {
        get
        {
            return ((bool)(this["enabled"]));
        }
        set
        {
            this["enabled"] = value;
        }
    }
    public EnumDirectoryBrowseShowFlags ShowFlags
    {
        get
        {
            return ((EnumDirectoryBrowseShowFlags)(this["showFlags"]));
        }
        set
        {
            // The flags are written as a plain int, not as the enum type.
            this["showFlags"] = (int)value;
        }
    }
}
