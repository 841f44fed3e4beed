using System;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.Serialization;

namespace SourceCode.Hosting.Client.BaseAPI
{
    /// <summary>
    /// Client side copy of the server's environment, filled by the socket service and read back
    /// in the same field order.
    /// </summary>
    [Serializable]
    internal class ServerInfo : IServerInfo, ISupportSerialization
    {
        public TimeZoneInfo TimeZoneInfo { get; set; }

        public Guid EnvironmentGuid { get; set; }

        public string Product { get; set; }

        public string ProductVersion { get; set; }

        public void Save(ArchiveX ar)
        {
            ar.AddGuid(EnvironmentGuid);
            ar.AddString(TimeZoneInfo == null ? null : TimeZoneInfo.ToSerializedString());
            ar.AddString(Product);
            ar.AddString(ProductVersion);
        }

        public void Load(ArchiveX ar)
        {
            EnvironmentGuid = ar.GetGuid();
            string timeZone = ar.GetString();
            TimeZoneInfo = timeZone == null ? null : TimeZoneInfo.FromSerializedString(timeZone);
            Product = ar.GetString();
            ProductVersion = ar.GetString();
        }
    }
}
