/*
 * Declares the contract an upgrade step follows: initialize with a designer client and serializer
 * settings, check applicability by version, rewrite the JSON definition by reference, then report
 * whether anything changed.
 */
using Newtonsoft.Json;
using SourceCode.Designer.Client;

namespace SourceCode.BeltaTia.ProcessBase
{
    internal interface IUpgrade
    {
        bool IsUpgradeRequired(params string[] data);
        bool IsValidUpgrade(int designerVersion);
        bool Upgraded();
        void Upgrade(ref string jsonDefinition);
        void Initialize(IDesignerClient manager, JsonSerializerSettings jsonSerializerSettings);
        int UpgraderVersionNumber { get; }
    }

    internal interface IUpgradeVersioning
    {
        VersionManager.Version VersionNumber { get; set; }
    }
}
