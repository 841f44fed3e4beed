using System;
using System.Data.SqlClient;
using System.Xml.XPath;
using Newtonsoft.Json;
using SourceCode.Install.Package.Actions;
using SourceCode.Install.Package.Repositories;
using SourceCode.Install.SQL;
using SourceCode.Install.VariableStore;

namespace SourceCode.Install.Package.Components
{
    /// <summary>
    /// Values follow powers of two like the flags enums, but this enum has no Flags attribute, so
    /// values are not meant to be combined.
    /// </summary>
    public enum ComponentCategory
    {
        Core = 0,
        Server = 1,
        Web = 2,
        Client = 4,
        Unknown = 8,
        Shared = 16,
    }

    /// <summary>
    /// Flags: a component may carry several setup types, e.g. Server | Compulsory = 6.
    /// </summary>
    [Flags]
    public enum SetupTypes
    {
        Unknown = 0,
        Client = 1,
        Server = 2,
        Compulsory = 4,   // Strong preference for SKU to install this component
        Mandatory = 8,    // Only for provider components.  Each service inside MUST be selected i.e. No partial installs of services inside this component
        /// <summary>
        /// Per its own note, must not be combined with Compulsory.
        /// </summary>
        DefaultUnSelected = 16,   //All Secondary/Optional components will be not selected as default. Cannot be combined with Compulsory.
    }

    /// <summary>
    /// Serialized as the member name rather than the number, so renaming a member changes the
    /// stored JSON.
    /// </summary>
    [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
    public enum ComponentAction
    {
        None = 0,
        Install = 1,
        Uninstall = 2,
        /// <summary>
        /// Used internally to start detecting. To be ignored in UI.
        /// </summary>
        Unknown = 3,
        /// <summary>
        /// Runs the targets again over an installed component.
        /// </summary>
        Upgrade = 4,
        /// <summary>
        /// Takes an installed component back, as the setup's modify and remove routes choose it.
        /// </summary>
        Remove = 5,
    }
}
