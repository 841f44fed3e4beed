using Client = SourceCode.Designer.Client;

namespace SourceCode.BeltaTia.signalR
{
    /// <summary>
    /// Upgrades the saved JSON of a process, identified by objectId, to current wizard definitions.
    /// </summary>
    public interface IUpgrade
    {
        /// <summary>
        /// Upgrades the JSON.
        /// </summary>
        /// <param name="json">The JSON.</param>
        /// <param name="objectId">The object identifier.</param>
        /// <returns></returns>
        string UpgradeJson(string json, string objectId);
    }
}
