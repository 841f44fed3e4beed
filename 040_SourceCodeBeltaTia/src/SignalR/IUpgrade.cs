/*
 * Contracts for project upgrades: a context holding the open project and root object, a version
 * holder, and an upgrade given a designer client, repository and JSON settings.
 */
using SourceCode.Designer.Client;
using SourceCode.WebDesigner.Interfaces.SignalR;

namespace SourceCode.BeltaTia.SignalR
{
    internal interface IUpgradeContext
    {
        OpenProject OpenProject { get; set; }
        IRootObject RootObject { get; set; }
    }

    internal interface IUpgradeVersioning
    {
        VersionManager.Version VersionNumber { get; set; }
    }

    internal interface IUpgrade
    {
        bool IsUpgradeRequired(params string[] data);

        bool IsValidUpgrade(int designerVersion);

        bool Upgraded();

        /// <summary>
        /// Returns the upgraded project and hands back its root object separately.
        /// </summary>
        OpenProject Upgrade(IUpgradeContext context, out IRootObject rootObject);

        void Initialize(IDesignerClient manager, IRepository repository, Newtonsoft.Json.JsonSerializerSettings jsonSerializerSettings);
    }
}
