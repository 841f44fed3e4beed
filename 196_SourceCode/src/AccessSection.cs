/*
 * Exposes the IIS access section's sslFlags and showFlags attributes as typed properties that read
 * and write through the base section's indexer.
 */
using System;
using Microsoft.Web.Administration;

public class AccessSection : ConfigurationSection
{
    public static string SectionName = "system.webServer/security/access";

    public Int32 SslFlags
    {
        get
        {
            return ((Int32)(this["sslFlags"]));
        }
        set
        {
            this["sslFlags"] = value;
        }
    }

    public EnumAccessShowFlags ShowFlags
    {
        get
        {
            return ((EnumAccessShowFlags)(this["showFlags"]));
        }
        set
        {
            // The enum is stored as its integer value; the getter casts the stored value back.
            this["showFlags"] = (int)value;
        }
    }
}
